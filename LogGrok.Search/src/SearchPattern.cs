/*
 * Holds the search text with its case and regex options, all set when the pattern is made and
 * read-only after.
 */
namespace LogGrok.Search
{
    /// <summary>
    /// What to search for, and how.
    /// </summary>
    internal class SearchPattern
    {
        public SearchPattern(string text, bool caseSensitive, bool useRegex)
        {
            Text = text;
            CaseSensitive = caseSensitive;
            UseRegex = useRegex;
        }

        public string Text { get; private set; }

        public bool CaseSensitive { get; private set; }

        public bool UseRegex { get; private set; }
    }
}
