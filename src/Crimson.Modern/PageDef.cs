using System;
using System.Windows;

namespace Crimson.Kit
{
    /// <summary>One page of the shell: its nav entry and how to build its content.</summary>
    public sealed class PageDef
    {
        public string Key;
        public string Title;
        public string Icon;
        public bool Locked;
        public Func<Shell, FrameworkElement> Build;
    }
}
