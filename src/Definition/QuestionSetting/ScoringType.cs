/*
 * Gives each scoring type a Japanese display name and a background colour, and maps menu item
 * names back to scoring types. One static dictionary drives the name lookups.
 * GetScoringTypeDisplayName and GetUseScoringType read it by key, while GetScoringTypeEnum scans
 * it by value. A name added there is therefore shown, offered in the menu and resolvable back to
 * its type at once. Colours are computed from the type's number rather than stored.
 */
using System.Collections.Generic;

namespace Definition.QuestionSetting
{
    /// <summary>
    /// 採点タイプの表示情報
    /// </summary>
    public class ScoringType
    {
        /// <summary>
        /// 画面・メッセージに出す採点タイプ名(QuestionSettingEntity.ScoringTypeEnum の各値の説明)。
        /// 問題設定画面は名前をメニュー項目の Name にもするので、WPF の名前に使える文字だけで書く(空白・括弧なし)。
        /// </summary>
        private static readonly Dictionary<QuestionSettingEntity.ScoringTypeEnum, string> displayNames = new Dictionary<QuestionSettingEntity.ScoringTypeEnum, string>
        {
            { QuestionSettingEntity.ScoringTypeEnum.none, "不使用" },
            { QuestionSettingEntity.ScoringTypeEnum.normal, "完全一致" },
            { QuestionSettingEntity.ScoringTypeEnum.MatchFull, "完全一致_不正解は半点" },
            { QuestionSettingEntity.ScoringTypeEnum.MatchPartial, "部分一致OR" },
            { QuestionSettingEntity.ScoringTypeEnum.MatchConsecution, "部分一致AND" },
            { QuestionSettingEntity.ScoringTypeEnum.MatchPartialCorrectAnswers, "完全一致_不正解は部分一致" },
            { QuestionSettingEntity.ScoringTypeEnum.MatchConsecutionOR, "複数選択肢_部分一致OR" },
            { QuestionSettingEntity.ScoringTypeEnum.PluralMarkChoice, "複数選択肢_複数マークの合算_完全一致" },
            { QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchFull, "複数選択肢_複数マークの合算_完全一致半点" },
            { QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchPartial, "複数選択肢_複数マークの合算_部分一致" },
            { QuestionSettingEntity.ScoringTypeEnum.AllCorrectAnswers, "部分一致OR正解" },
            { QuestionSettingEntity.ScoringTypeEnum.AnswerningCorrectAnswers, "部分一致AND正解" },
            { QuestionSettingEntity.ScoringTypeEnum.Skip, "設問数の対象外" },
            { QuestionSettingEntity.ScoringTypeEnum.MarkMatchOR, "一括選択式OR採点" },
            { QuestionSettingEntity.ScoringTypeEnum.blankCorrect, "KFS式" },
            { QuestionSettingEntity.ScoringTypeEnum.markScore, "数字採点" },
            { QuestionSettingEntity.ScoringTypeEnum.repeat, "繰り返し採点" },
            { QuestionSettingEntity.ScoringTypeEnum.judgeByUser, "記述採点" },
            { QuestionSettingEntity.ScoringTypeEnum.pointAddition, "加点方式" },
            { QuestionSettingEntity.ScoringTypeEnum.pointDeduction, "減点方式" },
            { QuestionSettingEntity.ScoringTypeEnum.numMark, "数値マーク" },
            { QuestionSettingEntity.ScoringTypeEnum.markScoreAdd, "書き込み欄加算" },
            { QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireSelection, "アンケート選択式" },
            { QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireFreeWord, "アンケート文字記述式" },
            { QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkNomal, "アンケート数値単一式" },
            { QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkMulti, "アンケート数値複数式" },
            { QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireNotUse, "アンケート採点なし式" },
            { QuestionSettingEntity.ScoringTypeEnum.group, "グループで採点" },
            { QuestionSettingEntity.ScoringTypeEnum.judgeByUser_PluralMarkChoice, "複数選択肢複数マーク合算_記述" },
            { QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MarkMatchOR, "一括選択式OR採点_記述" },
            { QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchFull, "完全一致_不正解は半点_記述" },
            { QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartial, "部分一致OR_記述" },
            { QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchConsecution, "部分一致AND_記述" },
            { QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartialCorrectAnswers, "完全一致_不正解は部分一致_記述" },
            { QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring, "ABC採点_記述" },
        };

        /// <summary>
        /// 採点タイプの表示名. A number outside the enum is shown as the number.
        /// </summary>
        public string GetScoringTypeDisplayName(QuestionSettingEntity.ScoringTypeEnum scoringType)
        {
            string name;
            // Any value without an entry, whether or not the enum names it, is shown as its
            // integer text through the int cast.
            return displayNames.TryGetValue(scoringType, out name) ? name : ((int)scoringType).ToString();
        }

