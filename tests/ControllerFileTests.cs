/*
 * Checks the files Controller writes (round and result HTML, round CSV, ranking HTML, saved JSON)
 * by reading them back under their fixed relative names. Every test instance switches the
 * process's working folder to its own temporary folder and restores and deletes it in Dispose. The
 * constructor prepares a 10-player, 2-court tournament with two players named Anna, one blocked
 * player and the mutual fixed pair 4 and 5. BookedRound gives tests a finished, processed first
 * round.
 */
using System.Text.Json;
using static Schleifchenturnier.Tests.TestTurnier;

namespace Schleifchenturnier.Tests;

/// <summary>
/// These calls write into the working folder, so each test runs in a temporary one.
/// </summary>
public sealed class ControllerFileTests : IDisposable
{
    /// <summary>
    /// Captured during field initialization, before the constructor changes the working folder, so
    /// Dispose can restore it.
    /// </summary>
    private readonly string _previousDirectory = Environment.CurrentDirectory;
    private readonly string _folder = Directory.CreateTempSubdirectory("schleifchen-tests-").FullName;
    private readonly Turnier _turnier = Create(count: 10, spielfelder: 2);

    public ControllerFileTests()
    {
        Environment.CurrentDirectory = _folder;
        // Players at index 0 and 1 are numbers 1 and 2; both are named Anna. Number 1 keeps
        // "Nachname1", so the ranking must show number 2 as "Anna B.".
        _turnier.Spieler[0].Vorname = "Anna";
        _turnier.Spieler[1].Vorname = "Anna";
        _turnier.Spieler[1].Nachname = "Berg";
        // Index 2 is player number 3, expected as "Vorname3*" in the ranking.
        _turnier.Spieler[2].Blockiert = true;
        // FesterPartner holds player numbers, not indexes: players 4 and 5 name each other.
        _turnier.Spieler[3].FesterPartner = 5;
        _turnier.Spieler[4].FesterPartner = 4;
    }

    public void Dispose()
    {
        Environment.CurrentDirectory = _previousDirectory;
        // The recursive delete removes every file the test wrote.
        Directory.Delete(_folder, recursive: true);
    }

    /// <summary>
    /// Calculates round 1, scores its first game 21:17, marks the round finished and books it with
    /// Process. It returns the round so tests can compare against its games.
    /// </summary>
    private Runde BookedRound()
    {
        Runde runde = Controller.Calc(_turnier).Runde!;
        runde.Spiele[0].Punkte1 = 21;
        runde.Spiele[0].Punkte2 = 17;
        runde.Fertig = true;
        Controller.Process(_turnier);
        return runde;
    }

    [Fact]
    public void RundeHtml_PrintsTheCurrentRoundsGames()
    {
        // Calc must run first, because RundeHtml prints the current round.
        Runde runde = Controller.Calc(_turnier).Runde!;

        Controller.RundeHtml(_turnier);

        string html = File.ReadAllText("Runde_1.html");
        Assert.Contains("<h1>Runde 1</h1>", html);
        Spiel spiel = runde.Spiele[1];
        // The second game is court 2: its row starts with the court number, then the team names
        // joined by " / ", on separate lines.
        Assert.Contains($"<td>2</td>{Environment.NewLine}<td>{_turnier.SpielerName(spiel.Spieler1)} / {_turnier.SpielerName(spiel.Partner1)}</td>", html);
    }

    [Fact]
    public void RundenHtml_ShowsScoresOfBookedRoundsOnly()
    {
        BookedRound();
        // Opens round 2 with no scores yet.
        Runde offen = Controller.Calc(_turnier).Runde!;

        Controller.RundenHtml(_turnier);

        string html = File.ReadAllText("Ergebnisse.html");
        Assert.Contains("<h1>Runde 2</h1>", html);
        Assert.Contains("<td>21 : 17</td>", html);
        // The unscored second game of the booked round shows 0 : 0, while games of the open round
        // show blank scores. Splitting on the blank cell gives one piece more than its count.
        Assert.Contains("<td>0 : 0</td>", html);
        Assert.Equal(offen.Spiele.Count, html.Split("<td> : </td>").Length - 1);
    }

    [Fact]
    public void RundeCsv_WritesTheCurrentRoundIntoAFileOfItsNumber()
    {
        Runde runde = BookedRound();

        Controller.RundeCsv(_turnier);

        string[] lines = File.ReadAllLines("Schleifchenturnier-Runde-1.csv");
        // One header line plus one line per game. The expected row is the four names, both scores,
        // then 1 and a trailing separator.
        Assert.Equal(1 + runde.Spiele.Count, lines.Length);
        Spiel spiel = runde.Spiele[0];
        Assert.Equal(
            $"{_turnier.SpielerName(spiel.Spieler1)};{_turnier.SpielerName(spiel.Partner1)};{_turnier.SpielerName(spiel.Spieler2)};{_turnier.SpielerName(spiel.Partner2)};21;17;1;",
            lines[1]);
    }

    [Fact]
    public void TurnierHtml_ListsPlayersWithBlockMarkAndFixedPartnerFirst()
    {
        // The blocked mark is already shown before any round is booked.
        Controller.TurnierHtml(_turnier);
        Assert.Contains("<td>Vorname3*</td>", File.ReadAllText("Schleifchenturnier-Rangliste.html"));

        BookedRound();

        Controller.TurnierHtml(_turnier);

        string html = File.ReadAllText("Schleifchenturnier-Rangliste.html");
        Assert.Contains("<td>Vorname3*</td>", html);
        Assert.Contains("<td>Anna B.</td>", html);
        // Exactly one table row names player 4. In it, fixed partner 5 comes first in bold,
        // followed by a comma and a non-breaking space, and appears only once.
        string zeile = Assert.Single(html.Split("<tr>"), row => row.Contains("<td>Vorname4</td>"));
        Assert.Contains("<td><strong>Vorname5</strong>,&nbsp;", zeile);
        Assert.Single(zeile.Split("Vorname5").Skip(1));
    }

    [Fact]
    public void Save_WritesATournamentThatLoadsAgain()
    {
        Runde runde = BookedRound();

        Controller.Save(_turnier);

        // Round-trips the saved file through System.Text.Json and compares number, points and
        // fixed partner per player, in order.
        Turnier geladen = JsonSerializer.Deserialize<Turnier>(File.ReadAllText("Schleifchenturnier.json"))!;
        Assert.Equal(_turnier.Spieler.Select(s => (s.Nummer, s.Punkte, s.FesterPartner)), geladen.Spieler.Select(s => (s.Nummer, s.Punkte, s.FesterPartner)));
        Assert.Equal(runde.Spiele[0].Punkte1, geladen.Runden[0].Spiele[0].Punkte1);
        Assert.True(geladen.Runden[0].Verarbeitet);
        Assert.Equal(Paarungsmodus.FreiePaarung, geladen.Paarungsmodus);
    }
}
