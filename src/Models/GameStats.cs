/*
 * Holds one game's stored counters and its player list; the listener moves one from AlivePlayers
 * to KilledPlayers on each counted kill, while the meeting counters only grow.
 */
using System.Collections.Generic;
using Impostor.Api.Innersloth;

namespace SusPlugins.Models
{
    using System.ComponentModel.DataAnnotations;

    public class GameStats
    {
        [Key]
        public string GameCode { get; set; }
        public GameOverReason GameOverReason { get; set; }
        public int EmergencyMeetingsCalled { get; set; } = 0;
        public int ReportedBodyMeetingsCalled { get; set; } = 0;
        public int AlivePlayers { get; set; } = 0;
        public int KilledPlayers { get; set; } = 0;
        public List<PlayerStats> Players { get; set; } = new List<PlayerStats>();
    }
}
