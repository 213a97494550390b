/*
 * Holds one record of init-only values: a line number, a Nummer, two name strings that default to
 * empty, a Geschlecht, two flags and two further integers.
 */
namespace Schleifchenturnier.Wpf;

public sealed class PlayerCsvRecord
{
    public int LineNumber { get; init; }

    public int Nummer { get; init; }

    public string Vorname { get; init; } = string.Empty;

    public string Nachname { get; init; } = string.Empty;

    public Geschlecht Geschlecht { get; init; }

    public bool Jugendlicher { get; init; }

    public bool Blockiert { get; init; }

    public int VereinNummer { get; init; }

    public int FesterPartner { get; init; }
}
