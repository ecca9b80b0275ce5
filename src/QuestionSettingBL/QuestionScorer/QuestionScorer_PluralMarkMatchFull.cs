/*
 * Delegates both calls to QuestionScorer_Normal, so plural marks score only when mark 0 matches
 * the first correct answer as a whole string.
 */
using System.Collections.Generic;
using System.Data;

namespace QuestionSettingBL.QuestionScorer {
    class QuestionScorer_PluralMarkMatchFull : IGetScore, IGetErrata {
        public decimal GetScore( DataSet questionSettingDs, List<string> markValueList ) {
            return (new QuestionScorer_Normal()).GetScore( questionSettingDs, markValueList );
        }

        public List<string> GetErrata( DataSet questionSettingDs, List<string> markValueList ) {
            return (new QuestionScorer_Normal()).GetErrata( questionSettingDs, markValueList );
        }
    }
}
