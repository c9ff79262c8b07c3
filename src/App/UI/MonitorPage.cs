/*
 * Builds the main monitor page and repaints it with each new set of statistics. Build creates the
 * hero number, quality badge, graph card, four stat tiles, target picker, overlay and startup
 * switches, and a note. It stores the controls that change in static fields, then calls Push once
 * with stats from the current buffer so the page shows data straight away. Push redraws those
 * controls from a NetStats and a fresh Snapshot of the shared Monitor. Because the fields are
 * static, only the most recently built page receives updates.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Crimson.Netgraph.App;
using Crimson.Netgraph.Core;

namespace Crimson.Netgraph.UI
{
    public static class MonitorPage
    {
        /// <summary>
        /// Null until Build runs; Push treats a non-null _ping as the sign that the page exists.
        /// </summary>
        private static TextBlock _ping;
        private static TextBlock _quality;
        private static TextBlock _avg;
        private static TextBlock _jit;
        private static TextBlock _loss;
        private static TextBlock _range;
        private static TextBlock _sub;
        private static Border _badge;
        private static ContentControl _graphHost;

        public static FrameworkElement Build()
        {
            var p = new StackPanel();

            // Hero: one big number + a quality badge.
            var hero = new Grid { Margin = new Thickness(0, 4, 0, 16) };
            // Column 0 takes the remaining width for the number, and column 1 sizes itself to fit
            // the badge.
            hero.ColumnDefinitions.Add(new ColumnDefinition());
            hero.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var left = new StackPanel();
            left.Children.Add(Crimson.Kit.Ui.Kicker("Live connection"));
            var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 2, 0, 0) };
            _ping = new TextBlock
            {
                Text = "—",
                FontFamily = Kit.Ui.Display,
                FontSize = 64,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White,
            };
            row.Children.Add(_ping);
            row.Children.Add(new TextBlock
            {
                Text = "ms",
                FontFamily = Kit.Ui.Mono,
                FontSize = 18,
                Foreground = Kit.Ui.B("#8A93AD"),
                Margin = new Thickness(8, 0, 0, 12),
                VerticalAlignment = VerticalAlignment.Bottom,
            });
            left.Children.Add(row);
            // Shows Settings.Host exactly as stored, so the keyword "gateway" appears rather than
            // the router address; the picker callback rewrites the text the same way.
            _sub = Kit.Ui.T("Pinging " + State.Settings.Host + "…", 12, "#8A93AD");
            left.Children.Add(_sub);
            Grid.SetColumn(left, 0);
            hero.Children.Add(left);

            _quality = new TextBlock
            {
                Text = "—",
                FontFamily = Kit.Ui.Display,
                FontSize = 15,
                FontWeight = FontWeights.Bold,
                Foreground = Kit.Ui.B("#8A93AD"),
                HorizontalAlignment = HorizontalAlignment.Center,
            };
            _badge = new Border
            {
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(18, 10, 18, 10),
                VerticalAlignment = VerticalAlignment.Center,
                Background = Kit.Ui.B("#141019"),
                BorderBrush = Kit.Ui.B("#2A3148"),
                BorderThickness = new Thickness(1),
                Child = _quality,
            };
            Grid.SetColumn(_badge, 1);
            hero.Children.Add(_badge);
            p.Children.Add(hero);

            // Live latency graph.
            var graphCard = new Border
            {
                Height = 150,
                CornerRadius = new CornerRadius(12),
                Background = Kit.Ui.B("#0B0E16"),
                BorderBrush = Kit.Ui.Res("Line"),
                BorderThickness = new Thickness(1),
                Padding = new Thickness(10),
                ClipToBounds = true,
            };
            _graphHost = new ContentControl();
            graphCard.Child = _graphHost;
            p.Children.Add(graphCard);
            p.Children.Add(new Border { Height = 14 });

            // Stat tiles.
            var tiles = new System.Windows.Controls.Primitives.UniformGrid { Columns = 4 };
            tiles.Children.Add(Tile("Average", out _avg, "ms"));
            tiles.Children.Add(Tile("Jitter", out _jit, "ms"));
            tiles.Children.Add(Tile("Loss", out _loss, "%"));
            tiles.Children.Add(Tile("Min / Max", out _range, ""));
            p.Children.Add(tiles);
            p.Children.Add(new Border { Height = 18 });

            // Options.
            p.Children.Add(Crimson.Kit.Ui.SectionTitle("wifi", "Ping target", "Pick what to measure your ping to."));
            // The stored host selects the matching target, and a host missing from Targets falls
            // back to the first entry. Picking a target hands its host to Program.SetTarget and
            // updates the subtitle.
            ComboBox combo = Crimson.Kit.Ui.Combo(
                Monitor.Targets,
                Monitor.Targets.FirstOrDefault(t => t.Host == State.Settings.Host) ?? Monitor.Targets[0],
                t => t.Name,
                delegate(Target t)
                {
                    Program.SetTarget(t.Host);
                    if (_sub != null)
                    {
                        _sub.Text = "Pinging " + t.Host + "…";
                    }
                });
            combo.Margin = new Thickness(0, 4, 0, 14);
            p.Children.Add(combo);

            // The switches start from the saved overlay flag and from Program.StartsWithWindows,
            // and report changes to Program.SetOverlay and Program.SetStartup.
            p.Children.Add(Crimson.Kit.Ui.Row(
                "In-game overlay",
                "A small see-through ping meter pinned on top of your game.",
                Crimson.Kit.Ui.Switch(State.Settings.Overlay, Program.SetOverlay, null),
                true));
            p.Children.Add(Crimson.Kit.Ui.Row(
                "Start with Windows",
                "Launch the monitor when your PC starts.",
                Crimson.Kit.Ui.Switch(Program.StartsWithWindows(), Program.SetStartup, null),
                false));

            p.Children.Add(Note());

            // Paints the page from whatever is already buffered; the null sample makes Push use
            // the newest buffered one.
            Push(null, Monitor.ComputeStats(State.Mon.Snapshot(), State.Mon.Window));
            return p;
        }

        /// <summary>
        /// Returns the tile and passes its value TextBlock back through value so Build can keep it
        /// in a static field. An empty unit adds no unit text, as with Min / Max.
        /// </summary>
        private static Border Tile(string label, out TextBlock value, string unit)
        {
            var sp = new StackPanel();
            sp.Children.Add(Crimson.Kit.Ui.T(label.ToUpperInvariant(), 10, "#7B8499", FontWeights.Bold, Kit.Ui.Mono));
            var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 3, 0, 0) };
            value = new TextBlock
            {
                Text = "—",
                FontFamily = Kit.Ui.Display,
                FontSize = 22,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White,
            };
            row.Children.Add(value);
            if (unit.Length > 0)
            {
                row.Children.Add(new TextBlock
                {
                    Text = unit,
                    FontFamily = Kit.Ui.Mono,
                    FontSize = 11,
                    Foreground = Kit.Ui.B("#8A93AD"),
                    Margin = new Thickness(4, 0, 0, 3),
                    VerticalAlignment = VerticalAlignment.Bottom,
                });
            }
            sp.Children.Add(row);
            return new Border
            {
                Margin = new Thickness(0, 0, 10, 0),
                Padding = new Thickness(14, 12, 14, 12),
                CornerRadius = new CornerRadius(10),
                Background = Kit.Ui.B("#12101A"),
                BorderBrush = Kit.Ui.Res("Line"),
                BorderThickness = new Thickness(1),
                Child = sp,
            };
        }

        /// <summary>Repaint the numbers + live graph.</summary>
        public static void Push(Sample s, NetStats st)
        {
            // Touches WPF controls, so it must run on the thread that built them, while the
            // Monitor raises Updated on its own background thread. It returns before Build has run
            // or when the stats are null.
            if (_ping == null || st == null)
            {
                return;
            }

            // A separate snapshot supplies the history for the graph and tells whether anything
            // has been measured yet.
            var samples = State.Mon.Snapshot();
            bool has = samples.Count > 0;
            // Loss is read from the passed sample, or from the newest buffered one when s is null;
            // an empty buffer counts as not lost, so the number shows "—" in white.
            bool lost = has && (s ?? samples[samples.Count - 1]).Lost;
            // The (int) cast truncates, so 23.7 ms shows as 23.
            _ping.Text = !has ? "—" : (!lost ? ((int)st.Current).ToString() : "LOSS");
            _ping.Foreground = Kit.Ui.B(!lost ? "#FFFFFF" : "#FF2D4B");
            _quality.Text = st.Quality.ToUpperInvariant();
            _quality.Foreground = Kit.Ui.B(st.Color);
            _badge.BorderBrush = Kit.Ui.B(st.Color);
            // Prefixing "14" to the six hex digits forms an #AARRGGBB string, which tints the
            // badge with the quality colour at low alpha; this relies on the colour being in
            // #RRGGBB form.
            _badge.Background = Kit.Ui.B("#14" + st.Color.TrimStart('#'));

            _avg.Text = has ? ((int)st.Avg).ToString() : "—";
            // The "0.#" format keeps at most one decimal and drops a trailing zero: 7.5 shows as
            // 7.5, and 10.0 shows as 10.
            _jit.Text = has ? st.Jitter.ToString("0.#") : "—";
            _loss.Text = has ? st.Loss.ToString("0.#") : "—";
            _range.Text = has ? ((int)st.Min).ToString() + " / " + ((int)st.Max).ToString() : "—";

            // The graph plots the whole buffer, up to Capacity samples, not just the stats window;
            // lost pings are drawn as 0.
            var series = samples.Select(x => x.Lost ? 0 : x.Ms).ToList();
            // Fewer than two points can't form a line, so the graph is cleared. Otherwise a new
            // chart, coloured by quality, replaces the old one on every call.
            if (series.Count < 2)
            {
                _graphHost.Content = null;
            }
            else
            {
                _graphHost.Content = Crimson.Kit.Charts.Line(series, 480, 128, st.Color, v => ((int)v).ToString(), null);
            }
        }

        /// <summary>
        /// Builds the fixed info box at the foot of the page: an icon docked on the left beside
        /// wrapped text.
        /// </summary>
        private static FrameworkElement Note()
        {
            var dp = new DockPanel { Margin = new Thickness(0, 16, 0, 8) };
            FrameworkElement ic = Crimson.Kit.Ui.Icon("shield", 15, "#29E3FF");
            ic.Margin = new Thickness(0, 1, 11, 0);
            ic.VerticalAlignment = VerticalAlignment.Top;
            dp.Children.Add(ic);
            TextBlock t = Crimson.Kit.Ui.T(
                "Crimson Netgraph only measures your internet connection — it never reads, hooks or touches your game or anti-cheat. 100% free.", 12, "#A8AFC4");
            // Wrapping lets the long sentence break across lines within the card instead of
            // running on as one line.
            t.TextWrapping = TextWrapping.Wrap;
            t.LineHeight = 18;
            dp.Children.Add(t);
            return new Border
            {
                Child = dp,
                Background = Kit.Ui.B("#0C29E3FF"),
                BorderBrush = Kit.Ui.B("#3029E3FF"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(14, 12, 14, 12),
            };
        }
    }
}
