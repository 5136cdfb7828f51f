/*
 * Licensed functionality tiers, numbered from 1, so 0 names no tier.
 */
namespace SSWeb.HelperClasses.Licensing
{
    public enum FunctionalityKeyType { Professional = 1, Enterprise = 2 }
}
