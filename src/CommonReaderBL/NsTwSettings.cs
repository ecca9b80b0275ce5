/*
 * Carries three settings, UI visibility, size and duplex, assigned together by the constructor.
 */
using System.Xml.Serialization;

using Definition;

public struct NsTwSettings
{

    public bool uiVisible;
    public int size;
    public bool isDuplex;

    public NsTwSettings(bool uVis, int sizeInt, bool isDplx)
    {
        uiVisible = uVis;
        size = sizeInt;
        isDuplex = isDplx;
    }
}
