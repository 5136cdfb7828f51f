/*
 * Declares an empty class in the global namespace, with no members or behavior.
 */
using EvbeDex.Common;

public class SmarterStatsApplicationSettings {
}
