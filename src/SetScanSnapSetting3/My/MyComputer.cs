using System.ComponentModel;
using System.Diagnostics;

namespace SetScanSnapSetting3.My
{
    /// <summary>
    /// My.Computer of this program (MyProject.Computer): the machine's devices as the VB
    /// application model gives them.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal class MyComputer : Microsoft.VisualBasic.Devices.Computer
    {
        [DebuggerHidden]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public MyComputer()
        {
        }
    }
}
