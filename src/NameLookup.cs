/*
 * Picks one of a fixed set of names for the given input, and falls back to the first name when the
 * input is blank.
 */
using System;
using System.Linq;

public static partial class NameLookup
{
    public static readonly string[] KnownNames =
    {
        StringResources.Lookup(2038908438),
        StringResources.Lookup(2038906622),
        StringResources.Lookup(2038906608)
    };

    public static string FindName(string available)
    {
        LookupState state = new LookupState();
        state.query = available;
        if (string.IsNullOrWhiteSpace(state.query))
            return StringResources.Lookup(2038908438);

        // Returns null when no entry passes the state's match test.
        return KnownNames.FirstOrDefault(new Func<string, bool>(state.Matches));
    }

    private sealed partial class LookupState
    {
        public string query;

        internal bool Matches(string name)
        {
            return string.Equals(name, query.Trim(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
