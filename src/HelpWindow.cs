/*
 * Provides a help browser with a fixed list of topics, a title search that narrows it and a viewer
 * that renders the selected topic's Markdown file into a FlowDocument. HelpTopic wraps one entry
 * and re-raises its translated DisplayTitle when the language changes. In HelpWindow, setting
 * SearchText rebuilds FilteredTopics, which can change SelectedTopic. Each change of SelectedTopic
 * reloads CurrentDocument and StatusText from the help folder for the current language. The window
 * subscribes to the static LanguageChanged event when created and unsubscribes on Closed; a
 * language switch re-filters, reloads and refreshes the texts.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Documents;
using Schleifchenturnier.Wpf.Localization;

namespace Schleifchenturnier.Wpf
{
    /// <summary>
    /// Title holds the untranslated key and is translated on every DisplayTitle read, so a language
    /// switch only needs a change notification.
    /// </summary>
    public sealed class HelpTopic : System.ComponentModel.INotifyPropertyChanged
    {
        public HelpTopic(string title, string icon, string fileName)
        {
            Title = title;
            Icon = icon;
            FileName = fileName;
        }

        public string Title { get; }

        public string Icon { get; }

        public string FileName { get; }

        /// <summary>
        /// Example: icon "📖" and title "Willkommen" give the icon, two spaces, then the translation
        /// of "Willkommen".
        /// </summary>
        public string DisplayTitle => Icon + "  " + LocalizationService.Translate(Title);

        public void NotifyLanguageChanged()
        {
            OnPropertyChanged(nameof(DisplayTitle));
        }

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }

    public partial class HelpWindow : Window, INotifyPropertyChanged
    {
        private HelpTopic? _selectedTopic;
        private string _searchText = string.Empty;
        /// <summary>
        /// Starts as an empty document so the bound viewer never sees null.
        /// </summary>
        private FlowDocument _currentDocument = new FlowDocument();
        /// <summary>
        /// Holds untranslated text; the StatusText getter translates it on each read.
        /// </summary>
        private string _statusText = string.Empty;

        public HelpWindow(string? initialTopicFileName = null)
        {
            InitializeComponent();
            // The handler is removed on Closed because the static event would otherwise keep the
            // closed window alive and keep reloading it.
            LocalizationService.LanguageChanged += LocalizationService_LanguageChanged;
            Closed += (_, _) => LocalizationService.LanguageChanged -= LocalizationService_LanguageChanged;

            // File names are relative to the language's help folder and often differ from the
            // titles, for example "Spielerverwaltung" uses Spieler.md.
            Topics = new ObservableCollection<HelpTopic>
            {
                new HelpTopic("Willkommen", "📖", "Willkommen.md"),
                new HelpTopic("Schnellstart", "🚀", "Schnellstart.md"),
                new HelpTopic("Turnierverwaltung", "📋", "Turnier.md"),
                new HelpTopic("Turniereigenschaften", "⚙️", "Turniereigenschaften.md"),
                new HelpTopic("Vereinsverwaltung", "🏠", "Vereine.md"),
                new HelpTopic("Spielerverwaltung", "👥", "Spieler.md"),
                new HelpTopic("Paarungsberechnung", "🎲", "Paarungen.md"),
                new HelpTopic("Spielpaarung bearbeiten", "🎲", "Spiel.md"),
                new HelpTopic("Offene Runden", "🎾", "OffeneRunden.md"),
                new HelpTopic("Rundenarchiv", "🗂️", "Rundenarchiv.md"),
                new HelpTopic("Ranglisten", "🏆", "Ranglisten.md"),
                new HelpTopic("Spielerstatistik", "📊", "Statistik.md"),
                new HelpTopic("CSV-Import und Export", "📄", "CSV.md"),
                new HelpTopic("Tipps für Turnierleiter", "💡", "Tipps.md"),
                new HelpTopic("Häufige Fragen", "❓", "FAQ.md")
            };

            FilteredTopics = new ObservableCollection<HelpTopic>();
            // With the empty initial search this lists every topic and selects the first one,
            // which already loads its document.
            RefreshFilteredTopics();

            DataContext = this;
            // The requested file is matched ignoring case, so "spiel.md" finds Spiel.md; a null or
            // unknown name falls back to the first topic. If that topic is already selected, the
            // setter returns early and nothing loads twice.
            SelectedTopic = Topics.FirstOrDefault(topic =>
                                string.Equals(
                                    topic.FileName,
                                    initialTopicFileName,
                                    StringComparison.OrdinalIgnoreCase)) ??
                            Topics.FirstOrDefault();
        }

        public ObservableCollection<HelpTopic> Topics { get; }

        public ObservableCollection<HelpTopic> FilteredTopics { get; }

        /// <summary>
        /// A changed value reloads the document; assigning the current topic again does nothing.
        /// </summary>
        public HelpTopic? SelectedTopic
        {
            get => _selectedTopic;
            set
            {
                if (_selectedTopic == value)
                {
                    return;
                }

                _selectedTopic = value;
                OnPropertyChanged();
                LoadSelectedTopic();
            }
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                if (_searchText == value)
                {
                    return;
                }

                _searchText = value;
                OnPropertyChanged();
                RefreshFilteredTopics();
            }
        }

        public FlowDocument CurrentDocument
        {
            get => _currentDocument;
            private set
            {
                if (_currentDocument == value)
                {
                    return;
                }

                _currentDocument = value;
                OnPropertyChanged();
            }
        }

        public string StatusText
        {
            // The whole stored string is translated on each read, so raising PropertyChanged is
            // enough to show it in a new language.
            get => LocalizationService.Translate(_statusText);
            private set
            {
                if (_statusText == value)
                {
                    return;
                }

                _statusText = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Matches the trimmed query as a case-insensitive substring (current culture) of each
        /// translated title, so "rang" finds "Ranglisten"; a blank query lists all topics. The
        /// previous selection is kept if it is still listed. Otherwise the first listed topic is
        /// selected, or null when nothing matches, which shows the "no topic selected" page.
        /// </summary>
        private void RefreshFilteredTopics()
        {
            string query = SearchText.Trim();
            HelpTopic? previousTopic = SelectedTopic;

            FilteredTopics.Clear();

            foreach (HelpTopic topic in Topics)
            {
                if (string.IsNullOrWhiteSpace(query) ||
                    LocalizationService.Translate(topic.Title).Contains(query, StringComparison.CurrentCultureIgnoreCase))
                {
                    FilteredTopics.Add(topic);
                }
            }

            if (previousTopic != null && FilteredTopics.Contains(previousTopic))
            {
                SelectedTopic = previousTopic;
            }
            else
            {
                SelectedTopic = FilteredTopics.FirstOrDefault();
            }

            StatusText = $"{FilteredTopics.Count} Hilfethemen";
        }

        private void LoadSelectedTopic()
        {
            if (SelectedTopic == null)
            {
                CurrentDocument = MarkdownHelpRenderer.CreateDocument(
                    "# " + LocalizationService.Translate("Kein Hilfethema ausgewählt"),
                    null);
                return;
            }

            string helpDirectory = Path.Combine(AppContext.BaseDirectory, "help");
            // German files lie directly in the help folder; any other language uses a subfolder
            // named after its culture name, such as help/en-US/Spiel.md.
            string languageDirectory = LocalizationService.CurrentLanguage.CultureName.Equals(
                "de-DE",
                StringComparison.OrdinalIgnoreCase)
                    ? helpDirectory
                    : Path.Combine(helpDirectory, LocalizationService.CurrentLanguage.CultureName);

            string filePath = Path.Combine(languageDirectory, SelectedTopic.FileName);

            try
            {
                // A missing file produces a short page with the translated title instead of an
                // exception. It does not fall back to the German file.
                if (!File.Exists(filePath))
                {
                    CurrentDocument = MarkdownHelpRenderer.CreateDocument(
                        "# " + LocalizationService.Translate(SelectedTopic.Title) + "\n\n" +
                        LocalizationService.Translate("Dieses Hilfekapitel ist noch nicht vorhanden."),
                        null);

                    StatusText = "Datei nicht gefunden: " + SelectedTopic.FileName;
                    return;
                }

                string markdown = File.ReadAllText(filePath);
                // The base help folder, not the language subfolder, is passed to the renderer.
                CurrentDocument = MarkdownHelpRenderer.CreateDocument(markdown, helpDirectory);
                StatusText = SelectedTopic.Title;
            }
            catch (Exception ex)
            {
                CurrentDocument = MarkdownHelpRenderer.CreateDocument(
                    "# " + LocalizationService.Translate("Hilfe konnte nicht geladen werden") + "\n\n" + ex.Message,
                    null);

                StatusText = "Fehler beim Laden der Hilfe";
            }
        }

        /// <summary>
        /// Topics are notified first so the list shows new titles. The filter then runs again
        /// because the same query may match different translated titles, and the document reloads
        /// from the new language folder. StatusText is raised explicitly because the stored text
        /// may be unchanged, and then its setter would not notify.
        /// </summary>
        private void LocalizationService_LanguageChanged(object? sender, EventArgs e)
        {
            foreach (HelpTopic topic in Topics)
            {
                topic.NotifyLanguageChanged();
            }

            RefreshFilteredTopics();
            LoadSelectedTopic();
            OnPropertyChanged(nameof(StatusText));
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
