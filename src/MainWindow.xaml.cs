/*
 * Serves as the main window's code-behind and as its own binding source. It holds the open
 * `Turnier` and exposes it through notifying properties, get-only ObservableCollections and
 * RelayCommands, whose enabled state is re-queried through `UpdateCommandStates`. Most actions
 * follow one path: change the model, let `Controller` recalculate where needed, rebuild the
 * display collections with `RefreshViews`, then write the JSON file with `SaveTournament`.
 * Selection properties for the open round, the listed round, the game and the player cascade into
 * refresh methods, so the order of assignments matters. The window also keeps a recent-files list,
 * imports and exports CSV, prints FlowDocuments, steers keyboard entry in the score grid, checks
 * for updates after first render and switches the UI language.
 */
using Schleifchenturnier.Wpf.Localization;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media;
using WpfApplication = System.Windows.Application;
using WpfBrushes = System.Windows.Media.Brushes;
using WpfTableColumn = System.Windows.Documents.TableColumn;
using WpfCursors = System.Windows.Input.Cursors;
using WpfDataGrid = System.Windows.Controls.DataGrid;
using WpfDataObjectPastingEventArgs = System.Windows.DataObjectPastingEventArgs;
using WpfDataGridCell = System.Windows.Controls.DataGridCell;
using WpfDataGridRow = System.Windows.Controls.DataGridRow;
using WpfDataGridCellInfo = System.Windows.Controls.DataGridCellInfo;
using WpfGridLength = System.Windows.GridLength;
using WpfKey = System.Windows.Input.Key;
using WpfKeyboard = System.Windows.Input.Keyboard;
using WpfKeyEventArgs = System.Windows.Input.KeyEventArgs;
using WpfProgress = System.Progress<double>;
using WpfRow = System.Windows.Documents.TableRow;
using WpfRun = System.Windows.Documents.Run;
using WpfMenuItem = System.Windows.Controls.MenuItem;
using WpfMessageBox = System.Windows.MessageBox;
using WpfMessageBoxButton = System.Windows.MessageBoxButton;
using WpfMessageBoxImage = System.Windows.MessageBoxImage;
using WpfMouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using WpfParagraph = System.Windows.Documents.Paragraph;
using WpfPrintDialog = System.Windows.Controls.PrintDialog;
using WpfPrintableDocument = System.Windows.Documents.IDocumentPaginatorSource;
using WpfVisibility = System.Windows.Visibility;
using WpfSaveFileDialog = Microsoft.Win32.SaveFileDialog;
using WpfScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility;
using WpfOpenFileDialog = Microsoft.Win32.OpenFileDialog;
using WpfSortDescription = System.ComponentModel.SortDescription;
using WpfSortDirection = System.ComponentModel.ListSortDirection;
using WpfTable = System.Windows.Documents.Table;
using WpfTableRowGroup = System.Windows.Documents.TableRowGroup;
using WpfTextBox = System.Windows.Controls.TextBox;
using WpfTextChangedEventArgs = System.Windows.Controls.TextChangedEventArgs;
using WpfWindow = System.Windows.Window;

namespace Schleifchenturnier.Wpf;

public partial class MainWindow : Window, INotifyPropertyChanged
{
    /// <summary>
    /// One options instance serves both tournament files and the recent-files list. Names are
    /// matched case-insensitively when reading, and output is indented when writing.
    /// </summary>
    private readonly JsonSerializerOptions _jsonOptions;
    private Turnier? _tournament;
    private string? _currentFilePath;
    /// <summary>
    /// The backing field holds the untranslated German source text. The `StatusText` getter
    /// translates it on every read, so a language switch only needs to raise PropertyChanged again.
    /// `_validationMessage` and `_currentRoundDurationText` follow the same pattern.
    /// </summary>
    private string _statusText = "Bereit";
    private string _validationMessage = string.Empty;
    private Spieler? _selectedPlayer;
    private SpielAnzeige? _selectedGame;
    private RundeAnzeige? _selectedRound;
    private int _selectedTabIndex;
    /// <summary>
    /// This limit is applied three times: when the list is loaded, after a file is added and when
    /// the list is written. So the stored list and the shown list both hold at most eight paths.
    /// </summary>
    private const int MaxRecentTournamentFiles = 8;
    private bool _isCalculationRunning;
    private string _playerSearchText = string.Empty;
    private ICollectionView? _playerView;
    private RankingTypeOption? _selectedRankingType;
    private SpielerRankingAnzeige? _selectedRankingPlayer;
    private RundeAnzeige? _selectedOpenRound;
    /// <summary>
    /// Ticks once per second for the lifetime of the window and recomputes the duration text of the
    /// selected open round. With no started round, the text stays "–".
    /// </summary>
    private readonly DispatcherTimer _roundDurationTimer;
    private string _currentRoundDurationText = "–";
    /// <summary>
    /// Re-entry guard for `CheckForUpdatesAsync`. A second automatic or manual check returns at
    /// once while one is still running.
    /// </summary>
    private bool _isUpdateCheckRunning;
    /// <summary>
    /// Makes the automatic check on first render run at most once, even though it is also
    /// unsubscribed after its first run.
    /// </summary>
    private bool _automaticUpdateCheckStarted;
    private readonly string _recentFilesSettingsPath;
    private Tip? _currentTip;
    /// <summary>
    /// Set while the turtle animation runs, so that repeated scores of 42 typed in quick succession
    /// do not start overlapping animations.
    /// </summary>
    private bool _turtleAnimationIsRunning;

    public bool IsTournamentOpen => Tournament != null;
    public bool HasRecentTournamentFiles => RecentTournamentFiles.Count > 0;
    /// <summary>
    /// Reads 0 when no open round is selected. The number comes from the `RundeAnzeige` wrapper,
    /// that is, the round's position in `Runden` plus one.
    /// </summary>
    public int CurrentRoundNumber => SelectedOpenRound?.Nummer ?? 0;
    public string CurrentRoundTitle => SelectedOpenRound == null
        ? LocalizationService.Translate("Keine offene Runde")
        : LocalizationService.Format("Runde {0}", SelectedOpenRound.Nummer);

    /// <summary>
    /// These counts are computed on each read and are not cached. The view only learns of new
    /// values when `RefreshViews` or `CloseCurrentTournament` raise their names.
    /// </summary>
    public int BlockedPlayerCount => Tournament?.Spieler?.Count(player => player.Blockiert) ?? 0;

    public int YouthPlayerCount => Tournament?.Spieler?.Count(player => player.Jugendlicher) ?? 0;

    public int OpenRoundCount => Tournament?.Runden?.Count(round => !round.Verarbeitet) ?? 0;

    public MainWindow()
    {
        // The recent-files list lives under the user's local application data folder. The folder
        // itself is created only when the list is first written.
        _recentFilesSettingsPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Schleifchenturnier",
            "recent-files.json");

        // These two collections are created before `InitializeComponent` and the rest after it.
        // All of them exist before `DataContext` is assigned further down, so bindings never see a
        // null collection.
        RankingTypes = [];
        OpenRounds = [];

        // Creates the named XAML elements that later code uses directly, such as `PlayerDataGrid`,
        // `CurrentRoundDataGrid`, the score column objects and the language overlay.
        InitializeComponent();

        _jsonOptions = new JsonSerializerOptions
        {
            WriteIndented = true,
            PropertyNameCaseInsensitive = true
        };

        CurrentRoundGames = [];
        RankingPlayers = [];
        RoundItems = [];
        SelectedRoundGames = [];
        RecentTournamentFiles = [];
        PlayerItems = [];
        CalculationLog = [];
        // Runs after the collection exists, so the persisted paths go straight into the bound
        // list.
        LoadRecentTournamentFiles();

        // Each command pairs an action with an optional CanExecute predicate. The predicates are
        // evaluated again whenever `UpdateCommandStates` invalidates the requery.
        OpenTournamentCommand = new RelayCommand(OpenTournament);

        SaveTournamentCommand = new RelayCommand(
            SaveTournament,
            () => Tournament != null);

        SaveTournamentAsCommand = new RelayCommand(
            SaveTournamentAs,
            () => Tournament != null);

        CloseTournamentCommand = new RelayCommand(
            CloseTournament,
            () => Tournament != null);

        ExitCommand = new RelayCommand(Close);

        AddPlayerCommand = new RelayCommand(
            AddPlayer,
            () => Tournament != null);

        RemovePlayerCommand = new RelayCommand(
            RemovePlayer,
            () => Tournament != null && SelectedPlayer != null);

        // At least four players are required, the same threshold `CreateRound` checks again when
        // it runs.
        CreateRoundCommand = new RelayCommand(
            CreateRound,
            () => Tournament?.Spieler != null && Tournament.Spieler.Length >= 4);

        // Enabled only when the selected open round can be finished, meaning it has games and
        // every game holds a non-zero, non-negative score. See `CanFinishCurrentRound`.
        FinishRoundCommand = new RelayCommand(
            FinishCurrentRound,
            CanFinishCurrentRound);

        PreviewCurrentRoundCommand = new RelayCommand(
            PreviewCurrentRound,
            HasCurrentRound);

        PrintCurrentRoundCommand = new RelayCommand(
            PrintCurrentRound,
            HasCurrentRound);

        PreviewRankingCommand = new RelayCommand(
            PreviewRanking,
            () => Tournament?.Spieler?.Length > 0);

        PrintRankingCommand = new RelayCommand(
            PrintRanking,
            () => Tournament?.Spieler?.Length > 0);

        PreviewSelectedRoundCommand = new RelayCommand(
            PreviewSelectedRound,
            () => SelectedRound != null);

        PrintSelectedRoundCommand = new RelayCommand(
            PrintSelectedRound,
            () => SelectedRound != null);

        PrintAllRoundsCommand = new RelayCommand(
            PrintAllRounds,
            CanPrintAllRounds);

        // The generic command receives the clicked `RecentTournamentItem` as its parameter. It is
        // disabled when that path no longer exists on disk, so a stale entry can only be pruned
        // when the action runs before the requery catches up.
        OpenRecentTournamentCommand = new RelayCommand<RecentTournamentItem>(
            OpenRecentTournament,
            item => item != null && File.Exists(item.FilePath));

        EditPlayerCommand = new RelayCommand(
            EditSelectedPlayer,
            () => Tournament != null && SelectedPlayer != null);

        ClearPlayerSearchCommand = new RelayCommand(
            ClearPlayerSearch,
            () => !string.IsNullOrWhiteSpace(PlayerSearchText));

        ShowPlayerStatisticsCommand = new RelayCommand(
            ShowSelectedPlayerStatistics,
            () => Tournament != null && SelectedRankingPlayer != null);

        ReopenSelectedRoundCommand = new RelayCommand(
            ReopenSelectedRound,
            CanReopenSelectedRound);

        DeleteOpenRoundCommand = new RelayCommand(
            DeleteSelectedOpenRound,
            CanDeleteSelectedOpenRound);

        EditTournamentCommand = new RelayCommand(
            EditTournament,
            () => Tournament != null);

        CreateTournamentCommand = new RelayCommand(CreateTournament);

        ManageClubsCommand = new RelayCommand(
            ManageClubs,
            () => Tournament != null);

        ExportPlayersCsvCommand = new RelayCommand(
            ExportPlayersCsv,
            () => Tournament?.Spieler != null && Tournament.Spieler.Length > 0);

        ImportPlayersCsvCommand = new RelayCommand(
            ImportPlayersCsv,
            () => Tournament != null);

        // Checks the displayed ranking rows rather than the player array, so an empty youth or
        // adult filter disables the export too.
        ExportRankingCsvCommand = new RelayCommand(
            ExportRankingCsv,
            () => Tournament != null && RankingPlayers.Count > 0);

        ShowHelpCommand = new RelayCommand(ShowHelp);

        ShowTipHelpCommand = new RelayCommand(
            ShowTipHelp,
            () => CurrentTip != null && !string.IsNullOrWhiteSpace(CurrentTip.HelpTopic));

        EditGameCommand = new RelayCommand(
            EditSelectedGame,
            CanEditSelectedGame);

        // The window binds to itself. This happens after all commands and collections exist, so
        // the first binding pass finds everything in place.
        DataContext = this;

        // The labels are German source texts translated for display. `CurrentRankingTitle` maps
        // the selected `RankingType` back to the same strings.
        RankingTypes.Add(new RankingTypeOption(RankingType.Overall, "Rangliste Gesamt"));
        RankingTypes.Add(new RankingTypeOption(RankingType.Youth, "Rangliste Jugendliche"));
        RankingTypes.Add(new RankingTypeOption(RankingType.Adults, "Rangliste Erwachsene"));

        // Selecting the first option runs `RefreshRanking`. With no tournament open yet, that call
        // only clears `RankingPlayers`.
        SelectedRankingType = RankingTypes[0];

