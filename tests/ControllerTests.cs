/*
 * Tests Controller's round logic on small tournaments built by TestTurnier: calculating rounds
 * (Calc and CalcOld), booking them with Process, ranking, reopening, deleting an open round and
 * rebuilding the history from the stored games. Several tests call Calc repeatedly or Process
 * twice to pin down what a repeated call must and must not change. None of these tests write
 * files.
 */
using Schleifchenturnier.Wpf;
using static Schleifchenturnier.Tests.TestTurnier;

namespace Schleifchenturnier.Tests;

public class ControllerTests
{
    [Fact]
    public void Calc_FillsTheCourtsWithEveryPlayerAtMostOnce()
    {
        Turnier turnier = Create(count: 18, spielfelder: 3);
        var log = new List<CalculationLogEntry>();

        // The log callback must receive exactly the entries that end up in result.LogEntries, in
        // the same order, with a success entry last.
        CalculationResult result = Controller.Calc(turnier, log.Add);

        Assert.Equal(1, turnier.Runde);
        Runde runde = Assert.Single(turnier.Runden);
        Assert.Same(runde, result.Runde);
        // 18 players on 3 courts give 3 games of 4, so 12 slots. 12 distinct numbers prove no
        // player is placed twice, and 6 sit out.
        Assert.Equal(3, runde.Spiele.Count);
        Assert.True(result.Vollständig);
        Assert.False(runde.Fertig);
        Assert.NotNull(runde.Startzeit);
        int[] eingeplant = runde.Spiele.SelectMany(Players).ToArray();
        Assert.Equal(12, eingeplant.Distinct().Count());
        Assert.Equal(result.LogEntries, log);
        Assert.Equal(CalculationLogLevel.Success, log[^1].Level);
    }

    [Theory]
    [InlineData(Paarungsmodus.ErwachseneJugendliche)]
    [InlineData(Paarungsmodus.GemischteDoppel)]
    [InlineData(Paarungsmodus.Vereinsgemischt)]
    public void Calc_KeepsThePairingModesStrictRuleWhileItCan(Paarungsmodus modus)
    {
        // Even-numbered players are youth, female and club 1; odd ones are the opposite. With 4 of
        // each, every mode's rule can be met by teaming an even with an odd number.
        Turnier turnier = Create(count: 8, spielfelder: 2, modus);
        foreach (Spieler spieler in turnier.Spieler)
        {
            bool gruppeA = spieler.Nummer % 2 == 0;
            spieler.Jugendlicher = gruppeA;
            spieler.Geschlecht = gruppeA ? Geschlecht.Weiblich : Geschlecht.Maennlich;
            spieler.VereinNummer = gruppeA ? 1 : 2;
        }

        Runde runde = Controller.Calc(turnier).Runde!;

        Assert.Equal(2, runde.Spiele.Count);
        foreach ((int a, int b) in runde.Spiele.SelectMany(Teams))
        {
            // Team members must differ in parity, which means they come from different groups.
            Assert.NotEqual(a % 2, b % 2);
        }
    }

    [Fact]
    public void Calc_TeamsFixedPartnersTogether()
    {
        Turnier turnier = Create(count: 8, spielfelder: 2);
        // Indexes 2 and 5 are players 3 and 6, named as each other's fixed partner. The team may
        // appear in either order.
        turnier.Spieler[2].FesterPartner = 6;
        turnier.Spieler[5].FesterPartner = 3;

        Runde runde = Controller.Calc(turnier).Runde!;

        Assert.Contains(runde.Spiele.SelectMany(Teams), team => team == (3, 6) || team == (6, 3));
    }

