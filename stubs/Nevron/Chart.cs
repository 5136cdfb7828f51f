// Stand-in for the Nevron chart library's chart object model (namespace Nevron.Chart): charts,
// axes, scales, series, data points and legends, as the chart classes of SSWeb
// (HelperClasses/ChartRendering) call them. Settings that only style the chart keep their value;
// the data, labels, colours and names are drawn by NChartPainter.
using System.Collections.Generic;
using System.Drawing;
using Nevron.GraphicsCore;

namespace Nevron.Chart
{
    #region Enums
    public enum RenderDevice { GDIPlus, OpenGL, Software }
    public enum ShapeRenderingMode { AntiAlias }
    public enum PredefinedLegendStyle { DropShadowDownRight }
    public enum ChartWallType { Left, Back, Floor }
    public enum PredefinedLightModel { None, ZDownFast, SoftTop, Light3 }
    public enum StandardAxis { PrimaryX, PrimaryY, Depth }
    public enum PredefinedProjection { Orthogonal, PlainElevatedOrthogonal, Perspective3D, PerspectiveRight3D, PerspectiveTop3D, PerspectiveHamletLeft3D, Projection3 }
    public enum ProjectionType { TwoDimensional, ThreeDimensional }
    public enum BoundsMode { Stretch, Fit }
    public enum PredefinedTextLayout { Default, Orientation0 }
    public enum SeriesType { Bar, SmoothLine, Pie }
    public enum MultiBarMode { Series, Clustered }
    public enum MajorTickMode { ManualLabels, CustomStep }
    public enum LabelFitMode { }
    public enum PointShape { Square }
    public enum PieLabelMode { Values, None }
    public enum PieStyle { Pie2D }
    public enum SeriesLegendMode { Series, DataPoints }
    #endregion

    #region Chart
    public class NLightModel
    {
        public bool EnableLighting;
        public Color GlobalAmbientLight;
        private PredefinedLightModel model;

        /// <summary>
        /// Only records the preset, and nothing in this stub reads it back, whereas Nevron's call
        /// sets up the lighting of the preset.
        /// </summary>
        public void SetPredefinedLightModel(PredefinedLightModel model)
        {
            this.model = model;
        }
    }

    public class NWall
    {
        public float Width;
    }

    public class NProjection
    {
        public float Elevation;
        public float Rotation;
        private PredefinedProjection projection;

        /// <summary>
        /// Only records the preset, which Type reads back; Elevation and Rotation keep whatever was
        /// set on them, whereas Nevron's call also applies the preset's angles.
        /// </summary>
        public void SetPredefinedProjection(PredefinedProjection projection)
        {
            this.projection = projection;
        }

        /// <summary>
        /// Only the orthogonal projection is flat.
        /// </summary>
        public ProjectionType Type
        {
            get { return projection == PredefinedProjection.Orthogonal ? ProjectionType.TwoDimensional : ProjectionType.ThreeDimensional; }
        }
    }

    public class NSeriesCollection : List<NSeries>
    {
        /// <summary>
        /// Adds a new, empty series of the type asked for and returns it.
        /// </summary>
        public NSeries Add(SeriesType type)
        {
            NSeries series;
            if (type == SeriesType.Bar)
                series = new NBarSeries();
            else if (type == SeriesType.SmoothLine)
                series = new NSmoothLineSeries();
            else
                series = new NPieSeries();
            Add(series);
            return series;
        }
    }

    /// <summary>
    /// A chart with a category x axis and a value y axis, placed by Bounds.
    /// </summary>
    public class NChart
    {
        public NLightModel LightModel = new NLightModel();
        public NProjection Projection = new NProjection();
        public NSeriesCollection Series = new NSeriesCollection();
        public NRectangleF Bounds = new NRectangleF(10, 10, 80, 80);
        public BoundsMode BoundsMode;
        public float Depth;
        public NLegend DisplayOnLegend;
        private Dictionary<ChartWallType, NWall> walls = new Dictionary<ChartWallType, NWall>();
        private Dictionary<StandardAxis, NAxis> axes = new Dictionary<StandardAxis, NAxis>();

        public NChart()
        {
            axes[StandardAxis.PrimaryX] = new NAxis(new NStandardScaleConfigurator());
            axes[StandardAxis.PrimaryY] = new NAxis(new NNumericScaleConfigurator());
            axes[StandardAxis.Depth] = new NAxis(new NStandardScaleConfigurator());
        }

        public NWall Wall(ChartWallType type)
        {
            if (!walls.ContainsKey(type))
                walls[type] = new NWall();
            return walls[type];
        }

        public NAxis Axis(StandardAxis axis)
        {
            return axes[axis];
        }
    }

