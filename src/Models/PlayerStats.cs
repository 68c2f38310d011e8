using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SusPlugins.Models
{
    public class PlayerStats
    {
        /// <summary>
        /// The name alone is the key, so a name can have only one row across all games.
        /// </summary>
        [Key]
        public string PlayerName { get; set; }
        /// <summary>
        /// Links the row to the GameStats that owns it.
        /// </summary>
        [ForeignKey("GameStats")]
        public string GameCode { get; set; }
        public int VentsEntered { get; set; } = 0;
        public int TasksCompleted { get; set; } = 0;
        public int Kills { get; set; } = 0;
        public bool IsAlive { get; set; } = true;
    }
}
