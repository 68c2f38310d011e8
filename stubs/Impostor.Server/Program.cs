// Stand-in for the game server that loads the plug-in, a host program that is not rebuilt here.
// It does the host's part and no more: a console logger, the event manager, the plug-in's start
// and stop, and one game event raised for each line of standard input.
using System;
using Impostor.Server;
using Microsoft.Extensions.Logging;
using SusPlugins.Plugins;

using var loggerFactory = LoggerFactory.Create(builder => builder.AddSimpleConsole(options => options.SingleLine = true));
var logger = loggerFactory.CreateLogger("Server");
var eventManager = new EventManager();
var plugin = new SusStatsPlugin(loggerFactory.CreateLogger<SusStatsPlugin>(), eventManager);
await plugin.EnableAsync();

string? line;
while ((line = Console.ReadLine()) != null)
{
    var gameEvent = GameEvents.Parse(line);
    if (gameEvent == null)
    {
        logger.LogWarning($"Cannot read \"{line}\". The lines are: {GameEvents.Forms}");
        continue;
    }

    try
    {
        eventManager.Raise(gameEvent);
    }
    catch (Exception ex)
    {
        logger.LogError($"A listener failed on \"{line}\": {ex.GetBaseException().Message}");
    }
}

await plugin.DisableAsync();
