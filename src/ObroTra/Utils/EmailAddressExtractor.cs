/*
 * Splits a comma-separated address string into entries, using a regex that matches an optional
 * name followed by an address in angle brackets.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using log4net;

namespace ObroTra.Utils
{
    public static class EmailAddressExtractor
    {
        public static readonly ILog logger = LogManager.GetLogger(typeof(EmailAddressExtractor));
        /// <summary>
        /// Defines the named groups name and email, but callers receive the whole match.
        /// </summary>
        private static Regex emailRegex = new Regex(@"((?<name>[\S ]*?)\s*\<(?<email>[\w-_.+]+\@[\w-_.+]+)\>\s*)(?=\s*|$)", RegexOptions.IgnoreCase);

        /// <summary>
        /// Return all emails from a comma separeted string of email addresses sometimes with including a name
        /// </summary>
        /// <param name="addresses">A string sperated by ","</param>
        /// <returns>return all email addresses</returns>
        public static string[] ExtractEmails(string addresses)
        {
            logger.Debug("Prasing email address: " + addresses);
            List<string> list = new List<string>();
            if (addresses != null)
            {
                // The regex is used only when a closing angle bracket is followed by a comma,
                // either literally or in JSON-escaped form. Any other input is returned unsplit as
                // one entry.
                if (addresses.Contains(">,") || addresses.Contains("\\u003e,"))
                {
                    logger.Debug("comma contains");
                    MatchCollection mc = emailRegex.Matches(addresses);
                    foreach (Match match in mc)
                    {
                        logger.Debug("result value: " + match.Value);
                        // Match.Value is the full matched text, including the name, the angle
                        // brackets and trailing whitespace, not just the email group.
                        list.Add(match.Value);
                    }
                    logger.Debug("Url size: " + list.Count + " , done with email parsing");
                }
                else
                {
                    logger.Debug("comma does not contain");
                    list.Add(addresses);
                }
            }

            // A null input gives an empty array.
            return list.ToArray();
        }
    }
}
