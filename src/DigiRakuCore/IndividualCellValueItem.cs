/*
 * Represents one scored cell value for one scorer and one answer sheet, in one of two modes. It is
 * either backed by a database DataRow or built in memory through the protected constructor and its
 * two factory methods. Properties that have a backing field read the row when there is one and
 * fall back to the field otherwise; Merged and Adopted also write to whichever source is active.
 * ImageFileOrderNumber, GroupID, CellState, Note and ImageFileName read the row only, so they need
 * the row-backed mode. DisplayCellValue overrides CellValue only when it holds a non-empty string.
 */
using Core;
using Definition;
using System.Data;

namespace DigiRakuCore
{
    public class IndividualCellValueItem
    {
        public const long AdministratorSerialNumber = -9999999;
        public const string AdministratorName = "自分";
        /// <summary>
        /// This is the default cell value for in-memory items, and GetNotScoringValue fills it in
        /// explicitly.
        /// </summary>
        public const string NotScoringCellValue = "未採点";

        private string _userSerialNumber;
        private string _userName;
        private long _sheetOrderNumber;
        private string _questionName;
        private string _cellValue;
        private bool _merged;
        private bool _adopted;

        private string _displayCellValue = string.Empty;

        /// <summary>
        /// DataBaseから取得したデータ行
        /// </summary>
        /// <remarks></remarks>
        public IndividualCellValueItem(DataRow individualCellValueRow)
        {
            IndividualCellValueRow = individualCellValueRow;
        }

        protected IndividualCellValueItem(string userSerialNumber, string userName, long sheetOrderNumber, string questionName, string cellValue = NotScoringCellValue, bool merged = true, bool adopted = false)
        {
            // A null row switches every dual-mode property to its private field.
            IndividualCellValueRow = null;
            _userSerialNumber = userSerialNumber;
            _userName = userName;
            _sheetOrderNumber = sheetOrderNumber;
            _questionName = questionName;
            _cellValue = cellValue;
            _merged = merged;
            _adopted = adopted;
        }

        public static IndividualCellValueItem GetNotScoringValue(string userSerialNumber, string userName, long sheetOrderNumber, string questionName, bool merged)
        {
            // Only merged is chosen by the caller; adopted keeps its default of false.
            return new IndividualCellValueItem(userSerialNumber, userName, sheetOrderNumber, questionName, NotScoringCellValue, merged);
        }

        public static IndividualCellValueItem GetIndividualCellValueItem(string userSerialNumber, string userName, long sheetOrderNumber, string questionName, string cellValue)
        {
            // The defaults apply here: merged is true and adopted is false.
            return new IndividualCellValueItem(userSerialNumber, userName, sheetOrderNumber, questionName, cellValue);
        }

        public string DisplayCellValue
        {
            get
            {
                // Null and empty are both treated as "not set", so assigning an empty string
                // brings back the underlying CellValue.
                if (string.IsNullOrEmpty(_displayCellValue))
                {
                    return CellValue;
                }
                return _displayCellValue;
            }
            set { _displayCellValue = value; }
        }

        public DataRow IndividualCellValueRow { get; private set; }

        public string UserSerialNumber
        {
            get
            {
                if (IndividualCellValueRow != null)
                {
                    // In row mode each value comes from a named column, here userSerialNumber,
                    // converted with ToString.
                    return IndividualCellValueRow["userSerialNumber"].ToString();
                }
                return _userSerialNumber;
            }
        }

        public string UserName
        {
            get
            {
                if (IndividualCellValueRow != null)
                {
                    return IndividualCellValueRow["DATAFOLDERUSERNAME"].ToString();
                }
                return _userName;
            }
        }

        public long ImageFileOrderNumber
        {
            // This has no field fallback. On an in-memory item the row is null and reading it
            // throws a NullReferenceException.
            get { return System.Convert.ToInt64(IndividualCellValueRow["imageFileOrderNumber"]); }
        }

        public long GroupID
        {
            get { return System.Convert.ToInt64(IndividualCellValueRow["groupID"]); }
        }

        public string CellValue
        {
            get
            {
                if (IndividualCellValueRow != null)
                {
                    return IndividualCellValueRow["cellValue"].ToString();
                }
                return _cellValue;
            }
        }

        public Definition.Enums.CorrectStateType CellState
        {
            // The stored number is cast straight to CorrectStateType. A number that matches no
            // named member still casts, with no error.
            get { return (Definition.Enums.CorrectStateType)System.Convert.ToInt64(IndividualCellValueRow["cellState"]); }
        }

        public string Note
        {
            get { return IndividualCellValueRow["note"].ToString(); }
        }

        public bool Merged
        {
            get
            {
                if (IndividualCellValueRow == null)
                {
                    return _merged;
                }
                // Convert.ToBoolean accepts "True"/"False" text in any case as well as numbers,
                // where non-zero means true. The setter below writes "True" or "False", which this
                // reads back.
                return System.Convert.ToBoolean(IndividualCellValueRow["merged"]);
            }
            set
            {
                if (IndividualCellValueRow != null)
                {
                    // The row receives the bool as text from ToString, not as a bool value.
                    IndividualCellValueRow["merged"] = value.ToString();
                }
                else
                {
                    _merged = value;
                }
            }
        }

        public bool Adopted
        {
            get
            {
                if (IndividualCellValueRow == null)
                {
                    return _adopted;
                }
                return System.Convert.ToBoolean(IndividualCellValueRow["adopted"]);
            }
            set
            {
                if (IndividualCellValueRow != null)
                {
                    IndividualCellValueRow["adopted"] = value.ToString();
                }
                else
                {
                    _adopted = value;
                }
            }
        }

        public string QuestionName
        {
            get
            {
                if (IndividualCellValueRow != null)
                {
                    // In row mode the name comes from the displayName column.
                    return IndividualCellValueRow["displayName"].ToString();
                }
                return _questionName;
            }
        }

        public long SheetOrderNumber
        {
            get
            {
                if (IndividualCellValueRow != null)
                {
                    return System.Convert.ToInt64(IndividualCellValueRow["sheetOrderNumber"]);
                }
                return _sheetOrderNumber;
            }
        }

        public string ImageFileName
        {
            get { return IndividualCellValueRow["fileName"].ToString(); }
        }
    }
}
