/*
 * Lets the user view and change the digital-scoring key bindings and a few related scoring
 * options, all kept in the user config through ConfigControler. On Window_Loaded,
 * GetValueFromUserConfig reads each setting into the private fields and shows it in the matching
 * label or radio button; for key bindings the fields, not the labels, are what gets saved.
 * Focusing a row grid makes it the capture target through TextBox_GotFocus, and the next key press
 * in the window is turned into display text by KeyEnumToString and stored in that row's field by
 * Window_KeyDown. Only btnOK_Click calls SetValueToUserConfig, so Cancel leaves the stored config
 * as it was, and btnInitialization_Click only resets the in-memory key fields and their labels.
 */
using Core;
using static Definition.Enums;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using static Core.ConfigControler;

namespace DigiRakuUI
{
    /// <summary>
    /// FormSettingKeyBinding.xaml の相互作用ロジック
    /// </summary>
    public partial class FormSettingKeyBinding : Window
    {
        /// <summary>
        /// Each Key field holds the current choice for one action: filled from config in
        /// GetValueFromUserConfig, changed by Window_KeyDown or btnInitialization_Click, and
        /// written back only by SetValueToUserConfig. Each one pairs with an lbl label and a tbx
        /// row grid, so adding a binding means touching the load, save, key-down, focus and reset
        /// code as well as the field.
        /// </summary>
        private Key keyCorrect;
        private Key keyPartialCorrect;
        private Key keyIncorrect;
        private Key keyPrevImage;
        private Key keyNextImage;
        private Key keyGotoScoring;
        private Key keyPrevQuestion;
        private Key keyNextQuestion;
        private Key keyZoomIn;
        private Key keyZoomOut;
        private Key keyScoringTagBlue;
        private Key keyScoringTagRed;
        private Key keyScoringTagGreen;
        private Key keyScoringTagYellow;
        private Key keyNotScoringToScoring;            // 採点モードでは不正解、正解モードでは正解
        private Key keyScoringKeyBindingNotScoring;    // 未採点へ
        private Key keyCommentHistory;                 // コメント履歴
        /// <summary>
        /// The ten partial-score keys default to the top-row digits D0 to D9, both when loading
        /// without a stored value and in btnInitialization_Click.
        /// </summary>
        private Key keyPartialScore_Zero;              // 0点
        private Key keyPartialScore_One;               // 1点
        private Key keyPartialScore_Two;               // 2点
        private Key keyPartialScore_Three;             // 3点
        private Key keyPartialScore_Four;              // 4点
        private Key keyPartialScore_Five;              // 5点
        private Key keyPartialScore_Six;               // 6点
        private Key keyPartialScore_Seven;             // 7点
        private Key keyPartialScore_Eight;             // 8点
        private Key keyPartialScore_Nine;              // 9点
        /// <summary>
        /// Read only while loading, to pick the radio button; SetValueToUserConfig reads the
        /// buttons themselves, so changing this field afterwards does not change what is saved.
        /// </summary>
        private int iRightClickScoring;                // 1 = 右クリック正解, 2 = 右クリック不正解
        /// <summary>
        /// Holds 1, 2 or 3, matching rbtnScoringDialog, rbtnScoringNoDialog and rbtnNoScoring; like
        /// the field above, it is used only to set the radio buttons during loading.
        /// </summary>
        private int iGradedAnswerColumn;
        /// <summary>
        /// The row grid that receives key capture, or null before any row has had focus.
        /// Window_KeyDown compares it by reference with each tbx grid. Nothing sets it back to null
        /// after the first focus, so the last focused row stays the target for later key presses in
        /// the window.
        /// </summary>
        private Grid selectedTextBox;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FormSettingKeyBinding()
        {
            // Builds the XAML controls; the lbl, tbx and radio button fields used by every other
            // method exist only after this call.
            InitializeComponent();

            // フォーカスのあるテキストボックスを無しにする
            selectedTextBox = null;
        }

        /// <summary>
        /// 実行時イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Values are read from config on each load, so a new instance of the window starts
            // from the stored settings and not from edits left in an earlier, cancelled instance.
            GetValueFromUserConfig();
        }

