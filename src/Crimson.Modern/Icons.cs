/*
 * Maps a glyph name to stroked path markup and draws it with round caps and joins on a 24×24
 * Canvas. A Viewbox then scales that canvas to the size the caller asks for. The path text is
 * parsed again on every call, and the default light brush is used when none is given.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Crimson.Kit
{
    /// <summary>Stroked line glyphs drawn on a 24×24 grid and scaled to the size asked.</summary>
    public static class Icons
    {
        /// <summary>
        /// Used whenever Get is passed a null brush.
        /// </summary>
        private static readonly Brush Default = Ui.B("#C9CEDD");

        /// <summary>
        /// Each entry is WPF path markup in 24×24 coordinates; the keys are the names callers pass,
        /// e.g. "graph" for the Monitor page and "logo" for Host.LogoIcon.
        /// </summary>
        private static readonly Dictionary<string, string> Paths = new Dictionary<string, string>
        {
            { "min", "M5,12 H19" },
            { "max", "M5,5 H19 V19 H5 Z" },
            { "unmax", "M5,9 H15 V19 H5 Z M9,5 H19 V15" },
            { "x", "M6,6 L18,18 M18,6 L6,18" },
            { "lock", "M5,11 H19 V21 H5 Z M8,11 V7 A4,4 0 0 1 16,7 V11" },
            { "warning", "M12,3 L22,20 H2 Z M12,9 V14 M12,17 V17.5" },
            { "check", "M5,12 L10,17 L19,7" },
            { "shield", "M12,3 L20,6 V12 C20,17 16,20 12,21 C8,20 4,17 4,12 V6 Z" },
            { "wifi", "M2,9 A15,15 0 0 1 22,9 M5,12.5 A10,10 0 0 1 19,12.5 M8.5,16 A5,5 0 0 1 15.5,16 M12,19.5 V20" },
            { "logo", "M2,12 H6 L9,4 L15,20 L18,12 H22" },
            { "graph", "M3,3 V21 H21 M7,15 L11,10 L15,13 L20,6" },
        };

        /// <summary>The named glyph; an empty box of that size for a name it doesn't know.</summary>
        public static FrameworkElement Get(string name, double size, Brush brush, double stroke)
        {
            var canvas = new Canvas { Width = 24, Height = 24 };
            string data;
            // A null or unknown name leaves the canvas empty, yet the returned box still takes up
            // the requested size in layout.
            if (name != null && Paths.TryGetValue(name, out data))
            {
                canvas.Children.Add(new Path
                {
                    Data = Geometry.Parse(data), Stroke = brush ?? Default, StrokeThickness = stroke,
                    StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round, StrokeLineJoin = PenLineJoin.Round
                });
            }
            // The Viewbox scales the stroke along with the shape: at size 16 the factor is 16/24,
            // so a stroke of 2 draws about 1.33 px wide.
            return new Viewbox { Width = size, Height = size, Child = canvas };
        }
    }
}
