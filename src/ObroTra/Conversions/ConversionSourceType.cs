/*
 * Tells whether a conversion comes from a watched folder or a one-time run.
 */
namespace ObroTra.Conversions
{
    public enum ConversionSourceType
    {
        DIRECTORY_WATCH,
        ONE_TIME_RUN
    }
}
