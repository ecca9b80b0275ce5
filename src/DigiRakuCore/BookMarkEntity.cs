/*
 * Keeps the bookmark colors that one user has put on the answer sheets of one question, keyed by
 * sheet order number. Each value is a set of ScoringTagColorEnum flags. AddBookMark merges a color
 * in with OR, RemoveBookMark clears one with AND NOT, and GetBookMark reads the combined value
 * back. The question ID, question name and license ID are fixed at construction and are read-only.
 */
using System.Collections.Generic;

namespace DigiRakuCore
{
    public class BookMarkEntity
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BookMarkEntity(long dataUnitID, string questionName, string licenseID)
        {
            _dataUnitID = dataUnitID;
            _questionName = questionName;
            _licenseID = licenseID;

            bookMarks = new Dictionary<long, ScoringTagColors.ScoringTagColorEnum>();
        }

        /// <summary>設問ID</summary>
        private long _dataUnitID;
        public long DataUnitID { get { return _dataUnitID; } }

        /// <summary>設問名</summary>
        private string _questionName;
        public string QuestionName { get { return _questionName; } }

        /// <summary>ライセンスID</summary>
        private string _licenseID;
        public string LicenseID { get { return _licenseID; } }

        /// <summary>ブックマーク情報（色 × 答案）</summary>
        private Dictionary<long, ScoringTagColors.ScoringTagColorEnum> bookMarks;

        /// <summary>ブックマーク情報を追加する</summary>
        public void AddBookMark(long sheetOrderNumber, ScoringTagColors.ScoringTagColorEnum bookMarkColor)
        {
            // Colors build up rather than replace each other: adding red (2) to a sheet that
            // already holds blue (1) stores 3.
            if (bookMarks.ContainsKey(sheetOrderNumber))
                bookMarks[sheetOrderNumber] |= bookMarkColor;
            else
                bookMarks.Add(sheetOrderNumber, bookMarkColor);
        }

        /// <summary>ブックマーク情報を削除する</summary>
        public void RemoveBookMark(long sheetOrderNumber, ScoringTagColors.ScoringTagColorEnum bookMarkColor)
        {
            // Removing from a sheet that was never marked does nothing. Removing the last color
            // keeps the entry with the value none instead of deleting it.
            if (bookMarks.ContainsKey(sheetOrderNumber))
                bookMarks[sheetOrderNumber] &= ~bookMarkColor;
        }

        /// <summary>ブックマーク情報を取得する</summary>
        public ScoringTagColors.ScoringTagColorEnum GetBookMark(long sheetOrderNumber)
        {
            // Sheets with no entry report none, so callers cannot tell "never marked" from "all
            // colors removed".
            if (bookMarks.ContainsKey(sheetOrderNumber))
                return bookMarks[sheetOrderNumber];
            else
                return ScoringTagColors.ScoringTagColorEnum.none;
        }
    }
}
