/*
 * Scores a question whose answer is several '|'-separated choices held in one string.
 * GetCorrectCount splits the first correct answer and the first mark, counts distinct marks that
 * are correct, and gives zero when more marks are made than there are answers. GetScore turns that
 * count into points through the "Score" table, falling back to the score-down penalty, and
 * GetErrata reports whether every answer was found.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace QuestionSettingBL.QuestionScorer {
    class QuestionScorer_PluralMarkMatchPartial : IGetScore, IGetErrata {
        const string delimiterString = "|";
        public decimal GetScore( DataSet questionSettingDs, List<string> markValueList ) {
            int correctCount = GetCorrectCount( questionSettingDs, markValueList );
            if( correctCount > 0 ) {
                return QuestionPointGetter.GetQuestionScoreByCorrectCount( questionSettingDs, correctCount, 0 );
            } else if( new QuestionMarkedChecker().CheckMarked( markValueList ) ){
                return QuestionPointGetter.GetQuestionScoreDown( questionSettingDs );
            }
            return decimal.Zero;
        }

        public List<string> GetErrata( DataSet questionSettingDs, List<string> markValueList ) {
            List<string> errataList = new List<string>();
            int correctCount = GetCorrectCount( questionSettingDs, markValueList );
            List<List<String>> correctAnswerListList = QuestionAnswerGetter.GetCorrectAnswerListList( questionSettingDs );
            string correctAnswerList = correctAnswerListList[ 0 ][ 0 ];
            string[] correctAnswers = correctAnswerList.Split( delimiterString.ToCharArray() );
            // With correct answers "A|C", marks "C|A" give 2 of 2 and "True"; marks "A" alone give
            // "False".
            bool isError = correctCount == correctAnswers.Length;
            errataList.Add( isError.ToString() );
            return errataList;
        }

        private int GetCorrectCount( DataSet questionSettingDs, List<string> markValueList ) {
            List<List<String>> correctAnswerListList = QuestionAnswerGetter.GetCorrectAnswerListList( questionSettingDs );
            string correctAnswerList = correctAnswerListList[ 0 ][ 0 ];
            string[] correctAnswers = correctAnswerList.Split( delimiterString.ToCharArray() );
            string[] markValues = markValueList[ 0 ].Split( delimiterString.ToCharArray() );
            int correctCount = 0;
            int totalMarkCount = 0;
            HashSet<string> countedMarks = new HashSet<string>();
            foreach( string markValue in markValues ) {
                // Empty pieces, as from "A||C", are not counted as marks but are still compared
                // below.
                if( markValue.Length > 0 ) {
                    totalMarkCount++;
                }
                // Checked per mark, so over-marking returns 0 early: answers "A|C" and marks
                // "A|B|C" reach a count of 3, which is more than 2, and score 0 even though two
                // are right.
                if( totalMarkCount > correctAnswers.Length ) {
                    return 0;
                }
                // Each mark is counted once, and repeated marks count only once. Marks "A|A" against
                // "A|C" give 1.
                foreach( string correctAnswer in correctAnswers ) {
                    if( markValue == correctAnswer ) {
                        if( countedMarks.Add( markValue ) ) {
                            correctCount++;
                        }
                        break;
                    }
                }
            }
            return correctCount;
        }
    }
}
