/*
 * Event handlers for the test registration window. They switch the answer-sheet number entry
 * between the number, grade-class-number and custom layouts, filter and choose the sheet type, and
 * build the kamoku combo box for that sheet. Other handlers open the number-conversion and Google
 * Classroom dialogs and keep dependent check boxes consistent. They also swap between the
 * sheet-type and frame-less layouts. The methods share window fields: the UcNumber lists shown in
 * stackNumber, convertNumber, sheetDt, dataunitDs and the digit snapshot arrays. Choosing a sheet
 * type picks a number radio button, and its Checked handler then rebuilds stackNumber and
 * recolours the number-conversion button.
 */
using CommonReaderBL;
using Core;
using Definition;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;

namespace MarkKun3
{
    /// <summary>
    /// TestWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class TestWindow : Window
    {
        #region イベント
        /// <summary>
        /// キャンセルボタンを押すと登録をキャンセル
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            //番号検知アルゴリズム類の退避データを保存
            convertNumber.SaveOfPatternList();
            // The pattern-list backup is saved before the window closes, so it is written even
            // when registration is cancelled.
            DialogResult = false;
            Close();
        }
        /// <summary>
        /// 数字選択時に呼ばれるイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rdbNumber_Checked(object sender, RoutedEventArgs e)
        {
            // The stack is cleared first, so only the single number control is shown and controls
            // from the previous layout do not pile up.
            stackNumber.Children.Clear();
            //数字
            stackNumber.Children.Add(ucNumberList[0]);
            // numberConvertsetting holds one flag per layout: index 0 for number, 1 for
            // grade-class-number and 2 for custom. The conversion button appears only when the
            // flag is set and the test type is test or questionnaire. In every other case it is
            // collapsed.
            if (numberConvertsetting[0] == true)
            {
                if (testType == TestData.EnumTestType.test || testType == TestData.EnumTestType.questionnaire)
                {
                    btnNumberConvert.Visibility = Visibility.Visible;
                }
                else
                {
                    btnNumberConvert.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                btnNumberConvert.Visibility = Visibility.Collapsed;
            }
            //色変更
            CheckNumberConvert();
        }
        /// <summary>
        /// 学年クラス番号が選択時に呼ばれるイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rdbGradeClassNumber_Checked(object sender, RoutedEventArgs e)
        {
            // All grade-class-number controls are added in list order. When the frame-less layout
            // is active, this list holds the three controls built by changeFrameLessOrSheetType.
            stackNumber.Children.Clear();
            //学年クラス番号
            for (int i = 0; i < ucGradeClassNumberList.Count; i++)
            {
                stackNumber.Children.Add(ucGradeClassNumberList[i]);
            }
            if (numberConvertsetting[1] == true)
            {
                if (testType == TestData.EnumTestType.test || testType == TestData.EnumTestType.questionnaire)
                {
                    // For grade-class-number the button is also hidden while the frameless layout
                    // or the Prideren test option is selected.
                    if (rbtnAFrameLessType.IsChecked == true || rbtnUsePriderenTest.IsChecked == true)
                    {
                        btnNumberConvert.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        btnNumberConvert.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    btnNumberConvert.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                btnNumberConvert.Visibility = Visibility.Collapsed;
            }
            //色変更
            CheckNumberConvert();
        }

        /// <summary>
        /// 任意選択時に呼ばれるイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rdbCustom_Checked(object sender, RoutedEventArgs e)
        {
            // Same pattern as the number and grade-class handlers, but it uses the custom control
            // list and flag index 2.
            stackNumber.Children.Clear();
            //任意
            for (int i = 0; i < ucCustomizeNumberList.Count; i++)
            {
                stackNumber.Children.Add(ucCustomizeNumberList[i]);
            }
            if (numberConvertsetting[2] == true)
            {
                if (testType == TestData.EnumTestType.test || testType == TestData.EnumTestType.questionnaire)
                {
                    btnNumberConvert.Visibility = Visibility.Visible;
                }
                else
                {
                    btnNumberConvert.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                btnNumberConvert.Visibility = Visibility.Collapsed;
            }
            //色変更
            CheckNumberConvert();
        }

        /// <summary>
        /// リソースの解放を行い、継承元Classにて定義した共通のDispose処理を呼ぶ。
        /// </summary>
        public void Dispose()
        {
            // Disposeメソッドを発行しています。
            //　引数trueは、Managedオブジェクトが破棄されるべき事を意味しています。 
            Dispose(true);
            //Disposeメソッドを発行する為、もはやCallされない為、破棄するリソースがない事を通知しています。
            //　本来ならば、Managedリソースは、自ClassのDisposeメソッドにて処理されます。
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 必要に応じ、リソースの解放を行います
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            //既にリソースが解放されたのかを判定します。
            if (disposed) { return; }

            // Managed members are released only when called through Dispose(). The disposed flag
            // makes a second call return at once, so dataunitDs is never disposed twice.
            if (disposing)
            {

                //余計なオブジェクトを削除します。
                dataunitDs.Dispose();
            }

            //リソースの解放が終った事を記録しておきます。
            disposed = true;
        }

        /// <summary>
        /// シート名入力時のフィルタリングイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbxInputSheet_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Clearing DataContext first makes the combo box rebind to the new DataView, even when
            // the filter text produces the same rows.
            cmbSheetType.DataContext = null;
            // Removing %, *, [, ] and the single quote keeps typed text from acting as a LIKE
            // wildcard or escape, or from ending the quoted literal in the row filter. For
            // example, typing 0*4 leaves 04. Writing the cleaned text back raises TextChanged
            // again only when something was removed, and that second pass has nothing left to
            // strip.
            string inputString = Regex.Replace(tbxInputSheet.Text, @"[%\[\]\*']", "");
            tbxInputSheet.Text = inputString;

            //type専用のフィルタリング
            string filter = "type LIKE 'SN-" + inputString + "%'";
            // The filter is a prefix match on the type column. Input 04 builds type LIKE 'SN-04%',
            // which keeps SN-0417 and drops SN-0500. Empty input keeps every type starting with
            // SN-.
            DataView t = new DataView(sheetDt, filter, "", DataViewRowState.CurrentRows);

            cmbSheetType.DataContext = t;

            // Selecting the first filtered row raises cmbSheetType_SelectionChanged, so the number
            // layout follows the new list before the kamoku box is rebuilt below.
            cmbSheetType.SelectedIndex = 0;
            // While text is typed, the history list is unchecked and locked because it would
            // replace the filtered list. When the box is emptied, history becomes available again
            // only if any history rows exist.
            if (tbxInputSheet.Text.Length > 0)
            {
                cbxSheetHistory.IsChecked = false;
                cbxSheetHistory.IsEnabled = false;
            }
            else if (sheetTypeHistory.SheetTypeHistoryDt.Rows.Count > 0)
            {
                cbxSheetHistory.IsEnabled = true;
            }
            // When the filter matched nothing, SelectedValue is null and setKamokuDbx falls back
            // to the combo box's Text.
            if (cmbSheetType.SelectedValue == null)
            {
                //科目区分生成メソッド
                setKamokuDbx("");
            }
            else
            {
                //科目区分生成メソッド
                setKamokuDbx(cmbSheetType.SelectedValue.ToString());
            }
        }

        /// <summary>
        /// 使うシートから選択するように
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbxSheetHistory_Checked(object sender, RoutedEventArgs e)
        {
            cmbSheetType.DataContext = null;
            // Switching the source to the history table also resets the selection, which runs
            // SelectionChanged for the first history entry.
            cmbSheetType.DataContext = sheetTypeHistory.SheetTypeHistoryDt;
            cmbSheetType.SelectedIndex = 0;
        }

        /// <summary>
        /// シート選択に移行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbxSheetHistory_Unchecked(object sender, RoutedEventArgs e)
        {
            cmbSheetType.DataContext = null;
            // Unchecking restores the full sheet table as the source. The selection returns to its
            // first row.
            cmbSheetType.DataContext = sheetDt;
            cmbSheetType.SelectedIndex = 0;
        }

        /// <summary>
        /// 使用シートの履歴を削除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDeleteHystorySheet_Click(object sender, RoutedEventArgs e)
        {
            // After the history is deleted there is nothing to choose from, so the check box is
            // unchecked, which runs the Unchecked handler and restores sheetDt. It is then
            // disabled.
            sheetTypeHistory.DeleteSheetTypeHistory();
            cbxSheetHistory.IsChecked = false;
            cbxSheetHistory.IsEnabled = false;
        }

        /// <summary>
        /// シートを変更すると番号区分も変更
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbSheetType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //データがないとき
            if (cmbSheetType.Items.Count == 0)
            {
                // An empty list or a null selection happens while DataContext is being swapped.
                // Both are ignored so the lookups below never run without a sheet type.
                return;
            }
            if (cmbSheetType.SelectedValue == null)
            {
                return;
            }
            //設定ファイルから番号区分取得
            using (XControler cTool = new XControler(settingXmlFilePath))
            {
                // Stage one: each numberType node in the settings file carries a type attribute
                // and lists sheet types as child text. The first child equal to the selected sheet
                // wins. Setting IsChecked fires that radio's Checked handler, which rebuilds
                // stackNumber. An unknown attribute value keeps searching.
                string exp = "//sheetInfo/numberType";
                XmlNodeList nl = cTool.getSelectNodes(exp);
                foreach (XmlNode n in nl)
                {
                    string numberTypeVal = n.Attributes["type"].Value;
                    foreach (XmlNode cn in n.ChildNodes)
                    {
                        if (cn.InnerText == cmbSheetType.SelectedValue.ToString())
                        {
                            switch (numberTypeVal)
                            {
                                case "number":
                                    rdbNumber.IsChecked = true;
                                    return;
                                case "gradeClassNumber":
                                    rdbGradeClassNumber.IsChecked = true;
                                    return;
                                case "customize":
                                    rdbCustom.IsChecked = true;
                                    return;
                            }
                        }
                    }
                }
            }

            //item sheetInfo/numberTypeない場合は種類からきめる
            DataRow dr = sheetDt.AsEnumerable().Where<DataRow>(s => s.Field<string>("type") == cmbSheetType.SelectedValue.ToString()).First();
            int msType = 0;
            if (int.TryParse(dr["markGroupType"].ToString(), out msType))
            {
                msType = int.Parse(dr["markGroupType"].ToString());
            }
            // Bit 4 selects grade-class-number. For example, 5 or 4 takes this branch.
            if ((msType & 4) == 4)
            {
                rdbGradeClassNumber.IsChecked = true;
                return;
            }
            // (msType | 1) == 1 holds only for 0 and 1. So 1, or an unparsable value, selects
            // number here. 2 gives 3, and 3 stays 3, so both fall through to the sheet database.
            if ((msType | 1) == 1)
            {
                // When the user last worked in the frame-less layout and that radio is still
                // checked, the three-field grade-class entry is used even for a number-type sheet.
                string rememberSheetType = ConfigControler.GetUserConfigValue("IsSheetTypeOrFrameLessType", "SheetType");
                if (rememberSheetType == "FrameLessType")
                {
                    if (rbtnAFrameLessType.IsChecked == true)
                    {
                        rdbGradeClassNumber.IsChecked = true;
                    }
                    else
                    {
                        rdbNumber.IsChecked = true;
                    }
                }
                else
                {
                    rdbNumber.IsChecked = true;
                }
                return;
            }

            //上のグローバルなければシートから取得
            SheetInfoEntity sheetInfoEntity = SheetInfoEntity.CreateSheetInfoEntity(sheetInfoConnectionString, customSheetDirectoryPath, new List<string>() { cmbSheetType.SelectedValue.ToString() }, Core.BaseDAO.DBType.SQLite);
            DataTable dt = sheetInfoEntity.GetSheettypenameAndKeyTypeDt();
            int key = int.Parse(dt.Rows[0][SheetInfoEntity.GetColumnName_SheetTypeAndKeyTypeDt_KeyType()].ToString());
            if (key == 1)
            {
                rdbNumber.IsChecked = true;
                return;
            }
            if (key == 4 || key == 5)
            {
                rdbGradeClassNumber.IsChecked = true;
                return;
            }
        }

        /// <summary>
        /// 番号変換を開く
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnNumberConbert_Click(object sender, RoutedEventArgs e)
        {
            //番号検知設定を行う
            NumberConverter cpNumberConvert = convertNumber.Copy();
            // The dialog is given convertNumber itself, along with the current layout's number
            // table and type. It is also told whether the number area is editable, which is false
            // after Classroom roster use disables it.
            NumberConvertWindow dlg = new NumberConvertWindow(convertNumber, CreateNumberTypeDt(), GetNumberType(), dataunitEntity.ConnectionString, stackNumber.IsEnabled);
            dlg.Owner = this;
            dlg.Icon = Icon;
            var r = dlg.ShowDialog();
            //成功
            if (r == true)
            {
                //色変更
                CheckNumberConvert();
            }
            else
            {
                // On cancel, the snapshot taken by Copy before the dialog opened is put back. Any
                // changes the dialog made to convertNumber are dropped.
                convertNumber = cpNumberConvert;
            }
        }

        /// <summary>
        /// メインモデルの番号種類のデータテーブルを作成
        /// </summary>
        /// <returns></returns>
        private DataTable CreateNumberTypeDt()
        {
            // The table is built from whichever control list is visible. The method returns null
            // when no radio is checked, which happens briefly while changeFrameLessOrSheetType
            // clears rdbNumber.
            if (rdbNumber.IsChecked == true)
            {
                return convertNumber.GetNumberTypeDt(ucNumberList);
            }
            if (rdbGradeClassNumber.IsChecked == true)
            {
                return convertNumber.GetNumberTypeDt(ucGradeClassNumberList);
            }
            if (rdbCustom.IsChecked == true)
            {
                return convertNumber.GetNumberTypeDt(ucCustomizeNumberList);
            }
            return null;
        }

        /// <summary>
        /// 番号検知設定の有無でボタンの色を変更
        /// </summary>
        private void CheckNumberConvert()
        {
            //数字
            if (rdbNumber.IsChecked == true)
            {
                // Each layout has its own table in stringConvertSettingDs, named after the
                // numberType enum value. Only the checked layout's table decides the colour.
                ChangeButtonColor(convertNumber.stringConvertSettingDs.Tables[MainModel.numberType.number.ToString()]);
            }
            //学年クラス番号
            if (rdbGradeClassNumber.IsChecked == true)
            {
                ChangeButtonColor(convertNumber.stringConvertSettingDs.Tables[MainModel.numberType.gradeClassNumber.ToString()]);
            }
            //任意
            if (rdbCustom.IsChecked == true)
            {
                ChangeButtonColor(convertNumber.stringConvertSettingDs.Tables[MainModel.numberType.customize.ToString()]);
            }
        }

        /// <summary>
        /// 番号検知の打出設定の有無で色変更
        /// </summary>
        /// <param name="stringConvertSettingDt">番号検知の打出設定データ</param>
        private void ChangeButtonColor(DataTable stringConvertSettingDt)
        {
            // DefaultView.Count counts rows the view currently exposes. Any row turns the button
            // orange (255, 80, 0) as a cue that a setting exists. No rows turns it black.
            if (stringConvertSettingDt.DefaultView.Count > 0)
            {
                //番号検知の打出設定は有設定なのでオレンジ色
                btnNumberConvert.Foreground = new SolidColorBrush(Color.FromRgb(255, 80, 0));
            }
            else
            {
                //番号検知の打出設定は無設定
                btnNumberConvert.Foreground = new SolidColorBrush(Color.FromRgb(0, 0, 0));
            }
        }

        /// <summary>
        /// 番号検知の結果を登録
        /// </summary>
        private void SaveNumberConvert()
        {
            // The ID comes from the first row of the key table, so the dataunit must already be
            // stored there before this is called. Each checked layout's settings go both to the
            // database and to the user config.
            long dataunitId = long.Parse(dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_KeyTable_ID()].ToString());
            //数字が選択されているとき
            if (rdbNumber.IsChecked == true)
            {
                convertNumber.Save(dataunitId, MainModel.numberType.number, dataunitEntity.ConnectionString);
                convertNumber.SaveForConfig(MainModel.numberType.number);
            }
            //学年クラス番号が選択されているとき
            if (rdbGradeClassNumber.IsChecked == true)
            {
                convertNumber.Save(dataunitId, MainModel.numberType.gradeClassNumber, dataunitEntity.ConnectionString);
                convertNumber.SaveForConfig(MainModel.numberType.gradeClassNumber);
            }
            //任意が選択されているとき
            if (rdbCustom.IsChecked == true)
            {
                convertNumber.Save(dataunitId, MainModel.numberType.customize, dataunitEntity.ConnectionString);
                convertNumber.SaveForConfig(MainModel.numberType.customize);
            }
        }

        /// <summary>
        /// 番号の種類を取得
        /// </summary>
        /// <returns></returns>
        private MainModel.numberType GetNumberType()
        {
            if (rdbNumber.IsChecked == true)
            {
                return MainModel.numberType.number;
            }
            if (rdbGradeClassNumber.IsChecked == true)
            {
                return MainModel.numberType.gradeClassNumber;
            }
            if (rdbCustom.IsChecked == true)
            {
                return MainModel.numberType.customize;
            }
            // With nothing checked, the number type is reported, so the conversion dialog always
            // receives a valid type.
            return MainModel.numberType.number;
        }

        /// <summary>
        /// 科目名選択時のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbSheetType_DropDownClosed(object sender, EventArgs e)
        {
            // Passing "" makes setKamokuDbx use the combo box's Text, which holds the sheet just
            // chosen from the drop-down.
            setKamokuDbx("");
        }

        /// <summary>
        /// 科目情報が選択された際の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CB_DropDownClosed(object sender, EventArgs e)
        {
            // hasUserHandle gates recording, so only drop-down closes counted as user actions
            // update selectKamoku.
            if (hasUserHandle)
            {
                ComboBox cmbKamoku = (ComboBox)sender;
                selectKamoku = cmbKamoku.Text;
            }
        }

        /// <summary>
        /// 科目名ドロップダウンの表示・処理
        /// </summary>
        /// <param name="sheetType"></param>
        private void setKamokuDbx(string sheetType)
        {
            #region settingdataから取得
            // These defaults apply when the settings file has no KamokuControl node: the fixed
            // group title and no initial selection.
            string kamokuControlText = "解答科目設定";//初期値
            int kamokuSelectedIndex = -1;
            using (XControler cTool = new XControler(settingXmlFilePath))
            {
                string xPath = "//testInfo/KamokuControl";
                XmlNode xn = cTool.getTargetSingleNode(xPath);
                if (xn != null)
                {
                    //visibleがfalseの場合は科目選択コンボボックス非表示の為処理抜ける
                    if (!bool.Parse(xn.Attributes["visible"].Value))
                    {
                        // A visible="false" node ends the method before any panel is removed or
                        // built.
                        return;
                    }
                    //タイトル
                    kamokuControlText = xn.Attributes["text"].Value;
                    //初期選択
                    kamokuSelectedIndex = int.Parse(xn.Attributes["selectedIndex"].Value);
                    //エラー名
                    KamokuErrorName = xn.Attributes["errorName"].Value;
                }
            }
            #endregion
            //既存は消す
            wPanel.Children.Remove(tmpWPanel_customs);

            string setSheetType;
            // An explicit sheet type from the caller wins. Otherwise the sheet combo box's
            // displayed text is used.
            if (sheetType != "")
            {
                setSheetType = sheetType;
            }
            else
            {
                setSheetType = cmbSheetType.Text;
            }

            // The kamoku panel is built only for type1 dataunits and only when the sheet type has
            // a row in sheetDt. Otherwise the panel removed above is not replaced.
            Definition.DataunitType dataunitType = dataunitEntity.GetDataunitType(parentID);
            if (dataunitType == Definition.DataunitType.type1)
            {
                DataRow[] drs = sheetDt.Select("type = '" + setSheetType + "'");
                if (drs.Length != 0)
                {//科目数1以上
                    #region 科目行WrapPanelづくり

                    // A new WrapPanel is created each time and kept in tmpWPanel_customs.
                    // SelectKamoku and getSelectedKamoku later search it for the GroupBox and its
                    // ComboBox.
                    tmpWPanel_customs = new WrapPanel
                    {
                        Orientation = Orientation.Vertical,
                        Margin = new Thickness(5, 5, 5, 5)
                    };
                    DockPanel.SetDock(tmpWPanel_customs, Dock.Top);

                    #region groupBox
                    GroupBox gBox = new GroupBox
                    {
                        Margin = new Thickness(5, 5, 5, 5),
                        Header = kamokuControlText,
                    };
                    tmpWPanel_customs.Children.Add(gBox);

                    #region cmb
                    ComboBox cmbKamoku = new ComboBox();
                    cmbKamoku.Name = "cmbKamoku";
                    // The handler records the user's pick in selectKamoku when the drop-down
                    // closes.
                    cmbKamoku.DropDownClosed += new System.EventHandler(CB_DropDownClosed);
                    cmbKamoku.Width = 128;
                    cmbKamoku.Height = 25;
                    cmbKamoku.Margin = new Thickness(10, 10, 10, 10);
                    cmbKamoku.IsEditable = false;
                    //科目タイプある場合
                    if (drs[0]["kamokuType"].ToString() != "")
                    {
                        // kamokuType is a comma list. For example, "a,b,c" gives three items in
                        // that order. Kamokus keeps the raw text.
                        Kamokus = drs[0]["kamokuType"].ToString();
                        string[] kamokuTypes = Kamokus.Split(',');
                        for (int i = 0; i < kamokuTypes.Length; i++)
                        {
                            cmbKamoku.Items.Add(kamokuTypes[i]);
                        }
                        // For SN-0417 the first item is always preselected and recorded, ignoring
                        // the configured index.
                        if (setSheetType == "SN-0417")
                        {
                            cmbKamoku.SelectedIndex = 0;
                            selectKamoku = cmbKamoku.Items[0].ToString();
                        }
                        else
                        {
                            // The configured index is used only when it is in range. With two
                            // items, index 2 gives -1, meaning no selection. selectKamoku is set
                            // only for an index from 0 up to Count − 1.
                            cmbKamoku.SelectedIndex = kamokuSelectedIndex < cmbKamoku.Items.Count ? kamokuSelectedIndex : -1;
                            //選んだ科目を記録
                            if (kamokuSelectedIndex > -1 && kamokuSelectedIndex < cmbKamoku.Items.Count)
                            {
                                selectKamoku = cmbKamoku.Items[kamokuSelectedIndex].ToString();
                            }
                        }
                    }
                    else//科目タイプないとき
                    {
                        // A sheet without kamoku types gets a disabled box holding one empty item,
                        // so getSelectedKamoku returns "".
                        cmbKamoku.IsEnabled = false;
                        cmbKamoku.Items.Add("");
                    }
                    gBox.Content = cmbKamoku;
                    #endregion

                    #endregion
                    //アップデートして
                    UpdateLayout();
                    //Wpanelにのせて
                    wPanel.Children.Add(tmpWPanel_customs);
                    //アップデート
                    UpdateLayout();
                    #endregion
                }
            }
        }

        /// <summary>
        /// 科目情報で選択済のものをドロップダウンに反映させる
        /// </summary>
        private void SelectKamoku()
        {
            // This runs only when setKamokuDbx built a panel with children and the key table
            // already holds a stored dataunit whose option can be read.
            if (tmpWPanel_customs != null && tmpWPanel_customs.Children.Count > 0 && dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count > 0)
            {
                string kamoku = dataunitEntity.GetOptionValue(long.Parse(dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_KeyTable_ID()].ToString()), "科目");
                for (int i = 0; i < tmpWPanel_customs.Children.Count; i++)
                {
                    // WrapPanelからGroupBoxを取得
                    GroupBox groupBox = GetChildElement<GroupBox>(tmpWPanel_customs, i);
                    if (groupBox != null)
                    {
                        // 選択済の科目をComboBoxに設定
                        ComboBox cmbKamoku = (ComboBox)groupBox.Content;
                        // The index is cleared before Text is set because the box is not editable.
                        // The saved kamoku then shows only if it matches an item. selectKamoku
                        // takes the stored value either way.
                        cmbKamoku.SelectedIndex = -1;
                        cmbKamoku.Text = kamoku;
                        selectKamoku = kamoku;
                        // Only the first GroupBox is used. setKamokuDbx puts exactly one in the
                        // panel.
                        break;
                    }
                }

            }
        }


