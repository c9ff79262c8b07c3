/*
 * Builds WPF controls in code for the app's screens: text, icons, cards, buttons, toggles, numeric
 * inputs, combo boxes, headers, rows and column grids. Most builders set colours by passing hex
 * strings through B, and take button or card styles and brushes from application resources through
 * Res and Style, so those resource keys must exist. Every user callback that a builder attaches
 * runs through Safe, so an exception in a handler goes to Host.Toast instead of leaving the event.
 * FadeIn is turned off globally by the NoAnimations flag, and the grids from Columns are meant to
 * be filled through At.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Crimson.Kit
{
    public static class Ui
    {
        public static FontFamily Display = new FontFamily("Bahnschrift, Segoe UI");
        public static readonly FontFamily Body = new FontFamily("Segoe UI");
        public static readonly FontFamily Mono = new FontFamily("Consolas");
        /// <summary>
        /// When set, FadeIn returns at once and leaves elements with their current opacity and
        /// transform.
        /// </summary>
        public static bool NoAnimations;

        /// <summary>
        /// Parses a colour string with BrushConverter, which throws on text it cannot parse. Each
        /// call makes a new brush, and freezing it makes it immutable so it can be shared between
        /// elements.
        /// </summary>
        public static Brush B(string hex)
        {
            var b = (SolidColorBrush)new BrushConverter().ConvertFromString(hex);
            b.Freeze();
            return b;
        }
        /// <summary>
        /// FindResource throws when the key is missing, and it needs Application.Current to be set.
        /// </summary>
        public static Brush Res(string key) { return (Brush)Application.Current.FindResource(key); }
        public static Style Style(string key) { return (Style)Application.Current.FindResource(key); }

        // ---------------- Typography ----------------
        public static TextBlock T(string text, double size = 13, string color = "#F2F4FA",
            FontWeight? weight = null, FontFamily font = null)
        {
            // Text wraps by default, and an omitted weight or font falls back to Normal and Body.
            return new TextBlock { Text = text, FontSize = size, Foreground = B(color), FontWeight = weight ?? FontWeights.Normal, FontFamily = font ?? Body, TextWrapping = TextWrapping.Wrap };
        }
        public static TextBlock Title(string text, double size = 22)
        {
            return new TextBlock { Text = text.ToUpperInvariant(), FontSize = size, FontWeight = FontWeights.Bold, FontFamily = Display, Foreground = Brushes.White };
        }
        public static TextBlock Kicker(string text)
        {
            // Prefixes "// " and upper-cases the text, so Kicker("status") shows "// STATUS".
            return new TextBlock { Text = "// " + text.ToUpperInvariant(), FontFamily = Mono, FontSize = 10.5, Foreground = B("#29E3FF"), Opacity = 0.9 };
        }

        // ---------------- Icons ----------------
        public static FrameworkElement Icon(string name, double size = 16, string color = null)
        {
            // A null color passes a null brush to Icons.Get, and 1.8 is passed as its last
            // argument.
            return Icons.Get(name, size, color == null ? null : B(color), 1.8);
        }

        // ---------------- Card ----------------
        public static Border Card(UIElement child, double pad = 20)
        {
            return new Border {
                Background = Res("CardGrad"),
                BorderBrush = Res("Line"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(14),
                Padding = new Thickness(pad),
                Child = child
            };
        }

        // ---------------- Buttons ----------------
        public static Button Btn(string text, string style, Action click, string glyph = null)
        {
            // Without a glyph the content is the plain string. With one, it becomes an icon and a
            // TextBlock in a horizontal stack, spaced by an 8 px right margin on the icon.
            object content = text;
            if (glyph != null)
            {
                var p = new StackPanel { Orientation = Orientation.Horizontal };
                var i = Icon(glyph, 14);
                i.Margin = new Thickness(0, 0, 8, 0);
                p.Children.Add(i);
                p.Children.Add(new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center });
                content = p;
            }
            var b = new Button { Content = content, Style = Style(style) };
            if (click != null) b.Click += (s, e) => Safe(click);
            return b;
        }
        public static Button IconBtn(string glyph, string tip, Action click, bool danger = false)
        {
            var b = new Button { Content = Icon(glyph, 15), ToolTip = tip, Style = Style(danger ? "IconDanger" : "Icon") };
            if (click != null) b.Click += (s, e) => Safe(click);
            return b;
        }

        public static CheckBox Switch(bool on, Action<bool> changed, string label = null)
        {
            var c = new CheckBox { IsChecked = on, Style = Style("Switch"), VerticalAlignment = VerticalAlignment.Center };
            if (label != null) c.Content = T(label, 13, "#C9CEDD");
            // Click fires for user toggles but not when IsChecked is set in code, so the initial
            // value does not call back. IsChecked == true turns the indeterminate null state into
            // false.
            c.Click += (s, e) => Safe(() => { if (changed != null) changed(c.IsChecked == true); });
            return c;
        }

        public static CheckBox Check(string label, bool on, Action<bool> changed)
        {
            var c = new CheckBox { IsChecked = on, Style = Style("Check"), Content = label };
            c.Click += (s, e) => Safe(() => { if (changed != null) changed(c.IsChecked == true); });
            return c;
        }

        public static Border Badge(string text, string color, bool filled = false)
        {
            // The unfilled background puts "14" as an alpha pair in front of the colour digits, so
            // "#FF2D4B" becomes "#14FF2D4B". This expects color to be "#" followed by six hex
            // digits.
            return new Border {
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(8, 2, 8, 2),
                BorderThickness = new Thickness(1),
                BorderBrush = B(color),
                Background = filled ? B(color) : B("#14" + color.TrimStart('#')),
                VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock { Text = text, FontSize = 10.5, FontWeight = FontWeights.SemiBold, Foreground = filled ? Brushes.White : B(color) }
            };
        }

        // ---------------- Fields ----------------
        public static FrameworkElement Field(string label, UIElement input, string hint = null)
        {
            // Stacks an upper-cased label, the given input and an optional hint, with a 14 px gap
            // below the whole field.
            var sp = new StackPanel { Margin = new Thickness(0, 0, 0, 14) };
            sp.Children.Add(new TextBlock { Text = label.ToUpperInvariant(), FontSize = 10.5, FontWeight = FontWeights.Bold, Foreground = B("#7B8499"), Margin = new Thickness(0, 0, 0, 6) });
            sp.Children.Add(input);
            if (hint != null)
                sp.Children.Add(new TextBlock { Text = hint, FontSize = 11.5, Foreground = B("#565F7A"), Margin = new Thickness(0, 5, 0, 0), TextWrapping = TextWrapping.Wrap });
            return sp;
        }

        // Slider + editable box (synced, clamped)
        public static FrameworkElement Number(string label, int value, int min, int max, string unit, Action<int> changed, string hint = null)
        {
            var g = new Grid { Margin = new Thickness(0, 0, 0, 12) };
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(92) });

            var left = new StackPanel();
            var head = new DockPanel();
            head.Children.Add(new TextBlock { Text = label, FontSize = 12.5, Foreground = B("#C9CEDD"), FontWeight = FontWeights.SemiBold });
            left.Children.Add(head);
            // LargeChange uses integer division, so a 0..100 range gives 5 and a 0..10 range gives
            // 0, which Math.Max raises to 1. The initial Value is set before any handler is
            // attached, so building the control does not call changed.
            var sl = new Slider { Minimum = min, Maximum = max, Value = value, Margin = new Thickness(0, 6, 14, 0), SmallChange = 1, LargeChange = Math.Max(1, (max - min) / 20) };
            left.Children.Add(sl);
            if (hint != null)
                left.Children.Add(new TextBlock { Text = hint, FontSize = 11, Foreground = B("#565F7A"), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 14, 0) });
            g.Children.Add(left);

            var box = new TextBox { Text = value.ToString(), VerticalAlignment = VerticalAlignment.Top, HorizontalContentAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 4, 0, 0) };
            var unitTb = new TextBlock { Text = unit, FontSize = 11, Foreground = B("#565F7A"), HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 3, 4, 0) };
            var pair = new StackPanel();
            pair.Children.Add(box);
            pair.Children.Add(unitTb);
            Grid.SetColumn(pair, 1);
            g.Children.Add(pair);

            // The flag stops the slider and the text box from feeding each other's updates back.
            bool sync = false;
            // A drag rounds the slider value to an int, writes it into the box and reports it.
            // When commit moves the slider, sync is already true, so this handler returns early
            // and changed is called once.
            sl.ValueChanged += (s, e) => { if (sync) return; sync = true; int v = (int)Math.Round(sl.Value); box.Text = v.ToString(); Safe(() => changed(v)); sync = false; };
            // Text that does not parse falls back to the slider's current value, and the result is
            // clamped to min..max. For example, "250" with max 100 becomes 100, and "abc" reverts
            // to the slider value. The box and the slider are rewritten before changed is called.
            Action commit = () => { if (sync) return; int v; if (!int.TryParse(box.Text.Trim(), out v)) v = (int)sl.Value; v = Math.Max(min, Math.Min(max, v)); sync = true; box.Text = v.ToString(); sl.Value = v; sync = false; Safe(() => changed(v)); };
            box.LostFocus += (s, e) => commit();
            // The value is committed on Enter or when the box loses focus.
            box.KeyDown += (s, e) => { if (e.Key == Key.Return) commit(); };
            return g;
        }

        public static ComboBox Combo<T>(T[] items, T selected, Func<T, string> name, Action<T> changed)
        {
            var c = new ComboBox();
            // Each item is kept in its ComboBoxItem's Tag and cast back to T when the selection
            // changes.
            foreach (var it in items) c.Items.Add(new ComboBoxItem { Content = name(it), Tag = it });
            // The loop does not break, so if several items equal selected, the last one is chosen.
            // No match leaves nothing selected. The selection is set before the handler is
            // attached, so it does not call changed.
            for (int i = 0; i < items.Length; i++) if (object.Equals(items[i], selected)) c.SelectedIndex = i;
            c.SelectionChanged += (s, e) => { var ci = c.SelectedItem as ComboBoxItem; if (ci != null) Safe(() => changed((T)ci.Tag)); };
            return c;
        }

        // ---------------- Motion ----------------
        public static void FadeIn(UIElement el, double fromY = 8)
        {
            if (NoAnimations) return;
            // Replaces any existing RenderTransform on the element with a translate that starts
            // fromY pixels lower.
            var tr = new TranslateTransform(0, fromY);
            el.RenderTransform = tr;
            var ease = new CubicEase { EasingMode = EasingMode.EaseOut };
            // Opacity rises from 0 to 1 over 180 ms and the offset returns to 0 over 220 ms, both
            // easing out.
            el.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(180)) { EasingFunction = ease });
            tr.BeginAnimation(TranslateTransform.YProperty, new DoubleAnimation(fromY, 0, TimeSpan.FromMilliseconds(220)) { EasingFunction = ease });
        }

        public static System.Windows.Media.Effects.Effect Glow(string color, double blur = 18, double opacity = 0.5)
        {
            // A ShadowDepth of 0 centres the shadow behind the element, so it shows as an even
            // halo of the given colour.
            return new System.Windows.Media.Effects.DropShadowEffect { Color = (Color)ColorConverter.ConvertFromString(color), BlurRadius = blur, ShadowDepth = 0, Opacity = opacity };
        }

        // ---------------- Layout helpers ----------------
        public static FrameworkElement Header(string kicker, string title, string sub, params UIElement[] actions)
        {
            // The actions row is added first and docked right, so with LastChildFill the text
            // stack that is added last takes the remaining width. Each action's existing Margin is
            // overwritten with a 10 px left gap.
            var d = new DockPanel { Margin = new Thickness(0, 6, 0, 22), LastChildFill = true };
            var row = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Bottom };
            foreach (var a in actions)
            {
                var fe = a as FrameworkElement;
                if (fe != null) fe.Margin = new Thickness(10, 0, 0, 0);
                row.Children.Add(a);
            }
            DockPanel.SetDock(row, Dock.Right);
            d.Children.Add(row);

            var left = new StackPanel();
            left.Children.Add(Kicker(kicker));
            var t = Title(title, 30);
            t.Margin = new Thickness(0, 6, 0, 0);
            left.Children.Add(t);
            if (sub != null)
            {
                var st = T(sub, 13.5, "#8A93AD");
                st.Margin = new Thickness(0, 6, 0, 0);
                left.Children.Add(st);
            }
            d.Children.Add(left);
            return d;
        }

        public static FrameworkElement SectionTitle(string icon, string title, string sub = null)
        {
            var sp = new StackPanel { Margin = new Thickness(0, 0, 0, 16) };
            var head = new StackPanel { Orientation = Orientation.Horizontal };
            // The subtitle's 26 px left indent matches the 16 px icon plus its 10 px right margin,
            // so it lines up under the title text.
            var ic = Icon(icon, 16, "#FF2D4B");
            ic.Margin = new Thickness(0, 0, 10, 0);
            head.Children.Add(ic);
            head.Children.Add(new TextBlock { Text = title.ToUpperInvariant(), FontFamily = Display, FontWeight = FontWeights.Bold, FontSize = 14, Foreground = Brushes.White, VerticalAlignment = VerticalAlignment.Center });
            sp.Children.Add(head);
            if (sub != null)
            {
                var st = T(sub, 12, "#7B8499");
                st.Margin = new Thickness(26, 4, 0, 0);
                sp.Children.Add(st);
            }
            return sp;
        }

        public static FrameworkElement Row(string title, string desc, UIElement control, bool divider = true)
        {
            var d = new DockPanel { Margin = new Thickness(0, 0, 0, 0) };
            // Overwrites the control's margin and vertical alignment, then docks it on the right
            // so the title and description stack fills the rest.
            var fe = control as FrameworkElement;
            if (fe != null)
            {
                fe.VerticalAlignment = VerticalAlignment.Center;
                fe.Margin = new Thickness(18, 0, 0, 0);
            }
            DockPanel.SetDock(control, Dock.Right);
            d.Children.Add(control);
            var left = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            left.Children.Add(T(title, 13.5, "#F2F4FA", FontWeights.SemiBold));
            if (desc != null)
            {
                var dt = T(desc, 12, "#7B8499");
                dt.Margin = new Thickness(0, 3, 0, 0);
                left.Children.Add(dt);
            }
            d.Children.Add(left);
            // The divider is a 1 px top border. Passing divider false leaves that border at zero,
            // for example on the first row of a group.
            return new Border { Child = d, Padding = new Thickness(0, 12, 0, 12), BorderBrush = B("#141A2A"), BorderThickness = new Thickness(0, divider ? 1 : 0, 0, 0) };
        }

        /// <summary>
        /// A gap column of fixed width goes between each pair of content columns. A positive entry
        /// is a star weight, and zero or a negative entry is a fixed pixel width of its negation.
        /// For example, Columns(16, 1, -200) gives 1*, 16 px and 200 px.
        /// </summary>
        public static Grid Columns(double gap, params double[] stars)
        {
            var g = new Grid();
            for (int i = 0; i < stars.Length; i++)
            {
                if (i > 0) g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(gap) });
                g.ColumnDefinitions.Add(new ColumnDefinition { Width = stars[i] > 0 ? new GridLength(stars[i], GridUnitType.Star) : new GridLength(-stars[i]) });
            }
            return g;
        }
        public static T At<T>(Grid g, T el, int col, int row = 0) where T : UIElement
        {
            // Doubles the logical column so gap columns are skipped. Logical column 1 lands in
            // grid column 2, right after the first gap.
            Grid.SetColumn(el, col * 2); Grid.SetRow(el, row);
            g.Children.Add(el);
            return el;
        }

        public static void Safe(Action a)
        {
            // Any exception from the action goes to Host.Toast with the message and true, and is
            // not rethrown to the caller or the event source.
            try { a(); }
            catch (Exception ex) { Host.Toast("Something went wrong: " + ex.Message, true); }
        }
    }
}
