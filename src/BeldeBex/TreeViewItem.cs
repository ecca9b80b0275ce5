/*
 * Holds one tree-view node: an ID, a name, a sheet type and child nodes, plus an icon path derived
 * from the node's kind and expanded state. Setting DataUnitType or IsExpanded recomputes ImagePath
 * through SetImagePath. Only the ImagePath setter raises PropertyChanged, so a bound view sees
 * icon changes but not changes to the other properties.
 */
using Definition;
using System.Collections.Generic;
using System.ComponentModel;

namespace BeldeBex
{
    #region "ツリーピュー"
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
        /// The field is assigned before the icon is recomputed, so a kind with no case in
        /// SetImagePath is still stored even though the setter then throws.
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
        /// Each assignment recomputes the icon from the current kind. For example, IsExpanded =
        /// true on a type2 node gives Folder-open.png, and false gives Folder.png.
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
        public string ImagePath
        {
            get
            {
                return _imagePath;
            }
            set
            {
                _imagePath = value;
                // PropertyChanged is raised on every assignment, even when the path is unchanged.
                // The name string must match the property name for bindings to refresh.
                OnPropertyChanged("ImagePath");
            }
        }

        #region プライベートメソッド(SetImagePath)
        private void SetImagePath()
        {
            // Only the folder kinds (教科, folder, top folder) switch between closed and open icons;
            // other kinds keep one icon whatever IsExpanded is.
            switch (DataUnitType)
            {
                case DataunitType.type2:  //教科
                case DataunitType.type0:    //級
                case DataunitType.type_minus1:     //エリア
                    if (!IsExpanded)
                    {
                        ImagePath = @"Images/Folder.png";
                    }
                    else
                    {
                        ImagePath = @"Images/Folder-open.png";
                    }
                    break;
                case DataunitType.type1:         //定期考査
                    ImagePath = @"Images/Exam.png";
                    break;

                case DataunitType.type3:         //学力テスト
                    ImagePath = @"Images/Test.png";
                    break;
                case DataunitType.type9:          // ことばチェック
                    ImagePath = @"Images/Enquete.png";
                    break;
                default:
                    // Any kind without a case here makes the DataUnitType or IsExpanded setter
                    // throw.
                    throw new System.Exception("DataUnitTypeの値が不正です");
            }
        }
        #endregion

        #region TreeViewItemのための PropertyChanged イベントの定義
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // Raising is skipped when no handler is attached, which avoids a null reference.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

    }
    #endregion
}
