namespace EvbeDex.HyperControls
{
    public delegate SuperHyperGrid GetGridDelegate(SuperHyperGrid HG, bool IsCallback, string sessionKey);
    /// <summary>
    /// Virtual method to retrieve data for the grid
    /// </summary>
    /// <param name="virtualCount">Total number of items in entire list, for scrolling purposes.</param>
	public delegate object GetDataDelegate(out int virtualCount, out uint lastUid, string sessionKey, int startRow, int endRow);
    /// <summary>
    /// Method to retrieve a full range of uids within the provided range/filtering
    /// </summary>
    public delegate System.Collections.Generic.List<string> GetUidsDelegate(string start, string end, bool all);
}
