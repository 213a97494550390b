using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Schleifchenturnier.Wpf;

/// <summary>
/// Dialog zur Anzeige der Spielerstatistik.
/// </summary>
public partial class PlayerStatisticsWindow : Window
{
    /// <summary>
    /// Die im Dialog angezeigten Spiele.
    /// </summary>
    public ObservableCollection<PlayerGameStatistic> Games { get; }

    /// <summary>
    /// Die bisherigen Partner des Spielers.
    /// </summary>
    public ObservableCollection<PlayerGameStatistic> Partner { get; }

    /// <summary>
    /// Die bisherigen Gegner des Spielers.
    /// </summary>
    public ObservableCollection<PlayerGameStatistic> Gegner { get; }

    /// <summary>
    /// Die noch nicht verarbeiteten Spiele des aktuell angezeigten Spielers.
    /// </summary>
    public ObservableCollection<PlayerOpenGameStatistic> OpenGames { get; } = new();

    /// <summary>
    /// Initialisiert eine neue Instanz von <see cref="PlayerStatisticsWindow"/>.
    /// </summary>
    /// <param name="tournament">Das aktuelle Turnier.</param>
    /// <param name="player">Der Spieler, dessen Statistik angezeigt werden soll.</param>
    public PlayerStatisticsWindow(Turnier tournament, Spieler player)
    {
        if (tournament == null)
        {
            throw new System.ArgumentNullException(nameof(tournament));
        }

        if (player == null)
        {
            throw new System.ArgumentNullException(nameof(player));
        }

        InitializeComponent();

        PlayerName = GetFullPlayerName(player);
        Games = new ObservableCollection<PlayerGameStatistic>();
        Partner = new ObservableCollection<PlayerGameStatistic>();
        Gegner = new ObservableCollection<PlayerGameStatistic>();

        BuildStatistics(tournament, player);
        BuildOpenGames(tournament, player);
        BuildPartner(tournament, player);
        BuildGegner(tournament, player);

        DataContext = this;
    }

    /// <summary>
    /// Liefert die Anzahl der offenen Spiele.
    /// </summary>
    public int AnzahlOffeneSpiele => OpenGames.Count;

    /// <summary>
    /// Liefert, ob noch offene Spiele vorhanden sind.
    /// </summary>
    public bool HasOpenGames => OpenGames.Count > 0;

    /// <summary>
    /// Gibt an, ob Partnerdaten anzuzeigen sind.
    /// </summary>
    public bool HasPartner => Partner.Count > 0;

    /// <summary>
    /// Bestimmt, ob Gegnerdaten anzuzeigen sind.
    /// </summary>
    public bool HasGegner => Gegner.Count > 0;

    /// <summary>
    /// Liefert den angezeigten Spielernamen.
    /// </summary>
    public string PlayerName { get; }

    /// <summary>
    /// Liefert die Anzahl der Spiele.
    /// </summary>
    public int AnzahlSpiele => Games.Count;

    /// <summary>
    /// Liefert die Anzahl der Siege.
    /// </summary>
    public int Siege => Games.Count(game => game.EigenePunkte > game.GegnerPunkte);

    /// <summary>
    /// Liefert die Anzahl der Niederlagen.
    /// </summary>
    public int Niederlagen => Games.Count(game => game.EigenePunkte < game.GegnerPunkte);

    /// <summary>
    /// Liefert die Anzahl der Unentschieden.
    /// </summary>
    public int Unentschieden => Games.Count(game => game.EigenePunkte == game.GegnerPunkte);

    /// <summary>
    /// Liefert die insgesamt erzielten Punkte.
    /// </summary>
    public int PunkteErzielt => Games.Sum(game => game.EigenePunkte);

    /// <summary>
    /// Liefert die insgesamt erhaltenen Punkte.
    /// </summary>
    public int PunkteErhalten => Games.Sum(game => game.GegnerPunkte);

    /// <summary>
    /// Baut die Spielübersicht auf.
    /// </summary>
    /// <param name="tournament">Das aktuelle Turnier.</param>
    /// <param name="selectedPlayer">Der ausgewählte Spieler.</param>
    private void BuildStatistics(Turnier tournament, Spieler selectedPlayer)
    {
        if (tournament.Runden == null)
        {
            return;
        }

        // The round number is its array index plus one. For example, index 2 is shown as "Runde
        // 3".
        for (int roundIndex = 0; roundIndex < tournament.Runden.Length; roundIndex++)
        {
            Runde round = tournament.Runden[roundIndex];

            // A round counts once it is finished or already processed. Open rounds are left to
            // BuildOpenGames.
            if (!round.Fertig && !round.Verarbeitet)
            {
                continue;
            }

            if (round.Spiele == null)
            {
                continue;
            }

            // The court number is the game's position in the list plus one, not a stored value.
            for (int gameIndex = 0; gameIndex < round.Spiele.Count; gameIndex++)
            {
                Spiel game = round.Spiele[gameIndex];
                PlayerGameStatistic? statistic = CreateGameStatistic(
                    tournament: tournament,
                    selectedPlayer: selectedPlayer,
                    game: game,
                    roundNumber: roundIndex + 1,
                    courtNumber: gameIndex + 1);

                if (statistic != null)
                {
                    Games.Add(statistic);
                }
            }
        }
    }

