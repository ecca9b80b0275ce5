/*
 * Contract for scorers that report per-answer correctness as strings.
 */
using System.Collections.Generic;
using System.Data;

namespace QuestionSettingBL.QuestionScorer {
    public interface IGetErrata {
        List<string> GetErrata( DataSet questionSettingDs, List<string> markValueList );
    }
}
