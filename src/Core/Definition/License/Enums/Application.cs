/*
 * Enumerations for license data: application, locale, user and edition. Each member has an
 * explicit integer value instead of a sequential one, so changing a number changes what the stored
 * or compared value means.
 */
namespace Definition.License.Enums
{
    /// <summary>
    /// アプリケーション
    /// </summary>
    public enum Application
    {
        digiraku = 5,
        markkun3 = 13,
        markkun3lite = 3,
        cocorochan = 17,
        jugyou = 25,
        electionManagement = 32,
        attendanceManagement=4,
        digiraku_PP = 21,
        digiraku_PP2 = 31,
        markkun2 = 15, //!< Markkun 2 
       
    }

    public enum LocaleID
    {
        /// <summary>日本語</summary>
        ja = 1041
    }

    public enum User
    {
        main = 13,
        sub = 1
    }

    /// <summary>
    /// アプリケーションエディション。
    /// この値が０なら未契約（と同じ）
    /// </summary>
    public enum AppEdition
    {
        single = 1,
        multi = 13,
        highSchool = 19,//!<　校務システム・高校
        university = 23,//!<　校務システム・大学
        product = 21,
        trial=24,
        
        /// <summary>
        /// 未契約版。フリー。機能制限版アプリ。
        /// </summary>
        free =0,
    }
}
