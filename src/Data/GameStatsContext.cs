using Microsoft.EntityFrameworkCore;
using SusPlugins.Models;

namespace SusPlugins.Data
{
    public class GameStatsContext : DbContext
    {
        public GameStatsContext(DbContextOptions<GameStatsContext> options) : base(options)
        {
        }

        public DbSet<GameStats> GameStats { get; set; }
        public DbSet<PlayerStats> PlayerStats { get; set; }
        public DbSet<PlayerStatus> PlayerStatuses { get; set; }

        /// <summary>
        /// GameStats is keyed by its [Key] code and PlayerStats by its game and name together, so
        /// a name has one row in each game. The relationship is set here because PlayerStats has
        /// no navigation back to its game.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Define the key for GameStats
            modelBuilder.Entity<GameStats>()
                .HasKey(gs => gs.GameCode);

            // Define the key for PlayerStats
            modelBuilder.Entity<PlayerStats>()
                .HasKey(ps => new { ps.GameCode, ps.PlayerName });

            // Define the relationship between GameStats and PlayerStats
            modelBuilder.Entity<GameStats>()
                .HasMany(gs => gs.Players)
                .WithOne()
                .HasForeignKey(ps => ps.GameCode);
        }
    }
}
