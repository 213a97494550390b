/*
 * Builds numbered test tournaments and flattens games into player numbers and teams for
 * assertions.
 */
namespace Schleifchenturnier.Tests;

internal static class TestTurnier
{
    /// <summary>
    /// A tournament with players numbered 1..count, named after their number.
    /// </summary>
    public static Turnier Create(int count, int spielfelder, Paarungsmodus modus = Paarungsmodus.FreiePaarung)
    {
        var turnier = new Turnier { Spielfelder = spielfelder, Paarungsmodus = modus };
        // The player at index i has number i + 1, an initial place equal to that number, and a
        // link back to the tournament.
        turnier.Spieler = Enumerable.Range(1, count)
            .Select(nummer => new Spieler
            {
                Nummer = nummer,
                Position = nummer,
                Vorname = "Vorname" + nummer,
                Nachname = "Nachname" + nummer,
                Turnier = turnier
            })
            .ToArray();
        return turnier;
    }

    /// <summary>
    /// Order: Spieler1, Partner1, Spieler2, Partner2.
    /// </summary>
    public static IEnumerable<int> Players(Spiel spiel) =>
        new[] { spiel.Spieler1, spiel.Partner1, spiel.Spieler2, spiel.Partner2 };

    /// <summary>
    /// Team 1 first, each team as (player, partner).
    /// </summary>
    public static IEnumerable<(int, int)> Teams(Spiel spiel) =>
        new[] { (spiel.Spieler1, spiel.Partner1), (spiel.Spieler2, spiel.Partner2) };
}
