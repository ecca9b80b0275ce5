/*
 * Decides whether a 13-character license code can be registered by decoding each character with
 * licenseCodeMap and running five checks in a fixed order. CheckRegistable stops at the first
 * check that fails. The order matters because only checkDigit tests the length and catches decode
 * failures, while the later checks index fixed positions and cast decoded values without guards.
 * The checks read these positions: 1 is the application, 2 to 4 are the expiry year, month and
 * day, 5 is the user and 12 is the edition. Positions 6 and 13 are check characters.
 * checkLimitDate can write a StartUpDate user setting, and checkAppEdition compares against the
 * license currently loaded through License.GetLicense.
 */
using Core;
using Definition.License;
using Definition.License.Enums;
using System;

namespace LicenseBL
{
    /// <summary>
    /// ライセンスコードエラーチェックを行うクラス
    /// プロダクトコードの追加に関してはここを修正
    /// </summary>
    public class LicenseCodeErrorChecker
    {
        /// <summary>
        /// ライセンスコードの桁数
        /// </summary>
        private const int codeLength = 13;

        /// <summary>
        /// ライセンスコードレジストレーションチェック
        /// ライセンスコードが登録できるかチェックする。
        /// </summary>
        /// <param name="licenseCode">ライセンスコード</param>
        /// <returns>true:登録できるライセンスコード　false：登録できないライセンスコード。</returns>
        public static bool CheckRegistable(string licenseCode)
        {
            // チェックディジット
            if (!checkDigit(licenseCode))
            {
                // Length and decodability are verified first; the following checks would throw
                // instead of returning false on a short code or an undecodable character.
                return false;
            }
            
            // アプリケーション
            if (!checkApplication(licenseCode))
            {
                // An unrecognised ApplicationDisplayName makes checkApplication throw
                // NotImplementedException, which is not caught here.
                return false;
            }

            // 有効期限
            if (!checkLimitDate(licenseCode))
            {
                // The expiry check can store a start date in user config as a side effect, so it
                // runs only for codes that already passed the application check.
                return false;
            }

            // エディション
            if (!checkAppEdition(licenseCode))
            {
                // Edition rules depend on whether a license is already registered and which
                // edition it has.
                return false;
            }

            // ユーザー
            if (!checkUser(licenseCode))
            {
                // The user check runs last and only looks at the fifth character.
                return false;
            }

            // Reached only when all five checks have passed.
            return true;
        }

