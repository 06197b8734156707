/*
 * Stand-in for the loader of the program's hidden method bodies, which are not part of this build.
 * It has no code to give and runs none: the proxy answers false or null and logs one warning
 * naming the key it was asked for.
 */
using System.IO;
using log4net;

public static class ResourceLoader
{
    public static Stream GetResourceStream()
    {
        return Stream.Null;
    }

    public static Proxy CreateProxy()
    {
        return new Proxy();
    }

    public sealed class Proxy
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ResourceLoader));

        public object bww(Stream code, string key, params object[] args)
        {
            Log.Warn("Hidden method body not available: " + key);
            return false;
        }

        public object Invoke(Stream code, string key, object[] args)
        {
            Log.Warn("Hidden method body not available: " + key);
            return null;
        }

        public void fba(Stream code, string key, params object[] args)
        {
            Log.Warn("Hidden method body not available: " + key);
        }
    }
}
