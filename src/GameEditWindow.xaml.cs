/*
 * Lets the user change the four player slots of one game in a round and accepts the change only if
 * it passes a chain of checks. The constructor copies the game's current numbers into bindable
 * properties and builds a sorted option list. The window is its own DataContext and raises
 * PropertyChanged for the numbers and the validation message. SaveButton_Click checks, in order,
 * that every slot is filled, that no number repeats, that no player is busy in another game of the
 * same round, that every number resolves to a player and that fixed partners are respected. The
 * first failure sets ValidationMessage and keeps the dialog open; success sets DialogResult true.
 * SaveButton_Click does not modify Spiel itself.
 */
using System.Linq;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Collections.Generic;

namespace Schleifchenturnier.Wpf
{
    public partial class GameEditWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Player numbers of the four slots; a value of 0 or below counts as an empty slot in
        /// SaveButton_Click.
        /// </summary>
        private int _spieler1Nummer;
        private int _partner1Nummer;
        private int _spieler2Nummer;
        private int _partner2Nummer;
        /// <summary>
        /// Empty means no error; otherwise it holds the text of the first failed check.
        /// </summary>
        private string _validationMessage = string.Empty;

        public GameEditWindow(Turnier turnier, Runde runde, Spiel spiel)
        {
            InitializeComponent();

            Turnier = turnier;
            Runde = runde;
            Spiel = spiel;
            // The current lineup is collected so that blocked players already assigned to this
            // game stay selectable; without them their combo box would have no matching option.
            var currentPlayerNumbers = new HashSet<int>
            {
                spiel.Spieler1,
                spiel.Partner1,
                spiel.Spieler2,
                spiel.Partner2
            };
            // The options are all non-blocked players plus this game's current players, sorted by
            // last name and then first name. The array stays fixed for the window's lifetime.
            SpielerOptionen = turnier.Spieler
                .Where(player => !player.Blockiert || currentPlayerNumbers.Contains(player.Nummer))
                .OrderBy(player => player.Nachname)
                .ThenBy(player => player.Vorname)
                .ToArray();

            // The properties are set before DataContext, so the bindings read the final values as
            // soon as they attach.
            Spieler1Nummer = spiel.Spieler1;
            Partner1Nummer = spiel.Partner1;
            Spieler2Nummer = spiel.Spieler2;
            Partner2Nummer = spiel.Partner2;

            DataContext = this;
        }

        public Turnier Turnier { get; }

        public Runde Runde { get; }

        public Spiel Spiel { get; }

        public Spieler[] SpielerOptionen { get; }

        /// <summary>
        /// Setting an equal value returns early, so no redundant PropertyChanged is raised.
        /// </summary>
        public int Spieler1Nummer
        {
            get => _spieler1Nummer;
            set
            {
                if (_spieler1Nummer == value)
                {
                    return;
                }

                _spieler1Nummer = value;
                RaisePropertyChanged();
            }
        }

        public int Partner1Nummer
        {
            get => _partner1Nummer;
            set
            {
                if (_partner1Nummer == value)
                {
                    return;
                }

                _partner1Nummer = value;
                RaisePropertyChanged();
            }
        }

        public int Spieler2Nummer
        {
            get => _spieler2Nummer;
            set
            {
                if (_spieler2Nummer == value)
                {
                    return;
                }

                _spieler2Nummer = value;
                RaisePropertyChanged();
            }
        }

