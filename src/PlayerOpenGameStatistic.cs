namespace Schleifchenturnier.Wpf;

/// <summary>
/// Anzeigebasis für ein noch nicht verarbeitetes Spiel eines Spielers.
/// </summary>
public sealed class PlayerOpenGameStatistic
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
    /// Liefert den anzuzeigenden Status des offenen Spiels.
    /// </summary>
    public string Status { get; init; } = "Offen";

    /// <summary>
    /// Liefert die angezeigte Kurzbeschreibung des offenen Spiels.
    /// </summary>
    public string AnzeigeText => $"Runde {Runde}, Spielfeld {Spielfeld}";
}
