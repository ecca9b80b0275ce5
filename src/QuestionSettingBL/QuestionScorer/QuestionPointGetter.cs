/*
 * Looks up point values in a question-setting DataSet: the full score, a score chosen by how many
 * answers were right, and a negative penalty for a wrong but marked answer.
 */
using System;
using System.Data;
using System.Linq;

namespace QuestionSettingBL.QuestionScorer {
    class QuestionPointGetter {
        public static decimal GetQuestionScore( DataSet questionSettingDs, int scoreColumnIndex = 0 ) {
            // Only row 0 is read and only the text before the first comma counts, so "5,3" scores
            // 5.
            string[] allpoints = questionSettingDs.Tables[ "Score" ].Rows[ 0 ][ "score" + scoreColumnIndex ].ToString().Split( new char[] { ',' } );
            return decimal.Parse( allpoints[ 0 ] );
        }

        public static decimal GetQuestionScoreByCorrectCount( DataSet questionSettingDs, int correctCount, int scoreColumnIndex = 0 ) {
            // Takes the first "Score" row whose correctCount equals the count; with no matching
            // row the [0] index throws.
            return decimal.Parse( questionSettingDs.Tables[ "Score" ].Select( "[correctCount] = '" + correctCount + "'" )[ 0 ][ "score" + scoreColumnIndex ].ToString() );
        }
        public static decimal GetQuestionScoreByCorrectCount_JudgeByUser( DataSet questionSettingDs, int correctCount, int partialScore, int scoreColumnIndex = 0 ) {
            decimal questionScore = decimal.Zero;
            // A count of zero skips the lookup, so the result is just partialScore.
            if( correctCount > 0 ) {
                questionScore = decimal.Parse( questionSettingDs.Tables[ "Score" ].Select( "[correctCount] = '" + correctCount + "'" )[ 0 ][ "score" + scoreColumnIndex ].ToString() );
            }
            return questionScore + partialScore;
        }

        public static decimal GetQuestionScoreDown( DataSet questionSettingDs ) {
            decimal questionScoreDown = decimal.Zero;
            // A stored 2 yields -2; empty or unparsable text yields zero.
            if( decimal.TryParse( questionSettingDs.Tables[ "ScoreDown" ].Rows[ 0 ][ "scoreDown" ].ToString(), out questionScoreDown ) ) {
                return -questionScoreDown;
            } else {
                return decimal.Zero;
            }
        }
    }
}
