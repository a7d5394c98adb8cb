// Plain stand-in for Autodesk's RCE broker library, which runs the Revit Conversion Engine.
using System;
using System.Collections.Generic;

namespace RceBrokerUtils
{
    public class RceBrokerException : Exception
    {
        public RceBrokerException(string message) : base(message)
        {
        }
    }

    public static class RceBroker
    {
        public static void Shutdown(bool force) => Console.WriteLine("RCE broker: shut down");
        public static void UnlockExecutable() => Console.WriteLine("RCE broker: executable unlocked");
    }

    public static class ADPUtils
    {
        public static Action<string, string, Dictionary<string, string>> ADPWrite;
        public static int InventorLocale;
    }
}
