namespace SSWeb.HelperClasses
{
    /// <summary>
    /// How a report is delivered: shown on the web, emailed as HTML or plain text, or exported as
    /// delimited text.
    /// </summary>
    public enum ReportDeliveryFormat { Web, EmailHtml, EmailPlainText, ExportCommaSeparated, ExportTabDelimited }
}
