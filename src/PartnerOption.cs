namespace Schleifchenturnier.Wpf;

/// <summary>
/// Anzeige- und Auswahldaten für einen möglichen festen Partner.
/// </summary>
public sealed class PartnerOption
{
    /// <summary>
    /// Initialisiert eine neue Instanz von <see cref="PartnerOption"/>.
    /// </summary>
    /// <param name="nummer">Die Nummer des Spielers.</param>
    /// <param name="name">Der Anzeigename des Spielers.</param>
    public PartnerOption(int nummer, string name)
    {
        // The number is what gets stored as FesterPartner; the name is only for display. 0 means
        // no fixed partner.
        Nummer = nummer;
        Name = name;
    }

    /// <summary>
    /// Liefert die Nummer des Spielers.
    /// </summary>
    public int Nummer { get; }

    /// <summary>
    /// Liefert den Anzeigenamen.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Liefert die textuelle Darstellung.
    /// </summary>
    /// <returns>Der Anzeigename.</returns>
    public override string ToString()
    {
        // The name is returned so that controls without a DisplayMemberPath still show readable
        // text.
        return Name;
    }
}
