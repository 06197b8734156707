/*
 * Turns a command-line argument array into a CommandLineOptions in two phases. The first phase is
 * a left-to-right scan that splits the arguments into options and positionals. The second picks
 * the command from the first positional and checks options against each other. Option names match
 * case-insensitively, and values come either inline after '=' or from the next argument. Help and
 * version requests cut the work short, so neither needs a command. Every rejection is a
 * CliException, and enumerated values are stored in the canonical spelling from their name list,
 * not as typed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class CommandLineParser
{
    /// <summary>
    /// Allowed template values. A case-insensitive match stores the entry from this array, and the
    /// error for an unknown template lists the entries in this order.
    /// </summary>
    public static readonly string[] ValidChoices =
    {
        StringResources.Lookup(2038895615),
        StringResources.Lookup(2038900037),
        StringResources.Lookup(2038897723),
        StringResources.Lookup(2038897708),
        StringResources.Lookup(2038897697)
    };

    /// <summary>
    /// Returns options whose source is Help, Version, Convert, ListModes or License; any invalid
    /// argument throws instead of returning partly filled options.
    /// </summary>
    public static CommandLineOptions ParseArguments(string[] args)
    {
        CommandLineOptions options;

        // An empty array fails here with the same message used later when options but no command
        // are given.
        if (args.Length == 0)
        {
            throw new CliException(StringResources.Lookup(2038900091));
        }

        // A help token anywhere before the literal "--" argument returns Help options at once.
        // Other options, even malformed ones, and the command are then never checked. Tokens after
        // "--" are not tested for help.
        if (args.TakeWhile(arg => arg != "--").Any(IsHelpArgument))
        {
            CommandLineOptions helpOptions = new CommandLineOptions();
            helpOptions.SetSource(CommandKind.Help);
            return helpOptions;
        }

        options = new CommandLineOptions();
        var positional = new List<string>();
        var endOfOptions = false;

        for (int i = 0;
            i < args.Length;
            i++)
        {
            // The loop counter is also advanced inside readValue, so an option that takes a
            // separate value consumes the following argument and the loop resumes after it.
            var arg = args[i];
            // An argument becomes a positional, kept in order, once the end-of-options token has
            // been seen or when it lacks the option prefix, so positionals may be mixed freely
            // with options.
            if (endOfOptions || !arg.StartsWith(StringResources.Lookup(2038900572)))
            {
                positional.Add(arg);
                continue;
            }

            // The end-of-options token itself is dropped; every later argument is positional even
            // if it looks like an option.
            if (arg == StringResources.Lookup(2038900031))
            {
                endOfOptions = true;
                continue;
            }

            string name = arg;
            string inlineValue = null;
            var equalsIndex = arg.IndexOf('=');
            // An inline value is split off only when the argument starts with this longer prefix
            // and '=' is not its first character. The split is at the first '=', so a value may
            // itself contain '='. Other arguments keep '=' in the name and fail as unknown
            // options.
            if (arg.StartsWith(StringResources.Lookup(2038900031)) && equalsIndex > 0)
            {
                name = arg.Substring(0, equalsIndex);
                inlineValue = arg.Substring(equalsIndex + 1);
            }

            // Yields the inline value if there is one; otherwise it consumes the next argument by
            // incrementing the shared loop counter i, even if that argument begins with the option
            // prefix. Each option calls it at most once, since a second call would consume another
            // argument.
            Func<string> readValue = () => inlineValue ?? ((i + 1 < args.Length) ? args[++i] : throw new CliException(name + " requires a value"));
            // Used by flag options. A flag written with an inline value fails, while a separate
            // argument after a flag is left for the loop to read as a positional or an option.
            Action rejectValue = () =>
            {
                if (inlineValue != null)
                {
                    throw new CliException(name + " does not accept a value");
                }
            };

            // Only the name is lowercased; values keep their case unless a canonical spelling is
            // chosen from a list.
            var option = name.ToLowerInvariant();
            // Version returns immediately, so later arguments are never read and no command is
            // needed; options parsed before it stay in the returned object.
            if (option == StringResources.Lookup(2038900066))
            {
                rejectValue();
                options.SetSource(CommandKind.Version);
                return options;
            }
            else if (option == StringResources.Lookup(2038900178))
            {
                // Surrounding whitespace and leading dots are removed, so ' .docx' becomes 'docx'.
                // An all-dots value becomes empty, which the Convert check later rejects as
                // missing.
                options.ToType = readValue().Trim().TrimStart('.');
            }
            else if (option == StringResources.Lookup(2038900169))
            {
                options.SetDisplayName(readValue());
            }
            else if (option == StringResources.Lookup(2038900114))
            {
                rejectValue();
                options.SetReadOnly(true);
            }
            else if (option == StringResources.Lookup(2038900221))
            {
                rejectValue();
                options.SetHidden(true);
            }
            else if (option == StringResources.Lookup(2038900195))
            {
                rejectValue();
                options.SetCompressed(true);
            }
            else if (option == StringResources.Lookup(2038901311))
            {
                rejectValue();
                options.SetEncrypted(true);
            }
            else if (option == StringResources.Lookup(2038900206))
            {
                rejectValue();
                options.SetSigned(true);
            }
            else if (option == StringResources.Lookup(2038901333) || option == StringResources.Lookup(2038901367))
            {
                // The comment is stored trimmed, and one that is empty or only whitespace is
                // rejected; comments are later allowed only with the Convert command.
                options.SetComment(readValue().Trim());
                if (options.GetComment().Length == 0)
                {
                    throw new CliException(name + StringResources.Lookup(2038900782));
                }
            }
            else if (option == StringResources.Lookup(2038901397))
            {
                // Priority must be 1 to 100 and quality 20 to 1000, both inclusive, in the
                // digit-only format ParseBoundedInt accepts.
                options.SetPriority(ParseBoundedInt(name, readValue(), 1, 100));
            }
            else if (option == StringResources.Lookup(2038901501))
            {
                options.SetQuality(ParseBoundedInt(name, readValue(), 20, 1000));
            }
            else if (option == StringResources.Lookup(2038901474))
            {
                var template = readValue();
                // FirstOrDefault returns null when nothing matches, which is how an unknown
                // template is caught; a match stores the array's own spelling, not the user's
                // casing.
                options.SetTemplate(ValidChoices.FirstOrDefault(choice => string.Equals(choice, template, StringComparison.OrdinalIgnoreCase)));
                if (options.GetTemplate() == null)
                {
                    throw new CliException(name + StringResources.Lookup(2038900812) + string.Join(StringResources.Lookup(2038900855), ValidChoices));
                }
            }
            else if (option == StringResources.Lookup(2038901552))
            {
                rejectValue();
                options.SetPreserveFormatting(true);
            }
            else if (option == StringResources.Lookup(2038900098))
            {
                rejectValue();
                options.SetKeepHistory(true);
            }
            else if (option == StringResources.Lookup(2038900146))
            {
                rejectValue();
                options.SetOverwriteExisting(true);
            }
            else if (option == StringResources.Lookup(2038901620))
            {
                rejectValue();
                options.SetDeleteSource(true);
            }
            else if (option == StringResources.Lookup(2038901515))
            {
                rejectValue();
                options.SetOpenResult(true);
            }
            else if (option == StringResources.Lookup(2038901297))
            {
                // The keywords text is stored trimmed and must parse as a PageRange. The parsed
                // range is not kept, and TryParse's error text is appended to the message.
                options.SetKeywords(readValue().Trim());
                string error;
                PageRange range;
                if (!PageRange.TryParse(options.GetKeywords(), out range, out error))
                {
                    throw new CliException(name + StringResources.Lookup(2038899523) + error);
                }
            }
            else if (option == StringResources.Lookup(2038901265))
            {
                var pageSize = readValue();
                // A page-size name matched case-insensitively against
                // PageLayoutRules.PageSizeNames is stored through SetOutputFolder; the orientation
                // option below is stored the same way through SetOutputName.
                options.SetOutputFolder(Enumerable.FirstOrDefault(PageLayoutRules.PageSizeNames, choice => string.Equals(choice, pageSize, StringComparison.OrdinalIgnoreCase)));
                if (options.GetOutputFolder() == null)
                {
                    throw new CliException(name + StringResources.Lookup(2038900812) + string.Join(StringResources.Lookup(2038900855), PageLayoutRules.PageSizeNames));
                }
            }
            else if (option == StringResources.Lookup(2038901596))
            {
                var orientation = readValue();
                options.SetOutputName(Enumerable.FirstOrDefault(PageLayoutRules.OrientationNames, choice => string.Equals(choice, orientation, StringComparison.OrdinalIgnoreCase)));
                if (options.GetOutputName() == null)
                {
                    throw new CliException(name + StringResources.Lookup(2038900812) + string.Join(StringResources.Lookup(2038900855), PageLayoutRules.OrientationNames));
                }
            }
            else if (option == StringResources.Lookup(2038901283))
            {
                options.SetExtension(readValue());
            }
            else if (option == StringResources.Lookup(2038901316))
            {
                options.SetAuthor(readValue());
            }
            else if (option == StringResources.Lookup(2038900130))
            {
                options.SetTitle(readValue());
            }
            else if (option == StringResources.Lookup(2038901348))
            {
                options.SetSubject(readValue());
            }
            else if (option == StringResources.Lookup(2038901439))
            {
                var delimiter = readValue();
                // Delimiter names come from CsvSettings.DelimiterNames and are stored in its
                // spelling, while the error message lists them lowercased.
                options.SetLanguage(Enumerable.FirstOrDefault(CsvSettings.DelimiterNames, choice => string.Equals(choice, delimiter, StringComparison.OrdinalIgnoreCase)));
                if (options.GetLanguage() == null)
                {
                    throw new CliException(name + StringResources.Lookup(2038900812) + string.Join(StringResources.Lookup(2038900855), CsvSettings.DelimiterNames).ToLowerInvariant());
                }
            }
            else if (option == StringResources.Lookup(2038901658))
            {
                // NormalizeEncoding maps several spellings onto one entry of
                // CsvSettings.EncodingNames and returns null for anything it does not recognise,
                // which triggers the error.
                options.SetEncoding(NormalizeEncoding(readValue()));
                if (options.GetEncoding() == null)
                {
                    throw new CliException(name + StringResources.Lookup(2038900844));
                }
            }
            else if (option == StringResources.Lookup(2038901680))
            {
                rejectValue();
                options.SetEmbedded(true);
            }
            else if (option == StringResources.Lookup(2038901717))
            {
                rejectValue();
                options.SetCompact(true);
            }
            else if (option == StringResources.Lookup(2038901576))
            {
                // The prefix is trimmed and must be non-empty; under the Convert command it cannot
                // be combined with the compact flag.
                options.SetPrefix(readValue().Trim());
                if (options.GetPrefix().Length == 0)
                {
                    throw new CliException(name + StringResources.Lookup(2038900913));
                }
            }
            else if (option == StringResources.Lookup(2038901417))
            {
                // Each of the three actions is parsed by ValueSource.Parse, which also gets the
                // option name. A pattern later requires the secondary or fallback action.
                options.SetPrimaryAction(ValueSource.Parse(name, readValue()));
            }
            else if (option == StringResources.Lookup(2038901459))
            {
                options.SetSecondaryAction(ValueSource.Parse(name, readValue()));
            }
            else if (option == StringResources.Lookup(2038901756))
            {
                options.SetFallbackAction(ValueSource.Parse(name, readValue()));
            }
            else if (option == StringResources.Lookup(2038901639))
            {
                options.SetPattern(readValue());
            }
            else if (option == StringResources.Lookup(2038901735))
            {
                rejectValue();
                options.SetRecursive(true);
            }
            else if (option == StringResources.Lookup(2038900747))
            {
                rejectValue();
                options.SetVerbose(true);
            }
            else
            {
                // Any other name ends parsing with an error naming it as typed, including a name
                // that still holds an unsplit '='.
                throw new CliException(StringResources.Lookup(2038900955) + name);
            }
        }

        // Reached when options were given but no positional.
        if (positional.Count == 0)
        {
            throw new CliException(StringResources.Lookup(2038900091));
        }

        // The first positional selects the command case-insensitively; the rest are that command's
        // arguments.
        var command = positional[0];
        var remaining = positional.Skip(1).ToList();
        var commandName = command.ToLowerInvariant();
        if (commandName == StringResources.Lookup(2038900933))
        {
            // Convert needs a target type and at least one more argument, and those arguments are
            // appended to GetExclusions in order.
            options.SetSource(CommandKind.Convert);
            if (string.IsNullOrEmpty(options.ToType))
            {
                throw new CliException(StringResources.Lookup(2038901006));
            }

            if (remaining.Count == 0)
            {
                throw new CliException(StringResources.Lookup(2038901036));
            }

            options.GetExclusions().AddRange(remaining);
            if (options.GetCompact() && options.GetPrefix() != null)
            {
                throw new CliException(StringResources.Lookup(2038901116));
            }

            // The primary action alone does not satisfy a pattern; a secondary or fallback action
            // must also be set.
            if (options.GetPattern() != null && options.GetSecondaryAction() == null && options.GetFallbackAction() == null)
            {
                throw new CliException(StringResources.Lookup(2038901180));
            }
        }
        else if (commandName == StringResources.Lookup(2038900983))
        {
            options.SetSource(CommandKind.ListModes);
            // Batch takes at most one argument, which is passed to SetMarker through
            // FirstElements.FirstOrDefault.
            if (remaining.Count > 1)
            {
                throw new CliException(StringResources.Lookup(2038901247));
            }

            options.SetMarker(FirstElements.FirstOrDefault(remaining));
        }
        else if (commandName == StringResources.Lookup(2038900969))
        {
            options.SetSource(CommandKind.License);
            if (remaining.Count > 0)
            {
                throw new CliException(StringResources.Lookup(2038902283));
            }
        }
        else if (commandName == StringResources.Lookup(2038901019))
        {
            // The help command accepts extra arguments without checking them, but still goes
            // through the checks below.
            options.SetSource(CommandKind.Help);
        }
        else
        {
            throw new CliException(StringResources.Lookup(2038902312) + command + StringResources.Lookup(2038896313));
        }

        // Target type and comment are Convert-only, so any other command, help included, fails if
        // either was given. No other option is checked against the command.
        if (options.GetSource() != CommandKind.Convert && options.ToType != null)
        {
            throw new CliException(StringResources.Lookup(2038902352));
        }

        if (options.GetSource() != CommandKind.Convert && options.GetComment() != null)
        {
            throw new CliException(StringResources.Lookup(2038902387));
        }

        return options;
    }

    static string NormalizeEncoding(string value)
    {
        // Lowercases and keeps only letters and digits, so spacing, hyphens and underscores don't
        // matter: 'UTF-8' and 'utf_8' both become 'utf8'. Null is treated as empty.
        var normalized = new string((value ?? string.Empty).ToLowerInvariant().Where(char.IsLetterOrDigit).ToArray());
        if (normalized == StringResources.Lookup(2038902414))
        {
            // Results are taken by position, so CsvSettings.EncodingNames must keep at least four
            // entries in this order; entries 1 and 3 each have two accepted spellings.
            return CsvSettings.EncodingNames[0];
        }

        if (normalized == StringResources.Lookup(2038902405) || normalized == StringResources.Lookup(2038902455))
        {
            return CsvSettings.EncodingNames[1];
        }

        if (normalized == StringResources.Lookup(2038902437))
        {
            return CsvSettings.EncodingNames[2];
        }

        if (normalized == StringResources.Lookup(2038902489) || normalized == StringResources.Lookup(2038902471))
        {
            return CsvSettings.EncodingNames[3];
        }

        return null;
    }

    static bool IsHelpArgument(string arg)
    {
        // The first two help tokens must match exactly; only the third ignores case.
        return arg == StringResources.Lookup(2038902522) || arg == StringResources.Lookup(2038902515) || string.Equals(arg, StringResources.Lookup(2038902504), StringComparison.OrdinalIgnoreCase);
    }

    static int ParseBoundedInt(string name, string text, int min, int max)
    {
        // NumberStyles.None accepts digits only, so a sign, surrounding spaces, thousands
        // separators or a value too large for int all fail. For example, quality '10' parses but
        // is below 20, and the message gives both bounds.
        if (!int.TryParse(text, System.Globalization.NumberStyles.None,
                    System.Globalization.CultureInfo.InvariantCulture, out var result) || result < min || result > max)
        {
            throw new CliException(name + StringResources.Lookup(2038902557) + min + StringResources.Lookup(2038896867) + max);
        }

        return result;
    }
}