        /// <summary>
        /// 採点タイプの色(問題設定の表の背景と、採点タイプメニューの色見本)。
        /// 不使用と完全一致は色なし、設問数の対象外は灰色、ほかは番号ごとに色相をずらした淡い色。
        /// </summary>
        public System.Windows.Media.Color GetScoringTypeColor(QuestionSettingEntity.ScoringTypeEnum scoringType)
        {
            // Both none and normal return Transparent, so those rows keep the table's own
            // background.
            if (scoringType == QuestionSettingEntity.ScoringTypeEnum.none || scoringType == QuestionSettingEntity.ScoringTypeEnum.normal)
            {
                return System.Windows.Media.Colors.Transparent;
            }
            if (scoringType == QuestionSettingEntity.ScoringTypeEnum.Skip)
            {
                return System.Windows.Media.Color.FromRgb(217, 217, 217);
            }
            // 黄金角で色相を回した、彩度 0.35・明度 1.0 の色(隣り合う番号でも色が離れる)
            double h = ((int)scoringType * 137.508) % 360.0 / 60.0;
            // The hue is the type number times about 137.5 degrees, modulo 360. Dividing by 60
            // puts h in [0, 6) for non-negative numbers: its integer part picks one of six HSV
            // sectors, and its fraction f places the colour inside that sector.
            double f = h - System.Math.Floor(h);
            // p, q and t are HSV-to-RGB channel values for saturation 0.35 and value 1. p is fixed
            // at round(165.75) = 166. As f goes from 0 to 1, q falls from 255 to 166 and t rises
            // from 166 to 255.
            byte p = (byte)System.Math.Round(255 * (1 - 0.35));
            byte q = (byte)System.Math.Round(255 * (1 - 0.35 * f));
            byte t = (byte)System.Math.Round(255 * (1 - 0.35 * (1 - f)));
            // For a type numbered 1: h = 137.508 / 60 ≈ 2.2918, so f ≈ 0.2918 and the sector is 2.
            // That gives (p, 255, t) = (166, 255, 192), a pale green.
            switch ((int)h % 6)
            {
                case 0: return System.Windows.Media.Color.FromRgb(255, t, p);
                case 1: return System.Windows.Media.Color.FromRgb(q, 255, p);
                case 2: return System.Windows.Media.Color.FromRgb(p, 255, t);
                case 3: return System.Windows.Media.Color.FromRgb(p, q, 255);
                case 4: return System.Windows.Media.Color.FromRgb(t, p, 255);
                default: return System.Windows.Media.Color.FromRgb(255, p, q);
            }
        }

        /// <summary>
        /// 採点タイプメニューに出せる採点タイプか。名前のある採点タイプだけ(不使用と、
        /// 表示採点タイプ設定ファイルに書かれた番号のうち採点タイプにないものは出さない)。
        /// </summary>
        public bool GetUseScoringType(QuestionSettingEntity.ScoringTypeEnum scoringType)
        {
            // none is excluded even though it has a name, so 不使用 is never offered. Clearing a type
            // goes through the name 解除, which GetScoringTypeEnum maps to none.
            return scoringType != QuestionSettingEntity.ScoringTypeEnum.none && displayNames.ContainsKey(scoringType);
        }

        /// <summary>
        /// 採点タイプメニューで選ばれた項目の名前(採点タイプ名、または「解除」)から採点タイプを得る。
        /// 解除は none。名前は採点タイプごとに違うので、デジタル採点の設問かどうか(isScoringMarkCategory)で
        /// 読み替えることはない。どの採点タイプの名前でもなければ ArgumentException。
        /// </summary>
        public QuestionSettingEntity.ScoringTypeEnum GetScoringTypeEnum(string name, bool isScoringMarkCategory)
        {
            // 解除 is checked before the dictionary scan. 不使用, the display name of none, reaches the
            // same result through the loop.
            if (name == "解除")
            {
                return QuestionSettingEntity.ScoringTypeEnum.none;
            }
            // A linear scan with exact, case-sensitive comparison. Every name in the table is
            // distinct, so each name maps back to exactly one type.
            foreach (KeyValuePair<QuestionSettingEntity.ScoringTypeEnum, string> pair in displayNames)
            {
                if (pair.Value == name)
                {
                    return pair.Key;
                }
            }
            // An unknown name, including null or a name with extra spaces, throws here rather than
            // returning none.
            throw new System.ArgumentException("採点タイプ名ではありません: " + name, "name");
        }
    }
}
