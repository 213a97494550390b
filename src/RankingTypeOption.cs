namespace Schleifchenturnier.Wpf;

/// <summary>
/// Wertungsarten der Rangliste.
/// </summary>
public enum RankingType
{
    Overall,
    Youth,
    Adults
}

/// <summary>
/// Anzeigedaten für eine Wertungsart.
/// </summary>
public sealed class RankingTypeOption
{
    /// <summary>
    /// Initialisiert eine neue Instanz von <see cref="RankingTypeOption"/>.
    /// </summary>
    /// <param name="value">Der konkrete Wertungstyp.</param>
    /// <param name="displayName">Der Anzeigename.</param>
    public RankingTypeOption(RankingType value, string displayName)
    {
        // The value is the ranking type behind the entry; the display name is only the text shown
        // for it.
        Value = value;
        DisplayName = displayName;
    }

    /// <summary>
    /// Liefert den zugehörigen Wertungstyp.
    /// </summary>
    public RankingType Value { get; }

    /// <summary>
    /// Liefert den Anzeigenamen.
    /// </summary>
    public string DisplayName { get; }
}