        /// <summary>
        /// OKボタン押下時のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Config is written before DialogResult is set, so a caller that opened the window
            // with ShowDialog finds the new values already stored when it sees true.
            SetValueToUserConfig();
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Cancelボタン押下時のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is written back here; edits held in the key fields and radio buttons are
            // dropped along with the window.
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// テキストボックスのキーダウンイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// ユーザコンフィグから値の取得
        /// </summary>
        private void GetValueFromUserConfig()
        {
            // 右クリックで採点する内容
            iRightClickScoring = int.Parse(ConfigControler.GetUserConfigValue("RightClickScoring", "2"));

            // 「点（符号）」欄を記載する箇所
            iGradedAnswerColumn = int.Parse(GetUserConfigValue("GradedAnswerColumn", "1"));

            // キー設定
            keyCorrect = (Key)int.Parse(GetUserConfigValue("DigitalScoringKeyBindingCorrect", ((int)Key.F).ToString()));
            // Each binding is stored as the Key's integer in text, and the fallback string is
            // built the same way from the default key, the same defaults btnInitialization_Click
            // restores. A stored "49" is parsed to 49 and cast to Key; the cast accepts any
            // integer, even one that names no Key member, and such a value shows as an empty
            // label. Text that is not a base-10 integer makes int.Parse throw.
            keyPartialCorrect = (Key)int.Parse(GetUserConfigValue("DigitalScoringKeyBindingPartialCorrect", ((int)Key.K).ToString()));
            keyIncorrect = (Key)int.Parse(GetUserConfigValue("DigitalScoringKeyBindingIncorrect", ((int)Key.J).ToString()));
            keyPrevImage = (Key)int.Parse(GetUserConfigValue("DigitalScoringKeyBindingPrevImage", ((int)Key.Q).ToString()));
            keyNextImage = (Key)int.Parse(GetUserConfigValue("DigitalScoringKeyBindingNextImage", ((int)Key.Tab).ToString()));
            keyGotoScoring = (Key)int.Parse(GetUserConfigValue("DigitalScoringKeyBindingGotoScoring", ((int)Key.Space).ToString()));
            keyPrevQuestion = (Key)int.Parse(GetUserConfigValue("DigitalScoringKeyBindingPrevQuestion", ((int)Key.P).ToString()));
            keyNextQuestion = (Key)int.Parse(GetUserConfigValue("DigitalScoringKeyBindingNextQuestion", ((int)Key.N).ToString()));
            keyZoomIn = (Key)int.Parse(GetUserConfigValue("DigitalScoringKeyBindingZoomIn", ((int)Key.OemPlus).ToString()));
            keyZoomOut = (Key)int.Parse(GetUserConfigValue("DigitalScoringKeyBindingZoomOut", ((int)Key.OemMinus).ToString()));

            // The four colour-tag keys default to Z, X, C and V.
            keyScoringTagBlue = (Key)int.Parse(GetUserConfigValue("DigitalScoringKeyScoringTagBlue", ((int)Key.Z).ToString()));
            keyScoringTagRed = (Key)int.Parse(GetUserConfigValue("DigitalScoringKeyScoringTagRed", ((int)Key.X).ToString()));
            keyScoringTagGreen = (Key)int.Parse(GetUserConfigValue("DigitalScoringKeyScoringTagGreen", ((int)Key.C).ToString()));
            keyScoringTagYellow = (Key)int.Parse(GetUserConfigValue("DigitalScoringKeyScoringTagYellow", ((int)Key.V).ToString()));

            keyNotScoringToScoring = (Key)int.Parse(GetUserConfigValue("DigitalScoringKeyNotScoringToScoring", ((int)Key.L).ToString()));
            keyScoringKeyBindingNotScoring = (Key)int.Parse(GetUserConfigValue("DigitalScoringKeyBindingNotScoring", ((int)Key.R).ToString()));
            // The config name here uses a lower-case "key" ("DigitalScoringkeyCommentHistory"),
            // unlike its neighbours; SetValueToUserConfig uses the same spelling, and both must
            // stay identical or a saved value will not be read back.
            keyCommentHistory = (Key)int.Parse(GetUserConfigValue("DigitalScoringkeyCommentHistory", ((int)Key.H).ToString()));      // コメント履歴
            keyPartialScore_Zero = (Key)int.Parse(GetUserConfigValue("DigitalScoringKeyPartialScore_Zero", ((int)Key.D0).ToString()));  // 0点
            keyPartialScore_One = (Key)int.Parse(GetUserConfigValue("DigitalScoringKeyPartialScore_One", ((int)Key.D1).ToString()));    // 1点
            keyPartialScore_Two = (Key)int.Parse(GetUserConfigValue("DigitalScoringKeyPartialScore_Two", ((int)Key.D2).ToString()));    // 2点
            keyPartialScore_Three = (Key)int.Parse(GetUserConfigValue("DigitalScoringKeyPartialScore_Three", ((int)Key.D3).ToString()));  // 3点
            keyPartialScore_Four = (Key)int.Parse(GetUserConfigValue("DigitalScoringKeyPartialScore_Four", ((int)Key.D4).ToString()));  // 4点
            keyPartialScore_Five = (Key)int.Parse(GetUserConfigValue("DigitalScoringKeyPartialScore_Five", ((int)Key.D5).ToString()));  // 5点
            keyPartialScore_Six = (Key)int.Parse(GetUserConfigValue("DigitalScoringKeyPartialScore_Six", ((int)Key.D6).ToString()));    // 6点
            keyPartialScore_Seven = (Key)int.Parse(GetUserConfigValue("DigitalScoringKeyPartialScore_Seven", ((int)Key.D7).ToString()));  // 7点
            keyPartialScore_Eight = (Key)int.Parse(GetUserConfigValue("DigitalScoringKeyPartialScore_Eight", ((int)Key.D8).ToString()));  // 8点
            keyPartialScore_Nine = (Key)int.Parse(GetUserConfigValue("DigitalScoringKeyPartialScore_Nine", ((int)Key.D9).ToString()));    // 9点

            // The generic overload returns an int directly, with 0 when no value is taken from
            // config; the value is saved back as nudEtensionArea.Value.ToString().
            nudEtensionArea.Value = ConfigControler.GetUserConfigValue<int>("DigitalScoring_extensionArea_mm", 0);  // デジタル採点 - 余地

            // A stored 1 selects right-click-correct and labels the key for keyNotScoringToScoring
            // with "不正解"; the label always names the result opposite to the right-click choice,
            // the same text RbtnCorrect_Checked and RbtnIncorrectAnswer_Checked set.
            switch (iRightClickScoring)
            {
                case 1:
                    rbtnCorrect.IsChecked = true; // 右クリックで正解にチェック
                    NotScoringToScoringMode.Content = "不正解";
                    break;

                case 2:
                    rbtnIncorrectAnswer.IsChecked = true; // 右クリックで不正解にチェック
                    NotScoringToScoringMode.Content = "正解";
                    break;

                // Any value other than 1 or 2, for example a stored "0", is treated as 2; because
                // saving writes "2" whenever rbtnIncorrectAnswer is checked, such a value becomes
                // 2 after the next OK.
                default:
                    rbtnIncorrectAnswer.IsChecked = true; // 右クリックで不正解にチェック
                    NotScoringToScoringMode.Content = "正解";
                    break;
            }

            // 「点（符号）の記載欄」にチェック
            switch (iGradedAnswerColumn)
            {
                case 1:
                    rbtnScoringDialog.IsChecked = true;
                    break;
                case 2:
                    rbtnScoringNoDialog.IsChecked = true;
                    break;
                case 3:
                    rbtnNoScoring.IsChecked = true;
                    break;
                // Values outside 1 to 3 select the dialog option, which SetValueToUserConfig then
                // stores as 1 on the next OK.
                default:
                    rbtnScoringDialog.IsChecked = true;
                    break;
            }

            // Labels show KeyEnumToString text, so a stored key missing from its table shows blank
            // here while its field keeps the value and is saved unchanged.
            lblCorrect.Text = KeyEnumToString(keyCorrect);
            lblPartialCorrect.Text = KeyEnumToString(keyPartialCorrect);
            lblIncorrect.Text = KeyEnumToString(keyIncorrect);
            lblPrevImage.Text = KeyEnumToString(keyPrevImage);
            lblNextImage.Text = KeyEnumToString(keyNextImage);
            lblGotoScoring.Text = KeyEnumToString(keyGotoScoring);
            lblPrevQuestion.Text = KeyEnumToString(keyPrevQuestion);
            lblNextQuestion.Text = KeyEnumToString(keyNextQuestion);
            lblZoomIn.Text = KeyEnumToString(keyZoomIn);
            lblZoomOut.Text = KeyEnumToString(keyZoomOut);
            lblScoringTagBlue.Text = KeyEnumToString(keyScoringTagBlue);
            lblScoringTagRed.Text = KeyEnumToString(keyScoringTagRed);
            lblScoringTagGreen.Text = KeyEnumToString(keyScoringTagGreen);
            lblScoringTagYellow.Text = KeyEnumToString(keyScoringTagYellow);

            // The labels for the extra actions and the ten partial-score keys follow the same rule
            // as above.
            lblNotScoringToScoring.Text = KeyEnumToString(keyNotScoringToScoring);
            lblNotScoring.Text = KeyEnumToString(keyScoringKeyBindingNotScoring);
            lblCommentHistory.Text = KeyEnumToString(keyCommentHistory);                   // コメント履歴
            lblPartialScore_Zero.Text = KeyEnumToString(keyPartialScore_Zero);             // 0点
            lblPartialScore_One.Text = KeyEnumToString(keyPartialScore_One);               // 1点
            lblPartialScore_Two.Text = KeyEnumToString(keyPartialScore_Two);               // 2点
            lblPartialScore_Three.Text = KeyEnumToString(keyPartialScore_Three);           // 3点
            lblPartialScore_Four.Text = KeyEnumToString(keyPartialScore_Four);             // 4点
            lblPartialScore_Five.Text = KeyEnumToString(keyPartialScore_Five);             // 5点
            lblPartialScore_Six.Text = KeyEnumToString(keyPartialScore_Six);               // 6点
            lblPartialScore_Seven.Text = KeyEnumToString(keyPartialScore_Seven);           // 7点
            lblPartialScore_Eight.Text = KeyEnumToString(keyPartialScore_Eight);           // 8点
            lblPartialScore_Nine.Text = KeyEnumToString(keyPartialScore_Nine);             // 9点

            DigitalScoringMoveMode digitalScoringMoveMode;

            // The move mode is stored as the enum's integer, with SkipScored as the fallback.
            digitalScoringMoveMode = (DigitalScoringMoveMode)Core.ConfigControler.GetUserConfigValue<int>("DigitalScoringMoveMode", (int)DigitalScoringMoveMode.SkipScored);

            switch (digitalScoringMoveMode)
            {
                case DigitalScoringMoveMode.SkipScored:
                    rbtnMoveMode_SkipScored.IsChecked = true;
                    break;

                case DigitalScoringMoveMode.Next:
                    rbtnMoveMode_Next.IsChecked = true;
                    break;

                // Any stored integer other than these two members throws ArgumentException out of
                // Window_Loaded, after all key labels have already been filled.
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// ユーザコンフィグへの保存
        /// </summary>
        private void SetValueToUserConfig()
        {
            DigitalScoringMoveMode digitalScoringMoveMode;

            // IsChecked is a bool?, so comparing with true treats both false and null as
            // unchecked. If neither button is checked, the value falls to the last branch and "2"
            // is saved, the same result loading gives for an unknown value.
            if (rbtnCorrect.IsChecked == true)
            {
                ConfigControler.SetUserConfigValue("RightClickScoring", "1");
            }
            else if (rbtnIncorrectAnswer.IsChecked == true)
            {
                ConfigControler.SetUserConfigValue("RightClickScoring", "2");
            }
            else
            {
                ConfigControler.SetUserConfigValue("RightClickScoring", "2");
            }

            // 「点（符号）」欄を記載する箇所
            if (rbtnScoringDialog.IsChecked == true)
            {
                ConfigControler.SetUserConfigValue("GradedAnswerColumn", "1");
            }
            else if (rbtnScoringNoDialog.IsChecked == true)
            {
                ConfigControler.SetUserConfigValue("GradedAnswerColumn", "2");
            }
            else if (rbtnNoScoring.IsChecked == true)
            {
                ConfigControler.SetUserConfigValue("GradedAnswerColumn", "3");
            }
            else
            {
                // With none of the three buttons checked, "1" is saved, which matches the default
                // branch used when loading.
                ConfigControler.SetUserConfigValue("GradedAnswerColumn", "1");
            }

            // Each key is written as its integer in text, the inverse of the parsing in
            // GetValueFromUserConfig. Config names here must match that method exactly. No check
            // is made across fields, so the same key can be saved for several actions.
            SetUserConfigValue("DigitalScoringKeyBindingCorrect", ((int)keyCorrect).ToString());
            SetUserConfigValue("DigitalScoringKeyBindingPartialCorrect", ((int)keyPartialCorrect).ToString());
            SetUserConfigValue("DigitalScoringKeyBindingIncorrect", ((int)keyIncorrect).ToString());
            SetUserConfigValue("DigitalScoringKeyBindingPrevImage", ((int)keyPrevImage).ToString());
            SetUserConfigValue("DigitalScoringKeyBindingNextImage", ((int)keyNextImage).ToString());
            SetUserConfigValue("DigitalScoringKeyBindingGotoScoring", ((int)keyGotoScoring).ToString());
            SetUserConfigValue("DigitalScoringKeyBindingPrevQuestion", ((int)keyPrevQuestion).ToString());
            SetUserConfigValue("DigitalScoringKeyBindingNextQuestion", ((int)keyNextQuestion).ToString());
            SetUserConfigValue("DigitalScoringKeyBindingZoomIn", ((int)keyZoomIn).ToString());
            SetUserConfigValue("DigitalScoringKeyBindingZoomOut", ((int)keyZoomOut).ToString());

            SetUserConfigValue("DigitalScoringKeyScoringTagBlue", ((int)keyScoringTagBlue).ToString());
            SetUserConfigValue("DigitalScoringKeyScoringTagRed", ((int)keyScoringTagRed).ToString());
            SetUserConfigValue("DigitalScoringKeyScoringTagGreen", ((int)keyScoringTagGreen).ToString());
            SetUserConfigValue("DigitalScoringKeyScoringTagYellow", ((int)keyScoringTagYellow).ToString());

            SetUserConfigValue("DigitalScoringKeyNotScoringToScoring", ((int)keyNotScoringToScoring).ToString());            // 正解モードで不正解
            SetUserConfigValue("DigitalScoringKeyBindingNotScoring", ((int)keyScoringKeyBindingNotScoring).ToString());        // 未採点へ
            // Same lower-case "key" spelling as in GetValueFromUserConfig, so the value written
            // here is the one read there.
            SetUserConfigValue("DigitalScoringkeyCommentHistory", ((int)keyCommentHistory).ToString());                        // コメント履歴
            SetUserConfigValue("DigitalScoringKeyPartialScore_Zero", ((int)keyPartialScore_Zero).ToString());                  // 0点
            SetUserConfigValue("DigitalScoringKeyPartialScore_One", ((int)keyPartialScore_One).ToString());                    // 1点
            SetUserConfigValue("DigitalScoringKeyPartialScore_Two", ((int)keyPartialScore_Two).ToString());                    // 2点
            SetUserConfigValue("DigitalScoringKeyPartialScore_Three", ((int)keyPartialScore_Three).ToString());                // 3点
            SetUserConfigValue("DigitalScoringKeyPartialScore_Four", ((int)keyPartialScore_Four).ToString());                  // 4点
            SetUserConfigValue("DigitalScoringKeyPartialScore_Five", ((int)keyPartialScore_Five).ToString());                  // 5点
            SetUserConfigValue("DigitalScoringKeyPartialScore_Six", ((int)keyPartialScore_Six).ToString());                    // 6点
            SetUserConfigValue("DigitalScoringKeyPartialScore_Seven", ((int)keyPartialScore_Seven).ToString());                // 7点
            SetUserConfigValue("DigitalScoringKeyPartialScore_Eight", ((int)keyPartialScore_Eight).ToString());                // 8点
            SetUserConfigValue("DigitalScoringKeyPartialScore_Nine", ((int)keyPartialScore_Nine).ToString());                  // 9点

            // The numeric control's value is stored as its text and read back with the generic int
            // overload during loading.
            Core.ConfigControler.SetUserConfigValue("DigitalScoring_extensionArea_mm", nudEtensionArea.Value.ToString());  // デジタル採点 - 余地

            // Any state other than SkipScored checked, including no button checked, saves Next.
            if (rbtnMoveMode_SkipScored.IsChecked == true)
            {
                digitalScoringMoveMode = DigitalScoringMoveMode.SkipScored;
            }
            else
            {
                digitalScoringMoveMode = DigitalScoringMoveMode.Next;
            }

            // Stored as the enum's integer, the form GetValueFromUserConfig expects when it casts
            // back to DigitalScoringMoveMode.
            Core.ConfigControler.SetUserConfigValue("DigitalScoringMoveMode", ((int)digitalScoringMoveMode).ToString());

        }

        /// <summary>
        /// Enum[Key]から文字列に変換
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string KeyEnumToString(Key key)
        {
            // Serves as both formatter and filter: only the keys listed here give non-empty text,
            // and Window_KeyDown treats an empty result as a key that cannot be bound. Keys absent
            // from the list, such as Escape, the arrow keys or F1, fall to the default branch.
            switch (key)
            {
                case Key.Back:
                case Key.Tab:
                case Key.Return:
                case Key.Space:
                case Key.Prior:
                case Key.Next:
                case Key.End:
                case Key.Home:
                case Key.Insert:
                case Key.Delete:
                case Key.D0:
                case Key.D1:
                case Key.D2:
                case Key.D3:
                case Key.D4:
                case Key.D5:
                case Key.D6:
                case Key.D7:
                case Key.D8:
                case Key.D9:
                case Key.A:
                case Key.B:
                case Key.C:
                case Key.D:
                case Key.E:
                case Key.F:
                case Key.G:
                case Key.H:
                case Key.I:
                case Key.J:
                case Key.K:
                case Key.L:
                case Key.M:
                case Key.N:
                case Key.O:
                case Key.P:
                case Key.Q:
                case Key.R:
                case Key.S:
                case Key.T:
                case Key.U:
                case Key.V:
                case Key.W:
                case Key.X:
                case Key.Y:
                case Key.Z:

                    // For these members the enum name itself is the text, so Key.F gives "F" and
                    // Key.D3 gives "D3".
                    return key.ToString();

                // Numeric keypad digits get a "Num" prefix so they can be told apart from the
                // top-row digits, which show as D0 to D9.
                case Key.NumPad0:
                    return "Num0";

                case Key.NumPad1:
                    return "Num1";

                case Key.NumPad2:
                    return "Num2";

                case Key.NumPad3:
                    return "Num3";

                case Key.NumPad4:
                    return "Num4";

                case Key.NumPad5:
                    return "Num5";

                case Key.NumPad6:
                    return "Num6";

                case Key.NumPad7:
                    return "Num7";

                case Key.NumPad8:
                    return "Num8";

                case Key.NumPad9:
                    return "Num9";

                // Punctuation keys are shown with a fixed symbol from this table; the text is only
                // for display, since the saved value is the Key integer.
                case Key.OemComma:
                    return ",";

                case Key.OemMinus:
                    return "-";

                case Key.Oem4:
                    return "[";

                case Key.OemPeriod:
                    return ".";

                case Key.Oem5:
                    return "|";

                case Key.OemPlus:
                    return "+";

                case Key.Oem2:
                    return "?";

                // Left and right Shift and Ctrl are separate members with separate text, so each
                // side can be bound on its own.
                case Key.LeftShift:
                    return "LShift";

                case Key.RightShift:
                    return "RShift";

                case Key.LeftCtrl:
                    return "LCtrl";

                case Key.RightCtrl:
                    return "RCtrl";

                // Keypad operator keys also get the "Num" prefix, keeping them distinct from the
                // OemPlus and OemMinus text "+" and "-".
                case Key.Add:
                    return "Num+";

                case Key.Subtract:
                    return "Num-";

                case Key.Multiply:
                    return "Num*";

                case Key.Divide:
                    return "Num/";

                case Key.Decimal:
                    return "Num.";

                // An empty string marks an unsupported key: Window_KeyDown then leaves the binding
                // alone, and a label loaded from config shows blank.
                default:
                    return "";

            }
        }

        /// <summary>
        /// テキストボックスがフォーカスを受け取った時の挙動
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // テキストボックスにフォーカスが当たったらキー入力設定可能状態
            tbxCorrect.Background = Brushes.White;
            tbxPartialCorrect.Background = Brushes.White;
            tbxIncorrect.Background = Brushes.White;
            tbxPrevImage.Background = Brushes.White;
            tbxNextImage.Background = Brushes.White;
            tbxGotoScoring.Background = Brushes.White;
            tbxPrevQuestion.Background = Brushes.White;
            tbxNextQuestion.Background = Brushes.White;
            tbxZoomIn.Background = Brushes.White;
            tbxZoomOut.Background = Brushes.White;
            tbxScoringTagBlue.Background = Brushes.White;
            tbxScoringTagRed.Background = Brushes.White;
            tbxScoringTagGreen.Background = Brushes.White;
            tbxScoringTagYellow.Background = Brushes.White;

            // Every row grid must be listed in this reset, or a row that once had focus stays pink
            // after focus moves to another row.
            tbxNotScoringToScoring.Background = Brushes.White;
            tbxNotScoring.Background = Brushes.White;
            tbxCommentHistory.Background = Brushes.White;
            tbxPartialScore_Zero.Background = Brushes.White;
            tbxPartialScore_One.Background = Brushes.White;
            tbxPartialScore_Two.Background = Brushes.White;
            tbxPartialScore_Three.Background = Brushes.White;
            tbxPartialScore_Four.Background = Brushes.White;
            tbxPartialScore_Five.Background = Brushes.White;
            tbxPartialScore_Six.Background = Brushes.White;
            tbxPartialScore_Seven.Background = Brushes.White;
            tbxPartialScore_Eight.Background = Brushes.White;
            tbxPartialScore_Nine.Background = Brushes.White;

            // The sender is taken as the focused row's Grid. It is remembered for Window_KeyDown
            // and then highlighted after all rows were reset to white, so only the focused row
            // stays pink.
            selectedTextBox = sender as Grid;

            selectedTextBox.Background = Brushes.LightPink;
        }

        /// <summary>
        /// ウィンドウのキーダウン時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Until a row has had focus, key presses in the window change nothing.
            if (selectedTextBox != null)
            {
                var gridTemp = selectedTextBox;
                // The key is converted first so the empty-text rule can filter it; the same string
                // is then shown in the label, so display and stored key always come from one
                // e.Key.
                string keyString = KeyEnumToString(e.Key);
                // An unsupported key, whose text is empty, leaves both the label and the field as
                // they were.
                if (keyString.Length > 0)
                {
                    // Rows are matched by reference against each tbx grid; a selected grid that
                    // matches none of them changes nothing. No other field is checked, so pressing
                    // a key already used elsewhere gives both actions the same key.
                    if (gridTemp == tbxCorrect)
                    {
                        lblCorrect.Text = keyString;
                        // The label and the field change together; the field is what
                        // SetValueToUserConfig saves on OK.
                        keyCorrect = e.Key;
                    }
                    else if (gridTemp == tbxPartialCorrect)
                    {
                        lblPartialCorrect.Text = keyString;
                        keyPartialCorrect = e.Key;
                    }
                    else if (gridTemp == tbxIncorrect)
                    {
                        lblIncorrect.Text = keyString;
                        keyIncorrect = e.Key;
                    }
                    else if (gridTemp == tbxPrevImage)
                    {
                        lblPrevImage.Text = keyString;
                        keyPrevImage = e.Key;
                    }
                    else if (gridTemp == tbxNextImage)
                    {
                        lblNextImage.Text = keyString;
                        keyNextImage = e.Key;
                    }
                    else if (gridTemp == tbxGotoScoring)
                    {
                        lblGotoScoring.Text = keyString;
                        keyGotoScoring = e.Key;
                    }
                    else if (gridTemp == tbxPrevQuestion)
                    {
                        lblPrevQuestion.Text = keyString;
                        keyPrevQuestion = e.Key;
                    }
                    else if (gridTemp == tbxNextQuestion)
                    {
                        lblNextQuestion.Text = keyString;
                        keyNextQuestion = e.Key;
                    }
                    else if (gridTemp == tbxZoomIn)
                    {
                        lblZoomIn.Text = keyString;
                        keyZoomIn = e.Key;
                    }
                    else if (gridTemp == tbxZoomOut)
                    {
                        lblZoomOut.Text = keyString;
                        keyZoomOut = e.Key;
                    }
                    else if (gridTemp == tbxScoringTagBlue)
                    {
                        lblScoringTagBlue.Text = keyString;
                        keyScoringTagBlue = e.Key;
                    }
                    else if (gridTemp == tbxScoringTagRed)
                    {
                        lblScoringTagRed.Text = keyString;
                        keyScoringTagRed = e.Key;
                    }
                    else if (gridTemp == tbxScoringTagGreen)
                    {
                        lblScoringTagGreen.Text = keyString;
                        keyScoringTagGreen = e.Key;
                    }
                    else if (gridTemp == tbxScoringTagYellow)
                    {
                        lblScoringTagYellow.Text = keyString;
                        keyScoringTagYellow = e.Key;
                    }
                    else if (gridTemp == tbxNotScoringToScoring)
                    {
                        lblNotScoringToScoring.Text = keyString;
                        keyNotScoringToScoring = e.Key;        // 正解モードで不正解
                    }
                    else if (gridTemp == tbxNotScoring)
                    {
                        lblNotScoring.Text = keyString;
                        keyScoringKeyBindingNotScoring = e.Key;    // 未採点へ
                    }
                    else if (gridTemp == tbxCommentHistory)
                    {
                        lblCommentHistory.Text = keyString;
                        keyCommentHistory = e.Key;               // コメント履歴
                    }
                    else if (gridTemp == tbxPartialScore_Zero)
                    {
                        lblPartialScore_Zero.Text = keyString;
                        keyPartialScore_Zero = e.Key;            // 0点
                    }
                    else if (gridTemp == tbxPartialScore_One)
                    {
                        lblPartialScore_One.Text = keyString;
                        keyPartialScore_One = e.Key;             // 1点
                    }
                    else if (gridTemp == tbxPartialScore_Two)
                    {
                        lblPartialScore_Two.Text = keyString;
                        keyPartialScore_Two = e.Key;             // 2点
                    }
                    else if (gridTemp == tbxPartialScore_Three)
                    {
                        lblPartialScore_Three.Text = keyString;
                        keyPartialScore_Three = e.Key;           // 3点
                    }
                    else if (gridTemp == tbxPartialScore_Four)
                    {
                        lblPartialScore_Four.Text = keyString;
                        keyPartialScore_Four = e.Key;           // 4点
                    }
                    else if (gridTemp == tbxPartialScore_Five)
                    {
                        lblPartialScore_Five.Text = keyString;
                        keyPartialScore_Five = e.Key;            // 5点
                    }
                    else if (gridTemp == tbxPartialScore_Six)
                    {
                        lblPartialScore_Six.Text = keyString;
                        keyPartialScore_Six = e.Key;             // 6点
                    }
                    else if (gridTemp == tbxPartialScore_Seven)
                    {
                        lblPartialScore_Seven.Text = keyString;
                        keyPartialScore_Seven = e.Key;           // 7点
                    }
                    else if (gridTemp == tbxPartialScore_Eight)
                    {
                        lblPartialScore_Eight.Text = keyString;
                        keyPartialScore_Eight = e.Key;           // 8点
                    }
                    else if (gridTemp == tbxPartialScore_Nine)
                    {
                        lblPartialScore_Nine.Text = keyString;
                        keyPartialScore_Nine = e.Key;           // 9点
                    }
                }
            }
        }

