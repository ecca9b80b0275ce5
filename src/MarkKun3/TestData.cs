/*
 * Holds one node of a tree of tests and folders, with its id, parent id, name, type, child
 * collection and display state, and raises PropertyChanged so bound WPF controls refresh. The full
 * constructor picks an icon path from the type, makes the node visible, decides through
 * SetIsSetableVisiblity whether its visibility may be toggled, and then creates an empty children
 * collection. Visibility and IsDisplays mirror each other: each setter writes the other's backing
 * field and raises both notifications. Expanding a folder-type node swaps its icon between the
 * closed and open folder images.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Definition;


namespace MarkKun3
{
    public class TestData : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts as opaque black; setTextBlock and the Foreground setter replace the brush instead
        /// of changing this one.
        /// </summary>
        private SolidColorBrush _Foreground = new SolidColorBrush(Color.FromRgb(0, 0, 0));
        
        /// <summary>
        /// The constructor maps members to icon images, and SetIcon treats topFolder, folder,
        /// att_topFolder and att_Folder alike.
        /// </summary>
        public enum EnumTestType : int
        {
              topFolder = -1
            , folder = 0
            , exam = 1
            , subject = 2
            , test = 3
            , att_topFolder = -11
            , att_Folder = -10
            , att_year = 4
            , att_subject = 5
            , att_coursework = 6
            ,questionnaire = 9
        }

        private bool _isFrameLess = false;
        /// <summary>
        /// A plain flag with no change notification, so bindings do not see later changes.
        /// </summary>
        public bool IsFrameLess { get => _isFrameLess; set => _isFrameLess = value; }

        public bool IsCombineTest { get; set; } = false;

        public long id { get; set; }
        private string _name;
        public string name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                // Raising "name" refreshes bound text; ToString also returns this value.
                OnPropertyChanged("name");
            }
        }

        /// <summary>
        /// A public field, so it raises no notification and WPF binding cannot target it; SetIcon
        /// and SetIsSetableVisiblity read it.
        /// </summary>
        public EnumTestType testType;

        /// <summary>
        /// Only the full constructor creates this; the parameterless constructor leaves it null,
        /// and Clone shares the same instance.
        /// </summary>
        public ObservableCollection<TestData> children { get; set; }

        public long parentID { get; set; }
        /// <summary>
        /// The constructor does not assign this even though it receives the parent; Clone copies
        /// the reference.
        /// </summary>
        public TestData parent { get; set; }

        /// <summary>
        /// Has no notification of its own; the IsExpanded setter raises "imagePath" after SetIcon
        /// changes it.
        /// </summary>
        public string imagePath { get; set; }

        private bool _isExpanded;
        public bool IsExpanded 
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                _isExpanded = value;
                OnPropertyChanged("IsExpanded");

                // アイコン画像の変更
                SetIcon();
                // SetIcon runs after _isExpanded is stored because it reads IsExpanded;
                // "imagePath" is raised even for non-folder types, whose path SetIcon leaves
                // unchanged.
                OnPropertyChanged("imagePath");
            }
        }
        private bool _isSelected;
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        private Visibility _isVisibility;
        /// <summary>
        /// Goes through the Visibility setter so isDisplays is synced and both notifications fire.
        /// </summary>
        public void setVisibility(Visibility tmpVisible)
        {
            _isVisibility = tmpVisible;
            Visibility = tmpVisible;
        }
        public Visibility Visibility
        {
            get
            {
                return _isVisibility;
            }
            set
            {
                _isVisibility = value;
                // Only Visible counts as displayed; Hidden and Collapsed both make isDisplays
                // false.
                if (value == Visibility.Visible)
                {
                    isDisplays = true;
                }
                else
                {
                    isDisplays = false;
                }

                OnPropertyChanged("Visibility");
                OnPropertyChanged("IsDisplays");
            }
        }

        bool isDisplays;

        public bool IsDisplays
        {
            get
            {
                return isDisplays;
            }
            set
            {
                // Writes _isVisibility directly rather than through Visibility, so the two setters
                // do not call each other. False maps to Collapsed, so setting Visibility to Hidden
                // and then IsDisplays to false leaves Collapsed.
                isDisplays = value;

                if (value)
                {
                    _isVisibility = Visibility.Visible;
                }
                else
                {
                    _isVisibility = Visibility.Collapsed;
                }


                OnPropertyChanged("IsDisplays");
                OnPropertyChanged("Visibility");
            }
        }

        /// <summary>
        /// Raises nothing itself; the derived ChangeVisiblityUi_Visiblity raises its own
        /// notification.
        /// </summary>
        bool isSetableVisiblity;
        public bool IsSetableVisiblity
        {
            get
            {
                return isSetableVisiblity;
            }
            set
            {
                isSetableVisiblity = value;
                if (value)
                {
                    ChangeVisiblityUi_Visiblity = Visibility.Visible;
                }
                else
                {
                    // Hidden rather than Collapsed, so the bound element still keeps its layout
                    // space.
                    ChangeVisiblityUi_Visiblity = Visibility.Hidden;
                }
            }
        }


        Visibility changeVisiblityUi_Visiblity;
        public Visibility ChangeVisiblityUi_Visiblity
        {
            get
            {
                return changeVisiblityUi_Visiblity;
            }
            // Private, so this value changes only through IsSetableVisiblity.
            private set
            {
                changeVisiblityUi_Visiblity = value;
                OnPropertyChanged("ChangeVisiblityUi_Visiblity");
            }
        }



        public void setTextBlock(Color tmpColor)
        {
            // Each call makes a new brush, and the Foreground setter raises the notification.
            _Foreground = new SolidColorBrush(tmpColor);
            Foreground = _Foreground;
        }

        public SolidColorBrush Foreground
        {
            get
            {
                return _Foreground;
            }
            set
            {
                _Foreground = value;
                OnPropertyChanged("Foreground");
            }
        }

        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TestData() { }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="_id"></param>
        /// <param name="_parentID"></param>
        /// <param name="_name"></param>
        /// <param name="_testType"></param>
        public TestData(long _id, long _parentID, string _name, EnumTestType _testType,TestData parentTestData, DataunitEntity dataunitEntity)
        {
            // name goes through its setter, but no handler can be attached yet, so the
            // notification reaches no one.
            id = _id;
            parentID = _parentID;
            name = _name;
            testType = _testType;

            // subject, test and att_coursework share Test.png; exam, att_year and att_subject
            // share Exam.png. No default branch exists, so a value outside these cases leaves
            // imagePath null.
            switch (_testType)
            {
                case EnumTestType.att_topFolder:
                case EnumTestType.att_Folder:
                case EnumTestType.folder:
                case EnumTestType.topFolder:
                    imagePath = "Images/Folder.png";
                    break;

                case EnumTestType.exam:
                    imagePath = "Images/Exam.png";
                    break;

                case EnumTestType.subject:
                    imagePath = "Images/Test.png";
                    break;

                case EnumTestType.test:
                    imagePath = "Images/Test.png";
                    break;

                case EnumTestType.questionnaire:
                    imagePath = "Images/Enquete.png";
                    break;

                case EnumTestType.att_year:
                    imagePath = "Images/Exam.png";
                    break;

                case EnumTestType.att_subject:
                    imagePath = "Images/Exam.png";
                    break;

                case EnumTestType.att_coursework:
                    imagePath = "Images/Test.png";
                    break;


            }
            // Uses the setter so isDisplays also becomes true.
            Visibility = Visibility.Visible;

            // Needs testType already set above; parentTestData may be null, which that method
            // handles first.
            SetIsSetableVisiblity(parentTestData,id, testType, dataunitEntity);
            children = new ObservableCollection<TestData>();
        }

        /// <summary>
        /// プロパティ変更のインターフェイスの実装
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // With no subscribers the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        ///  ツリービューのアイコンの設定
        /// </summary>
        private void SetIcon()
        {
            // Non-folder types keep the icon the constructor gave them.
            if (
                testType == EnumTestType.topFolder
                || testType == EnumTestType.folder
                || testType == EnumTestType.att_topFolder
                || testType == EnumTestType.att_Folder)
            {
                if (IsExpanded)
                {
                    imagePath = "Images/Folder-open.png";
                }
                else
                {
                    imagePath = "Images/Folder.png";
                }
            }
        }

        public TestData Clone()
        {
            // A shallow copy built with the parameterless constructor: children and parent are
            // shared, while imagePath is not copied.
            TestData c = new TestData();
            c.id = this.id;
            c.parentID = this.parentID;
            c.parent = this.parent;
            c.name = this.name;

            c.testType = this.testType;
            c.children = this.children;

            // Runs after testType is copied because the IsExpanded setter calls SetIcon, which
            // reads testType; folder-type clones get an icon this way, other clones keep imagePath
            // null.
            c.IsExpanded = this.IsExpanded;
            c.IsSelected = this.IsSelected;
            c.Visibility = this.Visibility;
            c.IsSetableVisiblity = this.IsSetableVisiblity;


            return c;
        }


        /// <summary>
        /// Starts null and is not assigned anywhere in this class.
        /// </summary>
        public System.Data.DataTable numberTable = null;
        public void SetIsSetableVisiblity(TestData parentTestData, long testId, EnumTestType testType, DataunitEntity dataunitEntity)
        {
            // A node with no parent never gets the visibility toggle.
            if (parentTestData == null)
            {
                IsSetableVisiblity = false;
                return;
            }

            switch (testType)
            {
                case EnumTestType.folder:
                    // dataunitEntity is used only in this branch, so for other types a null entity
                    // is not touched.
                    string qTopCode = dataunitEntity.GetOptionValue(testId, "qTopCode");
                    string qMasterCode = dataunitEntity.GetOptionValue(testId, "qMasterCode");
                    // The toggle is allowed only when both options are null or empty; for example,
                    // a folder with any qTopCode value gets false.
                    if (string.IsNullOrEmpty(qTopCode) && string.IsNullOrEmpty(qMasterCode))
                    {
                        IsSetableVisiblity = true;
                    }
                    else
                    {
                        IsSetableVisiblity = false;
                    }
                    break;
                case EnumTestType.exam:
                    IsSetableVisiblity = true;
                    break;
                case EnumTestType.test:
                    // A test directly under a folder or topFolder can be toggled; under an exam or
                    // subject it cannot.
                    if (parentTestData.testType == EnumTestType.folder || parentTestData.testType == EnumTestType.topFolder)
                    {
                        IsSetableVisiblity = true;
                    }
                    else
                    {
                        IsSetableVisiblity = false;
                    }
                    break;
                // subject, questionnaire, topFolder and all att_ types land here.
                default:
                    IsSetableVisiblity = false;
                    break;
            }
        }
    }
}
