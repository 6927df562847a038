using System.Diagnostics;

internal static class Clock
{
    public static long GetTimestamp()
    {
        return Stopwatch.GetTimestamp();
    }
}
