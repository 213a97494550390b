namespace Schleifchenturnier.Wpf;

/// <summary>
/// WPF-spezifische Anzeigewrapper-Klasse für Runden im Tabellenreiter.
/// </summary>
public sealed class RundeAnzeige
{
    /// <summary>
    /// Initialisiert eine neue Instanz der Klasse <see cref="RundeAnzeige"/>.
    /// </summary>
    /// <param name="nummer">Rundennummer.</param>
    /// <param name="runde">Zugehörige Runde.</param>
    public RundeAnzeige(int nummer, Runde runde)
    {
        // The number is passed in and not read from the Runde, so the caller decides the
        // numbering.
        Nummer = nummer;
        Runde = runde;
    }

    /// <summary>
    /// Liefert die Rundennummer.
    /// </summary>
    public int Nummer { get; }

    /// <summary>
    /// Liefert die referenzierte Runde.
    /// </summary>
    public Runde Runde { get; }

    /// <summary>
    /// Liefert den Anzeigetext der Rundennummer.
    /// </summary>
    public string AnzeigeText => $"Runde {Nummer}";

    /// <summary>
    /// Liefert den textuellen Status der Runde.
    /// </summary>
    public string StatusText
    {
        get
        {
            // Verarbeitet is checked before Fertig, so a round that is both shows as
            // "Verarbeitet".
            if (Runde.Verarbeitet)
            {
                return "Verarbeitet";
            }

            if (Runde.Fertig)
            {
                return "Fertig";
            }

            return "Offen";
        }
    }

    /// <summary>
    /// Liefert den formatierten Startzeitpunkt oder einen Platzhalter.
    /// </summary>
    public string StartzeitText
    {
        get
        {
            if (!Runde.Startzeit.HasValue)
            {
                // A missing start time shows a dash, so the table cell is never empty.
                return "–";
            }

            // The date format is fixed, day first. For example, "05.03.2024 14:30".
            return Runde.Startzeit.Value.ToString("dd.MM.yyyy HH:mm");
        }
    }

    /// <summary>
    /// Liefert den formatierten Endzeitpunkt oder einen Platzhalter.
    /// </summary>
    public string EndzeitText
    {
        get
        {
            if (!Runde.Endzeit.HasValue)
            {
                return "–";
            }

            return Runde.Endzeit.Value.ToString("dd.MM.yyyy HH:mm");
        }
    }

    /// <summary>
    /// Liefert die wenn möglich formatierte Dauer der Runde.
    /// </summary>
    public string DauerText => Runde.DauerText;
}
