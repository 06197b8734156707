/// <summary>
/// Converts a file by explicit paths and formats, by paths alone, or to a target format, each
/// returning a ConversionRecord.
/// </summary>
internal interface IFileConverter
{
    ConversionRecord ConvertFile(string sourcePath, string targetPath, string sourceFormat, string targetFormat, string options);

    ConversionRecord ConvertFile(string sourcePath, string targetPath);

    ConversionRecord ConvertFileTo(string sourcePath, string targetFormat);
}
