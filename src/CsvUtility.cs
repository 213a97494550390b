/*
 * Provides semicolon-separated CSV quoting for export and a matching line splitter. Escape quotes
 * a field only when it contains a semicolon, quote or line break, doubling any inner quotes.
 * ParseLine reverses this for a single line.
 */
using System.Collections.Generic;
using System.Text;

namespace Schleifchenturnier.Wpf;

/// <summary>
/// Kleine CSV-Hilfsfunktion für den einfachen CSV-Export.
/// </summary>
public static class CsvUtility
{
    public static string Escape(string value)
    {
        string text = value ?? string.Empty;

        if (text.Contains(';') || text.Contains('"') || text.Contains('\r') || text.Contains('\n'))
        {
            return "\"" + text.Replace("\"", "\"\"") + "\"";
        }

        return text;
    }

    public static IReadOnlyList<string> ParseLine(string line)
    {
        var values = new List<string>();
        var current = new StringBuilder();
        bool insideQuotes = false;

        for (var i = 0; i < line.Length; i++)
        {
            char c = line[i];

            if (c == '"')
            {
                // Inside quotes, a doubled quote stands for one literal quote and the second
                // character is skipped; e.g. "a""b";c yields a"b and c.
                if (insideQuotes && i + 1 < line.Length && line[i + 1] == '"')
                {
                    current.Append('"');
                    i++;
                }
                else
                {
                    insideQuotes = !insideQuotes;
                }
            }
            else if (c == ';' && !insideQuotes)
            {
                values.Add(current.ToString());
                current.Clear();
            }
            else
            {
                current.Append(c);
            }
        }

        // The last field is added after the loop, so an empty line yields one empty field and a
        // trailing semicolon yields an empty last field.
        values.Add(current.ToString());
        return values;
    }
}