    [Fact]
    public void Calc_WithFewerThanFourPlayersWarnsAndMakesNoGame()
    {
        Turnier turnier = Create(count: 3, spielfelder: 2);

        CalculationResult result = Controller.Calc(turnier);

        // A round is still created but holds no games, and it is marked incomplete.
        Assert.Empty(result.Runde!.Spiele);
        Assert.False(result.Vollständig);
        Assert.Contains(result.LogEntries, entry =>
            entry.Level == CalculationLogLevel.Warning && entry.Nachricht.Contains("mindestens vier Spieler"));
    }

    [Fact]
    public void Calc_DoesNotRepeatPartnersOfEarlierRounds()
    {
        Turnier turnier = Create(count: 8, spielfelder: 2);
        // With 8 players on 2 courts everyone plays in both rounds. Teams are stored as (smaller,
        // larger) so that (3,6) and (6,3) compare equal in the intersection.
        Runde ersteRunde = Controller.Calc(turnier).Runde!;

        Runde zweiteRunde = Controller.Calc(turnier).Runde!;

        var erstePartner = ersteRunde.Spiele.SelectMany(Teams).Select(team => (Math.Min(team.Item1, team.Item2), Math.Max(team.Item1, team.Item2)));
        var zweitePartner = zweiteRunde.Spiele.SelectMany(Teams).Select(team => (Math.Min(team.Item1, team.Item2), Math.Max(team.Item1, team.Item2)));
        Assert.Equal(2, zweiteRunde.Spiele.Count);
        Assert.Empty(erstePartner.Intersect(zweitePartner));
    }

    [Fact]
    public void FinishingARound_GivesWinnersAPointAndDensePlaces()
    {
        // 10 players on 2 courts: 8 play and 2 sit out. Game 0 is won 21:15 by team 1; the 21:21
        // tie in game 1 gives nobody a point.
        Turnier turnier = Create(count: 10, spielfelder: 2);
        Runde runde = Controller.Calc(turnier).Runde!;
        runde.Spiele[0].Punkte1 = 21;
        runde.Spiele[0].Punkte2 = 15;
        runde.Spiele[1].Punkte1 = 21;
        runde.Spiele[1].Punkte2 = 21;
        runde.Fertig = true;

        Controller.Process(turnier);
        Controller.RecalculateRanking(turnier);

        Assert.True(runde.Verarbeitet);
        int[] sieger = { runde.Spiele[0].Spieler1, runde.Spiele[0].Partner1 };
        foreach (Spieler spieler in turnier.Spieler)
        {
            bool hatGespielt = runde.Spiele.SelectMany(Players).Contains(spieler.Nummer);
            // Ergebnisse counts games played, so the two players who sat out have 0.
            Assert.Equal(hatGespielt ? 1 : 0, spieler.Ergebnisse);
            Assert.Equal(sieger.Contains(spieler.Nummer) ? 1 : 0, spieler.Punkte);
            // Places are dense: the two winners share place 1 and all others, including those who
            // sat out, share place 2 rather than 3.
            Assert.Equal(sieger.Contains(spieler.Nummer) ? 1 : 2, spieler.Position);
        }
        // Ranking reorders turnier.Spieler, so the winners come first.
        Assert.Equal(sieger.OrderBy(n => n), turnier.Spieler.Take(2).Select(s => s.Nummer).OrderBy(n => n));

        // A second Process books nothing twice.
        Controller.Process(turnier);
        // Still one point for each of the two winners.
        Assert.Equal(2, turnier.Spieler.Sum(spieler => spieler.Punkte));
    }

    [Fact]
    public void ReopenRound_TakesItsPointsOutOfTheTotals()
    {
        Turnier turnier = Create(count: 8, spielfelder: 2);
        Runde runde = Controller.Calc(turnier).Runde!;
        // Punkte1 stays 0, so team 2 wins 0:21 and its two players get a point that reopening must
        // remove.
        runde.Spiele[0].Punkte2 = 21;
        runde.Fertig = true;
        runde.Endzeit = DateTime.Now;
        Controller.Process(turnier);

        Controller.ReopenRound(turnier, runde);
        Controller.RecalculateRanking(turnier);

        Assert.False(runde.Fertig);
        Assert.False(runde.Verarbeitet);
        Assert.Null(runde.Endzeit);
        Assert.All(turnier.Spieler, spieler =>
        {
            Assert.Equal(0, spieler.Punkte);
            Assert.Equal(0, spieler.Ergebnisse);
            // With all points back to 0, every player ties for place 1.
            Assert.Equal(1, spieler.Position);
        });
    }

