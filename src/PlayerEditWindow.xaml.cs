using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Schleifchenturnier.Wpf;

/// <summary>
/// Dialogfenster zum Bearbeiten aller editierbaren Spielerdaten.
/// </summary>
public partial class PlayerEditWindow : Window, INotifyPropertyChanged
{
    /// <summary>
    /// The backing fields hold the edited values; the Spieler passed in is never written here, so
    /// the caller reads the result from the properties after DialogResult is true.
    /// </summary>
    private string _vorname = string.Empty;
    private string _nachname = string.Empty;
    private Geschlecht _geschlecht;
    private int _vereinNummer;
    private bool _jugendlicher;
    private bool _blockiert;
    private int _festerPartner;
    private string _validationMessage = string.Empty;

    /// <summary>
    /// Liefert die Auswahlmöglichkeiten für das Geschlecht.
    /// </summary>
    public Geschlecht[] GeschlechtOptions { get; } =
    {
        Geschlecht.Unbekannt,
        Geschlecht.Weiblich,
        Geschlecht.Maennlich
    };

    /// <summary>
    /// Initialisiert eine neue Instanz von <see cref="PlayerEditWindow"/>.
    /// </summary>
    /// <param name="player">Der Spieler, der bearbeitet werden soll.</param>
    /// <param name="allPlayers">Alle Spieler des Turniers.</param>
    /// <param name="allClubs">Alle verfügbaren Vereine.</param>
    public PlayerEditWindow(
        Spieler player,
        IEnumerable<Spieler> allPlayers,
        IEnumerable<Verein> allClubs)
    {
        // All three arguments are checked before InitializeComponent, so a missing argument fails
        // before any XAML is loaded.
        if (player == null)
        {
            throw new System.ArgumentNullException(nameof(player));
        }

        if (allPlayers == null)
        {
            throw new System.ArgumentNullException(nameof(allPlayers));
        }

        if (allClubs == null)
        {
            throw new System.ArgumentNullException(nameof(allClubs));
        }

        InitializeComponent();

        // The properties are set before DataContext is assigned, so bindings read the initial
        // values when they attach rather than through change notifications.
        Nummer = player.Nummer;
        // Null names become empty strings, so the setters and the Trim in SaveButton_Click always
        // see a string.
        Vorname = player.Vorname ?? string.Empty;
        Nachname = player.Nachname ?? string.Empty;
        Geschlecht = player.Geschlecht;
        VereinNummer = player.VereinNummer;
        Jugendlicher = player.Jugendlicher;
        Blockiert = player.Blockiert;
        FesterPartner = player.FesterPartner;

        // The partner list is built after FesterPartner is set, because BuildPartnerOptions resets
        // an unknown FesterPartner to 0.
        PartnerOptions = new System.Collections.ObjectModel.ObservableCollection<PartnerOption>();
        BuildPartnerOptions(player, allPlayers);

        // The club list likewise comes after VereinNummer, so that an unknown club number can be
        // reset to 0.
        ClubOptions = new System.Collections.ObjectModel.ObservableCollection<Verein>();
        BuildClubOptions(allClubs);

        DataContext = this;
    }

    /// <summary>
    /// Liefert die Spielernummer.
    /// </summary>
    public int Nummer { get; }

    /// <summary>
    /// Liefert die Auswahlliste für den festen Partner.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<PartnerOption> PartnerOptions { get; }

    /// <summary>
    /// Liefert die Auswahlliste für den Verein.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<Verein> ClubOptions { get; }

    /// <summary>
    /// Liefert oder setzt den Vornamen.
    /// </summary>
    public string Vorname
    {
        get => _vorname;
        set
        {
            // Setting an equal value returns without raising PropertyChanged, which keeps binding
            // round-trips from causing repeated notifications.
            if (_vorname == value)
            {
                return;
            }

            _vorname = value;
            OnPropertyChanged(nameof(Vorname));
        }
    }

