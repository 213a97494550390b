/*
 * Wraps one Spiel and its Turnier as a bindable view for a single court. It looks up the four
 * players by number, shows their short names, and colours them by gender in mixed-doubles mode.
 * Score edits are written straight into the wrapped Spiel, which raises change notifications for
 * every property derived from the score and then runs an optional callback. Validation goes in
 * layers: a result must be entered, within range, not a draw, and the winner must reach the
 * maximum score. ValidationText reports the first of these checks that fails.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace Schleifchenturnier.Wpf
{
    public sealed class SpielAnzeige : INotifyPropertyChanged
    {
        /// <summary>
        /// Shared with the tournament; the score setters change this object in place and do not
        /// work on a copy.
        /// </summary>
        private readonly Spiel _game;
        private readonly Turnier _turnier;

        /// <summary>
        /// Optional; it runs after each real score change, once the property notifications have
        /// been raised.
        /// </summary>
        private readonly Action _scoreChanged;

        /// <summary>
        /// Static brushes, so every instance shares the same two Brush objects.
        /// </summary>
        private static readonly Brush MaleBrush =
            new SolidColorBrush(
                Color.FromRgb(
                    24,
                    88,
                    165));

        private static readonly Brush FemaleBrush =
            new SolidColorBrush(
                Color.FromRgb(
                    190,
                    45,
                    55));

        public SpielAnzeige(
            int spielfeld,
            Turnier turnier,
            Spiel game,
            Action scoreChanged = null)
        {
            // The tournament and the game are required, because nearly every getter dereferences
            // them; only the callback may be null.
            if (turnier == null)
            {
                throw new ArgumentNullException(
                    nameof(turnier));
            }

            if (game == null)
            {
                throw new ArgumentNullException(
                    nameof(game));
            }

            Spielfeld = spielfeld;
            _turnier = turnier;
            _game = game;
            _scoreChanged = scoreChanged;
        }

        public int Spielfeld { get; }

        public Turnier Turnier
        {
            get
            {
                return _turnier;
            }
        }

        public Spiel Spiel
        {
            get
            {
                return _game;
            }
        }

        /// <summary>
        /// Each access runs a new lookup through FindPlayer, so the result is null when the number
        /// matches no player.
        /// </summary>
        public Spieler Spieler1
        {
            get
            {
                return FindPlayer(
                    _game.Spieler1);
            }
        }

        public Spieler Partner1
        {
            get
            {
                return FindPlayer(
                    _game.Partner1);
            }
        }

        public Spieler Spieler2
        {
            get
            {
                return FindPlayer(
                    _game.Spieler2);
            }
        }

        public Spieler Partner2
        {
            get
            {
                return FindPlayer(
                    _game.Partner2);
            }
        }

        /// <summary>
        /// Short names come from the tournament by player number and do not depend on whether
        /// FindPlayer finds the player.
        /// </summary>
        public string Spieler1Name
        {
            get
            {
                return _turnier
                    .SpielerKurzname(
                        _game.Spieler1);
            }
        }

        public string Partner1Name
        {
            get
            {
                return _turnier
                    .SpielerKurzname(
                        _game.Partner1);
            }
        }

        public string Spieler2Name
        {
            get
            {
                return _turnier
                    .SpielerKurzname(
                        _game.Spieler2);
            }
        }

        public string Partner2Name
        {
            get
            {
                return _turnier
                    .SpielerKurzname(
                        _game.Partner2);
            }
        }

        /// <summary>
        /// Joins the two short names with " / ", for example "Anna / Ben".
        /// </summary>
        public string Team1Name
        {
            get
            {
                return Spieler1Name
                    + " / " + Partner1Name;
            }
        }

        public string Team2Name
        {
            get
            {
                return Spieler2Name
                    + " / " + Partner2Name;
            }
        }

        public bool IsMixedMode
        {
            get
            {
                return _turnier.Paarungsmodus ==
                       Paarungsmodus
                           .GemischteDoppel;
            }
        }

        public Brush Spieler1Brush
        {
            get
            {
                // If the player is not found, the gender is null, and GetGenderBrush returns
                // DimGray in mixed mode.
                return GetGenderBrush(
                    Spieler1?.Geschlecht);
            }
        }

        public Brush Partner1Brush
        {
            get
            {
                return GetGenderBrush(
                    Partner1?.Geschlecht);
            }
        }

        public Brush Spieler2Brush
        {
            get
            {
                return GetGenderBrush(
                    Spieler2?.Geschlecht);
            }
        }

        public Brush Partner2Brush
        {
            get
            {
                return GetGenderBrush(
                    Partner2?.Geschlecht);
            }
        }

        public int Punkte1
        {
            get
            {
                return _game.Punkte1;
            }

            set
            {
                // Returning early on an unchanged value keeps NotifyScoreChanged and the callback
                // from firing when nothing changed.
                if (_game.Punkte1 == value)
                {
                    return;
                }

                _game.Punkte1 = value;
                NotifyScoreChanged();
            }
        }

        public int Punkte2
        {
            get
            {
                return _game.Punkte2;
            }

            set
            {
                if (_game.Punkte2 == value)
                {
                    return;
                }

                _game.Punkte2 = value;
                NotifyScoreChanged();
            }
        }

        /// <summary>
        /// A score of 0 : 0 counts as not entered, so it cannot be told apart from an empty result.
        /// </summary>
        public bool IsResultEntered
        {
            get
            {
                return Punkte1 != 0 || Punkte2 != 0;
            }
        }
        /// <summary>
        /// A side only wins on a valid result; with 21 points per set, 15 : 10 is higher but names
        /// no winner.
        /// </summary>
        public bool IsTeam1Winner
        {
            get
            {
                return IsResultValid &&
                       Punkte1 > Punkte2;
            }
        }

        public bool IsTeam2Winner
        {
            get
            {
                return IsResultValid &&
                       Punkte2 > Punkte1;
            }
        }

        public string ErgebnisText
        {
            get
            {
                return $"{Punkte1} : {Punkte2}";
            }
        }

        /// <summary>
        /// Returns the first player whose Nummer matches, or null when the tournament has no player
        /// array or no player matches.
        /// </summary>
        private Spieler FindPlayer(
            int nummer)
        {
            Spieler[] players = _turnier.Spieler;

            if (players == null)
            {
                return null;
            }

            return players
                .FirstOrDefault(
                    player =>
                        player.Nummer == nummer);
        }

        private Brush GetGenderBrush(
            Geschlecht? geschlecht)
        {
            // Outside mixed mode every name is drawn black, whatever the player's gender.
            if (!IsMixedMode)
            {
                return Brushes.Black;
            }

            if (geschlecht ==
                Geschlecht.Weiblich)
            {
                return FemaleBrush;
            }

            if (geschlecht ==
                Geschlecht.Maennlich)
            {
                return MaleBrush;
            }

            // In mixed mode, a missing player or an unset gender falls through to grey.
            return Brushes.DimGray;
        }

        /// <summary>
        /// Every property computed from the scores has to be listed here; a new derived property
        /// left out of this list would show stale values in its bindings.
        /// </summary>
        private void NotifyScoreChanged()
        {
            OnPropertyChanged(nameof(Punkte1));
            OnPropertyChanged(nameof(Punkte2));
            OnPropertyChanged(nameof(ErgebnisText));
            OnPropertyChanged(
                nameof(IsResultEntered));
            OnPropertyChanged(
                nameof(IsScoreWithinRange));
            OnPropertyChanged(nameof(IsDraw));
            OnPropertyChanged(
                nameof(HasRequiredWinningScore));
            OnPropertyChanged(
                nameof(IsResultValid));
            OnPropertyChanged(
                nameof(HasInvalidResult));
            OnPropertyChanged(
                nameof(ValidationText));
            OnPropertyChanged(
                nameof(IsTeam1Winner));
            OnPropertyChanged(
                nameof(IsTeam2Winner));

            _scoreChanged?.Invoke();
        }

        public event PropertyChangedEventHandler PropertyChanged;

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
        /// BestOf above 1 means the scores count won sets; BestOf 1 means they count the points of
        /// a single set.
        /// </summary>
        public bool UsesSetWins
        {
            get
            {
                return _turnier.BestOf > 1;
            }
        }

        public int MaximumScore
        {
            get
            {
                // For example, with BestOf 3 and Gewinnsaetze 2 the maximum is 2; with BestOf 1
                // and 21 points per set it is 21.
                return UsesSetWins
                    ? _turnier.Gewinnsaetze
                    : _turnier.PunkteProSatz;
            }
        }

        public bool IsScoreWithinRange
        {
            get
            {
                // Both scores must lie between 0 and MaximumScore inclusive; with a maximum of 21,
                // a score of 23 : 21 fails.
                return Punkte1 >= 0
                    && Punkte2 >= 0
                    && Punkte1 <= MaximumScore
                    && Punkte2 <= MaximumScore;
            }
        }

        public bool IsDraw
        {
            get
            {
                return IsResultEntered
                    && Punkte1 == Punkte2;
            }
        }

        /// <summary>
        /// In either mode one side must hit MaximumScore exactly, so with 21 points 21 : 19 passes
        /// and 20 : 18 does not.
        /// </summary>
        public bool HasRequiredWinningScore
        {
            get
            {
                if (!IsResultEntered)
                {
                    return false;
                }

                if (UsesSetWins)
                {
                    return Punkte1 == MaximumScore
                        || Punkte2 == MaximumScore;
                }

                return Punkte1 == MaximumScore
                    || Punkte2 == MaximumScore;
            }
        }

        public bool IsResultValid
        {
            get
            {
                // For example, 21 : 19 with a maximum of 21 is entered, in range, not a draw and
                // reaches 21, so it is valid.
                return IsResultEntered
                    && IsScoreWithinRange
                    && !IsDraw
                    && HasRequiredWinningScore;
            }
        }

        public bool HasInvalidResult
        {
            get
            {
                // True only for an entered score that fails validation, so an empty game is not
                // flagged as an error.
                return IsResultEntered
                    && !IsResultValid;
            }
        }

        public string ValidationText
        {
            get
            {
                // The checks run in a fixed order, and the first failure decides the message; 25 :
                // 25 with a maximum of 21 reports the range error, not the draw.
                if (!IsResultEntered)
                {
                    return "Noch kein Ergebnis eingetragen.";
                }

                if (!IsScoreWithinRange)
                {
                    return UsesSetWins
                        ? $"Maximal {MaximumScore} Satzgewinne sind zulässig."
                        : $"Maximal {MaximumScore} Punkte pro Satz sind zulässig.";
                }

                if (IsDraw)
                {
                    return "Ein Unentschieden ist nicht zulässig.";
                }

                if (!HasRequiredWinningScore)
                {
                    return UsesSetWins
                        ? $"Der Sieger muss {MaximumScore} Sätze gewonnen haben."
                        : $"Der Sieger muss {MaximumScore} Punkte erreicht haben.";
                }

                return "Ergebnis ist gültig.";
            }
        }
    }
}
