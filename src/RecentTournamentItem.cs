using System.IO;

namespace Schleifchenturnier.Wpf;

/// <summary>
/// Repräsentiert einen Eintrag im WPF-Menü der zuletzt geöffneten Turniere.
/// </summary>
public sealed class RecentTournamentItem
{
    /// <summary>
    /// Initialisiert eine neue Instanz der Klasse <see cref="RecentTournamentItem"/>.
    /// </summary>
    /// <param name="filePath">Vollständiger Pfad zur Turnierdatei.</param>
    public RecentTournamentItem(string filePath)
    {
        // The path is kept as given. Name, directory and existence are derived from it each time
        // they are read.
        FilePath = filePath;
    }

    /// <summary>
    /// Liefert den vollständigen Dateipfad.
    /// </summary>
    public string FilePath { get; }

    /// <summary>
    /// Liefert den angezeigten Dateinamen.
    /// </summary>
    public string FileName => Path.GetFileNameWithoutExtension(FilePath);

    /// <summary>
    /// Liefert das Verzeichnis der Datei.
    /// </summary>
    public string DirectoryName => Path.GetDirectoryName(FilePath) ?? string.Empty;

    /// <summary>
    /// Gibt an, ob die Datei noch existiert.
    /// </summary>
    public bool Exists => File.Exists(FilePath);
}