        /// <summary>
        /// チェックディジットのチェック
        /// ※ライセンスコードの最後のコードは３４進数で足し合わせたライセンスコードの12桁目の
        /// “３４”での余りを算出したときの値が割り当てられている。
        /// さらにさらにライセンスコードの6桁目の“３４”での余りを算出したときの値が割り当てられている。
        /// </summary>
        /// <param name="licenseCode">ライセンスコード</param>
        /// <returns></returns>
        private static bool checkDigit(string licenseCode)
        {

            // 34進数表変換クラス。
            licenseCodeMap charMap = new licenseCodeMap();

            // ライセンスコードの桁数チェック。
            if(licenseCode.Length != LicenseCodeErrorChecker.codeLength)
            {
                // A null code throws NullReferenceException on the Length access rather than
                // returning false.
                return false;
            }

            // 値の取得。
            int code1;
            int code2;
            int code3;
            int code4;
            int code5;
            int code6;
            int code7;
            int code8;
            int code9;
            int code10;
            int code11;
            int code12;
            int code13;
            try
            {
                // If any GetValue call throws, the catch returns false, so no partially decoded
                // code reaches the sum.
                code1  = charMap.GetValue(licenseCode[0].ToString());
                code2  = charMap.GetValue(licenseCode[1].ToString());
                code3  = charMap.GetValue(licenseCode[2].ToString());
                code4  = charMap.GetValue(licenseCode[3].ToString());
                code5  = charMap.GetValue(licenseCode[4].ToString());
                code6  = charMap.GetValue(licenseCode[5].ToString());
                code7  = charMap.GetValue(licenseCode[6].ToString());
                code8  = charMap.GetValue(licenseCode[7].ToString());
                code9  = charMap.GetValue(licenseCode[8].ToString());
                code10 = charMap.GetValue(licenseCode[9].ToString());
                code11 = charMap.GetValue(licenseCode[10].ToString());
                code12 = charMap.GetValue(licenseCode[11].ToString());
                code13 = charMap.GetValue(licenseCode[12].ToString());
            }
            catch
            {
                return false;
            }

            // ライセンスコードを足し合わせる。        
            int code_add = code1 + code2 + code3 + code4 + code5 + code7 + code8 + code9 + code10 + code11 + code12;

            // ライセンスコードの13桁目用のコードを作成する。
            int mod13 = code_add % 34;

            //ライセンスコードの桁数用のコードをパラメータとして文字列に変換する。
            string cchecker6 = "";
            // The sum covers the eleven values other than positions 6 and 13, the two check
            // characters. For example, a sum of 100 gives mod13 = 100 % 34 = 32, so character 13
            // must equal GetCode(32). Then mod12 = (100 + 32) % 34 = 30, so character 6 must equal
            // GetCode(30).
            try
            {
                cchecker6 = charMap.GetCode(mod13);
            }
            catch
            {
                // A remainder that GetCode cannot turn into a character rejects the code.
                return false;
            }

            //ライセンスコードの13桁目とパラメータの換算で得たコードが合致しなければライセンスコードの桁数が間違っている。
            if (licenseCode[12].ToString() != cchecker6)
            {
                // The thirteenth character must match the code derived from the remainder.
                return false;
            }

            //足し合わせたライセンスコードの6桁目用のコードを作成する。
            int mod12 = (code_add + mod13) % 34;

            //ライセンスコードの6桁目用のコードをパラメータとして文字列に変換する。
            string cchecker7 = "";
            // The second check character depends on the first remainder as well as the sum, so
            // changing one character changes both expected values.
            try
            {
                cchecker7 = charMap.GetCode(mod12);
            }
            catch
            {
                return false;
            }

            //ライセンスコードの6桁目とパラメータの換算で得たコードが合致しなければライセンスコードの桁数が間違っている。
            if (licenseCode[5].ToString() != cchecker7)
            {
                // The sixth character must match the second derived code.
                return false;
            }


            return true;
        }

