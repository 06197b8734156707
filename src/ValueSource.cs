/*
 * Describes where a command-line value comes from: either an environment variable or the first
 * line of a file. Parse picks the source from the specification's prefix and sets exactly one of
 * the two fields. Resolve then reads the value and reports every failure as a CliException naming
 * the value.
 */
using System;
using System.IO;
using System.Linq;

public sealed class ValueSource
{
    private string environmentVariable;

    private string filePath;

    public ValueSource()
    {
    }

    public string GetEnvironmentVariable()
    {
        return environmentVariable;
    }

    private void SetEnvironmentVariable(string value)
    {
        environmentVariable = value;
    }

    public string GetFilePath()
    {
        return filePath;
    }

    private void SetFilePath(string value)
    {
        filePath = value;
    }

    public static ValueSource Parse(string friendlyName, string specification)
    {
        // Prefixes match case-insensitively, and the length test requires text after the first
        // four characters, which Substring keeps as the variable name.
        if (specification.StartsWith(StringResources.Lookup(2038906002), StringComparison.OrdinalIgnoreCase) && specification.Length > 4)
        {
            ValueSource source = new ValueSource();
            source.SetEnvironmentVariable(specification.Substring(4));
            return source;
        }
        if (specification.StartsWith(StringResources.Lookup(2038905993), StringComparison.OrdinalIgnoreCase) && specification.Length > 5)
        {
            ValueSource source = new ValueSource();
            source.SetFilePath(specification.Substring(5));
            return source;
        }
        // A specification matching neither prefix is rejected, with the friendly name in the
        // message.
        throw new CliException(friendlyName + StringResources.Lookup(2038906045));
    }

    public string Resolve(string name)
    {
        string text;
        if (GetEnvironmentVariable() != null)
        {
            text = Environment.GetEnvironmentVariable(GetEnvironmentVariable());
            // An unset variable gives null and is reported here; a variable that is set but empty
            // falls through to the empty-value check.
            if (text == null)
            {
                throw new CliException(name + StringResources.Lookup(2038906049) + GetEnvironmentVariable() + StringResources.Lookup(2038906083));
            }
        }
        else
        {
            try
            {
                // ReadLines reads lazily, so only the first line is read, and an empty file gives
                // an empty string that is rejected below. Any read error, a null path included, is
                // rethrown with the path and the original message.
                text = File.ReadLines(GetFilePath()).FirstOrDefault() ?? string.Empty;
            }
            catch (Exception ex)
            {
                throw new CliException(name + StringResources.Lookup(2038906129) + GetFilePath() + StringResources.Lookup(2038899523) + ex.Message);
            }
        }
        if (text.Length == 0)
        {
            throw new CliException(name + StringResources.Lookup(2038906173));
        }
        return text;
    }
}
