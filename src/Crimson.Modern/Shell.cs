/*
 * Builds a whole app window inside one Grid: a title bar with brand, status pill and caption
 * buttons, a sidebar of page radio buttons, a scrolling content area, a toast stack and a modal
 * overlay. The constructor creates all of these and then calls Go for the start page. Go records
 * the page key, keeps the sidebar selection in sync and calls Build. Build looks up the matching
 * PageDef and puts the element it returns into the scroll area, or a warning card if building
 * fails. Dialogs share one overlay that holds at most one box at a time, and each toast removes
 * itself after a timer.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace Crimson.Kit
{
    /// <summary>The shared skeleton for every app: custom chrome + drag, side nav,
    /// sticky topbar with status pill, toasts and a modal layer.</summary>
    public sealed class Shell : Grid
    {
        /// <summary>
        /// Set in the constructor, so it always points to the most recently constructed shell.
        /// </summary>
        public static Shell Current { get; private set; }
        /// <summary>
        /// Set by Go to whatever key it receives, even when no PageDef has that key; in that case
        /// Build falls back to the first page.
        /// </summary>
        public string Page { get; private set; }
        /// <summary>
        /// Receives the key of the page being left, before Page changes, and only when Go moves to
        /// a different key.
        /// </summary>
        public event Action<string> Leaving;

        private readonly Window window;
        private readonly IList<PageDef> pages;
        private readonly ScrollViewer scroll;
        private readonly Grid overlay;
        private readonly StackPanel toasts;
        /// <summary>
        /// Maps page keys to sidebar buttons. If two pages share a key, the later button replaces
        /// the earlier entry, so Go can only check the later one.
        /// </summary>
        private readonly Dictionary<string, RadioButton> nav = new Dictionary<string, RadioButton>();
        private readonly ContentControl sideCard = new ContentControl();
        private TextBlock statusText;
        private Border statusPill;
        private Ellipse statusDot;
        /// <summary>
        /// True only while Go checks a radio button itself. The button's Checked handler tests it
        /// so it does not call Go a second time.
        /// </summary>
        private bool refreshing;
        /// <summary>
        /// Tested by the backdrop-click and Escape handlers. ShowDialog sets it and CloseDialog
        /// resets it to true.
        /// </summary>
        public bool DialogClosable = true;

        /// <summary>
        /// When start is null the first page is shown, so pages must not be empty because pages[0]
        /// is read.
        /// </summary>
        public Shell(Window w, string brandWord, IList<PageDef> pages, string start)
        {
            Current = this;
            window = w;
            this.pages = pages;
            Background = Ui.Res("Bg");
            ClipToBounds = true;
            // Row 0 is the 48-pixel title bar, which matches the 48-pixel height given to the
            // caption buttons.
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(48) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // ambient glow - the backdrop everything floats above
            Children.Add(Glow("#FF2D4B", 0.16, HorizontalAlignment.Left, VerticalAlignment.Top, new Thickness(-260, -300, 0, 0)));
            Children.Add(Glow("#29E3FF", 0.06, HorizontalAlignment.Right, VerticalAlignment.Bottom, new Thickness(0, 0, -300, -320)));
            // The glows are children 0 and 1 because they were added first. Child order is drawing
            // order: glows, title bar, body, toasts, and the overlay on top.
            Grid.SetRowSpan(Children[0], 2);
            Grid.SetRowSpan(Children[1], 2);

            Children.Add(TitleBar(brandWord));

            var body = new Grid(); Grid.SetRow(body, 1); Children.Add(body);
            body.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(240) });
            body.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            body.Children.Add(Sidebar());

            scroll = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                Padding = new Thickness(34, 18, 30, 30), Focusable = false
            };
            Grid.SetColumn(scroll, 1); body.Children.Add(scroll);

            toasts = new StackPanel { HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(0, 0, 26, 22), Width = 360 };
            Grid.SetRowSpan(toasts, 2); Children.Add(toasts);

            // The overlay is added after the toasts, so an open dialog and its dimmed backdrop
            // cover them.
            overlay = new Grid { Background = Ui.B("#B8030408"), Visibility = Visibility.Collapsed };
            Grid.SetRowSpan(overlay, 2); Children.Add(overlay);
            // Clicks inside the dialog box bubble up here with a different OriginalSource, so only
            // clicks on the bare backdrop close the dialog.
            overlay.MouseLeftButtonDown += (s, e) => { if (e.OriginalSource == overlay && DialogClosable) CloseDialog(); };
            // PreviewKeyDown tunnels down from the shell, so Escape is caught before any focused
            // control inside the dialog sees it.
            PreviewKeyDown += (s, e) => { if (e.Key == Key.Escape && overlay.Visibility == Visibility.Visible && DialogClosable) { CloseDialog(); e.Handled = true; } };

            // Go has to run last, because Build writes into scroll and Go looks up buttons in nav,
            // and both are created above.
            Go(start ?? pages[0].Key);
        }

        private static FrameworkElement Glow(string color, double opacity, HorizontalAlignment h, VerticalAlignment v, Thickness m)
        {
            // The gradient runs from the full color at the centre to the same RGB at alpha 0. For
            // example, "#29E3FF" fades to a transparent version of that hue.
            var c = (Color)ColorConverter.ConvertFromString(color);
            var grad = new RadialGradientBrush(c, Color.FromArgb(0, c.R, c.G, c.B));
            // Not hit-testable, so clicks pass through the glow to whatever lies beneath it.
            return new Ellipse { Width = 760, Height = 760, Fill = grad, Opacity = opacity, HorizontalAlignment = h, VerticalAlignment = v, Margin = m, IsHitTestVisible = false };
        }

        // ----- title bar ---------------------------------------------------
        private FrameworkElement TitleBar(string brandWord)
        {
            var bar = new Grid { Background = Ui.B("#66080A12") };
            bar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            bar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            bar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            bar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // drag region is handled by WindowChrome - the bar itself is the caption

            var brand = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(18, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
            var mark = new Border
            {
                Width = 26, Height = 26, CornerRadius = new CornerRadius(7),
                Background = Ui.Res("CrimsonGrad"), Effect = Ui.Glow("#FF1E3C", 14, 0.6),
                Child = Ui.Icon(Host.LogoIcon, 15, "#FFFFFF")
            };
            brand.Children.Add(mark);
            var title = new TextBlock
            {
                FontFamily = Ui.Display, FontSize = 14.5, FontWeight = FontWeights.Bold,
                Margin = new Thickness(11, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center
            };
            title.Inlines.Add(new Run("CRIMSON ") { Foreground = Brushes.White });
            title.Inlines.Add(new Run(brandWord) { Foreground = Ui.Res("Crimson") });
            brand.Children.Add(title);
            brand.Children.Add(new Border
            {
                Margin = new Thickness(12, 0, 0, 0), Padding = new Thickness(7, 1, 7, 1), CornerRadius = new CornerRadius(5),
                BorderBrush = Ui.Res("Line"), BorderThickness = new Thickness(1), VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock { Text = "v" + Host.Version, FontFamily = Ui.Mono, FontSize = 10, Foreground = Ui.Res("Dim") }
            });
            bar.Children.Add(brand);

            statusDot = new Ellipse { Width = 7, Height = 7, Margin = new Thickness(0, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center };
            statusText = new TextBlock { FontFamily = Ui.Mono, FontSize = 10.5, FontWeight = FontWeights.Bold, VerticalAlignment = VerticalAlignment.Center };
            var pillBody = new StackPanel { Orientation = Orientation.Horizontal };
            pillBody.Children.Add(statusDot); pillBody.Children.Add(statusText);
            statusPill = new Border
            {
                CornerRadius = new CornerRadius(13), Padding = new Thickness(12, 5, 13, 5), BorderThickness = new Thickness(1),
                VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 14, 0),
                Child = pillBody, Visibility = Visibility.Collapsed
            };
            // StatusClick is read when the click happens, so a handler assigned after the pill is
            // built still runs.
            statusPill.MouseLeftButtonUp += (s, e) => { if (StatusClick != null) Ui.Safe(StatusClick); };
            // The pill sits in the WindowChrome caption area, so without this it would act as part
            // of the drag region and never get the click.
            System.Windows.Shell.WindowChrome.SetIsHitTestVisibleInChrome(statusPill, true);
            Grid.SetColumn(statusPill, 2); bar.Children.Add(statusPill);

            // Caption buttons are created only when a window is passed in; with a null window the
            // last column stays empty.
            if (window != null)
            {
                var caps = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Top };
                var min = new Button { Content = Ui.Icon("min", 13), Style = Ui.Style("Chrome"), ToolTip = "Minimize" };
                var maxb = new Button { Content = Ui.Icon("max", 12), Style = Ui.Style("Chrome"), ToolTip = "Maximize" };
                var close = new Button { Content = Ui.Icon("x", 13), Style = Ui.Style("ChromeClose"), ToolTip = "Close" };
                min.Click += (s, e) => window.WindowState = WindowState.Minimized;
                maxb.Click += (s, e) => window.WindowState = window.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
                close.Click += (s, e) => window.Close();
                // Swaps the maximize icon on every state change of the window, not only on changes
                // made by this button.
                window.StateChanged += (s, e) => maxb.Content = Ui.Icon(window.WindowState == WindowState.Maximized ? "unmax" : "max", 12);
                foreach (var cb in new[] { min, maxb, close }) { cb.Height = 48; System.Windows.Shell.WindowChrome.SetIsHitTestVisibleInChrome(cb, true); caps.Children.Add(cb); }
                Grid.SetColumn(caps, 3); bar.Children.Add(caps);
            }

            // bottom hairline
            bar.Children.Add(new Border { Height = 1, VerticalAlignment = VerticalAlignment.Bottom, Background = Ui.Res("Line") });
            // The hairline was the child just added. It spans all four columns so it runs under
            // the whole bar.
            Grid.SetColumnSpan(bar.Children[bar.Children.Count - 1], 4);
            return bar;
        }

        /// <summary>
        /// SetStatus chooses the pill's cursor from this field when it is called, so assign the
        /// field before SetStatus to get the hand cursor.
        /// </summary>
        public Action StatusClick;
        public void SetStatus(string text, string color, string tip = null)
        {
            // A null text hides the pill and leaves its last color, text and tooltip in place.
            if (text == null) { statusPill.Visibility = Visibility.Collapsed; return; }
            statusPill.Visibility = Visibility.Visible;
            statusText.Text = text.ToUpperInvariant();
            statusText.Foreground = Ui.B(color);
            statusDot.Fill = Ui.B(color);
            // Builds alpha-prefixed tints from the color. For example, "#2BF5A0" gives a border of
            // "#552BF5A0" and a background of "#142BF5A0".
            var tint = color.TrimStart('#');
            statusPill.BorderBrush = Ui.B("#55" + tint);
            statusPill.Background = Ui.B("#14" + tint);
            statusDot.Effect = Ui.Glow(color, 8, 0.9);
            statusPill.ToolTip = tip; statusPill.Cursor = StatusClick != null ? Cursors.Hand : null;
        }

        // ----- sidebar -----------------------------------------------------
        private FrameworkElement Sidebar()
        {
            // With LastChildFill, the menu list added after the bottom-docked panel takes the
            // remaining height.
            var side = new DockPanel { Background = Ui.B("#8C090B13"), LastChildFill = true };
            var frame = new Grid(); frame.Children.Add(side);
            frame.Children.Add(new Border { Width = 1, HorizontalAlignment = HorizontalAlignment.Right, Background = Ui.Res("Line") });

            var bottom = new StackPanel { Margin = new Thickness(14, 0, 14, 16) };
            DockPanel.SetDock(bottom, Dock.Bottom);
            side.Children.Add(bottom);
            // sideCard stays in the tree permanently, so SetSideCard only swaps its content.
            bottom.Children.Add(sideCard);

            var items = new StackPanel { Margin = new Thickness(14, 20, 14, 0) };
            items.Children.Add(new TextBlock
            {
                Text = "MENU", FontFamily = Ui.Mono, FontSize = 10, Foreground = Ui.Res("Dim"), Margin = new Thickness(8, 0, 0, 10)
            });
            foreach (var p in pages)
            {
                var dock = new DockPanel();
                var ic = Ui.Icon(p.Icon, 17); ic.Margin = new Thickness(0, 0, 12, 0); dock.Children.Add(ic);
                if (p.Locked)
                {
                    var k = Ui.Icon("lock", 12, "#565F7A"); k.Margin = new Thickness(8, 0, 0, 0);
                    DockPanel.SetDock(k, Dock.Right); dock.Children.Add(k);
                }
                dock.Children.Add(new TextBlock { Text = p.Title, VerticalAlignment = VerticalAlignment.Center });
                var rb = new RadioButton { Content = dock, Style = Ui.Style("Nav"), GroupName = "nav", HorizontalContentAlignment = HorizontalAlignment.Stretch };
                // Copied into a local variable so each Checked lambda keeps its own page key.
                var key = p.Key;
                rb.Checked += (s, e) => { if (!refreshing) Go(key); };
                nav[key] = rb;
                items.Children.Add(rb);
            }
            side.Children.Add(items);
            return frame;
        }

        public void SetSideCard(UIElement content)
        {
            // Passing null clears the card. Any other content is wrapped in a card with padding
            // 14.
            sideCard.Content = content == null ? null : Ui.Card(content, 14);
        }

        // ----- navigation --------------------------------------------------
        public void Go(string page)
        {
            // Going to the same page again skips Leaving but still rebuilds the page.
            if (Page != null && Page != page && Leaving != null) Leaving(Page);
            Page = page;
            // If the key has no button, the previously checked button stays checked.
            refreshing = true; RadioButton rb; if (nav.TryGetValue(page, out rb)) rb.IsChecked = true; refreshing = false;
            // Navigation always animates, and Build then scrolls back to the top.
            Build(true);
        }

        public void Reload()
        {
            // UpdateLayout measures the new content first. Without it, the saved offset would be
            // clamped against the old extent and the position could be lost.
            var y = scroll.VerticalOffset; Build(false); scroll.UpdateLayout(); scroll.ScrollToVerticalOffset(y);
        }

        private void Build(bool animate)
        {
            FrameworkElement content;
            try
            {
                PageDef def = null;
                // The loop does not stop at the first match, so the last PageDef with a matching
                // key is the one used.
                foreach (var p in pages) if (p.Key == Page) def = p;
                content = (def ?? pages[0]).Build(this);
            }
            catch (Exception e)
            {
                // A failing page build does not propagate. It is logged and replaced with an amber
                // card showing the exception message.
                Host.Log(e);
                content = Ui.Card(Ui.T("This page could not be shown: " + e.Message, 13, "#FFB020"), 20);
            }
            // The content stretches to fill the column but never grows wider than 1180.
            content.MaxWidth = 1180;
            content.HorizontalAlignment = HorizontalAlignment.Stretch;
            scroll.Content = content;
            // Reload passes false, so it neither resets the scroll position nor fades the content
            // in.
            if (animate) { scroll.ScrollToTop(); Ui.FadeIn(content, 8); }
        }

        // ----- dialogs & toasts -------------------------------------------
        public void ShowDialog(FrameworkElement content, double width = 460, bool closable = true)
        {
            // Set before the box is shown, so the click and Escape handlers see the new setting at
            // once.
            DialogClosable = closable;
            // Clearing first means a second ShowDialog replaces the open dialog instead of
            // stacking on it.
            overlay.Children.Clear();
            var box = new Border
            {
                Width = width, Background = Ui.B("#FA0E1220"), BorderBrush = Ui.B("#2A3148"),
                BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(16),
                Padding = new Thickness(26, 22, 26, 22), HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center, Effect = Ui.Glow("#000000", 40, 0.7),
                Child = content
            };
            overlay.Children.Add(box);
            overlay.Visibility = Visibility.Visible;
            // With animations off, the overlay simply appears at full size and opacity.
            if (Ui.NoAnimations) return;
            // The backdrop fades in over 140 ms while the box grows from 96% to full size over 180
            // ms with an ease-out, scaling from its centre.
            overlay.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(140)));
            var scale = new ScaleTransform(0.96, 0.96);
            box.RenderTransformOrigin = new Point(0.5, 0.5); box.RenderTransform = scale;
            var ease = new CubicEase { EasingMode = EasingMode.EaseOut };
            scale.BeginAnimation(ScaleTransform.ScaleXProperty, new DoubleAnimation(0.96, 1, TimeSpan.FromMilliseconds(180)) { EasingFunction = ease });
            scale.BeginAnimation(ScaleTransform.ScaleYProperty, new DoubleAnimation(0.96, 1, TimeSpan.FromMilliseconds(180)) { EasingFunction = ease });
        }

        public bool DialogOpen { get { return overlay.Visibility == Visibility.Visible; } }
        /// <summary>
        /// Clears the content and resets DialogClosable to true, so the next dialog starts closable
        /// unless ShowDialog says otherwise.
        /// </summary>
        public void CloseDialog() { overlay.Visibility = Visibility.Collapsed; overlay.Children.Clear(); DialogClosable = true; }

        public void ShowToast(string message, bool error)
        {
            var body = new DockPanel();
            // Errors get an amber warning icon and a longer lifetime; success gets a green check.
            var icon = Ui.Icon(error ? "warning" : "check", 16, error ? "#FFB020" : "#2BF5A0");
            icon.Margin = new Thickness(0, 0, 11, 0); icon.VerticalAlignment = VerticalAlignment.Top;
            body.Children.Add(icon);
            body.Children.Add(Ui.T(message, 12.5, "#E6E9F2"));
            var box = new Border
            {
                Background = Ui.B("#F2111526"), BorderBrush = Ui.B(error ? "#66FFB020" : "#3D2BF5A0"),
                BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(11),
                Padding = new Thickness(14, 11, 16, 11), Margin = new Thickness(0, 8, 0, 0), Child = body,
                Effect = Ui.Glow("#000000", 22, 0.6)
            };
            toasts.Children.Add(box);
            while (toasts.Children.Count > 4) toasts.Children.RemoveAt(0);
            Ui.FadeIn(box, 10);
            // Error toasts stay 6 seconds and other toasts 3.2 seconds before fading.
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(error ? 6 : 3.2) };
            timer.Tick += (s, e) =>
            {
                // Stopped on the first tick, so each timer fires only once.
                timer.Stop();
                var a = new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(260));
                // The box is removed only after its 260 ms fade-out has finished.
                a.Completed += (s2, e2) => toasts.Children.Remove(box);
                box.BeginAnimation(OpacityProperty, a);
            };
            timer.Start();
        }
    }
}
