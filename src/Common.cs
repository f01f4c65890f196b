/*
 * Holds the exception thrown when a camera call is refused, and a debug helper that formats its
 * arguments and writes the text through Trace.
 */
using System;
using System.Diagnostics;

namespace Mars.Common
{
    class CamException : Exception
    {
        public CamException(string message)
            : base(message)
        {

        }
    }
}

namespace Mars.Common.Logging
{
    static class Log
    {
        public static void DebugFormat(string format, params object[] args)
        {
            Trace.WriteLine(string.Format(format, args));
        }
    }
}