    /// <summary>
    /// Erstellt eine Spielstatistik aus Sicht des übergebenen Spielers.
    /// </summary>
    /// <param name="tournament">Das aktuelle Turnier.</param>
    /// <param name="selectedPlayer">Der ausgewählte Spieler.</param>
    /// <param name="game">Das Spiel.</param>
    /// <param name="roundNumber">Die Rundennummer.</param>
    /// <param name="courtNumber">Die Spielfeldnummer.</param>
    /// <returns>Die Spielstatistik oder <c>null</c>.</returns>
    private static PlayerGameStatistic? CreateGameStatistic(
        Turnier tournament,
        Spieler selectedPlayer,
        Spiel game,
        int roundNumber,
        int courtNumber)
    {
        // The player can sit in either slot of a side. The partner is whichever other number is on
        // that side.
        int selectedNumber = selectedPlayer.Nummer;

        // Side 1 is checked first. If a number appeared on both sides, side 1 would win.
        if (game.Spieler1 == selectedNumber || game.Partner1 == selectedNumber)
        {
            int partnerNumber = game.Spieler1 == selectedNumber
                ? game.Partner1
                : game.Spieler1;

            return new PlayerGameStatistic
            {
                Runde = roundNumber,
                Spielfeld = courtNumber,
                Partner = tournament.SpielerName(partnerNumber),
                Gegner = $"{tournament.SpielerName(game.Spieler2)} / {tournament.SpielerName(game.Partner2)}",
                EigenePunkte = game.Punkte1,
                GegnerPunkte = game.Punkte2
            };
        }

        if (game.Spieler2 == selectedNumber || game.Partner2 == selectedNumber)
        {
            int partnerNumber = game.Spieler2 == selectedNumber
                ? game.Partner2
                : game.Spieler2;

            return new PlayerGameStatistic
            {
                Runde = roundNumber,
                Spielfeld = courtNumber,
                Partner = tournament.SpielerName(partnerNumber),
                Gegner = $"{tournament.SpielerName(game.Spieler1)} / {tournament.SpielerName(game.Partner1)}",
                EigenePunkte = game.Punkte2,
                GegnerPunkte = game.Punkte1
            };
        }

        // A null result means the player is not in this game; the caller skips it.
        return null;
    }

    /// <summary>
    /// Liefert den vollständigen anzuzeigenden Spielernamen.
    /// </summary>
    /// <param name="player">Der Spieler.</param>
    /// <returns>Der vollständige Name.</returns>
    private static string GetFullPlayerName(Spieler player)
    {
        string vorname = player.Vorname?.Trim() ?? string.Empty;
        string nachname = player.Nachname?.Trim() ?? string.Empty;
        string fullName = $"{vorname} {nachname}".Trim();

        return string.IsNullOrWhiteSpace(fullName)
            ? $"Spieler {player.Nummer}"
            : fullName;
    }

    /// <summary>
    /// Baut die Übersicht der offenen Spiele auf.
    /// </summary>
    /// <param name="tournament">Das aktuelle Turnier.</param>
    /// <param name="selectedPlayer">Der ausgewählte Spieler.</param>
    private void BuildOpenGames(Turnier tournament, Spieler selectedPlayer)
    {
        OpenGames.Clear();

        if (tournament.Runden == null)
        {
            return;
        }

        for (int roundIndex = 0; roundIndex < tournament.Runden.Length; roundIndex++)
        {
            Runde round = tournament.Runden[roundIndex];

            // Every unprocessed round is listed here, including finished ones, so such a round
            // also appears in Games.
            if (round.Verarbeitet || round.Spiele == null)
            {
                continue;
            }

            for (int gameIndex = 0; gameIndex < round.Spiele.Count; gameIndex++)
            {
                Spiel game = round.Spiele[gameIndex];

                PlayerOpenGameStatistic? openGameStatistic = CreateOpenGameStatistic(
                    tournament: tournament,
                    selectedPlayer: selectedPlayer,
                    game: game,
                    roundNumber: roundIndex + 1,
                    courtNumber: gameIndex + 1);

                if (openGameStatistic != null)
                {
                    OpenGames.Add(openGameStatistic);
                }
            }
        }
    }

