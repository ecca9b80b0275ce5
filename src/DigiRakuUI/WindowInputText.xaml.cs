/*
 * Collects a text comment for the ink canvas. The user types text and picks vertical or horizontal
 * writing, a font size and one of three colors, or restores all of these from a saved comment
 * history. FontSize and FontColor store a value and push it to the controls, but wait for the
 * Loaded event when they are set before the window has loaded. On OK the text is added to
 * inkCanvas as a trial and then removed again, so the dialog closes with DialogResult true only if
 * the canvas accepts the input. A successful OK also writes the entry into the comment history,
 * which keeps at most ten entries.
 */
using Core;
using Core.Forms;
using DigiRakuCore;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DigiRakuUI
{
    /// <summary>
    /// WindowInputText.xaml の相互作用ロジック
    /// </summary>
    public partial class WindowInputText : Window
    {
        /// <summary>
        /// These bounds apply to sizes typed into the combo box or restored from history; for
        /// example, 0.5 becomes 1 and 1500 becomes 999.
        /// </summary>
        private const double MIN_FONTSIZE = 1;
        private const double MAX_FONTSIZE = 999;
        private double _fontSize;
        private System.Windows.Media.Color _fontColor;

        public double FontSize
        {
            get
            {
                return _fontSize;
            }
            set
            {
                _fontSize = value;
                // The controls are not ready before loading, so a handler is queued instead. The
                // handler reads the field when it runs, so if the size is set several times before
                // loading, the last value wins.
                if (IsLoaded)
                {
                    SetFontSize();
                }
                else
                {
                    Loaded += (sender, e) =>
                    {
                        SetFontSize();
                    };
                }
            }
        }
        public System.Windows.Media.Color FontColor
        {
            get
            {
                return _fontColor;
            }
            set
            {
                _fontColor = value;
                // Uses the same deferral as FontSize: the color reaches the radio buttons and the
                // text box brush only once the window has loaded.
                if (IsLoaded)
                {
                    SetFontColor();
                }
                else
                {
                    Loaded += (sender, e) =>
                    {
                        SetFontColor();
                    };
                }
            }
        }
        public string Text
        {
            get
            {
                return textBox1.Text;
            }
            set
            {
                textBox1.Text = value;
            }
        }

		private string _groupAddTextTime;
		/// <summary>
		/// Holds the timestamp, in yyyyMMdd_HHmmss form, under which OK added the text. It is set
		/// only after the trial add succeeds.
		/// </summary>
		public string GroupAddTextTime
		{
			get { return _groupAddTextTime; }
			set { _groupAddTextTime = value; }
		}

        /// <summary>
        /// On OK this is compared against the new history entry; the constructor sets it to an
        /// empty string.
        /// </summary>
        private string sSelectCommentHist;
        /// <summary>
        /// The caller must assign this before OK is pressed, because both OK and its error path
        /// remove the last entries of its Children and TextStamps.
        /// </summary>
        public InkAndStampCanvas inkCanvas;
		public StampItem SelectedStamp;

		public WindowInputText()
        {
            InitializeComponent();

            sSelectCommentHist = "";

            _fontSize = 12;
            _fontColor = System.Windows.Media.Colors.Red;

            // Lets pasted text keep its line breaks; see OnPaste.
            DataObject.AddPastingHandler(textBox1, OnPaste);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetButtonEnable();
            textBox1.Focus();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Closing by Cancel or the title bar leaves the result unset, so it is reported as
            // false. OK sets it to true before closing.
            if (DialogResult == null)
            {
                DialogResult = false;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Guards against a click arriving while the button is disabled. SetButtonEnable
            // disables it whenever the trimmed text is empty.
            if (btnOK.IsEnabled != true) 
			{
				e.Handled = true; 
				return;
			}

			try
			{
				// The timestamp sorts chronologically as a string. It tags the added text,
				// GroupAddTextTime and the history entry.
				string sTime = System.DateTime.Now.ToString("yyyyMMdd_HHmmss");
				// Trial add of the trimmed text at position 0,0, in black, with the selected
				// writing mode. If the canvas cannot take the text it throws, and the catch block
				// reports characters that cannot be used.
				inkCanvas.AddText(textBox1.Text.Trim(), 0, 0, 1.0, System.Windows.Media.Color.FromRgb(0, 0, 0), true, "", 1.0, 1.0, GetTextInputMode(), sTime, false);

				inkCanvas.UpdateLayout();
				// Undoes the trial add so the canvas is left as it was; the dialog itself places
				// nothing on the canvas.
				Remove_InkCanvasChild();

				textBox1.Text = textBox1.Text.Trim();
				GroupAddTextTime = sTime;

				// The writing position code stored in history is "1" for vertical and "2"
				// otherwise; btnComment_Click reads it back the same way.
				string txPos = (rbtnInputMode_VerticalWriting.IsChecked == true) ? (1).ToString() : (2).ToString();
				// Any color other than red or blue is recorded as black.
				string txCol = (FontColor == System.Windows.Media.Colors.Red) ? UcHandWritingToolBox.PenColorEnum.Red.ToString() : ((FontColor == System.Windows.Media.Colors.Blue) ? UcHandWritingToolBox.PenColorEnum.Blue.ToString() : UcHandWritingToolBox.PenColorEnum.Black.ToString());
				// The history entry format is time,position,size,color,text, for example
				// "T,1,12,Red,hello". The text comes last, so commas inside it survive being read
				// back.
				string sCommentHist = string.Format("{0},{1},{2},{3},{4}",sTime, txPos, FontSize, txCol, textBox1.Text);

				// Compares everything after the first comma, which ignores the timestamp; for
				// example, "T1,1,12,Red,hi" matches "T2,1,12,Red,hi".
				if (sSelectCommentHist == "" || sSelectCommentHist.Substring(sSelectCommentHist.IndexOf(",") + 1) == sCommentHist.Substring(sCommentHist.IndexOf(",") + 1))
				{
					List<string> Hist = CommentHistSave.getCommentHistList();

					List<int> del = new List<int>();
					// Entries with the same position, size, color and text as the new one are
					// collected for removal, so reusing a comment moves it to the end instead of
					// duplicating it.
					foreach (string tmp in Hist)
					{
						if (tmp.Substring(tmp.IndexOf(",") + 1) == sCommentHist.Substring(sCommentHist.IndexOf(",") + 1))
						{
							del.Add(Hist.IndexOf(tmp));
						}
					}
					foreach (int index in del)
					{
						Hist.RemoveAt(index);
					}

					Hist.Add(sCommentHist);
					// Above ten entries, the list is sorted as strings, which orders it by the
					// leading timestamp, and the first (oldest) entry is dropped.
					if (Hist.Count > 10)
					{
						Hist.Sort();
						Hist.RemoveAt(0);
					}
					// The stored history is cleared and then rewritten in full from the updated
					// list.
					CommentHistSave.delCommentHist();
					CommentHistSave.saveCommentHistAll(Hist);
				}
				this.DialogResult = true;
				this.Close();
			}
			catch (Exception ex)
			{
				Remove_InkCanvasChild();
				e.Handled = true;
				// Logs go to the Log folder under RootSaveDirectoryPath, or under the desktop when
				// that setting is missing or the folder does not exist. The dialog stays open
				// after the error message.
				string logSavePath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
				if (logSavePath == null || false == System.IO.Directory.Exists(logSavePath))
				{
					logSavePath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				}
				logSavePath = System.IO.Path.Combine(logSavePath, "Log");
				OutputException.OutputExceptionFile(ex, logSavePath, true);
				ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "使用できない文字が含まれています。", ex.ToString());
			}

		}

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
			Close();
		}

        private void btnComment_Click(object sender, RoutedEventArgs e)
        {
            // If no history is stored, the history form is not opened and an information message
            // is shown instead.
            if (CommentHistSave.getCommentHistList().Count == 0)
            {
                System.Windows.MessageBox.Show("コメント履歴がありません。", "コメント履歴", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            FormCommentHistory f1 = new FormCommentHistory();
            f1.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            if(f1.ShowDialog()== System.Windows.Forms.DialogResult.OK)
            {
                String sTmp = f1.sSelectCommentHist;
                if (sTmp !="")
                {
                    
                    // The selected entry is split on commas. More than four parts are required:
                    // time, position, size, color and at least one text part.
                    String[] sResultSplit = sTmp.Split(',');
                    if (sResultSplit.Length > 4)
                    {
                        // "1" restores vertical writing; any other value selects horizontal.
                        if (sResultSplit[1] == "1") { rbtnInputMode_VerticalWriting.IsChecked = true; } else { rbtnInputMode_HorizontalWriting.IsChecked = true; }
                        double dTempSize;
                        if(double.TryParse(sResultSplit[2], out dTempSize))
                        {
                            // A size outside 1 to 999 is clamped, and a size that cannot be parsed
                            // leaves the current size unchanged.
                            if (dTempSize < MIN_FONTSIZE) { dTempSize = MIN_FONTSIZE; } else if (MAX_FONTSIZE < dTempSize) { dTempSize = MAX_FONTSIZE; }

                            FontSize = dTempSize;
                        }

                        if (sResultSplit[3] == UcHandWritingToolBox.PenColorEnum.Red.ToString()) { FontColor = System.Windows.Media.Colors.Red; } else if(sResultSplit[3] == UcHandWritingToolBox.PenColorEnum.Blue.ToString()) { FontColor = System.Windows.Media.Colors.Blue; } else { FontColor = System.Windows.Media.Colors.Black; }
                        
                        // Strips the first four fields and their commas to recover the text with
                        // its own commas intact; for "T,1,12,Red,a,b" the text is "a,b".
                        String sTempHist = sTmp.Replace(string.Format("{0},{1},{2},{3},", sResultSplit[0],sResultSplit[1],sResultSplit[2],sResultSplit[3]),"");

                        Text = sTempHist;
                    }

                } 

            } 


        }
        
        
        private void tbtnColor_Red_Checked(object sender, RoutedEventArgs e)
        {
            FontColor = System.Windows.Media.Colors.Red;
        }

        private void tbtnColor_Blue_Checked(object sender, RoutedEventArgs e)
        {
            FontColor = System.Windows.Media.Colors.Blue;
        }

        private void tbtnColor_Black_Checked(object sender, RoutedEventArgs e)
        {
            FontColor = System.Windows.Media.Colors.Black;
        }

        private void SetFontSize()
        {
            if (FontSize > 0)
            {
                textBox1.FontSize = FontSize;
                comboBox1.Text = FontSize.ToString();
            }
        }

        /// <summary>
        /// Only red, blue and black have radio buttons. Any other color checks none of them but is
        /// still applied to the text box.
        /// </summary>
        private void SetFontColor()
        {
            if (FontColor == System.Windows.Media.Colors.Red)
            {
                rbtnColor_Red.IsChecked = true;
            }
            else if (FontColor == System.Windows.Media.Colors.Blue)
            {
                rbtnColor_Blue.IsChecked = true;
            }
            else if (FontColor == System.Windows.Media.Colors.Black)
            {
                rbtnColor_Black.IsChecked = true;
            }

            textBox1.Foreground = new System.Windows.Media.SolidColorBrush(FontColor);
        }

        /// <summary>
        /// Text that cannot be parsed is replaced by the current size; a valid number is clamped to
        /// 1 to 999 and applied.
        /// </summary>
        private void comboBox1_LostFocus(object sender, RoutedEventArgs e)
        {
            double dTempSize;
            if (double.TryParse(comboBox1.Text, out dTempSize))
            {
                if (dTempSize < MIN_FONTSIZE) { dTempSize = MIN_FONTSIZE; } else if (MAX_FONTSIZE < dTempSize) { dTempSize = MAX_FONTSIZE; }
                FontSize = dTempSize;
            }
            else
            {
                comboBox1.Text = FontSize.ToString();
            }
        }

        /// <summary>
        /// Uses the same parsing and clamping as on losing focus, for a size picked from the
        /// drop-down.
        /// </summary>
        private void comboBox1_DropDownClosed(object sender, EventArgs e)
        {
            double dTempSize;
            if (double.TryParse(comboBox1.Text, out dTempSize))
            {
                if (dTempSize < MIN_FONTSIZE) { dTempSize = MIN_FONTSIZE; } else if (MAX_FONTSIZE < dTempSize) { dTempSize = MAX_FONTSIZE; }
                FontSize = dTempSize;
            }
            else
            {
                comboBox1.Text = FontSize.ToString();
            }
        }

        private void textBox1_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetButtonEnable();
        }

        /// <summary>
        /// OK is enabled only when the text contains a non-whitespace character. Before loading
        /// nothing changes, which is why Window_Loaded calls this once.
        /// </summary>
        private void SetButtonEnable()
        {
            if (IsLoaded)
            {
                if (textBox1.Text.Trim().Length > 0)
                {
                    btnOK.IsEnabled = true;
                }
                else
                {
                    btnOK.IsEnabled = false;
                }
            }
        }

        private void TextBox1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // AcceptsReturn is set in the preview phase, before the text box handles the key.
            // Shift+Enter inserts a line break, while plain Enter is not inserted into the text.
            if (Key.Return == e.Key)
            {
                if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
                {
                    textBox1.AcceptsReturn = true;
                }
                else
                {
                    textBox1.AcceptsReturn = false;
                }
            }
        }

        /// <summary>
        /// Turns line breaks back on so that multi-line clipboard text is kept; the next Enter
        /// press sets the flag again.
        /// </summary>
        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            textBox1.AcceptsReturn = true;
        }

		/// <summary>
		/// Removes by index, assuming the last canvas child and the last text stamp are the text
		/// just added; an empty collection makes RemoveAt throw.
		/// </summary>
		private void Remove_InkCanvasChild()
		{
			int i = inkCanvas.Children.Count - 1;
			int t = inkCanvas.TextStamps.Count - 1;
			inkCanvas.Children.RemoveAt(i);
			inkCanvas.TextStamps.RemoveAt(t);
			// Restores the selection of the stamp the caller supplied.
			if (SelectedStamp != null)
			{
				SelectedStamp.Selected = true;
			}
		}

        /// <summary>
        /// ラジオボタンから入力モードを取得する
        /// </summary>
        /// <returns>入力モード(true:縦 false:横)</returns>
        private bool GetTextInputMode()
        {
            // Returns vertical (true) unless the horizontal button is checked, so if neither is
            // checked the result is true.
            if (rbtnInputMode_HorizontalWriting.IsChecked == true)
            {
                return false;
            }
            else
            {
                return true;
            }
        }



    }
}