        /// <summary>
        /// チェックディジットのチェック
        /// ※ライセンスコードの最後のコードは３４進数で足し合わせたライセンスコードの12桁目の
        /// “３４”での余りを算出したときの値が割り当てられている。
        /// さらにさらにライセンスコードの6桁目の“３４”での余りを算出したときの値が割り当てられている。
        /// </summary>
        /// <param name="licenseCode">ライセンスコード</param>
        /// <param name="code12">出力用12番目算出コード</param>
        /// <param name="code6">出力用６番目算出コード</param>
        /// <returns></returns>
        public static bool checkDigit(string licenseCode, out string code12, out string code6)
        {

            // Both outputs are set before the first early return, so callers always receive
            // non-null strings, even for a wrong length.
            code12 = "";
            code6 = "";
            // 34進数表変換クラス。
            licenseCodeMap charMap = new licenseCodeMap();

            // ライセンスコードの桁数チェック。
            if (licenseCode.Length != LicenseCodeErrorChecker.codeLength)
            {
                return false;
            }

            // 値の取得。
            int code1;
            int code2;
            int code3;
            int code4;
            int code5;
            int code6_;
            int code7;
            int code8;
            int code9;
            int code10;
            int code11;
            int code12_;
            int code13;
            try
            {
                code1 = charMap.GetValue(licenseCode[0].ToString());
                code2 = charMap.GetValue(licenseCode[1].ToString());
                code3 = charMap.GetValue(licenseCode[2].ToString());
                code4 = charMap.GetValue(licenseCode[3].ToString());
                code5 = charMap.GetValue(licenseCode[4].ToString());
                code6_ = charMap.GetValue(licenseCode[5].ToString());
                code7 = charMap.GetValue(licenseCode[6].ToString());
                code8 = charMap.GetValue(licenseCode[7].ToString());
                code9 = charMap.GetValue(licenseCode[8].ToString());
                code10 = charMap.GetValue(licenseCode[9].ToString());
                code11 = charMap.GetValue(licenseCode[10].ToString());
                code12_ = charMap.GetValue(licenseCode[11].ToString());
                code13 = charMap.GetValue(licenseCode[12].ToString());
            }
            catch
            {
                // A decode failure returns false with both outputs still empty.
                return false;
            }

            // ライセンスコードを足し合わせる。        
            int code_add = code1 + code2 + code3 + code4 + code5 + code7 + code8 + code9 + code10 + code11 + code12_;

            // ライセンスコードの13桁目用のコードを作成する。
            int mod13 = code_add % 34;

            //ライセンスコードの桁数用のコードをパラメータとして文字列に変換する。
            string cchecker6 = "";
            try
            {
                // Failures are swallowed here and leave an empty string, which can never equal the
                // one-character string it is compared with, so the method still returns false.
                cchecker6 = charMap.GetCode(mod13);
            }
            catch
            {
            }

            //足し合わせたライセンスコードの6桁目用のコードを作成する。
            int mod12 = (code_add + mod13) % 34;

            //ライセンスコードの6桁目用のコードをパラメータとして文字列に変換する。
            string cchecker7 = "";
            try
            {
                cchecker7 = charMap.GetCode(mod12);
            }
            catch
            {
            }

            // The expected check characters are assigned before the comparisons, so they are
            // returned even when the method reports a mismatch.
            code12 = cchecker6;
            code6 = cchecker7;

            //ライセンスコードの13桁目とパラメータの換算で得たコードが合致しなければライセンスコードの桁数が間違っている。
            if (licenseCode[12].ToString() != code12)
            {
                // The outputs are still returned when this comparison fails.
                return false;
            }

            //ライセンスコードの6桁目とパラメータの換算で得たコードが合致しなければライセンスコードの桁数が間違っている。
            if (licenseCode[5].ToString() != code6)
            {
                // A code passes only when both check characters agree.
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// アプリケーションのチェック
        /// </summary>
        /// <param name="licenseCode">ライセンスコード</param>
        /// <returns></returns>
        private static bool checkApplication(string licenseCode)
        {
            // 34進数表変換クラス。
            licenseCodeMap charMap = new licenseCodeMap();

            // アプリケーション
            Application code;
            // No length check is made here; a short or empty code throws on the index, so this
            // relies on checkDigit running first.
            int? code1 = charMap.GetValue(licenseCode[0].ToString());
            code = (Application)code1.Value;

            // The configured display name picks the one Application value that is accepted. Two
            // different names accept the same value, and two names share one case.
            switch (Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName" , ""))
            {
                case "デジらく採点":
                    return (code == Application.digiraku);
                case "デジらく採点2":
                    return (code == Application.digiraku);
                case "デジらく採点2 普通紙対応版":
                    return (code == Application.digiraku_PP);
                case "らく点マークくん3":
                case "MarkKun3":
                    return (code == Application.markkun3);
                case "らく点マークくん3Lite":
                    return (code == Application.markkun3lite);
                case "ストレスチェック実施ソフト":
                    return (code == Application.cocorochan);
                case "授業アンケート実施ソフト":
                    return (code == Application.jugyou);
                case "選挙管理ソフト":
                    return (code == Application.electionManagement);
                case "出席管理くん":
                    return (code == Application.attendanceManagement);
                default:
                    // Any display name not listed throws instead of rejecting the code.
                    throw new System.NotImplementedException();
            }
        }


        /// <summary>
        /// 有効期限のチェック
        /// </summary>
        /// <param name="licenseCode">ライセンスコード</param>
        /// <returns></returns>
        private static bool checkLimitDate(string licenseCode)
        {
            // 34進数表変換クラス。
            licenseCodeMap charMap = new licenseCodeMap();

            // 有効期限
            System.DateTime limitDate = DateTime.Today;
            // Characters 2 to 4 are decoded as year, month and day.
            int? code2 = charMap.GetValue(licenseCode[1].ToString());
            int? code3 = charMap.GetValue(licenseCode[2].ToString());
            int? code4 = charMap.GetValue(licenseCode[3].ToString());

            // Each value is formatted as two digits followed by the year, month and day suffix.
            // The century prefix "20" is added, and the string is parsed with the current culture.
            var year  = code2.Value.ToString("00年");
            var month = code3.Value.ToString("00月");
            var day   = code4.Value.ToString("00日");

            var cent = "20";

            if (!System.DateTime.TryParse(cent + year + month + day, out limitDate))
            {
                // Values that form no real date, such as a month above 12, reject the code.
                return false;
            }

            // 無期限対応。
            if (limitDate == License.NoLimitDate()) return true;

            // 定期ライセンス変換。
            if (code2 == 2)
            {
                // スタートアップ日時取得。
                string startUpDate = Core.ConfigControler.GetUserConfigValue("StartUpDate", "");
                // データなし。
                if (startUpDate.Length == 0)
                {
                    // An encoded year value of 2 marks a term license. The first check that finds
                    // no stored StartUpDate saves today, so every later check measures from that
                    // same day.
                    startUpDate = DateTime.Now.ToString("yyyy/M/d");
                    Core.ConfigControler.SetUserConfigValue("StartUpDate", startUpDate);
                }

                // The start date was saved in yyyy/M/d form and is read back with the current
                // culture.
                System.DateTime myDate = System.Convert.ToDateTime(startUpDate);
                // The encoded date's distance from the base date on this line is the term length.
                // For example, year 02, month 01 and day 31 gives 31 days, which are added to the
                // stored start date.
                TimeSpan timeSpan = limitDate - System.Convert.ToDateTime("2001年12月31日");

                limitDate = myDate + timeSpan;
            }

            // The limit day itself is still valid; the code is rejected from the following day on.
            if (System.DateTime.Today >= limitDate.AddDays(1))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// ユーザーのチェック
        /// </summary>
        /// <param name="licenseCode">ライセンスコード</param>
        /// <returns></returns>
        private static bool checkUser(string licenseCode)
        {
            // 34進数表変換クラス。
            licenseCodeMap charMap = new licenseCodeMap();

            // ユーザー
            User code5 = (User)charMap.GetValue(licenseCode[4].ToString());
            // Only the sub and main user values are accepted; every other decoded value is
            // rejected.
            return code5 == User.sub || code5 == User.main;
        }

        /// <summary>
        /// エディションのチェック
        /// </summary>
        /// <param name="licenseCode">ライセンスコード</param>
        /// <returns></returns>
        private static bool checkAppEdition(string licenseCode)
        {
            // The result depends on the license state already loaded, not only on the code.
            License lisence = License.GetLicense();

            // 34進数表変換クラス。
            licenseCodeMap charMap = new licenseCodeMap();

            // エディション
            AppEdition code12 = (AppEdition)charMap.GetValue(licenseCode[11].ToString());

            if (lisence.IsRegistedLicense)
            {
                switch (lisence.AppEdition)
                {
                    // A registered product license accepts only another product code.
                    case AppEdition.product:

                        return (code12 == AppEdition.product);
                    
                    // Free and trial registrations can move to product, trial, multi or single
                    // codes.
                    case AppEdition.free:
                    case AppEdition.trial:

                        if (code12 == AppEdition.product ||
                            code12 == AppEdition.trial ||
                            code12 == AppEdition.multi)
                        {
                            return true;
                        }
                        return code12 == AppEdition.single;

                    // High-school and university editions accept each other's codes but no other
                    // edition.
                    case AppEdition.highSchool:
                    case AppEdition.university:
                        return (code12 == AppEdition.university || code12 == AppEdition.highSchool);

                    // Any other registered edition rejects every code.
                    default:                      
                        return false;
                }
            }
            else
            {
                // Without a registration, any of the six listed editions is accepted; free and
                // unlisted values are rejected.
                switch (code12)
                {
                    case AppEdition.multi:
                    case AppEdition.single:
                    case AppEdition.university:
                    case AppEdition.trial:
                    case AppEdition.highSchool:
                    case AppEdition.product:
                        return true;

                    default:
                        return false;
                }
            }
        }
    }
}
