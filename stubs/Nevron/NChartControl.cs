// Stand-in for the Nevron chart library's web chart control (namespace Nevron.Chart.WebForm), as
// SSWeb HelperClasses/ChartRendering/ChartBase.cs calls it: a new control holds one chart and one
// legend, and its ImageExporter saves the chart as a GIF, JPEG, PNG or gzip-compressed SVG file.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Web.UI.WebControls;
using Nevron.GraphicsCore;

namespace Nevron.Chart.WebForm
{
    public class NSettings
    {
        public RenderDevice RenderDevice;
        public bool EnableJittering;
        public ShapeRenderingMode ShapeRenderingMode;
    }

    public class NBackgroundStyle
    {
        public NFillStyle FillStyle = new NColorFillStyle(Color.White);
        public NStandardFrameStyle FrameStyle = new NStandardFrameStyle();
    }

    /// <summary>
    /// A chart control; Charts[0] and Legends[0] exist from the start, the chart shown on the legend.
    /// </summary>
    public class NChartControl : WebControl
    {
        public NSettings Settings = new NSettings();
        public NBackgroundStyle BackgroundStyle = new NBackgroundStyle();
        public List<NChart> Charts = new List<NChart>();
        public List<NLegend> Legends = new List<NLegend>();
        public NImageExporter ImageExporter;

        public NChartControl()
        {
            Legends.Add(new NLegend());
            Charts.Add(new NChart());
            Charts[0].DisplayOnLegend = Legends[0];
            ImageExporter = new NImageExporter(this);
        }
    }

    /// <summary>
    /// Saves the control's charts and legends as an image file.
    /// </summary>
    public class NImageExporter
    {
        private NChartControl control;

        internal NImageExporter(NChartControl control)
        {
            this.control = control;
        }

        /// <summary>
        /// Draws the charts at the given size in pixels and writes the file in the given format.
        /// </summary>
        public void SaveToFile(string fileName, NSize size, NResolution resolution, NImageFormat format)
        {
            if (format is NSvgImageFormat)
            {
                using (NSvgCanvas svg = new NSvgCanvas(size.Width, size.Height))
                using (FileStream file = File.Create(fileName))
                using (GZipStream zip = new GZipStream(file, CompressionMode.Compress))
                {
                    new NChartPainter(control, svg, size.Width, size.Height).Paint();
                    byte[] bytes = Encoding.UTF8.GetBytes(svg.ToString());
                    zip.Write(bytes, 0, bytes.Length);
                }
                return;
            }
            using (Bitmap bitmap = new Bitmap(size.Width, size.Height))
            {
                bitmap.SetResolution(resolution.Dpi, resolution.Dpi);
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.SmoothingMode = SmoothingMode.AntiAlias;
                    graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
                    new NChartPainter(control, new NGdiCanvas(graphics), size.Width, size.Height).Paint();
                }
                using (FileStream file = File.Create(fileName))
                    bitmap.Save(file, format.Format);
            }
        }
    }
}
