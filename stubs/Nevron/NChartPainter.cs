// Part of the stand-in for the Nevron chart library: draws a chart control's bar, smooth line and
// pie charts, their axis labels and legends from the series values, on a System.Drawing surface
// or as SVG text.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Security;
using System.Text;
using Nevron.GraphicsCore;

namespace Nevron.Chart.WebForm
{
    /// <summary>
    /// Draws the charts and legends of a control on a canvas of the given size in pixels.
    /// </summary>
    internal class NChartPainter
    {
        private static readonly Color[] Palette = { Color.SteelBlue, Color.Goldenrod, Color.ForestGreen, Color.Firebrick, Color.SlateBlue, Color.Gray };
        private NChartControl control;
        private NCanvas canvas;
        private int width;
        private int height;

        public NChartPainter(NChartControl control, NCanvas canvas, int width, int height)
        {
            this.control = control;
            this.canvas = canvas;
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Nothing in the control's Settings (render device, jittering, shape rendering mode) is
        /// read by this painter, whereas Nevron uses those settings to choose how it renders the
        /// chart.
        /// </summary>
        public void Paint()
        {
            // Only the fill's single colour is painted and the frame style is never drawn, so a
            // gradient background comes out flat and without borders; Nevron renders the gradient
            // and the frame.
            canvas.FillRectangle(control.BackgroundStyle.FillStyle.Color, new RectangleF(0, 0, width, height));
            foreach (NChart chart in control.Charts)
            {
                if (chart is NPieChart)
                    PaintPie((NPieChart)chart);
                else
                    PaintChart(chart);
            }
            foreach (NLegend legend in control.Legends)
                PaintLegend(legend);
        }

        #region Bars and lines
        private void PaintChart(NChart chart)
        {
            RectangleF plot = new RectangleF(chart.Bounds.X * width / 100, chart.Bounds.Y * height / 100, chart.Bounds.Width * width / 100, chart.Bounds.Height * height / 100);
            NStandardScaleConfigurator xScale = chart.Axis(StandardAxis.PrimaryX).ScaleConfigurator;
            NStandardScaleConfigurator yScale = chart.Axis(StandardAxis.PrimaryY).ScaleConfigurator;

            // The value axis always shows zero and runs to a round step above the largest value.
            int count = 0;
            double min = 0, max = 0;
            List<NBarSeries> bars = new List<NBarSeries>();
            // Series other than bar and smooth line series still widen the value range and the
            // category count here but are never drawn, whereas Nevron draws each series type it
            // offers.
            foreach (NSeries series in chart.Series)
            {
                count = Math.Max(count, series.Points.Count);
                foreach (NDataPoint point in series.Points)
                {
                    min = Math.Min(min, point.Value);
                    max = Math.Max(max, point.Value);
                }
                if (series is NBarSeries)
                    bars.Add((NBarSeries)series);
            }
            if (count == 0)
                return;
            double step = Step((max - min) / 5);
            double bottom = Math.Floor(min / step) * step;
            double top = Math.Max(Math.Ceiling(max / step) * step, bottom + step);
            Func<double, float> y = v => plot.Bottom - (float)((v - bottom) / (top - bottom)) * plot.Height;

            for (int i = 0; bottom + i * step <= top + step / 2; i++)
            {
                float py = y(bottom + i * step);
                canvas.DrawLine(Color.LightGray, 1, new PointF(plot.Left, py), new PointF(plot.Right, py));
                string text = FormatValue(bottom + i * step);
                canvas.DrawText(text, yScale.LabelStyle.TextStyle.FontStyle, false, Color.Black, plot.Left - 4, py - canvas.MeasureText(text, yScale.LabelStyle.TextStyle.FontStyle, false).Height / 2, 2);
            }
            canvas.DrawLine(Color.Gray, 1, new PointF(plot.Left, plot.Top), new PointF(plot.Left, plot.Bottom));
            canvas.DrawLine(Color.Gray, 1, new PointF(plot.Left, y(0)), new PointF(plot.Right, y(0)));

            // Bars stand side by side in the middle 70% of each category's slot.
            float slot = plot.Width / count;
            float barWidth = slot * 0.7f / Math.Max(1, bars.Count);
            for (int b = 0; b < bars.Count; b++)
            {
                Color color = SeriesColor(bars[b], chart.Series.IndexOf(bars[b]));
                for (int i = 0; i < bars[b].Points.Count; i++)
                {
                    double value = bars[b].Points[i].Value;
                    RectangleF bar = new RectangleF(plot.Left + slot * i + slot * 0.15f + barWidth * b, y(Math.Max(value, 0)), barWidth, y(Math.Min(value, 0)) - y(Math.Max(value, 0)));
                    canvas.FillRectangle(color, bar);
                    canvas.DrawRectangle(bars[b].BorderStyle.Color, bars[b].BorderStyle.Width.ToPixels(0), bar);
                }
            }

            foreach (NSeries series in chart.Series)
            {
                NSmoothLineSeries line = series as NSmoothLineSeries;
                if (line == null)
                    continue;
                PointF[] points = new PointF[line.Points.Count];
                for (int i = 0; i < points.Length; i++)
                    points[i] = new PointF(plot.Left + slot * (i + 0.5f), y(line.Points[i].Value));
                if (points.Length > 1)
                    canvas.DrawBeziers(line.BorderStyle.Color, line.BorderStyle.Width.ToPixels(0), Smooth(points));
                if (line.MarkerStyle.Visible)
                {
                    float w = line.MarkerStyle.Width.ToPixels(0) * 2, h = line.MarkerStyle.Height.ToPixels(0) * 2;
                    foreach (PointF p in points)
                    {
                        RectangleF marker = new RectangleF(p.X - w / 2, p.Y - h / 2, w, h);
                        canvas.FillRectangle(line.MarkerStyle.FillStyle == null ? line.BorderStyle.Color : line.MarkerStyle.FillStyle.Color, marker);
                        canvas.DrawRectangle(line.MarkerStyle.BorderStyle.Color, 1, marker);
                    }
                }
            }

            // The x axis labels are the scale's labels in order, else the first series' point labels.
            for (int i = 0; i < count; i++)
            {
                string label = i < xScale.Labels.Count ? xScale.Labels[i] : (i < chart.Series[0].Points.Count ? chart.Series[0].Points[i].Label : "");
                canvas.DrawText(label, xScale.LabelStyle.TextStyle.FontStyle, false, Color.Black, plot.Left + slot * (i + 0.5f), plot.Bottom + 3, 1);
            }
        }

        /// <summary>
        /// A round step (1, 2 or 5 times a power of ten) not below the given one.
        /// </summary>
        private static double Step(double rough)
        {
            if (rough <= 0)
                return 1;
            double magnitude = Math.Pow(10, Math.Floor(Math.Log10(rough)));
            double f = rough / magnitude;
            return (f <= 1 ? 1 : f <= 2 ? 2 : f <= 5 ? 5 : 10) * magnitude;
        }

        /// <summary>
        /// Bezier points (start, then two controls and an end per segment) of a smooth curve
        /// through the given points.
        /// </summary>
        private static PointF[] Smooth(PointF[] p)
        {
            List<PointF> result = new List<PointF> { p[0] };
            for (int i = 0; i < p.Length - 1; i++)
            {
                PointF p0 = p[Math.Max(i - 1, 0)], p1 = p[i], p2 = p[i + 1], p3 = p[Math.Min(i + 2, p.Length - 1)];
                result.Add(new PointF(p1.X + (p2.X - p0.X) / 6, p1.Y + (p2.Y - p0.Y) / 6));
                result.Add(new PointF(p2.X - (p3.X - p1.X) / 6, p2.Y - (p3.Y - p1.Y) / 6));
                result.Add(p2);
            }
            return result.ToArray();
        }
        #endregion

        #region Pie
        private void PaintPie(NPieChart chart)
        {
            NPieSeries series = chart.Series.Find(s => s is NPieSeries) as NPieSeries;
            if (series == null)
                return;
            double total = 0;
            foreach (NDataPoint point in series.Points)
                total += Math.Max(point.Value, 0);
            if (total <= 0)
                return;

            // The pie is the largest circle centred in its area.
            RectangleF area = new RectangleF(chart.Location.X.ToPixels(width), chart.Location.Y.ToPixels(height), chart.Size.Width.ToPixels(width), chart.Size.Height.ToPixels(height));
            float d = Math.Min(area.Width, area.Height);
            RectangleF circle = new RectangleF(area.X + (area.Width - d) / 2, area.Y + (area.Height - d) / 2, d, d);
            float angle = -90;
            List<KeyValuePair<string, PointF>> labels = new List<KeyValuePair<string, PointF>>();
            for (int i = 0; i < series.Points.Count; i++)
            {
                NDataPoint point = series.Points[i];
                float sweep = (float)(Math.Max(point.Value, 0) / total * 360);
                NStrokeStyle border = point.StrokeStyle ?? series.BorderStyle;
                canvas.FillPie(PointColor(point, i), border.Color, border.Width.ToPixels(0), circle, angle, sweep);
                double middle = (angle + sweep / 2) * Math.PI / 180;
                if (series.LabelMode == PieLabelMode.Values && sweep > 0)
                    labels.Add(new KeyValuePair<string, PointF>(FormatValue(point.Value), new PointF(circle.X + d / 2 + (float)Math.Cos(middle) * d * 0.35f, circle.Y + d / 2 + (float)Math.Sin(middle) * d * 0.35f)));
                angle += sweep;
            }
            foreach (KeyValuePair<string, PointF> label in labels)
                canvas.DrawText(label.Key, series.Legend.TextStyle.FontStyle, false, Color.Black, label.Value.X, label.Value.Y - canvas.MeasureText(label.Key, series.Legend.TextStyle.FontStyle, false).Height / 2, 1);
        }
        #endregion

        #region Legend
        /// <summary>
        /// Draws the legend in the top right corner: its header, then one entry per series of the
        /// charts shown on it, or per data point where the series asks for that.
        /// </summary>
        private void PaintLegend(NLegend legend)
        {
            List<Tuple<string, Color, NFontStyle>> entries = new List<Tuple<string, Color, NFontStyle>>();
            foreach (NChart chart in control.Charts)
            {
                if (chart.DisplayOnLegend != legend)
                    continue;
                for (int s = 0; s < chart.Series.Count; s++)
                {
                    NSeries series = chart.Series[s];
                    if (series.Legend.Mode == SeriesLegendMode.Series)
                    {
                        entries.Add(Tuple.Create(series.Name, SeriesColor(series, s), series.Legend.TextStyle.FontStyle));
                        continue;
                    }
                    double total = 0;
                    foreach (NDataPoint point in series.Points)
                        total += Math.Max(point.Value, 0);
                    for (int i = 0; i < series.Points.Count; i++)
                    {
                        NDataPoint point = series.Points[i];
                        string percent = (total > 0 ? point.Value / total * 100 : 0).ToString("0.#") + "%";
                        string text = series.Legend.Format.Replace("<label>", point.Label).Replace("<value>", FormatValue(point.Value)).Replace("<percent>", percent);
                        entries.Add(Tuple.Create(text, PointColor(point, i), series.Legend.TextStyle.FontStyle));
                    }
                }
            }
            if (entries.Count == 0)
                return;

            bool hasHeader = !string.IsNullOrEmpty(legend.Header.Text);
            SizeF header = hasHeader ? canvas.MeasureText(legend.Header.Text, legend.Header.TextStyle.FontStyle, true) : SizeF.Empty;
            float boxWidth = header.Width, boxHeight = header.Height;
            foreach (Tuple<string, Color, NFontStyle> entry in entries)
            {
                SizeF size = canvas.MeasureText(entry.Item1, entry.Item3, false);
                boxWidth = Math.Max(boxWidth, size.Width + 14);
                boxHeight += size.Height;
            }
            RectangleF box = new RectangleF(width - boxWidth - 14, 5, boxWidth + 8, boxHeight + 8);
            canvas.FillRectangle(legend.FillStyle.Color, box);
            canvas.DrawRectangle(Color.Gray, 1, box);
            float y = box.Y + 4;
            if (hasHeader)
            {
                canvas.DrawText(legend.Header.Text, legend.Header.TextStyle.FontStyle, true, Color.Black, box.X + 4, y, 0);
                y += header.Height;
            }
            foreach (Tuple<string, Color, NFontStyle> entry in entries)
            {
                float lineHeight = canvas.MeasureText(entry.Item1, entry.Item3, false).Height;
                canvas.FillRectangle(entry.Item2, new RectangleF(box.X + 4, y + lineHeight / 2 - 4, 8, 8));
                canvas.DrawText(entry.Item1, entry.Item3, false, Color.Black, box.X + 18, y, 0);
                y += lineHeight;
            }
        }
        #endregion

        private static Color SeriesColor(NSeries series, int index)
        {
            // A gradient fill gives only its begin colour here, so bars, slices and legend
            // swatches are flat, where Nevron paints the gradient itself.
            return series.FillStyle != null ? series.FillStyle.Color : Palette[index % Palette.Length];
        }

        private static Color PointColor(NDataPoint point, int index)
        {
            return point.FillStyle != null ? point.FillStyle.Color : Palette[index % Palette.Length];
        }

        private static string FormatValue(double value)
        {
            return value.ToString("#,0.##");
        }
    }

