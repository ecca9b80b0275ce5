/*
 * Builds the right-click context menus for the main window's data tree and handles the create and
 * edit commands those menus start. createContextMenu switches on the clicked node's testType and
 * adds items gated by markKunSetting visibility flags, copying each item's enabled state from the
 * matching button on the visible panel; test, subject and questionnaire nodes are delegated to
 * overridable helpers. The create handlers take a parent id from the current tree selection or
 * from the first top-level node, then open a modal dialog. On OK they turn the dialog's DataSet
 * into a TestData with CreateTestData and insert it into the tree with SetTestData, which finds
 * parents through the recursive GetTestData search. For folder, exam, test and questionnaire
 * nodes, the delete item is left out when the dataunit carries a non-empty linking option code.
 */
using CommonConfirmerIF;
using CommonConfirmerUI;
using CommonReaderBL;
using CommonReaderUI;
using CommonSettingBL;
using CommonSettingIF;
using CommonSettingUI;
using CommonWpfUI;
using CustomSettingIF;
using CustomSettingUI;
using DataFolderBL;
using DataFolderIF;
using DataFolderUI;
using Definition;
using Definition.License;
using ImporterUI;
using LicenseUI;
using Microsoft.VisualBasic;
using NamelistUI;
using ReadSheetSorter;
using ReportCreatorBL;
using ReportCreatorIF;
using ScoringResultUI;
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Core;

