/*
 * Wraps a Spieler for display and adds a ready-made display name and fixed-partner name. Every
 * other property reads from Player on each access and raises no change notifications.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Schleifchenturnier.Wpf
{
    public sealed class SpielerAnzeige
    {
        public SpielerAnzeige(
            Spieler player,
            string displayName,
            string fixedPartnerName)
        {
            // Player is not null-checked here, so a null player makes the pass-through getters
            // throw NullReferenceException.
            Player = player;
            DisplayName = displayName;
            FixedPartnerName = fixedPartnerName;
        }

        public Spieler Player { get; }

        /// <summary>
        /// These values are read live from the wrapped player and are not copied at construction.
        /// </summary>
        public int Nummer => Player.Nummer;

        public string Vorname => Player.Vorname;

        public string Nachname => Player.Nachname;

        public bool Jugendlicher => Player.Jugendlicher;

        public bool Blockiert => Player.Blockiert;

        public int Spiele => Player.Spiele;

        public int Ergebnisse => Player.Ergebnisse;

        public int Punkte => Player.Punkte;

        public int FesterPartner => Player.FesterPartner;

        public string DisplayName { get; }

        public string FixedPartnerName { get; }
    }
}
