using System.IO;

namespace QuestionSettingBL.Properties
{
    /// <summary>
    /// 問題設定のリソース. Each resource is a file embedded in the assembly under the name
    /// "QuestionSettingBL.Properties.&lt;name&gt;".
    /// </summary>
    internal class Resources
    {
        /// <summary>
        /// マーク値と得点の対応表(DataTableのXML、スキーマ付き): columns MarkValue (string) and Score (int).
        /// </summary>
        internal static Stream MapMarkValueScore
        {
            get
            {
                return typeof(Resources).Assembly.GetManifestResourceStream("QuestionSettingBL.Properties.MapMarkValueScore.xml");
            }
        }
    }
}
