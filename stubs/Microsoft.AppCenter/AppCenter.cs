// Stands in for the NuGet packages Microsoft.AppCenter, .Analytics, .Crashes and .Push (one assembly).
// AppCenter.Start only starts: it records the secret and the services; nothing is sent anywhere.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        static readonly List<Type> started = new List<Type>();
        public static bool Configured { get; private set; }
        public static string AppSecret { get; private set; }
        public static IReadOnlyList<Type> StartedServices => started;

        public static void Start(string appSecret, params Type[] services)
        {
            AppSecret = appSecret;
            Configured = true;
            foreach (var s in services ?? new Type[0])
                if (s != null && !started.Contains(s)) started.Add(s);
        }

        public static void Start(params Type[] services) => Start(AppSecret, services);
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics { }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes { }
}

namespace Microsoft.AppCenter.Push
{
    public static class Push { }
}
