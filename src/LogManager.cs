using System;

namespace MinnanoMeishi
{
    /// <summary>
    /// Writes exceptions that callers swallow to the debug log.
    /// </summary>
    public static class LogManager
    {
        public static void WriteMsg(Exception ex)
        {
            System.Diagnostics.Debug.WriteLine(ex);
        }
    }
}
