using System;

namespace Sollano.Framework.Core
{
    /// <summary>
    /// Writes one line to the console for each message, with its level.
    /// </summary>
    public static class LogManager
    {
        public static void Verbose(string message)
        {
            Write("Verbose", message);
        }

        public static void Warning(string message)
        {
            Write("Warning", message);
        }

        public static void Exception(Exception exception)
        {
            Write("Exception", exception.GetType().Name + ": " + exception.Message);
        }

        private static void Write(string level, string message)
        {
            Console.WriteLine("[{0}] {1}", level, message);
        }
    }
}
