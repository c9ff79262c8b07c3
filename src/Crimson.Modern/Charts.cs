/*
 * Draws a line chart on a fixed-size Canvas: the values are spread evenly across the width and
 * scaled against a top value. The top and zero ends of the scale are labelled at the right edge in
 * a small mono font.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Crimson.Kit
{
    public static class Charts
    {
        /// <summary>The values as a line from 0 (bottom) to max (top; the largest value when null),
        /// with the scale's ends labelled by format.</summary>
        public static FrameworkElement Line(IList<double> values, double width, double height, string color, Func<double, string> format, double? max)
        {
            double top = max ?? values.Max();
            // Keeps the division below from failing; e.g. all-zero values give a flat line along
            // the bottom, labelled format(1) at the top.
            if (top <= 0) top = 1;
            var canvas = new Canvas { Width = width, Height = height };
            var pts = new PointCollection();
            for (int i = 0; i < values.Count; i++)
                pts.Add(new Point(values.Count < 2 ? 0 : i * width / (values.Count - 1), height - values[i] / top * height));
            canvas.Children.Add(new Polyline { Points = pts, Stroke = Ui.B(color), StrokeThickness = 2, StrokeLineJoin = PenLineJoin.Round });
            canvas.Children.Add(ScaleLabel(format(top), 0));
            // Offset 14 sets the zero label just above the bottom edge.
            canvas.Children.Add(ScaleLabel(format(0), height - 14));
            return canvas;
        }

        private static TextBlock ScaleLabel(string text, double y)
        {
            var t = Ui.T(text, 10, "#565F7A", null, Ui.Mono);
            Canvas.SetRight(t, 0); Canvas.SetTop(t, y);
            return t;
        }
    }
}
