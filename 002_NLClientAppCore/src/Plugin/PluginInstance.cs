/*
 * For each plugin type, keeps a static list of numbered slots that gives each registered plugin a
 * stable Index; Register fills a free or matching slot, and Unregister empties slots and trims
 * trailing empty ones.
 */
using System.Collections.Generic;
using System.Linq;

namespace NLClientApp.Core.Plugin
{
    public class PluginInstance<TPlugin> where TPlugin : class
    {
        private TPlugin _plugin = null;
        private static LinkedList<PluginInstance<TPlugin>> _instances = new LinkedList<PluginInstance<TPlugin>>();
        private int _index;

        public static IEnumerable<PluginInstance<TPlugin>> Instances
        {
            get => _instances.Where(x => x._plugin != null);
        }

        public TPlugin Plugin
        { 
            get => _plugin;
        }

        public int Index
        {
            get => _index;
        }

        private PluginInstance()
        {

        }

        public static PluginInstance<TPlugin> Register(TPlugin plugin)
        {
            // Reuses the first empty slot or the one already holding this plugin; for example,
            // slots [A, null, C] give a new plugin Index 1.
            PluginInstance<TPlugin> inst = _instances.FirstOrDefault(x => x._plugin == null || x._plugin == plugin);
            if (inst == null)
            {
                inst = new PluginInstance<TPlugin>();
                inst._index = _instances.Count;
                _instances.AddLast(inst);
            }

            inst._plugin = plugin;
            return inst;
        }

        public static void Unregister(TPlugin plugin)
        {
            foreach (PluginInstance<TPlugin> inst in _instances)
            {
                if (inst._plugin == plugin)
                {
                    inst._plugin = null;
                }
            }

            // Trimming only from the end keeps every slot's Index equal to its position, so Count
            // is always the next index to hand out.
            while (_instances.Last != null && _instances.Last.Value.Plugin == null)
            {
                _instances.RemoveLast();
            }
        }

    }
}