namespace MarkKun3
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Decides whether answer settings apply to a test by reading its sheet type, building
        /// sheet info for that one type, and then either returning false for the application name
        /// in the check or returning the question setting's isCreateScoreColumnAndRow flag.
        /// </summary>
        private bool getIsUsedAnswerSetting(TestData test)
        {
            bool ret = true;
            
            // The sheet type is stored as a per-dataunit option, and CreateSheetInfoEntity takes
            // an array, so it is wrapped in a one-element array.
            string sheetType = dataunitEntity.GetOptionValue(test.id, "sheetType");
            var sheetTypes = new string[] { sheetType };
            
            Definition.SheetInfoEntity sheetInfoList = Definition.SheetInfoEntity.CreateSheetInfoEntity(sheetInfoConnectionString, customSheetDirectoryPath, sheetTypes, Core.BaseDAO.DBType.SQLite);
            
            // The config default is an empty string, so a missing ApplicationDisplayName key never
            // matches and falls through to the question-setting branch.
            if (Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "出席管理くん")
            {
                ret = false;
            }
            else
            {
                // Question settings are looked up under the parent's id, so this branch needs
                // test.parent to be set.
                var questionSetting = new Definition.QuestionSetting.QuestionSettingEntity(settingConnectionString, test.parent.id, sheetInfoList, sheetType, Core.BaseDAO.DBType.SQLite);
                ret = questionSetting.isCreateScoreColumnAndRow;
            }
            return ret;
        }

        
        /// <summary>
        /// Empty hook that createContextMenu calls for exam nodes after the copy item and before
        /// the hide item, so an override's items appear between those two.
        /// </summary>
        protected virtual void setExamContextMenu(TestData testData, ref ContextMenu cMenu)
        {
            // シートによる拡張
        }
        
        /// <summary>
        /// 模擬テスト・演習の分析画面コンテキストメニュー作成
        /// </summary>
        /// <param name="cMenu"></param>
        /// <param name="testData"></param>
        protected virtual void setTestContextMenu(TestData testData, ref ContextMenu cMenu)
        {
            // Each button-backed item appears only when its visibility flag is on, and it copies
            // IsEnabled from the matching ucTest button when the menu is built. The menu is
            // rebuilt on every right-click, so it shows the panel's state at that moment and is
            // not updated afterwards.
            if (markKunSetting.isVisibleBtnNameListT)
            {
                //名簿登録
                var mNameList = getMenuItem("名簿登録", new RoutedEventHandler(NameList_Click));
                cMenu.Items.Add(mNameList);
                mNameList.IsEnabled = ucTest.btnNameList.IsEnabled;
            }
            
            if (markKunSetting.isVisibleBtnAnswerSettingT)
            {
                //解答設定
                MenuItem mQuestion = getMenuItem("正解配点登録", new RoutedEventHandler(QuestionSetting_Click));
                mQuestion.IsEnabled = ucTest.btnAnswerSetting.IsEnabled;
                cMenu.Items.Add(mQuestion);
            }

            if(markKunSetting.isVisibleBtnReadT)
            {
                //シート読み取り
                var mReadS = getMenuItem("シート読み取り", new RoutedEventHandler(ReadSheet_Click));
                mReadS.IsEnabled = ucTest.btnRead.IsEnabled;
                cMenu.Items.Add(mReadS);
            }

            // This flag has no T or Q suffix, so it controls the csv item in both the test and the
            // questionnaire menus.
            if (markKunSetting.isVisibleBtnReadCsv)
            {
                var mCsv = getMenuItem("csv読み取り", new RoutedEventHandler(Readcsv_Click));
                mCsv.IsEnabled = ucTest.btnReadCsv.IsEnabled;
                cMenu.Items.Add(mCsv);
            }

            if(markKunSetting.isVisibleBtnCorrectT)
            {
                //データ確認修正
                var mdcheck = getMenuItem("データ確認・修正", new RoutedEventHandler(CorrectData_Click));
                mdcheck.IsEnabled = ucTest.btnCorrect.IsEnabled;
                cMenu.Items.Add(mdcheck);
            }

            if(markKunSetting.isVisibleBtnScoreResultT)
            {
                //採点結果表示
                var msResult = getMenuItem("採点結果表示", new RoutedEventHandler(ScoringResult_Click));
                msResult.IsEnabled = ucTest.btnScoreResult.IsEnabled;
                cMenu.Items.Add(msResult);
            }

            if(markKunSetting.isVisibleBtnOutputT)
            {
                //帳票出力
                var mOut = getMenuItem("帳票出力", new RoutedEventHandler(Output_Click));
                mOut.IsEnabled = ucTest.btnOutput.IsEnabled;
                cMenu.Items.Add(mOut);
            }

            // Both branches use the same label but different handlers: EditTest_Click and
            // EditSubject_Click pass different types to EditTest.
            if (testData.testType == TestData.EnumTestType.test)
            {
                //テスト情報
                cMenu.Items.Add(getMenuItem(markKunSetting.textTestNameT + "情報変更", new RoutedEventHandler(EditTest_Click)));
            }
            else
            {
                //科目情報
                cMenu.Items.Add(getMenuItem(markKunSetting.textTestNameT + "情報変更", new RoutedEventHandler(EditSubject_Click)));
            }
            
            //削除・移動
            string qCode = dataunitEntity.GetOptionValue(testData.id, "qCode");
            // Delete is offered only when the qCode option is empty, so a linked test can be
            // edited but not removed from this menu.
            if (qCode.Length == 0)
            {
                //対象がクエストでなければ
                cMenu.Items.Add(getMenuItem("削除", new RoutedEventHandler(Remove_Click)));
            }

            // Hide needs both the global setting and the node's own IsSetableVisiblity flag.
            if (markKunSetting.IsVisible_SetDataunitVisiblity && testData.IsSetableVisiblity)
            {
                //非表示（自身のみ）
                cMenu.Items.Add(getMenuItem("非表示", new RoutedEventHandler(HideTest_Click)));
            }

        }

        /// <summary>
        /// アンケートの分析画面コンテキストメニュー作成
        /// </summary>
        /// <param name="cMenu"></param>
        /// <param name="testData"></param>
        protected virtual void setQuestionnaireContextMenu(TestData testData, ref ContextMenu cMenu)
        {
            // Follows the same pattern as the test menu, but reads the Q flags and the
            // ucQuestionnaire buttons, and has no report output item.
            if (markKunSetting.isVisibleBtnNameListQ)
            {
                //名簿登録
                var mNameList = getMenuItem("名簿登録", new RoutedEventHandler(NameList_Click));
                cMenu.Items.Add(mNameList);
                mNameList.IsEnabled = ucQuestionnaire.btnNameList.IsEnabled;
            }
            
            if (markKunSetting.isVisibleBtnAnswerSettingQ)
            {
                //設問設定
                MenuItem mQuestion = getMenuItem("設問設定", new RoutedEventHandler(QuestionSetting_Click));
                mQuestion.IsEnabled = ucQuestionnaire.btnAnswerSetting.IsEnabled;
                cMenu.Items.Add(mQuestion);
            }

            if(markKunSetting.isVisibleBtnReadQ)
            {
                //シート読み取り
                var mReadS = getMenuItem("シート読み取り", new RoutedEventHandler(ReadSheet_Click));
                mReadS.IsEnabled = ucQuestionnaire.btnRead.IsEnabled;
                cMenu.Items.Add(mReadS);
            }

            if (markKunSetting.isVisibleBtnReadCsv)
            {
                var mCsv = getMenuItem("csv読み取り", new RoutedEventHandler(Readcsv_Click));
                mCsv.IsEnabled = ucQuestionnaire.btnReadCsv.IsEnabled;
                cMenu.Items.Add(mCsv);
            }

            if (markKunSetting.isVisibleBtnCorrectQ)
            {
                //データ確認修正
                var mdcheck = getMenuItem("データ確認・修正", new RoutedEventHandler(CorrectData_Click));
                mdcheck.IsEnabled = ucQuestionnaire.btnCorrect.IsEnabled;
                cMenu.Items.Add(mdcheck);
            }

            if (markKunSetting.isVisibleBtnScoreResultQ)
            {
                //採点結果表示
                var msResult = getMenuItem("アンケート結果表示", new RoutedEventHandler(ScoringResult_Click));
                msResult.IsEnabled = ucQuestionnaire.btnScoreResult.IsEnabled;
                cMenu.Items.Add(msResult);
            }
            
            // When createContextMenu calls this method, the node is always a questionnaire, so
            // there the else branch (EditQuestionnaire_Click) is the one taken.
            if (testData.testType == TestData.EnumTestType.test)
            {
                //テスト情報
                cMenu.Items.Add(getMenuItem(markKunSetting.textQuestionnaireNameQ + "情報変更", new RoutedEventHandler(EditTest_Click))); //アンケート
            }
            else
            {
                //科目情報
                cMenu.Items.Add(getMenuItem(markKunSetting.textQuestionnaireNameQ + "情報変更", new RoutedEventHandler(EditQuestionnaire_Click))); //アンケート
            }
            
            //削除
            string qCode = dataunitEntity.GetOptionValue(testData.id, "qCode");
            // As with tests, an empty qCode is required before delete is offered.
            if (qCode.Length == 0)
            {
                //対象がクエストでなければ
                cMenu.Items.Add(getMenuItem("削除", new RoutedEventHandler(Remove_Click)));
            }
            
            if (markKunSetting.IsVisible_SetDataunitVisiblity && testData.IsSetableVisiblity)
            {
                //非表示（自身のみ）
                cMenu.Items.Add(getMenuItem("非表示", new RoutedEventHandler(HideTest_Click)));
            }
        }

        /// <summary>
        /// ツリービューの右クリック処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void TreeViewItem_MouseRightButtonDown(Object sender, MouseButtonEventArgs e)
        {
            // The clicked item is selected first because every click handler finds its target
            // through tvData.SelectedItem rather than the menu sender. Marking the event handled
            // stops it bubbling to ancestor TreeViewItems, which would otherwise select themselves
            // and replace the menu.
            if (sender is TreeViewItem sendTVI)
            {
                sendTVI.IsSelected = true;
                e.Handled = true;
                var testData = sendTVI.DataContext as TestData;
                // The menu is rebuilt on every right-click so that visibility and enabled states
                // match the node's current status.
                var contextMenu = createContextMenu(testData);
                sendTVI.ContextMenu = contextMenu;
            }
            else if (ucTvData.tvData.SelectedItem != null)
            {
                //ツリービューではなく、選択状態のものを非選択にする
                TestData selectedTest = ucTvData.tvData.SelectedItem as TestData;
                // This is reached when the sender is not a TreeViewItem (for example, a click on
                // empty tree space); it clears the current selection instead of opening a menu.
                selectedTest.IsSelected = false;
            }
        }

        /// <summary>
        /// 分析画面におけるコンテキストメニューの作成
        /// </summary>
        /// <param name="testData"></param>
        /// <returns></returns>
        protected ContextMenu createContextMenu(TestData testData)
        {
            //フォルダ新規作成
            ContextMenu cMenu = new ContextMenu();
            // Node types without a case, if any exist, get an empty ContextMenu.
            switch ( testData.testType )
            {
                // The top folder offers only creation items; it has no rename, delete or hide
                // entries.
                case TestData.EnumTestType.topFolder:
                    if(markKunSetting.isVisibleBtnFolderCreateF)cMenu.Items.Add(getMenuItem(markKunSetting.textFolderNameF + "作成", new RoutedEventHandler(CreateFolder_Click)));
                    if(markKunSetting.isVisibleBtnExamCreateF)cMenu.Items.Add(getMenuItem(markKunSetting.textExamNameE + "作成", new RoutedEventHandler(CreateExam_Click)));
                    if(markKunSetting.isVisibleBtnTestCreateF)cMenu.Items.Add(getMenuItem(markKunSetting.textTestNameT + "作成", new RoutedEventHandler(CreateTest_Click)));
                    if (markKunSetting.isVisibleBtnCombineTestCreateF) cMenu.Items.Add(getMenuItem("採点結果合算用テスト作成", new RoutedEventHandler(CreateTest_CombineTest_Click)));
                    if(markKunSetting.isVisibleBtnQuestionnaireCreateF)cMenu.Items.Add(getMenuItem(markKunSetting.textQuestionnaireNameQ + "作成", new RoutedEventHandler(CreateQuestionnaire_Click)));
                    break;
                case TestData.EnumTestType.folder:
                    // One flag gates both folder creation and folder rename.
                    if(markKunSetting.isVisibleBtnFolderCreateF)
                    {
                        cMenu.Items.Add(getMenuItem(markKunSetting.textFolderNameF + "作成", new RoutedEventHandler(CreateFolder_Click)));
                        //フォルダ名変更
                        cMenu.Items.Add(getMenuItem(markKunSetting.textFolderNameF + "名変更", new RoutedEventHandler(EditFolder_Click)));
                    }

                    if(markKunSetting.isVisibleBtnExamCreateF)cMenu.Items.Add(getMenuItem(markKunSetting.textExamNameE + "作成", new RoutedEventHandler(CreateExam_Click)));
                    if(markKunSetting.isVisibleBtnTestCreateF)cMenu.Items.Add(getMenuItem(markKunSetting.textTestNameT + "作成", new RoutedEventHandler(CreateTest_Click)));
                     if (markKunSetting.isVisibleBtnCombineTestCreateF) cMenu.Items.Add(getMenuItem("採点結果合算用テスト作成", new RoutedEventHandler(CreateTest_CombineTest_Click)));
                   if(markKunSetting.isVisibleBtnQuestionnaireCreateF)cMenu.Items.Add(getMenuItem(markKunSetting.textQuestionnaireNameQ + "作成", new RoutedEventHandler(CreateQuestionnaire_Click)));
                    
                    //削除・移動
                    string qTopCode = dataunitEntity.GetOptionValue(testData.id, "qTopCode");
                    string qMasterCode = dataunitEntity.GetOptionValue(testData.id, "qMasterCode");
                    string qFolderCode = dataunitEntity.GetOptionValue(testData.id, "qFolderCode");

                    // Delete appears only when all three option codes are empty; any non-empty one
                    // keeps the folder from being removed here.
                    if (qTopCode.Length == 0 && qMasterCode.Length == 0 && qFolderCode.Length == 0)
                    {
                        //エクエストでない場合
                        cMenu.Items.Add(getMenuItem("削除", new RoutedEventHandler(Remove_Click)));
                    }

                    if (markKunSetting.IsVisible_SetDataunitVisiblity && testData.IsSetableVisiblity)
                    {
                        //非表示（自身のみ）
                        cMenu.Items.Add(getMenuItem("非表示", new RoutedEventHandler(HideFolder_Click)));
                    }
                    break;
                // Items created under an exam go through CreateSubject_Click and
                // CreateSubject_CombineTest_Click, so an exam's children are created as subjects,
                // not tests.
                case TestData.EnumTestType.exam:
                    if (markKunSetting.isVisibleBtnNameListE)
                    {
                        //名簿登録
                        var mNameList = getMenuItem("名簿登録", new RoutedEventHandler(NameList_Click));
                        cMenu.Items.Add(mNameList);
                        mNameList.IsEnabled = ucExam.btnNameList.IsEnabled;
                    }

                    //試験作成
                    if(markKunSetting.isVisibleBtnTestCreateE)cMenu.Items.Add(getMenuItem(markKunSetting.textTestNameT + "作成", new RoutedEventHandler(CreateSubject_Click)));
                    if (markKunSetting.isVisibleBtnCombineTestCreateE) cMenu.Items.Add(getMenuItem("採点結果合算用テスト作成", new RoutedEventHandler(CreateSubject_CombineTest_Click)));

                    //複数シート読み取り
                    if (ucExam.btnReadMultiSheet.IsVisible)
                    {
                        var mReadManySheet = getMenuItem("複数シート読み取り", new RoutedEventHandler(ReadMultiSheet_Click));
                        mReadManySheet.IsEnabled = ucExam.btnReadMultiSheet.IsEnabled;
                        cMenu.Items.Add(mReadManySheet);
                    }

                    //読み取りデータ振り分け
                    if (ucExam.btnReadDataSort.IsVisible)
                    {
                        var mReadDataSort = getMenuItem("読み取りデータ振り分け", new RoutedEventHandler(ReadDataSort_Click));
                        mReadDataSort.IsEnabled = ucExam.btnReadDataSort.IsEnabled;
                        cMenu.Items.Add(mReadDataSort);
                    }

                    if (markKunSetting.isVisibleBtnOutputE)
                    {
                        //帳票出力
                        var mOut = getMenuItem("帳票出力", new RoutedEventHandler(Output_Click));
                        mOut.IsEnabled = ucExam.btnOutput.IsEnabled;
                        cMenu.Items.Add(mOut);
                    }

                    //試験情報・削除・移動
                    cMenu.Items.Add(getMenuItem(markKunSetting.textExamNameE + "情報変更", new RoutedEventHandler(EditExam_Click)));
                    string qExamCode = dataunitEntity.GetOptionValue(testData.id, "qExamCode");
                    if (qExamCode.Length == 0)
                    {
                        //対象がクエストでなければ
                        cMenu.Items.Add(getMenuItem("削除", new RoutedEventHandler(Remove_Click)));
                    }
                    // Copy is added for every exam, with no flag or link check.
                    cMenu.Items.Add(getMenuItem("コピー", new RoutedEventHandler(ExamCopy_Click)));

                    // The virtual hook runs here, so items added by a subclass appear after copy
                    // and before hide.
                    setExamContextMenu(testData, ref cMenu);

                    
                    //非表示
                    if(markKunSetting.IsVisible_SetDataunitVisiblity && testData.IsSetableVisiblity)
                    {
                        cMenu.Items.Add(getMenuItem("非表示", new RoutedEventHandler(HideExam_Click)));
                    }

                    break;
                // Subjects and tests share one menu builder; inside it, testType picks the edit
                // handler.
                case TestData.EnumTestType.subject:
                case TestData.EnumTestType.test:
                    setTestContextMenu(testData, ref cMenu);
                    break;
                case TestData.EnumTestType.questionnaire:
                    setQuestionnaireContextMenu(testData, ref cMenu);
                    break;
                // Top-level and ordinary attendance folders get the same items, so rename is
                // offered on the top one too.
                case TestData.EnumTestType.att_topFolder:
                case TestData.EnumTestType.att_Folder:
                    
                    if(markKunSetting.isVisibleBtnFolderCreateAttF)
                    {
                        
                        cMenu.Items.Add(getMenuItem("フォルダ作成", new RoutedEventHandler(CreateAttFolder_Click)));
                        
                        cMenu.Items.Add(getMenuItem("フォルダ名変更", new RoutedEventHandler(EditAtt_Folder_Click)));
                    }
                    
                    if(markKunSetting.isVisibleBtnYearCreateAttF)cMenu.Items.Add(getMenuItem("集計データ作成", new RoutedEventHandler(CreateYear_Click)));
                    break;
                case TestData.EnumTestType.att_year:
                    setYearContextMenu(testData, ref cMenu);
                    break;
                case TestData.EnumTestType.att_subject:
                    //名簿管理
                    if(markKunSetting.isVisibleBtnNameListS)cMenu.Items.Add(getMenuItem("名簿管理", new RoutedEventHandler(NameList_Click)));
                    //講義新規作成
                    if(markKunSetting.isVisibleBtnWorkCreateS)cMenu.Items.Add(getMenuItem("講義作成", new RoutedEventHandler(CreateWork_Click)));
                    //出欠点設定
                    if(markKunSetting.isVisibleBtnAttendanceSettingS)cMenu.Items.Add(getMenuItem("出欠点管理", new RoutedEventHandler(AttendanceSetting_Click)));
                    int kamokuStatus = 0;
                    // Because && short-circuits, checkAttSubjectStatus runs only when the detail
                    // flag is on. The item is added only if that check also returns true.
                    if (markKunSetting.isVisibleBtnSubjectOutputS && MainModel.checkAttSubjectStatus(testData, settingConnectionString, ref kamokuStatus))
                    {
                        cMenu.Items.Add(getMenuItem("科目別詳細", new RoutedEventHandler(AttendanceSubjectWindow_Click)));
                    }
                    //科目情報変更
                    cMenu.Items.Add(getMenuItem("科目情報変更", new RoutedEventHandler(EditAtt_Subject_Click)));
                    //削除
                    cMenu.Items.Add(getMenuItem("削除", new RoutedEventHandler(Remove_Click)));
                    //コピー
                    cMenu.Items.Add(getMenuItem("コピー", new RoutedEventHandler(SubjectCopy_Click)));
                    break;
                // Coursework and year nodes are filled by their own helpers, in the same way as
                // tests and questionnaires.
                case TestData.EnumTestType.att_coursework:
                    setWorkContextMenu(testData, ref cMenu);
                    break;
            }
            // The menu may have no items if every flag for the node's type is off.
            return cMenu;
        }

        /// <summary>
        /// 新規作成メニュー作成
        /// </summary>
        /// <param name="header"></param>
        /// <param name="reHandler"></param>
        /// <returns></returns>
        protected MenuItem getMenuItem(string header, RoutedEventHandler reHandler)
        {
            // The handler is attached to Click. The handlers in this class ignore the sender and
            // read the tree selection instead.
            MenuItem mItem = new MenuItem();
            mItem.Header = header;
            mItem.Click += reHandler;
            return mItem;
        }

        /// <summary>
        /// フォルダ型生成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CreateFolder_Click(object sender, RoutedEventArgs e)
        {
            // The new folder goes under whichever node is selected. The right-click handler has
            // just set that selection to the clicked node.
            long selectedID = GetSelectedParentID(this);

            //フォルダ型の生成
            CallCreateFolderWindow(this, selectedID);
        }
        private void CreateFolderToTop_Click(object sender, RoutedEventArgs e)
        {
            // If the first top-level item is a top folder, the new folder goes inside it.
            // Otherwise noParent is passed, and SetTestData adds the folder at the tree's top
            // level.
            if (testDataList.Count > 0 && testDataList.ElementAt(0).testType == TestData.EnumTestType.topFolder)
            {
                // ルートフォルダ
                CallCreateFolderWindow(this, testDataList.ElementAt(0).id);
            }
            else
            {
                CallCreateFolderWindow(this, noParent);
            }
        }

        /// <summary>
        /// Opens the folder dialog on a fresh dataset from GetDataunitDs(newData) and inserts the
        /// saved folder into the tree under parentID.
        /// </summary>
        public static void CallCreateFolderWindow(MainWindow w, long parentID)
        {
            DataSet dSet = w.dataunitEntity.GetDataunitDs(newData);

            FolderWindow fw = new FolderWindow(ref w.dataunitEntity, dSet, parentID, w.markKunSetting, TestData.EnumTestType.folder);
            fw.Owner = w;
            // ShowDialog blocks until the dialog closes. Only a true result counts as saved; false
            // and null both leave the tree unchanged.
            bool? ret = fw.ShowDialog();

            if (ret == true)
            {
                TestData parent = parentID > 0 ? GetTestData(w.ucTvData.tvData, parentID) : null; //親フォルダデータ
                SetTestData(w, fw.dataunitDs, parentID);
            }

            // The fetched dataset is disposed whichever way the dialog closed. The tree is built
            // from fw.dataunitDs.
            dSet.Dispose();
        }

        private void CreateExam_Click(object sender, RoutedEventArgs e)
        {
            // The selected node becomes the parent. From the context menu, this is the folder that
            // was right-clicked.
            long selectedID = GetSelectedParentID(this);  //親フォルダ
            CallCreateExamWindow(this, selectedID); //試験型生成
            OpenTreeViewItem(this);
        }
        /// <summary>
        /// Uses the same top-folder-or-noParent rule as CreateFolderToTop_Click.
        /// </summary>
        private void CreateExamToTop_Click(object sender, RoutedEventArgs e)
        {
            if (testDataList.Count > 0 && testDataList.ElementAt(0).testType == TestData.EnumTestType.topFolder)
            {
                CallCreateExamWindow(this, testDataList.ElementAt(0).id);
            }
            else
            {
                CallCreateExamWindow(this, noParent);
            }
        }

        /// <summary>
        /// unitID comes from the tree's current selection, independent of parentID. With no
        /// selection it falls back to parentID. As written, ToTop calls also take it from the selection.
        /// </summary>
        public static void CallCreateExamWindow(MainWindow w, long parentID)
        {
            // A null selection, or one that is not a TestData, gives a null here, and unitID then
            // falls back to parentID.
            TestData parentTestData = w.ucTvData.tvData.SelectedItem as TestData;
            long unitID = parentTestData != null ? parentTestData.id : parentID;

            DataSet dSet = w.dataunitEntity.GetDataunitDs(newData);
            //試験型の作成
            ExamWindow ew = new ExamWindow(w.dataunitEntity, dSet, parentID, w.markKunSettingFilePath, w.sheetInfoConnectionString, w.customSheetDirectoryPath, unitID, w.SettingConnectionString, w.markKunSetting);
            ew.Owner = w;
            bool? ret = ew.ShowDialog();

            if (ret == true)
            {
                // A separate TestData is built from the dialog's dataset only to copy the namelist
                // before insertion. SetTestData later creates its own TestData, so the tree node
                // is a different object.
                if (w.markKunSetting.copyNamelist_Exam)
                {
                    TestData parent = parentID > 0 ? GetTestData(w.ucTvData.tvData, parentID) : null; //親フォルダデータ
                    TestData testData = CreateTestData(ew.dataunitDs, parent, w.dataunitEntity);
                    //名簿コピー
                    DataTable prpDt = GetNamelistBasePropertiesDt(w, testData);
                    MainModel.CopyNamelist_Me(w.settingConnectionString, testData, prpDt, w.dataunitEntity, w.markKunSettingFilePath);
                }
                // The exam is inserted before its generated children because SetTestData looks up
                // each child's parent in the tree, and GetTestData throws when a positive id is
                // not found.
                SetTestData(w, ew.dataunitDs, parentID);

                //試験作成が指定されていた場合、テスト・科目を作成する。
                if (ew.isTestCreate)
                {
                    // Each dataset in testdataunitDss becomes a node under ew.unitId. This only
                    // works if that id is zero or negative, or is already in the tree.
                    foreach (var testDS in ew.testdataunitDss)
                    {
                        SetTestData(w, testDS, ew.unitId);
                    }
                }
            }

        }

        private void CreateTest_Click(object sender, RoutedEventArgs e)
        {
            long selectedID = GetSelectedParentID(this);  //親フォルダ
            // A folder's create item makes a test, while the exam menu routes to
            // CreateSubject_Click, which makes a subject.
            CallCreateTest(this, selectedID, TestData.EnumTestType.test);
        }
        private void CreateSubject_Click(object sender, RoutedEventArgs e)
        {
            long selectedID = GetSelectedParentID(this);  //親フォルダ
            CallCreateTest(this, selectedID, TestData.EnumTestType.subject);
        }

        private void CreateTestToTop_Click(object sender, RoutedEventArgs e)
        {
            if (testDataList.Count > 0 && testDataList.ElementAt(0).testType == TestData.EnumTestType.topFolder)
            {
                CallCreateTest(this, testDataList.ElementAt(0).id, TestData.EnumTestType.test);
            }
            else
            {
                CallCreateTest(this, noParent, TestData.EnumTestType.test);
            }
        }

        private void CreateQuestionnaire_Click(object sender, RoutedEventArgs e)
        {
            // This uses the same selected-node parent rule as the other create handlers. The enum
            // value is what makes the new node a questionnaire.
            long selectedID = GetSelectedParentID(this);  //アンケートは、フォルダ直下のみ作成可能
            CallCreateTest(this, selectedID, TestData.EnumTestType.questionnaire);
        }

        private void CreateQuestionnaireToTop_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same top-folder-or-noParent rule as the other ToTop handlers.
            if (testDataList.Count > 0 && testDataList.ElementAt(0).testType == TestData.EnumTestType.topFolder)
            {
                CallCreateTest(this, testDataList.ElementAt(0).id, TestData.EnumTestType.questionnaire);
            }
            else
            {
                CallCreateTest(this, noParent, TestData.EnumTestType.questionnaire);
            }
        }

        private void CreateTest_CombineTest_Click(object sender, RoutedEventArgs e)
        {
            long selectedID = GetSelectedParentID(this);  //親フォルダ
            // The trailing true sets isCombineTest, which TestWindow receives. Otherwise this is
            // the same as CreateTest_Click.
            CallCreateTest(this, selectedID, TestData.EnumTestType.test, true);
        }
        private void CreateSubject_CombineTest_Click(object sender, RoutedEventArgs e)
        {
            long selectedID = GetSelectedParentID(this);  //親フォルダ
            CallCreateTest(this, selectedID, TestData.EnumTestType.subject, true);
        }

        private void CreateTestToTop_CombineTest_Click(object sender, RoutedEventArgs e)
        {
            if (testDataList.Count > 0 && testDataList.ElementAt(0).testType == TestData.EnumTestType.topFolder)
            {
                CallCreateTest(this, testDataList.ElementAt(0).id, TestData.EnumTestType.test, true);
            }
            else
            {
                CallCreateTest(this, noParent, TestData.EnumTestType.test, true);
            }
        }
        /// <summary>
        /// Shared by every test, subject and questionnaire create command. testType selects what
        /// the dialog creates, and isCombineTest defaults to false.
        /// </summary>
        public static void CallCreateTest(MainWindow w, long parentID, TestData.EnumTestType testType, bool isCombineTest = false)
        {
            DataSet dSet = w.dataunitEntity.GetDataunitDs(newData);
            // Reads whether the license has the "prideren" option and passes the result to the
            // dialog as isPriderenFree.
            bool isPriderenFree = Definition.License.License.GetLicense().CheckExistOption("prideren");
            //テスト型の作成
            TestWindow tw = new TestWindow(w.dataunitEntity, dSet, parentID, testType, w.sheetInfoConnectionString, w.customSheetDirectoryPath, w.markKunSettingFilePath, w.markKunSetting, w.readSettingConnectionString, w.isFrameLess, isPriderenFree, isCombineTest);
            tw.Owner = w;
            bool? ret = tw.ShowDialog();
            if (ret == true)
            {
                // As with exams, the namelist is copied through a temporary TestData before the
                // real node is inserted.
                if (w.markKunSetting.copyNamelist_Test)
                {
                    TestData parent = parentID > 0 ? GetTestData(w.ucTvData.tvData, parentID) : null; //親フォルダデータ
                    TestData testData = CreateTestData(tw.dataunitDs, parent, w.dataunitEntity);
                    DataTable prpDt = GetNamelistBasePropertiesDt(w, testData);
                    MainModel.CopyNamelist_Me(w.settingConnectionString, testData, prpDt, w.dataunitEntity, w.markKunSettingFilePath);
                }
                SetTestData(w, tw.dataunitDs, parentID);
                // After the new node is in the tree, if the dialog created a Google Classroom
                // assignment, the user is told the class and assignment names and offered the
                // Classroom site. Only OK opens it.
                if(tw.isCreateGoogleClassroomSetting)
                {
                    MessageBoxResult mbResult2 = System.Windows.MessageBox.Show(w, "GoogleClassroomサービスに新しい課題を作成しました。" + System.Environment.NewLine +
                                                                                "対象のクラス：" + tw.mem_googleClassroomCourseName + System.Environment.NewLine + 
                                                                                "課題：" + tw.mem_googleClassroomCourseWork + System.Environment.NewLine +
                                                                                "GoogleClassroomサービスをブラウザで開きますか？",
                                                                                ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                                                                                MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                    if (mbResult2 == MessageBoxResult.OK)
                    {
                        // クライアントにブラウザにいかせる
                        System.Diagnostics.Process.Start("https://classroom.google.com/");
                    }
                }
            }
        }

        public static void SetTestData(MainWindow w, DataSet dataUnitDs, long parentID)
        {
            // This lookup runs only for a positive parentID; the top level has no parent node.
            TestData parentTest = parentID > 0 ? GetTestData(w.ucTvData.tvData, parentID) : null; //親フォルダデータ
            // The node is built with the parent reference looked up above, which is null for
            // top-level items.
            TestData testData = CreateTestData(dataUnitDs, parentTest, w.dataunitEntity);            //生成したデータのテストデータ変換

            //親フォルダの指定があれば、親フォルダへ入れる。
            if (parentID > 0)
            {
                //親フォルダを指定されている場合
                TestData parentTestData = GetTestData(w.ucTvData.tvData, parentID);
                testData.parent = parentTestData;
                parentTestData.children.Add(testData);

                // The parent is expanded so the new child is visible once it is selected.
                parentTestData.IsExpanded = true;
            }
            else
            {
                //トップの場合
                w.testDataList.Add(testData);
            }
            // Selecting the new node makes it the target of the next menu command.
            testData.IsSelected = true;

            //作成したフォルダがトップの時、（最下部へスクロールしているのに）最上部へスクロールする不具合対策
            if (parentID == noParent || (parentID > 0 && testData.parent.testType == TestData.EnumTestType.topFolder))
            {
                // The ScrollViewer is searched for inside ucTvData's visual tree. If none is
                // found, for example before layout, no scrolling happens.
                ScrollViewer firstScrollViewer = w.GetFirstVisualChild<ScrollViewer>(w.ucTvData) as ScrollViewer;
                if (firstScrollViewer != null)
                {
                    firstScrollViewer.ScrollToEnd();
                }
            }
        }

        //ツリービューより、テストデータを検索する
        protected static TestData GetTestData(TreeView tView, long testID)
        {
            // Depth-first search: each top-level item is checked, then its whole subtree, before
            // moving to the next top-level item.
            for (int i = 0; i < tView.Items.Count; i++)
            {
                // Items are cast with as and then used directly, so every top-level item must be a
                // TestData.
                TestData topItem = tView.Items[i] as TestData;
                if (topItem.id == testID)
                {
                    return topItem;
                }
                else
                {
                    //子のフォルダ判定
                    TestData found = GetTesData(topItem, testID);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            // Unlike GetTesData, which returns null, this throws when the id is missing anywhere
            // in the tree. Callers therefore pass only ids they expect to exist.
            throw new ArgumentOutOfRangeException();
        }
        //親のテストデータを指定して、テストデータを検索する。
        static TestData GetTesData(TestData parentTest, long testID)
        {
            // Pre-order recursion through children. The first match wins, and null means the id is
            // not in this subtree. Recursion depth equals the tree's depth.
            foreach (var tData in parentTest.children)
            {
                if (tData.id == testID)
                {
                    return tData;
                }
                else
                {
                    TestData found = GetTesData(tData, testID);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        //データセットからテストデータを生成する。
        public static TestData CreateTestData(DataSet ds, TestData parentTestData, DataunitEntity dataunitEntity)
        {
            // Only the first row of the key table is read, so the dataset must have at least one
            // row there.
            DataTable prpDt = ds.Tables[Definition.DataunitEntity.GetTableName_KeyTable()];

            //生成したデータのテストデータ変換
            long id = (long)prpDt.Rows[0][Definition.DataunitEntity.GetColumnName_KeyTable_ID()];
            long parentID = (long)prpDt.Rows[0][Definition.DataunitEntity.GetColumnName_KeyTable_ParentID()];
            // The double cast unboxes the stored Int64 and then converts it numerically to the
            // enum, which works whatever the enum's underlying type is.
            TestData.EnumTestType testType = (TestData.EnumTestType)(Int64)prpDt.Rows[0][Definition.DataunitEntity.GetColumnName_KeyTable_DataunitType()];
            string name = (string)prpDt.Rows[0][Definition.DataunitEntity.GetColumnName_keyTable_DataunitName()];
            // parentID comes from the dataset, while the parent object comes from the caller.
            // SetTestData sets the parent reference again after insertion.
            TestData testData = new TestData(id, parentID, name, testType, parentTestData, dataunitEntity);

            return testData;
        }

        /// <summary>
        /// Returns the selected node's id, or 0 when ucTvData is null. For example, right-clicking
        /// a folder with id 12 and choosing a create item gives 12.
        /// </summary>
        public static long GetSelectedParentID(MainWindow w)
        {
            long ret = 0;
            if (w.ucTvData != null)
            {
                // Because of the as cast, the selection must be a TestData when ucTvData exists.
                TestData seldata = w.ucTvData.tvData.SelectedItem as TestData;
                ret = seldata.id;
            }
            return ret;
        }

        public static void OpenTreeViewItem(MainWindow w)
        {
            if (w.ucTvData.tvData.SelectedItem != null)
            {
                TreeViewItem selTvi = w.ucTvData.tvData.SelectedItem as TreeViewItem;
            }
        }


        /// <summary>
        /// フォルダ・科目別詳細フォルダ情報変更
        /// </summary>
        /// <param name="sendet"></param>
        /// <param name="e"></param>
        private void EditFolder_Click(object sendet, RoutedEventArgs e)
        {
            // Loads the existing dataunit by the selected node's id and reopens the folder dialog
            // with the node's own parentID. The entity is passed by ref, as in folder creation.
            TestData testData = this.ucTvData.tvData.SelectedItem as TestData;
            DataSet dSet = this.dataunitEntity.GetDataunitDs(testData.id);

            FolderWindow fw = new FolderWindow(ref dataunitEntity, dSet, testData.parentID, this.markKunSetting, TestData.EnumTestType.folder);
            fw.Owner = this;
            fw.Icon = this.Icon;
            // On OK, only the in-memory name is refreshed from the saved key table row; the node
            // keeps its place in the tree.
            bool? ret = fw.ShowDialog();
            if (ret == true)
            {
                testData.name = (string)fw.dataunitDs.Tables[Definition.DataunitEntity.GetTableName_KeyTable()].Rows[0][Definition.DataunitEntity.GetColumnName_keyTable_DataunitName()];
            }
        }

        /// <summary>
        /// 模擬試験変更
        /// </summary>
        /// <param name="sendet"></param>
        /// <param name="e"></param>
        private void EditExam_Click(object sendet, RoutedEventArgs e)
        {
            // The exam's own id is passed as unitID, so the dialog edits the existing exam rather
            // than creating one.
            TestData testData = this.ucTvData.tvData.SelectedItem as TestData;
            DataSet dSet = this.dataunitEntity.GetDataunitDs(testData.id);
            ExamWindow ew = new ExamWindow(this.dataunitEntity, dSet, testData.parentID, markKunSettingFilePath, this.sheetInfoConnectionString, this.customSheetDirectoryPath, testData.id, this.SettingConnectionString, markKunSetting);
            ew.Owner = this;
            ew.Icon = this.Icon;
            bool? ret = ew.ShowDialog();
            // The name is refreshed first, so a namelist copy and SetStatusOfExam both run on the
            // updated node.
            if (ret == true)
            {
                testData.name = (string)ew.dataunitDs.Tables[Definition.DataunitEntity.GetTableName_KeyTable()].Rows[0][Definition.DataunitEntity.GetColumnName_keyTable_DataunitName()];
                if (markKunSetting.copyNamelist_Exam)
                {
                    //名簿コピー
                    DataTable prpDt = GetNamelistBasePropertiesDt(this, testData);
                    // Unlike the create path, the namelist is copied using the existing tree node,
                    // not a temporary TestData.
                    MainModel.CopyNamelist_Me(this.settingConnectionString, testData, prpDt, this.dataunitEntity, markKunSettingFilePath);
                }


                // Refreshes the exam's status after the edit, before any generated tests or
                // subjects are attached.
                SetStatusOfExam(testData);

                //試験作成がONの場合、テスト・科目の生成をする
                if (ew.isTestCreate)
                {
                    foreach (var testDS in ew.testdataunitDss)
                    {
                        // Generated tests or subjects are inserted under ew.unitId, the same way
                        // as in CallCreateExamWindow.
                        SetTestData(this, testDS, ew.unitId);
                    }
                }


            }
        }

        /// <summary>
        /// テスト変更
        /// </summary>
        /// <param name="sendet"></param>
        /// <param name="e"></param>
        protected void EditTest_Click(object sendet, RoutedEventArgs e)
        {
            // The test, subject and questionnaire handlers all end in EditTest; only the type
            // passed to it differs.
            EditTest(TestData.EnumTestType.test);
        }

        /// <summary>
        /// 科目変更
        /// </summary>
        /// <param name="sendet"></param>
        /// <param name="e"></param>
        protected void EditSubject_Click(object sendet, RoutedEventArgs e)
        {
            EditTest(TestData.EnumTestType.subject);
        }
        /// <summary>
        /// アンケート変更
        /// </summary>
        /// <param name="sendet"></param>
        /// <param name="e"></param>
        protected void EditQuestionnaire_Click(object sendet, RoutedEventArgs e)
        {
            EditTest(TestData.EnumTestType.questionnaire);
        }
        
    }
}
