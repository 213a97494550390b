/*
 * Dialog for creating or editing tournament settings, bound to itself as DataContext. The
 * constructor copies values from the given Turnier and replaces invalid ones with defaults: 6
 * courts, 21 points, best of 3, or the first pairing mode. It then sets the texts that depend on
 * the mode. The editable properties raise PropertyChanged only when their value actually changes.
 * Save checks the values in a fixed order and sets DialogResult to true only when all checks pass.
 * The window never writes back to the Turnier; the edited values stay in its properties.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Schleifchenturnier.Wpf
{
    /// <summary>
    /// Chooses the window's title, subtitle and button text in ConfigureMode.
    /// </summary>
    public enum TournamentEditMode
    {
        CreateNewTournament,
        Edit
    }

    /// <summary>
    /// Interaction logic for TournamentEditWindow.xaml
    /// </summary>
    public partial class TournamentEditWindow : Window, INotifyPropertyChanged
    {
        private int _spielfelder;
        private bool _mehrfachGegner;

        private int _punkteProSatz;
        private int _bestOf;
        private PaarungsmodusOption _selectedPaarungsmodus;

        /// <summary>
        /// An empty string means there is no validation error to show.
        /// </summary>
        private string _validationMessage =
            string.Empty;

        /// <summary>
        /// All options are odd, which matches the best-of rule that Save enforces.
        /// </summary>
        public int[] BestOfOptions { get; } =
        [
            1,
            3,
            5
        ];

        /// <summary>
        /// The first entry is the fallback in the constructor when the tournament's mode matches no
        /// option, so the order matters.
        /// </summary>
        public PaarungsmodusOption[] PaarungsmodusOptions { get; } =
        [
            new PaarungsmodusOption(
                Paarungsmodus.ErwachseneJugendliche,
                "Erwachsene + Jugendliche"),

            new PaarungsmodusOption(
                Paarungsmodus.GemischteDoppel,
                "Gemischte Doppel (Mixed)"),

            new PaarungsmodusOption(
                Paarungsmodus.FreiePaarung,
                "Freie Paarungen"),

            new PaarungsmodusOption(
                Paarungsmodus.Vereinsgemischt,
                "Gemischte Doppel (Verein)")
        ];

        private string _turnierName =
            string.Empty;

        private string _turnierOrt =
            string.Empty;

        private DateTime _turnierDatum =
            DateTime.Today;

        /// <summary>
        /// These setters raise no notifications; ConfigureMode sets them before DataContext is
        /// assigned, so bindings read the final text.
        /// </summary>
        public string DialogTitle
        {
            get;
            private set;
        } = "Turniereigenschaften";

        public string DialogSubtitle
        {
            get;
            private set;
        } = "Regeln und Einstellungen der Paarungsberechnung";

        public string PrimaryButtonText
        {
            get;
            private set;
        } = "Speichern";

        public TournamentEditWindow(
            Turnier tournament,
            TournamentEditMode mode)
        {
            if (tournament == null)
            {
                throw new ArgumentNullException(
                    nameof(tournament));
            }

            InitializeComponent();

            TurnierName = tournament.Name;
            TurnierOrt = tournament.Ort;
            TurnierDatum = tournament.TurnierDatum;

            // A non-positive court count from the tournament is replaced with 6.
            Spielfelder =
                tournament.Spielfelder > 0
                    ? tournament.Spielfelder
                    : 6;

            MehrfachGegner =
                tournament.MehrfachGegner;

            PunkteProSatz =
                tournament.PunkteProSatz > 0
                    ? tournament.PunkteProSatz
                    : 21;

            // A non-positive or even value is replaced with 3; for example 4 becomes 3, while 5 is
            // kept.
            BestOf =
                tournament.BestOf > 0 &&
                tournament.BestOf % 2 == 1
                    ? tournament.BestOf
                    : 3;

            // Finds the option by its enum value; an unknown mode falls back to the first option.
            SelectedPaarungsmodus =
                PaarungsmodusOptions
                    .FirstOrDefault(
                        option =>
                            option.Value ==
                            tournament.Paarungsmodus)
                ?? PaarungsmodusOptions[0];

            ConfigureMode(mode);

            // Assigned last, so the bindings read values that are already fully set up.
            DataContext = this;
        }

        public string TurnierName
        {
            get
            {
                return _turnierName;
            }
            set
            {
                if (_turnierName == value)
                {
                    return;
                }

                _turnierName = value;
                OnPropertyChanged();
            }
        }

        public string TurnierOrt
        {
            get
            {
                return _turnierOrt;
            }
            set
            {
                if (_turnierOrt == value)
                {
                    return;
                }

                _turnierOrt = value;
                OnPropertyChanged();
            }
        }

        public DateTime TurnierDatum
        {
            get
            {
                return _turnierDatum;
            }
            set
            {
                if (_turnierDatum == value)
                {
                    return;
                }

                _turnierDatum = value;
                OnPropertyChanged();
            }
        }

        public int Spielfelder
        {
            get
            {
                return _spielfelder;
            }
            set
            {
                if (_spielfelder == value)
                {
                    return;
                }

                _spielfelder = value;
                OnPropertyChanged();
            }
        }

        public bool MehrfachGegner
        {
            get
            {
                return _mehrfachGegner;
            }
            set
            {
                if (_mehrfachGegner == value)
                {
                    return;
                }

                _mehrfachGegner = value;
                OnPropertyChanged();
            }
        }

        public int PunkteProSatz
        {
            get
            {
                return _punkteProSatz;
            }

            set
            {
                if (_punkteProSatz == value)
                {
                    return;
                }

                _punkteProSatz = value;
                OnPropertyChanged();
            }
        }

        public int BestOf
        {
            get
            {
                return _bestOf;
            }

            set
            {
                if (_bestOf == value)
                {
                    return;
                }

                _bestOf = value;
                OnPropertyChanged();
                // Gewinnsaetze is computed from BestOf, so its binding has to be notified here as
                // well.
                OnPropertyChanged(nameof(Gewinnsaetze));
            }
        }
        /// <summary>
        /// Sets needed to win, by integer division: BestOf 1 gives 1, 3 gives 2, and 5 gives 3.
        /// </summary>
        public int Gewinnsaetze
        {
            get
            {
                return (BestOf / 2) + 1;
            }
        }

        public Paarungsmodus Paarungsmodus
        {
            get
            {
                // With no option selected, the mode reads as ErwachseneJugendliche.
                return SelectedPaarungsmodus?.Value
                    ?? Paarungsmodus.ErwachseneJugendliche;
            }
        }

        public string PaarungsmodusBeschreibung
        {
            get
            {
                // FreiePaarung and any other value not listed fall to the default text.
                return Paarungsmodus switch
                {
                    Paarungsmodus
                        .ErwachseneJugendliche
                    =>
                    "Die Teams werden bevorzugt aus einem Erwachsenen und einem Jugendlichen zusammengestellt.",

                    Paarungsmodus.GemischteDoppel
                    =>
                    "Die Teams werden bevorzugt aus einer Spielerin und einem Spieler zusammengestellt. Die Eigenschaft „Jugendlicher“ wird bei der Paarungsbildung nicht berücksichtigt.",

                    Paarungsmodus.Vereinsgemischt
                    =>
                    "Die Teams werden aus verschiedenen Vereinen zusammengestellt. Die Eigenschaft „Jugendlicher“ wird bei der Paarungsbildung nicht berücksichtigt.",

                    _
                    =>
                    "Die Teams werden beliebig zusammengestellt."
                };
            }
        }

        public PaarungsmodusOption SelectedPaarungsmodus
        {
            get
            {
                return _selectedPaarungsmodus;
            }
            set
            {
                // The options are fixed instances from PaarungsmodusOptions, so they are compared
                // by reference; a change also refreshes the description.
                if (ReferenceEquals(
                    _selectedPaarungsmodus,
                    value))
                {
                    return;
                }

                _selectedPaarungsmodus = value;
                OnPropertyChanged();
                OnPropertyChanged(
                    nameof(PaarungsmodusBeschreibung));
            }
        }

        public string ValidationMessage
        {
            get
            {
                return _validationMessage;
            }

            private set
            {
                if (_validationMessage == value)
                {
                    return;
                }

                _validationMessage = value;
                OnPropertyChanged();
            }
        }

        private void SaveButton_Click(
            object sender,
            RoutedEventArgs e)
        {
            // Clears the previous message first, so a message is shown only for the check that
            // fails now.
            ValidationMessage = string.Empty;

            // The first failing check sets its message and returns, which leaves the dialog open;
            // the limits are 1 to 50 courts and 1 to 999 points.
            if (Spielfelder <= 0)
            {
                ValidationMessage =
                    "Die Anzahl der Spielfelder muss " +
                    "größer als 0 sein.";

                return;
            }

            if (Spielfelder > 50)
            {
                ValidationMessage =
                    "Die Anzahl der Spielfelder darf " +
                    "maximal 50 betragen.";

                return;
            }

            if (PunkteProSatz <= 0)
            {
                ValidationMessage =
                    "Die Punkte pro Satz müssen größer " +
                    "als 0 sein.";

                return;
            }

            if (PunkteProSatz > 999)
            {
                ValidationMessage =
                    "Die Punkte pro Satz dürfen maximal " +
                    "999 betragen.";

                return;
            }

            if (BestOf <= 0 ||
                BestOf % 2 == 0)
            {
                ValidationMessage =
                    "Best-of muss eine positive " +
                    "ungerade Zahl sein.";

                return;
            }

            // Setting DialogResult on a window opened with ShowDialog closes it; true signals that
            // the caller should use the values.
            DialogResult = true;
        }

        private void CancelButton_Click(
            object sender,
            RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void HelpButton_Click(
            object sender,
            RoutedEventArgs e)
        {
            HelpNavigation.ShowTopic(
                this,
                "Turniereigenschaften.md");
        }

        private void NumberTextBox_PreviewTextInput(
            object sender,
            TextCompositionEventArgs e)
        {
            // Blocks any typed text that is not all digits, so minus signs and decimal points
            // cannot be typed.
            e.Handled = !Regex.IsMatch(
                e.Text,
                "^\\d+$");
        }

        public event PropertyChangedEventHandler
            PropertyChanged;

        private void OnPropertyChanged(
            [CallerMemberName]
            string propertyName = null)
        {
            PropertyChanged?.Invoke(
                this,
                new PropertyChangedEventArgs(
                    propertyName));
        }

        /// <summary>
        /// Any mode other than CreateNewTournament gets the texts for editing.
        /// </summary>
        private void ConfigureMode(
            TournamentEditMode mode)
        {
            if (mode ==
                TournamentEditMode.CreateNewTournament)
            {
                Title = "Neues Turnier";

                DialogTitle =
                    "Neues Turnier";

                DialogSubtitle =
                    "Bitte legen Sie die Grundeinstellungen des Turniers fest.";

                PrimaryButtonText =
                    "Erstellen";

                return;
            }

            Title =
                "Turniereigenschaften bearbeiten";

            DialogTitle =
                "Turniereigenschaften";

            DialogSubtitle =
                "Regeln und Einstellungen der " +
                "Paarungsberechnung";

            PrimaryButtonText =
                "Speichern";
        }
    }
}
