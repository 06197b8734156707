/*
 * Stand-in for the program's hidden string table, which is not part of this build. It holds no
 * table and decodes nothing: every hidden string reads as the letter h followed by its own id, so
 * that no number parser reads a hidden name as a number.
 */
using System.Globalization;

public static class StringResources
{
    public static string Lookup(int id)
    {
        return string.Intern("h" + id.ToString(CultureInfo.InvariantCulture));
    }
}
