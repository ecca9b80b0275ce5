/*
 * Two option sets, numbered from 1: display mode and rate units.
 */
namespace AttendanceOutputUI
{
    public enum displayModeEnum
    {
        attendanceState=1,//在席状態モード
        displaySymbol=2//λ変動シンボルモード
    }

    public enum displayRateModeEnum
    {
        rate= 1,//λ
        percent= 2//%
    }
}