    [Fact]
    public void DeleteOpenRound_RemovesTheRoundAndItsHistory_ButRefusesABookedOne()
    {
        Turnier turnier = Create(count: 8, spielfelder: 2);
        // The first round is finished without scores and processed; then a second, open round is
        // calculated.
        Runde gebucht = Controller.Calc(turnier).Runde!;
        gebucht.Fertig = true;
        Controller.Process(turnier);
        Runde offen = Controller.Calc(turnier).Runde!;

        // Both a booked round and a round that is not part of the tournament are refused.
        Assert.Throws<InvalidOperationException>(() => Controller.DeleteOpenRound(turnier, gebucht));
        Assert.Throws<InvalidOperationException>(() => Controller.DeleteOpenRound(turnier, new Runde()));

        Controller.DeleteOpenRound(turnier, offen);

        // The round counter goes back to 1. The history of round 1 remains: one game, one partner
        // and two opponents for each of the 8 players.
        Assert.Equal(1, turnier.Runde);
        Assert.Same(gebucht, Assert.Single(turnier.Runden));
        Assert.All(turnier.Spieler, spieler =>
        {
            Assert.Equal(1, spieler.Spiele);
            Assert.Single(spieler.Partner);
            Assert.Equal(2, spieler.Gegner.Length);
        });
    }

    [Fact]
    public void RebuildTournamentHistory_FollowsAChangedPairing()
    {
        // 9 players on 2 courts leave exactly one player out, found by having played no game.
        Turnier turnier = Create(count: 9, spielfelder: 2);
        Spiel spiel = Controller.Calc(turnier).Runde!.Spiele[0];
        int frei = turnier.Spieler.Single(spieler => spieler.Spiele == 0).Nummer;
        int ersetzt = spiel.Partner1;

        // Replacing a partner in a stored game and rebuilding must move the game, partner and
        // opponent entries from the replaced player to the new one, on both teams' sides.
        spiel.Partner1 = frei;
        Controller.RebuildTournamentHistory(turnier);

        Spieler neu = turnier.FindeSpieler(frei)!;
        Assert.Equal(0, turnier.FindeSpieler(ersetzt)!.Spiele);
        Assert.Empty(turnier.FindeSpieler(ersetzt)!.Partner);
        Assert.Equal(1, neu.Spiele);
        Assert.Equal(new[] { spiel.Spieler1 }, neu.Partner);
        Assert.Equal(new[] { spiel.Spieler2, spiel.Partner2 }, neu.Gegner);
        Assert.Contains(frei, turnier.FindeSpieler(spiel.Spieler2)!.Gegner);

        // A number with no player makes the rebuild throw.
        spiel.Spieler1 = 99;
        Assert.Throws<InvalidOperationException>(() => Controller.RebuildTournamentHistory(turnier));
    }

    [Fact]
    public void CalcOld_AddsARoundWithinTheCourts()
    {
        Turnier turnier = Create(count: 10, spielfelder: 2);
        var log = new List<CalculationLogEntry>();

        // 10 players on 2 courts: 8 distinct players fill both games.
        Controller.CalcOld(turnier, log.Add);

        Assert.Equal(1, turnier.Runde);
        Runde runde = Assert.Single(turnier.Runden);
        Assert.Equal(2, runde.Spiele.Count);
        Assert.Equal(8, runde.Spiele.SelectMany(Players).Distinct().Count());
        Assert.NotEmpty(log);
    }
}
