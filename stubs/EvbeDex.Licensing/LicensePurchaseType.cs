// Stands in for EvbeDex.Licensing.LicensePurchaseType, the licensing library's purchase types, with
// the names the code uses.
namespace EvbeDex.Licensing
{
    /// <summary>
    /// How a licence was bought. None is a licence that decoded nothing. The code names a leased
    /// licence both Lease and Leased: they are one value.
    /// </summary>
    public enum LicensePurchaseType
    {
        None,
        MultiActivation,
        Lease,
        Leased = Lease
    }
}
