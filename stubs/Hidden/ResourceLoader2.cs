/*
 * Stand-in for the licence server's transport, which is not part of this build. It sends nothing
 * and always refuses: the record it gives is not active and its Body carries the refusal.
 */
public static class ResourceLoader2
{
    private const string Refusal = "The licence server is not available in this build.";

    public static ConversionRecord Create(string first, string second, string third, string fourth, string fifth, string sixth)
    {
        return Refuse();
    }

    public static ConversionRecord Create(string first, string second, string third)
    {
        return Refuse();
    }

    public static ConversionRecord Create(string first, string second)
    {
        return Refuse();
    }

    private static ConversionRecord Refuse()
    {
        return new ConversionRecord { IsActive = false, Body = Refusal };
    }
}
