/*
 * Wraps the shared GameStatsContext with the queries and writes the event listener uses. Game
 * reads always include the player list, and the tracked instances they return are the ones the
 * listener edits. Every method that writes calls SaveChanges, which flushes every pending change
 * on the context, not only its own entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using SusPlugins.Data;
using SusPlugins.Models;

namespace SusPlugins.Services
{
    public class GameStatsService
    {
        private readonly GameStatsContext _context;

        public GameStatsService(GameStatsContext context)
        {
            _context = context;
        }

        public List<GameStats> GetAllGames()
        {
            return _context.GameStats.Include(gs => gs.Players).ToList();
        }

        public GameStats GetGame(string gameCode)
        {
            return _context.GameStats.Include(gs => gs.Players).FirstOrDefault(gs => gs.GameCode == gameCode);
        }

        public void AddGame(string gameCode, GameStats gameStats)
        {
            _context.GameStats.Add(gameStats);
            _context.SaveChanges();
            Console.WriteLine("GameStatsService saved the game" + gameStats.ToString());
        }

        public void SaveGame(GameStats gameStats)
        {
            // Update marks the game and its reachable players as modified before saving.
            _context.GameStats.Update(gameStats);
            _context.SaveChanges();
        }

        public void RemoveGame(string gameCode)
        {
            // Loading the players too means they are tracked when the game is removed; a missing
            // code skips the save.
            var gameStats = _context.GameStats.Include(gs => gs.Players).FirstOrDefault(gs => gs.GameCode == gameCode);
            if (gameStats != null)
            {
                _context.GameStats.Remove(gameStats);
                _context.SaveChanges();
            }
        }

        public bool TryGetGame(string gameCode, out GameStats gameStats)
        {
            gameStats = _context.GameStats.Include(gs => gs.Players).FirstOrDefault(gs => gs.GameCode == gameCode);
            return gameStats != null;
        }

        public void SetPlayerStatus(string playerName, bool isActive)
        {
            Console.Write("GameStatsServer tries to change player " + playerName + " status");
            // Upsert keyed by name: a first sighting adds a row with the given flag, a known name
            // gets its flag changed, and duplicates cannot arise because the name is the key.
            var playerStatus = _context.PlayerStatuses.FirstOrDefault(ps => ps.PlayerName == playerName);
            if (playerStatus == null)
            {
                Console.Write($"GameStatsServer did not found player, it creates new player with status {isActive}");
                playerStatus = new PlayerStatus { PlayerName = playerName, IsActive = isActive };
                
                _context.PlayerStatuses.Add(playerStatus);
            }
            else
            {
                Console.Write($"GameStatsServer found player, it changes status to {isActive}");
                playerStatus.IsActive = isActive;
                _context.PlayerStatuses.Update(playerStatus);
            }
            _context.SaveChanges();
        }

        public List<PlayerStatus> GetOnlinePlayers()
        {
            return _context.PlayerStatuses.Where(ps => ps.IsActive).ToList();
        }
    }
}