    #region Canvases
    /// <summary>
    /// The drawing operations the painter uses; text is placed by its top and left, centre
    /// (align 1) or right (align 2).
    /// </summary>
    internal abstract class NCanvas
    {
        protected Graphics measure;

        public abstract void FillRectangle(Color color, RectangleF r);
        public abstract void DrawRectangle(Color color, float width, RectangleF r);
        public abstract void DrawLine(Color color, float width, PointF a, PointF b);
        public abstract void DrawBeziers(Color color, float width, PointF[] points);
        public abstract void FillPie(Color fill, Color border, float borderWidth, RectangleF circle, float startAngle, float sweepAngle);
        public abstract void DrawText(string text, NFontStyle font, bool bold, Color color, float x, float y, int align);

        public SizeF MeasureText(string text, NFontStyle font, bool bold)
        {
            using (Font f = CreateFont(font, bold))
                return measure.MeasureString(text, f);
        }

        protected static Font CreateFont(NFontStyle font, bool bold)
        {
            return new Font(font.Family, font.Size, bold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Point);
        }
    }

    internal class NGdiCanvas : NCanvas
    {
        private Graphics g;

        public NGdiCanvas(Graphics g)
        {
            this.g = g;
            measure = g;
        }

        public override void FillRectangle(Color color, RectangleF r)
        {
            using (SolidBrush brush = new SolidBrush(color))
                g.FillRectangle(brush, r);
        }

