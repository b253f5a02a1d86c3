/*
 * Converts between lists of strings and single delimited strings. The joining DelimitedText quotes
 * and escapes elements, and the splitting overload reads that format back with a small character
 * state machine; the one-argument overload fixes comma and double quote. Unshield splits on commas
 * using backslash escapes instead of quotes, and ParseSid turns text into a long, with 0 for
 * anything unparseable. The splitting methods are lazy iterators with their own buffers, while the
 * joiner uses the static Builder under a lock.
 */
namespace Intuit.LORVIVIO.QBPOSInterop
{
    public static class ParseUtils
    {
        /// <summary>
        /// The joining DelimitedText, ServiceDataCache and ServiceBindingList share this builder and
        /// lock on it, so concurrent calls cannot mix each other's partial items.
        /// </summary>
        public static readonly System.Text.StringBuilder Builder = new System.Text.StringBuilder();

        /// <summary>
        /// Returns text delimited by delimiterChar, with quotes around each text element
        /// that contains white space, the delimiter or the quote character.
        /// Use quote character to escape the quote character. For example, if the
        /// quote char is '"' then '""' within a text element will be treated
        /// as a single '"' character.
        /// </summary>
        public static string DelimitedText(System.Collections.Generic.IEnumerable<string> strings, System.Char delimiterChar, System.Char quoteChar)
        {
            // A null sequence gives null, while an empty sequence gives an empty string.
            if (strings == null) { return null; }

            lock (Builder)
            {
                // Clears whatever a previous caller left in the shared builder.
                Builder.Length = 0;

                foreach (string str in strings)
                {
                    // Null or empty elements are written as a pair of quote characters so they
                    // still count as an item, e.g. [a, ""] becomes a,"".
                    if (string.IsNullOrEmpty(str))
                    {
                        Builder.Append(quoteChar);
                        Builder.Append(quoteChar);
                    }
                    else
                    {
                        // determine if quotes are needed
                        bool quotesNeeded = false;
                        // Quoting is needed at the first whitespace, delimiter or quote character,
                        // and the scan stops there.
                        foreach (char chr in str)
                        {
                            quotesNeeded = char.IsWhiteSpace(chr);
                            if (quotesNeeded) { break; }
                            quotesNeeded = (chr == delimiterChar);
                            if (quotesNeeded) { break; }
                            quotesNeeded = (chr == quoteChar);
                            if (quotesNeeded) { break; }
                        }

                        if (quotesNeeded) { Builder.Append(quoteChar); }
                        foreach (char chr in str)
                        {
                            // Quote characters are doubled, so c"d with '"' is written as "c""d".
                            if (chr == quoteChar)
                            {
                                Builder.Append(quoteChar);
                            }

                            Builder.Append(chr);
                        }
                        if (quotesNeeded) { Builder.Append(quoteChar); }
                    }
                    // Every element is followed by the delimiter, and the final one is removed
                    // afterwards, so ["a b", "x"] becomes "a b",x.
                    Builder.Append(delimiterChar);
                }

                if (Builder.Length > 0) { Builder.Remove(Builder.Length - 1, 1); }

                return Builder.ToString();
            }
        }

