namespace EvbeDex.HyperControls
{
    /// <summary>
    /// Types of grid columns
    /// </summary>
    public enum SuperHyperColumnType
    {
        Text
    }
}