        public override void DrawRectangle(Color color, float width, RectangleF r)
        {
            using (Pen pen = new Pen(color, width))
                g.DrawRectangle(pen, r.X, r.Y, r.Width, r.Height);
        }

        public override void DrawLine(Color color, float width, PointF a, PointF b)
        {
            using (Pen pen = new Pen(color, width))
                g.DrawLine(pen, a, b);
        }

        public override void DrawBeziers(Color color, float width, PointF[] points)
        {
            using (Pen pen = new Pen(color, width))
                g.DrawBeziers(pen, points);
        }

        public override void FillPie(Color fill, Color border, float borderWidth, RectangleF circle, float startAngle, float sweepAngle)
        {
            using (SolidBrush brush = new SolidBrush(fill))
            using (Pen pen = new Pen(border, borderWidth))
            {
                g.FillPie(brush, circle.X, circle.Y, circle.Width, circle.Height, startAngle, sweepAngle);
                g.DrawPie(pen, circle.X, circle.Y, circle.Width, circle.Height, startAngle, sweepAngle);
            }
        }

        public override void DrawText(string text, NFontStyle font, bool bold, Color color, float x, float y, int align)
        {
            using (Font f = CreateFont(font, bold))
            using (SolidBrush brush = new SolidBrush(color))
            using (StringFormat format = new StringFormat())
            {
                format.Alignment = align == 0 ? StringAlignment.Near : align == 1 ? StringAlignment.Center : StringAlignment.Far;
                g.DrawString(text, f, brush, new PointF(x, y), format);
            }
        }
    }

