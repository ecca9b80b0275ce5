/*
 * Scores and reports correctness by handing each call to a fresh QuestionScorer_MatchPartial, so
 * both methods share its rules and hold no state.
 */
using System.Collections.Generic;
using System.Data;
namespace QuestionSettingBL.QuestionScorer {
    class QuestionScorer_MatchPartialCorrectAnswers : IGetScore , IGetErrata {
        public decimal GetScore( DataSet questionSettingDs , List<string> markValueList ) {
            return new QuestionScorer_MatchPartial().GetScore( questionSettingDs , markValueList );
        }
        public List<string> GetErrata( DataSet questionSettingDs , List<string> markValueList ) {
            return new QuestionScorer_MatchPartial().GetErrata( questionSettingDs , markValueList );
        }
    }
}
