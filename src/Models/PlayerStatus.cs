/*
 * Records whether a player name is currently online, one row per name.
 */
using System.ComponentModel.DataAnnotations;


namespace SusPlugins.Models
{
    public class PlayerStatus
    {
        [Key]
        public string? PlayerName { get; set; }
        public bool IsActive { get; set; }
    }
}
