using Core;

namespace Definition
{
    public partial class ScannedDataEntity : IGettableNumberSetting
    {
    }
}
