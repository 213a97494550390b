/*
 * Tests CSV escaping and parsing as a round trip, and how player names are shortened only as far
 * as needed to tell players apart.
 */
using Schleifchenturnier.Wpf;

namespace Schleifchenturnier.Tests;

public class RuleTests
{
    [Fact]
    public void CsvUtility_QuotesOnlyWhereNeededAndParsesItBack()
    {
        Assert.Equal("Anna", CsvUtility.Escape("Anna"));
        Assert.Equal(string.Empty, CsvUtility.Escape(null!));
        // A field containing a quote or a semicolon is wrapped in quotes, with inner quotes
        // doubled.
        Assert.Equal("\"TV \"\"Blau\"\"; Weiß\"", CsvUtility.Escape("TV \"Blau\"; Weiß"));

        string line = string.Join(";", new[] { "1", "TV \"Blau\"; Weiß", "" }.Select(CsvUtility.Escape));

        Assert.Equal(new[] { "1", "TV \"Blau\"; Weiß", "" }, CsvUtility.ParseLine(line));
        // An empty line parses to one empty field, not to none.
        Assert.Equal(new[] { "" }, CsvUtility.ParseLine(""));
    }

    [Fact]
    public void SpielerNames_ShortenTheLastNameOnlyAsFarAsNeeded()
    {
        // Players 1 and 5 share first and last name. Player 2 differs from them only by first-name
        // case and a trailing space. Player 6 has no last name.
        var turnier = new Turnier
        {
            Spieler = new[]
            {
                new Spieler { Nummer = 1, Vorname = "Anna", Nachname = "Bauer" },
                new Spieler { Nummer = 2, Vorname = "anna ", Nachname = "Berg" },
                new Spieler { Nummer = 3, Vorname = "Max", Nachname = "Muster" },
                new Spieler { Nummer = 4, Vorname = "", Nachname = "Ohnevorname" },
                new Spieler { Nummer = 5, Vorname = "Anna", Nachname = "Bauer" },
                new Spieler { Nummer = 6, Vorname = "Anna" }
            }
        };

        // SpielerName uses one last-name letter even when names collide, and the first name alone
        // when there is no last name.
        Assert.Equal("Anna B.", turnier.SpielerName(1));
        Assert.Equal("Anna", turnier.SpielerName(6));

        // "anna " counts as the same first name as "Anna", so Berg needs two letters to differ
        // from Bauer. Player 1 collides fully with player 5 and gets the whole last name plus a
        // period. A unique first name stands alone, an empty one gives the last name, and an
        // unknown number gives a placeholder.
        Assert.Equal("anna Be.", turnier.SpielerKurzname(2));
        Assert.Equal("Anna Bauer.", turnier.SpielerKurzname(1));
        Assert.Equal("Max", turnier.SpielerKurzname(3));
        Assert.Equal("Ohnevorname", turnier.SpielerKurzname(4));
        Assert.Equal("Spieler 99", turnier.SpielerKurzname(99));
    }
}
