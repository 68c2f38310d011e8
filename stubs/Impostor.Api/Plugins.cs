// Replaces the game server's API package, which no registry here serves: only what src/ uses.
using System;
using System.Threading.Tasks;

namespace Impostor.Api.Plugins
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ImpostorPluginAttribute : Attribute
    {
        public ImpostorPluginAttribute(string package, string name, string author, string version)
        {
        }
    }

    public abstract class PluginBase
    {
        public virtual ValueTask EnableAsync()
        {
            return default;
        }

        public virtual ValueTask DisableAsync()
        {
            return default;
        }
    }
}
