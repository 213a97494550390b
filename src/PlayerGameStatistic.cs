namespace Schleifchenturnier.Wpf;

/// <summary>
/// Anzeigebasis für ein gespieltes Spiel eines Spielers.
/// </summary>
public sealed class PlayerGameStatistic
{
    /// <summary>
    /// Liefert die Rundennummer.
    /// </summary>
    public int Runde { get; init; }

    /// <summary>
    /// Liefert die Spielfeldnummer.
    /// </summary>
    public int Spielfeld { get; init; }

    /// <summary>
    /// Liefert den eigenen Partner.
    /// </summary>
    public string Partner { get; init; } = string.Empty;

    /// <summary>
    /// Liefert die Gegnerpaarung.
    /// </summary>
    public string Gegner { get; init; } = string.Empty;

    /// <summary>
    /// Liefert die eigenen Punkte.
    /// </summary>
    public int EigenePunkte { get; init; }

    /// <summary>
    /// Liefert die gegnerischen Punkte.
    /// </summary>
    public int GegnerPunkte { get; init; }

    /// <summary>
    /// Liefert den Status des Spiels.
    /// </summary>
    public string Status { get; init; } = "Offen";

    /// <summary>
    /// Liefert das formatierte Ergebnis.
    /// </summary>
    public string Ergebnis => $"{EigenePunkte} : {GegnerPunkte}";

    /// <summary>
    /// Liefert die Wertung aus Sicht des Spielers.
    /// </summary>
    public string Wertung
    {
        get
        {
            // This outcome is derived from the points alone. Equal points, including 0 : 0, count
            // as a draw.
            if (EigenePunkte > GegnerPunkte)
            {
                return "Sieg";
            }

            if (EigenePunkte < GegnerPunkte)
            {
                return "Niederlage";
            }

            return "Unentschieden";
        }
    }
}
