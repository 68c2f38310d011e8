/*
 * Plugin entry point that opens a SQLite database file and builds one context and service over it
 * at construction. On enable it registers a GameEventListener that records game statistics;
 * disabling unregisters the listener but keeps the context.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Impostor.Api.Events.Managers;
using Impostor.Api.Plugins;
using SusPlugins.Data;
using SusPlugins.Handlers;
using SusPlugins.Services;
using Microsoft.EntityFrameworkCore;


namespace SusPlugins.Plugins
{
    [ImpostorPlugin("gg.impostor.SusPlagin", "SusStats", "zentavan", "1.0.0")]
    public class SusStatsPlugin : PluginBase
    {
        private readonly ILogger<SusStatsPlugin> _logger;
        private readonly IEventManager _eventManager;
        private IDisposable? _unregister;
        private GameStatsService _gameStatsService;
        private GameStatsContext? _dbContext;

        public SusStatsPlugin(ILogger<SusStatsPlugin> logger, IEventManager eventManager)
        {
            _logger = logger;
            _eventManager = eventManager;

            var options = new DbContextOptionsBuilder<GameStatsContext>()
                .UseSqlite("Data Source=gamestats.db")
                .Options;

            // This single context lives as long as the plugin and is shared by every event handler
            // through the service. The listener runs its handlers one at a time.
            _dbContext = new GameStatsContext(options);
            // EnsureCreated builds the tables from the model only when the database does not exist
            // yet; an existing gamestats.db keeps its current schema.
            _dbContext.Database.EnsureCreated();


            _gameStatsService = new GameStatsService(_dbContext);
        }

        public override ValueTask EnableAsync()
        {
            _logger.LogInformation("SusStats is being enabled.");
            // RegisterListener returns a handle whose disposal in DisableAsync detaches this
            // listener; each enable makes a fresh listener with its own lock.
            _unregister = _eventManager.RegisterListener(new GameEventListener(_logger, _gameStatsService));
            return default;
        }

        public override ValueTask DisableAsync()
        {
            _logger.LogInformation("SusStats is being disabled.");
            _unregister.Dispose();
            return default;
        }
    }
}
