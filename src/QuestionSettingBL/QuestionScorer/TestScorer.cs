/*
 * Defines the scoring contract and a totaller that sums GetScore over a list of scorers.
 */
using System.Collections.Generic;
using System.Data;

namespace QuestionSettingBL.QuestionScorer {
    public interface IGetScore {
        decimal GetScore( DataSet questionSettingDs, List<string> markValueList );
    }

    class TestScorer {
        List<IGetScore> questionScorerList = null;

        /// <summary>
        /// Scores add in list order starting from zero; an empty list gives zero.
        /// </summary>
        public decimal GetScore() {
            decimal totalScore = decimal.Zero;
            foreach( IGetScore questionScorer in questionScorerList ) {
                totalScore = totalScore + questionScorer.GetScore( null, null );
            }
            return totalScore;
        }
    }
}
