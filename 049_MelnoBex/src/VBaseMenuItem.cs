/*
 * A MenuItem that passes each of its six constructor forms unchanged to the base and adds one
 * public PluginEntry field.
 */
using System.Windows.Forms;
using System;

namespace MelnoBex
{
    public class VBaseMenuItem : MenuItem
    {
        /// <summary>
        /// Starts null; nothing here sets or reads it, so callers assign it after construction.
        /// </summary>
        public PlugIns.PluginEntry PluginEntry = null;

        public VBaseMenuItem() : base() { }
        public VBaseMenuItem(string text) : base(text) { }
        public VBaseMenuItem(string text, EventHandler onClick) : base(text, onClick) { }
        public VBaseMenuItem(string text, MenuItem[] items) : base(text, items) { }
        public VBaseMenuItem(string text, EventHandler onClick, Shortcut shortcut) : base(text, onClick, shortcut) { }
        public VBaseMenuItem(MenuMerge mergeType, int mergeOrder, Shortcut shortcut, string text, EventHandler onClick, EventHandler onPopup, EventHandler onSelect, MenuItem[] items) : base(mergeType, mergeOrder, shortcut, text, onClick, onPopup, onSelect, items) { }
    }
}
