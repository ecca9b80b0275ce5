/*
 * Exposes exam copying to callers of the DataunitIF layer by passing every argument unchanged to
 * DataunitCopier.CopyExam in the business layer. There are two overloads. The second also carries
 * a SheetInfoEntity and connection strings for scanned data and a general connection, and the
 * overload the caller picks decides which DataunitCopier overload runs. The caller's
 * DataunitEntity is passed by ref all the way to the copier, so any change or replacement it makes
 * is visible to the caller after the call.
 */
using System;

using Core;
using static Core.BaseDAO;

using Definition;

using DataunitBL;

namespace DataunitIF
{
    /// <summary>
    /// Stateless static class with no fields, so calls can be made in any order and share nothing
    /// beyond the DataunitEntity the caller supplies.
    /// </summary>
    public class CopierIF
    {
        /// <summary>
        /// Exam 복사
        /// </summary>
        public static long CopyExam(ref DataunitEntity dataunitEntity, long sourceExamID, string newExamName
                                , DateTime startDate, DateTime endDate
                                , bool copyExamNamelist, bool copyTestNamelist
                                , bool copyTestQuestionSetting_Category, bool copyTestQuestionSetting_Question
                                , string connectionString_Namelist, DBType dbType_Namelist
                                , string connectionString_QuestionSetting, DBType dbType_QuestionSetting
                                , bool copyExamType
                                , string rootSaveDirectoryPath, bool isFrameLess)
        {
            // Returns the long produced by DataunitCopier.CopyExam as is; the namelist and
            // question-setting copies each take their own connection string and DBType pair, so
            // the two can point at different databases.
            return DataunitCopier.CopyExam(ref dataunitEntity, sourceExamID, newExamName
                                , startDate, endDate
                                , copyExamNamelist, copyTestNamelist
                                , copyTestQuestionSetting_Category, copyTestQuestionSetting_Question
                                , connectionString_Namelist, dbType_Namelist
                                , connectionString_QuestionSetting, dbType_QuestionSetting
                                , copyExamType
                                , rootSaveDirectoryPath, isFrameLess);
        }

        /// <summary>
        /// Exam 복사
        /// </summary>
        public static long CopyExam(ref DataunitEntity dataunitEntity, long sourceExamID, string newExamName
                                , DateTime startDate, DateTime endDate
                                , bool copyExamNamelist, bool copyTestNamelist       
                                , bool copyTestQuestionSetting_Category, bool copyTestQuestionSetting_Question
                                , string connectionString_Namelist, DBType dbType_Namelist
                                , string connectionString_QuestionSetting, DBType dbType_QuestionSetting
                                , bool copyExamType
                                , string rootSaveDirectoryPath
                                , SheetInfoEntity sheetInfoEntity
                                , string connStringScannedData, string connectionString
                                , bool isFrameLess)
        {
            // Same forwarding as the shorter overload, with sheetInfoEntity, connStringScannedData
            // and connectionString inserted before isFrameLess so the business layer receives the
            // sheet and scanned-data context alongside the copy flags.
            return DataunitCopier.CopyExam(ref dataunitEntity, sourceExamID, newExamName                            
                                , startDate, endDate
                                , copyExamNamelist, copyTestNamelist                                    
                                , copyTestQuestionSetting_Category, copyTestQuestionSetting_Question                                    
                                , connectionString_Namelist, dbType_Namelist        
                                , connectionString_QuestionSetting, dbType_QuestionSetting         
                                , copyExamType
                                , rootSaveDirectoryPath
                                , sheetInfoEntity
                                , connStringScannedData, connectionString, isFrameLess);
        }
    }
}
