/*
 * Delegates scoring and correctness to a new QuestionScorer_MatchConsecutionOR on each call, so
 * this question type follows that scorer's rules.
 */
using System.Collections.Generic;
using System.Data;

namespace QuestionSettingBL.QuestionScorer {
    class QuestionScorer_PluralMarkChoice : IGetScore, IGetErrata {
        public decimal GetScore( DataSet questionSettingDs, List<string> markValueList ) {
            return new QuestionScorer_MatchConsecutionOR().GetScore( questionSettingDs, markValueList );
        }

        public List<string> GetErrata( DataSet questionSettingDs, List<string> markValueList ) {
            return new QuestionScorer_MatchConsecutionOR().GetErrata( questionSettingDs, markValueList );
        }
    }
}
