// Replacement for the framework's logging: one line a call on the console.
using System;

namespace IXVEVO.Omen.Core.Common.Extensions
{
    public static class LogExtensions
    {
        public static void LogInfo(this object source, string message)
        {
            Console.WriteLine($"INFO {source.GetType().Name} {message}");
        }

        public static void LogError(this object source, string message)
        {
            Console.WriteLine($"ERROR {source.GetType().Name} {message}");
        }
    }
}
