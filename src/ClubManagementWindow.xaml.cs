/*
 * Lets the user edit the tournament's clubs in a dialog that binds to itself. The constructor
 * copies the clubs, sorted by name, into an observable collection, and adding or removing changes
 * only that copy. The tournament's Vereine array is replaced only when closing succeeds. Removal
 * is refused while a player still references the club's number, and closing is refused while any
 * club name is blank.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Schleifchenturnier.Wpf;

/// <summary>
/// Dialog zur zentralen Pflege der im Turnier verwendeten Vereine.
/// </summary>
public partial class ClubManagementWindow : Window, INotifyPropertyChanged
{
    private string _validationMessage = string.Empty;

    private Verein? _selectedClub;

    public ClubManagementWindow(Turnier tournament)
    {
        if (tournament == null)
        {
            throw new ArgumentNullException(nameof(tournament));
        }

        InitializeComponent();

        Tournament = tournament;
        Clubs = new ObservableCollection<Verein>(
            tournament.Vereine.OrderBy(club => club.Name));

        // The window's own properties serve as the binding source.
        DataContext = this;
    }

    public Turnier Tournament { get; }

    public ObservableCollection<Verein> Clubs { get; }

    public Verein? SelectedClub
    {
        get => _selectedClub;
        set
        {
            // Comparing references skips the change notification when the same club is assigned
            // again.
            if (ReferenceEquals(_selectedClub, value))
            {
                return;
            }

            _selectedClub = value;
            OnPropertyChanged(nameof(SelectedClub));
        }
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
            OnPropertyChanged(nameof(ValidationMessage));
        }
    }

    private void AddClubButton_Click(object sender, RoutedEventArgs e)
    {
        // Numbering continues one above the current maximum, so numbers stay unique after
        // removals; e.g. clubs 1, 2 and 5 give 6, and an empty list starts at 1.
        int nextNumber = Clubs.Count == 0
            ? 1
            : Clubs.Max(club => club.Nummer) + 1;

        var club = new Verein
        {
            Nummer = nextNumber,
            Name = "Neuer Verein"
        };

        Clubs.Add(club);
        SelectedClub = club;
        ClubDataGrid.ScrollIntoView(club);
        ClubDataGrid.BeginEdit();
    }

    private void RemoveClubButton_Click(object sender, RoutedEventArgs e)
    {
        if (SelectedClub == null)
        {
            return;
        }

        // Usage is checked against the tournament's players by club number.
        bool clubIsUsed = Tournament.Spieler.Any(player =>
            player.VereinNummer == SelectedClub.Nummer);

        if (clubIsUsed)
        {
            ValidationMessage =
                "Der Verein ist noch Spielern zugeordnet und kann nicht gelöscht werden.";
            return;
        }

        Clubs.Remove(SelectedClub);
        SelectedClub = null;
        ValidationMessage = string.Empty;
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        if (Clubs.Any(club => string.IsNullOrWhiteSpace(club.Name)))
        {
            ValidationMessage = "Bitte vergeben Sie für jeden Verein einen Namen.";
            return;
        }

        // Additions and removals take effect only here. The club objects are the same instances as
        // in the old array, so changes to their properties apply to the tournament even without
        // this step.
        Tournament.Vereine = Clubs
            .OrderBy(club => club.Nummer)
            .ToArray();

        // Setting DialogResult closes a modal dialog and makes ShowDialog return true.
        DialogResult = true;
    }

    private void HelpButton_Click(object sender, RoutedEventArgs e)
    {
        HelpNavigation.ShowTopic(this, "Vereine.md");
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