    /// <summary>
    /// Liefert oder setzt den Nachnamen.
    /// </summary>
    public string Nachname
    {
        get => _nachname;
        set
        {
            if (_nachname == value)
            {
                return;
            }

            _nachname = value;
            OnPropertyChanged(nameof(Nachname));
        }
    }

    /// <summary>
    /// Liefert oder setzt das Geschlecht.
    /// </summary>
    public Geschlecht Geschlecht
    {
        get => _geschlecht;
        set
        {
            if (_geschlecht == value)
            {
                return;
            }

            _geschlecht = value;
            OnPropertyChanged(nameof(Geschlecht));
        }
    }

    /// <summary>
    /// Liefert oder setzt die Vereinsnummer.
    /// </summary>
    public int VereinNummer
    {
        get => _vereinNummer;
        set
        {
            if (_vereinNummer == value)
            {
                return;
            }

            _vereinNummer = value;
            OnPropertyChanged(nameof(VereinNummer));
        }
    }

    /// <summary>
    /// Liefert oder setzt die Information, ob der Spieler noch Jugendlicher ist.
    /// </summary>
    public bool Jugendlicher
    {
        get => _jugendlicher;
        set
        {
            if (_jugendlicher == value)
            {
                return;
            }

            _jugendlicher = value;
            OnPropertyChanged(nameof(Jugendlicher));
        }
    }

    /// <summary>
    /// Liefert oder setzt die Information, ob der Spieler aus der Runden-Setzliste gestrichen ist.
    /// </summary>
    public bool Blockiert
    {
        get => _blockiert;
        set
        {
            if (_blockiert == value)
            {
                return;
            }

            _blockiert = value;
            OnPropertyChanged(nameof(Blockiert));
        }
    }

    /// <summary>
    /// Liefert oder setzt den festen Partner des Spielers.
    /// </summary>
    public int FesterPartner
    {
        get => _festerPartner;
        set
        {
            if (_festerPartner == value)
            {
                return;
            }

            _festerPartner = value;
            OnPropertyChanged(nameof(FesterPartner));
        }
    }

    /// <summary>
    /// Liefert die Validierungsmeldung.
    /// </summary>
    public string ValidationMessage
    {
        get => _validationMessage;
        private set
        {
            // Validation in SaveButton_Click clears and sets this on every save attempt; the
            // equality check keeps an unchanged message from notifying twice.
            if (_validationMessage == value)
            {
                return;
            }

            _validationMessage = value;
            OnPropertyChanged(nameof(ValidationMessage));
        }
    }

    /// <summary>
    /// Baut die Auswahlliste für den festen Partner auf.
    /// </summary>
    /// <param name="editedPlayer">Der bearbeitete Spieler.</param>
    /// <param name="allPlayers">Alle Spieler des Turniers.</param>
    private void BuildPartnerOptions(Spieler editedPlayer, IEnumerable<Spieler> allPlayers)
    {
        // Entry 0 always comes first and stands for "no fixed partner". Other players are expected
        // to have numbers other than 0, or they would collide with it.
        PartnerOptions.Clear();
        PartnerOptions.Add(new PartnerOption(
            nummer: 0,
            name: "Kein fester Partner"));

        // The edited player is excluded so they cannot pick themselves. Players are sorted by last
        // name, then first name, with null names sorted as empty.
        foreach (Spieler otherPlayer in allPlayers
            .Where(player => player.Nummer != editedPlayer.Nummer)
            .OrderBy(player => player.Nachname ?? string.Empty)
            .ThenBy(player => player.Vorname ?? string.Empty))
        {
            PartnerOptions.Add(new PartnerOption(
                nummer: otherPlayer.Nummer,
                name: GetPlayerName(otherPlayer)));
        }

        // A stored partner number that matches no listed player falls back to 0, so the combo box
        // never holds a value outside its items.
        if (!PartnerOptions.Any(option => option.Nummer == FesterPartner))
        {
            FesterPartner = 0;
        }
    }

