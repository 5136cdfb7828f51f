/*
 * A vertical bar chart that runs the shared setup and then changes the lighting to ZDownFast and
 * widens the floor wall to 6. It also switches the x axis to manual labels with no fit modes, so
 * the labels FillChart adds are used as they are.
 */
using Nevron.GraphicsCore;
using System.Drawing;
using Nevron.Chart;

namespace SSWeb.HelperClasses.ChartRendering
{
    public class ChartVerticalBar : ChartBase
    {
        public ChartVerticalBar(bool is3D)
            : base(is3D)
        {

        }

        public override void SetupChartObject()
        {
            // The base setup runs first because it clears the series and sets the projection that
            // these settings build on.
            base.SetupChartObject();

            NChart chart = chartControl.Charts[0];
            chart.LightModel.SetPredefinedLightModel(PredefinedLightModel.ZDownFast);

            chart.BoundsMode = BoundsMode.Stretch;

            chart.Wall(ChartWallType.Left).Width = (float)0;
            chart.Wall(ChartWallType.Back).Width = (float)0;

            chart.Wall(ChartWallType.Floor).Width = (float)6;

            NStandardScaleConfigurator baseaxis = (NStandardScaleConfigurator)chart.Axis(StandardAxis.PrimaryX).ScaleConfigurator;
            baseaxis.AutoLabels = false;
            baseaxis.LabelStyle.TextStyle.FontStyle = new NFontStyle("Verdana", 8);

            // Ticks follow the Labels list filled by FillChart.
            baseaxis.MajorTickMode = MajorTickMode.ManualLabels;

            baseaxis.LabelFitModes = new Nevron.Chart.LabelFitMode[] { };
        }
    }
}
