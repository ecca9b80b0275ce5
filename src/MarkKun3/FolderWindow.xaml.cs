/*
 * Dialog that either creates a new data unit or renames an existing one, chosen by whether the key
 * table of the supplied DataSet already has a row. On load it sets the prompt, caps the name
 * length, pre-fills the name in rename mode and sets the title to match. Apply trims the name and
 * rejects an empty one. In create mode it fills the DataSet under the parent ID and test type and
 * calls AddDataunit; in rename mode it writes the name into row 0 and calls EditDataunit. Either
 * way it closes with DialogResult true.
 */
using System;
using System.Windows;
using System.Xml.Serialization;
using System.Data;
using System.Windows.Controls;
using CommonXDAO;
using System.Windows.Interop;
using Definition;
using DataFolderIF;
using QuestionSettingIF;
using static MarkKun3.TestData;
using Core;

namespace MarkKun3
{
    /// <summary>
    /// FolderWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class FolderWindow : Window
    {
        /// <summary>
        /// Entity handed by ref to AddDataunit or EditDataunit when Apply is pressed.
        /// </summary>
        Definition.DataunitEntity dataunitEntity;
        /// <summary>
        /// Public so the caller can read it after the dialog closes; in create mode SetDatataTable
        /// receives it by ref and fills it before it is registered.
        /// </summary>
        public System.Data.DataSet dataunitDs;
        /// <summary>
        /// Used only in create mode, as the parent unit of the new data unit.
        /// </summary>
        private Int64 parentID;
        private MarkKunSetting markKunSetting = null;
        /// <summary>
        /// Defaults to folder; like parentID it is read only in create mode.
        /// </summary>
        private EnumTestType mem_testType;

        /// <summary>
        /// データユニット
        /// </summary>
        /// <param name="dataunitEntity"></param>
        /// <param name="_dataUnitDs"></param>
        /// <param name="_parentID"></param>
        /// <param name="markKunSetting"></param>
        /// <param name="testType"></param>
        public FolderWindow(ref DataunitEntity dataunitEntity, DataSet _dataUnitDs, Int64 _parentID, MarkKunSetting markKunSetting, EnumTestType testType = EnumTestType.folder)
        {
            InitializeComponent();
            this.dataunitEntity = dataunitEntity;
            this.dataunitDs = _dataUnitDs;
            this.parentID = _parentID;
            // markKunSetting is not checked here, but Window_Loaded and btnApply_Click both read
            // its folder label, so it must not be null.
            this.markKunSetting = markKunSetting;
            this.mem_testType = testType;
        }

        /// <summary>
        /// 読込時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.TextBlock1.Text = this.markKunSetting.textFolderNameF + "の名前を入力してください。";

            this.tbxFolderName.MaxLength = DataunitEntity.dataunitName_MaxLength;
            SetTextBox();
            this.tbxFolderName.Focus();

        }
        /// <summary>
        /// テキストボックスに対し、文字列の取得もしくは入力を行う。
        /// </summary>
        private void SetTextBox()
        {
            // A row in the key table means rename mode; only row 0 is ever read or changed.
            if (this.dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count > 0)
            {
                // The cast requires the name column to hold a string; a DBNull value would throw
                // here.
                this.tbxFolderName.Text = (string)this.dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_keyTable_DataunitName()];
                this.Title = markKunSetting.textFolderNameF + "名変更";
            }
            else
            {
                this.Title = markKunSetting.textFolderNameF + "作成";
            }
        }


        /// <summary>
        /// フォルダを作成、または名前を変更する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            string dataunitName = this.tbxFolderName.Text.Trim();
            // A name of only spaces trims to empty, so it shows the message and leaves the dialog
            // open.
            if (dataunitName.Length == 0)
            {
                MessageBox.Show(this.markKunSetting.textFolderNameF + "の名前を入力してください。",
                    ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            //データユニットの登録
            if (this.dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count == 0)
            {
                // Options are passed as null, so a folder created here gets no option entries.
                MainModel.SetDatataTable(ref this.dataunitDs, this.parentID, this.mem_testType, dataunitName, null);
                DataunitIF.DataunitManager.AddDataunit(this.dataunitDs, ref dataunitEntity);
            }
            else
            {
                DataTable dataunitTable = this.dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()];
                // Only the name column of row 0 is changed before EditDataunit saves the DataSet.
                this.dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_keyTable_DataunitName()] = dataunitName;
                DataunitIF.DataunitManager.EditDataunit(this.dataunitDs, ref dataunitEntity);
            }
            // DialogResult true tells the ShowDialog caller that a unit was added or renamed.
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// キャンセル
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // False tells the caller that nothing was saved.
            this.DialogResult = false;
            this.Close();
        }

    }
}
