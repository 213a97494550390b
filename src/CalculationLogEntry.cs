namespace Schleifchenturnier.Wpf;

public enum CalculationLogLevel
{
    Information,
    Success,
    Warning
}

/// <summary>
/// Ein fachlicher Eintrag im app-internen Programmprotokoll.
/// Title/Message/Level bleiben fuer die UI stabil, die strukturierten Felder
/// ermoeglichen Export und spaetere bessere Analyse einzelner Rechnungen.
/// </summary>
public sealed class CalculationLogEntry
{
    public DateTime Timestamp { get; init; } = DateTime.Now;

    /// <summary>
    /// Im aktuellen Schleifchen-Programm reicht ein Fachprotokoll.
    /// Level dient als Platzhalter fuer spaetere technische/tiefere Logs.
    /// </summary>
    public CalculationLogLevel Level { get; init; }

    /// <summary>
    /// Index/Nummer der Rechnung innerhalb der aktuellen Rundenberechnung.
    /// null bedeutet: keiner bestimmten Rechnung zugeordnet.
    /// </summary>
    public int? LaufNummer { get; init; }

    /// <summary>
    /// Alle Spieler, die an der Berechnung beteiligt wurden.
    /// </summary>
    public int Kandidaten { get; init; }

    public int NeueSpiele { get; init; }

    public int GesamtSpiele { get; init; }

    public bool StrictMode { get; init; }

    public bool AllowMehrfachGegner { get; init; }

    /// <summary>
    /// 24-hour time of day only, without the date.
    /// </summary>
    public string ZeitText => Timestamp.ToString("HH:mm:ss");

    public string Titel { get; init; } = string.Empty;

    public string Nachricht { get; init; } = string.Empty;
}
