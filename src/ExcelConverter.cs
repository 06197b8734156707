/*
 * The built-in spreadsheet paths of ConversionService, through NPOI: workbook sheets (.xls, .xlsx,
 * .xlsm) to delimited text files, and a CSV file to an .xlsx workbook. Cells are written as they
 * show in the workbook (formats applied, formulas evaluated).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

internal static class ExcelConverter
{
    private static readonly string[] WorkbookExtensions = { ".xls", ".xlsx", ".xlsm" };

    /// <summary>
    /// The delimiters CsvSettings offers; CsvToXlsx picks the one its first line uses most.
    /// </summary>
    private static readonly char[] Delimiters = { ',', ';', '\t', '|' };

    /// <summary>
    /// True for a workbook input and a delimited-text target: the targets that
    /// ConversionService.convertSpreadsheet gives a delimiter (those built with createParam).
    /// </summary>
    public static bool IsSupportedExtension(string inputFile, string toType)
    {
        return WorkbookExtensions.Contains(Path.GetExtension(inputFile), StringComparer.OrdinalIgnoreCase)
            && (string.Equals(toType, StringResources.Lookup(2038907079), StringComparison.OrdinalIgnoreCase)
                || string.Equals(toType, StringResources.Lookup(2038898063), StringComparison.OrdinalIgnoreCase)
                || string.Equals(toType, StringResources.Lookup(2038911057), StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Writes the first sheet to outputFile and, unless firstSheetOnly, each later sheet beside it
    /// as name-sheet.ext. Returns the files written, in sheet order. UTF-8 without a byte-order
    /// mark; CsvSettings.ConvertFile re-encodes afterwards.
    /// </summary>
    public static List<string> ExcelToCsvFiles(string inputFile, string outputFile, char delimiter, bool firstSheetOnly)
    {
        var files = new List<string>();
        using (var stream = new FileStream(inputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        using (IWorkbook workbook = WorkbookFactory.Create(stream))
        {
            var formatter = new DataFormatter(CultureInfo.InvariantCulture);
            IFormulaEvaluator evaluator = workbook.GetCreationHelper().CreateFormulaEvaluator();
            int count = firstSheetOnly ? Math.Min(1, workbook.NumberOfSheets) : workbook.NumberOfSheets;
            for (int index = 0; index < count; index++)
            {
                ISheet sheet = workbook.GetSheetAt(index);
                string path = index == 0 ? outputFile : Path.Combine(Path.GetDirectoryName(outputFile) ?? string.Empty,
                    Path.GetFileNameWithoutExtension(outputFile) + "-" + SafeName(sheet.SheetName) + Path.GetExtension(outputFile));
                var text = new StringBuilder();
                for (int r = 0; r <= sheet.LastRowNum; r++)
                {
                    IRow row = sheet.GetRow(r);
                    if (row != null)
                    {
                        for (int c = 0; c < row.LastCellNum; c++)
                        {
                            if (c > 0)
                            {
                                text.Append(delimiter);
                            }
                            ICell cell = row.GetCell(c);
                            text.Append(QuoteField(cell == null ? string.Empty : formatter.FormatCellValue(cell, evaluator), delimiter));
                        }
                    }
                    text.Append("\r\n");
                }
                DocumentConverter.DeleteIfExists(path);
                File.WriteAllText(path, text.ToString(), new UTF8Encoding(false));
                files.Add(path);
            }
        }
        return files;
    }

    /// <summary>
    /// True for a CSV input and the xlsx target (the name the Cells family lists for it).
    /// </summary>
    public static bool IsCsvFile(string inputFile, string toType)
    {
        return string.Equals(Path.GetExtension(inputFile), ".csv", StringComparison.OrdinalIgnoreCase)
            && string.Equals(toType, "xlsx", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// One sheet named after the file; fields that read as invariant numbers become numbers.
    /// </summary>
    public static void CsvToXlsx(string inputFile, string outputFile)
    {
        string text = File.ReadAllText(inputFile);
        string firstLine = text.Split('\n')[0];
        char delimiter = Delimiters.OrderByDescending(d => firstLine.Count(ch => ch == d)).First();
        var workbook = new XSSFWorkbook();
        ISheet sheet = workbook.CreateSheet(WorkbookUtil.CreateSafeSheetName(Path.GetFileNameWithoutExtension(inputFile)));
        int r = 0;
        foreach (List<string> fields in ParseCsv(text, delimiter))
        {
            IRow row = sheet.CreateRow(r++);
            for (int c = 0; c < fields.Count; c++)
            {
                if (fields[c].Length == 0)
                {
                    continue;
                }
                ICell cell = row.CreateCell(c);
                if (double.TryParse(fields[c], NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                {
                    cell.SetCellValue(number);
                }
                else
                {
                    cell.SetCellValue(fields[c]);
                }
            }
        }
        DocumentConverter.DeleteIfExists(outputFile);
        using (var stream = new FileStream(outputFile, FileMode.Create, FileAccess.Write))
        {
            workbook.Write(stream);
        }
        workbook.Close();
    }

    private static string QuoteField(string value, char delimiter)
    {
        if (value.IndexOf(delimiter) < 0 && value.IndexOfAny(new[] { '"', '\r', '\n' }) < 0)
        {
            return value;
        }
        return "\"" + value.Replace("\"", "\"\"") + "\"";
    }

    private static string SafeName(string name)
    {
        foreach (char c in Path.GetInvalidFileNameChars())
        {
            name = name.Replace(c, '_');
        }
        return name;
    }

    /// <summary>
    /// RFC 4180 fields: quoted fields may hold the delimiter, line breaks and doubled quotes. A
    /// final line break does not start another row.
    /// </summary>
    private static IEnumerable<List<string>> ParseCsv(string text, char delimiter)
    {
        var fields = new List<string>();
        var field = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (quoted)
            {
                if (c == '"' && i + 1 < text.Length && text[i + 1] == '"')
                {
                    field.Append('"');
                    i++;
                }
                else if (c == '"')
                {
                    quoted = false;
                }
                else
                {
                    field.Append(c);
                }
            }
            else if (c == '"')
            {
                quoted = true;
            }
            else if (c == delimiter)
            {
                fields.Add(field.ToString());
                field.Clear();
            }
            else if (c == '\r' || c == '\n')
            {
                if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                {
                    i++;
                }
                fields.Add(field.ToString());
                field.Clear();
                yield return fields;
                fields = new List<string>();
            }
            else
            {
                field.Append(c);
            }
        }
        if (field.Length > 0 || fields.Count > 0)
        {
            fields.Add(field.ToString());
            yield return fields;
        }
    }
}
