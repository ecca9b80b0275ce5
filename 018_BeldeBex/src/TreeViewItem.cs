using Definition;
using System.Collections.Generic;
using System.ComponentModel;

namespace BeldeBex
{
    #region "ツリーピュー"
    /// <summary>
    /// Tree entry whose icon path follows its data unit kind and, for folder-like kinds, its open
    /// state.
    /// </summary>
    public class TreeViewItem : INotifyPropertyChanged
    {
        #region ソースID、名前、子フィールド
        public long DataUnitID { get; set; }
        public IEnumerable<TreeViewItem> Children { get; set; }
        public string Name { get; set; }
        #endregion

        public string SheetType { get; set; }

        private DataunitType _dataUnitType;
        /// <summary>
        /// Setting the kind recomputes ImagePath at once, so a kind not listed in SetImagePath
        /// throws here.
        /// </summary>
        public DataunitType DataUnitType
        {
            get
            {
                return _dataUnitType;
            }
            set
            {
                _dataUnitType = value;
                SetImagePath();
            }
        }

        private bool _isExpanded;
        /// <summary>
        /// Expanding or collapsing also recomputes the icon, so DataUnitType must already hold a
        /// listed kind or this throws.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                _isExpanded = value;
                SetImagePath();
            }
        }

        public string _imagePath;
        /// <summary>
        /// Only this property raises PropertyChanged, so the view sees kind and expansion changes
        /// through the icon alone.
        /// </summary>
        public string ImagePath
        {
            get
            {
                return _imagePath;
            }
            set
            {
                _imagePath = value;
                OnPropertyChanged("ImagePath");
            }
        }

        #region プライベートメソッド(SetImagePath)
        private void SetImagePath()
        {
            // Only subject, level, area and chapter switch between closed and open folder icons;
            // other kinds keep one icon whatever IsExpanded is.
            switch (DataUnitType)
            {
                case DataunitType.subject:  //教科
                case DataunitType.level:    //級
                case DataunitType.area:     //エリア
                case DataunitType.chapter:  //章
                    if (!IsExpanded)
                    {
                        ImagePath = @"Images/Folder.png";
                    }
                    else
                    {
                        ImagePath = @"Images/Folder-open.png";
                    }
                    break;
                case DataunitType.work:         //学習帳
                case DataunitType.exam:         //定期考査
                case DataunitType.multi:        //天一
                    ImagePath = @"Images/Exam.png";
                    break;

                case DataunitType.extra:        //オールカラー片割
                case DataunitType.test:         //学力テスト
                case DataunitType.inspect:      //認定テスト
                    ImagePath = @"Images/Test.png";
                    break;
                case DataunitType.enq:          // ことばチェック
                    ImagePath = @"Images/Enquete.png";
                    break;
                default:
                    throw new System.Exception("DataUnitTypeの値が不正です");
            }
        }
        #endregion

        #region TreeViewItemのための PropertyChanged イベントの定義
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

    }
    #endregion
}
