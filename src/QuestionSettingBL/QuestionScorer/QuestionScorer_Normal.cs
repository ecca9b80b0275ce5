/*
 * Scores a single-answer question: the first mark is compared with the first correct answer, and a
 * match earns the full score.
 */
using System.Collections.Generic;
using System.Data;

namespace QuestionSettingBL.QuestionScorer {
    class QuestionScorer_Normal : IGetScore, IGetErrata {
        public decimal GetScore( DataSet questionSettingDs, List<string> markValueList ) {
            List<string> errataList = GetErrata( questionSettingDs, markValueList );
            bool isCorrect = true;
            // Every entry must parse as a boolean; any "False" means the answer is wrong.
            foreach( string errata in errataList ) { 
                if( !bool.Parse( errata ) ) {
                    isCorrect = false;
                    break;
                }
            }
            if( isCorrect ) {
                return QuestionPointGetter.GetQuestionScore( questionSettingDs, 0 );
            } else if( new QuestionMarkedChecker().CheckMarked( markValueList ) ){
                return QuestionPointGetter.GetQuestionScoreDown( questionSettingDs );
            }
            return decimal.Zero;
        }

        public List<string> GetErrata( DataSet questionSettingDs, List<string> markValueList ) {
            List<string> errataList = new List<string>();
            List<List<string>> correctAnswerListList = QuestionAnswerGetter.GetCorrectAnswerListList( questionSettingDs );
            // Only element [0][0] of the correct answers and mark 0 are compared, so the list
            // holds exactly one entry, "True" on a match.
            bool isError = correctAnswerListList[ 0 ][ 0 ] == markValueList[ 0 ];
            errataList.Add( isError.ToString() );
            return errataList;
        }
    }
}