    /// <summary>
    /// Writes the drawing as an SVG document; text is measured with System.Drawing.
    /// </summary>
    internal class NSvgCanvas : NCanvas, IDisposable
    {
        private Bitmap bitmap = new Bitmap(1, 1);
        private StringBuilder svg = new StringBuilder();
        private int width;
        private int height;

        public NSvgCanvas(int width, int height)
        {
            measure = Graphics.FromImage(bitmap);
            this.width = width;
            this.height = height;
        }

        public void Dispose()
        {
            measure.Dispose();
            bitmap.Dispose();
        }

        private static string F(double v)
        {
            return v.ToString("0.##", CultureInfo.InvariantCulture);
        }

        private static string Paint(string attribute, Color c)
        {
            return string.Format("{0}=\"rgb({1},{2},{3})\" {0}-opacity=\"{4}\"", attribute, c.R, c.G, c.B, F(c.A / 255.0));
        }

        public override void FillRectangle(Color color, RectangleF r)
        {
            svg.AppendFormat("<rect x=\"{0}\" y=\"{1}\" width=\"{2}\" height=\"{3}\" {4}/>\n", F(r.X), F(r.Y), F(r.Width), F(r.Height), Paint("fill", color));
        }

        public override void DrawRectangle(Color color, float width, RectangleF r)
        {
            svg.AppendFormat("<rect x=\"{0}\" y=\"{1}\" width=\"{2}\" height=\"{3}\" fill=\"none\" stroke-width=\"{4}\" {5}/>\n", F(r.X), F(r.Y), F(r.Width), F(r.Height), F(width), Paint("stroke", color));
        }

