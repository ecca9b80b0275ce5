/*
 * Shows one red scoring symbol (circle, triangle or cross) inside a content control. By default it
 * is drawn as vector shapes on a Canvas that is SymbolSize wide and high. When the control is
 * built with isHandwriteSymbol, it shows a PNG loaded from a Resources folder next to the
 * executing assembly instead. Setting SymbolValue, SymbolSize or StrokeThickness redraws through
 * SetSymbol, which does nothing until the control is initialized; the Initialized handler then
 * performs the first real draw. In ABC scoring mode the symbols appear as full-width letters:
 * Circle as A, Cross as B, Triangle as C.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows;
using Definition;
using Core;
using System.IO;
using System.Reflection;

namespace DigitalScoring
{
    /// <summary>
    /// 持ち点記号ブロック表示クラス
    /// </summary>
    public class UcSymbolBlock : ContentControl
    {
        #region 列挙型

        /// <summary>
        /// 持ち点記号定義列挙型
        /// </summary>
        public enum SymbolValueEnum
        {
            /// <summary>なし</summary>
            None,
            /// <summary>○</summary>
            Circle,
            /// <summary>△</summary>
            Triangle,
            /// <summary>✓</summary>
            Cross,
        }
        #endregion

        #region プロパティ

        /// <summary>
        /// 持ち点記号
        /// </summary>
        private SymbolValueEnum _symbolValue;
        public SymbolValueEnum SymbolValue
        {
            get { return _symbolValue; }
            // Each of the three property setters redraws right away, so changing several
            // properties redraws several times.
            set { _symbolValue = value; SetSymbol(); }
        }

        /// <summary>
        /// 持ち点記号の大きさ
        /// </summary>
        private double _symbolSize;
        public double SymbolSize
        {
            get { return _symbolSize; }
            set { _symbolSize = value; SetSymbol(); }
        }

        /// <summary>
        /// 持ち点記号の太さ
        /// </summary>
        private double _strokeThickness;
        public double StrokeThickness
        {
            get { return _strokeThickness; }
            set { _strokeThickness = value; SetSymbol(); }
        }
        #endregion

        #region プリイベート変数

        /// <summary>
        /// 持ち点記号作成Canvas
        /// </summary>
        private Canvas canvas;
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UcSymbolBlock(bool isHandwriteSymbol)
        {
            // The handler is attached before the setters below run. Those setters call SetSymbol
            // while IsInitialized is still false, so they only store values, and Initialized
            // triggers the first draw.
            Initialized += new EventHandler(UcSymbolBlock_Loaded);

            canvas = new Canvas();
            SymbolSize = 18;
            SymbolValue = SymbolValueEnum.None;
            StrokeThickness = 1;
            Focusable = false;

            // The flag is assigned after the setters. This is harmless because no drawing happens
            // before initialization, and by then the flag is set.
            useHandwriteSymbol = isHandwriteSymbol;
        }

        private bool useHandwriteSymbol;

        public void UcSymbolBlock_Loaded(object sender, EventArgs e)
        {
            SetSymbol();
        }

        public bool _isABCScoring = false;

        public bool IsABCScoring
        {
            get { return _isABCScoring; }
            // Unlike the other properties, changing this does not redraw. The new mode appears
            // only at the next SetSymbol, for example the next SymbolValue assignment.
            set
            {
                _isABCScoring = value;
            }
        }

        /// <summary>
        /// 持ち点記号の作成処理
        /// </summary>
        private void SetSymbol()
        {
            try
            {
                if (!this.IsInitialized)
                    return;
            }
            catch (Exception)
            {
                return;
            }

            canvas.Children.Clear();


            // A size of 1 or less returns before the switch. Content is not reset here, so a
            // symbol already shown stays visible, even when SymbolValue is None.
            if (SymbolSize <= 1)
                return;
            switch (SymbolValue)
            {
                case SymbolValueEnum.None:
                    Content = null;
                    break;

                case SymbolValueEnum.Circle:
                    if (_isABCScoring)
                    {
                        SetText("Ａ");
                        break;
                    }

                    SetSymbolCircle();
                    break;

                case SymbolValueEnum.Triangle:
                    if (_isABCScoring)
                    {
                        SetText("Ｃ");
                        break;
                    }

                    SetSymbolTriangle();
                    break;

                case SymbolValueEnum.Cross:
                    if (_isABCScoring)
                    {
                        SetText("Ｂ");
                        break;
                    }

                    SetSymbolCross();
                    break;

                default:
                    // Only reached for an integer cast to SymbolValueEnum that matches none of the
                    // four named values.
                    throw new ArgumentException();
            }
        }

        public void SetSymbolCircle()
        {
            if (useHandwriteSymbol)
            {
                // The path is built from the executing assembly's directory, then "Resources",
                // then the file name, and it must be absolute for UriKind.Absolute. No size is set
                // on the Image, so SymbolSize and StrokeThickness have no effect in this branch.
                var handwriteSymbol = new System.Windows.Media.Imaging.BitmapImage(new Uri(System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Resources"), "SymbolImage_circle.png"), UriKind.Absolute));
                var img = new Image();
                img.Source = handwriteSymbol;
                Content = img;
                return;
            }

            var conv = new Canvas();
            conv.Width = SymbolSize;
            conv.Height = SymbolSize;

            Ellipse circle = new Ellipse();
            circle.Fill = null;
            circle.StrokeThickness = StrokeThickness;
            circle.Stroke = Brushes.Red;
            // The ellipse is one unit smaller than the canvas, so the default size of 18 gives a
            // 17 by 17 circle.
            circle.Width = conv.Width - 1;
            circle.Height = conv.Height - 1;

            conv.Children.Add(circle);
            Content = conv;
        }

        public void SetSymbolTriangle()
        {
            if (useHandwriteSymbol)
            {
                var handwriteSymbol = new System.Windows.Media.Imaging.BitmapImage(new Uri(System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Resources"), "SymbolImage_triangle.png"), UriKind.Absolute));
                var img = new Image();
                img.Source = handwriteSymbol;
                Content = img;
                return;
            }

            var conv = new Canvas();
            conv.Width = SymbolSize;
            conv.Height = SymbolSize;

            // An equilateral triangle with side SymbolSize is SymbolSize·√3/2 high; half the
            // leftover height, plus 1, centers it vertically. For size 18 the height is ≈15.59 and
            // topOfs ≈2.21. This gives an apex at (9, 2.21) and a base from (1, 15.79) to (16,
            // 15.79).
            double topOfs = (SymbolSize - SymbolSize * Math.Sqrt(3) / 2.0) / 2.0 + 1;
            double M1X = SymbolSize / 2.0;
            double M1Y = topOfs;
            double M2X = 1;
            double M2Y = SymbolSize - topOfs;
            double M3X = SymbolSize - 2;
            double M3Y = M2Y;

            Line tralig1 = new Line();
            tralig1.StrokeThickness = StrokeThickness;
            tralig1.Stroke = Brushes.Red;
            tralig1.X1 = M1X;
            tralig1.Y1 = M1Y;
            tralig1.X2 = M2X;
            tralig1.Y2 = M2Y;
            // Round caps on both ends let the three separate lines meet as smooth corners.
            tralig1.StrokeStartLineCap = PenLineCap.Round;
            tralig1.StrokeEndLineCap = PenLineCap.Round;
            conv.Children.Add(tralig1);

            Line tralig2 = new Line();
            tralig2.StrokeThickness = StrokeThickness;
            tralig2.Stroke = Brushes.Red;
            tralig2.X1 = M2X;
            tralig2.Y1 = M2Y;
            tralig2.X2 = M3X;
            tralig2.Y2 = M3Y;
            tralig2.StrokeStartLineCap = PenLineCap.Round;
            tralig2.StrokeEndLineCap = PenLineCap.Round;
            conv.Children.Add(tralig2);

            Line tralig3 = new Line();
            tralig3.StrokeThickness = StrokeThickness;
            tralig3.Stroke = Brushes.Red;
            tralig3.X1 = M3X;
            tralig3.Y1 = M3Y;
            tralig3.X2 = M1X;
            tralig3.Y2 = M1Y;
            tralig3.StrokeStartLineCap = PenLineCap.Round;
            tralig3.StrokeEndLineCap = PenLineCap.Round;
            conv.Children.Add(tralig3);

            Content = conv;
        }

        public void SetSymbolCross()
        {
            if (useHandwriteSymbol)
            {
                var handwriteSymbol = new System.Windows.Media.Imaging.BitmapImage(new Uri(System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Resources"), "SymbolImage_check.png"), UriKind.Absolute));
                var img = new Image();
                img.Source = handwriteSymbol;
                Content = img;
                return;
            }

            var conv = new Canvas();
            conv.Width = SymbolSize;
            conv.Height = SymbolSize;

            Line cross1 = new Line();
            cross1.StrokeThickness = StrokeThickness;
            cross1.Stroke = Brushes.Red;
            // Two diagonals, inset by 1 at the start and 2 at the far end, form an X. For size 18
            // they run (1,1)→(16,16) and (16,1)→(1,16).
            cross1.X1 = 1;
            cross1.Y1 = 1;
            cross1.X2 = conv.Width - 2;
            cross1.Y2 = conv.Height - 2;
            conv.Children.Add(cross1);

            Line cross2 = new Line();
            cross2.StrokeThickness = StrokeThickness;
            cross2.Stroke = Brushes.Red;
            cross2.X1 = conv.Width - 2;
            cross2.Y1 = 1;
            cross2.X2 = 1;
            cross2.Y2 = conv.Height - 2;
            conv.Children.Add(cross2);

            Content = conv;
        }

        public void SetText(string text)
        {
            var conv = new Canvas();
            conv.Width = SymbolSize;
            conv.Height = SymbolSize;

            System.Windows.Controls.TextBlock txt = new System.Windows.Controls.TextBlock();
            txt.Text = text;
            txt.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Red);
            // The letter size is fixed at 14 and does not scale with SymbolSize, although the
            // canvas holding it does. A weight of 700 is bold.
            txt.FontSize = 14;
            txt.FontWeight = FontWeight.FromOpenTypeWeight(700);
            txt.VerticalAlignment = VerticalAlignment.Center;
            conv.Children.Add(txt);

            Content = conv;
        }
    }



}
