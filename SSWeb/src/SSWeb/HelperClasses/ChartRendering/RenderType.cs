namespace SSWeb.HelperClasses.ChartRendering
{
    /// <summary>
    /// The image formats a chart can be rendered to.
    /// </summary>
    public enum RenderType { Jpeg, Gif, Png, Svg }

}
