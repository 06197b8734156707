/*
 * Stand-in for the program's hidden string table, which is not part of this build. It holds no
 * table and decodes nothing: every hidden string reads as its own id.
 */
using System.Globalization;

public static class StringResources
{
    public static string Lookup(int id)
    {
        return string.Intern(id.ToString(CultureInfo.InvariantCulture));
    }
}
