/*
 * Defines the tournament data model and the search that builds doubles games for a round. Turnier
 * owns the arrays of players, clubs and rounds. Each Spieler records games, points, the numbers of
 * past partners and opponents, and a processed flag. CalcLauf walks the players ordered by fewest
 * games and tries teams and opposing teams under the fixed-partner, pairing-mode and repeat rules.
 * For each accepted game it updates the four players' counts, flags and histories, and later
 * candidates see those changes. CalcLauf never clears the processed flags, so marked players stay
 * excluded until ResetVerarbeitet is called.
 */
namespace Schleifchenturnier;

/// <summary>
/// Saved tournaments store the number, so the order must not change.
/// </summary>
public enum Geschlecht
{
    Unbekannt,
    Weiblich,
    Maennlich
}

/// <summary>
/// Saved tournaments store the number, so the order must not change.
/// </summary>
public enum Paarungsmodus
{
    ErwachseneJugendliche,
    GemischteDoppel,
    FreiePaarung,
    Vereinsgemischt
}

public sealed class PaarungsmodusOption
{
    public PaarungsmodusOption(Paarungsmodus value, string name)
    {
        Value = value;
        Name = name;
    }

    public Paarungsmodus Value { get; }

    public string Name { get; }
}

public class Runde
{
    public bool Verarbeitet { get; set; }

    public bool Fertig { get; set; }

    public DateTime? Startzeit { get; set; }

    public DateTime? Endzeit { get; set; }

    /// <summary>
    /// Null until both times are set. JsonIgnore keeps this derived value out of saved data, which
    /// holds only the two times.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public TimeSpan? Dauer =>
        Startzeit.HasValue && Endzeit.HasValue
                ? Endzeit.Value - Startzeit.Value
                : null;

    [System.Text.Json.Serialization.JsonIgnore]
    public string DauerText
    {
        get
        {
            if (Dauer == null)
            {
                return "–";
            }

            TimeSpan dauer = Dauer.Value;

            // Hours are truncated and minutes are the remainder, with seconds dropped; e.g. 95
            // minutes gives "1 Std. 35 Min." and 42 minutes gives "42 Min.".
            if (dauer.TotalHours >= 1)
            {
                return $"{(int)dauer.TotalHours} Std. {dauer.Minutes} Min.";
            }

            return $"{dauer.Minutes} Min.";
        }
    }

    public List<Spiel> Spiele { get; set; } = new List<Spiel>();
}

/// <summary>
/// One doubles game stored as player numbers: Spieler1 with Partner1 against Spieler2 with
/// Partner2. CreateGame starts both scores at 0.
/// </summary>
public class Spiel
{
    public int Spieler1 { get; set; }
    public int Partner1 { get; set; }
    public int Spieler2 { get; set; }
    public int Partner2 { get; set; }
    public int Punkte1 { get; set; }
    public int Punkte2 { get; set; }
}

/// <summary>
/// Partner and Gegner gain entries per generated game without removing duplicates, so a number
/// appears again each time a pairing recurs.
/// </summary>
public class Spieler
{
    public Spieler()
    {
        verarbeitet = false;
        Vorname = string.Empty;
        Nachname = string.Empty;
        Partner = Array.Empty<int>();
        Gegner = Array.Empty<int>();
    }

    /// <summary>
    /// Marks a player already placed in a game during the current calculation. As a private field
    /// it is not written by System.Text.Json's default settings.
    /// </summary>
    private bool verarbeitet;

    public int Nummer { get; set; }

    /// <summary>
    /// Tie-breaker after the game count when CalcLauf orders candidates.
    /// </summary>
    public int Position { get; set; }

    public string Vorname { get; set; }

    public string Nachname { get; set; }

    public Geschlecht Geschlecht { get; set; }

    public bool Jugendlicher { get; set; }

    /// <summary>
    /// Raised by ApplyGameToPlayers as soon as a game is generated, before any result exists.
    /// </summary>
    public int Spiele { get; set; }

    public int Ergebnisse { get; set; }

    public int Punkte { get; set; }

    public bool Blockiert { get; set; }

    public int[] Partner { get; set; }

    public int[] Gegner { get; set; }