        /// <summary>
        /// 科目ドロップダウンの選択済み情報を渡す
        /// </summary>
        /// <returns></returns>
        private string getSelectedKamoku()
        {
            // W.Panelの子要素の数ループ
            for (int i = 0; i < tmpWPanel_customs.Children.Count; i++)
            {
                // WrapPanelからGroupBoxを取得
                GroupBox groupBox = GetChildElement<GroupBox>(tmpWPanel_customs, i);
                // The first GroupBox found decides the result, and an empty or missing text is
                // returned as "". The method relies on tmpWPanel_customs having been created by
                // setKamokuDbx.
                if (groupBox != null)
                {
                    // ComboBoxの選択済の科目を取得
                    ComboBox cmbKamoku = (ComboBox)groupBox.Content;
                    if (string.IsNullOrEmpty(cmbKamoku.Text))
                    {
                        return "";
                    }
                    else
                    {
                        return cmbKamoku.Text;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// 科目情報などのドロップダウン取得
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="reference"></param>
        /// <param name="childIdx"></param>
        /// <returns></returns>
        private T GetChildElement<T>(DependencyObject reference, int childIdx) where T : FrameworkElement
        {
            // Depth-first search of the visual tree below child childIdx. That child is returned
            // when it is a T. Otherwise its own children are searched in order, and the first
            // match found is returned.
            DependencyObject objChild = VisualTreeHelper.GetChild(reference, childIdx);
            if (objChild == null)
            {
                return null;
            }
            if (objChild is T)
            {
                return objChild as T;
            }
            else
            {
                int childCount = VisualTreeHelper.GetChildrenCount(objChild);
                // objReturn starts as reference and is replaced by each recursive result. A null
                // from one branch lets the loop try the next sibling.
                DependencyObject objReturn = reference;

                for (int i = 0; i < childCount; i++)
                {
                    objReturn = GetChildElement<T>(objChild, i);
                    if (objReturn != null)
                    {
                        break;
                    }
                }
                return objReturn as T;
            }
        }

        /// <summary>
        /// ClassroomSetting設定window起動イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnGoogleClassroomSetting_Click(object sender, RoutedEventArgs e)
        {
            // The explanation window appears until the user config records that it was already
            // acknowledged. Closing it without a true result ends the handler before the settings
            // window opens.
            bool isCheckedGCRDescriptionAgain = bool.Parse(ConfigControler.GetUserConfigValue("IsCheckedGCRDescriptionAgain", "false"));
            //試験登録画面のみ適用
            if (isCheckedGCRDescriptionAgain == false)
            {
                GCR_TestExplanationWindow d = new GCR_TestExplanationWindow();
                d.Owner = this;
                d.Title = ConfigControler.GetAppConfigValue("ApplicationDisplayName", "");
                if (false == d.ShowDialog())
                {
                    return;
                }
            }

            // Only type1 dataunits open the settings window with isExamineeOnly false. All other
            // types pass true.
            bool isExamineeOnly = true;
            if (dataunitEntity.GetDataunitType(parentID) == DataunitType.type1)
            {
                isExamineeOnly = false;
            }
            // The previous course ID and roster flag are passed in, so reopening the window shows
            // the earlier choices.
            GCR_SettingClassWindow = new GCR_SettingClassWindow(courseIdStr, isCheckcUsedNameList_GoogleClassroom, isExamineeOnly);

            GCR_SettingClassWindow.Owner = this;
            GCR_SettingClassWindow.Icon = Icon;

            // Accepting stores the course ID and roster flag and shows the configured marker.
            // Cancelling clears both and hides the marker, so an earlier Classroom setting is
            // dropped too.
            if (GCR_SettingClassWindow.ShowDialog().Value)
            {
                isCreateGoogleClassroomSetting = true;
                tbkIsSettingGoogleClassroom.Visibility = Visibility.Visible;

                // ここで受け取った値を設定
                courseIdStr = GCR_SettingClassWindow.dataunitOptionValue_couseId;
                isCheckcUsedNameList_GoogleClassroom = GCR_SettingClassWindow.isCheckedUsedNameList_GoogleClassroom;//ClassroomSettingで「児童 生徒名前のリストから記入」にチェックを入れたかどうか
            }
            else
            {
                isCreateGoogleClassroomSetting = false;
                tbkIsSettingGoogleClassroom.Visibility = Visibility.Collapsed;
                courseIdStr = "";
                isCheckcUsedNameList_GoogleClassroom = false;
            }

            //Classroom設定で「児童生徒名簿から」にチェック入れたら、解答用紙番号設定は使用不可にしてユーザーが触らないように
            if (isCreateGoogleClassroomSetting == true && isCheckcUsedNameList_GoogleClassroom == true)
            {
                // With the roster in use, the number-setting group is disabled so it cannot be
                // edited. Any other outcome re-enables it.
                this.gbxNumberSetting.IsEnabled = false;
            }
            else
            {
                this.gbxNumberSetting.IsEnabled = true;
            }

        }
        /// <summary>
        /// 子供の情報を隠す：チェック入れた場合(追加)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CbxHiddenExamineeData_Checked(object sender, RoutedEventArgs e)
        {
            isEnabledChange_chkVisibleStudentInfo();
        }
        /// <summary>
        /// 子供の情報を隠す：チェック外した場合(追加)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CbxHiddenExamineeData_Unchecked(object sender, RoutedEventArgs e)
        {
            isEnabledChange_chkVisibleStudentInfo();
        }

        /// <summary>
        /// 子供の情報を隠す：チェックで生徒の名簿には氏名を表示する項目を制御
        /// </summary>
        private void isEnabledChange_chkVisibleStudentInfo()
        {
            //子供の情報を隠すにチェック入れてるとき(追加)
            if (this.cbxHiddenExamineeData.IsChecked == true)
            {
                // Hiding examinee data forces the student-info option off and locks it. Unhiding
                // only unlocks it and leaves it unchecked.
                chkVisibleStudentInfo.IsEnabled = false;
                chkVisibleStudentInfo.IsChecked = false;
            }
            //子供の情報を隠すにチェック入れてないとき(追加)
            else
            {
                chkVisibleStudentInfo.IsEnabled = true;
            }
        }


        /// <summary>
        /// 分散採点を使う(追加)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RbtUseDistributedScoring_Use_Checked(object sender, RoutedEventArgs e)
        {
            isEnabledChange_cbxHiddenExamineeData();
        }

        /// <summary>
        /// 分散採点を使わない(追加)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RbtUseDistributedScoring_NotUse_Checked(object sender, RoutedEventArgs e)
        {
            isEnabledChange_cbxHiddenExamineeData();
        }

        /// <summary>
        /// 分散採点が使うか使わないかで子供の情報を隠すを制御
        /// </summary>
        private void isEnabledChange_cbxHiddenExamineeData()
        {
            //分散採点を使うにチェック入れてるとき(追加)
            if (this.rbtUseDistributedScoring_Use.IsChecked == true)
            {
                // Hiding examinee data is available only with distributed scoring. Turning scoring
                // off unchecks it, which raises its Unchecked handler and unlocks
                // chkVisibleStudentInfo again.
                this.cbxHiddenExamineeData.IsEnabled = true;
            }
            //分散採点を使わないにチェック入れてるとき(追加)
            else
            {
                this.cbxHiddenExamineeData.IsEnabled = false;
                this.cbxHiddenExamineeData.IsChecked = false;
            }
        }

        /// <summary>
        /// LESS/SHEETをノーマルで開いた時の処理
        /// </summary>
        /// <param name="isFrameSheet"></param>
        private void firstLoadEvent(bool isFrameSheet)
        {
            //番号の種類を取得
            var numberType = ConfigControler.GetUserConfigValue("NumberType", "");

            // The NumberType value from the user config decides, in changeFrameLessOrSheetType,
            // which control list supplies the remembered digits.
            rememberSheet(numberType, isFrameSheet);
        }

        /// <summary>
        /// LESS/SHEET用の制御
        /// </summary>
        /// <param name="numberType"></param>
        /// <param name="isFrameSheet"></param>
        private void rememberSheet(string numberType, bool isFrameSheet)
        {
            // Before the sheet-type layout is shown, the current grade-class values are copied
            // into frameLess_defaultDigitList, which needs an entry for each grade-class control.
            // They become the defaults the next time the frame-less controls are built.
            if (isFrameSheet)
            {
                changeFrameLessOrSheetType(numberType, isFrameSheet);
            }
            else
            {
                for (int i = 0; i < ucGradeClassNumberList.Count; i++)
                {
                    frameLess_defaultDigitList[i] = ucGradeClassNumberList[i].numericUpDown.Value.ToString();
                }

                changeFrameLessOrSheetType(numberType, isFrameSheet);
            }
        }

        /// <summary>
        /// LESS/SHEET用のタイプを切り替えた時の処理
        /// </summary>
        /// <param name="numberType"></param>
        /// <param name="isFrameSheet"></param>
        private void changeFrameLessOrSheetType(string numberType, bool isFrameSheet)
        {
            if (isFrameSheet)
            {
                #region LESS/SHEETだったら表示
                //一時的に画面にある値を保管
                if ((string.IsNullOrEmpty(numberType) && (bool)rdbNumber.IsChecked)                                                      //global.xmlに何も書いてなかった場合
                    || !string.IsNullOrEmpty(numberType) && int.Parse(numberType) == 0)                                                  //global.xmlに書いていた場合
                {
                    nowNumberDigitList = new string[ucNumberList.Count];

                    for (int i = 0; i < ucNumberList.Count; i++)
                    {
                        nowNumberDigitList[i] = ucNumberList[i].numericUpDown.Value.ToString();
                    }
                }

                else
                {
                    nowNumberDigitList = new string[ucGradeClassNumberList.Count];

                    for (int i = 0; i < ucGradeClassNumberList.Count; i++)
                    {
                        nowNumberDigitList[i] = ucGradeClassNumberList[i].numericUpDown.Value.ToString();
                    }
                }

                stpFrameLessType.Visibility = Visibility.Visible;
                stpSheetType.Visibility = Visibility.Collapsed;
                btnNumberConvert.Visibility = Visibility.Collapsed;

                // The frame-less layout replaces the grade-class controls with three new UcNumber
                // controls. From here on, the same list serves both layouts.
                ucGradeClassNumberList = new List<UcNumber>();

                #region LESS/SHEET専用の番号検知用設定値
                // Each position pairs one control with its range: the first gets 0–1, the second
                // 0–2 and the third 0–11. The defaults come from frameLess_defaultDigitList at the
                // same index, which must hold at least three integers.
                frameLess_minDigitList = "0,0,0".Split(',');
                frameLess_maxDigitList = "1,2,11".Split(',');
                #endregion

                string[] frameLessNumberTypes = { "年", "クラス", "番号" };

                for (int r = 0; r < frameLessNumberTypes.Length; r++)
                {
                    ucGradeClassNumberList.Add
                        (new UcNumber(frameLessNumberTypes[r], double.Parse(frameLess_minDigitList[r]), double.Parse(frameLess_maxDigitList[r]), int.Parse(frameLess_defaultDigitList[r])));
                }

                stackNumber.Children.Clear();
                //学年クラス番号
                for (int i = 0; i < ucGradeClassNumberList.Count; i++)
                {
                    stackNumber.Children.Add(ucGradeClassNumberList[i]);
                }

                #endregion
            }
            else
            {
                #region LESS/SHEETでない時非表示
                //一時的に画面にある値を保管
                stackNumber.Children.Clear();
                // The same test as above decides whether the number controls or the grade-class
                // controls are put back into stackNumber.
                if ((string.IsNullOrEmpty(numberType) && (bool)rdbNumber.IsChecked)                                                      //global.xmlに何も書いてなかった場合
                    || !string.IsNullOrEmpty(numberType) && int.Parse(numberType) == 0)                                                  //global.xmlに書いていた場合
                {
                    for (int i = 0; i < ucNumberList.Count; i++)
                    {
                        stackNumber.Children.Add(ucNumberList[i]);
                    }

                }

                else
                {
                    //学年クラス番号
                    for (int i = 0; i < ucGradeClassNumberList.Count; i++)
                    {
                        stackNumber.Children.Add(ucGradeClassNumberList[i]);
                    }

                    // A one-entry snapshot came from the number layout. When the target is not
                    // "0", the snapshot is retaken from the grade-class controls so it has one
                    // value per control.
                    if (nowNumberDigitList.Count() == 1 && numberType != "0")//初回もしくは数字の表示から変わった場合。
                    {//ucNumberListにgradeClassNumber用のデータを記録
                        nowNumberDigitList = new string[ucGradeClassNumberList.Count];

                        for (int i = 0; i < ucGradeClassNumberList.Count; i++)
                        {
                            nowNumberDigitList[i] = ucGradeClassNumberList[i].numericUpDown.Value.ToString();
                        }
                    }
                    // The frame-less controls are reused for grade-class entry by restoring their
                    // grade-class ranges and snapshot values. Range is set before Value so the
                    // value is not clamped to the frame-less limits. The snapshot must not be
                    // longer than the control list.
                    for (int i = 0; i < nowNumberDigitList.Length; i++)
                    {
                        ucGradeClassNumberList[i].numericUpDown.Minimum = int.Parse(gradeClassNumber_minDigitList[i]);
                        ucGradeClassNumberList[i].numericUpDown.Maximum = int.Parse(gradeClassNumber_maxDigitList[i]);
                        ucGradeClassNumberList[i].numericUpDown.Value = int.Parse(nowNumberDigitList[i]);
                    }
                }

                stpFrameLessType.Visibility = Visibility.Collapsed;
                stpSheetType.Visibility = Visibility.Visible;
                // For subject registration the button is left as it is. For other test types it is
                // shown again after the frame-less layout hid it.
                if (testType != TestData.EnumTestType.subject)//科目データ登録の場合、普通段階で押せるようになっている
                {
                    btnNumberConvert.Visibility = Visibility.Visible;
                }


                // Clearing rdbNumber first means the SelectionChanged call can set it again and
                // raise Checked. It then chooses the number layout for the selected sheet and
                // rebuilds stackNumber. That handler does not use sender or e, so null is passed.
                rdbNumber.IsChecked = false;
                cmbSheetType_SelectionChanged(null, null);
                #endregion
            }
        }

        /// <summary>
        /// セットタイプが変更された時のイベント
        /// </summary>
        /// <param name="isFrameSheet"></param>
        private void sheetTypeSelectionChange(bool isFrameSheet)
        {
            //セットタイプ変更の初めだけ番号の種類を取得する
            //1度変更後は、LESS/SHEET表示前の番号種類を保持したものを視認しやすくする為
            string numberType = "";

            //設定ファイルから番号の種類を取得
            if (changedSheetType == false)
            {
                //番号の種類を取得
                numberType = ConfigControler.GetUserConfigValue("NumberType", "");
                // On the first switch the number type comes from the user config. Subject
                // registration overrides it with the parent dataunit's numberType option when one
                // exists.
                DataSet parentDataunitDs = dataunitEntity.GetDataunitDs(parentID);
                //科目データ登録の場合、データユニットの数値を参照し、番号の種類を取得
                if (testType == TestData.EnumTestType.subject)
                {
                    //オプションテーブルを参照
                    foreach (DataRow dr in parentDataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].Rows)
                    {
                        string optionName = (string)dr[DataunitEntity.GetColumnName_OptionTable_OptionName()];
                        //データユニットが数値形式かどうか確認
                        if (optionName == "numberType")
                        {
                            numberType = dr[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
                        }
                    }
                }
            }
            //LESS/SHEET表示から切り替える場合
            else
            {
                // After a switch has already happened, the type comes from the visible radio
                // button instead: "0" when number is checked and "1" otherwise. This keeps the
                // layout the user last saw.
                if (rdbNumber.IsChecked.HasValue)
                {
                    if (rdbNumber.IsChecked.Value)
                    {
                        numberType = "0";
                    }
                    else
                    {
                        numberType = "1";
                    }
                }
            }
            if (isFrameSheet)
            {
                changeFrameLessOrSheetType(numberType, isFrameSheet);
            }
            else
            {
                // As in rememberSheet, the grade-class values are kept as frame-less defaults
                // before the sheet-type layout replaces them.
                for (int i = 0; i < ucGradeClassNumberList.Count; i++)
                {
                    frameLess_defaultDigitList[i] = ucGradeClassNumberList[i].numericUpDown.Value.ToString();
                }
                changeFrameLessOrSheetType(numberType, isFrameSheet);
            }
        }

        /// <summary>
        /// セットタイプに変更した時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbtnSheetType_Click(object sender, RoutedEventArgs e)
        {
            // The switch runs only when the sheet-type panel is hidden, so clicking the already
            // active type does nothing. The flag is set afterwards, so only the very first switch
            // reads the config.
            if (stpSheetType.Visibility == Visibility.Collapsed)
            {
                sheetTypeSelectionChange(false);
                changedSheetType = true;
            }
        }

        /// <summary>
        /// LESS/SHEET型に変更した時のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbtnAFrameLessType_Click(object sender, RoutedEventArgs e)
        {
            // Same guard for the frame-less panel. Switching to it sets changedSheetType too.
            if (stpFrameLessType.Visibility == Visibility.Collapsed)
            {
                sheetTypeSelectionChange(true);
                changedSheetType = true;
            }
        }

        /// <summary>
        /// サイズ変更時のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbtnSheetSize_Click(object sender, RoutedEventArgs e)
        {
            // The checks run in order, so if several radios were checked, the last matching size
            // in this order wins. None checked keeps the previous size.
            if ((bool)rbtnA5.IsChecked)
            {
                frameLessSheetSize = Definition.Enums.FrameLessSheetSize.A5;
            }
            if ((bool)rbtnA4.IsChecked)
            {
                frameLessSheetSize = Definition.Enums.FrameLessSheetSize.A4;

            }
            if ((bool)rbtnA3.IsChecked)
            {
                frameLessSheetSize = Definition.Enums.FrameLessSheetSize.A3;
            }
            if ((bool)rbtnB5.IsChecked)
            {
                frameLessSheetSize = Definition.Enums.FrameLessSheetSize.B5;
            }
            if ((bool)rbtnB4.IsChecked)
            {
                frameLessSheetSize = Definition.Enums.FrameLessSheetSize.B4;
            }
        }

        /// <summary>
        /// 解答用紙の片面両面変更時のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbtnSheetSide_Click(object sender, RoutedEventArgs e)
        {
            // Single and double side are checked separately. Neither checked leaves the current
            // value.
            if ((bool)rbtnSingleSide.IsChecked)
            {
                frameLessSheetSide = Definition.Enums.FrameLessSheetSide.SingleSide;
            }
            if ((bool)rbtnDoubleSide.IsChecked)
            {
                frameLessSheetSide = Definition.Enums.FrameLessSheetSide.DoubleSide;
            }
        }

        /// <summary>
        /// LESS/SHEET用の情報設置
        /// </summary>
        private void setFrameLessInfomation()
        {
            // Both option rows are looked up by name in dataunitDs's option table. When the stored
            // text is not a valid enum name, TryParse writes the enum's default value into the
            // field.
            DataRow rowOfSheetSide = dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].AsEnumerable().Where<DataRow>(r => r[DataunitEntity.GetColumnName_OptionTable_OptionName()].ToString() == "FrameLessSheetSide").FirstOrDefault();
            Enum.TryParse(rowOfSheetSide[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString(), out frameLessSheetSide);

            DataRow rowOfSheetSize = dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].AsEnumerable().Where<DataRow>(r => r[DataunitEntity.GetColumnName_OptionTable_OptionName()].ToString() == "FrameLessSheetSize").FirstOrDefault();
            Enum.TryParse(rowOfSheetSize[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString(), out frameLessSheetSize);

            // Setting IsChecked in code raises Checked but not Click, so rbtnAFrameLessType_Click
            // does not run here.
            rbtnAFrameLessType.IsChecked = true;
            setFrameLessController();
        }

        #endregion
    }
}
