/*
 * Stand-in for the obfuscator's hidden store of protected flags (RuntimeBridge, behind
 * NullableFlag), which is not part of this build. It decodes nothing: a flag set here is kept as
 * a plain 1 or 0, and a flag given as protected text reads as false.
 */
static class RuntimeBridge
{
    public static int? SendText(string text)
    {
        return null;
    }

    public static int? SendFlag(bool value)
    {
        return value ? 1 : 0;
    }

    public static bool SendNullableInt(int? value)
    {
        return value == 1;
    }
}