        public int Partner2Nummer
        {
            get => _partner2Nummer;
            set
            {
                if (_partner2Nummer == value)
                {
                    return;
                }

                _partner2Nummer = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Looks the number up in the full Turnier.Spieler list, not in SpielerOptionen, and yields
        /// null when no player has it, for example 0 for an empty slot.
        /// </summary>
        public Spieler? Spieler1 => FindPlayer(Spieler1Nummer);

        public Spieler? Partner1 => FindPlayer(Partner1Nummer);

        public Spieler? Spieler2 => FindPlayer(Spieler2Nummer);

        public Spieler? Partner2 => FindPlayer(Partner2Nummer);

        private Spieler? FindPlayer(int nummer)
        {
            // If several players share a number, the first match wins.
            return Turnier.Spieler.FirstOrDefault(player => player.Nummer == nummer);
        }

        public string ValidationMessage
        {
            get => _validationMessage;
            private set
            {
                if (_validationMessage == value)
                {
                    return;
                }

                _validationMessage = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The previous message is cleared first, so each attempt shows only its own first failure.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            ValidationMessage = string.Empty;

            // Example: slots 3, 7, 3, 9 pass the empty-slot check, but Distinct leaves three
            // numbers, so the duplicate message appears.
            int[] selectedNumbers = [Spieler1Nummer, Partner1Nummer, Spieler2Nummer, Partner2Nummer];
            if (selectedNumbers.Any(number => number <= 0))
            {
                ValidationMessage = "Bitte wählen Sie für alle vier Positionen einen Spieler aus.";
                return;
            }

            if (selectedNumbers.Distinct().Count() != 4)
            {
                ValidationMessage = "Ein Spieler darf in einer Paarung nur einmal vorkommen.";
                return;
            }

            // Each number is compared with every other game of this round. The edited game is
            // excluded, so keeping its own players is allowed.
            if (selectedNumbers.Any(IsPlayerUsedInAnotherGame))
            {
                ValidationMessage = "Mindestens einer der ausgewählten Spieler ist bereits in einem anderen Spiel dieser Runde eingesetzt.";
                return;
            }

            Spieler? spieler1 = Spieler1;
            Spieler? partner1 = Partner1;
            Spieler? spieler2 = Spieler2;
            Spieler? partner2 = Partner2;

            // This is reached when a positive, unique number has no player in Turnier.Spieler.
            if (spieler1 == null || partner1 == null || spieler2 == null || partner2 == null)
            {
                ValidationMessage = "Mindestens ein ausgewählter Spieler konnte nicht gefunden werden.";
                return;
            }

            // Only the two partnerships on the same side are checked; opponents are never
            // compared.
            if (!FixedPartnerCombinationIsValid(spieler1, partner1) ||
                !FixedPartnerCombinationIsValid(spieler2, partner2))
            {
                ValidationMessage = "Die Auswahl widerspricht einer festen Partnerzuordnung.";
                return;
            }

            // Setting DialogResult ends the modal dialog and makes ShowDialog return true.
            DialogResult = true;
        }

        private bool IsPlayerUsedInAnotherGame(int playerNumber)
        {
            return Runde.Spiele
                .Where(game => game != Spiel)
                .Any(game =>
                    game.Spieler1 == playerNumber ||
                    game.Partner1 == playerNumber ||
                    game.Spieler2 == playerNumber ||
                    game.Partner2 == playerNumber);
        }

        /// <summary>
        /// Each of the two must have no fixed partner (0) or have the other as fixed partner.
        /// Example: player 5 with FesterPartner 8 passes when paired with 8 whose FesterPartner is
        /// 0, and fails when paired with 9.
        /// </summary>
        private static bool FixedPartnerCombinationIsValid(Spieler player, Spieler partner)
        {
            return
                (player.FesterPartner == 0 || player.FesterPartner == partner.Nummer) &&
                (partner.FesterPartner == 0 || partner.FesterPartner == player.Nummer);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Ends the dialog with ShowDialog returning false.
            DialogResult = false;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the name of the calling property setter.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            OpenHelp();
        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key != Key.F1)
            {
                return;
            }

            OpenHelp();
            // Marking the key as handled stops F1 from being processed further after the help
            // opens.
            e.Handled = true;
        }

        private void OpenHelp()
        {
            // Opens the help window modally over this one, on the topic for editing a game.
            HelpNavigation.ShowTopic(this, "Spiel.md");
        }
    }
}
