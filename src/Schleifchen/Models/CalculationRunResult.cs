namespace Schleifchen.Models;

/// <summary>
/// All properties are init-only, so values are set once in an object initializer and stay fixed
/// afterwards.
/// </summary>
public sealed class CalculationRunResult
{
    public int     LaufNummer      { get; init; }
    /// <summary>
    /// Defaults to empty rather than null unless an initializer sets it otherwise.
    /// </summary>
    public string  Bezeichnung     { get; init; } = string.Empty;
    public string  Bedingung       { get; init; } = string.Empty;
    public bool    JugendregelAktiv { get; init; }
    public int     Kandidaten      { get; init; }
    public int     NeueSpiele      { get; init; }
    public bool    Ausgeführt      { get; init; }
}
