/*
 * Turns a small subset of Markdown into a WPF FlowDocument. CreateDocument normalises line endings
 * and walks the lines once with a shared index. It sends each line to one of these in turn: table,
 * code fence, image-right block, image, heading, bullet or plain paragraph. The table and
 * image-right branches move that index forward themselves. The open bullet list lives in
 * currentList until FinishList adds it when another block starts, on a blank line, or at the end.
 * AddInlineContent handles bold and code spans for every text-bearing element. Image paths resolve
 * against the help directory, and a missing file shows a red notice instead.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Colors = System.Windows.Media.Colors;
using FontFamily = System.Windows.Media.FontFamily;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using Image = System.Windows.Controls.Image;
using Size = System.Windows.Size;
using Stretch = System.Windows.Media.Stretch;
using TextWrapping = System.Windows.TextWrapping;

namespace Schleifchenturnier.Wpf;

public static class MarkdownHelpRenderer
{
    /// <summary>
    /// A null markdown string gives an empty document. With no helpDirectory, images resolve
    /// against a Help folder under the application base directory.
    /// </summary>
    public static FlowDocument CreateDocument(string markdown, string? helpDirectory = null)
    {
        helpDirectory ??= Path.Combine(AppContext.BaseDirectory, "Help");

        var document = new FlowDocument
        {
            FontFamily = new System.Windows.Media.FontFamily("Segoe UI"),
            FontSize = 14,
            PagePadding = new Thickness(24),
            LineHeight = 21
        };

        // CRLF is replaced before lone CR, so "a\r\nb\rc" yields three lines rather than an extra
        // empty one.
        var lines = (markdown ?? string.Empty)
            .Replace("\r\n", "\n")
            .Replace('\r', '\n')
            .Split('\n');

        // inCode tracks whether a fence is open. code holds the raw lines inside it. currentList
        // is the bullet list not yet added to the document.
        var inCode = false;
        var code = new List<string>();
        List? currentList = null;
        for (var index = 0; index < lines.Length; index++)
        {
            var line = lines[index];
            var trimmed = line.TrimEnd();

            // Tables are checked before code fences, but never inside an open fence, where a pipe
            // line stays code.
            if (!inCode && trimmed.Contains("|") && index + 1 < lines.Length && IsTableSeparator(lines[index + 1]))
            {
                FinishList(document, ref currentList);
                var headers = ParseTableRow(trimmed);
                var rows = new List<string[]>();
                // Skips the header and separator lines, then gathers rows until a blank line or a
                // line without a pipe. The decrement undoes the outer loop's increment so the
                // stopping line is handled normally. Example: header at 5, separator at 6, rows
                // 7–8, blank at 9: the inner loop stops at 9, drops to 8, and the outer loop
                // resumes at 9.
                index += 2;
                for (; index < lines.Length && !string.IsNullOrWhiteSpace(lines[index]) && lines[index].Contains("|"); index++)
                    rows.Add(ParseTableRow(lines[index]));
                index--;
                document.Blocks.Add(CreateTable(headers, rows));
                continue;
            }

            // Leading spaces and any text after the backticks are ignored, so a fence such as
            // ```csharp opens a block just like a bare one.
            if (trimmed.TrimStart().StartsWith("```", StringComparison.Ordinal))
            {
                if (!inCode)
                {
                    FinishList(document, ref currentList);
                    inCode = true;
                    code.Clear();
                }
                else
                {
                    AddCodeBlock(document, code);
                    inCode = false;
                    code.Clear();
                }

                continue;
            }

            if (inCode)
            {
                // Code keeps the untrimmed line, so indentation and trailing spaces survive,
                // unlike every other branch, which works on trimmed.
                code.Add(line);
                continue;
            }

            if (string.IsNullOrWhiteSpace(trimmed))
            {
                // A blank line closes the list, so two bullet groups separated by a blank line
                // become two separate lists.
                FinishList(document, ref currentList);
                continue;
            }

            var imageRightMatch = ImageRightStartRegex.Match(trimmed.Trim());
            if (imageRightMatch.Success)
            {
                FinishList(document, ref currentList);
                var imagePath = imageRightMatch.Groups["path"].Value.Trim();
                // 200 is the default width. Because the regex allows only digits, the width group
                // is a plain integer such as "300".
                var imageWidth = 200.0;
                if (imageRightMatch.Groups["width"].Success)
                    _ = double.TryParse(imageRightMatch.Groups["width"].Value, out imageWidth);

                var textLines = new List<string>();
                // Every line up to one that is exactly ":::" after trimming becomes side text. The
                // outer loop's increment then steps past the closing marker. Without a marker, all
                // remaining lines are taken and the outer loop ends.
                index++;
                for (; index < lines.Length && !string.Equals(lines[index].Trim(), ":::", StringComparison.Ordinal); index++)
                    textLines.Add(lines[index]);

                document.Blocks.Add(CreateImageRightBlock(textLines, imagePath, imageWidth, helpDirectory));
                continue;
            }

            // CreateImageBlock returns null for non-image lines, so this call doubles as the image
            // test.
            var imageBlock = CreateImageBlock(trimmed, helpDirectory);
            if (imageBlock is not null)
            {
                FinishList(document, ref currentList);
                document.Blocks.Add(imageBlock);
            }
            else if (trimmed.StartsWith("# "))
            {
                FinishList(document, ref currentList);
                document.Blocks.Add(CreateHeading(trimmed[2..], 28, new Thickness(0, 0, 0, 16)));
            }
            else if (trimmed.StartsWith("## "))
            {
                FinishList(document, ref currentList);
                document.Blocks.Add(CreateHeading(trimmed[3..], 21, new Thickness(0, 18, 0, 8)));
            }
            else if (trimmed.StartsWith("### "))
            {
                FinishList(document, ref currentList);
                document.Blocks.Add(CreateHeading(trimmed[4..], 17, new Thickness(0, 14, 0, 6)));
            }
            else if (trimmed.StartsWith("- ") || trimmed.StartsWith("* "))
            {
                // The list is created on the first bullet, and later bullets join it. Only the end
                // of the line is trimmed, so an indented "  - x" does not match and becomes a
                // paragraph.
                currentList ??= new List { MarkerStyle = TextMarkerStyle.Disc, Margin = new Thickness(20, 4, 0, 8) };
                var paragraph = new Paragraph { Margin = new Thickness(0, 2, 0, 2) };
                AddInlineContent(paragraph, trimmed[2..]);
                currentList.ListItems.Add(new ListItem(paragraph));
            }
            else
            {
                // Each remaining line is its own paragraph; consecutive text lines are not joined.
                FinishList(document, ref currentList);
                var paragraph = new Paragraph { Margin = new Thickness(0, 3, 0, 9) };
                AddInlineContent(paragraph, trimmed);
                document.Blocks.Add(paragraph);
            }
        }

        // An unclosed fence at the end still emits its lines if it collected any.
        if (inCode && code.Count > 0)
            AddCodeBlock(document, code);

        FinishList(document, ref currentList);

        return document;
    }

    /// <summary>
    /// Headings go through AddInlineContent, so bold and code spans work in them too.
    /// </summary>
    private static Paragraph CreateHeading(string text, double fontSize, Thickness margin)
    {
        var paragraph = new Paragraph
        {
            FontSize = fontSize,
            FontWeight = FontWeights.SemiBold,
            Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(23, 74, 126)),
            Margin = margin
        };
        AddInlineContent(paragraph, text);
        return paragraph;
    }

    private static void AddCodeBlock(FlowDocument document, IEnumerable<string> lines)
    {
        var paragraph = new Paragraph
        {
            FontFamily = new System.Windows.Media.FontFamily("Consolas"),
            FontSize = 13,
            Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(244, 246, 248)),
            BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(215, 220, 225)),
            BorderThickness = new Thickness(1),
            Padding = new Thickness(12),
            Margin = new Thickness(0, 6, 0, 12)
        };
        // All lines become one Run joined with Environment.NewLine. A fence pair with nothing
        // inside still yields an empty bordered box.
        paragraph.Inlines.Add(new Run(string.Join(Environment.NewLine, lines)));
        document.Blocks.Add(paragraph);
    }

    /// <summary>
    /// Taking the list by ref lets FinishList clear the caller's variable, so the same list is
    /// never added twice.
    /// </summary>
    private static void FinishList(FlowDocument document, ref List? currentList)
    {
        if (currentList is null)
            return;

        document.Blocks.Add(currentList);
        currentList = null;
    }

    private static void AddInlineContent(Paragraph paragraph, string text)
    {
        var pos = 0;
        // The combined pattern finds bold and code spans from left to right, and the text between
        // matches is added as plain runs. Example: "Press **Save** then `F5`" gives "Press ", bold
        // "Save", " then ", and code "F5". Spans do not nest, and an unmatched "**" stays literal.
        foreach (Match match in Regex.Matches(text, @"(\*\*.+?\*\*|`[^`]+`)"))
        {
            if (match.Index > pos)
                paragraph.Inlines.Add(new Run(text[pos..match.Index]));

            var value = match.Value;
            if (BoldRegex.IsMatch(value))
            {
                var content = value[2..^2];
                paragraph.Inlines.Add(new Bold(new Run(content)));
            }
            else if (InlineCodeRegex.IsMatch(value))
            {
                var content = value[1..^1];
                paragraph.Inlines.Add(new Run(content)
                {
                    FontFamily = new System.Windows.Media.FontFamily("Consolas"),
                    Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(242, 242, 242))
                });
            }

            // pos moves past each match, so the text after the last match is added below.
            pos = match.Index + match.Length;
        }

        if (pos < text.Length)
            paragraph.Inlines.Add(new Run(text[pos..]));
    }

    /// <summary>
    /// After outer pipes are stripped, every cell must be three or more dashes, optionally with a
    /// colon on either side, as in "|:---|---:|". The colons are removed for the check and not used
    /// for alignment.
    /// </summary>
    private static bool IsTableSeparator(string line)
    {
        if (string.IsNullOrWhiteSpace(line))
            return false;
        var cells = line.Trim().Trim('|').Split('|');
        if (cells.Length == 0)
            return false;
        return cells.All(cell =>
        {
            var value = cell.Trim();
            if (value.StartsWith(":"))
                value = value[1..];
            if (value.EndsWith(":"))
                value = value[..^1];
            return value.Length >= 3 && value.All(character => character == '-');
        });
    }

    /// <summary>
    /// Every pipe splits a cell, including one inside a code span.
    /// </summary>
    private static string[] ParseTableRow(string line) =>
        line.Trim().Trim('|').Split('|').Select(cell => cell.Trim()).ToArray();

    private static System.Windows.Documents.Table CreateTable(string[] headers, IReadOnlyList<string[]> rows)
    {
        var table = new System.Windows.Documents.Table
        {
            CellSpacing = 0,
            Margin = new Thickness(0, 8, 0, 14),
            BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(205, 210, 215)),
            BorderThickness = new Thickness(1)
        };

        // The column count comes from the header. Surplus row cells are dropped, and short rows
        // are padded with empty cells.
        for (var index = 0; index < headers.Length; index++)
            table.Columns.Add(new TableColumn());

        var group = new TableRowGroup();
        table.RowGroups.Add(group);

        // The same tint is set on the header row and on each header cell.
        var headerRow = new TableRow
        {
            Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(238, 243, 248)),
            FontWeight = FontWeights.SemiBold
        };

        foreach (var header in headers)
            headerRow.Cells.Add(CreateTableCell(header, isHeader: true));
        group.Rows.Add(headerRow);

        foreach (var rowValues in rows)
        {
            var row = new TableRow();
            for (var column = 0; column < headers.Length; column++)
            {
                var value = column < rowValues.Length ? rowValues[column] : string.Empty;
                row.Cells.Add(CreateTableCell(value, isHeader: false));
            }
            group.Rows.Add(row);
        }

        return table;
    }

    private static TableCell CreateTableCell(string text, bool isHeader)
    {
        var paragraph = new Paragraph { Margin = new Thickness(0) };
        AddInlineContent(paragraph, text);
        // Each cell draws only its right and bottom border. Together with the table's outer border
        // this forms the grid lines.
        return new TableCell(paragraph)
        {
            Padding = new Thickness(10, 7, 10, 7),
            Background = isHeader ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(238, 243, 248)) : System.Windows.Media.Brushes.White,
            BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(215, 220, 225)),
            BorderThickness = new Thickness(0, 0, 1, 1)
        };
    }

    private static Block? CreateImageBlock(string line, string helpDirectory)
    {
        // The trimmed line must be exactly "![alt](path)", optionally followed by "{options}".
        // Forward slashes in the path become the platform separator, and the full path is
        // normalised.
        var match = ImageRegex.Match(line.Trim());
        if (!match.Success)
            return null;

        var relativePath = match.Groups["path"].Value.Trim();
        var altText = match.Groups["alt"].Value.Trim();
        var options = match.Groups["options"].Value.Trim();
        var imagePath = Path.GetFullPath(Path.Combine(helpDirectory, relativePath.Replace('/', Path.DirectorySeparatorChar)));

        if (!File.Exists(imagePath))
            return new Paragraph(new Run("Bild nicht gefunden: " + relativePath))
            {
                Foreground = System.Windows.Media.Brushes.DarkRed,
                Margin = new Thickness(0, 8, 0, 12)
            };

        var bitmap = new BitmapImage();
        bitmap.BeginInit();
        // With OnLoad the bitmap is read fully at EndInit, so the file is not held open. Freeze
        // makes it unmodifiable and usable across threads.
        bitmap.CacheOption = BitmapCacheOption.OnLoad;
        bitmap.UriSource = new Uri(imagePath, UriKind.Absolute);
        bitmap.EndInit();
        bitmap.Freeze();

        // Uniform keeps the aspect ratio and 900 caps the width. Left alignment is the default,
        // which ApplyImageOptions may override.
        var image = new Image
        {
            Source = bitmap,
            Stretch = Stretch.Uniform,
            MaxWidth = 900,
            HorizontalAlignment = HorizontalAlignment.Left
        };

        ApplyImageOptions(image, options);
        var container = new BlockUIContainer(image);
        container.Margin = new Thickness(0, 10, 0, 12);
        return container;
    }

    /// <summary>
    /// Places the text in a star-sized left column and the image in an auto-sized right column. The
    /// text goes into its own FlowDocument shown in a scroll viewer with scrollbars and toolbar
    /// turned off. Blank lines are skipped and every other line becomes a plain paragraph, so
    /// headings and bullets are not recognised here.
    /// </summary>
    private static Block CreateImageRightBlock(
        IReadOnlyList<string> textLines,
        string relativeImagePath,
        double imageWidth,
        string helpDirectory)
    {
        var imagePath = Path.GetFullPath(Path.Combine(helpDirectory, relativeImagePath.Replace('/', Path.DirectorySeparatorChar)));

        var innerDocument = new FlowDocument
        {
            FontFamily = new System.Windows.Media.FontFamily("Segoe UI"),
            FontSize = 14,
            PagePadding = new Thickness(0),
            LineHeight = 21
        };

        foreach (var line in textLines)
        {
            if (string.IsNullOrWhiteSpace(line))
                continue;

            var paragraph = new Paragraph { Margin = new Thickness(0, 3, 0, 9) };
            AddInlineContent(paragraph, line);
            innerDocument.Blocks.Add(paragraph);
        }

        var richText = new FlowDocumentScrollViewer
        {
            Document = innerDocument,
            VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            IsToolBarVisible = false,
            Background = System.Windows.Media.Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Padding = new Thickness(0)
        };

        FrameworkElement imageElement;
        if (File.Exists(imagePath))
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.UriSource = new Uri(imagePath, UriKind.Absolute);
            bitmap.EndInit();
            bitmap.Freeze();

            // Width and MaxHeight share the value, so the image fits a square box. With width=300
            // it is at most 300 by 300.
            imageElement = new Image
            {
                Source = bitmap,
                Width = imageWidth,
                MaxHeight = imageWidth,
                Stretch = Stretch.Uniform,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top
            };
        }
        else
        {
            imageElement = new System.Windows.Controls.TextBlock
            {
                Text = "Bild nicht gefunden: " + relativeImagePath,
                Foreground = System.Windows.Media.Brushes.DarkRed,
                TextWrapping = TextWrapping.Wrap
            };
        }

        var grid = new System.Windows.Controls.Grid
        {
            Margin = new Thickness(0, 8, 0, 16)
        };
        grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = GridLength.Auto });

        // The right margin keeps a 24-unit gap between the text and the image.
        richText.Margin = new Thickness(0, 0, 24, 0);
        System.Windows.Controls.Grid.SetColumn(richText, 0);
        System.Windows.Controls.Grid.SetColumn(imageElement, 1);

        grid.Children.Add(richText);
        grid.Children.Add(imageElement);

        return new BlockUIContainer(grid);
    }

    /// <summary>
    /// Options are split on spaces or semicolons and matched case-insensitively. Unknown words and
    /// non-positive or unparsable sizes are ignored, and a later option overrides an earlier one.
    /// Example: "{center width=400}" centres the image and sets its width to 400.
    /// </summary>
    private static void ApplyImageOptions(System.Windows.Controls.Image image, string options)
    {
        if (string.IsNullOrWhiteSpace(options))
            return;

        foreach (var rawOption in options.Split(new[] { ' ', ';' }, StringSplitOptions.RemoveEmptyEntries))
        {
            if (rawOption.Equals("center", StringComparison.OrdinalIgnoreCase))
                image.HorizontalAlignment = HorizontalAlignment.Center;
            else if (rawOption.Equals("right", StringComparison.OrdinalIgnoreCase))
                image.HorizontalAlignment = HorizontalAlignment.Right;
            else if (rawOption.StartsWith("width=", StringComparison.OrdinalIgnoreCase) &&
                     double.TryParse(rawOption["width=".Length..], out var width) &&
                     width > 0)
                image.Width = width;
            else if (rawOption.StartsWith("height=", StringComparison.OrdinalIgnoreCase) &&
                     double.TryParse(rawOption["height=".Length..], out var height) &&
                     height > 0)
                image.Height = height;
        }
    }

    private static readonly Regex BoldRegex = new(@"\*\*(.+?)\*\*", RegexOptions.Compiled);
    private static readonly Regex InlineCodeRegex = new(@"`([^`]+)`", RegexOptions.Compiled);
    private static readonly Regex ImageRegex = new(@"^!\[(?<alt>[^\]]*)\]\((?<path>[^)]+)\)(?:\{(?<options>[^}]*)\})?$", RegexOptions.Compiled);
    /// <summary>
    /// Case-insensitive. The path is a single non-whitespace token, so it cannot contain spaces;
    /// width is optional digits.
    /// </summary>
    private static readonly Regex ImageRightStartRegex = new(@"^:::image-right\s+(?<path>\S+)(?:\s+width=(?<width>\d+))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
}