    /// <summary>
    /// A pie chart, placed by Location and Size in percent of the control.
    /// </summary>
    public class NPieChart : NChart
    {
        public NPointL Location = new NPointL(new NLength(10, NRelativeUnit.ParentPercentage), new NLength(10, NRelativeUnit.ParentPercentage));
        public NSizeL Size = new NSizeL(new NLength(80, NRelativeUnit.ParentPercentage), new NLength(80, NRelativeUnit.ParentPercentage));
    }
    #endregion

    #region Axes
    public class NAxis
    {
        public bool Visible = true;
        private NStandardScaleConfigurator scaleConfigurator;
        private PredefinedTextLayout textLayout;

        internal NAxis(NStandardScaleConfigurator scaleConfigurator)
        {
            this.scaleConfigurator = scaleConfigurator;
        }

        public NStandardScaleConfigurator ScaleConfigurator
        {
            get { return scaleConfigurator; }
        }

        public void SetPredefinedTextLayout(PredefinedTextLayout layout)
        {
            textLayout = layout;
        }
    }

    public class NScaleGridStyle
    {
        private Dictionary<ChartWallType, bool> showAtWall = new Dictionary<ChartWallType, bool>();

        public void SetShowAtWall(ChartWallType wall, bool show)
        {
            showAtWall[wall] = show;
        }
    }

    public class NLabelStyle
    {
        public NTextStyle TextStyle = new NTextStyle();
    }

    /// <summary>
    /// The scale of the x axis; its Labels name the categories in order.
    /// </summary>
    public class NStandardScaleConfigurator
    {
        public NScaleGridStyle MajorGridStyle = new NScaleGridStyle();
        public NLabelStyle LabelStyle = new NLabelStyle();
        public bool AutoLabels = true;
        public MajorTickMode MajorTickMode;
        public LabelFitMode[] LabelFitModes = new LabelFitMode[0];
        public List<string> Labels = new List<string>();
    }

    /// <summary>
    /// The scale of the y axis.
    /// </summary>
    public class NNumericScaleConfigurator : NStandardScaleConfigurator
    {
        public bool UseOrigin;
        public double Origin;
    }
    #endregion

    #region Series
    public class NDataPoint
    {
        internal double Value;
        internal string Label;
        internal NFillStyle FillStyle;
        internal NStrokeStyle StrokeStyle;

        public NDataPoint(double value, string label) : this(value, label, null, null) { }

        public NDataPoint(double value, string label, NFillStyle fillStyle) : this(value, label, fillStyle, null) { }

        public NDataPoint(double value, string label, NFillStyle fillStyle, NStrokeStyle strokeStyle)
        {
            Value = value;
            Label = label;
            FillStyle = fillStyle;
            StrokeStyle = strokeStyle;
        }
    }

    public class NDataLabelStyle
    {
        public bool Visible = true;
        public string Format = "";
        public NLength ArrowLength;
        public NLength ArrowPointerLength;
    }

    public class NSeriesLegend
    {
        public NTextStyle TextStyle = new NTextStyle();
        public SeriesLegendMode Mode;
        public string Format = "<label>";
    }

    public abstract class NSeries
    {
        public string Name = "";
        public NDataLabelStyle DataLabelStyle = new NDataLabelStyle();
        public NSeriesLegend Legend = new NSeriesLegend();
        public NStrokeStyle BorderStyle = new NStrokeStyle();
        public NFillStyle FillStyle;
        internal List<NDataPoint> Points = new List<NDataPoint>();

        public void AddDataPoint(NDataPoint point)
        {
            Points.Add(point);
        }
    }

    public class NBarSeries : NSeries
    {
        public MultiBarMode MultiBarMode;
    }

    public class NMarkerStyle
    {
        public NFillStyle FillStyle;
        public NStrokeStyle BorderStyle = new NStrokeStyle();
        public NLength Depth;
        public NLength Width = new NLength(2);
        public NLength Height = new NLength(2);
        public PointShape PointShape;
        public bool Visible;
    }

    public class NSmoothLineSeries : NSeries
    {
        public NMarkerStyle MarkerStyle = new NMarkerStyle();
    }

    public class NPieSeries : NSeries
    {
        public PieLabelMode LabelMode;
        public PieStyle PieStyle;
        public float PieEdgePercent;
    }
    #endregion

    #region Legend
    public class NLegendHeader
    {
        public string Text = "";
        public NTextStyle TextStyle = new NTextStyle();
    }

    /// <summary>
    /// A legend listing the series (or data points) of the charts displayed on it.
    /// </summary>
    public class NLegend
    {
        public NFillStyle FillStyle = new NColorFillStyle(Color.White);
        public bool UseAutomaticSize = true;
        public NLegendHeader Header = new NLegendHeader();
        private PredefinedLegendStyle style;

        /// <summary>
        /// Only records the style, and nothing in this stub reads it back, whereas Nevron's call
        /// restyles the legend.
        /// </summary>
        public void SetPredefinedLegendStyle(PredefinedLegendStyle style)
        {
            this.style = style;
        }
    }
    #endregion
}
