/*
 * Resolves CSV delimiter and encoding names supplied by the user against fixed lists, then
 * rewrites a file in the chosen encoding. The match helpers compare the trimmed input with each
 * list entry, ignoring case. Blank input falls back to the first entry, and input that matches
 * nothing returns null. GetDelimiterChar and ConvertFile then map the matched name to a character
 * or an Encoding. The first entry or an unmatched name gives a comma, or UTF-8 without a
 * byte-order mark.
 */
using ObroTra.BaseTools.Rules.Actions;
using System.IO;
using System.Linq;
using System.Text;

public static partial class CsvSettings {
	public static readonly string[] DelimiterNames = new string[4] {
		StringResources.Lookup(2038909290),
		StringResources.Lookup(2038909342),
		StringResources.Lookup(2038909326),
		StringResources.Lookup(2038909316)
	};

	public static readonly string[] EncodingNames = new string[4] {
		StringResources.Lookup(2038909371),
		StringResources.Lookup(2038909359),
		StringResources.Lookup(2038909400),
		StringResources.Lookup(2038909389)
	};

	public static string MatchDelimiter(string delimiter) {
		var match = new DelimiterMatch();
		match.DelimiterValue = delimiter;
		if (string.IsNullOrWhiteSpace(match.DelimiterValue)) {
			return DelimiterNames[0];
		}
		return global::System.Linq.Enumerable.FirstOrDefault(DelimiterNames, match.IsMatch);
	}

	public static string MatchEncoding(string encodingName) {
		var match = new EncodingMatch();
		match.EncodingValue = encodingName;
		if (string.IsNullOrWhiteSpace(match.EncodingValue)) {
			return EncodingNames[0];
		}
		return global::System.Linq.Enumerable.FirstOrDefault(EncodingNames, match.IsMatch);
	}

	public static char GetDelimiterChar(ConversionDetail detail) {
		string delimiter = MatchDelimiter(detail?.CsvDelimiter);
		if (delimiter == StringResources.Lookup(2038909342)) {
			return ';';
		}
		if (delimiter == StringResources.Lookup(2038909326)) {
			return '\t';
		}
		if (delimiter == StringResources.Lookup(2038909316)) {
			return '|';
		}
		return ',';
	}

	public static void ConvertFile(string path, ConversionDetail detail) {
		Encoding encoding = null;
		string encodingName = MatchEncoding(detail?.CsvEncoding);
		if (encodingName == StringResources.Lookup(2038909359)) {
			encoding = new UTF8Encoding(true);
		} else if (encodingName == StringResources.Lookup(2038909400)) {
			encoding = new UnicodeEncoding(false, true);
		} else if (encodingName == StringResources.Lookup(2038909389)) {
			encoding = Encoding.GetEncoding(1252);
		} else {
			encoding = new UTF8Encoding(false);
		}
		byte[] content = File.ReadAllBytes(path);
		// The file is always decoded as UTF-8, whatever its real encoding. A leading byte-order
		// mark is stripped so it is not written twice when the target encoding adds its own
		// preamble.
		string s = new UTF8Encoding(false).GetString(content);
		if (s.Length > 0 && s[0] == '\ufeff') {
			s = s.Substring(1);
		}
		byte[] bytes = encoding.GetBytes(s);
		// The preamble holds a byte-order mark only for the UTF-8-with-BOM and UTF-16
		// little-endian choices. The file is truncated, and the preamble is written before the
		// content.
		byte[] preamble = encoding.GetPreamble();
		using FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write);
		fileStream.Write(preamble, 0, preamble.Length);
		fileStream.Write(bytes, 0, bytes.Length);
	}

	private sealed partial class DelimiterMatch {
		public string DelimiterValue;

		public DelimiterMatch() {
		}

		/// <summary>
		/// DelimiterValue is never null here, because MatchDelimiter returns early for null or
		/// whitespace input before using this predicate.
		/// </summary>
		public bool IsMatch(string name) {
			return string.Equals(name, DelimiterValue.Trim(), System.StringComparison.OrdinalIgnoreCase);
		}
	}

	private sealed partial class EncodingMatch {
		public string EncodingValue;

		public EncodingMatch() {
		}

		public bool IsMatch(string name) {
			return string.Equals(name, EncodingValue.Trim(), System.StringComparison.OrdinalIgnoreCase);
		}
	}
}
