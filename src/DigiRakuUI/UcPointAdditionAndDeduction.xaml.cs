/*
 * Keeps a table of scoring criteria, each with a per-row Count, and derives a total from it: the
 * sum of Score×Count in addition mode, or Allotment plus that sum in deduction mode, clamped at
 * zero. Setting ScoringCriteriaTable adds Count/Minimum/Maximum columns, zeroes the counts and
 * binds the grid. Setting ScoreStr parses a "symbol[id,id,...]" string back into counts. Count
 * changes from child UcCountNumber controls or from SetCorrect/SetIncorrect rebuild the string and
 * the total. ScoreStr only takes effect after the table is set, because parsing needs the Count
 * column and a later table assignment resets every count to zero.
 */
using Definition.QuestionSetting;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DigiRakuUI
{
    /// <summary>
    /// UcPointAdditionAndDeduction.xaml の相互作用ロジック
    /// </summary>
    public partial class UcPointAdditionAndDeduction : UserControl
    {
        /// <summary>
        /// Score must be a string column, because CulcTotalScore reads it with Field&lt;string&gt;;
        /// the fallback table built in SetScoringCriteriaTable uses that type.
        /// </summary>
        private DataTable _scoringCriteriaTable;
        private decimal _allotment;
        /// <summary>
        /// Holds a symbol followed by bracketed, comma-separated criterion IDs, one ID per counted
        /// unit, e.g. "△6[5,5,7]".
        /// </summary>
        private string _scoreStr;
        private Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum _scoringType;

        public DataTable ScoringCriteriaTable
        {
            get { return _scoringCriteriaTable; }
            set
            {
                _scoringCriteriaTable = value;
                SetScoringCriteriaTable();
            }
        }
        public decimal Allotment
        {
            get { return _allotment; }
            set
            {
                _allotment = value;
                SetTotalScore();
            }
        }
        /// <summary>
        /// Null when the score string is blank; otherwise it parses the displayed total in
        /// tbxTotalScore, not the string, so it reflects the last SetTotalScore call.
        /// </summary>
        public decimal? Score
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_scoreStr))
                {
                    return null;
                }
                else
                {
                    return Convert.ToDecimal(tbxTotalScore.Text);
                }
            }
        }
        public string ScoreStr
        {
            get { return _scoreStr; }
            set
            {
                // Counts are parsed from the string first, so the total recomputed next is based
                // on them.
                _scoreStr = value;
                SetScoreStringToScoringCriteriaTable();
                SetTotalScore();
            }
        }
        public Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum ScoringType
        {
            get { return _scoringType; }
            set
            {
                _scoringType = value;
                SetTotalScore();
            }
        }

        /// <summary>
        /// Set by UcCountNumber_ValueChanged just before ValueChanged is raised; IsAdded is true
        /// when the new count is greater than the old one.
        /// </summary>
        public long ChangedScoringCriteriaID;
        public bool IsAdded;

        public event RoutedEventHandler ValueChanged
        {
            add { this.AddHandler(ValueChangedEvent, value); }
            remove { this.RemoveHandler(ValueChangedEvent, value); }
        }
        /// <summary>
        /// Bubbles, so ancestor elements can handle count changes without subscribing to this
        /// control directly.
        /// </summary>
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(UcPointAdditionAndDeduction));
        private void RaiseValueChangedEvent()
        {
            var args = new RoutedEventArgs(ValueChangedEvent);
            this.RaiseEvent(args);
        }

        /// <summary>
        /// Prefixes of the score string: correct when the total reaches Allotment, incorrect when
        /// it is zero or less, partial followed by the total otherwise.
        /// </summary>
        private const string symbolCorrect = "○";
        private const string symbolIncorrect = "×";
        private const string symbolPartial = "△";

        public UcPointAdditionAndDeduction()
        {
            InitializeComponent();

            _scoringCriteriaTable = null;
            _allotment = 0.00m;
            _scoringType = Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.pointAddition;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// With no table assigned, this builds an empty one with the expected columns so the grid
        /// still has a source. Every row's Count is reset to zero, so any counts parsed earlier
        /// from ScoreStr are lost.
        /// </summary>
        private void SetScoringCriteriaTable()
        {
            var tbl = ScoringCriteriaTable;
            if (tbl == null)
            {
                tbl = new DataTable();
                tbl.Columns.Add("ScoringCriteriaID", typeof(long));
                tbl.Columns.Add("Text", typeof(string));
                tbl.Columns.Add("Score", typeof(string));
                tbl.Columns.Add("OrderNumber", typeof(string));
                _scoringCriteriaTable = tbl;
            }

            /*
             * 各行にCount，Minimum，Maximum列を追加
             */
            if (!tbl.Columns.Contains("Count"))
            {
                // The presence of Count stands for all three columns, so reassigning an already
                // prepared table does not re-add them (a duplicate column name would throw).
                tbl.Columns.Add("Count", typeof(decimal));
                tbl.Columns.Add("Minimum", typeof(decimal));
                tbl.Columns.Add("Maximum", typeof(decimal));
            }
            foreach (DataRow row in tbl.Rows)
            {
                // Converting from object accepts Score whether it is stored as text or as a
                // number.
                decimal score = Convert.ToDecimal(row.Field<object>("Score"));
                row.SetField<decimal>("Count", 0.0m);
                // Positive criteria can be counted at most once; zero or negative ones can be
                // counted up to 999 times.
                if (score > 0.0m)
                {
                    row.SetField<decimal>("Minimum", 0.0m);
                    row.SetField<decimal>("Maximum", 1.0m);
                }
                else
                {
                    row.SetField<decimal>("Minimum", 0.0m);
                    row.SetField<decimal>("Maximum", 999m);
                }
            }
            dataGrid1.DataContext = tbl;
        }

        private void UcCountNumber_ValueChanged(object sender, RoutedEventArgs e)
        {
            var tbl = dataGrid1.DataContext as DataTable;
            var ucCountNumber = sender as UcCountNumber;
            // First throws if no row has the sender's ID, so every UcCountNumber must carry the ID
            // of a row in the bound table.
            var row = tbl.AsEnumerable().First<DataRow>(delegate (DataRow r) { return (r.Field<long>("ScoringCriteriaID") == ucCountNumber.ID); });
            // The old count is captured before the overwrite so that IsAdded can compare old and
            // new values.
            var oldValue = row.Field<decimal>("Count");
            row.SetField<decimal>("Count", ucCountNumber.Value);

            // Total and string are refreshed before the event is raised, so handlers see the
            // updated Score and ScoreStr.
            SetTotalScore();
            GetScoreStringFromScoringCriteriaTable();

            ChangedScoringCriteriaID = ucCountNumber.ID;
            IsAdded = (ucCountNumber.Value > oldValue);

            RaiseValueChangedEvent();
        }

        /// <summary>
        /// Example: in addition mode, rows with Score "2"/Count 1 and "3"/Count 2 give 8. In
        /// deduction mode, Allotment 10 with Score "-2"/Count 3 gives 4, and Count 6 gives -2,
        /// which is returned as 0. Any other scoring type throws ArgumentException.
        /// </summary>
        private decimal CulcTotalScore(DataTable scoringCriteriaTable)
        {
            decimal retVal;

            switch (this._scoringType)
            {
                case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.pointAddition:
                    retVal = scoringCriteriaTable.AsEnumerable().Sum(r => Convert.ToDecimal(r.Field<string>("Score")) * r.Field<decimal>("Count"));
                    break;
                case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.pointDeduction:
                    retVal = this.Allotment;
                    retVal = retVal + scoringCriteriaTable.AsEnumerable().Sum(r => Convert.ToDecimal(r.Field<string>("Score")) * r.Field<decimal>("Count"));
                    break;
                default:
                    throw new ArgumentException();
            }

            if (retVal < 0.00m)
            {
                return 0.00m;
            }
            else
            {
                return retVal;
            }
        }

        /// <summary>
        /// Does nothing until a prepared table exists, so setting Allotment or ScoringType before
        /// the table only stores the value.
        /// </summary>
        private void SetTotalScore()
        {
            if (this.ScoringCriteriaTable != null)
            {
                if (this.ScoringCriteriaTable.Columns.Contains("Count"))
                {
                    this.tbxTotalScore.Text = this.CulcTotalScore(this.ScoringCriteriaTable).ToString();
                }
            }
        }

        /// <summary>
        /// Only acts once the control is loaded and has a prepared table. In addition mode,
        /// positive criteria are set to 1 and negative ones to 0, and zero-score rows keep their
        /// counts. In deduction mode, all counts are cleared, so the total equals Allotment.
        /// ValueChanged is not raised.
        /// </summary>
        public void SetCorrect()
        {
            if (this.IsLoaded)
            {
                if (this.ScoringCriteriaTable != null)
                {
                    if (this.ScoringCriteriaTable.Columns.Contains("Count"))
                    {
                        switch(this._scoringType)
                        {
                            case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.pointAddition:
                                foreach(DataRow row in this.ScoringCriteriaTable.Rows)
                                {
                                    decimal score = Convert.ToDecimal(row.Field<object>("Score"));
                                    if (score > 0.0m)
                                    {
                                        row.SetField<decimal>("Count", 1.00m);
                                    }
                                    else if (score < 0.0m)
                                    {
                                        row.SetField<decimal>("Count", 0.00m);
                                    }
                                }
                                break;
                            case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.pointDeduction:
                                foreach (DataRow row in this.ScoringCriteriaTable.Rows)
                                {
                                    row.SetField<decimal>("Count", 0.00m);
                                }
                                break;
                            default:
                                throw new ArgumentException();
                        }
                        // Clearing and reassigning DataContext makes the grid re-read the rows
                        // changed in place above.
                        dataGrid1.DataContext = null;
                        dataGrid1.DataContext = this.ScoringCriteriaTable;
                        this.SetTotalScore();
                        this.GetScoreStringFromScoringCriteriaTable();
                    }
                }
            }
        }

        /// <summary>
        /// In addition mode, only positive criteria are cleared and deductions stay counted. In
        /// deduction mode, the row whose Text is "不正解" is set to 1 and other counts are left as
        /// they are.
        /// </summary>
        public void SetIncorrect()
        {
            if (this.IsLoaded)
            {
                if (this.ScoringCriteriaTable != null)
                {
                    if (this.ScoringCriteriaTable.Columns.Contains("Count"))
                    {
                        switch (this._scoringType)
                        {
                            case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.pointAddition:
                                foreach (DataRow row in this.ScoringCriteriaTable.Rows)
                                {
                                    decimal score = Convert.ToDecimal(row.Field<object>("Score"));
                                    if (score > 0.0m)
                                    {
                                        row.SetField<decimal>("Count", 0.0m);
                                    }
                                }
                                break;
                            case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.pointDeduction:
                                foreach (DataRow row in this.ScoringCriteriaTable.Rows)
                                {
                                    if (row.Field<string>("Text") == "不正解")
                                    {
                                        row.SetField<decimal>("Count", 1.0m);
                                    }
                                }
                                break;
                            default:
                                throw new ArgumentException();
                        }
                        dataGrid1.DataContext = null;
                        dataGrid1.DataContext = this.ScoringCriteriaTable;
                        this.SetTotalScore();
                        this.GetScoreStringFromScoringCriteriaTable();
                    }
                }
            }
        }

        /// <summary>
        /// Zeroes every count and refreshes the grid, but unlike SetCorrect it leaves tbxTotalScore
        /// and the score string unchanged.
        /// </summary>
        public void SetNotScoring()
        {
            if (this.IsLoaded)
            {
                if (this.ScoringCriteriaTable != null)
                {
                    if (this.ScoringCriteriaTable.Columns.Contains("Count"))
                    {
                        switch (this._scoringType)
                        {
                            case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.pointAddition:
                            case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.pointDeduction:
                                foreach (DataRow row in this.ScoringCriteriaTable.Rows)
                                {
                                    row.SetField<decimal>("Count", 0.00m);
                                }
                                break;
                            default:
                                throw new ArgumentException();
                        }
                        dataGrid1.DataContext = null;
                        dataGrid1.DataContext = this.ScoringCriteriaTable;
                    }
                }
            }
        }

        /// <summary>
        /// Example: Allotment 10, total 6, row ID 5 with Count 2 and row ID 7 with Count 1 give
        /// "△6[5,5,7]". Because the first test wins, a total of 0 with an Allotment of 0 yields
        /// "○".
        /// </summary>
        private void GetScoreStringFromScoringCriteriaTable()
        {
            var totalScore = CulcTotalScore(this.ScoringCriteriaTable);

            string symbol;
            if (totalScore >= this.Allotment)
            {
                symbol = symbolCorrect;
            }
            else if (totalScore <= 0.0m)
            {
                symbol = symbolIncorrect;
            }
            else
            {
                symbol = symbolPartial + totalScore.ToString();
            }

            string criteria = "";
            foreach (DataRow row in this.ScoringCriteriaTable.Rows)
            {
                long scoringCriteriaID = Convert.ToInt64(row.Field<object>("ScoringCriteriaID"));
                decimal count = Convert.ToDecimal(row.Field<object>("Count"));
                // The loop runs while i < count, so a fractional count rounds up; for example, 1.5
                // emits the ID twice.
                for (int i = 0; i < count; i++)
                {
                    criteria += scoringCriteriaID.ToString();
                    criteria += ",";
                }
            }
            if (criteria.Length > 0)
            {
                //最後のカンマを削除
                criteria = criteria.Substring(0, criteria.Length - 1);
            }

            this._scoreStr = symbol + "[" + criteria + "]";
        }

        /// <summary>
        /// Counts are added onto the current values rather than replacing them. Unknown IDs are
        /// skipped, and an unparseable ID makes Convert.ToInt64 throw.
        /// </summary>
        private void SetScoreStringToScoringCriteriaTable()
        {
            if (this.ScoringCriteriaTable != null)
            {
                if (this.ScoringCriteriaTable.Columns.Contains("Count"))
                {
                    string scoringCriteriaStr = this.ScoreStr;

                    if (!string.IsNullOrWhiteSpace(scoringCriteriaStr))
                    {
                        if (this.ScoringType == Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.pointDeduction)
                        {
                            // In deduction mode, a bare "×" is expanded to "×[id]" using the "不正解"
                            // row; First throws if no such row exists.
                            if (this.ScoreStr == symbolIncorrect)
                            {
                                var scoringCriteriaID = Convert.ToInt64(this.ScoringCriteriaTable.AsEnumerable().Where(r => r["Text"].ToString() == "不正解").First()["ScoringCriteriaID"]);
                                scoringCriteriaStr = symbolIncorrect + "[" + scoringCriteriaID.ToString() + "]";
                                this._scoreStr = scoringCriteriaStr;
                            }
                        }
                        if (scoringCriteriaStr.Contains('['))
                        {
                            // Keeps the text after the first '[' and then drops the last
                            // character, taking it to be the closing ']'; "△6[5,5,7]" becomes
                            // "5,5,7".
                            scoringCriteriaStr = scoringCriteriaStr.Substring(scoringCriteriaStr.IndexOf('[') + 1);
                            scoringCriteriaStr = scoringCriteriaStr.Substring(0, scoringCriteriaStr.Length - 1);
                            if (!string.IsNullOrWhiteSpace(scoringCriteriaStr))
                            {
                                string[] scoringCriteriaCodeStrList = scoringCriteriaStr.Split(',');
                                foreach (var item in scoringCriteriaCodeStrList)
                                {
                                    long scoringCriteriaID = Convert.ToInt64(item);
                                    var foundRow = this.ScoringCriteriaTable.AsEnumerable().FirstOrDefault(r => Convert.ToInt64(r.Field<object>("ScoringCriteriaID")) == scoringCriteriaID);
                                    if (foundRow != null)
                                    {
                                        foundRow.SetField<decimal>("Count", Convert.ToDecimal(foundRow.Field<object>("Count")) + 1.00m);
                                    }
                                }
                                // The parsed string is kept as given; it is not rebuilt from the
                                // counts.
                                return;
                            }
                        }
                        else
                        {
                            // A string without brackets is replaced by one rebuilt from the
                            // current counts, so _scoreStr gains its bracketed ID list.
                            this.GetScoreStringFromScoringCriteriaTable();
                        }
                    }
                }
            }
        }
    }
}