        _roundDurationTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(1)
        };
        _roundDurationTimer.Tick += RoundDurationTimer_Tick;
        _roundDurationTimer.Start();

        CurrentTip = TipService.GetTipOfTheDay();

        // The language service raises a static event. Unsubscribing on `Closed` keeps the service
        // from holding a reference to the closed window through its handler.
        LocalizationService.LanguageChanged += LocalizationService_LanguageChanged;
        Closed += (_, _) => LocalizationService.LanguageChanged -= LocalizationService_LanguageChanged;
        // Sets the menu headers and the check mark for the active language once at startup. Later
        // changes go through `LocalizationService_LanguageChanged`.
        UpdateLanguageMenuChecks();

        // The automatic update check waits until the window has rendered, so any question dialog
        // it shows has a visible owner.
        ContentRendered += MainWindow_ContentRendered;
    }

    /// <summary>
    /// Swapping the tournament object raises the dependent properties and rebuilds every view.
    /// Assigning the same instance again does nothing, so code that changes the current tournament
    /// in place must call `RefreshViews` itself.
    /// </summary>
    public Turnier? Tournament
    {
        get => _tournament;
        private set
        {
            if (ReferenceEquals(_tournament, value))
            {
                return;
            }

            _tournament = value;

            OnPropertyChanged(nameof(Tournament));
            OnPropertyChanged(nameof(TournamentName));
            OnPropertyChanged(nameof(CurrentRoundStatus));
            OnPropertyChanged(nameof(IsTournamentOpen));

            RefreshViews();
            UpdateCommandStates();
        }
    }

    /// <summary>
    /// The title comes from the file path, not from `Turnier.Name`. For example, "Cup.json" gives
    /// "Cup". An unsaved tournament shows the program name.
    /// </summary>
    public string TournamentName
    {
        get
        {
            if (string.IsNullOrWhiteSpace(_currentFilePath))
            {
                return "Schleifchenturnier";
            }

            return Path.GetFileNameWithoutExtension(_currentFilePath);
        }
    }

    /// <summary>
    /// Returns the file name with its extension, such as "Cup.json". Unlike `StatusText`, the
    /// placeholder for no file is returned without translation.
    /// </summary>
    public string CurrentFileName
    {
        get
        {
            if (string.IsNullOrWhiteSpace(_currentFilePath))
            {
                return "Keine Datei geöffnet";
            }

            return Path.GetFileName(_currentFilePath);
        }
    }

    public string StatusText
    {
        get => LocalizationService.Translate(_statusText);

        // The comparison uses the raw source text. Setting the same German text again raises no
        // notification, even after the language has changed.
        private set
        {
            if (_statusText == value)
            {
                return;
            }

            _statusText = value;
            OnPropertyChanged(nameof(StatusText));
        }
    }

    public string ValidationMessage
    {
        get => LocalizationService.Translate(_validationMessage);

        private set
        {
            if (_validationMessage == value)
            {
                return;
            }

            _validationMessage = value;
            OnPropertyChanged(nameof(ValidationMessage));
        }
    }

    /// <summary>
    /// The checks run from most to least final. A round that is both `Verarbeitet` and `Fertig`
    /// reports "Verarbeitet", and a round that is neither reports "Offen".
    /// </summary>
    public string CurrentRoundStatus
    {
        get
        {
            var round = GetCurrentRound();

            if (round == null)
            {
                return LocalizationService.Translate("Nicht vorhanden");
            }

            if (round.Verarbeitet)
            {
                return LocalizationService.Translate("Verarbeitet");
            }

            if (round.Fertig)
            {
                return LocalizationService.Translate("Fertig, noch nicht verarbeitet");
            }

            return LocalizationService.Translate("Offen");
        }
    }

    /// <summary>
    /// Tab positions used in this file: 0 after closing a tournament, 1 after creating one, 2 after
    /// creating or reopening a round, and 3 after finishing a round.
    /// </summary>
    public int SelectedTabIndex
    {
        get => _selectedTabIndex;

        set
        {
            if (_selectedTabIndex == value)
            {
                return;
            }

            _selectedTabIndex = value;
            OnPropertyChanged(nameof(SelectedTabIndex));
        }
    }

    public string CurrentRoundDurationText
    {
        get => LocalizationService.Translate(_currentRoundDurationText);

        private set
        {
            if (_currentRoundDurationText == value)
            {
                return;
            }

            _currentRoundDurationText = value;
            OnPropertyChanged(nameof(CurrentRoundDurationText));
        }
    }

    /// <summary>
    /// The display collections are get-only. The refresh methods clear and refill them, so bound
    /// controls keep the same instance throughout the window's life.
    /// </summary>
    public ObservableCollection<SpielAnzeige> CurrentRoundGames { get; }
    public ObservableCollection<SpielerRankingAnzeige> RankingPlayers { get; }
    public ObservableCollection<RundeAnzeige> RoundItems { get; }
    public ObservableCollection<SpielAnzeige> SelectedRoundGames { get; }
    public ObservableCollection<RecentTournamentItem> RecentTournamentFiles { get; }
    public ObservableCollection<SpielerAnzeige> PlayerItems { get; }
    public ObservableCollection<CalculationLogEntry> CalculationLog { get; }

    public ObservableCollection<RankingTypeOption> RankingTypes { get; }
    public ObservableCollection<RundeAnzeige> OpenRounds { get; }

    public Spieler? SelectedPlayer
    {
        get => _selectedPlayer;

        // Changing the player selection re-queries commands such as `RemovePlayerCommand` and
        // `EditPlayerCommand`, whose predicates depend on it.
        set
        {
            if (ReferenceEquals(_selectedPlayer, value))
            {
                return;
            }

            _selectedPlayer = value;

            OnPropertyChanged(nameof(SelectedPlayer));
            UpdateCommandStates();
        }
    }

    public SpielAnzeige? SelectedGame
    {
        get => _selectedGame;

        set
        {
            if (ReferenceEquals(_selectedGame, value))
            {
                return;
            }

            _selectedGame = value;

            OnPropertyChanged(nameof(SelectedGame));
            UpdateCommandStates();
        }
    }

    public RundeAnzeige? SelectedRound
    {
        get => _selectedRound;

        // The setter rebuilds `SelectedRoundGames` at once. Because `RefreshRoundItems` assigns
        // this property after rebuilding the list, that rebuild also refills the game list of the
        // listed round.
        set
        {
            if (ReferenceEquals(_selectedRound, value))
            {
                return;
            }

            _selectedRound = value;

            OnPropertyChanged(nameof(SelectedRound));
            RefreshSelectedRoundGames();
            UpdateCommandStates();
        }
    }

    public RankingTypeOption? SelectedRankingType
    {
        get => _selectedRankingType;

        // A new ranking type rebuilds `RankingPlayers` with the matching filter. `RefreshRanking`
        // then raises `CurrentRankingTitle`.
        set
        {
            if (ReferenceEquals(_selectedRankingType, value))
            {
                return;
            }

            _selectedRankingType = value;

            OnPropertyChanged(nameof(SelectedRankingType));
            RefreshRanking();
        }
    }

    public string CurrentRankingTitle
    {
        get
        {
            // A null selection falls through to the overall title, matching the
            // `RankingType.Overall` default used in `RefreshRanking`.
            var text = SelectedRankingType?.Value switch
            {
                RankingType.Youth => "Rangliste Jugendliche",
                RankingType.Adults => "Rangliste Erwachsene",
                _ => "Rangliste Gesamt"
            };

            return LocalizationService.Translate(text);
        }
    }

    public SpielerRankingAnzeige? SelectedRankingPlayer
    {
        get => _selectedRankingPlayer;

        set
        {
            if (ReferenceEquals(_selectedRankingPlayer, value))
            {
                return;
            }

            _selectedRankingPlayer = value;
            OnPropertyChanged(nameof(SelectedRankingPlayer));
            UpdateCommandStates();
        }
    }

    public RundeAnzeige? SelectedOpenRound
    {
        get => _selectedOpenRound;

        // `SelectedGame` is cleared first, so the edit command cannot act on a game from the round
        // that was selected before. The game list, the duration text and the round header
        // properties are then rebuilt for the new round.
        set
        {
            if (ReferenceEquals(_selectedOpenRound, value))
            {
                return;
            }

            _selectedOpenRound = value;
            SelectedGame = null;

            OnPropertyChanged(nameof(SelectedOpenRound));

            RefreshCurrentRoundGames();
            UpdateCurrentRoundDuration();
            OnPropertyChanged(nameof(CurrentRoundNumber));
            OnPropertyChanged(nameof(CurrentRoundTitle));
            OnPropertyChanged(nameof(CurrentRoundStatus));
            UpdateCommandStates();
        }
    }

    /// <summary>
    /// No open tournament, or a mode without its own case, falls to the default text.
    /// </summary>
    public string PairingModeText =>
        LocalizationService.Translate(
            Tournament?.Paarungsmodus switch
            {
                Paarungsmodus.GemischteDoppel => "Gemischte Doppel",
                Paarungsmodus.FreiePaarung => "Freie Paarungen",
                Paarungsmodus.Vereinsgemischt => "Gemischte Doppel (Verein)",
                _ => "Erwachsene und Jugendliche"
            });


    /// <summary>
    /// When `BestOf` is above 1, the score columns hold won sets; otherwise they hold points. With
    /// no tournament, the lifted comparison is false and the points headers show.
    /// </summary>
    public string Team1ScoreHeader =>
        LocalizationService.Translate(Tournament?.BestOf > 1 ? "Sätze Team 1" : "Punkte Team 1");

    public string Team2ScoreHeader =>
        LocalizationService.Translate(Tournament?.BestOf > 1 ? "Sätze Team 2" : "Punkte Team 2");

    public bool HasTournament => Tournament != null;

    public ICommand OpenTournamentCommand { get; }
    public ICommand SaveTournamentCommand { get; }
    public ICommand SaveTournamentAsCommand { get; }
    public ICommand CloseTournamentCommand { get; }
    public ICommand ExitCommand { get; }

    public ICommand AddPlayerCommand { get; }
    public ICommand RemovePlayerCommand { get; }

    public ICommand CreateRoundCommand { get; }
    public ICommand FinishRoundCommand { get; }
    public ICommand PreviewCurrentRoundCommand { get; }
    public ICommand PrintCurrentRoundCommand { get; }

    public ICommand PreviewRankingCommand { get; }
    public ICommand PrintRankingCommand { get; }

    public ICommand PreviewSelectedRoundCommand { get; }
    public ICommand PrintSelectedRoundCommand { get; }
    public ICommand PrintAllRoundsCommand { get; }
    public ICommand OpenRecentTournamentCommand { get; }
    public ICommand EditPlayerCommand { get; }
    public ICommand ClearPlayerSearchCommand { get; }
    public ICommand ShowPlayerStatisticsCommand { get; }
    public ICommand ReopenSelectedRoundCommand { get; }
    public ICommand DeleteOpenRoundCommand { get; }
    public ICommand EditTournamentCommand { get; }
    public ICommand CreateTournamentCommand { get; }
    public ICommand ManageClubsCommand { get; }
    public ICommand ExportPlayersCsvCommand { get; }
    public ICommand ImportPlayersCsvCommand { get; }
    public ICommand ExportRankingCsvCommand { get; }

    public ICommand ShowHelpCommand { get; }

    public ICommand ShowTipHelpCommand { get; }

    public ICommand EditGameCommand { get; }

    /// <summary>
    /// Cancelling the dialog returns without touching the open tournament. Opening another file
    /// does not ask before replacing the current one.
    /// </summary>
    private void OpenTournament()
    {

        var openFileDialog = new WpfOpenFileDialog
        {
            Title = LocalizationService.Translate("Turnier öffnen"),
            Filter = LocalizationService.Translate("JSON-Dateien (*.json)|*.json|Alle Dateien (*.*)|*.*"),
            CheckFileExists = true,
            Multiselect = false
        };

        if (openFileDialog.ShowDialog(this) != true)
        {
            return;
        }

        LoadTournamentFromFile(openFileDialog.FileName);


    }

    /// <summary>
    /// Reads, deserializes and normalizes the file completely before anything is assigned. A
    /// failure while reading, parsing or normalizing therefore leaves the previously open
    /// tournament in place.
    /// </summary>
    private void LoadTournamentFromFile(string filePath)
    {
        try
        {
            var json = File.ReadAllText(filePath);

            var tournament = JsonSerializer.Deserialize<Turnier>(json, _jsonOptions);

            if (tournament == null)
            {
                throw new InvalidDataException(
                    "Die Datei enthält keine gültigen Turnierdaten.");
            }

            // A missing or non-positive court count falls back to 6, the same default
            // `CreateTournament` uses.
            if (tournament.Spielfelder <= 0)
            {
                tournament.Spielfelder = 6;
            }

            NormalizeTournament(tournament);

            // The path is set before the tournament, so the `TournamentName` and `CurrentFileName`
            // notifications raised inside the `Tournament` setter already see the new file.
            _currentFilePath = filePath;
            Tournament = tournament;

            // The ranking is recalculated after the setter has run `RefreshViews`. The second
            // `RefreshViews` makes the displayed ranking reflect the recalculated values.
            Controller.RecalculateRanking(Tournament);
            RefreshViews();

            AddRecentTournamentFile(filePath);

            ValidationMessage = string.Empty;
            StatusText = $"Turnier „{CurrentFileName}“ wurde geöffnet.";

            OnPropertyChanged(nameof(CurrentFileName));
            OnPropertyChanged(nameof(TournamentName));
            OnPropertyChanged(nameof(IsTournamentOpen));
        }
        catch (JsonException exception)
        {
            ShowError("Die JSON-Datei konnte nicht gelesen werden.", exception);
        }
        catch (IOException exception)
        {
            ShowError("Die Datei konnte nicht geöffnet werden.", exception);
        }
        catch (Exception exception)
        {
            ShowError("Beim Öffnen des Turniers ist ein Fehler aufgetreten.", exception);
        }
    }

    /// <summary>
    /// Asks for confirmation before closing. A tournament that was never saved is discarded without
    /// a save prompt.
    /// </summary>
    private void CloseTournament()
    {
        if (Tournament == null)
            return;

        if (!MessageWindow.ShowQuestion(
                this,
                "Turnier schließen?",
                "Soll das aktuell geöffnete Turnier geschlossen werden?"))
            return;

        CloseCurrentTournament();
    }

    /// <summary>
    /// Setting `Tournament` to null already runs `RefreshViews`, which empties most lists. The
    /// explicit resets that follow clear the selections and the search, plus `CalculationLog`,
    /// which no refresh method touches.
    /// </summary>
    private void CloseCurrentTournament()
    {
        Tournament = null;
        _currentFilePath = null;

        SelectedPlayer = null;
        SelectedGame = null;
        SelectedRound = null;
        SelectedOpenRound = null;
        SelectedRankingPlayer = null;
        // Clearing the search text here means the next tournament opens with an unfiltered player
        // view.
        PlayerSearchText = string.Empty;

        CurrentRoundGames.Clear();
        RankingPlayers.Clear();
        RoundItems.Clear();
        SelectedRoundGames.Clear();
        OpenRounds.Clear();
        CalculationLog.Clear();

        ValidationMessage = string.Empty;
        StatusText = "Kein Turnier geöffnet.";
        SelectedTabIndex = 0;

        OnPropertyChanged(nameof(Tournament));
        OnPropertyChanged(nameof(IsTournamentOpen));
        OnPropertyChanged(nameof(CurrentFileName));
        OnPropertyChanged(nameof(TournamentName));
        OnPropertyChanged(nameof(CurrentRoundNumber));
        OnPropertyChanged(nameof(CurrentRoundTitle));
        OnPropertyChanged(nameof(CurrentRoundStatus));
        OnPropertyChanged(nameof(BlockedPlayerCount));
        OnPropertyChanged(nameof(YouthPlayerCount));
        OnPropertyChanged(nameof(OpenRoundCount));
        OnPropertyChanged(nameof(PairingModeText));
        // With `SelectedOpenRound` now null, this sets the duration text back to "–".
        UpdateCurrentRoundDuration();

        UpdateCommandStates();
    }

    private void OpenRecentTournament(RecentTournamentItem? item)
    {
        if (item == null)
        {
            return;
        }

        // A file that has vanished is removed from the list and the shortened list is written
        // back, so it will not appear again on the next start.
        if (!File.Exists(item.FilePath))
        {
            RemoveRecentTournamentFile(item.FilePath);

            MessageWindow.ShowWarning(
                this,
                "Datei nicht gefunden",
                "Die ausgewählte Turnierdatei existiert nicht mehr.");

            return;
        }

        LoadTournamentFromFile(item.FilePath);
    }

    /// <summary>
    /// Blank paths are dropped, duplicates that differ only in letter case are removed, and at most
    /// eight entries are kept. For example, ["a.json", "A.JSON", "", "b.json"] becomes two entries:
    /// "a.json" and "b.json".
    /// </summary>
    private void LoadRecentTournamentFiles()
    {
        RecentTournamentFiles.Clear();

        try
        {
            if (!File.Exists(_recentFilesSettingsPath))
            {
                return;
            }

            var json = File.ReadAllText(_recentFilesSettingsPath);
            // Read without `_jsonOptions`, because the stored data is a plain JSON array of
            // strings. Any read or parse error lands in the empty catch below, and the list stays
            // empty.
            var paths = JsonSerializer.Deserialize<string[]>(json);

            if (paths == null)
            {
                return;
            }

            foreach (var path in paths
                .Where(path => !string.IsNullOrWhiteSpace(path))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Take(MaxRecentTournamentFiles))
            {
                RecentTournamentFiles.Add(new RecentTournamentItem(path));
            }
        }
        catch
        {
            // Beschädigte oder nicht vorhandene Verlaufsdaten werden ignoriert.
        }

        OnPropertyChanged(nameof(HasRecentTournamentFiles));
    }

    /// <summary>
    /// Moves the opened file to the top of the list. The path is first made absolute, then any
    /// entry equal to it ignoring case is dropped. For example, [A, B, C] with B opened becomes [B,
    /// A, C]; with eight entries and a new file, the oldest entry falls off the end.
    /// </summary>
    private void AddRecentTournamentFile(string filePath)
    {
        var normalizedPath = Path.GetFullPath(filePath);

        var updatedPaths = RecentTournamentFiles
            .Select(item => item.FilePath)
            .Where(path => !string.Equals(
                path,
                normalizedPath,
                StringComparison.OrdinalIgnoreCase))
            .ToList();

        updatedPaths.Insert(0, normalizedPath);

        var limitedPaths = updatedPaths
            .Take(MaxRecentTournamentFiles)
            .ToList();

        RecentTournamentFiles.Clear();

        foreach (var path in limitedPaths)
        {
            RecentTournamentFiles.Add(new RecentTournamentItem(path));
        }

        SaveRecentTournamentFiles();
        OnPropertyChanged(nameof(HasRecentTournamentFiles));
    }

    /// <summary>
    /// Matches the stored path ignoring case. The list is written back even when nothing matched.
    /// </summary>
    private void RemoveRecentTournamentFile(string filePath)
    {
        var recentFile = RecentTournamentFiles.FirstOrDefault(recent =>
            string.Equals(
                recent.FilePath,
                filePath,
                StringComparison.OrdinalIgnoreCase));

        if (recentFile != null)
        {
            RecentTournamentFiles.Remove(recentFile);
        }

        SaveRecentTournamentFiles();
        OnPropertyChanged(nameof(HasRecentTournamentFiles));
    }

    /// <summary>
    /// Creates the settings folder if needed and writes the paths indented through `_jsonOptions`.
    /// Write errors are swallowed, so an unwritable history never interrupts work on the
    /// tournament.
    /// </summary>
    private void SaveRecentTournamentFiles()
    {
        try
        {
            var directory = Path.GetDirectoryName(_recentFilesSettingsPath);

            if (!string.IsNullOrWhiteSpace(directory))
            {
                Directory.CreateDirectory(directory);
            }

            var paths = RecentTournamentFiles
                .Select(item => item.FilePath)
                .Take(MaxRecentTournamentFiles)
                .ToArray();

            var json = JsonSerializer.Serialize(paths, _jsonOptions);
            File.WriteAllText(_recentFilesSettingsPath, json);
        }
        catch
        {
            // Die Turnierdatei bleibt geöffnet, auch wenn der Verlauf nicht geschrieben werden kann.
        }
    }

    /// <summary>
    /// A tournament without a path, such as a new one, goes through Save As, so the user picks a
    /// file first.
    /// </summary>
    private void SaveTournament()
    {
        if (Tournament == null)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(_currentFilePath))
        {
            SaveTournamentAs();
            return;
        }

        SaveToFile(_currentFilePath);
    }

    /// <summary>
    /// Offers the current file name, or a default name for a new tournament. The chosen path
    /// becomes the current file before writing, and the window title follows through the two
    /// notifications.
    /// </summary>
    private void SaveTournamentAs()
    {
        if (Tournament == null)
        {
            return;
        }

        var saveFileDialog = new WpfSaveFileDialog
        {
            Title = LocalizationService.Translate("Turnier speichern"),
            Filter = LocalizationService.Translate("JSON-Dateien (*.json)|*.json|Alle Dateien (*.*)|*.*"),
            DefaultExt = ".json",
            AddExtension = true,
            OverwritePrompt = true,
            FileName = string.IsNullOrWhiteSpace(_currentFilePath)
                ? "Schleifchenturnier.json"
                : Path.GetFileName(_currentFilePath)
        };

        if (saveFileDialog.ShowDialog(this) != true)
        {
            return;
        }

        _currentFilePath = saveFileDialog.FileName;
        OnPropertyChanged(nameof(CurrentFileName));
        OnPropertyChanged(nameof(TournamentName));

        SaveToFile(saveFileDialog.FileName);
    }

    /// <summary>
    /// Serializes the whole `Turnier` graph with `_jsonOptions` and overwrites the target. Errors
    /// are shown through `ShowError` and not rethrown, so callers continue after a failed write.
    /// </summary>
    private void SaveToFile(string filePath)
    {
        if (Tournament == null)
        {
            return;
        }

        try
        {
            // The backup is copied before the file is overwritten. Its name carries a timestamp to
            // the second, for example "Turnier-Backup-20240101-120000.json". A backup of the same
            // second is kept and not overwritten.
            CreateBackup(filePath);

            // The JSON is built only after the backup copy exists, so an error during
            // serialization leaves both the backup and the original file intact.
            var json = JsonSerializer.Serialize(Tournament, _jsonOptions);
            File.WriteAllText(filePath, json);

            ValidationMessage = string.Empty;
            StatusText = $"Turnier wurde als „{Path.GetFileName(filePath)}“ gespeichert.";
        }
        catch (IOException exception)
        {
            ShowError("Die Turnierdatei konnte nicht gespeichert werden.", exception);
        }
        catch (Exception exception)
        {
            ShowError("Beim Speichern ist ein Fehler aufgetreten.", exception);
        }
    }

    /// <summary>
    /// Copies the existing file next to itself before it is overwritten. The first save to a new
    /// path finds no file and makes no backup, and a path without a directory part is skipped.
    /// </summary>
    private static void CreateBackup(string filePath)
    {
        if (!File.Exists(filePath))
        {
            return;
        }

        var directory = Path.GetDirectoryName(filePath);

        if (string.IsNullOrWhiteSpace(directory))
        {
            return;
        }

        var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filePath);
        var extension = Path.GetExtension(filePath);

        var backupFileName =
            $"{fileNameWithoutExtension}-Backup-{DateTime.Now:yyyyMMdd-HHmmss}{extension}";

        var backupPath = Path.Combine(
            directory,
            backupFileName);

        if (!File.Exists(backupPath))
        {
            File.Copy(filePath, backupPath, overwrite: false);
        }
    }

    /// <summary>
    /// Builds an empty tournament with defaults (6 courts, 21 points per set, best of 3) and lets
    /// `TournamentEditWindow` fill in the details. If the dialog is cancelled, the new object is
    /// discarded and any open tournament stays unchanged.
    /// </summary>
    private void CreateTournament()
    {
        if (Tournament != null)
        {
            var result = MessageWindow.ShowQuestion(
                this,
                "Neues Turnier erstellen?",
                "Das aktuell geöffnete Turnier wird geschlossen. Nicht gespeicherte Änderungen können verloren gehen.");

            if (!result)
            {
                return;
            }
        }

        var tournament = new Turnier
        {
            Spielfelder = 6,
            PunkteProSatz = 21,
            BestOf = 3,
            MehrfachGegner = false,
            Spieler = [],
            Runden = [],
            Runde = 0
        };

        var editWindow = new TournamentEditWindow(tournament, TournamentEditMode.CreateNewTournament)
        {
            Owner = this
        };

        if (editWindow.ShowDialog() != true)
        {
            return;
        }

        // The dialog's results are copied back field by field; the window itself is not assumed to
        // have written them into `tournament`.
        tournament.Name = editWindow.TurnierName;
        tournament.Ort = editWindow.TurnierOrt;
        tournament.TurnierDatum = editWindow.TurnierDatum;
        tournament.Spielfelder = editWindow.Spielfelder;
        tournament.MehrfachGegner = editWindow.MehrfachGegner;
        tournament.PunkteProSatz = editWindow.PunkteProSatz;
        tournament.BestOf = editWindow.BestOf;
        tournament.Paarungsmodus = editWindow.Paarungsmodus;

        // Clearing the path makes the window title show the program name, and the first save of
        // this tournament goes through Save As.
        _currentFilePath = null;
        Tournament = tournament;

        PlayerSearchText = string.Empty;
        SelectedPlayer = null;
        SelectedOpenRound = null;
        SelectedRound = null;
        SelectedGame = null;

        RefreshViews();

        // Switches to tab 1 after creation.
        SelectedTabIndex = 1;

        OnPropertyChanged(nameof(CurrentFileName));
        OnPropertyChanged(nameof(TournamentName));
        OnPropertyChanged(nameof(IsTournamentOpen));

        StatusText = "Neues Turnier wurde erstellt. Bitte fügen Sie Spieler hinzu.";
    }

    /// <summary>
    /// Edits the open tournament in place. Because the reference stays the same, the `Tournament`
    /// setter does not fire, so the properties are raised by hand and the views rebuilt before
    /// saving.
    /// </summary>
    private void EditTournament()
    {
        if (Tournament == null)
        {
            return;
        }

        var editWindow = new TournamentEditWindow(Tournament, TournamentEditMode.Edit)
        {
            Owner = this
        };

        if (editWindow.ShowDialog() != true)
        {
            return;
        }

        Tournament.Name = editWindow.TurnierName;
        Tournament.Ort = editWindow.TurnierOrt;
        Tournament.TurnierDatum = editWindow.TurnierDatum;
        Tournament.Spielfelder = editWindow.Spielfelder;
        Tournament.MehrfachGegner = editWindow.MehrfachGegner;
        Tournament.PunkteProSatz = editWindow.PunkteProSatz;
        Tournament.BestOf = editWindow.BestOf;
        Tournament.Paarungsmodus = editWindow.Paarungsmodus;

        OnPropertyChanged(nameof(Tournament));
        OnPropertyChanged(nameof(PairingModeText));
        OnPropertyChanged(nameof(TournamentName));
        OnPropertyChanged(nameof(CurrentFileName));

        RefreshViews();

        // Saves straight away. An unsaved tournament therefore triggers the Save As dialog at this
        // point.
        SaveTournament();

        StatusText = "Die Turniereigenschaften wurden gespeichert.";
    }

    /// <summary>
    /// The club window receives the live tournament. On OK, the views and the player grid are
    /// refreshed and the tournament is saved; on cancel, nothing is refreshed or saved.
    /// </summary>
    private void ManageClubs()
    {
        if (Tournament == null)
        {
            return;
        }

        var clubWindow = new ClubManagementWindow(Tournament)
        {
            Owner = this
        };

        if (clubWindow.ShowDialog() != true)
        {
            return;
        }

        RefreshViews();
        RefreshPlayerList();

        SaveTournament();

        StatusText = "Die Vereinsliste wurde aktualisiert.";
    }

    /// <summary>
    /// Writes one semicolon-separated row per player, sorted by last name and then first name. The
    /// header names are the ones `ImportPlayersCsv` looks up, so an exported file can be imported
    /// again.
    /// </summary>
    private void ExportPlayersCsv()
    {
        if (Tournament?.Spieler == null)
        {
            return;
        }

        var saveFileDialog = new WpfSaveFileDialog
        {
            Title = LocalizationService.Translate("Spieler als CSV exportieren"),
            Filter = LocalizationService.Translate("CSV-Dateien (*.csv)|*.csv|Alle Dateien (*.*)|*.*"),
            DefaultExt = ".csv",
            AddExtension = true,
            FileName = "Spieler.csv"
        };

        if (saveFileDialog.ShowDialog(this) != true)
        {
            return;
        }

        try
        {
            var lines = new List<string>
            {
                "Nummer;Vorname;Nachname;Geschlecht;Jugendlicher;Blockiert;VereinNummer;Verein;FesterPartner"
            };

            foreach (var player in Tournament.Spieler
                .OrderBy(player => player.Nachname)
                .ThenBy(player => player.Vorname))
            {
                // Looks up the club name by `VereinNummer` for readability. With no club or no
                // match, `club?.Name` is null and that cell is written through
                // `CsvUtility.Escape`.
                var club = Tournament.Vereine?
                    .FirstOrDefault(item => item.Nummer == player.VereinNummer);

                lines.Add(string.Join(";", new[]
                {
                    player.Nummer.ToString(),
                    CsvUtility.Escape(player.Vorname),
                    CsvUtility.Escape(player.Nachname),
                    player.Geschlecht.ToString(),
                    ToCsvBoolean(player.Jugendlicher),
                    ToCsvBoolean(player.Blockiert),
                    player.VereinNummer.ToString(),
                    CsvUtility.Escape(club?.Name),
                    player.FesterPartner.ToString()
                }));
            }

            // `new UTF8Encoding(true)` writes a byte order mark, which helps spreadsheet programs
            // recognize umlauts in the file.
            File.WriteAllLines(
                saveFileDialog.FileName,
                lines,
                new UTF8Encoding(true));

            MessageWindow.ShowInfo(
                this,
                "Spieler exportiert",
                $"{Tournament.Spieler.Length} Spieler wurden erfolgreich exportiert.");
        }
        catch (Exception exception)
        {
            ShowError("Die Spielerliste konnte nicht exportiert werden.", exception);
        }
    }

    private static string ToCsvBoolean(bool value)
        => value ? "Ja" : "Nein";

    /// <summary>
    /// The import is all or nothing at the parsing stage. Every data line is parsed first, and if
    /// any line fails, up to ten error messages are shown and no player is changed.
    /// </summary>
    private void ImportPlayersCsv()
    {
        if (Tournament == null)
        {
            return;
        }

        var openFileDialog = new WpfOpenFileDialog
        {
            Title = LocalizationService.Translate("Spieler aus CSV importieren"),
            Filter = LocalizationService.Translate("CSV-Dateien (*.csv)|*.csv|Alle Dateien (*.*)|*.*"),
            CheckFileExists = true,
            Multiselect = false
        };

        if (openFileDialog.ShowDialog(this) != true)
        {
            return;
        }

        try
        {
            var lines = File.ReadAllLines(
                openFileDialog.FileName,
                Encoding.UTF8);

            // A header row plus at least one more line is required. A file holding only the header
            // counts as empty.
            if (lines.Length < 2)
            {
                throw new InvalidDataException(
                    "Die CSV-Datei enthält keine Spielerdaten.");
            }

            var columns = CreateColumnMap(
                CsvUtility.ParseLine(lines[0]));

            ValidateRequiredPlayerColumns(columns);

            var records = new List<PlayerCsvRecord>();
            var errors = new List<string>();

            for (var lineIndex = 1; lineIndex < lines.Length; lineIndex++)
            {
                // Line numbers in the messages match the file. For example, index 1, the first
                // line after the header, is reported as "Zeile 2". Blank lines are skipped but
                // still counted.
                var lineNumber = lineIndex + 1;

                if (string.IsNullOrWhiteSpace(lines[lineIndex]))
                {
                    continue;
                }

                try
                {
                    var values = CsvUtility.ParseLine(lines[lineIndex]);

                    records.Add(ParsePlayerCsvRecord(
                        values,
                        columns,
                        lineNumber));
                }
                catch (Exception exception)
                {
                    errors.Add($"Zeile {lineNumber}: {exception.Message}");
                }
            }

            if (errors.Count > 0)
            {
                MessageWindow.ShowError(
                    this,
                    "CSV-Import nicht möglich",
                    string.Join(Environment.NewLine, errors.Take(10)));

                return;
            }

            // `ApplyPlayerImport` can still throw, for example when a player number appears twice.
            // That exception reaches the outer catch and is shown through `ShowError`.
            ApplyPlayerImport(records);

            RefreshViews();
            RefreshPlayerList();

            SaveTournament();

            MessageWindow.ShowInfo(
                this,
                "Spieler importiert",
                $"{records.Count} Datensätze wurden erfolgreich verarbeitet.");
        }
        catch (Exception exception)
        {
            ShowError("Die Spielerliste konnte nicht importiert werden.", exception);
        }
    }

    /// <summary>
    /// Maps each header name to its column index, trimmed and ignoring case, so " vorname " finds
    /// the "Vorname" column and the columns may come in any order. Blank header cells are skipped.
    /// Two identical names make `ToDictionary` throw, which ends the import through the outer
    /// catch.
    /// </summary>
    private static Dictionary<string, int> CreateColumnMap(
        IReadOnlyList<string> header)
    {
        return header
            .Select((name, index) => new { Name = name.Trim(), Index = index })
            .Where(item => !string.IsNullOrWhiteSpace(item.Name))
            .ToDictionary(
                item => item.Name,
                item => item.Index,
                StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Only number, first name and last name are required. Every other column may be missing, and
    /// its fields take their defaults in `ParsePlayerCsvRecord`.
    /// </summary>
    private static void ValidateRequiredPlayerColumns(
        IReadOnlyDictionary<string, int> columns)
    {
        string[] requiredColumns =
        [
            "Nummer",
            "Vorname",
            "Nachname"
        ];

        var missingColumns = requiredColumns
            .Where(column => !columns.ContainsKey(column))
            .ToArray();

        if (missingColumns.Length > 0)
        {
            throw new InvalidDataException(
                "Folgende Pflichtspalten fehlen: " +
                string.Join(", ", missingColumns));
        }
    }

    /// <summary>
    /// Validates the three required fields and throws `InvalidDataException` with a German message.
    /// `ImportPlayersCsv` prefixes that message with the line number. The optional fields never
    /// throw, except a yes/no cell that holds an unknown word.
    /// </summary>
    private static PlayerCsvRecord ParsePlayerCsvRecord(
        IReadOnlyList<string> values,
        IReadOnlyDictionary<string, int> columns,
        int lineNumber)
    {
        var number = ParseRequiredInteger(
            GetCsvValue(values, columns, "Nummer"),
            "Nummer");

        var firstName = GetCsvValue(values, columns, "Vorname")
            .Trim();

        var lastName = GetCsvValue(values, columns, "Nachname")
            .Trim();

        // The number must be a positive integer. "0" or "-3" are rejected here, while text such as
        // "abc" already fails in `ParseRequiredInteger`.
        if (number <= 0)
        {
            throw new InvalidDataException(
                "Die Spielernummer muss größer als 0 sein.");
        }

        if (string.IsNullOrWhiteSpace(firstName))
        {
            throw new InvalidDataException("Der Vorname fehlt.");
        }

        if (string.IsNullOrWhiteSpace(lastName))
        {
            throw new InvalidDataException("Der Nachname fehlt.");
        }

        return new PlayerCsvRecord
        {
            LineNumber = lineNumber,
            Nummer = number,
            Vorname = firstName,
            Nachname = lastName,
            Geschlecht = ParseGender(
                GetCsvValue(values, columns, "Geschlecht")),
            Jugendlicher = ParseCsvBoolean(
                GetCsvValue(values, columns, "Jugendlicher")),
            Blockiert = ParseCsvBoolean(
                GetCsvValue(values, columns, "Blockiert")),
            VereinNummer = ParseOptionalInteger(
                GetCsvValue(values, columns, "VereinNummer")),
            FesterPartner = ParseOptionalInteger(
                GetCsvValue(values, columns, "FesterPartner"))
        };
    }

    /// <summary>
    /// A missing column or a short row yields an empty string instead of an index error. For
    /// example, a row with three values and "Geschlecht" at index 3 gives "", which then parses as
    /// `Geschlecht.Unbekannt`.
    /// </summary>
    private static string GetCsvValue(
        IReadOnlyList<string> values,
        IReadOnlyDictionary<string, int> columns,
        string columnName)
    {
        if (!columns.TryGetValue(columnName, out var index) ||
            index < 0 ||
            index >= values.Count)
        {
            return string.Empty;
        }

        return values[index];
    }

    /// <summary>
    /// `int.TryParse` uses the current culture and the default integer style, which allows
    /// surrounding spaces; " 12 " parses to 12.
    /// </summary>
    private static int ParseRequiredInteger(
        string value,
        string fieldName)
    {
        if (!int.TryParse(value, out var number))
        {
            throw new InvalidDataException(
                $"{fieldName} enthält keine gültige Zahl.");
        }

        return number;
    }

    /// <summary>
    /// Empty or non-numeric text becomes 0. `ApplyPlayerImport` and the partner handling treat 0 as
    /// no club and no fixed partner.
    /// </summary>
    private static int ParseOptionalInteger(string value)
    {
        if (!int.TryParse(value, out var number))
        {
            return 0;
        }

        return number;
    }

    /// <summary>
    /// Accepts "ja", "true", "1" and "x" as true, and "nein", "false", "0" or an empty cell as
    /// false, ignoring case and surrounding spaces. Any other text, such as "vielleicht", throws
    /// and marks the line as an error.
    /// </summary>
    private static bool ParseCsvBoolean(string value)
    {
        var normalizedValue = value.Trim().ToLowerInvariant();

        return normalizedValue switch
        {
            "ja" or
            "true" or
            "1" or
            "x" => true,
            "nein" or
            "false" or
            "0" or
            "" => false,
            _ => throw new InvalidDataException(
                $"„{value}“ ist kein gültiger Ja/Nein-Wert.")
        };
    }

    /// <summary>
    /// Accepts the enum member names ignoring case, then the short German forms. Because
    /// `Enum.TryParse` also accepts numeric text, a digit string maps to the enum's underlying
    /// value. Anything unrecognized becomes `Geschlecht.Unbekannt` instead of an error.
    /// </summary>
    private static Geschlecht ParseGender(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return Geschlecht.Unbekannt;
        }

        if (Enum.TryParse<Geschlecht>(
                value,
                ignoreCase: true,
                out var gender))
        {
            return gender;
        }

        return value.Trim().ToLowerInvariant() switch
        {
            "m" => Geschlecht.Maennlich,
            "männlich" => Geschlecht.Maennlich,
            "maennlich" => Geschlecht.Maennlich,
            "w" => Geschlecht.Weiblich,
            "weiblich" => Geschlecht.Weiblich,
            _ => Geschlecht.Unbekannt
        };
    }

    /// <summary>
    /// Merges the records into a copy of the player list by number: existing players get the
    /// imported fields, and unknown numbers are appended. Players missing from the CSV stay
    /// untouched, as do existing players' statistics and partner/opponent lists. For example,
    /// players 1 and 2 plus CSV rows 2 and 5 give an updated 2 and a new 5 with `Position` 3.
    /// </summary>
    private void ApplyPlayerImport(
        IEnumerable<PlayerCsvRecord> records)
    {
        if (Tournament == null)
        {
            return;
        }

        var players = Tournament.Spieler?.ToList() ??
                      [];

        var processedNumbers = new HashSet<int>();

        foreach (var record in records)
        {
            // `HashSet.Add` returns false for a number seen earlier in this file, so a duplicate
            // row stops the import with an exception.
            if (!processedNumbers.Add(record.Nummer))
            {
                throw new InvalidDataException(
                    $"Die Spielernummer {record.Nummer} " +
                    "kommt mehrfach in der CSV-Datei vor.");
            }

            var existingPlayer = players.FirstOrDefault(
                item => item.Nummer == record.Nummer);

            if (existingPlayer == null)
            {
                existingPlayer = new Spieler
                {
                    Nummer = record.Nummer,
                    Position = players.Count + 1,
                    Spiele = 0,
                    Ergebnisse = 0,
                    Punkte = 0,
                    Partner = [],
                    Gegner = []
                };

                players.Add(existingPlayer);
            }

            existingPlayer.Vorname = record.Vorname;
            existingPlayer.Nachname = record.Nachname;
            existingPlayer.Geschlecht = record.Geschlecht;
            existingPlayer.Jugendlicher = record.Jugendlicher;
            existingPlayer.Blockiert = record.Blockiert;
            // A club number is kept only if that club exists in the tournament; otherwise the
            // player gets 0.
            existingPlayer.VereinNummer = Tournament.Vereine?
                .Any(club => club.Nummer == record.VereinNummer) == true
                    ? record.VereinNummer
                    : 0;
            existingPlayer.FesterPartner = record.FesterPartner;
        }

        // A second pass, so a fixed partner can refer to a player added later in the same file.
        // Links to the player themself or to an unknown number are reset to 0.
        var existingNumbers = players
            .Select(player => player.Nummer)
            .ToHashSet();

        foreach (var player in players)
        {
            if (player.FesterPartner == player.Nummer ||
                !existingNumbers.Contains(player.FesterPartner))
            {
                player.FesterPartner = 0;
            }
        }

        // The merged list replaces the array sorted by number, which also sets the order new code
        // paths see through `Tournament.Spieler`.
        Tournament.Spieler = players
            .OrderBy(player => player.Nummer)
            .ToArray();
    }

    /// <summary>
    /// Exports exactly the rows of the current ranking, including the active youth or adult filter.
    /// Tied players carry the same shared place from `RefreshRanking`.
    /// </summary>
    private void ExportRankingCsv()
    {
        if (Tournament == null || RankingPlayers.Count == 0)
        {
            return;
        }

        // Characters not allowed in file names are swapped for '_' in the suggested file name, so
        // a translated title cannot make the suggestion invalid.
        var invalidCharacters = Path.GetInvalidFileNameChars();

        var safeRankingTitle = new string(
            CurrentRankingTitle
                .Select(character =>
                    invalidCharacters.Contains(character)
                        ? '_'
                        : character)
                .ToArray());

        var saveFileDialog = new WpfSaveFileDialog
        {
            Title = LocalizationService.Translate("Rangliste als CSV exportieren"),
            Filter = LocalizationService.Translate("CSV-Dateien (*.csv)|*.csv|Alle Dateien (*.*)|*.*"),
            DefaultExt = ".csv",
            AddExtension = true,
            FileName = safeRankingTitle + ".csv"
        };

        if (saveFileDialog.ShowDialog(this) != true)
        {
            return;
        }

        try
        {
            var lines = new List<string>
            {
                "Platz;Nummer;Vorname;Nachname;Geschlecht;Jugendlicher;Verein;Spiele;Ergebnisse;Punkte"
            };

            foreach (var item in RankingPlayers)
            {
                var player = item.Player;

                var club = Tournament.Vereine?
                    .FirstOrDefault(candidate =>
                        candidate.Nummer == player.VereinNummer);

                lines.Add(string.Join(";", new[]
                {
                    item.Position.ToString(),
                    player.Nummer.ToString(),
                    CsvUtility.Escape(player.Vorname),
                    CsvUtility.Escape(player.Nachname),
                    player.Geschlecht.ToString(),
                    ToCsvBoolean(player.Jugendlicher),
                    CsvUtility.Escape(club?.Name),
                    player.Spiele.ToString(),
                    player.Ergebnisse.ToString(),
                    player.Punkte.ToString()
                }));
            }

            File.WriteAllLines(
                saveFileDialog.FileName,
                lines,
                new UTF8Encoding(true));

            MessageWindow.ShowInfo(
                this,
                "Rangliste exportiert",
                $"{CurrentRankingTitle} wurde erfolgreich als CSV exportiert.");
        }
        catch (Exception exception)
        {
            ShowError("Die Rangliste konnte nicht exportiert werden.", exception);
        }
    }

    /// <summary>
    /// Creates a placeholder player, puts it into the array before the edit dialog opens so the
    /// dialog's player list already contains it, and removes it again by number if the dialog is
    /// cancelled.
    /// </summary>
    private void AddPlayer()
    {
        if (Tournament == null)
        {
            return;
        }

        // Clearing the search first keeps the new player from being hidden by an active filter.
        PlayerSearchText = string.Empty;

        var players = Tournament.Spieler?.ToList() ?? [];
        // Numbers continue after the highest one and gaps are not reused. For example, players 1,
        // 2 and 7 give the new player number 8.
        var number = players.Count == 0
            ? 1
            : players.Max(player => player.Nummer) + 1;

        var newPlayer = new Spieler
        {
            Turnier = Tournament,
            Nummer = number,
            Position = players.Count + 1,
            Vorname = "Neuer",
            Nachname = "Spieler",
            Jugendlicher = false,
            Spiele = 0,
            Ergebnisse = 0,
            Punkte = 0,
            Blockiert = false,
            FesterPartner = 0
        };

        players.Add(newPlayer);
        Tournament.Spieler = players.ToArray();

        SelectedPlayer = newPlayer;
        RefreshViews();
        RefreshPlayerList();

        // `ShowPlayerEditDialog` copies the edited fields into `newPlayer` only on OK. On cancel,
        // every player with this number is filtered out of the array.
        if (!ShowPlayerEditDialog(newPlayer))
        {
            Tournament.Spieler = Tournament.Spieler
                .Where(player => player.Nummer != newPlayer.Nummer)
                .ToArray();

            SelectedPlayer = null;

            RefreshViews();
            RefreshPlayerList();

            StatusText = "Das Anlegen des Spielers wurde abgebrochen.";
            return;
        }

        SelectedPlayer = newPlayer;
        RefreshViews();
        RefreshPlayerList();

        SaveTournament();
        StatusText = $"Spieler „{GetPlayerFullName(newPlayer)}“ wurde hinzugefügt.";
    }

    /// <summary>
    /// Deletion is refused for anyone who appears in any game of any round, processed or still
    /// open; blocking the player is offered instead. Otherwise the player is removed and every
    /// fixed-partner link to them is cleared.
    /// </summary>
    private void RemovePlayer()
    {
        if (Tournament?.Spieler == null || SelectedPlayer == null)
        {
            return;
        }

        if (PlayerOccursInRounds(SelectedPlayer.Nummer))
        {
            MessageWindow.ShowWarning(
                this,
                "Spieler kann nicht gelöscht werden",
                "Der Spieler kommt bereits in einer Runde vor und kann deshalb nicht gelöscht werden.\n\n" +
                "Setzen Sie den Spieler stattdessen auf „Blockiert“.");

            return;
        }

        if (!MessageWindow.ShowQuestion(
                this,
                "Spieler entfernen",
                $"Soll „{GetPlayerFullName(SelectedPlayer)}“ wirklich entfernt werden?"))
        {
            return;
        }

        // The number is kept because `SelectedPlayer` is cleared below, and the status message
        // still needs it.
        var removedNumber = SelectedPlayer.Nummer;

        Tournament.Spieler = Tournament.Spieler
            .Where(player => player.Nummer != removedNumber)
            .ToArray();

        RemoveFixedPartnerReferences(removedNumber);

        SelectedPlayer = null;
        RefreshViews();

        StatusText = $"Spieler {removedNumber} wurde entfernt.";
    }

    /// <summary>
    /// Checks all four seats of every game in every round that has a game list.
    /// </summary>
    private bool PlayerOccursInRounds(int playerNumber)
    {
        if (Tournament?.Runden == null)
        {
            return false;
        }

        return Tournament.Runden
            .Where(round => round.Spiele != null)
            .SelectMany(round => round.Spiele)
            .Any(game =>
                game.Spieler1 == playerNumber ||
                game.Partner1 == playerNumber ||
                game.Spieler2 == playerNumber ||
                game.Partner2 == playerNumber);
    }

    /// <summary>
    /// Resets the partner field of anyone who pointed at the removed number, so no link refers to a
    /// player who no longer exists.
    /// </summary>
    private void RemoveFixedPartnerReferences(int removedPlayerNumber)
    {
        if (Tournament?.Spieler == null)
        {
            return;
        }

        foreach (var player in Tournament.Spieler)
        {
            if (player.FesterPartner == removedPlayerNumber)
            {
                player.FesterPartner = 0;
            }
        }
    }

    private void EditSelectedPlayer()
    {
        if (SelectedPlayer == null)
            return;

        var player = SelectedPlayer;

        if (!ShowPlayerEditDialog(player))
            return;

        RefreshViews();
        RefreshPlayerList();

        SaveTournament();
        StatusText = $"Spieler „{GetPlayerFullName(player)}“ wurde geändert.";
    }

    /// <summary>
    /// Opens the player editor with the full player and club lists, and on OK copies the simple
    /// fields back. The old partner number is saved before the dialog, so
    /// `UpdatePartnerRelationship` can undo the old link even if the dialog changed
    /// `FesterPartner`.
    /// </summary>
    private bool ShowPlayerEditDialog(Spieler player)
    {
        if (Tournament?.Spieler == null)
            return false;

        var previousPartnerNumber = player.FesterPartner;

        var editWindow = new PlayerEditWindow(player, Tournament.Spieler, Tournament.Vereine)
        {
            Owner = this
        };

        if (editWindow.ShowDialog() != true)
            return false;

        player.Vorname = editWindow.Vorname;
        player.Nachname = editWindow.Nachname;
        player.Geschlecht = editWindow.Geschlecht;
        player.VereinNummer = editWindow.VereinNummer;
        player.Jugendlicher = editWindow.Jugendlicher;
        player.Blockiert = editWindow.Blockiert;

        UpdatePartnerRelationship(
            player,
            previousPartnerNumber,
            editWindow.FesterPartner);

        RefreshViews();
        RefreshPlayerList();

        return true;
    }

    /// <summary>
    /// `Items.Refresh` rebuilds the grid's rows, so edits made in place on `Spieler` objects show
    /// up. The null check covers the case where the grid does not exist yet.
    /// </summary>
    private void RefreshPlayerList()
    {
        if (PlayerDataGrid == null)
        {
            return;
        }

        PlayerDataGrid.Items.Refresh();
    }

    /// <summary>
    /// Keeps fixed partnerships mutual. For example, if A (1) is paired with B (2) and now picks C
    /// (3), who is paired with D (4), then B's link 1 becomes 0, D's link 3 becomes 0, A gets 3 and
    /// C gets 1.
    /// </summary>
    private void UpdatePartnerRelationship(
        Spieler player,
        int previousPartnerNumber,
        int newPartnerNumber)
    {
        if (Tournament?.Spieler == null)
        {
            return;
        }

        if (previousPartnerNumber > 0)
        {
            var previousPartner = Tournament.Spieler.FirstOrDefault(item =>
                item.Nummer == previousPartnerNumber);

            // The old partner is only unlinked if they still point back at this player. A
            // one-sided link from them to someone else is left alone.
            if (previousPartner != null &&
                previousPartner.FesterPartner == player.Nummer)
            {
                previousPartner.FesterPartner = 0;
            }
        }

        // Choosing no partner, or a number that no longer exists, leaves the player without a
        // partner.
        if (newPartnerNumber <= 0)
        {
            player.FesterPartner = 0;
            return;
        }

        var newPartner = Tournament.Spieler.FirstOrDefault(item =>
            item.Nummer == newPartnerNumber);

        if (newPartner == null)
        {
            player.FesterPartner = 0;
            return;
        }

        // If the new partner was paired with a third player, that third player's back link is
        // cleared, but only when it still points at the new partner.
        if (newPartner.FesterPartner > 0 &&
            newPartner.FesterPartner != player.Nummer)
        {
            var oldPartner = Tournament.Spieler.FirstOrDefault(item =>
                item.Nummer == newPartner.FesterPartner);

            if (oldPartner != null &&
                oldPartner.FesterPartner == newPartner.Nummer)
            {
                oldPartner.FesterPartner = 0;
            }
        }

        player.FesterPartner = newPartner.Nummer;
        newPartner.FesterPartner = player.Nummer;
    }
    private bool HasCurrentRound()
    {
        return GetCurrentRound() != null;
    }

    /// <summary>
    /// Every game must have non-negative scores, and 0:0 counts as not yet entered. For example,
    /// 21:0 and 15:21 pass, while one game at 0:0 disables finishing.
    /// </summary>
    private bool CanFinishCurrentRound()
    {
        var round = GetCurrentRound();

        if (round == null ||
            round.Verarbeitet ||
            round.Spiele == null ||
            round.Spiele.Count == 0)
        {
            return false;
        }

        return round.Spiele.All(game =>
            game.Punkte1 >= 0 &&
            game.Punkte2 >= 0 &&
            (game.Punkte1 != 0 || game.Punkte2 != 0));
    }

    /// <summary>
    /// "Current" means the round selected among the open rounds, not necessarily the last round of
    /// the tournament.
    /// </summary>
    private Runde? GetCurrentRound()
    {
        return SelectedOpenRound?.Runde;
    }

    /// <summary>
    /// Produces the next round through `Controller`. A round count that does not grow means nothing
    /// was created. On success the view switches to the new open round and the tournament is saved.
    /// </summary>
    private void CreateRound()
    {
        if (Tournament?.Spieler == null)
        {
            return;
        }
        ValidationMessage = string.Empty;

        if (Tournament.Spieler.Length < 4)
        {
            ValidationMessage = "Für eine Runde werden mindestens vier Spieler benötigt.";
            return;
        }

        var existingRound = GetCurrentRound();

        // Only the selected open round is checked. An unfinished, unprocessed selection asks for
        // confirmation before another round is added.
        if (existingRound != null &&
            !existingRound.Fertig &&
            !existingRound.Verarbeitet)
        {
            var result = MessageWindow.ShowQuestion(
                this,
                "Runde noch offen",
                "Es existieren noch offene Runden. Wollen Sie trotzdem eine neue Runde anlegen?");

            if (!result)
            {
                return;
            }
        }

        try
        {
            // `Controller.Process` runs on the tournament first, and then every player's per-round
            // flag is reset with `ResetVerarbeitet`, before the calculation starts.
            Controller.Process(Tournament);

            foreach (var player in Tournament.Spieler)
            {
                player.ResetVerarbeitet();
            }

            // The round count before the calculation is the reference for detecting whether `Calc`
            // appended a round.
            var originalRoundCount = Tournament.Runden?.Length ?? 0;

            CalculationLog.Clear();
            IsCalculationRunning = true;

            CalculationResult result;

            try
            {
                // The log callback goes through `Dispatcher.Invoke`, so entries reach the bound
                // `CalculationLog` on the UI thread from whichever thread `Calc` reports on.
                result = Controller.Calc(
                    Tournament,
                    entry => Dispatcher.Invoke(() =>
                    {
                        CalculationLog.Add(entry);
                    }));

                // Reports either a complete round or how many games were formed out of the
                // maximum, both taken from the `CalculationResult`.
                StatusText = result.Vollständig
                    ? $"Runde {Tournament.Runde} wurde vollständig berechnet."
                    : $"Runde {Tournament.Runde}: {result.AnzahlSpiele} von {result.MaximaleAnzahlSpiele} Spielen erzeugt.";
            }
            finally
            {
                // Reset in `finally`, so an exception from `Calc` still clears the running flag
                // before the outer catch reports it.
                IsCalculationRunning = false;
            }

            if ((Tournament.Runden?.Length ?? 0) <= originalRoundCount)
            {
                ValidationMessage = "Es konnte keine neue Runde berechnet werden.";
                return;
            }

            var round = result.Runde;

            if (round?.Spiele == null || round.Spiele.Count == 0)
            {
                ValidationMessage =
                    "Für die verfügbaren Spieler konnten keine Spiele gebildet werden.";
            }
            else
            {
                StatusText =
                    $"Runde {Tournament.Runde} wurde mit {round.Spiele.Count} Spielen erstellt.";
            }

            RefreshViews();
            // `RefreshViews` has rebuilt `OpenRounds`. The last entry is the newest unprocessed
            // round, which becomes the selected round on tab 2.
            SelectedOpenRound = OpenRounds.LastOrDefault();
            SelectedTabIndex = 2;

            SaveTournament();
        }
        catch (Exception exception)
        {
            ShowError("Die neue Runde konnte nicht berechnet werden.", exception);
        }
    }

    /// <summary>
    /// Validates twice: first the displayed game objects bound to the grid, then fresh ones built
    /// from the model. It then asks for confirmation, marks the round finished and lets
    /// `Controller` process it and rebuild the ranking.
    /// </summary>
    private void FinishCurrentRound()
    {
        if (Tournament == null || SelectedOpenRound == null)
        {
            return;
        }

        if (!ValidateCurrentRoundResults())
        {
            return;
        }

        // The selection is captured into locals because `RefreshViews` below replaces the
        // `RundeAnzeige` objects and changes `SelectedOpenRound`.
        var currentRoundAnzeige = SelectedOpenRound;
        var round = currentRoundAnzeige.Runde;
        var roundNumber = currentRoundAnzeige.Nummer;

        if (round.Verarbeitet)
        {
            MessageWindow.ShowInfo(
                this,
                "Runde bereits verarbeitet",
                $"Runde {roundNumber} wurde bereits verarbeitet.");

            return;
        }

        if (round.Spiele == null || round.Spiele.Count == 0)
        {
            ValidationMessage = $"Runde {roundNumber} enthält keine Spiele.";
            return;
        }

        if (!ValidateRoundResults(round))
        {
            return;
        }

        var result = MessageWindow.ShowQuestion(
            this,
            $"Runde {roundNumber} abschließen?",
            $"Sollen die Ergebnisse von Runde {roundNumber} " +
            "in die Rangliste übernommen werden?");

        if (!result)
        {
            return;
        }

        try
        {
            // `Fertig` and `Endzeit` are set before `Controller.Process` and `RecalculateRanking`
            // run. `Endzeit` also freezes the duration display, which uses `Endzeit` when set.
            round.Fertig = true;
            round.Endzeit = DateTime.Now;

            Controller.Process(Tournament);
            Controller.RecalculateRanking(Tournament);

            ValidationMessage = string.Empty;
            StatusText = $"Runde {roundNumber} wurde abgeschlossen und verarbeitet.";

            RefreshViews();
            SelectedTabIndex = 3;

            SaveTournament();

            MessageWindow.ShowInfo(
                this,
                "Runde abgeschlossen",
                $"Runde {roundNumber} wurde erfolgreich abgeschlossen.");
        }
        catch (Exception exception)
        {
            // If processing throws, the round is reset to unfinished with no end time, so it can
            // be corrected and finished again.
            round.Fertig = false;
            round.Endzeit = null;

            ShowError(
                $"Runde {roundNumber} konnte nicht abgeschlossen werden.",
                exception);
        }
    }

    /// <summary>
    /// Only processed rounds from the round list can be reopened. Unprocessed rounds are already
    /// open.
    /// </summary>
    private bool CanReopenSelectedRound()
    {
        return Tournament != null &&
               SelectedRound != null &&
               SelectedRound.Runde.Verarbeitet;
    }

    /// <summary>
    /// After `Controller.ReopenRound` and a ranking rebuild, the reopened round reappears in
    /// `OpenRounds` and is selected by its number, since the old wrapper objects were replaced.
    /// </summary>
    private void ReopenSelectedRound()
    {
        if (Tournament == null || SelectedRound == null)
        {
            return;
        }

        var selectedRound = SelectedRound;

        var result = MessageWindow.ShowQuestion(
            this,
            "Runde wieder öffnen",
            $"Soll Runde {selectedRound.Nummer} wieder geöffnet werden?\n\n" +
            "Die Ergebnisse dieser Runde werden vorübergehend aus der Rangliste entfernt " +
            "und können anschließend korrigiert werden.");

        if (!result)
        {
            return;
        }

        try
        {
            Controller.ReopenRound(Tournament, selectedRound.Runde);
            Controller.RecalculateRanking(Tournament);

            RefreshViews();

            SelectedOpenRound = OpenRounds.FirstOrDefault(round =>
                round.Nummer == selectedRound.Nummer);

            SelectedTabIndex = 2;

            SaveTournament();

            StatusText = $"Runde {selectedRound.Nummer} wurde wieder geöffnet.";
        }
        catch (Exception exception)
        {
            ShowError("Die Runde konnte nicht wieder geöffnet werden.", exception);
        }
    }


    /// <summary>
    /// Only the last round may be deleted, and only while unprocessed. For example, with five
    /// rounds, open round 5 can be deleted but open round 4 cannot.
    /// </summary>
    private bool CanDeleteSelectedOpenRound()
    {
        if (Tournament?.Runden == null || SelectedOpenRound == null)
        {
            return false;
        }

        var lastRoundNumber = Tournament.Runden.Length;

        return
            !SelectedOpenRound.Runde.Verarbeitet &&
            SelectedOpenRound.Nummer == lastRoundNumber;
    }

    private void DeleteSelectedOpenRound()
    {
        if (Tournament == null || SelectedOpenRound == null)
        {
            return;
        }

        var selectedRound = SelectedOpenRound;

        // True when more rounds follow the selected one; the confirmation text then gets an extra
        // warning paragraph.
        var hasSubsequentRounds =
            (Tournament.Runden?.Length ?? 0) > selectedRound.Nummer;

        var confirmationText =
            $"Soll Runde {selectedRound.Nummer} wirklich gelöscht werden?\n\n" +
            "Die Paarungen und eingetragenen Ergebnisse dieser Runde werden vollständig entfernt.";

        if (hasSubsequentRounds)
        {
            confirmationText +=
                "\n\nAchtung: Nach dieser Runde existieren bereits weitere Runden. " +
                "Deren Paarungen bleiben bestehen, wurden ursprünglich aber auf Grundlage " +
                "der bisherigen Turnierhistorie berechnet.";
        }

        var result = MessageWindow.ShowQuestion(
            this,
            "Offene Runde löschen?",
            confirmationText);

        if (!result)
        {
            return;
        }

        try
        {
            var roundNumber = selectedRound.Nummer;

            Controller.DeleteOpenRound(
                Tournament,
                selectedRound.Runde);

            Controller.RecalculateRanking(Tournament);

            // Clearing the selection first makes `RefreshOpenRounds` fall back to the first
            // remaining open round, instead of looking for the deleted number.
            SelectedOpenRound = null;

            RefreshViews();

            SaveTournament();

            StatusText = $"Runde {roundNumber} wurde gelöscht.";

            MessageWindow.ShowInfo(
                this,
                "Runde gelöscht",
                $"Runde {roundNumber} wurde erfolgreich gelöscht.");
        }
        catch (Exception exception)
        {
            ShowError("Die offene Runde konnte nicht gelöscht werden.", exception);
        }
    }
    /// <summary>
    /// Wraps each model game in a new `SpielAnzeige`, numbered by position, to reuse its result
    /// check. The first invalid game stops validation and shows its court number and
    /// `ValidationText`.
    /// </summary>
    private bool ValidateRoundResults(Runde round)
    {
        if (round.Spiele == null || round.Spiele.Count == 0)
        {
            MessageWindow.ShowWarning(
                this,
                "Keine Spiele vorhanden",
                "Die ausgewählte Runde enthält keine Spiele.");

            return false;
        }

        var invalidGame = round.Spiele
            .Select((game, index) => new SpielAnzeige(index + 1, Tournament, game))
            .FirstOrDefault(game => !game.IsResultValid);

        if (invalidGame != null)
        {
            MessageWindow.ShowWarning(
                this,
                "Ungültiges Ergebnis",
                $"Das Ergebnis auf Spielfeld {invalidGame.Spielfeld} " +
                $"ist nicht gültig.\n\n{invalidGame.ValidationText}");

            return false;
        }

        return true;
    }

    /// <summary>
    /// Checks the game objects bound to the grid, which carry the values just typed. An empty list
    /// passes here; `FinishCurrentRound` checks for missing games separately.
    /// </summary>
    private bool ValidateCurrentRoundResults()
    {
        var invalidGame = CurrentRoundGames.FirstOrDefault(game => !game.IsResultValid);

        if (invalidGame == null)
        {
            return true;
        }

        MessageWindow.ShowWarning(
            this,
            "Ungültiges Ergebnis",
            $"Bitte prüfen Sie das Ergebnis auf Spielfeld {invalidGame.Spielfeld}.\n\n" +
            invalidGame.ValidationText);

        return false;
    }

    /// <summary>
    /// Rebuilds every derived view from the model. Open rounds come first, because re-selecting
    /// `SelectedOpenRound` there may already rebuild the current games. The explicit
    /// `RefreshCurrentRoundGames` call also covers the case where the selection stays null and the
    /// setter returns early. Listed rounds and their games follow the same pairing.
    /// </summary>
    private void RefreshViews()
    {
        RefreshOpenRounds();
        RefreshPlayerView();
        RefreshCurrentRoundGames();
        RefreshRanking();
        RefreshRoundItems();
        RefreshSelectedRoundGames();
        // Score column headers are assigned directly in `RefreshScoreHeaders`, so a change of
        // `BestOf` takes effect here too.
        RefreshScoreHeaders();

        OnPropertyChanged(nameof(CurrentRoundStatus));
        OnPropertyChanged(nameof(TournamentName));
        OnPropertyChanged(nameof(CurrentFileName));
        OnPropertyChanged(nameof(Tournament));
        OnPropertyChanged(nameof(BlockedPlayerCount));
        OnPropertyChanged(nameof(YouthPlayerCount));
        OnPropertyChanged(nameof(OpenRoundCount));
        OnPropertyChanged(nameof(PairingModeText));
        OnPropertyChanged(nameof(Team1ScoreHeader));
        OnPropertyChanged(nameof(Team2ScoreHeader));
        OnPropertyChanged(nameof(HasTournament));

        UpdateCommandStates();
    }

    /// <summary>
    /// Court numbers are simply the game positions 1 to n within the round.
    /// </summary>
    private void RefreshCurrentRoundGames()
    {
        CurrentRoundGames.Clear();

        var round = GetCurrentRound();

        if (round?.Spiele == null || Tournament == null)
        {
            return;
        }

        for (int gameIndex = 0; gameIndex < round.Spiele.Count; gameIndex++)
        {
            CurrentRoundGames.Add(
                CreateGameDisplay(round.Spiele[gameIndex], gameIndex + 1));
        }
    }

    /// <summary>
    /// Dense ranking by points: tied players share a place, and the next lower score takes the next
    /// place. For example, points 10, 10, 8 give places 1, 1, 2. Ties are ordered by `Position`,
    /// then last name, then first name.
    /// </summary>
    private void RefreshRanking()
    {
        RankingPlayers.Clear();

        if (Tournament?.Spieler == null)
        {
            return;
        }

        var rankingType = SelectedRankingType?.Value ?? RankingType.Overall;

        IEnumerable<Spieler> players = Tournament.Spieler;

        players = rankingType switch
        {
            RankingType.Youth => players.Where(player => player.Jugendlicher),
            RankingType.Adults => players.Where(player => !player.Jugendlicher),
            _ => players
        };

        var sortedPlayers = players
            .OrderByDescending(player => player.Punkte)
            .ThenBy(player => player.Position)
            .ThenBy(player => player.Nachname)
            .ThenBy(player => player.Vorname)
            .ToArray();

        var currentPosition = 0;
        int? previousPoints = null;

        foreach (var player in sortedPlayers)
        {
            if (previousPoints == null ||
                player.Punkte != previousPoints.Value)
            {
                currentPosition++;
                previousPoints = player.Punkte;
            }

            RankingPlayers.Add(
                new SpielerRankingAnzeige(
                    currentPosition,
                    player,
                    GetPlayerFullName(player)));
        }

        OnPropertyChanged(nameof(CurrentRankingTitle));
    }

    /// <summary>
    /// Rebuilds the list of all rounds with 1-based numbers. The previous selection is kept by
    /// number, otherwise the last round is selected, which in turn refills `SelectedRoundGames`.
    /// </summary>
    private void RefreshRoundItems()
    {
        var selectedRoundNumber = SelectedRound?.Nummer;

        RoundItems.Clear();

        if (Tournament?.Runden == null)
        {
            SelectedRound = null;
            return;
        }

        for (int roundIndex = 0;
             roundIndex < Tournament.Runden.Length;
             roundIndex++)
        {
            RoundItems.Add(
                new RundeAnzeige(
                    roundIndex + 1,
                    Tournament.Runden[roundIndex]));
        }

        SelectedRound =
            RoundItems.FirstOrDefault(round =>
                round.Nummer == selectedRoundNumber) ??
            RoundItems.LastOrDefault();
    }

    private void RefreshSelectedRoundGames()
    {
        SelectedRoundGames.Clear();

        // Games are shown with court numbers by position, the same numbering the open-round view
        // uses.
        if (SelectedRound?.Runde.Spiele == null || Tournament == null)
        {
            return;
        }

        for (int gameIndex = 0;
             gameIndex < SelectedRound.Runde.Spiele.Count;
             gameIndex++)
        {
            SelectedRoundGames.Add(
                CreateGameDisplay(
                    SelectedRound.Runde.Spiele[gameIndex],
                    gameIndex + 1));
        }
    }

    /// <summary>
    /// Lists only unprocessed rounds but keeps their true numbers. For example, with rounds 1 to 3
    /// processed and round 4 open, the single entry is numbered 4. The selection is restored by
    /// number, otherwise the first open round is chosen.
    /// </summary>
    private void RefreshOpenRounds()
    {
        var previousRoundNumber = SelectedOpenRound?.Nummer;

        OpenRounds.Clear();

        if (Tournament?.Runden == null)
        {
            SelectedOpenRound = null;
            return;
        }

        for (int roundIndex = 0;
             roundIndex < Tournament.Runden.Length;
             roundIndex++)
        {
            var round = Tournament.Runden[roundIndex];

            if (round.Verarbeitet)
            {
                continue;
            }

            OpenRounds.Add(
                new RundeAnzeige(
                    roundIndex + 1,
                    round));
        }

        SelectedOpenRound =
            OpenRounds.FirstOrDefault(round =>
                round.Nummer == previousRoundNumber) ??
            OpenRounds.FirstOrDefault();
    }
    /// <summary>
    /// Builds the display wrapper for one game. Both guards throw instead of returning null, so
    /// callers get either a complete `SpielAnzeige` or an exception.
    /// </summary>
    private SpielAnzeige CreateGameDisplay(Spiel game, int courtNumber)
    {
        if (Tournament == null)
        {
            throw new InvalidOperationException(
                "Es ist kein Turnier geöffnet.");
        }

        if (game == null)
        {
            throw new ArgumentNullException(nameof(game));
        }

        return new SpielAnzeige(courtNumber, Tournament, game);
    }

    /// <summary>
    /// Joins two seat names with " / ". For example, seats 3 and 8 give "name of 3 / name of 8",
    /// with the names taken from `Turnier.SpielerName`.
    /// </summary>
    private string CreateTeamName(int firstPlayerNumber, int secondPlayerNumber)
    {
        return GetPlayerDisplayName(firstPlayerNumber) +
               " / " +
               GetPlayerDisplayName(secondPlayerNumber);
    }

    private string GetPlayerDisplayName(int playerNumber)
    {
        if (Tournament == null)
        {
            return $"Spieler {playerNumber}";
        }

        return Tournament.SpielerName(playerNumber);
    }

    /// <summary>
    /// Trims both name parts and joins them. For example, "  Anna " with a null last name gives
    /// "Anna". When both are blank, the number is used instead, as in "Spieler 7".
    /// </summary>
    private static string GetPlayerFullName(Spieler player)
    {
        var firstName = player.Vorname?.Trim() ?? string.Empty;
        var lastName = player.Nachname?.Trim() ?? string.Empty;

        var fullName = (firstName + " " + lastName).Trim();

        if (!string.IsNullOrWhiteSpace(fullName))
        {
            return fullName;
        }

        return $"Spieler {player.Nummer}";
    }

    /// <summary>
    /// Fills in the null lists that a sparse or older JSON file may leave, links every player back
    /// to its tournament, and gives each round a game list. Later code can then loop over these
    /// collections without null checks.
    /// </summary>
    private static void NormalizeTournament(Turnier tournament)
    {
        tournament.Vereine ??= [];
        tournament.Spieler ??= [];
        tournament.Runden ??= [];

        foreach (var round in tournament.Runden)
        {
            round.Spiele ??= [];
        }

        // The fallback counter advances for every player, not only for those that need it. For
        // example, positions [3, 0, 0] become [3, 2, 3].
        var defaultPosition = 1;

        foreach (var player in tournament.Spieler)
        {
            player.Turnier = tournament;
            player.Vorname ??= string.Empty;
            player.Nachname ??= string.Empty;
            player.Partner ??= [];
            player.Gegner ??= [];

            if (player.Position <= 0)
            {
                player.Position = defaultPosition;
            }

            defaultPosition++;
        }

        // A tournament whose round counter is unset but which already has rounds takes the number
        // of stored rounds as its counter.
        if (tournament.Runde <= 0 && tournament.Runden.Length > 0)
        {
            tournament.Runde = tournament.Runden.Length;
        }
    }

    /// <summary>
    /// Takes the default collection view of the current array. Methods such as `AddPlayer` replace
    /// the array, so this runs again after each change and re-applies the search filter and the
    /// last-name/first-name sort.
    /// </summary>
    private void RefreshPlayerView()
    {
        if (Tournament?.Spieler == null)
        {
            PlayerView = null;
            return;
        }

        PlayerView = CollectionViewSource.GetDefaultView(Tournament.Spieler);

        PlayerView.Filter = PlayerMatchesSearch;

        PlayerView.SortDescriptions.Clear();
        PlayerView.SortDescriptions.Add(
            new WpfSortDescription(nameof(Spieler.Nachname), WpfSortDirection.Ascending));
        PlayerView.SortDescriptions.Add(
            new WpfSortDescription(nameof(Spieler.Vorname), WpfSortDirection.Ascending));

        PlayerView.Refresh();
    }

    /// <summary>
    /// Matches the trimmed search text, ignoring case, against the first, last and full name, the
    /// number and the fixed partner's name. For example, "7" matches players 7, 17 and 27. Because
    /// the partner text for players without a partner is the untranslated "Kein fester Partner",
    /// searching "Kein" lists those players.
    /// </summary>
    private bool PlayerMatchesSearch(object item)
    {
        if (item is not Spieler player)
        {
            return false;
        }

        var searchText = PlayerSearchText?.Trim() ?? string.Empty;

        if (string.IsNullOrWhiteSpace(searchText))
        {
            return true;
        }

        var firstName = player.Vorname ?? string.Empty;
        var lastName = player.Nachname ?? string.Empty;
        var fullName = firstName + " " + lastName;
        var number = player.Nummer.ToString();

        var fixedPartnerName = GetFixedPartnerName(player);

        return firstName.Contains(searchText, StringComparison.CurrentCultureIgnoreCase)
            || lastName.Contains(searchText, StringComparison.CurrentCultureIgnoreCase)
            || fullName.Contains(searchText, StringComparison.CurrentCultureIgnoreCase)
            || number.Contains(searchText, StringComparison.CurrentCultureIgnoreCase)
            || fixedPartnerName.Contains(searchText, StringComparison.CurrentCultureIgnoreCase);
    }
    private void ClearPlayerSearch()
    {
        PlayerSearchText = string.Empty;
    }

    private void PreviewCurrentRound()
    {
        var round = GetCurrentRound();

        if (Tournament == null || round == null)
        {
            return;
        }

        // The number passed here is the selected open round's number, so the heading matches the
        // round shown on screen.
        var document = CreateRoundDocument((CurrentRoundNumber, round));

        ShowPrintPreview(
            LocalizationService.Format("Druckvorschau – Runde {0}", CurrentRoundNumber),
            document);
    }

    private void PrintCurrentRound()
    {
        var round = GetCurrentRound();

        if (Tournament == null || round == null)
        {
            return;
        }

        var document = CreateRoundDocument((CurrentRoundNumber, round));

        PrintDocument(
            document,
            LocalizationService.Format("Schleifchenturnier – Runde {0}", CurrentRoundNumber));
    }

    private void PreviewSelectedRound()
    {
        if (SelectedRound == null)
        {
            return;
        }

        var document = CreateRoundDocument((SelectedRound.Nummer, SelectedRound.Runde));

        ShowPrintPreview(
            LocalizationService.Format("Druckvorschau – Runde {0}", SelectedRound.Nummer),
            document);
    }

    private void PrintSelectedRound()
    {
        if (SelectedRound == null)
        {
            return;
        }

        var document = CreateRoundDocument((SelectedRound.Nummer, SelectedRound.Runde));

        PrintDocument(
            document,
            LocalizationService.Format("Schleifchenturnier – Runde {0}", SelectedRound.Nummer));
    }

    /// <summary>
    /// The command is enabled once at least one round is processed. `PrintAllRounds` also includes
    /// rounds that are finished but not yet processed.
    /// </summary>
    private bool CanPrintAllRounds()
    {
        return Tournament?.Runden != null &&
               Tournament.Runden.Any(round => round.Verarbeitet);
    }

    private void PrintAllRounds()
    {
        if (Tournament?.Runden == null)
        {
            return;
        }

        // Numbers are taken from the array index before filtering, so the printed round numbers
        // match those shown in the lists.
        var rounds = Tournament.Runden
            .Select((round, index) => new { Nummer = index + 1, Round = round })
            .Where(item => item.Round.Verarbeitet || item.Round.Fertig)
            .ToList();

        if (rounds.Count == 0)
        {
            // This path shows a plain `MessageBox` with translated texts, unlike the
            // `MessageWindow` dialogs used elsewhere.
            WpfMessageBox.Show(
                LocalizationService.Translate("Es sind keine abgeschlossenen Runden zum Drucken vorhanden."),
                LocalizationService.Translate("Alle Runden drucken"),
                WpfMessageBoxButton.OK,
                WpfMessageBoxImage.Information);

            return;
        }

        var document = CreateRoundDocument(rounds
            .Select(item => (item.Nummer, item.Round))
            .ToArray());

        PrintDocument(
            document,
            LocalizationService.Translate("Schleifchenturnier – alle Runden"));
    }

    private void PreviewRanking()
    {
        if (Tournament == null)
        {
            return;
        }

        var document = CreateRankingDocument();

        ShowPrintPreview(
            LocalizationService.Format("Druckvorschau – {0}", CurrentRankingTitle),
            document);
    }

    private void PrintRanking()
    {
        if (Tournament == null)
        {
            return;
        }

        var document = CreateRankingDocument();

        PrintDocument(
            document,
            LocalizationService.Format("Schleifchenturnier – {0}", CurrentRankingTitle));
    }

    /// <summary>
    /// Adds one block per round to a shared base document. Null rounds are skipped and the rest are
    /// printed in ascending round order, whatever order the caller passed.
    /// </summary>
    private FlowDocument CreateRoundDocument(
        params (int RoundNumber, Runde Round)[] rounds)
    {
        var document = CreateBaseDocument();

        foreach (var roundItem in rounds
                     .Where(item => item.Round != null)
                     .OrderBy(item => item.RoundNumber))
        {
            var roundNumber = roundItem.RoundNumber;
            var round = roundItem.Round;

            var paragraph = CreateRoundPrintBlock(roundNumber, round);
            document.Blocks.Add(paragraph);
        }

        return document;
    }
    /// <summary>
    /// Heading and table are placed in one `Figure` that spans the content width, anchored at the
    /// left and allowed to delay its placement. `WrapDirection.None` keeps other content from
    /// flowing beside it. A `Figure` is an inline, so it needs an empty paragraph as its anchor in
    /// the document's block list.
    /// </summary>
    private WpfParagraph CreateRoundPrintBlock(int roundNumber, Runde round)
    {
        var floatingContainer = new Figure
        {
            CanDelayPlacement = true,
            Width = new FigureLength(1.0, FigureUnitType.Content),
            HorizontalAnchor = FigureHorizontalAnchor.ContentLeft,
            VerticalAnchor = FigureVerticalAnchor.ParagraphTop,
            WrapDirection = WrapDirection.None,
            Margin = new Thickness(0, 0, 0, 24),
            Padding = new Thickness(0)
        };

        var roundHeading = new WpfParagraph(
            new WpfRun(
                LocalizationService.Format("Schleifchenturnier – Runde {0}", roundNumber)))
        {
            FontSize = 24,
            FontWeight = System.Windows.FontWeights.Bold,
            TextAlignment = TextAlignment.Center,
            Margin = new Thickness(0, 0, 0, 20)
        };

        floatingContainer.Blocks.Add(roundHeading);

        var roundTable = CreateRoundTable(round);
        floatingContainer.Blocks.Add(roundTable);

        var anchorParagraph = new WpfParagraph
        {
            Margin = new Thickness(0),
            Padding = new Thickness(0)
        };

        anchorParagraph.Inlines.Add(floatingContainer);
        return anchorParagraph;
    }

    /// <summary>
    /// Four fixed-width columns: court, two teams and the result. Scores are filled in only for
    /// finished or processed rounds; open rounds get an empty, spaced colon.
    /// </summary>
    private WpfTable CreateRoundTable(Runde round)
    {
        var table = new WpfTable
        {
            CellSpacing = 0
        };

        table.Columns.Add(new WpfTableColumn { Width = new WpfGridLength(80) });
        table.Columns.Add(new WpfTableColumn { Width = new WpfGridLength(250) });
        table.Columns.Add(new WpfTableColumn { Width = new WpfGridLength(250) });
        table.Columns.Add(new WpfTableColumn { Width = new WpfGridLength(110) });

        var rowGroup = new WpfTableRowGroup();
        table.RowGroups.Add(rowGroup);

        rowGroup.Rows.Add(CreateTableRow(
            true,
            "Spielfeld",
            "Team 1",
            "Team 2",
            "Ergebnis"));

        if (round.Spiele == null)
        {
            return table;
        }

        for (int gameIndex = 0; gameIndex < round.Spiele.Count; gameIndex++)
        {
            var game = round.Spiele[gameIndex];

            var result = round.Verarbeitet || round.Fertig
                ? $"{game.Punkte1} : {game.Punkte2}"
                : "       :       ";

            rowGroup.Rows.Add(CreateTableRow(
                false,
                (gameIndex + 1).ToString(),
                CreateTeamName(game.Spieler1, game.Partner1),
                CreateTeamName(game.Spieler2, game.Partner2),
                result));
        }

        return table;
    }

    /// <summary>
    /// Prints the rows currently in `RankingPlayers`, so the active youth or adult filter and the
    /// shared places apply. The title names the ranking and the number of processed rounds.
    /// </summary>
    private FlowDocument CreateRankingDocument()
    {
        var document = CreateBaseDocument();

        var processedRoundCount = Tournament?.Runden
            ?.Count(round => round.Verarbeitet) ?? 0;

        var title = new WpfParagraph(
            new WpfRun(
                LocalizationService.Format("{0} – nach Runde {1}", CurrentRankingTitle, processedRoundCount)))
        {
            FontSize = 24,
            FontWeight = System.Windows.FontWeights.Bold,
            TextAlignment = TextAlignment.Center,
            Margin = new Thickness(0, 0, 0, 20)
        };

        document.Blocks.Add(title);

        var table = new WpfTable
        {
            CellSpacing = 0
        };

        table.Columns.Add(new WpfTableColumn { Width = new WpfGridLength(60) });
        table.Columns.Add(new WpfTableColumn { Width = new WpfGridLength(260) });
        table.Columns.Add(new WpfTableColumn { Width = new WpfGridLength(90) });
        table.Columns.Add(new WpfTableColumn { Width = new WpfGridLength(90) });
        table.Columns.Add(new WpfTableColumn { Width = new WpfGridLength(90) });

        var rowGroup = new WpfTableRowGroup();
        table.RowGroups.Add(rowGroup);

        rowGroup.Rows.Add(CreateTableRow(
            true,
            "Platz",
            "Name",
            "Runden",
            "Spiele",
            "Punkte"));

        foreach (var player in RankingPlayers)
        {
            rowGroup.Rows.Add(CreateTableRow(
                false,
                player.Position.ToString(),
                player.DisplayName,
                player.Spiele.ToString(),
                player.Ergebnisse.ToString(),
                player.Punkte.ToString()));
        }

        document.Blocks.Add(table);

        return document;
    }

    /// <summary>
    /// Common page settings for every printout: 35-unit page padding, no column gap, Arial 14.
    /// </summary>
    private static FlowDocument CreateBaseDocument()
    {
        return new FlowDocument
        {
            PagePadding = new Thickness(35),
            ColumnGap = 0,
            FontFamily = new System.Windows.Media.FontFamily("Arial"),
            FontSize = 14
        };
    }

    /// <summary>
    /// Creates one bordered cell per value. Header rows are grey, bold and translated; data rows
    /// are printed as given.
    /// </summary>
    private static WpfRow CreateTableRow(
        bool isHeader,
        params string[] values)
    {
        var row = new System.Windows.Documents.TableRow
        {
            Background = isHeader
                ? WpfBrushes.LightGray
                : WpfBrushes.White,
            FontWeight = isHeader
                ? FontWeights.Bold
                : FontWeights.Normal
        };

        foreach (var value in values)
        {
            var paragraph = new WpfParagraph(
                new WpfRun(isHeader ? LocalizationService.Translate(value) : value))
            {
                Margin = new Thickness(4),
                TextAlignment = TextAlignment.Center
            };

            var cell = new System.Windows.Documents.TableCell(paragraph)
            {
                BorderBrush = WpfBrushes.Black,
                BorderThickness = new Thickness(0.5),
                Padding = new Thickness(4)
            };

            row.Cells.Add(cell);
        }

        return row;
    }

    /// <summary>
    /// Shows the document in a modal window centred on the main window, with the viewer's toolbar
    /// for zoom and search.
    /// </summary>
    private void ShowPrintPreview(string title, FlowDocument document)
    {
        var viewer = new FlowDocumentScrollViewer
        {
            Document = document,
            IsToolBarVisible = true,
            VerticalScrollBarVisibility = WpfScrollBarVisibility.Auto
        };

        var previewWindow = new WpfWindow
        {
            Title = title,
            Width = 1000,
            Height = 750,
            MinWidth = 700,
            MinHeight = 500,
            Owner = this,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Content = viewer
        };

        previewWindow.ShowDialog();
    }

    /// <summary>
    /// Sizes the document to the printer's printable area and sets the column width to the full
    /// page width, so the `FlowDocument` prints as a single column instead of splitting into
    /// several.
    /// </summary>
    private void PrintDocument(FlowDocument document, string description)
    {
        var printDialog = new WpfPrintDialog();

        if (printDialog.ShowDialog() != true)
        {
            return;
        }

        document.PageHeight = printDialog.PrintableAreaHeight;
        document.PageWidth = printDialog.PrintableAreaWidth;
        document.ColumnWidth = printDialog.PrintableAreaWidth;

        WpfPrintableDocument printableDocument = document;

        printDialog.PrintDocument(printableDocument.DocumentPaginator, description);

        StatusText = $"{description} wurde an den Drucker gesendet.";
    }

    /// <summary>
    /// Rejects typed text that is not made of digits, so "-" or "," never reach the field. Pasting
    /// is filtered separately in `ScoreTextBox_Pasting`.
    /// </summary>
    private void NumberTextBox_PreviewTextInput(
        object sender,
        TextCompositionEventArgs e)
    {
        e.Handled = !Regex.IsMatch(e.Text, "^[0-9]+$");
    }

    /// <summary>
    /// Ctrl+O and Ctrl+S call the actions directly, without the commands' CanExecute checks;
    /// `SaveTournament` returns on its own when no tournament is open. The modifier must be Control
    /// alone, so Ctrl+Shift+S falls through to the base handler.
    /// </summary>
    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        if (Keyboard.Modifiers == ModifierKeys.Control &&
            e.Key == Key.O)
        {
            OpenTournament();
            e.Handled = true;
        }
        else if (Keyboard.Modifiers == ModifierKeys.Control &&
                 e.Key == Key.S)
        {
            SaveTournament();
            e.Handled = true;
        }
        else
        {
            base.OnPreviewKeyDown(e);
        }
    }

    /// <summary>
    /// The panel keeps the German source text, which is translated when read; the dialog shows the
    /// translated message plus the exception's own text.
    /// </summary>
    private void ShowError(string message, Exception exception)
    {
        ValidationMessage = message;
        StatusText = "Fehler";

        MessageWindow.ShowError(
            this,
            "Fehler",
            LocalizationService.Translate(message) + "\n\n" + exception.Message);
    }

    /// <summary>
    /// `InvalidateRequerySuggested` makes WPF call every command's CanExecute predicate again, so
    /// the buttons follow the new state.
    /// </summary>
    private void UpdateCommandStates()
    {
        CommandManager.InvalidateRequerySuggested();
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// `CallerMemberName` fills in the caller's name when no argument is given. This file always
    /// passes `nameof(...)`.
    /// </summary>
    private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Keeps `SelectedGame` in step with the grid's current row, which enables the game edit
    /// command.
    /// </summary>
    private void CurrentRoundDataGrid_CurrentCellChanged(
        object? sender,
        EventArgs e)
    {
        if (CurrentRoundDataGrid.CurrentItem is SpielAnzeige game)
        {
            SelectedGame = game;
        }
    }

    private void CurrentRoundDataGrid_MouseDoubleClick(
        object? sender,
        EventArgs e)
    {
        EditSelectedGame();
    }

    /// <summary>
    /// Turns score entry into spreadsheet-style navigation. Enter and Tab move across (Shift+Tab
    /// backward), and the arrow keys move up and down. Each key first commits the typed value, and
    /// `Handled` stops the grid's own handling of these keys.
    /// </summary>
    private void ScoreTextBox_PreviewKeyDown(
        object? sender,
        KeyEventArgs e)
    {
        if (sender is not WpfTextBox textBox)
        {
            return;
        }

        switch (e.Key)
        {
            case WpfKey.Enter:
            case WpfKey.Tab:
                e.Handled = true;
                CommitScoreTextBox(textBox);

                var movePrevious = e.Key == WpfKey.Tab &&
                                   Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);

                MoveToAdjacentScoreCell(movePrevious ? -1 : 1);
                break;

            case WpfKey.Down:
                e.Handled = true;
                CommitScoreTextBox(textBox);
                MoveToVerticalScoreCell(1);
                break;

            case WpfKey.Up:
                e.Handled = true;
                CommitScoreTextBox(textBox);
                MoveToVerticalScoreCell(-1);
                break;
        }
    }
    /// <summary>
    /// Walks the two score columns with display indexes 3 and 4 like a reading order. For example,
    /// row 2, column 4 forward gives row 3, column 3; row 0, column 3 backward gives row -1, where
    /// the move stops. A current cell in another column moves forward to column 3 of the next row.
    /// </summary>
    private void MoveToAdjacentScoreCell(int direction)
    {
        var dataGrid = CurrentRoundDataGrid;

        if (dataGrid.Items.Count == 0)
        {
            return;
        }

        var currentRowIndex = dataGrid.Items.IndexOf(dataGrid.CurrentItem);
        // With no current column, the move is treated as if it started in column 3.
        var currentDisplayIndex = dataGrid.CurrentColumn?.DisplayIndex ?? 3;

        if (currentRowIndex < 0)
        {
            currentRowIndex = 0;
        }

        var targetRowIndex = currentRowIndex;
        int targetDisplayIndex;

        if (direction > 0)
        {
            if (currentDisplayIndex == 3)
            {
                targetDisplayIndex = 4;
            }
            else
            {
                targetRowIndex++;
                targetDisplayIndex = 3;
            }
        }
        else if (currentDisplayIndex == 4)
        {
            targetDisplayIndex = 3;
        }
        else
        {
            targetRowIndex--;
            targetDisplayIndex = 4;
        }

        if (targetRowIndex < 0 || targetRowIndex >= dataGrid.Items.Count)
        {
            return;
        }

        ActivateScoreCell(targetRowIndex, targetDisplayIndex);
    }

    /// <summary>
    /// Pushes the text into the bound game first, then commits the cell edit. The command requery
    /// afterwards lets the finish command see the new score.
    /// </summary>
    private void CommitScoreTextBox(WpfTextBox textBox)
    {
        textBox.GetBindingExpression(WpfTextBox.TextProperty)?
            .UpdateSource();

        CurrentRoundDataGrid.CommitEdit(DataGridEditingUnit.Cell, true);

        UpdateCommandStates();
    }

    /// <summary>
    /// Any column other than the two score columns snaps to column 3. If the current item is not
    /// found, the index -1 plus a downward offset of 1 lands on the first row; rows out of range
    /// are ignored by `ActivateScoreCell`.
    /// </summary>
    private void MoveToVerticalScoreCell(int rowOffset)
    {
        var currentRowIndex = CurrentRoundDataGrid.Items.IndexOf(CurrentRoundDataGrid.CurrentItem);
        var currentDisplayIndex = CurrentRoundDataGrid.CurrentColumn?.DisplayIndex ?? 3;
        if (currentDisplayIndex != 3 && currentDisplayIndex != 4)
        {
            currentDisplayIndex = 3;
        }

        ActivateScoreCell(currentRowIndex + rowOffset, currentDisplayIndex);
    }
    /// <summary>
    /// Sets the current cell at once, but focuses the grid and starts editing later at Input
    /// priority. The deferred call runs after `ScrollIntoView` has had a chance to create the row's
    /// container, which the focus search needs.
    /// </summary>
    private void ActivateScoreCell(int rowIndex, int columnDisplayIndex)
    {
        var dataGrid = CurrentRoundDataGrid;

        if (rowIndex < 0 || rowIndex >= dataGrid.Items.Count)
        {
            return;
        }

        var rowItem = dataGrid.Items[rowIndex];

        var targetColumn = dataGrid.Columns.FirstOrDefault(candidate =>
            candidate.DisplayIndex == columnDisplayIndex);
        if (targetColumn == null)
        {
            return;
        }

        dataGrid.ScrollIntoView(rowItem, targetColumn);
        dataGrid.CurrentCell = new WpfDataGridCellInfo(rowItem, targetColumn);

        dataGrid.Dispatcher.BeginInvoke(new Action(() =>
        {
            dataGrid.Focus();
            dataGrid.BeginEdit();
            FocusTextBoxInCurrentCell(dataGrid);
        }), DispatcherPriority.Input);
    }


    /// <summary>
    /// Lets only plain text made of digits through, so "12" is pasted while "1 2", "-3" or an empty
    /// string cancel the paste.
    /// </summary>
    private void ScoreTextBox_Pasting(
        object? sender,
        WpfDataObjectPastingEventArgs e)
    {
        if (!e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
        {
            e.CancelCommand();
            return;
        }

        if (e.SourceDataObject.GetData(DataFormats.UnicodeText, true) is not string text ||
            string.IsNullOrWhiteSpace(text) ||
            !Regex.IsMatch(text, @"^\d+$"))
        {
            e.CancelCommand();
        }
    }
    /// <summary>
    /// Finds the editing TextBox inside the current cell and selects its content, so the first
    /// keystroke replaces the old score.
    /// </summary>
    private static void FocusTextBoxInCurrentCell(WpfDataGrid dataGrid)
    {
        var currentCell = GetCurrentDataGridCell(dataGrid);

        if (currentCell == null)
        {
            return;
        }

        var textBox = FindVisualChild<WpfTextBox>(currentCell);

        if (textBox == null)
        {
            return;
        }

        textBox.Focus();
        WpfKeyboard.Focus(textBox);
        textBox.SelectAll();
    }

    /// <summary>
    /// The row container can be missing when the row is virtualized, so the grid scrolls to it and
    /// asks again. The cell is then looked up by the column's index in `Columns`, not by its
    /// display index.
    /// </summary>
    private static WpfDataGridCell? GetCurrentDataGridCell(WpfDataGrid dataGrid)
    {
        if (dataGrid.CurrentCell.Item == null || dataGrid.CurrentCell.Column == null)
        {
            return null;
        }

        var row = dataGrid.ItemContainerGenerator.ContainerFromItem(dataGrid.CurrentCell.Item)
            as WpfDataGridRow;

        if (row == null)
        {
            dataGrid.ScrollIntoView(dataGrid.CurrentCell.Item);
            row = dataGrid.ItemContainerGenerator.ContainerFromItem(dataGrid.CurrentCell.Item)
                as WpfDataGridRow;
        }

        if (row == null)
        {
            return null;
        }

        var presenter = FindVisualChild<System.Windows.Controls.Primitives.DataGridCellsPresenter>(row);

        if (presenter == null)
        {
            return null;
        }

        var columnIndex = dataGrid.Columns.IndexOf(dataGrid.CurrentCell.Column);

        return presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex) as WpfDataGridCell;
    }

    /// <summary>
    /// Returns the first descendant of type T in the visual tree, searched depth first, or null.
    /// </summary>
    private static T? FindVisualChild<T>(DependencyObject parent)
        where T : DependencyObject
    {
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);

            if (child is T match)
            {
                return match;
            }

            var descendant = FindVisualChild<T>(child);

            if (descendant != null)
            {
                return descendant;
            }
        }

        return null;
    }

    /// <summary>
    /// Selecting all on focus, including focus by mouse, means a new score overwrites the old one
    /// instead of being appended.
    /// </summary>
    private void ScoreTextBox_GotKeyboardFocus(
        object? sender,
        KeyboardFocusChangedEventArgs e)
    {
        if (sender is WpfTextBox textBox)
        {
            textBox.SelectAll();
        }
    }


    /// <summary>
    /// Runs the silent automatic update check once after the first render, and unsubscribes so
    /// later renders do not trigger it again.
    /// </summary>
    private async void MainWindow_ContentRendered(object? sender, EventArgs e)
    {
        if (_automaticUpdateCheckStarted)
        {
            return;
        }

        _automaticUpdateCheckStarted = true;
        ContentRendered -= MainWindow_ContentRendered;

        await CheckForUpdatesAsync(false);
    }

    /// <summary>
    /// The manual check passes `true`, so it also reports "no update" and errors, which the
    /// automatic check keeps quiet.
    /// </summary>
    private async void CheckForUpdatesMenuItem_Click(
        object sender,
        RoutedEventArgs e)
    {
        await CheckForUpdatesAsync(true);
    }

    /// <summary>
    /// Checks for a release, asks the user, downloads and prepares it with progress in the status
    /// bar, then starts the installer and shuts down the application. Automatic checks stay silent
    /// unless an update is found or the cancellation wraps a `Win32Exception`.
    /// </summary>
    private async Task CheckForUpdatesAsync(bool showNoUpdateMessage)
    {
        if (_isUpdateCheckRunning)
        {
            return;
        }

        _isUpdateCheckRunning = true;

        // The raw status text is saved, so the `finally` block can restore whatever was shown
        // before the check.
        var previousStatus = _statusText;

        try
        {
            StatusText = "Suche nach Updates...";

            var release = await Updates.UpdateService.CheckForUpdateAsync();

            if (release == null)
            {
                if (showNoUpdateMessage)
                {
                    MessageWindow.ShowInfo(
                        this,
                        "Update",
                        LocalizationService.Format("Sie verwenden bereits die aktuelle Version {0}.", Updates.UpdateService.CurrentVersionText));
                }

                return;
            }

            var releaseNotes = string.IsNullOrWhiteSpace(release.ReleaseNotes)
                ? LocalizationService.Translate("Für dieses Update wurden keine Versionshinweise hinterlegt.")
                : release.ReleaseNotes;

            var message =
                LocalizationService.Format("Installierte Version: {0}\nNeue Version: {1}\n\n{2}\n\nMöchten Sie das Update jetzt herunterladen und installieren?",
                Updates.UpdateService.CurrentVersionText,
                release.VersionText,
                releaseNotes);

            if (!MessageWindow.ShowQuestion(this, "Update verfügbar", message))
            {
                return;
            }

            Mouse.OverrideCursor = Cursors.Wait;
            StatusText = "Update wird heruntergeladen...";

            // `Progress<T>` captures the UI synchronization context when it is constructed, so the
            // status updates reach the UI thread even if the download reports from elsewhere.
            var progress = new Progress<int>(percent =>
            {
                StatusText = LocalizationService.Format("Update wird heruntergeladen... {0} %", percent);
            });

            var preparedUpdate = await Updates.UpdateService.DownloadAndPrepareAsync(
                release,
                progress);

            StatusText = "Update wurde geprüft und wird vorbereitet...";
            Mouse.OverrideCursor = null;

            MessageWindow.ShowInfo(
                this,
                "Update bereit",
                "Das Update wurde vollständig geprüft. Schleifchenturnier wird jetzt beendet, aktualisiert und anschließend neu gestartet.");

            Updates.UpdateInstaller.StartPreparedUpdate(preparedUpdate);
            // After `Shutdown` starts, the `finally` block skips restoring the status text.
            WpfApplication.Current.Shutdown();
        }
        catch (OperationCanceledException exception)
        {
            if (showNoUpdateMessage ||
                exception.InnerException is Win32Exception)
            {
                MessageWindow.ShowWarning(
                    this,
                    "Update abgebrochen",
                    exception.Message);
            }
        }
        catch (Exception exception)
        {
            if (showNoUpdateMessage)
            {
                MessageWindow.ShowError(
                    this,
                    "Update konnte nicht ausgeführt werden",
                    exception.Message);
            }
        }
        finally
        {
            Mouse.OverrideCursor = null;
            _isUpdateCheckRunning = false;

            if (!WpfApplication.Current.Dispatcher.HasShutdownStarted)
            {
                StatusText = previousStatus;
            }
        }
    }

    private void FeedbackMenuItem_Click(
        object sender,
        RoutedEventArgs e)
    {
        var feedbackWindow = new FeedbackWindow
        {
            Owner = this
        };

        feedbackWindow.ShowDialog();
    }

    private void InfoMenuItem_Click(
        object sender,
        RoutedEventArgs e)
    {
        var infoWindow = new InfoWindow
        {
            Owner = this
        };

        infoWindow.ShowDialog();
    }

    /// <summary>
    /// The menu item's `Tag` holds the culture name. Choosing the active language does nothing.
    /// Otherwise an overlay with progress covers the disabled content while `LocalizationService`
    /// switches, and the `finally` block removes it again.
    /// </summary>
    private async void LanguageMenuItem_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not WpfMenuItem menuItem || menuItem.Tag is not string cultureName)
            return;

        if (cultureName.Equals(LocalizationService.CurrentLanguage.CultureName, StringComparison.OrdinalIgnoreCase))
            return;

        LanguageSwitchTitle.Text = LocalizationService.Translate("Sprache wird gewechselt");
        LanguageSwitchDetail.Text = LocalizationService.Translate("Oberfläche und Hilfe werden aktualisiert …");
        LanguageSwitchProgress.Value = 0;
        LanguageSwitchOverlay.Visibility = WpfVisibility.Visible;
        MainContent.IsEnabled = false;
        Mouse.OverrideCursor = WpfCursors.Wait;

        // Awaiting an empty action at Render priority lets WPF draw the overlay before the
        // language switch starts working.
        await Dispatcher.InvokeAsync(() => { }, DispatcherPriority.Render);

        try
        {
            var progress = new WpfProgress(value => LanguageSwitchProgress.Value = value);
            await LocalizationService.SetLanguageAsync(cultureName, progress);

            LanguageSwitchProgress.Value = 100;
            await Dispatcher.InvokeAsync(() => { }, DispatcherPriority.Render);
        }
        finally
        {
            Mouse.OverrideCursor = null;
            MainContent.IsEnabled = true;
            LanguageSwitchOverlay.Visibility = WpfVisibility.Collapsed;
        }
    }

    /// <summary>
    /// Getters translate on every read, so raising these properties again is enough to redraw the
    /// texts in the new language. Column headers and menu headers are assigned directly and need
    /// their own updates.
    /// </summary>
    private void LocalizationService_LanguageChanged(object? sender, EventArgs e)
    {
        UpdateLanguageMenuChecks();

        OnPropertyChanged(nameof(StatusText));
        OnPropertyChanged(nameof(ValidationMessage));
        OnPropertyChanged(nameof(CurrentRoundTitle));
        OnPropertyChanged(nameof(CurrentRoundStatus));
        OnPropertyChanged(nameof(CurrentRoundDurationText));
        OnPropertyChanged(nameof(CurrentRankingTitle));
        OnPropertyChanged(nameof(PairingModeText));
        OnPropertyChanged(nameof(TipOfTheDay));
        RefreshScoreHeaders();
    }

    /// <summary>
    /// Top-level menu items use their `Tag` as the untranslated header text. In the language menu,
    /// only the item whose `Tag` equals the active culture name, ignoring case, is checked.
    /// </summary>
    private void UpdateLanguageMenuChecks()
    {
        if (MainMenu != null)
        {
            foreach (var item in MainMenu.Items.OfType<WpfMenuItem>())
            {
                if (item.Tag is string tag)
                    item.Header = LocalizationService.Translate(tag);
            }
        }

        if (LanguageMenu == null)
        {
            return;
        }

        foreach (var item in LanguageMenu.Items.OfType<WpfMenuItem>())
        {
            var tag = item.Tag as string;
            item.IsChecked = tag != null &&
                             tag.Equals(LocalizationService.CurrentLanguage.CultureName, StringComparison.OrdinalIgnoreCase);
        }
    }
    private void PlayerDataGrid_MouseDoubleClick(
        object sender,
        WpfMouseButtonEventArgs e)
    {
        if (SelectedPlayer == null)
        {
            return;
        }

        EditSelectedPlayer();
    }

    /// <summary>
    /// Returns the text shown and searched for a player's partner. No partner gives the
    /// untranslated placeholder, and a number without a matching player gives "Unbekannt (n)".
    /// </summary>
    private string GetFixedPartnerName(Spieler player)
    {
        if (Tournament?.Spieler == null)
        {
            return string.Empty;
        }

        if (player.FesterPartner <= 0)
        {
            return "Kein fester Partner";
        }

        var partner = Tournament.Spieler.FirstOrDefault(item =>
            item.Nummer == player.FesterPartner);

        if (partner == null)
        {
            return $"Unbekannt ({player.FesterPartner})";
        }

        return GetPlayerFullName(partner);
    }
    /// <summary>
    /// Builds a separate display list sorted by last and first name, pairing each player with their
    /// full name and partner text.
    /// </summary>
    private void RefreshPlayerItems()
    {
        PlayerItems.Clear();

        if (Tournament?.Spieler == null)
        {
            return;
        }

        foreach (var player in Tournament.Spieler
                     .OrderBy(item => item.Nachname)
                     .ThenBy(item => item.Vorname))
        {
            PlayerItems.Add(new SpielerAnzeige(
                player,
                GetPlayerFullName(player),
                GetFixedPartnerName(player)));
        }
    }


    public bool IsCalculationRunning
    {
        get => _isCalculationRunning;

        private set
        {
            if (_isCalculationRunning == value)
            {
                return;
            }

            _isCalculationRunning = value;

            OnPropertyChanged(nameof(IsCalculationRunning));
        }
    }

    public ICollectionView? PlayerView
    {
        get => _playerView;

        private set
        {
            if (ReferenceEquals(_playerView, value))
            {
                return;
            }

            _playerView = value;

            OnPropertyChanged(nameof(PlayerView));
        }
    }

    /// <summary>
    /// Every change re-runs the player filter and re-queries commands, which enables or disables
    /// the clear-search command.
    /// </summary>
    public string PlayerSearchText
    {
        get => _playerSearchText;

        set
        {
            if (_playerSearchText == value)
            {
                return;
            }

            _playerSearchText = value;

            OnPropertyChanged(nameof(PlayerSearchText));

            PlayerView?.Refresh();
            UpdateCommandStates();
        }
    }
    /// <summary>
    /// Opens the statistics window for the selected ranking row's underlying player object.
    /// </summary>
    private void ShowSelectedPlayerStatistics()
    {
        if (Tournament == null || SelectedRankingPlayer == null)
        {
            return;
        }

        var statisticsWindow = new PlayerStatisticsWindow(
            Tournament,
            SelectedRankingPlayer.Player)
        {
            Owner = this
        };

        statisticsWindow.ShowDialog();
    }

    private void RankingDataGrid_MouseDoubleClick(
        object sender,
        System.Windows.Input.MouseButtonEventArgs e)
    {
        if (SelectedRankingPlayer == null)
        {
            return;
        }

        ShowSelectedPlayerStatistics();
    }
    private void RoundDurationTimer_Tick(
        object? sender,
        EventArgs e)
    {
        UpdateCurrentRoundDuration();
    }

    /// <summary>
    /// Measures from the start time to the end time, or to now while the round is running. For
    /// example, 12 minutes 5 seconds shows as "12:05". Without a start time, or with a negative
    /// difference, "–" is shown.
    /// </summary>
    private void UpdateCurrentRoundDuration()
    {
        var selectedRound = SelectedOpenRound?.Runde;

        if (selectedRound == null ||
            selectedRound.Startzeit == null)
        {
            CurrentRoundDurationText = "–";
            return;
        }

        var roundEnd = selectedRound.Endzeit ?? DateTime.Now;
        var roundStart = selectedRound.Startzeit.Value;

        var duration = roundEnd - roundStart;

        if (duration < TimeSpan.Zero)
        {
            CurrentRoundDurationText = "–";
            return;
        }

        CurrentRoundDurationText = FormatDuration(duration);
    }

    /// <summary>
    /// Hours are added only from one hour on and are not wrapped at 24. For example, 26 h 3 min 4 s
    /// gives "26:03:04", and 45 seconds give "00:45".
    /// </summary>
    private static string FormatDuration(TimeSpan duration)
    {
        if (duration.TotalHours >= 1)
        {
            return
                $"{(int)duration.TotalHours:00}:" +
                $"{duration.Minutes:00}:" +
                $"{duration.Seconds:00}";
        }

        return
            $"{duration.Minutes:00}:" +
            $"{duration.Seconds:00}";
    }
    private void ShowHelp()
    {
        var helpWindow = new HelpWindow
        {
            Owner = this
        };

        helpWindow.ShowDialog();
    }

    /// <summary>
    /// Handles F1 wherever focus is in the window and opens the general help.
    /// </summary>
    private void MainWindow_PreviewKeyDown(object sender, WpfKeyEventArgs e)
    {
        if (e.Key != WpfKey.F1)
        {
            return;
        }

        e.Handled = true;
        ShowHelp();
    }

    /// <summary>
    /// Opens the help window directly at the quick-start page.
    /// </summary>
    private void QuickStartMenuItem_Click(
        object sender,
        RoutedEventArgs e)
    {
        var helpWindow = new HelpWindow("Schnellstart.md")
        {
            Owner = this
        };

        helpWindow.ShowDialog();
    }

    /// <summary>
    /// Setting a new tip also raises `TipOfTheDay`, which is the translated form of the tip's text.
    /// </summary>
    public Tip? CurrentTip
    {
        get => _currentTip;

        private set
        {
            if (ReferenceEquals(_currentTip, value))
            {
                return;
            }

            _currentTip = value;

            OnPropertyChanged(nameof(CurrentTip));
            OnPropertyChanged(nameof(TipOfTheDay));
        }
    }

    public string TipOfTheDay => LocalizationService.Translate(CurrentTip?.Text ?? string.Empty);

    /// <summary>
    /// Tips without a help topic open nothing; the command's predicate disables the button for them
    /// as well.
    /// </summary>
    private void ShowTipHelp()
    {
        if (CurrentTip == null || string.IsNullOrWhiteSpace(CurrentTip.HelpTopic))
        {
            return;
        }

        var helpWindow = new HelpWindow(CurrentTip.HelpTopic)
        {
            Owner = this
        };

        helpWindow.ShowDialog();
    }

    private void TipBorder_MouseLeftButtonUp(
        object sender,
        WpfMouseButtonEventArgs e)
    {
        ShowTipHelp();
    }

    /// <summary>
    /// The score column headers are assigned directly. `RefreshViews` and
    /// `LocalizationService_LanguageChanged` call this so the headers follow `BestOf` and the
    /// current language.
    /// </summary>
    private void RefreshScoreHeaders()
    {
        Team1ScoreColumn.Header = Team1ScoreHeader;
        Team2ScoreColumn.Header = Team2ScoreHeader;
    }
    /// <summary>
    /// Replaces the four seats of the selected open game with the players chosen in
    /// `GameEditWindow`. If no seat changed, the method returns without asking or saving. A change
    /// resets the result to 0:0 and rebuilds the tournament history before saving.
    /// </summary>
    private void EditSelectedGame()
    {
        if (Tournament == null ||
            SelectedOpenRound == null ||
            SelectedGame == null)
        {
            return;
        }

        // The court number is captured now, because `RefreshViews` replaces the selected
        // `SpielAnzeige` before the status message is written.
        var round = SelectedOpenRound.Runde;
        var oldGame = SelectedGame.Spiel;
        var courtNumber = SelectedGame.Spielfeld;

        var editWindow = new GameEditWindow(
            Tournament,
            round,
            oldGame)
        {
            Owner = this
        };

        if (editWindow.ShowDialog() != true)
        {
            return;
        }

        var matchupChanged =
            oldGame.Spieler1 != editWindow.Spieler1.Nummer ||
            oldGame.Partner1 != editWindow.Partner1.Nummer ||
            oldGame.Spieler2 != editWindow.Spieler2.Nummer ||
            oldGame.Partner2 != editWindow.Partner2.Nummer;

        if (!matchupChanged)
        {
            return;
        }

        var result = MessageWindow.ShowQuestion(
            this,
            "Spielpaarung ändern?",
            "Die bisherige Paarung wird ersetzt. Ein bereits eingetragenes Ergebnis wird zurückgesetzt.");

        if (!result)
        {
            return;
        }

        oldGame.Spieler1 = editWindow.Spieler1.Nummer;
        oldGame.Partner1 = editWindow.Partner1.Nummer;
        oldGame.Spieler2 = editWindow.Spieler2.Nummer;
        oldGame.Partner2 = editWindow.Partner2.Nummer;
        oldGame.Punkte1 = 0;
        oldGame.Punkte2 = 0;

        // The tournament history is rebuilt from all rounds, so the edited pairing replaces the
        // old one in what `Controller` keeps as history.
        Controller.RebuildTournamentHistory(Tournament);

        RefreshViews();
        SaveTournament();

        StatusText =
            $"Die Paarung auf Spielfeld {courtNumber} wurde geändert.";
    }
    /// <summary>
    /// Games of processed rounds cannot be edited, and a tournament, an open round and a game must
    /// all be selected.
    /// </summary>
    private bool CanEditSelectedGame()
    {
        return Tournament != null &&
               SelectedOpenRound != null &&
               SelectedGame != null &&
               !SelectedOpenRound.Runde.Verarbeitet;
    }

    /// <summary>
    /// Moves the turtle image across the canvas over 6 seconds. It starts 240 units left of the
    /// edge and ends 240 units past the wider of the canvas and the window, while the image rocks
    /// between -3 and 3 degrees in reversing 280 ms swings.
    /// </summary>
    private void ShowTurtleAnimation()
    {
        if (_turtleAnimationIsRunning) return;

        _turtleAnimationIsRunning = true;
        TurtleImage.Visibility = Visibility.Visible;

        const double startPosition = -240;
        var endPosition = Math.Max(EasterEggCanvas.ActualWidth, ActualWidth) + 240;

        Canvas.SetLeft(TurtleImage, startPosition);

        var movementAnimation = new DoubleAnimation
        {
            From = startPosition,
            To = endPosition,
            Duration = TimeSpan.FromSeconds(6),
            AccelerationRatio = 0.08,
            DecelerationRatio = 0.08,
            FillBehavior = FillBehavior.Stop
        };

        var flippingAnimation = new DoubleAnimation
        {
            From = -3,
            To = 3,
            Duration = TimeSpan.FromMilliseconds(280),
            AutoReverse = true,
            RepeatBehavior = RepeatBehavior.Forever
        };

        // When the movement ends, passing null removes the endless rotation animation, and the
        // image is hidden and reset. `FillBehavior.Stop` has already returned `Canvas.Left` to its
        // base value.
        movementAnimation.Completed += (_, _) =>
        {
            TurtleRotation.BeginAnimation(RotateTransform.AngleProperty, null);
            TurtleImage.Visibility = Visibility.Collapsed;
            Canvas.SetLeft(TurtleImage, startPosition);
            _turtleAnimationIsRunning = false;
        };

        TurtleRotation.BeginAnimation(RotateTransform.AngleProperty, flippingAnimation);
        TurtleImage.BeginAnimation(Canvas.LeftProperty, movementAnimation);
    }

    /// <summary>
    /// A score of 42 on either side of the game starts the animation; the guard inside
    /// `ShowTurtleAnimation` ignores repeats while it is running.
    /// </summary>
    private void CheckForTurtleEasterEgg(SpielAnzeige game)
    {
        if (game.Punkte1 == 42 || game.Punkte2 == 42)
        {
            ShowTurtleAnimation();
        }
    }

    /// <summary>
    /// Runs on every text change of a score box and checks the values of the bound game, taken from
    /// the box's `DataContext`.
    /// </summary>
    private void ScoreTextBox_TextChanged(object sender, WpfTextChangedEventArgs e)
    {
        if (sender is not WpfTextBox textBox)
            return;

        if (textBox.DataContext is not SpielAnzeige game)
            return;

        CheckForTurtleEasterEgg(game);
    }
}
