/*
 * Collects the settings for a linked output. It fills the test name and the year and semester
 * lists, then reads the question category names from the question settings. It adds one row, a
 * check box plus a name box, for each item of the first category only. The getters read the check
 * boxes in the order the rows were added, so the selected item names and their edited
 * large-question names line up index by index. OK requires at least one selected item and a
 * non-blank test name before returning true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Core;
using Definition;
using Definition.QuestionSetting;

namespace DigitalScoring
{
    /// <summary>
    /// C4th連携出力の設定画面。先頭の分類の項目（大問）から出力するものを選び、大問名、テスト名、考査名、入力年度、入力学期を決める。
    /// </summary>
    public partial class OutputC4thWindowForDigitalScoring : Window
    {
        /// <summary>
        /// 先頭の分類名
        /// </summary>
        private string firstCategory = "";

        /// <summary>
        /// 分類項目ごとの（出力するか, 大問名）
        /// </summary>
        private List<KeyValuePair<CheckBox, TextBox>> categoryItemControls = new List<KeyValuePair<CheckBox, TextBox>>();

        /// <param name="dataunitEntity">データユニット</param>
        /// <param name="testID">テストID（テスト名の初期値）</param>
        /// <param name="connectionString">問題設定のDB接続文字列</param>
        /// <param name="questionSettingParentID">問題設定の親データユニットID</param>
        /// <param name="sheetInfoEntity">シート情報エンティティ</param>
        /// <param name="sheetType">シートの種類名</param>
        public OutputC4thWindowForDigitalScoring(DataunitEntity dataunitEntity, long testID, string connectionString, long questionSettingParentID, SheetInfoEntity sheetInfoEntity, string sheetType)
        {
            InitializeComponent();

            // The test name starts as the data unit name for the test ID and can be edited.
            this.txtbTestName.Text = dataunitEntity.GetDataunitName(testID);

            // 年度は4月始まり。今年度の前後1年から選ぶ
            int currentYear = DateTime.Today.Month < 4 ? DateTime.Today.Year - 1 : DateTime.Today.Year;
            // Because the school year starts in April, a date in month 3 of year N falls in school
            // year N-1, and the choices become N-2, N-1 and N. The middle choice is preselected.
            this.cmbYear.ItemsSource = new List<string> { (currentYear - 1).ToString(), currentYear.ToString(), (currentYear + 1).ToString() };
            this.cmbYear.SelectedIndex = 1;
            // The semester choices are fixed labels, and index 0 is preselected.
            this.cmbSemester.ItemsSource = new List<string> { "1学期", "2学期", "3学期", "前期", "後期" };
            this.cmbSemester.SelectedIndex = 0;

            // The settings entity is disposed right after reading, so the rows keep only the names
            // as strings.
            using (var questionSettingEntity = new QuestionSettingEntity(connectionString, questionSettingParentID, sheetInfoEntity, sheetType, BaseDAO.DBType.SQLite))
            {
                List<string> categoryNameList = questionSettingEntity.GetQuestionCategoryNameList();
                // With no categories, no rows are added and the label shows an empty category
                // name. OK then refuses because nothing can be selected.
                if (categoryNameList.Any())
                {
                    this.firstCategory = categoryNameList[0];
                    foreach (string itemName in questionSettingEntity.GetQuestionCategoryItemNamelist(this.firstCategory))
                    {
                        this.AddCategoryItem(itemName);
                    }
                }
            }
            this.tbFirstCategory.Text = "分類：" + this.firstCategory;
            // Called once after the rows exist, so their name boxes start enabled or disabled to
            // match the radio button.
            this.SetCategoryNameEnabled();
        }

        /// <summary>
        /// 分類項目1つ分の行（出力するかのチェックと大問名の入力欄）を足す。大問名の初期値は項目名
        /// </summary>
        private void AddCategoryItem(string itemName)
        {
            var panel = new StackPanel();
            panel.Orientation = Orientation.Horizontal;
            panel.Margin = new Thickness(0, 0, 0, 5);
            var checkBox = new CheckBox();
            checkBox.Content = itemName;
            // Every item starts selected, with its own name as the default large-question name.
            checkBox.IsChecked = true;
            checkBox.Width = 150;
            checkBox.VerticalAlignment = VerticalAlignment.Center;
            var textBox = new TextBox();
            textBox.Text = itemName;
            textBox.Width = 200;
            panel.Children.Add(checkBox);
            panel.Children.Add(textBox);
            this.spCategoryItem.Children.Add(panel);
            // Pairs are kept in the same order as the panel rows, and both getters rely on that
            // order.
            this.categoryItemControls.Add(new KeyValuePair<CheckBox, TextBox>(checkBox, textBox));
        }

        /// <summary>
        /// 大問名は出力するときだけ入力できる
        /// </summary>
        private void SetCategoryNameEnabled()
        {
            foreach (var item in this.categoryItemControls)
            {
                // Only the name boxes follow the radio button. The check boxes, and therefore the
                // selected lists, are not affected by it.
                item.Value.IsEnabled = this.rbtnCategory.IsChecked == true;
            }
        }

        private void rbtnCategory_CheckedChanged(object sender, RoutedEventArgs e)
        {
            this.SetCategoryNameEnabled();
        }

        /// <summary>
        /// 先頭の分類名
        /// </summary>
        public string GetFirstCategory()
        {
            return this.firstCategory;
        }

        /// <summary>
        /// 出力する分類項目名
        /// </summary>
        public List<string> GetSelectedCategoryList()
        {
            // Uses the check box label, which is the original item name, not the edited text.
            return this.categoryItemControls.Where(item => item.Key.IsChecked == true).Select(item => item.Key.Content.ToString()).ToList();
        }

        /// <summary>
        /// 出力する分類項目の大問名（GetSelectedCategoryList と同じ順）
        /// </summary>
        public List<string> GetSelectedC4thCategoryList()
        {
            // Returns the text as typed, even if it is blank.
            return this.categoryItemControls.Where(item => item.Key.IsChecked == true).Select(item => item.Value.Text).ToList();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Selection counts even when the category radio button is off, because the check boxes
            // stay enabled.
            if (!this.GetSelectedCategoryList().Any())
            {
                MessageBox.Show(this, "出力する大問を選択してください。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // Test names made only of whitespace are rejected as well.
            if (string.IsNullOrWhiteSpace(this.txtbTestName.Text))
            {
                MessageBox.Show(this, "テスト名を入力してください。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            this.DialogResult = true;
        }
    }
}
