/*
 * Overlays a float and a uint at the same offset and checks once, at type initialization, whether
 * a fixed float's bits equal an expected constant.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Explicit)]
internal struct FloatLayoutProbe
{
    public static bool IsExpectedLayout = new FloatLayoutProbe { floatValue = 8.167903E+07f }.bits == 1285278295u;

    [FieldOffset(0)]
    private uint bits;

    [FieldOffset(0)]
    private float floatValue;
}