        /// <summary>
        /// Right-click now marks correct, so the label for the keyNotScoringToScoring key shows the
        /// opposite result, "不正解".
        /// </summary>
        private void RbtnCorrect_Checked(object sender, RoutedEventArgs e)
        {
            NotScoringToScoringMode.Content = "不正解";
        }

        /// <summary>
        /// Right-click now marks incorrect, so the label for the keyNotScoringToScoring key shows
        /// "正解".
        /// </summary>
        private void RbtnIncorrectAnswer_Checked(object sender, RoutedEventArgs e)
        {
            NotScoringToScoringMode.Content = "正解";
        }

        /// <summary>
        /// 既定値に戻す
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnInitialization_Click(object sender, RoutedEventArgs e)
        {
            // Restores the same defaults used as fallbacks in GetValueFromUserConfig. Only the key
            // fields and their labels change; the radio buttons, nudEtensionArea and the move mode
            // keep their current state, and nothing is written to config until OK is pressed.
            lblCorrect.Text = KeyEnumToString(Key.F);
            keyCorrect = Key.F;

            lblPartialCorrect.Text = KeyEnumToString(Key.K);
            keyPartialCorrect = Key.K;

            lblIncorrect.Text = KeyEnumToString(Key.J);
            keyIncorrect = Key.J;

            lblPrevImage.Text = KeyEnumToString(Key.Q);
            keyPrevImage = Key.Q;

            lblNextImage.Text = KeyEnumToString(Key.Tab);
            keyNextImage = Key.Tab;

            lblGotoScoring.Text = KeyEnumToString(Key.Space);
            keyGotoScoring = Key.Space;

            lblPrevQuestion.Text = KeyEnumToString(Key.P);
            keyPrevQuestion = Key.P;

            lblNextQuestion.Text = KeyEnumToString(Key.N);
            keyNextQuestion = Key.N;

            lblZoomIn.Text = KeyEnumToString(Key.OemPlus);
            keyZoomIn = Key.OemPlus;

            lblZoomOut.Text = KeyEnumToString(Key.OemMinus);
            keyZoomOut = Key.OemMinus;

            lblScoringTagBlue.Text = KeyEnumToString(Key.Z);
            keyScoringTagBlue = Key.Z;

            lblScoringTagRed.Text = KeyEnumToString(Key.X);
            keyScoringTagRed = Key.X;

            lblScoringTagGreen.Text = KeyEnumToString(Key.C);
            keyScoringTagGreen = Key.C;

            lblScoringTagYellow.Text = KeyEnumToString(Key.V);
            keyScoringTagYellow = Key.V;

            // Setting the field here as well as the label matters, since only the fields are
            // saved; a label-only change would be lost on OK.
            lblNotScoringToScoring.Text = KeyEnumToString(Key.L);
            keyNotScoringToScoring = Key.L;               // 正解モードで不正解

            lblNotScoring.Text = KeyEnumToString(Key.R);      //未採点へ戻す
            keyScoringKeyBindingNotScoring = Key.R;

            lblCommentHistory.Text = KeyEnumToString(Key.H);
            keyCommentHistory = Key.H;                 //コメント履歴

            // The partial-score keys go back to the top-row digits, which KeyEnumToString shows as
            // D0 to D9.
            lblPartialScore_Zero.Text = KeyEnumToString(Key.D0);
            keyPartialScore_Zero = Key.D0;             // 0点

            lblPartialScore_One.Text = KeyEnumToString(Key.D1);
            keyPartialScore_One = Key.D1;              // 1点

            lblPartialScore_Two.Text = KeyEnumToString(Key.D2);
            keyPartialScore_Two = Key.D2;              // 2点

            lblPartialScore_Three.Text = KeyEnumToString(Key.D3);
            keyPartialScore_Three = Key.D3;            // 3点

            lblPartialScore_Four.Text = KeyEnumToString(Key.D4);
            keyPartialScore_Four = Key.D4;             // 4点

            lblPartialScore_Five.Text = KeyEnumToString(Key.D5);
            keyPartialScore_Five = Key.D5;             // 5点

            lblPartialScore_Six.Text = KeyEnumToString(Key.D6);
            keyPartialScore_Six = Key.D6;              // 6点

            lblPartialScore_Seven.Text = KeyEnumToString(Key.D7);
            keyPartialScore_Seven = Key.D7;            // 7点

            lblPartialScore_Eight.Text = KeyEnumToString(Key.D8);
            keyPartialScore_Eight = Key.D8;            // 8点

            lblPartialScore_Nine.Text = KeyEnumToString(Key.D9);
            keyPartialScore_Nine = Key.D9;             // 9点
        }
    }
}
