// Stand-in for the Nevron chart library's graphics primitives (namespace Nevron.GraphicsCore):
// sizes, lengths, fill/stroke/text styles and image formats, as the chart classes of SSWeb
// (HelperClasses/ChartRendering) and ReportRenderItem call them.
using System.Drawing;
using System.Drawing.Imaging;

namespace Nevron.GraphicsCore
{
    public enum NGraphicsUnit { Point, Pixel }
    public enum NRelativeUnit { ParentPercentage }
    public enum GradientStyle { Horizontal, DiagonalUp }
    public enum GradientVariant { Variant1 }
    public enum LinePattern { Solid }

    /// <summary>
    /// A size in pixels.
    /// </summary>
    public struct NSize
    {
        public int Width;
        public int Height;

        public NSize(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }

    /// <summary>
    /// A length in points (the default), pixels or percent of the parent.
    /// </summary>
    public struct NLength
    {
        public float Value;
        private NGraphicsUnit unit;
        private bool relative;

        public NLength(float value) : this(value, NGraphicsUnit.Point) { }

        public NLength(float value, NGraphicsUnit unit)
        {
            Value = value;
            this.unit = unit;
            relative = false;
        }

        public NLength(float value, NRelativeUnit unit)
        {
            Value = value;
            this.unit = NGraphicsUnit.Pixel;
            relative = true;
        }

        /// <summary>
        /// The length in pixels, a relative length taken of the parent's length.
        /// </summary>
        internal float ToPixels(float parent)
        {
            if (relative)
                return Value * parent / 100f;
            return unit == NGraphicsUnit.Pixel ? Value : Value * 96f / 72f;
        }
    }

    public struct NPointL
    {
        public NLength X;
        public NLength Y;

        public NPointL(NLength x, NLength y)
        {
            X = x;
            Y = y;
        }
    }

    public struct NSizeL
    {
        public NLength Width;
        public NLength Height;

        public NSizeL(NLength width, NLength height)
        {
            Width = width;
            Height = height;
        }
    }

    /// <summary>
    /// A rectangle, in percent of the control where the chart bounds use it.
    /// </summary>
    public struct NRectangleF
    {
        public float X, Y, Width, Height;

        public NRectangleF(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }

    /// <summary>
    /// The resolution of an exported image.
    /// </summary>
    public class NResolution
    {
        public static readonly NResolution ScreenResolution = new NResolution(96f);
        internal float Dpi;

        private NResolution(float dpi)
        {
            Dpi = dpi;
        }
    }

    public class NFontStyle
    {
        internal string Family;
        internal float Size;

        public NFontStyle(string family, float size)
        {
            Family = family;
            Size = size;
        }
    }

    public class NTextStyle
    {
        public NFontStyle FontStyle = new NFontStyle("Verdana", 8);
    }

    /// <summary>
    /// A fill; it is drawn in its (first) colour.
    /// </summary>
    public abstract class NFillStyle
    {
        internal Color Color;

        public void SetTransparencyPercent(float percent)
        {
            Color = Color.FromArgb((int)(255 * (100 - percent) / 100), Color);
        }
    }

    public class NColorFillStyle : NFillStyle
    {
        public NColorFillStyle(Color color)
        {
            Color = color;
        }
    }

    public class NGradientFillStyle : NFillStyle
    {
        public NGradientFillStyle(GradientStyle style, GradientVariant variant, Color beginColor, Color endColor)
        {
            Color = beginColor;
        }
    }

    public class NStrokeStyle
    {
        public Color Color = Color.Black;
        public NLength Width = new NLength(1, NGraphicsUnit.Pixel);
        public LinePattern Pattern;

        internal NStrokeStyle() { }

        public NStrokeStyle(Color color)
        {
            Color = color;
        }
    }

    public class NStandardFrameStyle
    {
        public NLength InnerBorderWidth;
        public NLength OuterBorderWidth;
    }

    /// <summary>
    /// An image file format; the raster ones name their System.Drawing format.
    /// </summary>
    public abstract class NImageFormat
    {
        internal abstract ImageFormat Format { get; }
    }

    public class NGifImageFormat : NImageFormat
    {
        internal override ImageFormat Format { get { return ImageFormat.Gif; } }
    }

    public class NJpegImageFormat : NImageFormat
    {
        internal override ImageFormat Format { get { return ImageFormat.Jpeg; } }
    }

    public class NPngImageFormat : NImageFormat
    {
        internal override ImageFormat Format { get { return ImageFormat.Png; } }
    }

    /// <summary>
    /// SVG, written gzip-compressed (the chart classes name the file .svgz).
    /// </summary>
    public class NSvgImageFormat : NImageFormat
    {
        internal override ImageFormat Format { get { return null; } }
    }
}
