/*
 * Shows a small always-on-top, click-through ping panel over whatever is on screen. Apply builds
 * the window on first use and then shows or hides it. Push copies the sample's loss state and the
 * stats' number, colour and quality label into the panel, and skips the work while the panel is
 * hidden. Once the native window exists, extra Win32 extended styles make it transparent to the
 * mouse and keep it out of the task switcher, and a one-second timer keeps pushing it back to the
 * top. Every member touches WPF objects, so each must be called on the thread that created the
 * window.
 */
using System;
using System.Runtime.InteropServices;

namespace Crimson.Netgraph.Sys
{
    /// <summary>
    /// A small, always-on-top panel that shows your ping while you game —
    /// measured independently of the game, so it can sit on top without touching
    /// it.
    /// </summary>
    public sealed class Overlay
    {
        /// <summary>
        /// Win32 values passed to GetWindowLong/SetWindowLong (the extended-style index and its
        /// flags) and to SetWindowPos (placement flags and the topmost insert-after handle).
        /// </summary>
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TRANSPARENT = 0x20;
        private const int WS_EX_LAYERED = 0x80000;
        private const int WS_EX_TOOLWINDOW = 0x80;
        private const int WS_EX_TOPMOST = 0x8;
        private const uint SWP_NOMOVE = 0x2;
        private const uint SWP_NOSIZE = 0x1;
        private const uint SWP_NOACTIVATE = 0x10;
        private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr h, int i);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int SetWindowLong(IntPtr h, int i, int v);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr h, IntPtr after, int x, int y, int cx, int cy, uint flags);

        /// <summary>
        /// Null until the first Apply builds it in Create; the other members depend on that.
        /// </summary>
        private System.Windows.Window win;
        private System.Windows.Controls.TextBlock _ping;
        private System.Windows.Controls.TextBlock _unit;
        private System.Windows.Controls.TextBlock _label;
        private System.Windows.Controls.Border _pill;
        private System.Windows.Controls.Border _dot;
        /// <summary>
        /// Started in Create and never stopped; each tick checks visibility instead.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer top;

        public void Apply(bool show)
        {
            if (win == null)
            {
                Create();
            }

            if (show)
            {
                // Raise comes after Show because the native handle that SetWindowPos needs only
                // exists once the window has been shown.
                win.Show();
                Raise();
            }
            else
            {
                // Hiding keeps the window and its controls alive, so a later Apply(true) reuses
                // them.
                win.Hide();
            }
        }

        public void Push(Core.Sample s, Core.NetStats st)
        {
            // Updates that arrive while the panel is hidden are dropped, so after showing it again
            // the panel keeps its old text until the next Push.
            if (win == null || !win.IsVisible || st == null)
            {
                return;
            }

            // Loss comes from this sample rather than from the window, so a single dropped ping
            // shows LOSS at once even while the window's quality still reads well; s must not be
            // null.
            bool loss = s.Lost;
            // The (int) cast truncates: 23.7 becomes "23".
            _ping.Text = loss ? "LOSS" : ((int)st.Current).ToString();
            _ping.Foreground = Kit.Ui.B(st.Color);
            // Collapsing the unit removes its space, so LOSS sits directly next to the quality
            // label.
            _unit.Visibility = loss ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            _label.Text = st.Quality.ToUpperInvariant();
            _dot.Background = Kit.Ui.B(st.Color);
        }

        private void Create()
        {
            // The pill holds a status dot, the ping number, the unit and the quality label side by
            // side; these start values show until the first Push.
            _pill = new System.Windows.Controls.Border
            {
                CornerRadius = new System.Windows.CornerRadius(9),
                Background = Kit.Ui.B("#E6090B12"),
                BorderBrush = Kit.Ui.B("#2A3148"),
                BorderThickness = new System.Windows.Thickness(1),
                Padding = new System.Windows.Thickness(12, 7, 12, 7),
            };
            var sp = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, VerticalAlignment = System.Windows.VerticalAlignment.Center };
            _dot = new System.Windows.Controls.Border
            {
                Width = 9,
                Height = 9,
                CornerRadius = new System.Windows.CornerRadius(5),
                Background = Kit.Ui.B("#2BF5A0"),
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Margin = new System.Windows.Thickness(0, 0, 9, 0),
            };
            sp.Children.Add(_dot);
            _ping = new System.Windows.Controls.TextBlock
            {
                Text = "—",
                FontFamily = Kit.Ui.Display,
                FontSize = 20,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = System.Windows.Media.Brushes.White,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
            };
            sp.Children.Add(_ping);
            _unit = new System.Windows.Controls.TextBlock
            {
                Text = "ms",
                FontFamily = Kit.Ui.Mono,
                FontSize = 10,
                Foreground = Kit.Ui.B("#8A93AD"),
                Margin = new System.Windows.Thickness(3, 0, 10, 0),
                VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
            };
            sp.Children.Add(_unit);
            _label = new System.Windows.Controls.TextBlock
            {
                Text = "—",
                FontFamily = Kit.Ui.Mono,
                FontSize = 9.5,
                Foreground = Kit.Ui.B("#8A93AD"),
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
            };
            sp.Children.Add(_label);
            _pill.Child = sp;

            // A transparent grid that ignores hit testing anchors the pill to the top-right
            // corner, 14 units down and 18 in from the right edge.
            var hudRoot = new System.Windows.Controls.Grid
            {
                Background = System.Windows.Media.Brushes.Transparent,
                IsHitTestVisible = false,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                Margin = new System.Windows.Thickness(0, 14, 18, 0),
            };
            hudRoot.Children.Add(_pill);

            // WPF accepts AllowsTransparency only together with WindowStyle.None. The window
            // covers a rectangle the size of the primary screen, starting at the virtual screen's
            // top-left, and the grid's alignment puts the pill in that rectangle's top-right
            // corner.
            win = new System.Windows.Window
            {
                WindowStyle = System.Windows.WindowStyle.None,
                AllowsTransparency = true,
                Background = System.Windows.Media.Brushes.Transparent,
                Topmost = true,
                ShowInTaskbar = false,
                ResizeMode = System.Windows.ResizeMode.NoResize,
                IsHitTestVisible = false,
                Focusable = false,
                WindowStartupLocation = System.Windows.WindowStartupLocation.Manual,
                Left = System.Windows.SystemParameters.VirtualScreenLeft,
                Top = System.Windows.SystemParameters.VirtualScreenTop,
                Width = System.Windows.SystemParameters.PrimaryScreenWidth,
                Height = System.Windows.SystemParameters.PrimaryScreenHeight,
                Content = hudRoot,
            };
            // SourceInitialized fires once the Win32 handle exists, which is the earliest point
            // the extended styles can be changed. OR-ing keeps the existing styles.
            // WS_EX_TRANSPARENT together with WS_EX_LAYERED lets mouse input fall through to the
            // windows beneath, and WS_EX_TOOLWINDOW keeps the window out of the taskbar and the
            // Alt+Tab list.
            win.SourceInitialized += delegate
            {
                IntPtr h = new System.Windows.Interop.WindowInteropHelper(win).Handle;
                int ex = GetWindowLong(h, GWL_EXSTYLE);
                SetWindowLong(h, GWL_EXSTYLE, ex | WS_EX_TRANSPARENT | WS_EX_LAYERED | WS_EX_TOOLWINDOW | WS_EX_TOPMOST);
            };
            // Other topmost windows can still cover a Topmost window, so while the panel is
            // visible it is raised again every second.
            top = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            top.Tick += delegate
            {
                if (win.IsVisible)
                {
                    Raise();
                }
            };
            top.Start();
        }

        private void Raise()
        {
            try
            {
                // Before the first Show the handle is zero and the call is skipped. SWP_NOMOVE,
                // SWP_NOSIZE and SWP_NOACTIVATE change only the z-order, without moving, resizing
                // or taking focus. Exceptions are swallowed so a failed raise doesn't escape into
                // the timer tick.
                IntPtr h = new System.Windows.Interop.WindowInteropHelper(win).Handle;
                if (h != IntPtr.Zero)
                {
                    SetWindowPos(h, HWND_TOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOACTIVATE);
                }
            }
            catch
            {
            }
        }
    }
}
