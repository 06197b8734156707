/*
 * Filters a list by a typed query and ranks the hits: the name equal to the query first, then
 * names starting with it, then names with a word starting with it, then names holding it
 * anywhere; case is ignored and the list order is kept within each rank.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class SearchMatcher
{
    public static List<T> FilterAndRank<T>(IEnumerable<T> items, Func<T, string> nameOf, string query)
    {
        query = (query ?? string.Empty).Trim();
        if (query.Length == 0)
            return items.ToList();
        return items.Select(item => new { item, rank = Rank(nameOf(item) ?? string.Empty, query) })
            .Where(hit => hit.rank >= 0).OrderBy(hit => hit.rank).Select(hit => hit.item).ToList();
    }

    private static int Rank(string name, string query)
    {
        int index = name.IndexOf(query, StringComparison.OrdinalIgnoreCase);
        if (index < 0)
            return -1;
        if (index == 0)
            return name.Length == query.Length ? 0 : 1;
        return name.Split(' ', '-', '_', '.').Any(word => word.StartsWith(query, StringComparison.OrdinalIgnoreCase)) ? 2 : 3;
    }
}