        public override void DrawLine(Color color, float width, PointF a, PointF b)
        {
            svg.AppendFormat("<line x1=\"{0}\" y1=\"{1}\" x2=\"{2}\" y2=\"{3}\" stroke-width=\"{4}\" {5}/>\n", F(a.X), F(a.Y), F(b.X), F(b.Y), F(width), Paint("stroke", color));
        }

        public override void DrawBeziers(Color color, float width, PointF[] points)
        {
            StringBuilder path = new StringBuilder("M" + F(points[0].X) + "," + F(points[0].Y) + " C");
            for (int i = 1; i < points.Length; i++)
                path.Append(" " + F(points[i].X) + "," + F(points[i].Y));
            svg.AppendFormat("<path d=\"{0}\" fill=\"none\" stroke-width=\"{1}\" {2}/>\n", path, F(width), Paint("stroke", color));
        }

        public override void FillPie(Color fill, Color border, float borderWidth, RectangleF circle, float startAngle, float sweepAngle)
        {
            float r = circle.Width / 2, cx = circle.X + r, cy = circle.Y + r;
            string paint = Paint("fill", fill) + " " + Paint("stroke", border) + " stroke-width=\"" + F(borderWidth) + "\"";
            if (sweepAngle >= 359.99f)
            {
                svg.AppendFormat("<circle cx=\"{0}\" cy=\"{1}\" r=\"{2}\" {3}/>\n", F(cx), F(cy), F(r), paint);
                return;
            }
            double a1 = startAngle * Math.PI / 180, a2 = (startAngle + sweepAngle) * Math.PI / 180;
            svg.AppendFormat("<path d=\"M{0},{1} L{2},{3} A{4},{4} 0 {5},1 {6},{7} Z\" {8}/>\n", F(cx), F(cy), F(cx + r * Math.Cos(a1)), F(cy + r * Math.Sin(a1)), F(r), sweepAngle > 180 ? 1 : 0, F(cx + r * Math.Cos(a2)), F(cy + r * Math.Sin(a2)), paint);
        }

        public override void DrawText(string text, NFontStyle font, bool bold, Color color, float x, float y, int align)
        {
            // SVG places text by its baseline, about one em below the top.
            svg.AppendFormat("<text x=\"{0}\" y=\"{1}\" font-family=\"{2}\" font-size=\"{3}pt\" font-weight=\"{4}\" text-anchor=\"{5}\" {6}>{7}</text>\n", F(x), F(y + font.Size * 96 / 72), SecurityElement.Escape(font.Family), F(font.Size), bold ? "bold" : "normal", align == 0 ? "start" : align == 1 ? "middle" : "end", Paint("fill", color), SecurityElement.Escape(text));
        }

        public override string ToString()
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"" + width + "\" height=\"" + height + "\">\n" + svg + "</svg>\n";
        }
    }
    #endregion
}
