/*
 * Subclass of ExamWindow that adds no members of its own; its constructor passes every argument
 * unchanged to the ExamWindow constructor, so it behaves exactly as that base window does.
 */
using CommonXDAO;
using Definition;
using System;
using System.Data;

using static MarkKun3.TestData;

namespace MarkKun3
{
    public class ExamWindowForDigitalScoring : ExamWindow
    {
        public ExamWindowForDigitalScoring(DataunitEntity _dataunitEntity, DataSet _dataunitDs, long _parentID, string _settingXmlFilePath, string sheetInfoDbConnectionString, string customSheetDirectoryPath, Int64 unitId, string settingConnectionString, MarkKunSetting markKunSetting)
            : base(_dataunitEntity, _dataunitDs, _parentID, _settingXmlFilePath, sheetInfoDbConnectionString, customSheetDirectoryPath, unitId, settingConnectionString, markKunSetting)
        {

        }
    }
}
