// Stand-in for the Microsoft.AppCenter packages (not served here): Start does nothing; Crashes.TrackError prints the exception to stderr.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            Console.Error.WriteLine($"[crashes] {exception}");
            if (properties != null)
            {
                foreach (var pair in properties)
                    Console.Error.WriteLine($"[crashes]   {pair.Key} = {pair.Value}");
            }
        }
    }
}
