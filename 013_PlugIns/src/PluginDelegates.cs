/*
 * Declares delegates for timed manager events and for querying an entry's title.
 */
using System;

namespace PlugIns
{
    public delegate void EventSequenceurHandler(PluginManager Source, DateTime Time);

    public delegate void PluginEntryAskNameDelegate(PluginEntry Source, out string Title);
}
