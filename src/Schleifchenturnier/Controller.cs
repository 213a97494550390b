/*
 * Runs a doubles tournament held in a Turnier object: it drafts the next round, counts finished
 * rounds into player standings, ranks players, undoes rounds and writes HTML, CSV and JSON files
 * into the working directory. Calc sorts the players, appends an open round and fills it through
 * up to eight RunCalculationPass calls, each widening the candidate set or loosening pairing rules
 * before handing off to Turnier.CalcLauf. Each Runde's Verarbeitet flag records whether its games
 * are already counted in Punkte and Ergebnisse. Process sets that flag, while RecalculateResults,
 * ReopenRound and RebuildTournamentHistory rebuild the counters from it so no game is counted
 * twice.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Collections.Generic;
using Schleifchenturnier.Wpf;

namespace Schleifchenturnier
{
    /// <summary>
    /// Carries no fields; every method is static and reads or changes only the Turnier it is
    /// handed, so the same Turnier has to be passed through the calculation, result and export
    /// steps.
    /// </summary>
    public class Controller
    {
        // Diese Methode bearbeitet die Liste der Runden.
        // Alle Spiele in einer als fertig gekennzeichneten Runde,
        // die bisher noch nicht verarbeitet wurden, werden in der
        // nachfolgenden Methode an die wesentlichen Datenstrukturen
        // angepasst.
        public static void Process(Turnier turnier)
        {
            // A tournament without rounds has nothing to apply, and returning early keeps the
            // foreach off a null array.
            if (turnier.Runden == null)
            {
                return;
            }
            foreach (Runde runde in turnier.Runden)
            {
                // Only rounds marked Fertig and not yet Verarbeitet are applied, so calling
                // Process again after new results does not count a round twice, and open rounds
                // wait for a later call.
                if (!runde.Verarbeitet && runde.Fertig)
                {
                    // A finished round without a game list is still flagged as processed below, so
                    // it is skipped from then on.
                    if (runde.Spiele != null)
                    {
                        foreach (Spiel spiel in runde.Spiele)
                        {
                            ApplyGameResult(turnier, spiel);
                        }
                    }

                    // The flag is set only after every game of the round went through
                    // ApplyGameResult; RecalculateResults, ReopenRound and
                    // RebuildTournamentHistory read it to decide which rounds belong in Punkte and
                    // Ergebnisse.
                    runde.Verarbeitet = true;
                }
            }
        }

        /// <summary>
        /// Builds the next round like Calc but in six steps that call Turnier.CalcLauf directly,
        /// always with the last argument false, and store CalcLauf's return value in spiele each
        /// time. Log entries go to the optional callback, the CalculationResult it fills is not
        /// returned, and players get no ResetVerarbeitet call before pairing.
        /// </summary>
        public static void CalcOld(
            Turnier turnier,
            Action<CalculationLogEntry>? logCallback = null)
        {
            // One game per court: the number of courts is the target game count reported in the
            // first log entry.
            int maximaleSpiele = turnier.Spielfelder;

            CalculationResult result = new CalculationResult
            {
                MaximaleAnzahlSpiele = maximaleSpiele
            };

            // Local helper that keeps every entry in result.LogEntries and also forwards it to the
            // caller's callback when one was supplied.
            void Log(CalculationLogEntry entry)
            {
                result.LogEntries.Add(entry);
                logCallback?.Invoke(entry);
            }

            Log(
                new CalculationLogEntry
                {
                    Titel = "Rundenberechnung gestartet",
                    Nachricht =
                        $"Es werden maximal {maximaleSpiele} Spiele gesucht.",
                    Level = CalculationLogLevel.Information
                });

            // Sorts turnier.Spieler in place, with more Punkte first and equal Punkte ordered by
            // current Position ascending. Example: C with 4 points, B with 3 at position 2 and A
            // with 3 at position 5 end up as C, B, A.
            Array.Sort(
                turnier.Spieler,
                (sp1, sp2) =>
                {
                    if (sp1.Punkte == sp2.Punkte)
                    {
                        return sp1.Position.CompareTo(sp2.Position);
                    }
                    else
                    {
                        return -sp1.Punkte.CompareTo(sp2.Punkte);
                    }
                });

            // Renumbers positions 1, 2, 3 and so on in the sorted order, so tied players get
            // distinct positions here, unlike the shared positions RecalculateRanking assigns.
            int position = 1;
            foreach (Spieler spieler in turnier.Spieler)
            {
                spieler.Position = position;
                position++;
            }

            // Copies the existing rounds into a list so the new round can be appended;
            // turnier.Runden is replaced by a fresh array only at the end.
            List<Runde> runden = turnier.Runden != null
                ? new List<Runde>(turnier.Runden)
                : new List<Runde>();
            List<Spiel> spiele = new List<Spiel>();
            Runde neueRunde = new Runde();
            runden.Add(neueRunde);

            // These thresholds are taken from the Turnier after sorting; the first selection keeps
            // only players whose Punkte and Spiele match the minimums exactly.
            int minPunkte = turnier.MinPunkte();
            int minSpiele = turnier.MinSpiele();
            int maxSpiele = turnier.MaxSpiele();

            Log(
                new CalculationLogEntry
                {
                    Titel = "Ausgangslage",
                    Nachricht =
                        $"Minimale Punkte: {minPunkte}; " +
                        $"minimale Spiele: {minSpiele}; " +
                        $"maximale Spiele: {maxSpiele}; " +
                        $"nicht blockierte Spieler: " +
                        $"{turnier.Spieler.Count(s => !s.Blockiert)}.",
                    Level = CalculationLogLevel.Information
                });

            // auswahl accumulates across the first three steps: later steps append players instead
            // of replacing the list, so earlier candidates stay in play.
            List<Spieler> auswahl = new List<Spieler>();

            // Zunächst nur Spieler mit den geringsten Punkten
            foreach (Spieler spieler in turnier.Spieler)
            {
                if (spieler.Punkte == minPunkte &&
                    spieler.Spiele == minSpiele &&
                    !spieler.Blockiert)
                {
                    auswahl.Add(spieler);
                }
            }

            // Strict pairing, with the fourth argument true, is tried for the lowest group first;
            // each later step runs only while fewer games than courts are found.
            spiele = turnier.CalcLauf(
                spiele,
                auswahl,
                turnier.Paarungsmodus,
                true,
                false);

            // Weitere Spieler entsprechend der Spielanzahl berücksichtigen.
            if (spiele.Count < turnier.Spielfelder)
            {
                foreach (Spieler spieler in turnier.Spieler)
                {
                    // Contains keeps a player who is already selected from being added a second
                    // time; this step widens the pool to every unblocked player below the maximum
                    // game count.
                    if (!auswahl.Contains(spieler) &&
                        spieler.Spiele < maxSpiele &&
                        !spieler.Blockiert)
                    {
                        auswahl.Add(spieler);
                    }
                }

                spiele = turnier.CalcLauf(
                    spiele,
                    auswahl,
                    turnier.Paarungsmodus,
                    true,
                    false);
            }

            // Danach alle nicht blockierten Spieler berücksichtigen.
            if (spiele.Count < turnier.Spielfelder)
            {
                foreach (Spieler spieler in turnier.Spieler)
                {
                    // Third widening, which takes every unblocked player regardless of points or
                    // games.
                    if (!auswahl.Contains(spieler) && !spieler.Blockiert)
                    {
                        auswahl.Add(spieler);
                    }
                }

                spiele = turnier.CalcLauf(
                    spiele,
                    auswahl,
                    turnier.Paarungsmodus,
                    true,
                    false);
            }

            // Wenn noch nicht genug Spiele gefunden wurden, wird der Strict-Mode
            // (bei Jugend, Verein, Geschlecht) abgeschaltet.
            if (spiele.Count < turnier.Spielfelder)
            {
                // Starts again from the lowest group, but from here on the fourth argument is
                // false; spiele keeps the games already found, so only the remaining courts are
                // filled.
                auswahl.Clear();
                foreach (Spieler spieler in turnier.Spieler)
                {
                    if (spieler.Punkte == minPunkte &&
                        spieler.Spiele == minSpiele &&
                        !spieler.Blockiert)
                    {
                        auswahl.Add(spieler);
                    }
                }

                spiele = turnier.CalcLauf(
                    spiele,
                    auswahl,
                    turnier.Paarungsmodus,
                    false,
                    false);
            }

            // Weitere Spieler entsprechend der Spielanzahl berücksichtigen.
            if (spiele.Count < turnier.Spielfelder)
            {
                foreach (Spieler spieler in turnier.Spieler)
                {
                    if (!auswahl.Contains(spieler) &&
                        spieler.Spiele < maxSpiele &&
                        !spieler.Blockiert)
                    {
                        auswahl.Add(spieler);
                    }
                }

                spiele = turnier.CalcLauf(
                    spiele,
                    auswahl,
                    turnier.Paarungsmodus,
                    false,
                    false);
            }

            // Zuletzt alle nicht blockierten Spieler berücksichtigen.
            if (spiele.Count < turnier.Spielfelder)
            {
                foreach (Spieler spieler in turnier.Spieler)
                {
                    if (!auswahl.Contains(spieler) && !spieler.Blockiert)
                    {
                        auswahl.Add(spieler);
                    }
                }

                spiele = turnier.CalcLauf(
                    spiele,
                    auswahl,
                    turnier.Paarungsmodus,
                    false,
                    false);
            }

            // The new round gets the games, the tournament gets the extended array, and Runde
            // becomes the 1-based number of the new round: with three earlier rounds, Runde is 4.
            neueRunde.Spiele = spiele;
            turnier.Runden = runden.ToArray();
            turnier.Runde = runden.Count;
        }

        /// <summary>
        /// Computes the next round and returns a CalculationResult holding the round, its game
        /// count, the target count and every log entry. It sorts and renumbers players, appends an
        /// open round, then runs up to eight passes, each after the first only while fewer games
        /// than courts exist. Passes 2, 3, 6 and 7 widen the candidate set, passes 4 to 8 allow
        /// repeated opponents, and passes 5 to 8 turn strict mode off.
        /// </summary>
        public static CalculationResult Calc(
            Turnier turnier,
            Action<CalculationLogEntry>? logCallback = null)
        {
            // The target is one game per court; the pass guards and the final success check
            // compare spiele.Count with it.
            int maximaleSpiele = turnier.Spielfelder;

            CalculationResult result = new CalculationResult
            {
                MaximaleAnzahlSpiele = maximaleSpiele
            };

            void Log(CalculationLogEntry entry)
            {
                result.LogEntries.Add(entry);
                logCallback?.Invoke(entry);
            }

            Log(
                new CalculationLogEntry
                {
                    Titel = "Rundenberechnung gestartet",
                    Nachricht =
                        $"Es werden maximal {maximaleSpiele} Spiele gesucht.",
                    Level = CalculationLogLevel.Information
                });

            // Same ordering as in CalcOld: Punkte descending, then Position ascending. Array.Sort
            // is not a stable sort, so players with equal Punkte and equal Position, as
            // RecalculateRanking can produce, may come out in either order.
            Array.Sort(
                turnier.Spieler,
                (sp1, sp2) =>
                {
                    if (sp1.Punkte == sp2.Punkte)
                    {
                        return sp1.Position.CompareTo(sp2.Position);
                    }
                    else
                    {
                        return -sp1.Punkte.CompareTo(sp2.Punkte);
                    }
                });

            // Positions become 1 to n in the sorted order and then act as the tie-breaker whenever
            // candidates are ordered.
            int position = 1;
            foreach (Spieler spieler in turnier.Spieler)
            {
                spieler.Position = position;
                position++;

                // ResetVerarbeitet is called on every player before the first pass runs, a step
                // CalcOld does not take.
                spieler.ResetVerarbeitet();
            }

            List<Runde> runden = turnier.Runden != null
                ? new List<Runde>(turnier.Runden)
                : new List<Runde>();

            List<Spiel> spiele = new List<Spiel>();
            // The new round starts now, open and unprocessed, so Process ignores it until it is
            // marked Fertig.
            Runde neueRunde = new Runde()
            {
                Startzeit = DateTime.Now,
                Endzeit = null,
                Fertig = false,
                Verarbeitet = false
            };
            runden.Add(neueRunde);

            // Computed once before any pass. Passes 1 and 5 select on the minimums and passes 2
            // and 6 on maxSpiele, so games added during this call do not shift these thresholds.
            int minPunkte = turnier.MinPunkte();
            int minSpiele = turnier.MinSpiele();
            int maxSpiele = turnier.MaxSpiele();

            Log(
                new CalculationLogEntry
                {
                    Titel = "Ausgangslage",
                    Nachricht =
                        $"Minimale Punkte: {minPunkte}; " +
                        $"minimale Spiele: {minSpiele}; " +
                        $"maximale Spiele: {maxSpiele}; " +
                        $"nicht blockierte Spieler: " +
                        $"{turnier.Spieler.Count(s => !s.Blockiert)}.",
                    Level = CalculationLogLevel.Information
                });

            // Pass 1 candidates are unblocked players with exactly the minimum Punkte and Spiele;
            // since they all share one Spiele value, this ordering is in effect by Position.
            List<Spieler> kandidaten = turnier.Spieler
                .Where(spieler =>
                    spieler.Punkte == minPunkte &&
                    spieler.Spiele == minSpiele &&
                    !spieler.Blockiert)
                .OrderBy(spieler => spieler.Spiele)
                .ThenBy(spieler => spieler.Position)
                .ToList();

            // Lauf 1:
            // Kandidaten mit den wenigsten Punkten und den wenigsten Spielen.
            RunCalculationPass(
                turnier,
                spiele,
                kandidaten,
                1,
                "Spieler mit den wenigsten Punkten und Spielen",
                $"Punkte = {minPunkte} und Spiele = {minSpiele}",
                strictMode: true,
                allowMehrfachGegner: false,
                maximaleSpiele,
                Log);

            // Lauf 2:
            // Spieler mit weniger Spielen als maxSpiele ergänzen.
            if (spiele.Count < maximaleSpiele)
            {
                // Pass 2 pool: unblocked players with fewer than maxSpiele games, fewer games
                // first.
                List<Spieler> erweiterteKandidaten = turnier.Spieler
                    .Where(spieler =>
                        spieler.Spiele < maxSpiele &&
                        !spieler.Blockiert)
                    .OrderBy(spieler => spieler.Spiele)
                    .ThenBy(spieler => spieler.Position)
                    .ToList();

                // Merges by Nummer so a player already in kandidaten is not added again; the order
                // inside the merged list does not matter because RunCalculationPass sorts its
                // candidates itself.
                kandidaten.AddRange(
                    erweiterteKandidaten
                        .Where(spieler =>
                            !kandidaten.Any(k =>
                                k.Nummer == spieler.Nummer)));

                RunCalculationPass(
                    turnier,
                    spiele,
                    kandidaten,
                    2,
                    "Spieler unterhalb der maximalen Spielanzahl",
                    $"Spiele < {maxSpiele}",
                    strictMode: true,
                    allowMehrfachGegner: false,
                    maximaleSpiele,
                    Log);
            }

            // Lauf 3:
            // Alle nicht blockierten Spieler berücksichtigen.
            if (spiele.Count < maximaleSpiele)
            {
                // Pass 3 adds every remaining unblocked player, again merged by Nummer.
                List<Spieler> alleKandidaten = turnier.Spieler
                    .Where(spieler => !spieler.Blockiert)
                    .OrderBy(spieler => spieler.Spiele)
                    .ThenBy(spieler => spieler.Position)
                    .ToList();

                kandidaten.AddRange(
                    alleKandidaten.Where(spieler =>
                        !kandidaten.Any(k =>
                            k.Nummer == spieler.Nummer)));

                RunCalculationPass(
                    turnier,
                    spiele,
                    kandidaten,
                    3,
                    "Alle nicht blockierten Spieler",
                    "Spieler ist nicht blockiert",
                    strictMode: true,
                    allowMehrfachGegner: false,
                    maximaleSpiele,
                    Log);
            }

            // Lauf 4:
            // Gleiche Kandidaten, aber wiederholte Gegner-Paarungen erlauben.
            if (spiele.Count < maximaleSpiele)
            {
                // Pass 4 reuses the pass 3 list unchanged; only allowMehrfachGegner switches to
                // true.
                RunCalculationPass(
                    turnier,
                    spiele,
                    kandidaten,
                    4,
                    "Alle nicht blockierten Spieler",
                    "Spieler ist nicht blockiert",
                    strictMode: true,
                    allowMehrfachGegner: true,
                    maximaleSpiele,
                    Log);
            }

            // Lauf 5:
            // Strict-Mode deaktivieren.
            if (spiele.Count < maximaleSpiele)
            {
                // Pass 5 replaces the accumulated list with the lowest group again, now without
                // strict mode; games from passes 1 to 4 stay in spiele.
                kandidaten = turnier.Spieler
                    .Where(spieler =>
                        spieler.Punkte == minPunkte &&
                        spieler.Spiele == minSpiele &&
                        !spieler.Blockiert)
                    .OrderBy(spieler => spieler.Spiele)
                    .ThenBy(spieler => spieler.Position)
                    .ToList();

                RunCalculationPass(
                    turnier,
                    spiele,
                    kandidaten,
                    5,
                    "Spieler mit den wenigsten Punkten und Spielen",
                    $"Punkte = {minPunkte} und Spiele = {minSpiele}",
                    strictMode: false,
                    allowMehrfachGegner: true,
                    maximaleSpiele,
                    Log);
            }

            // Lauf 6:
            // Strict-Mode weiter deaktiviert.
            // Spieler unterhalb der maximalen Spieleanzahl ergänzen.
            if (spiele.Count < maximaleSpiele)
            {
                // Same widening as pass 2, merged into the pass 5 list.
                List<Spieler> erweiterteKandidaten = turnier.Spieler
                    .Where(spieler =>
                        spieler.Spiele < maxSpiele &&
                        !spieler.Blockiert)
                    .OrderBy(spieler => spieler.Spiele)
                    .ThenBy(spieler => spieler.Position)
                    .ToList();

                kandidaten.AddRange(
                    erweiterteKandidaten
                        .Where(spieler =>
                            !kandidaten.Any(k =>
                                k.Nummer == spieler.Nummer)));

                RunCalculationPass(
                    turnier,
                    spiele,
                    kandidaten,
                    6,
                    "Spieler unterhalb der maximalen Spielanzahl",
                    $"Spiele < {maxSpiele}",
                    strictMode: false,
                    allowMehrfachGegner: true,
                    maximaleSpiele,
                    Log);
            }

            // Lauf 7:
            // Strict-Mode weiter deaktiviert.
            // Alle nicht blockierten Spieler berücksichtigen.
            if (spiele.Count < maximaleSpiele)
            {
                // Same widening as pass 3, now with strict mode off.
                List<Spieler> alleKandidaten = turnier.Spieler
                    .Where(spieler => !spieler.Blockiert)
                    .OrderBy(spieler => spieler.Spiele)
                    .ThenBy(spieler => spieler.Position)
                    .ToList();

                kandidaten.AddRange(
                    alleKandidaten.Where(spieler =>
                        !kandidaten.Any(k =>
                            k.Nummer == spieler.Nummer)));

                RunCalculationPass(
                    turnier,
                    spiele,
                    kandidaten,
                    7,
                    "Alle nicht blockierten Spieler",
                    "Spieler ist nicht blockiert",
                    strictMode: false,
                    allowMehrfachGegner: true,
                    maximaleSpiele,
                    Log);
            }

            // Lauf 8:
            // Gleiche Kandidaten erneut ohne Strict-Mode.
            if (spiele.Count < maximaleSpiele)
            {
                // Called with the same list and flags as pass 7; only the pass number differs, and
                // spiele already contains what pass 7 found.
                RunCalculationPass(
                    turnier,
                    spiele,
                    kandidaten,
                    8,
                    "Alle nicht blockierten Spieler",
                    "Spieler ist nicht blockiert",
                    strictMode: false,
                    allowMehrfachGegner: true,
                    maximaleSpiele,
                    Log);
            }

            // The games and the extended round list are stored on the tournament, and the result
            // reports the new round and how many games it holds.
            neueRunde.Spiele = spiele;
            turnier.Runden = runden.ToArray();
            turnier.Runde = runden.Count;
            result.Runde = neueRunde;
            result.AnzahlSpiele = spiele.Count;

            // Using >= rather than == means any count at or above the target is reported as
            // complete.
            if (spiele.Count >= maximaleSpiele)
            {
                Log(
                    new CalculationLogEntry
                    {
                        Titel = "Berechnung abgeschlossen",
                        Nachricht =
                            $"Alle {maximaleSpiele} Spiele wurden erfolgreich erzeugt.",
                        Level = CalculationLogLevel.Success,
                        GesamtSpiele = spiele.Count
                    });
            }
            else
            {
                // Each doubles game takes four players. Example: 3 games with 15 unblocked players
                // leave 15 - 12 = 3 players unscheduled; Math.Max keeps the figure at zero instead
                // of negative.
                int eingeplanteSpielerzahl = spiele.Count * 4;
                int aktiveSpieler = turnier.Spieler.Count(spieler => !spieler.Blockiert);

                Log(
                    new CalculationLogEntry
                    {
                        Titel = "Berechnung unvollständig",
                        Nachricht =
                            $"Es wurden {spiele.Count} von {maximaleSpiele} Spielen erzeugt. " +
                            $"{Math.Max(0, aktiveSpieler - eingeplanteSpielerzahl)} " +
                            $"nicht blockierte Spieler wurden nicht eingeplant.",
                        Level = CalculationLogLevel.Warning,
                        GesamtSpiele = spiele.Count
                    });
            }

            return result;
        }

        /// <summary>
        /// Resets Ergebnisse and Punkte for every player and reapplies the games of rounds that are
        /// both Fertig and Verarbeitet. Spiele, Partner and Gegner stay untouched;
        /// RebuildTournamentHistory resets those too. Finished rounds not yet processed stay
        /// unflagged, so Process will still pick them up.
        /// </summary>
        public static void RecalculateResults(Turnier turnier)
        {
            if (turnier.Spieler == null)
            {
                return;
            }

            foreach (Spieler spieler in turnier.Spieler)
            {
                spieler.Ergebnisse = 0;
                spieler.Punkte = 0;
            }

            // Without rounds every player ends at zero.
            if (turnier.Runden == null)
            {
                return;
            }

            foreach (Runde runde in turnier.Runden)
            {
                // Both flags are required, so a reopened round, whose Verarbeitet is false, is
                // left out of the totals.
                if (!runde.Verarbeitet || !runde.Fertig || runde.Spiele == null)
                {
                    continue;
                }

                foreach (Spiel spiel in runde.Spiele)
                {
                    ApplyGameResult(turnier, spiel);
                }
            }
        }

        /// <summary>
        /// Puts a round back into the open state and recomputes Ergebnisse and Punkte so its games
        /// no longer count there. Game counts, partners and opponents are kept, since
        /// RecalculateResults leaves those alone.
        /// </summary>
        public static void ReopenRound(Turnier turnier, Runde runde)
        {
            if (turnier == null)
            {
                throw new ArgumentNullException(nameof(turnier));
            }

            if (runde == null)
            {
                throw new ArgumentNullException(nameof(runde));
            }

            // A round that is neither finished nor processed is already open, so nothing is
            // recalculated; a round that is Fertig but not yet processed still passes and is
            // reset.
            if (!runde.Fertig && !runde.Verarbeitet)
            {
                return;
            }

            runde.Verarbeitet = false;
            runde.Fertig = false;
            runde.Endzeit = null;

            // Must run after the flags are cleared, otherwise RecalculateResults would add this
            // round's games back in.
            RecalculateResults(turnier);
        }

        /// <summary>
        /// Orders players by Punkte descending, then by current Position, last name and first name,
        /// and assigns dense ranks: equal Punkte share a position and the next lower score gets the
        /// following number without gaps. Example: 5, 5 and 3 points give positions 1, 1 and 2. The
        /// sorted array replaces turnier.Spieler.
        /// </summary>
        public static void RecalculateRanking(Turnier turnier)
        {
            if (turnier.Spieler == null)
            {
                return;
            }

            Spieler[] reihenfolge = turnier.Spieler
                .OrderByDescending(spieler => spieler.Punkte)
                .ThenBy(spieler => spieler.Position)
                .ThenBy(spieler => spieler.Nachname)
                .ThenBy(spieler => spieler.Vorname)
                .ToArray();

            int position = 0;
            // null marks that no player has been ranked yet, so the first player always opens
            // position 1.
            int? letztePunkte = null;

            foreach (Spieler spieler in reihenfolge)
            {
                if (letztePunkte == null || spieler.Punkte != letztePunkte.Value)
                {
                    position++;
                    letztePunkte = spieler.Punkte;
                }

                spieler.Position = position;
            }

            turnier.Spieler = reihenfolge;
        }

        /// <summary>
        /// Removes an unprocessed round at any index, then rebuilds all player history from the
        /// remaining rounds. A processed round has to go through ReopenRound first, which takes its
        /// results out of Punkte and Ergebnisse and clears Verarbeitet.
        /// </summary>
        public static void DeleteOpenRound(Turnier turnier, Runde runde)
        {
            ArgumentNullException.ThrowIfNull(turnier);
            ArgumentNullException.ThrowIfNull(runde);

            if (turnier.Runden == null)
            {
                throw new InvalidOperationException("Das Turnier enthält keine Runden.");
            }

            // Finds the round's index in the array; a round not in this tournament yields -1 and
            // is rejected.
            int roundIndex = Array.IndexOf(turnier.Runden, runde);
            if (roundIndex < 0)
            {
                throw new InvalidOperationException(
                    "Die ausgewählte Runde gehört nicht zu diesem Turnier.");
            }

            // Only Verarbeitet is checked, so a round marked Fertig whose results were never
            // applied may still be deleted.
            if (runde.Verarbeitet)
            {
                throw new InvalidOperationException(
                    "Eine verarbeitete Runde kann nicht direkt gelöscht werden. "
                    + "Sie muss zuerst wieder geöffnet werden.");
            }

            // Filters by index, not by value, so exactly the chosen slot is dropped. Example: with
            // four rounds, removing index 1 leaves three and Runde becomes 3.
            turnier.Runden = turnier.Runden
                .Where((_, index) => index != roundIndex)
                .ToArray();
            turnier.Runde = turnier.Runden.Length;

            // The rebuild recounts Spiele, Partner and Gegner from the remaining rounds only, so
            // the deleted round's games no longer appear in them.
            RebuildTournamentHistory(turnier);
        }

        /// <summary>
        /// Recomputes every player counter from the rounds. Spiele, Partner and Gegner come from
        /// every scheduled game, including games of open rounds, while Ergebnisse and Punkte come
        /// only from rounds that are both Fertig and Verarbeitet. Spiele therefore counts games a
        /// player was drawn into, and Ergebnisse counts those whose result was applied.
        /// </summary>
        public static void RebuildTournamentHistory(Turnier turnier)
        {
            ArgumentNullException.ThrowIfNull(turnier);

            if (turnier.Spieler == null)
            {
                return;
            }

            foreach (Spieler spieler in turnier.Spieler)
            {
                spieler.Spiele = 0;
                spieler.Ergebnisse = 0;
                spieler.Punkte = 0;
                spieler.Partner = Array.Empty<int>();
                spieler.Gegner = Array.Empty<int>();
                spieler.ResetVerarbeitet();
            }

            if (turnier.Runden == null)
            {
                return;
            }

            foreach (Runde runde in turnier.Runden)
            {
                // A round without a game list contributes nothing.
                if (runde.Spiele == null)
                {
                    continue;
                }

                foreach (Spiel spiel in runde.Spiele)
                {
                    // History is replayed for every round, finished or not, before the result
                    // check.
                    RebuildGameHistory(turnier, spiel);

                    if (runde.Fertig && runde.Verarbeitet)
                    {
                        ApplyGameResult(turnier, spiel);
                    }
                }
            }
        }

        /// <summary>
        /// Adds one scheduled game to its four players: each gets one more game, each team member
        /// records the other as partner, and each player records both members of the opposing team
        /// as opponents.
        /// </summary>
        private static void RebuildGameHistory(Turnier turnier, Spiel spiel)
        {
            // All four players are looked up before any counter changes, so a missing player
            // number throws without half-updating this game.
            Spieler player1 = GetRequiredPlayer(turnier, spiel.Spieler1);
            Spieler partner1 = GetRequiredPlayer(turnier, spiel.Partner1);
            Spieler player2 = GetRequiredPlayer(turnier, spiel.Spieler2);
            Spieler partner2 = GetRequiredPlayer(turnier, spiel.Partner2);

            player1.Spiele++;
            partner1.Spiele++;
            player2.Spiele++;
            partner2.Spiele++;

            player1.AddPartner(partner1.Nummer);
            partner1.AddPartner(player1.Nummer);

            player2.AddPartner(partner2.Nummer);
            partner2.AddPartner(player2.Nummer);

            AddOpponents(player1, player2, partner2);
            AddOpponents(partner1, player2, partner2);
            AddOpponents(player2, player1, partner1);
            AddOpponents(partner2, player1, partner1);
        }

        /// <summary>
        /// Turns a failed lookup into an InvalidOperationException naming the player number instead
        /// of handing back null.
        /// </summary>
        private static Spieler GetRequiredPlayer(Turnier turnier, int playerNumber)
        {
            Spieler? spieler = turnier.FindeSpieler(playerNumber);
            if (spieler == null)
            {
                throw new InvalidOperationException(
                    $"Spieler Nummer {playerNumber} wurde nicht gefunden.");
            }

            return spieler;
        }

        /// <summary>
        /// Records both members of the other team as opponents of the given player.
        /// </summary>
        private static void AddOpponents(
            Spieler player,
            Spieler opponent1,
            Spieler opponent2)
        {
            player.AddGegner(opponent1.Nummer);
            player.AddGegner(opponent2.Nummer);
        }

        /// <summary>
        /// Writes the current round, the one at index Runde - 1, as an HTML table to
        /// Runde_{Runde}.html in the working directory, replacing any existing file. Runde must lie
        /// between 1 and the number of rounds and the round must have a game list, or the indexing
        /// or the foreach throws.
        /// </summary>
        public static void RundeHtml(Turnier turnier)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("<!DOCTYPE HTML>");
            builder.AppendLine("<html>");
            builder.AppendLine("<head>");
            builder.AppendLine("<style>");
            builder.AppendLine("table.happy { border: 3px solid #000000; width: 100%; text-align: center; border-collapse: collapse; }");
            builder.AppendLine("table.happy td, table.minimalistBlack th { border: 1px solid #000000; padding: 5px 4px; }");
            builder.AppendLine("table.happy tbody td { font-size: 20px; }");
            builder.AppendLine("table.happy thead { background: #CFCFCF; }");
            builder.AppendLine("table.happy thead th { border: 3px solid #000000; font-size: 20px; }");
            builder.AppendLine("</style>");
            builder.AppendLine($"  <title>Runde {turnier.Runde}</title>");
            builder.AppendLine("</head>");
            builder.AppendLine("<body>");
            builder.AppendLine($"<h1>Runde {turnier.Runde}</h1>");
            builder.AppendLine("<table class=\"happy\">");
            builder.AppendLine("<colgroup>");
            builder.AppendLine("<col style=\"width: 10%;\">");
            builder.AppendLine("<col style=\"width: 35%;\">");
            builder.AppendLine("<col style=\"width: 35%;\">");
            builder.AppendLine("<col style=\"width: 20%;\">");
            builder.AppendLine("</colgroup>");
            builder.AppendLine("<thead>");
            builder.AppendLine("<tr>");
            builder.AppendLine("<th>Spielfeld</th>");
            builder.AppendLine("<th>Team 1</th>");
            builder.AppendLine("<th>Team 2</th>");
            builder.AppendLine("<th>Ergebnis</th>");
            builder.AppendLine("</tr>");
            builder.AppendLine("</thead>");
            Runde runde = turnier.Runden[turnier.Runde - 1];
            // Court numbers are the 1-based position of each game in the round's list, so the list
            // order fixes which court a game is shown on.
            int nr = 1;
            builder.AppendLine("<tbody>");
            foreach (Spiel spiel in runde.Spiele!)
            {
                builder.AppendLine("<tr>");
                builder.AppendLine($"<td>{nr}</td>");
                builder.AppendLine($"<td>{turnier.SpielerName(spiel.Spieler1)} / {turnier.SpielerName(spiel.Partner1)}</td>");
                builder.AppendLine($"<td>{turnier.SpielerName(spiel.Spieler2)} / {turnier.SpielerName(spiel.Partner2)}</td>");
                // The result column is left as a blank ' : ' field.
                builder.AppendLine("<td> : </td>");
                builder.AppendLine("</tr>");
                nr++;
            }
            builder.AppendLine("</tbody>");
            builder.AppendLine("</table>");
            builder.AppendLine("</body>");
            builder.AppendLine("</html>");

            File.WriteAllText($"Runde_{turnier.Runde}.html", builder.ToString());
        }

        /// <summary>
        /// Writes every round, numbered from 1 by its position in Runden, into Ergebnisse.html,
        /// replacing that file. Runden and each round's game list must be non-null.
        /// </summary>
        public static void RundenHtml(Turnier turnier)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("<!DOCTYPE HTML>");
            builder.AppendLine("<html>");
            builder.AppendLine("<head>");
            builder.AppendLine("<style>");
            builder.AppendLine("table.happy { border: 3px solid #000000; width: 100%; text-align: center; border-collapse: collapse; }");
            builder.AppendLine("table.happy td, table.minimalistBlack th { border: 1px solid #000000; padding: 5px 4px; }");
            builder.AppendLine("table.happy tbody td { font-size: 20px; }");
            builder.AppendLine("table.happy thead { background: #CFCFCF; }");
            builder.AppendLine("table.happy thead th { border: 3px solid #000000; font-size: 20px; }");
            builder.AppendLine("</style>");
            builder.AppendLine($"  <title>Schleifchenturnier - Ergebnisse</title>");
            builder.AppendLine("</head>");
            builder.AppendLine("<body>");
            int runden = 1;
            foreach (Runde runde in turnier.Runden)
            {
                builder.AppendLine($"<h1>Runde {runden}</h1>");
                builder.AppendLine("<table class=\"happy\">");
                builder.AppendLine("<colgroup>");
                builder.AppendLine("<col style=\"width: 10%;\">");
                builder.AppendLine("<col style=\"width: 35%;\">");
                builder.AppendLine("<col style=\"width: 35%;\">");
                builder.AppendLine("<col style=\"width: 20%;\">");
                builder.AppendLine("</colgroup>");
                builder.AppendLine("<thead>");
                builder.AppendLine("<tr>");
                builder.AppendLine("<th>Spielfeld</th>");
                builder.AppendLine("<th>Team 1</th>");
                builder.AppendLine("<th>Team 2</th>");
                builder.AppendLine("<th>Ergebnis</th>");
                builder.AppendLine("</tr>");
                builder.AppendLine("</thead>");
                int nr = 1;
                builder.AppendLine("<tbody>");
                foreach (Spiel spiel in runde.Spiele!)
                {
                    builder.AppendLine("<tr>");
                    builder.AppendLine($"<td>{nr}</td>");
                    builder.AppendLine($"<td>{turnier.SpielerName(spiel.Spieler1)} / {turnier.SpielerName(spiel.Partner1)}</td>");
                    builder.AppendLine($"<td>{turnier.SpielerName(spiel.Spieler2)} / {turnier.SpielerName(spiel.Partner2)}</td>");
                    // Scores appear only for processed rounds; a round marked Fertig but not yet
                    // processed still shows the blank field.
                    if (runde.Verarbeitet)
                    {
                        builder.AppendLine($"<td>{spiel.Punkte1} : {spiel.Punkte2}</td>");
                    }
                    else
                    {
                        builder.AppendLine("<td> : </td>");
                    }
                    builder.AppendLine("</tr>");
                    nr++;
                }
                builder.AppendLine("</tbody>");
                builder.AppendLine("</table>");
                runden++;
            }
            builder.AppendLine("</body>");
            builder.AppendLine("</html>");

            File.WriteAllText("Ergebnisse.html", builder.ToString());
        }

        /// <summary>
        /// Writes the current round as semicolon-separated text to
        /// Schleifchenturnier-Runde-{Runde}.csv: a header line, then one line per game with the
        /// four player names, both scores and the court number.
        /// </summary>
        public static void RundeCsv(Turnier turnier)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("Team1;;Team2;2;Punkte1;Punkte2;Spielfeld");
            Runde runde = turnier.Runden[turnier.Runde - 1];
            int nr = 1;
            foreach (Spiel spiel in runde.Spiele!)
            {
                builder.Append(turnier.SpielerName(spiel.Spieler1));
                builder.Append(";");
                builder.Append(turnier.SpielerName(spiel.Partner1));
                builder.Append(";");
                builder.Append(turnier.SpielerName(spiel.Spieler2));
                builder.Append(";");
                builder.Append(turnier.SpielerName(spiel.Partner2));
                builder.Append(";");
                // Scores are written whatever the round's state, so for an open round they are
                // whatever values the Spiel currently holds.
                builder.Append(spiel.Punkte1);
                builder.Append(";");
                builder.Append(spiel.Punkte2);
                builder.Append(";");
                // Court number counted as in RundeHtml, from 1 in list order.
                builder.Append(nr);
                builder.Append(";");
                builder.AppendLine();
                nr++;
            }

            File.WriteAllText($"Schleifchenturnier-Runde-{turnier.Runde}.csv", builder.ToString());
        }

        /// <summary>
        /// Writes the player table in the current order of turnier.Spieler to
        /// Schleifchenturnier-Rangliste.html, so a ranked order has to be set beforehand, for
        /// example by RecalculateRanking. The Nr. column is the row number, not Spieler.Position.
        /// </summary>
        public static void TurnierHtml(Turnier turnier)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("<!DOCTYPE HTML>");
            builder.AppendLine("<html>");
            builder.AppendLine("<head>");
            builder.AppendLine("<style>");
            builder.AppendLine("table.happy { border: 3px solid #000000; width: 100%; text-align: left; border-collapse: collapse; }");
            builder.AppendLine("table.happy td, table.minimalistBlack th { border: 1px solid #000000; padding: 5px 4px; }");
            builder.AppendLine("table.happy tbody td { font-size: 15px; }");
            builder.AppendLine("table.happy thead { background: #CFCFCF; }");
            builder.AppendLine("table.happy thead th { border: 3px solid #000000; font-size: 20px; }");
            builder.AppendLine("</style>");
            builder.AppendLine($"  <title>Schleifchenturnier - Rangliste</title>");
            builder.AppendLine("</head>");
            builder.AppendLine("<body>");
            // After Calc has appended an open round, Runde - 1 is the number of the round before
            // it.
            builder.AppendLine($"<h1>Schleifchenturnier - Rangliste - Runde {turnier.Runde - 1}</h1>");
            builder.AppendLine("<table class=\"happy\">");
            builder.AppendLine("<colgroup>");
            builder.AppendLine("<col style=\"width: 5%;\">");
            builder.AppendLine("<col style=\"width: 15%;\">");
            builder.AppendLine("<col style=\"width: 5%;\">");
            builder.AppendLine("<col style=\"width: 5%;\">");
            builder.AppendLine("<col style=\"width: 5%;\">");
            builder.AppendLine("<col style=\"width: 60%;\">");
            builder.AppendLine("</colgroup>");
            builder.AppendLine("<thead>");
            builder.AppendLine("<tr>");
            builder.AppendLine("<th>Nr.</th>");
            builder.AppendLine("<th>Name</th>");
            builder.AppendLine("<th>Runden</th>");
            builder.AppendLine("<th>Spiele</th>");
            builder.AppendLine("<th>Punkte</th>");
            builder.AppendLine("<th>Partner</th>");
            builder.AppendLine("</tr>");
            builder.AppendLine("</thead>");
            Runde? runde = turnier.Runden.ElementAtOrDefault(turnier.Runde - 1);
            int nr = 1;
            builder.AppendLine("<tbody>");
            foreach (Spieler spieler in turnier.Spieler!)
            {
                builder.AppendLine("<tr>");
                builder.AppendLine($"<td>{nr}</td>");
                // A trailing asterisk marks blocked players.
                builder.AppendLine($"<td>{turnier.SpielerName(spieler.Nummer)}{(spieler.Blockiert ? "*" : "")}</td>");
                // Under the header Runden the table shows Spiele, the count of scheduled games,
                // and under Spiele it shows Ergebnisse, the count of games whose result was
                // applied.
                builder.AppendLine($"<td>{spieler.Spiele}</td>");
                builder.AppendLine($"<td>{spieler.Ergebnisse}</td>");
                // Punkte counts games won, since ApplyGameResult adds one per win.
                builder.AppendLine($"<td>{spieler.Punkte}</td>");
                builder.Append($"<td>");
                // A FesterPartner above zero is listed first in bold and skipped in the loop
                // below, so that name does not appear twice.
                if (spieler.FesterPartner > 0)
                {
                    builder.Append($"<strong>{turnier.SpielerName(spieler.FesterPartner)}</strong>,&nbsp;");
                }
                if (spieler.Partner != null)
                {
                    foreach (int partner in spieler.Partner)
                    {
                        if (partner != spieler.FesterPartner)
                        {
                            // Each name is followed by a comma and a non-breaking space, the last
                            // one included.
                            builder.Append($"{turnier.SpielerName(partner)},&nbsp;");
                        }
                    }
                }
                builder.AppendLine("</td>");
                builder.AppendLine("</tr>");
                nr++;
            }
            builder.AppendLine("</tbody>");
            builder.AppendLine("</table>");
            builder.AppendLine("</body>");
            builder.AppendLine("</html>");

            File.WriteAllText($"Schleifchenturnier-Rangliste.html", builder.ToString());
        }

        /// <summary>
        /// Serializes the whole Turnier with System.Text.Json, indented, into
        /// Schleifchenturnier.json in the working directory, replacing the previous file.
        /// </summary>
        public static void Save(Turnier turnier)
        {
            JsonSerializerOptions options = new JsonSerializerOptions();
            options.WriteIndented = true;
            string data = JsonSerializer.Serialize(turnier, options);
            File.WriteAllText("Schleifchenturnier.json", data);
        }


        /// <summary>
        /// Runs one pass of the round calculation: it orders the candidates, logs what the pass
        /// uses, stops when the target is met or fewer than four candidates exist, and otherwise
        /// lets Turnier.CalcLauf add games to spiele. CalcLauf's return value is ignored and
        /// progress is read from spiele.Count, so the pass relies on CalcLauf adding to the list it
        /// receives.
        /// </summary>
        private static void RunCalculationPass(
            Turnier turnier,
            List<Spiel> spiele,
            IEnumerable<Spieler> kandidaten,
            int laufNummer,
            string titel,
            string bedingung,
            bool strictMode,
            bool allowMehrfachGegner,
            int maximaleSpiele,
            Action<CalculationLogEntry> log)
        {
            // The argument checks run before anything is logged, so a null argument throws without
            // leaving a log entry.
            if (turnier == null)
            {
                throw new ArgumentNullException(nameof(turnier));
            }

            if (spiele == null)
            {
                throw new ArgumentNullException(nameof(spiele));
            }

            if (kandidaten == null)
            {
                throw new ArgumentNullException(nameof(kandidaten));
            }

            if (log == null)
            {
                throw new ArgumentNullException(nameof(log));
            }

            // Drops null entries and sorts so players with fewer games come first, ties by
            // Position; the caller's list keeps its own order.
            List<Spieler> arbeitsKandidaten = kandidaten
                .Where(spieler => spieler != null)
                .OrderBy(spieler => spieler.Spiele)
                .ThenBy(spieler => spieler.Position)
                .ToList();

            // Count before the pass, used below to tell how many games this pass added.
            int anzahlSpieleVorher = spiele.Count;

            string aktuelleParingsmodusText;

            // Builds only the log text for the pairing rule; free pairing reports the same text
            // whether strict mode is on or off, and other modes fall back to plain active or
            // lifted.
            switch (turnier.Paarungsmodus)
            {
                case Paarungsmodus.ErwachseneJugendliche:
                    aktuelleParingsmodusText = strictMode
                        ? "aktiv – Teams sollen aus einem Erwachsenen und einem Jugendlichen bestehen"
                        : "aufgehoben – gleichaltrige Partner sind erlaubt";
                    break;

                case Paarungsmodus.GemischteDoppel:
                    aktuelleParingsmodusText = strictMode
                        ? "aktiv – Teams sollen aus einer Spielerin und einem Spieler bestehen"
                        : "aufgehoben – gleichgeschlechtliche Teams sind erlaubt";
                    break;
                case Paarungsmodus.FreiePaarung:
                    aktuelleParingsmodusText =
                        "Teams sollen aus beliebiegen Spielerinnen und Spieler bestehen";
                    break;

                case Paarungsmodus.Vereinsgemischt:
                    aktuelleParingsmodusText = strictMode
                        ? "aktiv – Teams sollen aus Spieler von verschieden Vereinen bestehen"
                        : "aufgehoben – Teams aus einem Verein sind erlaubt";
                    break;

                default:
                    aktuelleParingsmodusText = strictMode
                        ? "aktiv"
                        : "aufgehoben";
                    break;
            }

            string candidateText = CreateCandidateText(turnier, arbeitsKandidaten);

            // The start entry is written for every pass that is called, even one that is then
            // skipped.
            log(
                new CalculationLogEntry
                {
                    LaufNummer = laufNummer,
                    Titel = $"Lauf {laufNummer}: {titel}",
                    Nachricht =
                        $"Auswahlkriterium: {bedingung}.{Environment.NewLine}" +
                        $"Paarungsmodus: {aktuelleParingsmodusText}.{Environment.NewLine}" +
                        $"Berücksichtigte Spieler: {arbeitsKandidaten.Count}." +
                        (string.IsNullOrWhiteSpace(candidateText)
                            ? string.Empty
                            : Environment.NewLine + candidateText),
                    Level = CalculationLogLevel.Information,
                    Kandidaten = arbeitsKandidaten.Count,
                    NeueSpiele = 0,
                    GesamtSpiele = spiele.Count,
                    StrictMode = strictMode,
                    AllowMehrfachGegner = allowMehrfachGegner
                });

            // Calc guards passes 2 to 8 with the same comparison, so this branch can only fire for
            // pass 1, and only when maximaleSpiele is 0 or less.
            if (spiele.Count >= maximaleSpiele)
            {
                log(
                    new CalculationLogEntry
                    {
                        LaufNummer = laufNummer,
                        Titel = $"Lauf {laufNummer} übersprungen",
                        Nachricht =
                            $"Die gewünschte Anzahl von {maximaleSpiele} Spielen " +
                            "wurde bereits erreicht.",
                        Level = CalculationLogLevel.Information,
                        Kandidaten = arbeitsKandidaten.Count,
                        NeueSpiele = 0,
                        GesamtSpiele = spiele.Count,
                        StrictMode = strictMode,
                        AllowMehrfachGegner = allowMehrfachGegner
                    });

                return;
            }

            // A doubles game needs four players, so with fewer CalcLauf is not called and the pass
            // logs a warning. Example: three candidates end the pass with no new games.
            if (arbeitsKandidaten.Count < 4)
            {
                log(
                    new CalculationLogEntry
                    {
                        LaufNummer = laufNummer,
                        Titel = $"Lauf {laufNummer} beendet",
                        Nachricht =
                            $"Es stehen nur {arbeitsKandidaten.Count} passende Spieler zur Verfügung. " +
                            "Für ein Doppel werden mindestens vier Spieler benötigt.",
                        Level = CalculationLogLevel.Warning,
                        Kandidaten = arbeitsKandidaten.Count,
                        NeueSpiele = 0,
                        GesamtSpiele = spiele.Count,
                        StrictMode = strictMode,
                        AllowMehrfachGegner = allowMehrfachGegner
                    });

                return;
            }

            turnier.CalcLauf(
                spiele,
                arbeitsKandidaten,
                turnier.Paarungsmodus,
                strictMode,
                allowMehrfachGegner);

            // Example: 2 games before, 5 after and 6 courts give 3 new games and 1 missing, so the
            // message ends with the singular form for one missing game.
            int neueSpiele = spiele.Count - anzahlSpieleVorher;
            // Clamped at zero so a pass that reaches or passes the target reports the target as
            // reached.
            int fehlendeSpiele = Math.Max(0, maximaleSpiele - spiele.Count);

            if (neueSpiele > 0)
            {
                log(
                    new CalculationLogEntry
                    {
                        LaufNummer = laufNummer,
                        Titel = $"Lauf {laufNummer} erfolgreich",
                        Nachricht =
                            $"{neueSpiele} {(neueSpiele == 1 ? "neues Spiel wurde" : "neue Spiele wurden")} " +
                            $"gefunden.{Environment.NewLine}" +
                            $"Aktueller Stand: {spiele.Count} von {maximaleSpiele} Spielen." +
                            (fehlendeSpiele <= 0
                                ? Environment.NewLine + "Die gewünschte Anzahl wurde erreicht."
                                : $"{Environment.NewLine}Es fehlen noch {fehlendeSpiele} " +
                                  $"{(fehlendeSpiele == 1 ? "Spiel" : "Spiele")}."),
                        Level = CalculationLogLevel.Success,
                        Kandidaten = arbeitsKandidaten.Count,
                        NeueSpiele = neueSpiele,
                        GesamtSpiele = spiele.Count,
                        StrictMode = strictMode,
                        AllowMehrfachGegner = allowMehrfachGegner
                    });
            }
            else
            {
                // A pass that adds nothing is logged as a warning; Calc then runs the next pass if
                // one remains, because the count is still below the target.
                log(
                    new CalculationLogEntry
                    {
                        LaufNummer = laufNummer,
                        Titel = $"Lauf {laufNummer} ohne Ergebnis",
                        Nachricht =
                            "Mit den ausgewählten Spielern konnte keine weitere gültige Paarung gefunden werden. " +
                            "Mögliche Ursachen sind bereits gespielte Partnerschaften, feste Partner, frühere Gegner " +
                            "oder die aktive Jugendregel." +
                            Environment.NewLine +
                            $"Aktueller Stand: {spiele.Count} von {maximaleSpiele} Spielen.",
                        Level = CalculationLogLevel.Warning,
                        Kandidaten = arbeitsKandidaten.Count,
                        NeueSpiele = 0,
                        GesamtSpiele = spiele.Count,
                        StrictMode = strictMode,
                        AllowMehrfachGegner = allowMehrfachGegner
                    });
            }
        }

        /// <summary>
        /// Formats up to twenty candidates with name, number, points and games, and counts the
        /// rest. Example: 25 candidates list 20 and end with the note about 5 more. An empty
        /// sequence yields the text for no candidates.
        /// </summary>
        private static string CreateCandidateText(Turnier turnier, IEnumerable<Spieler> kandidaten)
        {
            // Materialized once so the length check and Take read the same snapshot.
            Spieler[] spieler = kandidaten.ToArray();
            if (spieler.Length == 0)
            {
                return "Kandidaten: keine";
            }

            IEnumerable<string> details = spieler
                .Take(20)
                .Select(currentSpieler =>
                    $"{turnier.SpielerName(currentSpieler.Nummer)} " +
                    $"[Nr. {currentSpieler.Nummer}, " +
                    $"Punkte: {currentSpieler.Punkte}, " +
                    $"Spiele: {currentSpieler.Spiele}]");

            string text = "Kandidaten: " + string.Join(", ", details);

            if (spieler.Length > 20)
            {
                text += $", … und {spieler.Length - 20} weitere";
            }

            return text;
        }

        /// <summary>
        /// Calls ResetVerarbeitet on every player, the same reset Calc performs in its numbering
        /// loop; Spieler must not be null.
        /// </summary>
        private static void ResetTemporaryPlayerState(Turnier turnier)
        {
            foreach (Spieler spieler in turnier.Spieler)
            {
                spieler.ResetVerarbeitet();
            }
        }

        /// <summary>
        /// Counts one game's result: all four players get one more Ergebnisse, and both members of
        /// the team with more points get one more Punkte. Example: 21 : 15 raises Punkte for
        /// Spieler1 and Partner1. Equal scores, 0 : 0 included, add a result for everyone but no
        /// Punkte.
        /// </summary>
        private static void ApplyGameResult(Turnier turnier, Spiel spiel)
        {
            Spieler? spieler1 = turnier.FindeSpieler(spiel.Spieler1);
            Spieler? partner1 = turnier.FindeSpieler(spiel.Partner1);
            Spieler? spieler2 = turnier.FindeSpieler(spiel.Spieler2);
            Spieler? partner2 = turnier.FindeSpieler(spiel.Partner2);

            // Checked before any counter changes, so a missing player leaves all four untouched.
            if (spieler1 == null || partner1 == null || spieler2 == null || partner2 == null)
            {
                throw new InvalidOperationException(
                    "Mindestens ein Spieler des Spiels wurde nicht gefunden.");
            }

            spieler1.Ergebnisse++;
            partner1.Ergebnisse++;
            spieler2.Ergebnisse++;
            partner2.Ergebnisse++;

            if (spiel.Punkte1 > spiel.Punkte2)
            {
                spieler1.Punkte++;
                partner1.Punkte++;
            }
            else if (spiel.Punkte2 > spiel.Punkte1)
            {
                spieler2.Punkte++;
                partner2.Punkte++;
            }
        }


    }
}