        public static System.Collections.Generic.IEnumerable<string> DelimitedText(string str, System.Char delimiterChar, System.Char quoteChar)
        {
            if (!string.IsNullOrEmpty(str))
            {
                // This local builder shadows the static Builder, so each enumeration has its own
                // buffer, which lives across the yield returns.
                var Builder = new System.Text.StringBuilder();
                lock (Builder)
                {
                    Builder.Length = 0;
                    // beginItem stays true until a quote or non-whitespace character, so leading
                    // whitespace is skipped; inQuote marks an item opened by a quote; inItemQuote
                    // is set by a later quote and cleared by the next, so a "" pair adds one quote
                    // and a lone one acts as the closing quote.
                    bool beginItem = true;
                    bool inQuote = false;
                    bool inItemQuote = false;
                    // For example, "a b","c""d","" splits into a b, c"d and an empty string.
                    for (int pos = 0; pos < str.Length; pos++)
                    {
                        if (str[pos] == delimiterChar)
                        {
                            // A delimiter inside an open quoted item is kept as text.
                            if (inQuote && !inItemQuote)
                            {
                                Builder.Append(str[pos]);
                                continue;
                            }
                            // A stray quote in an unquoted item is only logged; the item still
                            // ends here.
                            if (!inQuote && inItemQuote)
                            {
                                System.Diagnostics.Trace.TraceWarning("Parse DelimitedText: unexpected quote: Pos {0}", pos);
                            }

                            // Consecutive delimiters give empty items, so a,,b yields a, "" and b.
                            var item = Builder.ToString();

                            Builder.Length = 0;
                            beginItem = true;
                            inQuote = false;
                            inItemQuote = false;

                            yield return item;
                        }
                        else if (str[pos] == quoteChar)
                        {
                            if (beginItem)
                            {
                                inQuote = true;
                                beginItem = false;
                            }
                            else
                            {
                                if (inItemQuote)
                                {
                                    Builder.Append(str[pos]);
                                }

                                inItemQuote = !inItemQuote;
                            }
                        }
                        else if (char.IsWhiteSpace(str[pos]))
                        {
                            // Whitespace is dropped at the start of an item and after a closing
                            // quote, but kept inside and at the end of an unquoted item.
                            if (!beginItem && !inItemQuote)
                            {
                                Builder.Append(str[pos]);
                            }
                        }
                        else
                        {
                            beginItem = false;
                            Builder.Append(str[pos]);
                            // Text after a closing quote is logged and kept, and the quote flag is
                            // reset.
                            if (inItemQuote)
                            {
                                System.Diagnostics.Trace.TraceWarning("Parse DelimitedText: unexpected quote: Pos {0}", pos);
                                inItemQuote = false;
                            }
                        }
                    }

                    // A trailing delimiter produces no empty final item: "a," yields only a.
                    if (Builder.Length > 0)
                    {
                        // last element
                        var item = Builder.ToString();
                        Builder.Length = 0;
                        yield return item;
                    }
                    else if (!beginItem && inQuote)
                    {
                        // A quoted empty last item still counts, so a,"" yields a and "".
                        yield return "";
                    }
                }
            }
        }

        public static System.Collections.Generic.IEnumerable<string> DelimitedText(string str)
        {
            return DelimitedText(str, ',', '"');
        }

        public static System.Collections.Generic.IEnumerable<string> Unshield(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                var Builder = new System.Text.StringBuilder();
                lock (Builder)
                {
                    Builder.Length = 0;
                    // backSlash marks a pending escape: \\ appends one backslash, \, appends a
                    // comma without splitting, and a backslash before any other character is
                    // dropped, so a\,b, c\\d yields a,b and c\d.
                    bool backSlash = false;
                    for (int pos = 0; pos < str.Length; pos++)
                    {
                        if (str[pos] == '\\')
                        {
                            if (backSlash)
                            {
                                Builder.Append(str[pos]);
                            }

                            backSlash = !backSlash;
                            continue;
                        }

                        if (str[pos] == ',')
                        {
                            if (!backSlash)
                            {
                                // Items are trimmed of surrounding whitespace when emitted.
                                var item = Builder.ToString().Trim();
                                Builder.Length = 0;
                                yield return item;
                                continue;
                            }

                            Builder.Append(str[pos]);
                            backSlash = false;
                            continue;
                        }

                        Builder.Append(str[pos]);
                        backSlash = false;
                    }

                    // Trimming happens after the length check, so "a, " yields a and an empty
                    // string, while "a," yields only a.
                    if (Builder.Length > 0)
                    {
                        // last element
                        var item = Builder.ToString().Trim();
                        yield return item;
                    }
                }
            }
        }

        public static long ParseSid(string value)
        {
            long sid;

            // Null, non-numeric or out-of-range text returns 0, the same result as a real "0".
            if (!long.TryParse(value, out sid)) { return 0;}

            return sid;
        }
    }
}
