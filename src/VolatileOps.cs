/*
 * Overwrites a char that held a secret. The barrier after the write keeps it from being moved
 * past later code.
 */
using System.Threading;

internal static class VolatileOps
{
    public static void VolatileCopy(ref char c)
    {
        c = '\0';
        Thread.MemoryBarrier();
    }
}
