using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SusPlugins.Models
{
    public class PlayerStats
    {
        /// <summary>
        /// Keyed together with GameCode, so a name has one row in each game.
        /// </summary>
        [Key]
        public string PlayerName { get; set; }
        /// <summary>
        /// Links the row to the GameStats that owns it.
        /// </summary>
        [Key]
        [ForeignKey("GameStats")]
        public string GameCode { get; set; }
        public int VentsEntered { get; set; } = 0;
        public int TasksCompleted { get; set; } = 0;
        public int Kills { get; set; } = 0;
        public bool IsAlive { get; set; } = true;
    }
}
