/*
 * Belongs to a window for scoring a group of handwritten answers. It keeps the group's ink
 * canvases in step with the toolbox pen. It also places a comment picked from the comment history
 * as text, saves text and stamp settings to the user config, and moves to the next group while
 * scoring is active. To place history text, the code measures it by hosting its stamp in a
 * short-lived dialog, positions it for the page rotation, and then adds it to both InkCanvas1 and
 * the group canvases.
 */
using System;
using System.Dynamic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Messaging;
using System.Speech.Recognition.SrgsGrammar;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Core;
using Definition;
using DigiRakuBL;
using DigiRakuCore;
using DigiRakuIF;
using Microsoft.VisualBasic;
using Tategaki;

namespace DigiRakuUI
{
	public partial class FormHandWritingScoring_GroupOneAnswer : Window
	{
		public enum NextActionEnum
		{
			none,
			prev,
			next
		}

		/// <summary>
		/// Copies the toolbox pen color, size and eraser shape onto each group canvas. InkCanvas1
		/// only gets the color, and the custom cursor is switched on here but never switched off.
		/// </summary>
		private void groupPenColorChange()
		{
			InkCanvas1.DefaultDrawingAttributes.Color = ucHandWritingToolBox.PenColor;
			for (int i = 0; i < GroupInkCanvas.Count; i++)
			{
				GroupInkCanvas[i].DefaultDrawingAttributes.Color = ucHandWritingToolBox.PenColor;
				GroupInkCanvas[i].EditingMode = ucHandWritingToolBox.InkCanvasEditingMode;
				GroupInkCanvas[i].DefaultDrawingAttributes.Width = ucHandWritingToolBox.PenWidth;
				GroupInkCanvas[i].DefaultDrawingAttributes.Height = ucHandWritingToolBox.PenHeight;
				GroupInkCanvas[i].DefaultDrawingAttributes.Color = ucHandWritingToolBox.PenColor;
				if (InkCanvas1.UseCustomCursor)
				{
					GroupInkCanvas[i].UseCustomCursor = true;
				}
				GroupInkCanvas[i].DefaultDrawingAttributes.Width = ucHandWritingToolBox.PenWidth;
				GroupInkCanvas[i].DefaultDrawingAttributes.Height = ucHandWritingToolBox.PenHeight;
				GroupInkCanvas[i].EraserShape = ucHandWritingToolBox.EraserShape;
				// Setting None and then InkCanvas1's mode means each group canvas ends with
				// InkCanvas1's mode, overriding the toolbox mode set earlier in the loop.
				InkCanvasEditingMode editingMode = InkCanvas1.EditingMode;
				GroupInkCanvas[i].EditingMode = InkCanvasEditingMode.None;
				GroupInkCanvas[i].EditingMode = editingMode;
			}
		}

