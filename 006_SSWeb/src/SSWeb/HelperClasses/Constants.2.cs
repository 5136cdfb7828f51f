namespace SSWeb.HelperClasses
{
}
