/*
 * Loads the custom property definitions from the given folder and, for each property that applies
 * to this screen, builds one input control: a UcSelectExamButton for type "exam" and a
 * UcTextProperty otherwise. Callers get the names in file order from PropertyNameList and then
 * read or write each control's value by name through GetControlValue and SetControlValue, which
 * pick the control's class for them.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Xml.Linq;
using Definition;

namespace MarkKun3.CustomDataunitProperty
{
    /// <summary>
    /// カスタム設定で定義された、試験・テストの独自プロパティ（データユニットのオプションとして保存される項目）を扱う。
    /// 定義はカスタム設定の report フォルダの customProperty.xml：
    /// &lt;customProperties&gt;&lt;property name="項目名" mode="exam|test" type="text|exam"/&gt;...&lt;/customProperties&gt;
    /// mode を省いた項目はどちらの画面にも出る。type="exam" は別の試験を選ぶ項目（UcSelectExamButton）、それ以外は文字の入力。
    /// 定義ファイルが無ければ独自プロパティは無い。
    /// </summary>
    public class Manager
    {
        public enum CustomPropertyMode
        {
            exam,
            test,
        }

        /// <summary>
        /// 定義ファイル名（カスタム設定の report フォルダの中）
        /// </summary>
        public const string DefinitionFileName = "customProperty.xml";

        private readonly Dictionary<string, UserControl> controls = new Dictionary<string, UserControl>();

        public List<string> PropertyNameList { get; } = new List<string>();

        public bool ExistsCustomProperties
        {
            get { return PropertyNameList.Count > 0; }
        }

        /// <param name="mode">試験の画面か、テストの画面か</param>
        /// <param name="dataunitID">編集中のデータユニット（新規は0）</param>
        /// <param name="parentID">親のデータユニット</param>
        /// <param name="definitionDirectoryPath">定義ファイルのあるフォルダ</param>
        public Manager(CustomPropertyMode mode, long dataunitID, long parentID, DataunitEntity dataunitEntity, string definitionDirectoryPath)
        {
            // A null folder becomes "", so Path.Combine gives just the file name, looked up
            // relative to the current directory.
            string definitionFilePath = Path.Combine(definitionDirectoryPath ?? "", DefinitionFileName);
            if (!File.Exists(definitionFilePath))
            {
                // With no file, PropertyNameList stays empty, ExistsCustomProperties is false, and
                // any name passed to GetControl throws KeyNotFoundException.
                return;
            }
            foreach (XElement property in XDocument.Load(definitionFilePath).Root.Elements("property"))
            {
                string name = (string)property.Attribute("name");
                string propertyMode = (string)property.Attribute("mode");
                // Skips an item with no name, a repeated name (the first one wins), or a mode that
                // differs from mode.ToString(); the comparison is case-sensitive, so "Exam"
                // matches neither screen.
                if (string.IsNullOrEmpty(name) || PropertyNameList.Contains(name)
                    || (!string.IsNullOrEmpty(propertyMode) && propertyMode != mode.ToString()))
                {
                    continue;
                }
                UserControl control;
                // Only the exact value "exam" gives an exam selector; a missing or different type
                // gives a text field.
                if ((string)property.Attribute("type") == "exam")
                {
                    control = new UcSelectExamButton(name, dataunitID, dataunitEntity);
                }
                else
                {
                    control = new UcTextProperty(name);
                }
                // The list and the dictionary are filled together, so they always hold the same
                // names and each control has exactly one name.
                PropertyNameList.Add(name);
                controls.Add(name, control);
            }
        }

        public UserControl GetControl(string propertyName)
        {
            // An unknown name throws KeyNotFoundException rather than returning null.
            return controls[propertyName];
        }

        public string GetControlValue(string propertyName)
        {
            UserControl control = controls[propertyName];
            if (control is UcSelectExamButton examButton)
            {
                return examButton.Value;
            }
            // The cast holds because the constructor makes only these two control classes.
            return ((UcTextProperty)control).Value;
        }

        public void SetControlValue(string propertyName, string value)
        {
            UserControl control = controls[propertyName];
            if (control is UcSelectExamButton examButton)
            {
                examButton.Value = value;
            }
            else
            {
                ((UcTextProperty)control).Value = value;
            }
        }
    }
}