    /// <summary>
    /// Erstellt für ein offenes Spiel eine schlanke Anzeige aus Sicht des Spielers.
    /// </summary>
    /// <param name="tournament">Das aktuelle Turnier.</param>
    /// <param name="selectedPlayer">Der ausgewählte Spieler.</param>
    /// <param name="game">Das Spiel.</param>
    /// <param name="roundNumber">Die Rundennummer.</param>
    /// <param name="courtNumber">Die Spielfeldnummer.</param>
    /// <returns>Der Anzeigeeintrag oder <c>null</c>.</returns>
    private static PlayerOpenGameStatistic? CreateOpenGameStatistic(
        Turnier tournament,
        Spieler selectedPlayer,
        Spiel game,
        int roundNumber,
        int courtNumber)
    {
        int selectedNumber = selectedPlayer.Nummer;

        // Same slot logic as CreateGameStatistic, but with short names and a status text instead
        // of points.
        if (game.Spieler1 == selectedNumber || game.Partner1 == selectedNumber)
        {
            int partnerNumber = game.Spieler1 == selectedNumber
                ? game.Partner1
                : game.Spieler1;

            return new PlayerOpenGameStatistic
            {
                Runde = roundNumber,
                Spielfeld = courtNumber,
                Partner = tournament.SpielerKurzname(partnerNumber),
                Gegner = $"{tournament.SpielerKurzname(game.Spieler2)} / {tournament.SpielerKurzname(game.Partner2)}",
                Status = GetOpenGameStatus(game)
            };
        }

        if (game.Spieler2 == selectedNumber || game.Partner2 == selectedNumber)
        {
            int partnerNumber = game.Spieler2 == selectedNumber
                ? game.Partner2
                : game.Spieler2;

            return new PlayerOpenGameStatistic
            {
                Runde = roundNumber,
                Spielfeld = courtNumber,
                Partner = tournament.SpielerKurzname(partnerNumber),
                Gegner = $"{tournament.SpielerKurzname(game.Spieler1)} / {tournament.SpielerKurzname(game.Partner1)}",
                Status = GetOpenGameStatus(game)
            };
        }

        return null;
    }

    /// <summary>
    /// Liefert den Statustext für ein noch offenes Spiel.
    /// </summary>
    /// <param name="game">Das Spiel.</param>
    /// <returns>Der Statustext.</returns>
    private static string GetOpenGameStatus(Spiel game)
    {
        // Zero points on both sides is read as not started, so a recorded 0 : 0 result cannot be
        // told apart from that.
        if (game.Punkte1 == 0 && game.Punkte2 == 0)
        {
            return "Noch nicht begonnen";
        }

        // For example, points 15 and 12 give "Ergebnis in Bearbeitung: 15 : 12".
        return $"Ergebnis in Bearbeitung: {game.Punkte1} : {game.Punkte2}";
    }

    /// <summary>
    /// Baut die Partnerübersicht auf.
    /// </summary>
    /// <param name="tournament">Das aktuelle Turnier.</param>
    /// <param name="selectedPlayer">Der Spieler.</param>
    private void BuildPartner(Turnier tournament, Spieler selectedPlayer)
    {
        Partner.Clear();

        // A player without a partner list leaves the partner table empty.
        if (selectedPlayer.Partner == null)
        {
            return;
        }

        // Each number in the player's partner list becomes one row. Numbers with no matching
        // player are skipped, and repeated numbers give repeated rows.
        foreach (int partnerNummer in selectedPlayer.Partner)
        {
            Spieler? gamePartner = tournament.Spieler.FirstOrDefault(item => item.Nummer == partnerNummer);

            if (gamePartner == null)
            {
                continue;
            }

            Partner.Add(new PlayerGameStatistic
            {
                Partner = gamePartner.Name,
                Status = "Abgeschlossen"
            });
        }
    }

    /// <summary>
    /// Baut die Gegnerübersicht auf.
    /// </summary>
    /// <param name="tournament">Das aktuelle Turnier.</param>
    /// <param name="selectedPlayer">Der Spieler.</param>
    private void BuildGegner(Turnier tournament, Spieler selectedPlayer)
    {
        Gegner.Clear();

        // Same rules as BuildPartner, over the player's opponent list.
        if (selectedPlayer.Gegner == null)
        {
            return;
        }

        foreach (int gegnerNummer in selectedPlayer.Gegner)
        {
            Spieler? gegner = tournament.Spieler.FirstOrDefault(item => item.Nummer == gegnerNummer);

            if (gegner == null)
            {
                continue;
            }

            Gegner.Add(new PlayerGameStatistic
            {
                Gegner = gegner.Name,
                Status = "Abgeschlossen"
            });
        }
    }

    /// <summary>
    /// Wird aufgerufen, wenn der Dialog geschlossen werden soll.
    /// </summary>
    /// <param name="sender">Der Auslöser.</param>
    /// <param name="e">Das Routed Event Args.</param>
    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Wird aufgerufen, wenn die Hilfe zur aktuellen Seite geöffnet werden soll.
    /// </summary>
    /// <param name="sender">Der Auslöser.</param>
    /// <param name="e">Die Routed-Event-Argumente.</param>
    private void HelpButton_Click(object sender, RoutedEventArgs e)
    {
        HelpNavigation.ShowTopic(this, "Statistik.md");
    }
}
