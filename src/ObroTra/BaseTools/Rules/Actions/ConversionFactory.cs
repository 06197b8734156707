using System;
using System.Linq;

namespace ObroTra.BaseTools.Rules.Actions
{
    /// <summary>
    /// Builds the options of a conversion from its source and target types.
    /// </summary>
    public static class ConversionFactory
    {
        public static ConversionDetail DefaultDetail()
        {
            return new ConversionDetail();
        }

        /// <summary>
        /// Null when the file's type cannot be converted to toType.
        /// </summary>
        public static ConversionDetail BuildFromFilename(string file, string toType, ConversionDetail baseDetail)
        {
            return BuildDetail(DocConversionAction.GetDocConversionFromFilename(file), toType, baseDetail);
        }

        /// <summary>
        /// A copy of baseDetail (or of the defaults) for fromType to toType; null when fromType
        /// cannot be converted to toType.
        /// </summary>
        public static ConversionDetail BuildDetail(string fromType, string toType, ConversionDetail baseDetail)
        {
            if (!DocConversionAction.GetPossibleConversionTypesFor(fromType).Contains(toType, StringComparer.OrdinalIgnoreCase))
                return null;
            ConversionDetail detail = (baseDetail ?? DefaultDetail()).Clone();
            detail.ConvertFromType = fromType;
            detail.ConvertToType = toType;
            return detail;
        }
    }
}
