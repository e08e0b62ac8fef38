using System;
using System.Collections.Generic;
using System.Text;

namespace NLClientApp.Core
{
    /// <summary>
    /// The text of the global search box, split into terms. Terms are separated by white space; a
    /// part in double quotes is one term even when it holds spaces. A value matches when it
    /// contains any of the terms, ignoring case.
    /// </summary>
    public class SearchStringParser
    {
        private List<string> _terms = new List<string>();

        /// <summary>
        /// True when the text holds no term, so nothing is filtered.
        /// </summary>
        public bool IsEmpty => _terms.Count == 0;

        /// <summary>
        /// Parses a new search text; null or white space leaves no term.
        /// </summary>
        public void Update(string text)
        {
            var terms = new List<string>();
            if (text != null)
            {
                var term = new StringBuilder();
                bool inQuotes = false;
                foreach (var c in text)
                {
                    if (c == '"')
                    {
                        AddTerm(terms, term);
                        inQuotes = !inQuotes;
                    }
                    else if (char.IsWhiteSpace(c) && !inQuotes)
                    {
                        AddTerm(terms, term);
                    }
                    else
                    {
                        term.Append(c);
                    }
                }
                AddTerm(terms, term);
            }
            _terms = terms;
        }

        /// <summary>
        /// True when the value contains one of the terms. A null or empty value, or an empty
        /// search, never matches.
        /// </summary>
        public bool Search(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            foreach (var term in _terms)
            {
                if (value.IndexOf(term, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    return true;
            }
            return false;
        }

        private static void AddTerm(List<string> terms, StringBuilder term)
        {
            var s = term.ToString().Trim();
            if (s.Length > 0)
                terms.Add(s);
            term.Clear();
        }
    }
}
