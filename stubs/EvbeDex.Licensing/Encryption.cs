// Stands in for EvbeDex.Licensing.Encryption, the licensing library's check of data signed by the
// vendor. The vendor's key can't be had, so no signature verifies.
namespace EvbeDex.Licensing
{
    /// <summary>
    /// Checks signatures made by the vendor.
    /// </summary>
    public class Encryption
    {
        /// <summary>
        /// False for every signature.
        /// </summary>
        public static bool Verify(string data, string signature)
        {
            return false;
        }
    }
}
