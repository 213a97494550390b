/*
 * Holds the outcome of one round-calculation attempt: the generated round, its game count against
 * the maximum possible, and the attempt's log entries.
 */
namespace Schleifchenturnier.Wpf;

public sealed class CalculationResult
{
    public Runde? Runde { get; set; }

    public int AnzahlSpiele { get; set; }

    public int MaximaleAnzahlSpiele { get; set; }

    /// <summary>
    /// True once the game count reaches the maximum; with both at 0 the result already counts as
    /// complete.
    /// </summary>
    public bool Vollständig => AnzahlSpiele >= MaximaleAnzahlSpiele;

    /// <summary>
    /// Strukturierter Programmprotokoll-Beitrag dieses Versuchs.
    /// </summary>
    public List<CalculationLogEntry> LogEntries { get; } = new List<CalculationLogEntry>();
}
