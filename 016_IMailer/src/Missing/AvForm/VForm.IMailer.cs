namespace AvForm
{
    public partial class VForm
    {
        /// <summary>
        /// Menu entry of the plug-in that opened the window, null when it was opened otherwise;
        /// the window posts its counters (CustomInfos) through it.
        /// </summary>
        public PlugIns.PluginEntry PluginEntry { get; set; }
    }
}
