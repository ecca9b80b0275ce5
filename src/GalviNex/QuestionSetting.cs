/*
 * Builds an in-memory table of question-area settings and fills it row by row.
 * createQuestionSettingDt defines the columns, and addRow_QuestionDt expects a table made by it,
 * since both address columns through the same name constants.
 */
using System;

using System.Data.SqlClient;

using CommonSettingBL;

using System.Data;

namespace GalviNex
{
    public class QuestionSetting
    {
        /// <summary>
        /// Column names shared by the schema and the row filler, so both stay in step.
        /// </summary>
        public const string no = "No";
        public const string category_displayCategoryName = "category_displayCategoryName";
        public const string part_X = "part_X";
        public const string part_Y = "part_Y";
        public const string part_Width = "part_Width";
        public const string part_Height = "part_Height";

        public const string oldGroupName = "oldGroupName";

        public const string areaIsFaceSide = "areaIsFaceSide";

        /// <summary>
        /// Returns an empty table: the area position and size are doubles, and the face-side flag
        /// is Int64.
        /// </summary>
        public System.Data.DataTable createQuestionSettingDt()
        {
            System.Data.DataTable questionSetting = new System.Data.DataTable();
            questionSetting.Columns.Add(no, typeof(string));
            questionSetting.Columns.Add(category_displayCategoryName, typeof(string));
            questionSetting.Columns.Add(part_X, typeof(double));
            questionSetting.Columns.Add(part_Y, typeof(double));
            questionSetting.Columns.Add(part_Width, typeof(double));
            questionSetting.Columns.Add(part_Height, typeof(double));
            questionSetting.Columns.Add(oldGroupName, typeof(string));
            questionSetting.Columns.Add(areaIsFaceSide, typeof(System.Int64));

            return questionSetting;
        }




        public void addRow_QuestionDt(ref System.Data.DataTable questionSettingDt, long idx, string displayName, double part_X, double part_Y
            , double part_Width, double part_Height, long isFaceSide, string oldCategoryName)
        {
            System.Data.DataRow drow = questionSettingDt.NewRow();
            // The column is typed string, so the long index is stored as text, for example 3
            // becomes "3".
            drow[no] = idx;
            drow[category_displayCategoryName] = displayName;
            // The parameters share the constants' names, so the class prefix is needed to reach
            // the column names.
            drow[QuestionSetting.part_X] = part_X;
            drow[QuestionSetting.part_Y] = part_Y;
            drow[QuestionSetting.part_Width] = part_Width;
            drow[QuestionSetting.part_Height] = part_Height;
            drow[areaIsFaceSide] = isFaceSide;

            drow[oldGroupName] = oldCategoryName;


            // NewRow only gives the row this table's schema, and the row joins the table here.
            questionSettingDt.Rows.Add(drow);
        }









    }


}
