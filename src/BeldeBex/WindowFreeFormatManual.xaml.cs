/*
 * Shows manual.html from the application's startup folder in a browser control and scrolls it to
 * the section for a free-format wizard tab. The constructor records the owner, the starting tab
 * and a flag, restores the manual checkbox from user config, and starts navigation. When loading
 * finishes, web_LoadCompleted scrolls either to the current tab's anchor or to the URL fragment.
 * SetScrollID moves an already loaded page to another tab's section and updates NowWizard. Closing
 * writes the checkbox back to user config.
 */
using Core;
using Definition;
using static Definition.Enums;
using MSHTML;
using System;
using System.Security;
using System.Security.Policy;
using System.Windows;

namespace BeldeBex
{
    /// <summary>
    /// WindowFreeFormatManual.xaml の相互作用ロジック
    /// </summary>
    public partial class WindowFreeFormatManual : Window
    {
        /// <summary>
        /// The tab whose section is shown. web_LoadCompleted reads it after each navigation, and
        /// SetScrollID changes it.
        /// </summary>
        public FreeFormatTabEnum NowWizard;
        private string appStartUpPath = "";
        /// <summary>
        /// When true, web_LoadCompleted does no scrolling.
        /// </summary>
        private bool isCorrectSheetReading = false;

        //移動するid
        private const string number_setting = "number_setting";
        private const string name_setting = "name_setting";
        private const string score_setting = "score_setting";
        private const string question_setting = "question_setting";
        /// <summary>
        /// Used only on page load. SetScrollID records CategoryRec but does not scroll to this
        /// anchor.
        /// </summary>
        private const string category_setting = "category_setting";

        public WindowFreeFormatManual(Window owner,FreeFormatTabEnum nowWizard,bool isCorrectSheetReading)
        {
            InitializeComponent();
            //自分の親ウィンドウを登録しておく
            this.Owner = owner;
            this.NowWizard = nowWizard;
            this.isCorrectSheetReading = isCorrectSheetReading;
            this.cbxIsShowManual.IsChecked = ConfigControler.GetUserConfigValue<bool>("IsShowManual",false);

            //呼び出し元のウインドウの真ん中に表示する
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            //スタートアップパスを取得
            this.appStartUpPath = System.Windows.Forms.Application.StartupPath;

            // An absolute path becomes a file URI. Setting Source starts navigation, and
            // LoadCompleted fires once the page has finished loading.
            string file = System.IO.Path.Combine(appStartUpPath, "manual.html");
            web.Source = new Uri(file);
        }

        public void SetScrollID(FreeFormatTabEnum wizard)
        {
            MSHTML.HTMLDocument document = (MSHTML.HTMLDocument)web.Document;

            // Scrolls immediately through web.Document, so call this only after the page has
            // loaded.
            switch (wizard)
            {
                case FreeFormatTabEnum.NumberRec:
                    setElementByIdScrollIntoView(number_setting);
                    this.NowWizard = FreeFormatTabEnum.NumberRec;
                    break;
                case FreeFormatTabEnum.NameRec:
                    setElementByIdScrollIntoView(name_setting);
                    this.NowWizard = FreeFormatTabEnum.NameRec;
                    break;
                case FreeFormatTabEnum.ScoreRec:
                    setElementByIdScrollIntoView(score_setting);
                    this.NowWizard = FreeFormatTabEnum.ScoreRec;
                    break;
                case FreeFormatTabEnum.QuestionRec:
                    setElementByIdScrollIntoView(question_setting);
                    this.NowWizard = FreeFormatTabEnum.QuestionRec;
                    break;
                // Only records the tab here; no scroll takes place.
                case FreeFormatTabEnum.CategoryRec:
                    this.NowWizard = FreeFormatTabEnum.CategoryRec;
                    break;
            }
        }

        private void web_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            if (isCorrectSheetReading == false)
            {
                //#で指定したページな場合は実行しない
                if (e.Uri.Fragment == "")
                {
                    // With no fragment, the anchor follows the tab. For example, NowWizard set to
                    // ScoreRec scrolls to score_setting.
                    switch (this.NowWizard)
                    {
                        case FreeFormatTabEnum.NumberRec:
                            setElementByIdScrollIntoView(number_setting);
                            break;
                        case FreeFormatTabEnum.NameRec:
                            setElementByIdScrollIntoView(name_setting);
                            break;
                        case FreeFormatTabEnum.ScoreRec:
                            setElementByIdScrollIntoView(score_setting);
                            break;
                        case FreeFormatTabEnum.QuestionRec:
                            setElementByIdScrollIntoView(question_setting);
                            break;
                        case FreeFormatTabEnum.CategoryRec:
                            setElementByIdScrollIntoView(category_setting);
                            break;
                    }
                }
                else
                {
                    // Uri.Fragment includes the '#'. For example, "#name_setting" becomes the
                    // element id name_setting.
                    string fragment = e.Uri.Fragment.Replace("#", "");
                    setElementByIdScrollIntoView(fragment);
                }
            }
        }

        private void setElementByIdScrollIntoView(string id)
        {
            MSHTML.HTMLDocument document = (MSHTML.HTMLDocument)web.Document;
            // getElementById returns null for an id that is absent from the page, so every id
            // passed here must exist in manual.html.
            document.getElementById(id).scrollIntoView(true);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Runs on every close, whether from btnClose or the title bar, so the checkbox choice is
        /// kept for the next time the window opens.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // IsChecked is a bool?, so this stores "True", "False", or an empty string when it is
            // null. The constructor reads the value back as a bool.
            ConfigControler.SetUserConfigValue("IsShowManual", this.cbxIsShowManual.IsChecked.ToString());
        }
    }
}
