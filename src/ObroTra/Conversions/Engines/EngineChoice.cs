/*
 * Lists the conversion engine choices: Internal or Free.
 */
namespace ObroTra.Conversions.Engines
{
    public enum EngineChoice
    {
		Internal,
		Free
    }
}
