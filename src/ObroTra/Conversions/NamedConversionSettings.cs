using ObroTra.BaseTools.Rules.Actions;

namespace ObroTra.Conversions
{
    /// <summary>
    /// One saved set of conversion settings under a name.
    /// </summary>
    public class NamedConversionSettings
    {
        public string Name { get; set; }
        public ConversionDetail Options { get; set; }
    }
}
