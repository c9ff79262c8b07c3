/*
 * Builds the WPF application with a merged theme, loads State, and shows a chrome-less window
 * whose shell holds a single Monitor page. Each State.Mon update is queued onto the window's
 * dispatcher, then passed to the Monitor page and the overlay in turn. Monitoring starts once the
 * window has loaded and stops when it closes, and that close also ends the application. The static
 * setters store the host and overlay choices through State.Save, and a per-user Run registry value
 * decides whether the app starts with Windows.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Shell;
using Crimson.Kit;
using Crimson.Netgraph.Sys;
using Crimson.Netgraph.UI;
using Microsoft.Win32;

namespace Crimson.Netgraph.App
{
    /// <summary>The start: the window, the shell, the overlay, and the settings the Monitor page changes.</summary>
    public static class Program
    {
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string RunName = "Crimson Netgraph";

        private static Overlay overlay;

        [STAThread]
        public static void Main()
        {
            var app = new Application { ShutdownMode = ShutdownMode.OnMainWindowClose };
            app.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("/Crimson.Modern/Theme.xaml", UriKind.Relative) });
            // State is loaded before the shell, the handlers and the overlay below use it.
            State.Load();

            var window = new Window { Title = "Crimson Netgraph", Width = 1120, Height = 780, WindowStartupLocation = WindowStartupLocation.CenterScreen };
            WindowChrome.SetWindowChrome(window, new WindowChrome { CaptionHeight = 48, GlassFrameThickness = new Thickness(0), ResizeBorderThickness = new Thickness(6) });
            var pages = new List<PageDef> { new PageDef { Key = "monitor", Title = "Monitor", Icon = "graph", Build = s => MonitorPage.Build() } };
            window.Content = new Shell(window, "NETGRAPH", pages, null);

            overlay = new Overlay();
            // BeginInvoke queues each update onto the window's thread, where the page and overlay
            // elements live, and does not block whoever raised the event.
            State.Mon.Updated += (s, st) => window.Dispatcher.BeginInvoke(new Action(() =>
            {
                MonitorPage.Push(s, st);
                overlay.Push(s, st);
            }));
            window.Loaded += (s, e) =>
            {
                // Monitoring starts only after the window is loaded, so the page already exists
                // when the first updates are pushed.
                State.Mon.Start();
                if (State.Settings.Overlay)
                {
                    overlay.Apply(true);
                }
            };
            window.Closed += (s, e) => State.Mon.Stop();
            app.Run(window);
        }

        /// <summary>Keeps the host as picked ("gateway" stays the word) and pings what it resolves to.</summary>
        public static void SetTarget(string host)
        {
            State.Settings.Host = host;
            State.Mon.Host = State.ResolveHost(host);
            // Saved only after both the stored word and the monitor's resolved host are set.
            State.Save();
        }

        public static void SetOverlay(bool on)
        {
            State.Settings.Overlay = on;
            State.Save();
            overlay.Apply(on);
        }

        public static bool StartsWithWindows()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKey))
            {
                // False when either the Run key or the value is absent; only presence is checked,
                // not the path the value holds.
                return key != null && key.GetValue(RunName) != null;
            }
        }

        public static void SetStartup(bool on)
        {
            // CreateSubKey opens the key or makes it, so the key exists for both branches.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKey))
            {
                if (on)
                {
                    // The path is quoted so a folder name with spaces stays one command.
                    key.SetValue(RunName, "\"" + typeof(Program).Assembly.Location + "\"");
                }
                else
                {
                    // The false argument means no exception when the value is already gone.
                    key.DeleteValue(RunName, false);
                }
            }
        }
    }
}
