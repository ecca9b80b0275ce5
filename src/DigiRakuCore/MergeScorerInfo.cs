/*
 * Public fields only, with no behavior: groups a sheet image, cell value, allotment, display
 * score, stroke file path, question name and cell item.
 */
using Core;
using DigiRakuCore;

namespace DigiRakuCore
{
    public class MergeScorerInfo
    {
        public SheetImageInfo SheetImageInfo;
        
        public string CellValue;
        
        public decimal Allotment;
        
        public string StrokeFilePath;
        
        public string QuestionName;
        
        public decimal displayScore;

        public IndividualCellValueItem individualCellValueItem;
    }
}
