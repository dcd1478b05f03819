/*
 * Writes messages to the console and the central log together, after placeholders in the text are
 * replaced; informational messages go to standard output, errors to standard error.
 */
namespace VelneLio.ConsoleClient
{
    using System;

    using VelneLio.ApplicationResources;
    using VelneLio.CommonRuntime.Logging;

    public static class ConsoleLogger
    {
        public static void GoOneLineUp()
        {
            try
            {
                // On the top row CursorTop - 1 is -1, which the console rejects; the catch
                // swallows that, so callers never see a failure.
                Console.SetCursorPosition(0, Console.CursorTop - 1);
            }
            catch (Exception)
            {
                // dirty hack because console seems to crash sometimes. sigh.
            }
        }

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
        /// Only the exception's own message reaches the console, while the central log also
        /// receives the exception itself.
        /// </summary>
        public static void LogError(Exception x)
        {
            string message = AppResInformation.ReplacePlaceholders(x.Message);
            Console.Error.WriteLine(message);
            LogCentral.Current.LogError(message, x);
        }
    }
}
