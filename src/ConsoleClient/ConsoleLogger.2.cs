using System;
using VelneLio.ApplicationResources;
using VelneLio.CommonRuntime.Logging;

namespace VelneLio.ConsoleClient
{
    public static class ConsoleLogger
    {
        #region Methods

        /// <summary>
        /// Moves the cursor to the previous row so the next write overwrites it; fails on the top
        /// row or redirected output, which is ignored.
        /// </summary>
        public static void GoOneLineUp()
        {
            try
            {
                Console.SetCursorPosition(0, Console.CursorTop - 1);
            }
            catch (Exception)
            {
                // nothing
            }
        }

        /// <summary>
        /// Placeholders are replaced first so console and central log get the same text.
        /// </summary>
        public static void Log(string p)
        {
            p = AppResInformation.ReplacePlaceholders(p);
            Console.WriteLine(p);
            LogCentral.Current.LogInfo(p);
        }

        public static void LogError(string p)
        {
            p = AppResInformation.ReplacePlaceholders(p);
            Console.Error.WriteLine(p);
            LogCentral.Current.LogError(p, null);
        }

        /// <summary>
        /// Only the message reaches the console; the full exception goes to the central log.
        /// </summary>
        public static void LogError(Exception x)
        {
            string message = AppResInformation.ReplacePlaceholders(x.Message);
            Console.Error.WriteLine(message);
            LogCentral.Current.LogError(message, x);
        }

        #endregion
    }
}
