using ReportCreatorBL;
using PdfDealer;
using System.Data.SqlClient;

namespace ReportCreatorBL
{
    /// <summary>
    /// ランクセルタイプ
    /// </summary>
    internal enum RankDtType
    {
        /// <summary>
        /// テスト
        /// </summary>
        test = 0,

        /// <summary>
        /// 問題種別
        /// </summary>
        questionCategory = 1,
    }
}
