/*
 * Stamp kinds, saved in XML as integers: Text 0, Image 1, Tategaki 2.
 */
namespace DigiRakuCore
{
    public enum StampTypeEnum
    {
        Text,
        Image,
        Tategaki
    }
}
