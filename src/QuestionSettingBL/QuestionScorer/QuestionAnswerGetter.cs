/*
 * Reads the expected answers from the "CorrectAnswer" table of a question-setting DataSet for the
 * scorers to compare against marks; the result is indexed [column][row].
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace QuestionSettingBL.QuestionScorer {
    class QuestionAnswerGetter {
        public static List< List< String > > GetCorrectAnswerListList( DataSet questionSettingDs ) {
            DataTable correctAnswerDt = questionSettingDs.Tables[ "CorrectAnswer" ];
            List< List< String > > correctAnswerListList = new List< List< String > >();
            int correctAnswerIndex = 0;
            String columnName = "correctAnswer" + correctAnswerIndex;
            // Columns correctAnswer0, correctAnswer1 and so on are read in order until the first
            // missing index, so a gap ends the scan: with correctAnswer0 and correctAnswer2 only
            // the first is read, and with neither the result is empty.
            while( correctAnswerDt.Columns.Contains( columnName ) ) {
                List< String > correctAnswerList = new List<String>();
                for( int rowIndex = 0; rowIndex < correctAnswerDt.Rows.Count; rowIndex++ ) {
                    DataRow correctAnswerDr = correctAnswerDt.Rows[ rowIndex ];
                    correctAnswerList.Add( correctAnswerDr[ columnName ].ToString() );
                }
                correctAnswerListList.Add( correctAnswerList );
                correctAnswerIndex++;
                columnName = "correctAnswer" + correctAnswerIndex;
            }
            return correctAnswerListList;
        }
    }
}