    /// <summary>
    /// Wird aufgerufen, wenn die Änderungen gespeichert werden sollen.
    /// </summary>
    private void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        // The old message is cleared first, so only the first failing rule is shown after each
        // save attempt.
        ValidationMessage = string.Empty;

        // Names are trimmed before checking, so input made only of spaces counts as empty.
        string vorname = Vorname?.Trim() ?? string.Empty;
        string nachname = Nachname?.Trim() ?? string.Empty;

        if (string.IsNullOrWhiteSpace(vorname))
        {
            ValidationMessage = "Bitte geben Sie einen Vornamen ein.";
            return;
        }

        if (string.IsNullOrWhiteSpace(nachname))
        {
            ValidationMessage = "Bitte geben Sie einen Nachnamen ein.";
            return;
        }

        // This check stays even though the list excludes the edited player, because FesterPartner
        // can still be set directly through the property.
        if (FesterPartner == Nummer)
        {
            ValidationMessage = "Ein Spieler kann nicht sein eigener fester Partner sein.";
            return;
        }

        // This rejects any number not offered in the list. Entry 0 is always present, so "no
        // partner" always passes.
        if (!PartnerOptions.Any(option => option.Nummer == FesterPartner))
        {
            ValidationMessage = "Bitte wählen Sie einen gültigen festen Partner aus der Liste.";
            return;
        }

        // The trimmed names are written back only once all checks pass, so a failed save leaves
        // the user's input untouched.
        Vorname = vorname;
        Nachname = nachname;

        // In WPF, setting DialogResult on a modal window closes it and makes ShowDialog return
        // true.
        DialogResult = true;
    }

    /// <summary>
    /// Wird aufgerufen, wenn der Dialog abgebrochen werden soll.
    /// </summary>
    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }

    /// <summary>
    /// Wird aufgerufen, wenn die Hilfe zu diesem Dialog geöffnet werden soll.
    /// </summary>
    private void HelpButton_Click(object sender, RoutedEventArgs e)
    {
        HelpNavigation.ShowTopic(this, "Spieler.md");
    }

    /// <summary>
    /// Liefert den angezeigten Spielernamen.
    /// </summary>
    /// <param name="player">Der Spieler.</param>
    /// <returns>Der angezeigte Spielername.</returns>
    private static string GetPlayerName(Spieler player)
    {
        string vorname = player.Vorname?.Trim() ?? string.Empty;
        string nachname = player.Nachname?.Trim() ?? string.Empty;
        // The outer Trim removes the joining space when one part is empty. For example, first name
        // "Anna" with an empty last name gives "Anna", not "Anna ".
        string fullName = $"{vorname} {nachname}".Trim();

        // With both names empty, the player number is shown instead. For example, number 7 becomes
        // "Spieler 7".
        return string.IsNullOrWhiteSpace(fullName)
            ? $"Spieler {player.Nummer}"
            : fullName;
    }

    /// <inheritdoc />
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Löst das Ereignis für eine Property-Änderung aus.
    /// </summary>
    /// <param name="propertyName">Der Name der geänderten Property.</param>
    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    /// <summary>
    /// Baut die Vereinsauswahl auf.
    /// </summary>
    /// <param name="allClubs">Alle verfügbaren Vereine.</param>
    private void BuildClubOptions(IEnumerable<Verein> allClubs)
    {
        ClubOptions.Clear();

        // A placeholder with Nummer 0 is added first, so "no club" is always selectable.
        ClubOptions.Add(new Verein
        {
            Nummer = 0,
            Name = "Kein Verein"
        });

        // Null clubs are skipped, and clubs are sorted by name. Copies are added, so the combo box
        // does not hold the caller's club objects.
        foreach (Verein club in allClubs
            .Where(club => club != null)
            .OrderBy(club => club!.Name))
        {
            ClubOptions.Add(new Verein
            {
                Nummer = club!.Nummer,
                Name = club.Name
            });
        }

        // An unknown club number falls back to 0, matching the placeholder entry.
        if (!ClubOptions.Any(club => club.Nummer == VereinNummer))
        {
            VereinNummer = 0;
        }
    }
}