		/// <summary>
		/// Shows a message and stops when the history is empty. It also returns quietly if the
		/// picker is cancelled, the choice is empty, or the entry has fewer than five fields.
		/// </summary>
		private void setCommentForHistory()
		{
			if (CommentHistSave.getCommentHistList().Count == 0)
			{
				MessageBox.Show("コメント履歴がありません。", "コメント履歴", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}
			bool bWritingStyle = false;
			Color color = (Color)ColorConverter.ConvertFromString(ConfigControler.GetUserConfigValue("HandWritingFontColor", "Red"));
			string pinput = "";
			double dfontsize = 0.0;
			double nTextPosX = 0.0;
			double nTextPosY = 0.0;
			FormCommentHistory formCommentHistory = new FormCommentHistory();
			formCommentHistory.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			if (formCommentHistory.ShowDialog() != System.Windows.Forms.DialogResult.OK)
			{
				return;
			}
			string sSelectCommentHist = formCommentHistory.sSelectCommentHist;
			if (sSelectCommentHist == "")
			{
				return;
			}
			// Field 1 equal to "1" means vertical writing, field 2 is the font size and field 3 is
			// a color name; the text follows the fourth comma. Example: "a,1,12,Red,hello" gives
			// vertical, red text "hello" at the adjusted size of 12.
			string[] array = sSelectCommentHist.Split(',');
			if (array.Length <= 4)
			{
				return;
			}
			if (array[1] == "1")
			{
				bWritingStyle = true;
			}
			else
			{
				bWritingStyle = false;
			}
			double val = 0.0;
			// If the size doesn't parse, dfontsize stays 0.0 and the toolbox size is left as it
			// was.
			if (double.TryParse(array[2], out val))
			{
				val = (dfontsize = CommentData.AdjustFontSize(val));
				ucHandWritingToolBox.FontSize = dfontsize;
			}
			// Any color name other than Red or Blue falls back to Black.
			if (array[3] == UcHandWritingToolBox.PenColorEnum.Red.ToString())
			{
				color = Colors.Red;
				ucHandWritingToolBox.SetControlPenColor(UcHandWritingToolBox.PenColorEnum.Red);
			}
			else if (array[3] == UcHandWritingToolBox.PenColorEnum.Blue.ToString())
			{
				color = Colors.Blue;
				ucHandWritingToolBox.SetControlPenColor(UcHandWritingToolBox.PenColorEnum.Blue);
			}
			else
			{
				color = Colors.Black;
				ucHandWritingToolBox.SetControlPenColor(UcHandWritingToolBox.PenColorEnum.Black);
			}
			// Stripping the rebuilt prefix, rather than rejoining the split fields, keeps any
			// commas that are inside the comment text.
			pinput = sSelectCommentHist.Replace($"{array[0]},{array[1]},{array[2]},{array[3]},", "");
			StampItem stampItem = CommentData.getStampItem(pinput, 0.0, 0.0, dfontsize, rotateAngle, bWritingStyle);
			// The same timestamp is passed to InkCanvas1.AddText and groupTextAdd, so both entries
			// for this comment carry one value.
			stampItem.GroupTextAddTime = System.DateTime.Now.ToString("yyyyMMdd_HHmmss");
			// Showing the stamp in a window gives it a layout pass, which fills the ActualWidth
			// and ActualHeight read below; the finally block closes that window even if
			// positioning throws.
			DigitalScoring.dammyWindow digitalScoringWindow = new DigitalScoring.dammyWindow();
			try
			{
				digitalScoringWindow.canvas.Children.Add(stampItem);
				digitalScoringWindow.ShowDialog();
				Tuple<double, double> tuple = Tuple.Create(0.0, 0.0);
				if (stampItem != null)
				{
					tuple = Tuple.Create(stampItem.ActualWidth, stampItem.ActualHeight);
				}
				// Anchors the text at a corner of PartRect, converted from millimetres to pixels,
				// and shifts it back by the measured size. For Right90 the width and height trade
				// roles. Example for Right0 horizontal: corner (100,200), size 40×10, result
				// (60,190). Any other rotation value throws ArgumentException.
				switch (rotateAngle)
				{
				case Enums.RotateEnum.Right180:
					if (bWritingStyle)
					{
						nTextPosX = ImageControler.ConvertMillimeterToPixel(PartRect.TopRight.X) - tuple.Item1;
						nTextPosY = ImageControler.ConvertMillimeterToPixel(PartRect.TopRight.Y);
					}
					else
					{
						nTextPosX = ImageControler.ConvertMillimeterToPixel(PartRect.TopLeft.X);
						nTextPosY = ImageControler.ConvertMillimeterToPixel(PartRect.TopLeft.Y);
					}
					break;
				case Enums.RotateEnum.Right90:
					if (bWritingStyle)
					{
						nTextPosX = ImageControler.ConvertMillimeterToPixel(PartRect.BottomRight.X) - tuple.Item2;
						nTextPosY = ImageControler.ConvertMillimeterToPixel(PartRect.BottomRight.Y) - tuple.Item1;
					}
					else
					{
						nTextPosX = ImageControler.ConvertMillimeterToPixel(PartRect.TopRight.X) - tuple.Item2;
						nTextPosY = ImageControler.ConvertMillimeterToPixel(PartRect.TopRight.Y);
					}
					break;
				case Enums.RotateEnum.Right270:
					if (bWritingStyle)
					{
						nTextPosX = ImageControler.ConvertMillimeterToPixel(PartRect.TopLeft.X);
						nTextPosY = ImageControler.ConvertMillimeterToPixel(PartRect.TopLeft.Y);
					}
					else
					{
						nTextPosX = ImageControler.ConvertMillimeterToPixel(PartRect.BottomLeft.X);
						nTextPosY = ImageControler.ConvertMillimeterToPixel(PartRect.BottomLeft.Y) - tuple.Item1;
					}
					break;
				case Enums.RotateEnum.Right0:
					if (bWritingStyle)
					{
						nTextPosX = ImageControler.ConvertMillimeterToPixel(PartRect.BottomLeft.X);
						nTextPosY = ImageControler.ConvertMillimeterToPixel(PartRect.BottomLeft.Y) - tuple.Item2;
					}
					else
					{
						nTextPosX = ImageControler.ConvertMillimeterToPixel(PartRect.BottomRight.X) - tuple.Item1;
						nTextPosY = ImageControler.ConvertMillimeterToPixel(PartRect.BottomRight.Y) - tuple.Item2;
					}
					break;
				default:
					throw new ArgumentException();
				}
				InkCanvas1.AddText(pinput, nTextPosX, nTextPosY, dfontsize, color, selected: true, "", 1.0, 1.0, bWritingStyle, stampItem.GroupTextAddTime, isHandWriteLoaded: false);
				groupTextAdd(bWritingStyle, pinput, nTextPosX, nTextPosY, color, dfontsize, stampItem.GroupTextAddTime);
				// Saves size, color and writing style, so the next text input starts with the
				// settings of this comment.
				SetConfigInputTextModeForHistory(color, dfontsize.ToString(), bWritingStyle);
				// Leaves the toolbox in cursor mode once the selected text is placed.
				ucHandWritingToolBox.SelectedEditingMode = UcHandWritingToolBox.EditingModeEnum.Cursor;
			}
			finally
			{
				digitalScoringWindow.Close();
			}
		}

		private void SetConfigInputTextModeForHistory(Color fontColor, string newFontSize, bool bWritingStyle)
		{
			ConfigControler.SetUserConfigValue("HandWritingFontSize", newFontSize);
			ConfigControler.SetUserConfigValue("HandWritingFontColor", fontColor.ToString());
			ConfigControler.SetUserConfigValue("HandWritingFontInputMode", bWritingStyle.ToString());
		}

		private void SetChkAddStampToConfig()
		{
			// Stored under IsCheckedAddPointStamp and read back by GetChkAddStampFromConfig, which
			// defaults to checked when the key is missing.
			ConfigControler.SetUserConfigValue("IsCheckedAddPointStamp", ucPointAdditionAndDeduction.chkAddPointAdditionAndDeduction.IsChecked.ToString());
		}

		private void GetChkAddStampFromConfig()
		{
			ucPointAdditionAndDeduction.chkAddPointAdditionAndDeduction.IsChecked = ConfigControler.GetUserConfigValue<bool>("IsCheckedAddPointStamp", true);
		}

		/// <summary>
		/// Returns true for vertical writing unless the horizontal button is explicitly checked, so
		/// an unset (null) state counts as vertical.
		/// </summary>
		private bool GetTextInputMode(WindowInputText window)
		{
			bool? isChecked = window.rbtnInputMode_HorizontalWriting.IsChecked;
			if (isChecked == true)
			{
				return false;
			}
			return true;
		}

		private void UcHandWritingScoring_GroupNextEvent(object sender, RoutedEventArgs e)
		{
			// While isNotScoring is set, nothing is saved and the group does not advance.
			// Otherwise scores are written to the list before GroupScoringNextAction moves on.
			if (!ucHandWritingScoring.isNotScoring)
			{
				InputScoreListUpdate();
				GroupScoringNextAction();
			}
		}
	}
}
