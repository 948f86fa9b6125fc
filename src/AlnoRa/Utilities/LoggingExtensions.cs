using BepInEx.Logging;

namespace AlnoRa.Utilities;

public static class LoggingExtensions
{
    /// <summary>
    /// Writes the message only in debug builds.
    /// </summary>
    public static void LogIfBuildDebug(ManualLogSource logger, string message)
    {
#if DEBUG
        logger.LogDebug(message);
#endif
    }
}
