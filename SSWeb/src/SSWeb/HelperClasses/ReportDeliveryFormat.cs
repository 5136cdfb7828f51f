namespace SSWeb.HelperClasses
{
    /// <summary>
    /// How a report is delivered: shown on the web, emailed as HTML or plain text, or exported as
    /// delimited text. InteractiveHTML, PageHtml and WebPage are other names the renderers use for
    /// the web page delivery.
    /// </summary>
    public enum ReportDeliveryFormat { Web, EmailHtml, EmailPlainText, ExportCommaSeparated, ExportTabDelimited, InteractiveHTML = Web, PageHtml = Web, WebPage = Web }
}
