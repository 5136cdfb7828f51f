namespace EvbeDex.Web.Controls
{
    /// <summary>
    /// Provides information to determine if a recurrent pop up should show.
    /// </summary>
    public interface IHideDeleteBoxProvider
    {
        /// <summary>
        /// Checks to see if a recurring pop up should show.
        /// </summary>
        /// <param name="key">The key to lookup.</param>
        /// <returns>True to show the pop up again, and false otherwise.</returns>
        bool ShouldShowDialog(string key);
    }
}
