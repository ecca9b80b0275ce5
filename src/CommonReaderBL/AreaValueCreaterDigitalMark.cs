/*
 * Reads a digital mark area, a segment-style field, by comparing how dark each segment measured
 * against configured segment patterns. GetAreaValue collects each unit's judge value and peak flag
 * in MarkValue order. getDigitalMarkResult turns each used pattern row into a vector and measures
 * its angle to the threshold-shifted measurements, and getCreateMarkStr_edit picks the pattern or
 * patterns with the smallest angle. The two lists built in GetAreaValue are index-aligned with
 * each other and with the characters of every pattern's segment string, so their order is what
 * ties a measured segment to a pattern digit. When the mark category's correctType is 0, a numeric
 * result is finally replaced by a word from a fixed table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Definition;
using static Definition.Enums;
using Microsoft.VisualBasic;

namespace CommonReaderBL
{
    /// <summary>
    /// エリア属性デジタルマーククラス
    /// </summary>
    class AreaValueCreaterDigitalMark : AreaValueCreater
    {
        /// <summary>
        /// Returns "?" when nothing is marked, "*" when no pattern is close enough, a single
        /// markValue, or several tied markValues in parentheses.
        /// </summary>
        public override string GetAreaValue(IEnumerable<UnitValue> unitValues, Dictionary<MarkUnitType, double> threshold, ScannedDataEntity scannedDataEntity, ReadSettingEntity readSettingEntity)
        {
            string ret = "";

            //SegmentValからデジタルマーク解析

            List<int> iSegmentList = new List<int>();

            // Sorting by MarkValue fixes each unit's position, so index i of iSegmentList and
            // peakList must match character i of every pattern's segment string.
            unitValues = unitValues.OrderBy(row => row.MarkValue);

            List<string> peakList = new List<string>();
            // -1 means not read yet; the category lookup runs only for the first unit, so every
            // unit is taken to share that unit's mark category.
            int correctType = -1;

            // sw1 and sw2 are static stopwatches on SheetPageReader that add up time across calls,
            // so every Start needs its Stop.
            SheetPageReader.sw1.Start();
            foreach (UnitValue unitValue in unitValues)
            {
                MarkUnitType markUnit = (MarkUnitType)unitValue.UnitType;
                MarkUnitJudge markUnitJudge = MarkUnitJudge.NewMarkUnitJudge(markUnit);

                double judgeValue = unitValue.JudgeValue;
                // The judge value is truncated toward zero, e.g. 187.9 becomes 187.
                iSegmentList.Add((int)judgeValue);

                SheetPageReader.sw2.Start();
                // The flag stays a raw string; getDigitalMarkResult only compares it with "False",
                // so any other value, including null, counts as a peak.
                string sFindPeakFlg = scannedDataEntity.GetOptionValueFirst(Definition.Enums.Attribute.UnitValue, (int)unitValue.UnitValueID, "FindPeakFlag");
                SheetPageReader.sw2.Stop();
                peakList.Add(sFindPeakFlg);

                //MarkCategoryのcorrectTypeを取得
                if (correctType == -1)
                {
                    DataRow[] markCategory = scannedDataEntity.GetMarkCategoryToCategoryID((int)unitValue.MarkCategoryID);
                    // The lookup must return at least one row, and its correctType column must
                    // hold Int64; an empty array throws on the index.
                    correctType = (int)markCategory[0].Field<Int64>("correctType");
                }
            }
            SheetPageReader.sw1.Stop();

            //20160415 閾値はデジタルマークでは4固定
            double threshold_ = threshold[MarkUnitType.digital];

            DataTable segmentSettingDt = readSettingEntity.GetSegmentSettingDt();

            ret = getDigitalMarkResult(iSegmentList, peakList, segmentSettingDt, threshold_);

            //出欠:1～5の書き換えを行うか
            if (correctType == 0)
            {
                string[] rStr = { "出席", "遅刻", "早退", "公欠", "病欠", "欠席" };
                string[] tStr = { "0", "1", "2", "3", "4", "5" };
                // The loop runs one step past the last index, and that extra step is where an
                // unmatched "?" becomes the first word. Any other unmatched result, such as "*" or
                // "(38)", is kept as it is.
                for (int rIdx = 0; rIdx <= rStr.Length; rIdx++)
                {
                    if (rIdx == rStr.Length)
                    {
                        // 記載がなかった場合は出席とする
                        if (ret == "?")
                            ret = rStr[0];//出席
                        break;
                    }
                    else if (ret == tStr[rIdx])
                    {
                        // Example: ret "3" equals tStr[3] and becomes rStr[3].
                        ret = rStr[rIdx];
                        break;
                    }
                }
            }
            return ret;

        }


        /// <summary>
        /// ベクトル演算によりデジタルマークの結果を算出する
        /// </summary>
        /// <param name="iSegmentList">0～255で補正した数値のリスト</param>
        /// <param name="peakList">各値のフラグを含んだリスト</param>
        /// <param name="segmentSettingDt">判定用データテーブル</param>
        /// <returns>算出したデジタルマークの文字</returns>
        private string getDigitalMarkResult(List<int> iSegmentList, List<string> peakList, DataTable segmentSettingDt, double threshold)
        {
            string ret = "";
            List<int> ts = new List<int>();
            const int MAX_NALUE = (0);
            double f = 0;
            double s = 0;
            double t = 0;
            bool noMarkFlg = false;
            noMarkFlg = true;

            // Only segments whose flag is not "False" and whose value is above 15 count as marked,
            // and their mean becomes the level used for every '1' in the patterns. Example: values
            // [200,10,180] with all flags "True" give f = 380, s = 2 and t = 190.
            for (int i = 0; i < peakList.Count; i++)
            {
                string p = peakList[i];
                if ((p != "False") && (!(iSegmentList[i] <= 15)))
                {
                    // noMarkFlg stays true only when no segment passes the test, which later
                    // yields "?".
                    noMarkFlg = false;
                    f += iSegmentList[i];
                    s++;
                }
            }

            // Without any counted segment t stays 0, so every pattern becomes all zeros.
            if (s > 0) { t = (int)(f / s); }

            int MAX_NALUE_ = (int)t;

            List<judgeSegmentProperty> judgeSegmentPropertyList = new List<judgeSegmentProperty>();

            //20160415 判定用は使用フラグに紐付かれたデーターテーブルを使用＝実データを取得する
            DataRow[] judgeSegmentRow = (from b in segmentSettingDt.AsEnumerable().Select(row => new { row, isUsed = row.Field<bool>("isUsed") }).Where(b => b.isUsed).OrderBy(b => b.isUsed)
                                         select b.row).ToArray();

            double acosSum = 0;
            double acosVal = 0;

            foreach (DataRow dr in judgeSegmentRow)
            {
                judgeSegmentProperty judgeSegment = new judgeSegmentProperty();

                judgeSegment.markValue = (string)dr["markValue"];
                char[] sa = dr["segment"].ToString().ToCharArray();

                // Each character is parsed as a digit after '1' is replaced by the mean level;
                // e.g. "101" with t = 190 gives [190, 0, 190]. Because all on segments share one
                // level, the angle computed below does not depend on how large t is.
                judgeSegment.segValueList = sa.ToList<char>().ConvertAll(x => int.Parse(x.ToString().Replace("1", MAX_NALUE_.ToString())));

                // The measurements are shifted by half the threshold before the comparison, and
                // the same shifted list feeds the norm on the next line.
                double inP = getInnerProduct(editThresholdValue(iSegmentList,threshold), judgeSegment.segValueList, MAX_NALUE);

                double raS = getJissokuti(editThresholdValue(iSegmentList, threshold), MAX_NALUE);
                double raC =  getJissokuti(judgeSegment.segValueList, MAX_NALUE);


                // The cosine is computed only when both vectors have a nonzero length.
                if ((raS * raC) > 0)
                {
                    // Example: measured [202,2,182] against [190,0,190] gives 72960 / (271.9 ×
                    // 268.7) ≈ 0.9986, an angle of about 0.053 radians; a smaller angle means a
                    // closer pattern.
                    acosVal = inP / (raS * raC);
                }

                //マークの値から番号へ・・・
                double acos = Math.Acos(acosVal);
                judgeSegment.acosValue = acos;

                // The sum of all angles lets the caller compare the best angle with the mean
                // angle.
                acosSum += acos;
                judgeSegmentPropertyList.Add(judgeSegment);
            }

            ret = getCreateMarkStr_edit(judgeSegmentPropertyList, acosSum, noMarkFlg, iSegmentList, peakList,threshold);

            return ret;
        }

        

        /// <summary>
        /// 判定用値算出用 平均ベースの値で、閾値補正
        /// </summary>
        /// <param name="iSegmentList"></param>
        /// <param name="threshold"></param>
        /// <returns></returns>
        private List<int> editThresholdValue(List<int> iSegmentList, double threshold)
        {
            // Adds half the threshold to each value, truncates, and clamps at 0; with threshold 4,
            // 10 becomes 12, and with threshold -30, 10 becomes 0.
            List<int> ret = new List<int>();

            for (int i = 0; i < iSegmentList.Count;i++ )
            {
                int value = iSegmentList[i];

                value = (int)(value + 0.5 * threshold);

                if (value<0)
                {
                    value = 0;
                }


                ret.Add(value);

            }


            return ret;

        }


        /// <summary>
        /// 判定用値算出用 MAX値ベースの値で、閾値補正
        /// </summary>
        /// <param name="iSegmentList"></param>
        /// <param name="threshold"></param>
        /// <returns></returns>
        private List<int> editThresholdValue_baseMaxValue(List<int> iSegmentList, double threshold,int maxValue)
        {
            List<int> ret = new List<int>();

            int value = 0;

            for (int i = 0; i < iSegmentList.Count; i++)
            {
                // Only values above a fifth of maxValue are raised, by a tenth of their distance
                // to maxValue times the threshold. With maxValue 200 and threshold 4, 150 becomes
                // 150 + 50 × 0.4 = 170, while 30 stays 30.
                int value2 = maxValue - iSegmentList[i];

                value = iSegmentList[i];

                if (value2 < maxValue * 0.8)
                {
                    value = (int)(value + value2 * 0.1 * threshold);
                }



                if (value < 0)
                {
                    value = 0;
                }

                ret.Add(value);

                value = 0;
            }


            return ret;

        }


        /// <summary>
        /// 内積を算出する
        /// </summary>
        /// <param name="iSegmentList">判定テーブルのリスト</param>
        /// <param name="jspList">判定用値のリスト</param>
        /// <param name="maxVal">0～255ではない値の場合は取得できた値のセグメント最大値</param>
        /// <returns></returns>
        private double getInnerProduct(List<int> iSegmentList, List<int> jspList, int maxVal)
        {

            double InnerProduct = 0;
            // Returns 0 when either list is null or the lengths differ; with two nonzero norms
            // that makes the cosine 0 and the angle π/2.
            if ((iSegmentList != null) && (jspList != null) && (iSegmentList.Count == jspList.Count))
            {
                for (int i = 0; i <= iSegmentList.Count - 1; i++)
                {
                    int ju = iSegmentList[i];
                    InnerProduct += ju * jspList[i];
                }
            }
            return InnerProduct;
        }

        /// <summary>
        /// 実測値を算出する
        /// </summary>
        /// <param name="iSegmentList">判定テーブルのリスト</param>
        /// <param name="maxVal">0～255ではない値の場合は取得できた値のセグメント最大値</param>
        /// <returns></returns>
        private double getJissokuti(List<int> iSegmentList, int maxVal)
        {
            double ret = 0;
            // Euclidean length, the square root of the sum of squares; e.g. [3,4] gives 5.
            for (int i = 0; i <= iSegmentList.Count - 1; i++)
            {
                int ju = iSegmentList[i];
                ret += System.Math.Pow(ju, 2);
            }
            ret = System.Math.Sqrt(ret);
            return ret;
        }


        /// <summary>
        /// 内積より算出した値を丸めた値で比較を行い数字を返却する
        /// </summary>
        /// <param name="judgeSegmentPropertyList"></param>
        /// <param name="sumAcos"></param>
        /// <param name="noMarkFlag"></param>
        /// <param name="iSegmentList"></param>
        /// <param name="peakDt"></param>
        /// <returns></returns>
        private string getCreateMarkStr(List<judgeSegmentProperty> judgeSegmentPropertyList, double sumAcos, bool noMarkFlag, List<int> iSegmentList, List<string> peakDt, double threshold)
        {
            string retStr = "";
            // Sorts ascending by angle, so index 0 is the closest pattern and index 1 the
            // runner-up; reading index 1 needs at least two patterns.
            judgeSegmentPropertyList.Sort(Compare);


            double av = 0;
            if (judgeSegmentPropertyList.Count > 0)
            {
                av = sumAcos / judgeSegmentPropertyList.Count;
                judgeSegmentProperty target1 = judgeSegmentPropertyList[0];
                judgeSegmentProperty target2 = judgeSegmentPropertyList[1];
                if (noMarkFlag)
                {
                    retStr = "?";
                }
                else if (judgeSegmentPropertyList[0].acosValue >= av / 1.6)
                {
                    retStr = "*";
                }
                else
                {
                    double sumVal = 0;
                    int cnt = 0;

                    List<no1Dt> onTgt = new List<no1Dt>();
                    int onOff = 0;
                    for (int x = 0; x <= target1.segValueList.Count - 1; x++)
                    {
                        int vv1 = target1.segValueList[x];
                        int vv2 = target2.segValueList[x];
                        no1Dt vark = new no1Dt();
                        bool ckSame = true;
                        int checkValue = iSegmentList[x];
                        // Segments that both top patterns turn on at the same level feed the mean
                        // used for the ranges, and one whose flag is not "False" is added twice.
                        if (vv1 != 0 && vv2 != 0 && vv1 == vv2)
                        {
                            string value2 = peakDt[x];
                            if (value2 != "False")
                            {
                                sumVal += checkValue;
                                cnt++;
                            }

                            sumVal += checkValue;
                            cnt++;
                        }
                        // same is false exactly where the two patterns differ.
                        if (!((vv1 == 0 && vv2 == 0) || (vv1 == vv2)))
                        {
                            ckSame = false;
                        }

                        vark.idx = x;//インデックス番号 0～7
                        vark.iSegVal = checkValue;
                        if (vv1 != 0)
                        {
                            onOff = (1);
                        }

                        vark.ONOFF = onOff;//判定結果 "0"は"0"or"1"、"1"は"1"のみ

                        vark.same = ckSame;
                        onTgt.Add(vark);
                    }
                    double rngU = 15;
                    double rngH = 10;
                    double rngK = 20;

                    double averageMinusThreshold = 0;
                    if (cnt > 0)
                    {
                        averageMinusThreshold = sumVal / cnt - threshold;
                        // The bands scale with the mean minus the threshold; e.g. mean 180 and
                        // threshold 4 give 176, so rngK ≈ 96.8, rngU ≈ 70.4 and rngH = 44. With no
                        // shared on segment, the defaults 20, 15 and 10 stay.
                        rngK = (averageMinusThreshold) * (55.0 / 100);
                        rngU = (averageMinusThreshold) * (40.0 / 100);
                        rngH = (averageMinusThreshold) * (25.0 / 100);
                    }

                    int pointS = 0;
                    int pointV = 0;
                    int pointF = 0;
                    for (int x = 0; x <= onTgt.Count - 1; x++)
                    {
                        no1Dt item = onTgt[x];
                        int index = item.idx;

                        int tS = iSegmentList[index];
                        int onoff = item.ONOFF;
                        double mark = 0;
                        // An on segment scores full above rngU and half between rngH and rngU,
                        // while an off segment needs the higher band rngU to rngK, so a segment
                        // expected blank takes more darkness to count.
                        if (onoff == 1)
                        {
                            //オンはグレーな部分が多いので上側寄りの判定にする
                            if (tS > rngU)
                            {
                                mark = 1;
                            }
                            else if (tS <= rngU && tS > rngH)
                            {
                                mark = 0.5;
                            }
                        }
                        else if (onoff == 0)
                        {
                            if (tS > rngK)
                            {
                                mark = 1;
                            }
                            else if (tS <= rngK && tS > rngU)
                            {
                                mark = 0.5;
                            }
                        }

                        // Darkness, count and on flags are summed only over the segments where the
                        // two patterns differ.
                        if (!item.same)
                        {
                            pointS += tS;
                            pointV++;
                            pointF += onoff;
                        }
                        double checkS = System.Math.Abs(onoff - mark);
                        item.marked = mark;
                        item.isChanged = checkS;
                    }

                    if (target1.acosValue > av / 22.0 / 10)
                    {
                        for (int x = 0; x <= onTgt.Count - 1; x++)
                        {
                            if ((onTgt[x].marked != (1.0 / 2)) && !(onTgt[x].marked == onTgt[x].ONOFF))
                            {
                                retStr = "*";
                                break;
                            }
                        }
                    }

                    // Two patterns with the same markValue need no tie-break, so that value is
                    // returned at once.
                    if (target1.markValue == target2.markValue)
                    {
                        retStr = target1.markValue;
                        return retStr;
                    }
                    no1Dt[] Targets = onTgt.AsEnumerable().Where(row => row.same == false).ToArray();
                    //skipSameIndex
                    double sum = Targets.AsEnumerable().Select(sc => sc.isChanged).Sum();
                    if (sum == 0)
                    {
                        retStr = target1.markValue;
                    }
                    else if (sum == Targets.Length)
                    {
                        retStr = target2.markValue;
                    }
                    else
                    {

                        if (Targets.Length >= 2)
                        {
                            double jourenAv = 0;
                            if (pointV > 0)
                            {
                                jourenAv = (double)pointS / pointV;
                            }
                            // If every differing segment is off and their mean darkness is at most
                            // rngU, or every one is on and the mean is at least rngU, the best
                            // pattern alone is returned. Otherwise both are returned as "(best
                            // runner-up)".
                            if ((pointF == 0) && (jourenAv <= rngU) || (pointF == Targets.Length) && (jourenAv >= rngU))
                            {
                                retStr = target1.markValue;
                            }
                            else
                            {
                                retStr = "(" + target1.markValue + target2.markValue + ")";
                            }
                        }
                        else
                        {
                            // Uses the faintest segment that both patterns turn on as a reference;
                            // First throws if there is no such segment.
                            int ju = onTgt.AsEnumerable().Where(row => ((row.same == true) && row.ONOFF == 1)).OrderBy(row => row.iSegVal).First().iSegVal;

                            int firstTargetOnOff = Targets[0].ONOFF;
                            int NG = 0;
                            if (firstTargetOnOff == 1)
                            {
                                // This is integer arithmetic: ju = 150 gives a cutoff of 75 here
                                // and 97 in the 65% branch.
                                if (pointS > ju * 5 / 10)
                                {
                                    NG = 1;
                                }
                            }
                            else if (firstTargetOnOff == 0)
                            {
                                if (pointS > ju * 65 / 100)
                                {
                                    NG = 1;
                                }
                            }

                            // When NG equals the differing segment's on flag, the best pattern is
                            // listed first; otherwise the runner-up is.
                            if (firstTargetOnOff == NG)
                            {
                                retStr = "(" + target1.markValue + target2.markValue + ")";
                            }
                            else
                            {
                                retStr = "(" + target2.markValue + target1.markValue + ")";
                            }
                        }

                    }

                }
            }
            else
            {
                // An empty pattern list gives "*".
                retStr = "*";
            }
            return retStr;
        }

        /// <summary>
        /// 内積より算出した値を丸めた値で比較を行い数字を返却する
        /// acosValue別のバージョン
        /// </summary>
        /// <param name="judgeSegmentPropertyList"></param>
        /// <param name="sumAcos"></param>
        /// <param name="noMarkFlag"></param>
        /// <param name="iSegmentList"></param>
        /// <param name="peakDt"></param>
        /// <returns></returns>
        private string getCreateMarkStr_edit(List<judgeSegmentProperty> judgeSegmentPropertyList, double sumAcos, bool noMarkFlag, List<int> iSegmentList, List<string> peakDt, double threshold)
        {

            string ret = "";
            // Sorts ascending by angle so index 0 is the closest pattern; unlike getCreateMarkStr,
            // one pattern is enough here.
            judgeSegmentPropertyList.Sort(Compare);
            double av = 0;
            if (judgeSegmentPropertyList.Count > 0)
            {
                av = sumAcos / judgeSegmentPropertyList.Count;
              
                if (noMarkFlag)
                {
                    ret = "?";
                }
                else if (judgeSegmentPropertyList[0].acosValue >= av / 1.6)
                {
                    //判定不能マーク
                    ret = "*";
                }
                else
                {
                    //判定用リストからmarkValueのみ拾う
                    List<judgeSegmentProperty> judgeList = new List<judgeSegmentProperty>();
                    judgeSegmentProperty target1 = judgeSegmentPropertyList[0];
                    judgeList.Add(target1);

                    // Patterns within 0.05 radians of the best count as ties, and because the list
                    // is sorted the scan stops at the first pattern outside that margin.
                    double sa = 0.05;

                    for (int i = 1; i < judgeSegmentPropertyList.Count; i++)
                    {
                        judgeSegmentProperty judgePr = judgeSegmentPropertyList[i];

                        if (judgePr.acosValue - target1.acosValue < sa)
                        {
                            judgeList.Add(judgePr);
                        }
                        else
                        {
                            break;
                        }

                    }

                    for (int i = 0; i < judgeList.Count; i++)
                    {
                        judgeSegmentProperty judgePr = judgeList[i];

                        // A substring check skips values already added, so patterns that share a
                        // markValue count once.
                        if (!ret.Contains(judgePr.markValue))
                        {
                            ret = ret + judgePr.markValue;
                        }
                        
                    }

                    // Example: "3" at 0.10, "8" at 0.13 and "9" at 0.20 give "38", which is
                    // returned as "(38)"; a single one-character candidate is returned bare.
                    if (ret.Length >  1)
                    {
                        ret = "(" + ret + ")";
                    }

                }
            }
            else
            {
                ret = "*";
            }
            return ret;
        }

        /// <summary>
        /// Per-segment record for comparing the two closest patterns in getCreateMarkStr.
        /// </summary>
        public struct no1Dt
        {
            public int idx { get; set; }
            public int iSegVal { get; set; }
            public int ONOFF { get; set; }
            public double marked { get; set; }
            public bool same { get; set; }
            public double isChanged { get; set; }
        }

        /// <summary>
        /// One pattern row, with its markValue, its segment levels and its angle to the
        /// measurement.
        /// </summary>
        public struct judgeSegmentProperty
        {
            public string markValue;
            public List<int> segValueList;
            public int segValue;
            public double acosValue;
        }

        /// <summary>
        /// Orders by angle, smallest first.
        /// </summary>
        private static int Compare(judgeSegmentProperty x, judgeSegmentProperty y)
        {
            return x.acosValue.CompareTo(y.acosValue);
        }

    }
}
