/*
 * Kinds of report an item can be; NotSet is the zero default.
 */
using EvbeDex.Common;

namespace SSWeb.Client {
    public enum ReportTypes {
        NotSet,
        ReportItem,
        Interactive,
        Favorite,
        Custom,
        Standard,
        Unknown
    }
}