    /// <summary>
    /// Number of the required partner, with 0 meaning none. While it is set, CheckPartner ignores
    /// the partner history and FixedPartnerMatches admits only that partner.
    /// </summary>
    public int FesterPartner { get; set; }

    public int VereinNummer { get; set; }

    /// <summary>
    /// Used by FesterPartnerName and VereinName to resolve numbers. JsonIgnore keeps the back
    /// reference from forming a cycle with the tournament's player array when saving.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public Turnier? Turnier { get; set; }

    [System.Text.Json.Serialization.JsonIgnore]
    public string GeschlechtSymbol => Geschlecht switch
    {
        Geschlecht.Weiblich => "W",
        Geschlecht.Maennlich => "M",
        _ => "X"
    };

    public bool Verabeitet()
    {
        return verarbeitet;
    }

    public void SetVerarbeitet()
    {
        verarbeitet = true;
    }

    public void ResetVerarbeitet()
    {
        verarbeitet = false;
    }

    public string Name => (Vorname + " " + Nachname).Trim();

    /// <summary>
    /// True when the number is already in the partner history. It is false for the player's own
    /// number and always false while a fixed partner is set, so fixed pairs can repeat.
    /// </summary>
    public bool CheckPartner(int nummer)
    {
        if (nummer != Nummer && Partner != null && FesterPartner == 0)
        {
            foreach (int _nummer in Partner)
            {
                if (_nummer == nummer)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// True when the number is already in the opponent history; the player's own number gives
    /// false.
    /// </summary>
    public bool CheckGegner(int nummer)
    {
        if (nummer != Nummer && Gegner != null)
        {
            foreach (int _nummer in Gegner)
            {
                if (_nummer == nummer)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Each call copies the history into a new array that is one longer.
    /// </summary>
    public void AddGegner(int nummer)
    {
        if (Gegner == null)
        {
            Gegner = new int[] { nummer };
            return;
        }
        var gegnerListe = new List<int>(Gegner)
        {
            nummer
        };

        Gegner = gegnerListe.ToArray();
    }

    public void AddPartner(int nummer)
    {
        if (Partner == null)
        {
            Partner = new int[] { nummer };
            return;
        }

        var partnerListe = new List<int>(Partner)
        {
            nummer
        };

        Partner = partnerListe.ToArray();
    }
    [System.Text.Json.Serialization.JsonIgnore]
    public string FesterPartnerName
    {
        get
        {
            // Values of 0 or below count as no fixed partner. Without a tournament link only the
            // number is shown, and a number without a matching player gives "Unbekannt (n)".
            if (FesterPartner <= 0)
            {
                return "Kein fester Partner";
            }

            if (Turnier == null)
            {
                return FesterPartner.ToString();
            }

            Spieler? spieler = Turnier.FindeSpieler(FesterPartner);

            if (spieler == null)
            {
                return $"Unbekannt ({FesterPartner})";
            }

            return spieler.Vorname + " " + spieler.Nachname;
        }
    }

    [System.Text.Json.Serialization.JsonIgnore]
    public string VereinName
    {
        get
        {
            if (VereinNummer <= 0)
            {
                return "Kein Verein";
            }

            // A missing tournament link, club array or matching club number ends in the
            // "Unbekannt" text.
            return Turnier?.Vereine?.FirstOrDefault(item =>
                item.Nummer == VereinNummer)?.Name
                ?? $"Unbekannt ({VereinNummer})";
        }
    }
}

/// <summary>
/// A ranking row. Position and display name are fixed at construction, while the other values read
/// through to the live player and follow later changes to it.
/// </summary>
public sealed class SpielerRankingAnzeige
{
    public SpielerRankingAnzeige(int position, Spieler player, string displayName)
    {
        Position = position;
        Player = player;
        DisplayName = displayName;
    }

    public Spieler Player { get; }

    public int Nummer => Player.Nummer;

    public int Position { get; }

    public string DisplayName { get; }

    public bool Jugendlicher => Player.Jugendlicher;

    public int Spiele => Player.Spiele;

    public int Ergebnisse => Player.Ergebnisse;

    public int Punkte => Player.Punkte;

    public bool Blockiert => Player.Blockiert;
}

public sealed class Tip
{
    public string Category { get; init; } = string.Empty;

    public string Text { get; init; } = string.Empty;

    public string HelpTopic { get; init; } = string.Empty;
}

public static class TipService
{
    private static readonly Tip[] Tips =
    {
        new Tip
        {
            Category = "Ergebniserfassung",
            Text = "Mit Tab gelangen Sie zum nächsten Eingabefeld.",
            HelpTopic = "OffeneRunden.md"
        },
        new Tip
        {
            Category = "Spieler",
            Text = "Über das Suchfeld können Spieler schnell gefunden werden.",
            HelpTopic = "Spieler.md"
        },
        new Tip
        {
            Category = "Rundenarchiv",
            Text = "Abgeschlossene Runden können wieder geöffnet werden.",
            HelpTopic = "Rundenarchiv.md"
        },
        new Tip
        {
            Category = "Ranglisten",
            Text = "Die aktuelle Rangliste kann als CSV exportiert werden.",
            HelpTopic = "Ranglisten.md"
        },
        new Tip
        {
            Category = "Hilfe",
            Text = "Mit F1 öffnen Sie jederzeit das Benutzerhandbuch.",
            HelpTopic = "Willkommen.md"
        }
    };

    public static Tip GetTipOfTheDay()
    {
        // Day of year modulo the number of tips, so the tip changes daily and stays the same
        // within a day; e.g. day 33 with 5 tips gives index 3.
        var index = DateTime.Today.DayOfYear % Tips.Length;

        return Tips[index];
    }
}
public class Turnier
{
    /// <summary>
    /// When true, CanTeamsPlayAgainstEachOther accepts any opponents whatever CalcLauf's
    /// allowMehrfachGegner argument is.
    /// </summary>
    public bool MehrfachGegner { get; set; }

    public int Runde { get; set; } = 0;

    /// <summary>
    /// Caps the number of games CalcLauf collects in one list.
    /// </summary>
    public int Spielfelder { get; set; } = 6;

    /// <summary>
    /// Sets needed to win; e.g. best of 3 gives 2, best of 5 gives 3, and an even 4 also gives 3.
    /// </summary>
    public int Gewinnsaetze => (BestOf / 2) + 1;

    public int PunkteProSatz { get; set; } = 21;

    public int BestOf { get; set; } = 3;

    public Verein[] Vereine { get; set; } = Array.Empty<Verein>();

    public Spieler[] Spieler { get; set; } = Array.Empty<Spieler>();

    public Runde[] Runden { get; set; } = Array.Empty<Runde>();

    public string Name { get; set; } = "";

    public DateTime TurnierDatum { get; set; } = DateTime.Today;

    public string Ort { get; set; } = "";

    public Paarungsmodus Paarungsmodus { get; set; }

    /// <summary>
    /// Returns null when no player has the number; if numbers repeat, the first match wins.
    /// </summary>
    public Spieler? FindeSpieler(int nummer)
    {
        return Spieler.FirstOrDefault(spieler => spieler.Nummer == nummer);
    }

    /// <summary>
    /// Adds the first letter of the last name only when another player shares the exact first name
    /// and the last name is not empty.
    /// </summary>
    public string SpielerName(int nummer)
    {
        foreach (Spieler spieler in Spieler)
        {
            if (spieler.Nummer == nummer)
            {
                // First names are compared exactly and case-sensitively, unlike SpielerKurzname,
                // which trims and ignores case. An unknown number yields "Unbekannt".
                foreach (Spieler _spieler in Spieler)
                {
                    if (_spieler.Nummer != nummer && _spieler.Vorname == spieler.Vorname && !string.IsNullOrEmpty(spieler.Nachname))
                    {
                        return string.Format("{0} {1}.", spieler.Vorname, spieler.Nachname[0]);

                    }
                }

                return spieler.Vorname;
            }
        }

        return "Unbekannt";
    }

    /// <summary>
    /// Builds the shortest unambiguous name. The first name alone is used when no other player
    /// shares it (trimmed, ignoring case). Otherwise the first name is followed by the shortest
    /// last-name prefix that differs from every namesake's, plus a dot. Without a first name the
    /// last name is used, and without either "Spieler n".
    /// </summary>
    public string SpielerKurzname(int spielerNummer)
    {
        Spieler? spieler = Spieler?.FirstOrDefault(item => item.Nummer == spielerNummer);

        if (spieler == null)
        {
            return $"Spieler {spielerNummer}";
        }

        string vorname = spieler.Vorname?.Trim() ?? string.Empty;
        string nachname = spieler.Nachname?.Trim() ?? string.Empty;

        if (string.IsNullOrWhiteSpace(vorname))
        {
            return string.IsNullOrWhiteSpace(nachname)
                ? $"Spieler {spielerNummer}"
                : nachname;
        }

        var spieleMitGleichemVornamen = (Spieler ?? Array.Empty<Spieler>())
            .Where(item =>
                item.Nummer != spieler.Nummer &&
                string.Equals(item.Vorname?.Trim(), vorname, StringComparison.CurrentCultureIgnoreCase))
            .ToArray();

        if (spieleMitGleichemVornamen.Length == 0)
        {
            return vorname;
        }

        if (string.IsNullOrWhiteSpace(nachname))
        {
            return vorname;
        }

        // E.g. "Berg" against namesakes "Braun" and "Beck": "B" clashes with both, "Be" clashes
        // with "Be", and "Ber" differs from "Bra" and "Bec", so "Ber." is used.
        int erforderlicheLaenge = GetRequiredLastNameLength(nachname, spieleMitGleichemVornamen);
        string kurzerNachname = nachname.Substring(0, Math.Min(erforderlicheLaenge, nachname.Length));

        return vorname + " " + kurzerNachname + ".";
    }

    private static int GetRequiredLastNameLength(string lastName, IEnumerable<Spieler> playersWithSameFirstName)
    {
        // Tries prefixes from length 1 upward. Namesakes without a last name never block. If every
        // prefix clashes, as with "Berg" against "Bergmann", the full last name is returned.
        int maxLength = Math.Max(1, lastName.Length);

        for (int length = 1; length <= maxLength; length++)
        {
            string ownPrefix = lastName.Substring(0, Math.Min(length, lastName.Length));

            bool istEindeutig = playersWithSameFirstName.All(otherPlayer =>
            {
                string otherLastName = otherPlayer.Nachname?.Trim() ?? string.Empty;

                if (string.IsNullOrWhiteSpace(otherLastName))
                {
                    return true;
                }

                // A shorter other name is compared whole once the length exceeds it, so "Bergmann"
                // against "Berg" becomes unique at length 5.
                string otherPrefix = otherLastName.Substring(0, Math.Min(length, otherLastName.Length));
                return !string.Equals(ownPrefix, otherPrefix, StringComparison.CurrentCultureIgnoreCase);
            });

            if (istEindeutig)
            {
                return length;
            }
        }

        return lastName.Length;
    }

    /// <summary>
    /// Considers only unblocked players; 999 comes back when the list is empty or every player is
    /// blocked.
    /// </summary>
    public int MinPunkte()
    {
        int minPunkte = 999;
        foreach (Spieler spieler in Spieler)
        {
            if (!spieler.Blockiert && spieler.Punkte < minPunkte)
            {
                minPunkte = spieler.Punkte;
            }
        }
        return minPunkte;
    }

    public int MinSpiele()
    {
        int minSpiele = 999;
        foreach (Spieler spieler in Spieler)
        {
            if (!spieler.Blockiert && spieler.Spiele < minSpiele)
            {
                minSpiele = spieler.Spiele;
            }
        }
        return minSpiele;
    }

    /// <summary>
    /// Returns 0 when no unblocked player exists.
    /// </summary>
    public int MaxSpiele()
    {
        int maxSpiele = 0;
        foreach (Spieler spieler in Spieler)
        {
            if (!spieler.Blockiert && spieler.Spiele > maxSpiele)
            {
                maxSpiele = spieler.Spiele;
            }
        }
        return maxSpiele;
    }

    /// <summary>
    /// Appends games to the given list until it holds Spielfelder games or no combination remains,
    /// and returns that same list. The outer pair of loops takes a first player from the front of
    /// the ranking and a partner from the back. The inner pair does the same for the opposing team.
    /// An accepted game marks its four players as processed, so all later iterations skip them.
    /// </summary>
    public List<Spiel> CalcLauf(
        List<Spiel> spiele,
        List<Spieler> spielerAuswahl,
        Paarungsmodus paarungsmodus,
        bool strictMode,
        bool allowMehrfachGegner)
    {
        if (spiele == null)
        {
            throw new ArgumentNullException(nameof(spiele));
        }

        if (spielerAuswahl == null)
        {
            throw new ArgumentNullException(nameof(spielerAuswahl));
        }

        // Null entries are dropped. E.g. players with 2, 1 and 1 games at positions 5, 9 and 3 are
        // ordered as the 1-game player at position 3, then position 9, then the 2-game player.
        var rankedPlayers = spielerAuswahl
            .Where(spieler => spieler != null)
            .OrderBy(spieler => spieler.Spiele)
            .ThenBy(spieler => spieler.Position)
            .ToList();

        for (var i = 0; i < rankedPlayers.Count && spiele.Count < Spielfelder; i++)
        {
            Spieler spieler = rankedPlayers[i];

            for (var k = rankedPlayers.Count - 1; k > 0 && spiele.Count < Spielfelder; k--)
            {
                Spieler partner = rankedPlayers[k];

                // Checked before the opponent loops, so an invalid first team skips all of them.
                if (!CanFormTeam(spieler, partner, paarungsmodus, strictMode))
                {
                    continue;
                }

                for (var g = 0; g < rankedPlayers.Count && spiele.Count < Spielfelder; g++)
                {
                    Spieler spieler2 = rankedPlayers[g];

                    for (var h = rankedPlayers.Count - 1; h > 0 && spiele.Count < Spielfelder; h--)
                    {
                        Spieler partner2 = rankedPlayers[h];

                        // Needed because a game accepted earlier in these loops marks players as
                        // processed, while the current spieler and partner stay fixed in the outer
                        // loops.
                        if (spieler.Verabeitet()
                            || partner.Verabeitet()
                            || spieler2.Verabeitet()
                            || partner2.Verabeitet())
                        {
                            continue;
                        }

                        if (!AreFourDifferentPlayers(spieler, partner, spieler2, partner2))
                        {
                            continue;
                        }

                        if (!CanFormTeam(spieler2, partner2, paarungsmodus, strictMode))
                        {
                            continue;
                        }

                        // The opponent history matters only when neither this argument nor the
                        // tournament's MehrfachGegner allows repeated opponents.
                        if (!allowMehrfachGegner
                            && !CanTeamsPlayAgainstEachOther(spieler, partner, spieler2, partner2))
                        {
                            continue;
                        }

                        var spiel = CreateGame(spieler, partner, spieler2, partner2);

                        spiele.Add(spiel);

                        // The players are updated immediately, so the remaining iterations see
                        // them as processed and see their extended histories.
                        ApplyGameToPlayers(spieler, partner, spieler2, partner2);
                    }
                }
            }
        }

        return spiele;
    }

    /// <summary>
    /// Rejects a team in this order: the same player twice, either player already processed, an
    /// earlier partnership, a fixed-partner conflict, and finally the pairing-mode rule.
    /// </summary>
    private static bool CanFormTeam(
        Spieler spieler,
        Spieler partner,
        Paarungsmodus paarungsmodus,
        bool strictMode)
    {
        if (spieler.Nummer == partner.Nummer)
        {
            return false;
        }

        if (spieler.Verabeitet() || partner.Verabeitet())
        {
            return false;
        }

        if (spieler.CheckPartner(partner.Nummer))
        {
            return false;
        }

        if (!FixedPartnerMatches(spieler, partner))
        {
            return false;
        }

        return MatchesPairingMode(spieler, partner, paarungsmodus, strictMode);
    }

    /// <summary>
    /// Both sides must agree: a player with a fixed partner may only team with that partner, and no
    /// one may take a player who is fixed to someone else.
    /// </summary>
    private static bool FixedPartnerMatches(Spieler spieler, Spieler partner)
    {
        bool spielerErlaubt =
            spieler.FesterPartner == 0
            || spieler.FesterPartner == partner.Nummer;

        bool partnerErlaubt =
            partner.FesterPartner == 0
            || partner.FesterPartner == spieler.Nummer;

        return spielerErlaubt && partnerErlaubt;
    }

    private static bool MatchesPairingMode(
        Spieler spieler,
        Spieler partner,
        Paarungsmodus paarungsmodus,
        bool strictMode)
    {
        // Without strict mode the pairing mode is not enforced. Fixed partners and partner history
        // are still checked by CanFormTeam.
        if (!strictMode)
        {
            return true;
        }

        // FreiePaarung falls to the default and accepts any pair. Vereinsgemischt compares club
        // numbers, so two players who both have club 0 cannot team up.
        return paarungsmodus switch
        {
            Paarungsmodus.ErwachseneJugendliche =>
                spieler.Jugendlicher != partner.Jugendlicher,

            Paarungsmodus.GemischteDoppel =>
                IsMixedTeam(spieler, partner),

            Paarungsmodus.Vereinsgemischt =>
                spieler.VereinNummer != partner.VereinNummer,

            _ => true
        };
    }

    /// <summary>
    /// A player whose Geschlecht is Unbekannt never forms a mixed team.
    /// </summary>
    private static bool IsMixedTeam(Spieler spieler, Spieler partner)
    {
        return
            (spieler.Geschlecht == Geschlecht.Weiblich
                && partner.Geschlecht == Geschlecht.Maennlich)
            ||
            (spieler.Geschlecht == Geschlecht.Maennlich
                && partner.Geschlecht == Geschlecht.Weiblich);
    }

    private static bool AreFourDifferentPlayers(
        Spieler spieler1,
        Spieler partner1,
        Spieler spieler2,
        Spieler partner2)
    {
        // The set has four elements only when no player number repeats.
        var playerNumbers = new HashSet<int>
        {
            spieler1.Nummer,
            partner1.Nummer,
            spieler2.Nummer,
            partner2.Nummer
        };

        return playerNumbers.Count == 4;
    }
    /// <summary>
    /// Any earlier meeting between a member of one team and a member of the other rejects the
    /// pairing. History between teammates is not checked here.
    /// </summary>
    private bool CanTeamsPlayAgainstEachOther(
    Spieler spieler1,
    Spieler partner1,
    Spieler spieler2,
    Spieler partner2)
    {
        if (MehrfachGegner)
        {
            return true;
        }

        return
            !spieler1.CheckGegner(spieler2.Nummer) &&
            !spieler1.CheckGegner(partner2.Nummer) &&
            !partner1.CheckGegner(spieler2.Nummer) &&
            !partner1.CheckGegner(partner2.Nummer);
    }
    private static Spiel CreateGame(
        Spieler spieler1,
        Spieler partner1,
        Spieler spieler2,
        Spieler partner2)
    {
        return new Spiel
        {
            Spieler1 = spieler1.Nummer,
            Partner1 = partner1.Nummer,
            Spieler2 = spieler2.Nummer,
            Partner2 = partner2.Nummer,
            Punkte1 = 0,
            Punkte2 = 0
        };
    }

    private static void ApplyGameToPlayers(
        Spieler spieler1,
        Spieler partner1,
        Spieler spieler2,
        Spieler partner2)
    {
        // Spiele counts generated games and rises before results are entered.
        foreach (Spieler spieler in new[] { spieler1, partner1, spieler2, partner2 })
        {
            spieler.Spiele += 1;
            spieler.SetVerarbeitet();
        }

        AddPartnerRelationship(spieler1, partner1);
        AddPartnerRelationship(spieler2, partner2);

        // Each player records both members of the other team, so Gegner grows by two entries per
        // game.
        AddOpponentRelationships(spieler1, partner1, spieler2, partner2);
    }

    private static void AddPartnerRelationship(Spieler player1, Spieler player2)
    {
        player1.AddPartner(player2.Nummer);
        player2.AddPartner(player1.Nummer);
    }

    private static void AddOpponentRelationships(
        Spieler spieler1,
        Spieler partner1,
        Spieler spieler2,
        Spieler partner2)
    {
        spieler1.AddGegner(spieler2.Nummer);
        spieler1.AddGegner(partner2.Nummer);

        partner1.AddGegner(spieler2.Nummer);
        partner1.AddGegner(partner2.Nummer);

        spieler2.AddGegner(spieler1.Nummer);
        spieler2.AddGegner(partner1.Nummer);

        partner2.AddGegner(spieler1.Nummer);
        partner2.AddGegner(partner1.Nummer);
    }
}

public class Verein
{
    public int Nummer { get; set; }

    public string Name { get; set; } = string.Empty;
}
