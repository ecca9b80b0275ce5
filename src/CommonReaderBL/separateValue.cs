/*
 * Holds one separation region: a number, a float rectangle, and horizontal and vertical scores
 * described as ranging from 0 to 1. It has no behaviour of its own; every member is an
 * auto-property.
 */
using Core;
using Definition;
using static CommonReaderBL.MarkCategoryJudgeDigitalMark;
using static Definition.Enums;
using static Definition.SheetInfoEntity;
using System.Windows.Forms;

namespace CommonReaderBL
{
 public class separateValue
  {
   public int No { get; set; }
   public float x { get; set; }
   public float y { get; set; }
   public float width { get; set; }
   public float height { get; set; }
   /// <summary>
   /// 水平方向の分離位置を表現する値(0～1)
   /// </summary>
   public double horizonScore { get; set; }
   /// <summary>
   /// 垂直方向の分離位置を表現する値(0～1)
   /// </summary>
   public double verticalScore { get; set; }
  }
}
