/*
 * Holds one chart entry: a name and two numeric values, each with a text form.
 */
namespace SSWeb.HelperClasses.ChartRendering
{
    public class CChartData
    {
        public string name;
        public string value1Str;
        public string value2Str;
        public double value1;
        public double value2;

        public CChartData()
        {
        }
    }
}
