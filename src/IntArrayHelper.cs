/// <summary>
/// Compares two int arrays by value: the same reference or both null counts as equal, exactly one
/// null as unequal, and otherwise the lengths and then each element must match.
/// </summary>
internal static class IntArrayHelper
{
    public static bool ArraysEqual(int[] first, int[] second)
    {
        if (first == second)
        {
            return true;
        }

        if (first == null || second == null)
        {
            return false;
        }

        if (first.Length != second.Length)
        {
            return false;
        }

        for (int i = 0; i < first.Length; i++)
        {
            if (first[i] != second[i])
            {
                return false;
            }
        }

        return true;
    }
}
