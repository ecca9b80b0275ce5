/*
 * Builds comment stamps for an answer image. Horizontal text uses a TextBlock and vertical writing
 * uses a TategakiMultiline; either is filled with the text and font size and placed by a top-left
 * margin at the given coordinates. The element is then wrapped in a StampItem that carries
 * rotation, scale and remark. getStampItem is the public entry and always creates selected stamps
 * with a default Color, an empty remark, unit scale and no explicit angle. AdjustFontSize
 * separately clamps a size into the 1 to 999 range.
 */
using System.Timers;
using System.Windows.Controls;
using System.Windows.Media;
using Tategaki;
using Definition;
using Core;

namespace DigiRakuCore
{
    /// <summary>コメントに関する入力データの受け渡し
    /// </summary>
    public static class CommentData
    {
        private const double MIN_FONTSIZE = 1.0;
        private const double MAX_FONTSIZE = 999.0;

        public static StampItem getStampItem(string text, double dX, double dY, double fontSize, Definition.Enums.RotateEnum rotateAngle, bool writingStyle = false)
        {
            StampItem sti = null;
            if (!writingStyle)
            {
                TextBlock txtBlock = new TextBlock();
                // A default-constructed Color is passed, and selected is true, which the GetStamp
                // docs describe as the flag for a newly placed comment.
                sti = GetStamp(text, txtBlock, dX, dY, fontSize, new Color(), true, rotateAngle, "", 1.0, 1.0, null);
            }
            else
            {
                // Vertical writing gets a TategakiMultiline. GetStamp takes its element as
                // dynamic, so both types go through the same property assignments.
                TategakiMultiline txtBlock = new TategakiMultiline();
                sti = GetStamp(text, txtBlock, dX, dY, fontSize, new Color(), true, rotateAngle, "", 1.0, 1.0, null);
            }

            return sti;
        }

        /// <summary>
        /// スタンプ情報を生成
        /// </summary>
        /// <param name="text">コメントに表示する文字列</param>
        /// <param name="txtBlock">コメントに使用する、TextBlockインスタンスまたはTategakiMultilineインスタンス</param>
        /// <param name="locationX">絶対X座標</param>
        /// <param name="locationY">絶対Y座標</param>
        /// <param name="fontSize">フォントサイズ</param>
        /// <param name="color">コメントの色情報</param>
        /// <param name="selected">新規コメント配置フラグ。新規に追加するときはTRUE。過去に保存したコメントを表示する際はFALSEを指定すること。</param>
        /// <param name="rotateAngle"></param>
        /// <returns>配置完了したコメント情報</returns>
        private static StampItem GetStamp(string text, dynamic txtBlock, double locationX, double locationY, double fontSize, Color color, bool selected, Enums.RotateEnum rotateAngle, string remark = "", double scaleHorizontal = 1.0, double scaleVertical = 1.0, double? dRotateAngle = null)
        {
            // Because txtBlock is dynamic, each of these members is bound at run time. A type
            // without one of them fails here with a runtime binder exception, not at compile time.
            txtBlock.Text = text;
            txtBlock.Foreground = new SolidColorBrush(color);
            txtBlock.FontSize = fontSize;
            txtBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            txtBlock.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            // The position is stored as the left and top margin. This only acts as an absolute
            // offset because the element is aligned to the left and top on the two lines above.
            txtBlock.Margin = new System.Windows.Thickness(locationX, locationY, 0, 0);

            return GetControl(txtBlock, selected, remark, rotateAngle, scaleHorizontal, scaleVertical, dRotateAngle);
        }

        /// <summary>
        /// フレームワーク要素をスタンプ情報クラスにラッピングする
        /// </summary>
        /// <param name="element"></param>
        /// <param name="selected"></param>
        /// <param name="rotateAngle"></param>
        /// <returns></returns>
        private static StampItem GetControl(System.Windows.FrameworkElement element, bool selected, string remark, Definition.Enums.RotateEnum rotateAngle, double scaleHorizontal = 1.0, double scaleVertical = 1.0, double? dRotateAngle = null)
        {
            // An explicit dRotateAngle overrides the enum angle; getStampItem passes none, so its
            // rotateAngle argument is used.
            var control = new StampItem(element, dRotateAngle ?? (int)rotateAngle);
            // If setting any of these properties throws, the exception is swallowed and the partly
            // configured control is still returned.
            try
            {
                control.Remark = remark;
                control.ScaleHorizontal = scaleHorizontal;
                control.ScaleVertical = scaleVertical;
                // The angle is negated before it reaches RotateTransform, whose positive angles
                // turn clockwise. An enum angle of 90 therefore becomes -90, a counterclockwise
                // turn about the top-left corner (0,0).
                control.LayoutTransform = new RotateTransform((dRotateAngle ?? (int)rotateAngle) * -1, 0, 0);
                control.Selected = selected;
                control.Selected = selected;
            }
            catch (System.Exception)
            {
                return control;
            }
            return control;
        }

        /// <summary>
        /// フォントサイズの調整し、調整後の値を返却する。
        /// 1未満はフォントサイズを1にする。
        /// 999以上はフォントサイズを999にする。
        /// </summary>
        /// <param name="dSize">フォントサイズ</param>
        /// <returns>調整後のフォントサイズ</returns>
        public static double AdjustFontSize(double dSize)
        {
            // Example: 0.5 becomes 1, 1500 becomes 999, and 999 itself is returned unchanged. A
            // NaN fails both comparisons and passes through as NaN.
            if (dSize < MIN_FONTSIZE)
            {
                dSize = MIN_FONTSIZE;
            }
            else if (MAX_FONTSIZE < dSize)
            {
                dSize = MAX_FONTSIZE;
            }
            return dSize;
        }
    }
}
