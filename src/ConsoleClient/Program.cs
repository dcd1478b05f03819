/*
 * Sets up the process and runs the upload: every DLL beside the executable is loaded up front into
 * a name-keyed table that answers later assembly resolve requests, TLS 1.0 to 1.2 are enabled, and
 * the upload's exit code is returned. Any exception from the upload, with each inner exception in
 * turn, is reported and yields -1.
 */
namespace VelneLio.ConsoleClient
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Reflection;
    using System.Security.Cryptography.X509Certificates;

    using VelneLio.CommonRuntime.Logging;

    public sealed class Program
    {
        /// <summary>
        /// Short assembly name to assembly; filled once in Main before the resolve handlers are
        /// attached.
        /// </summary>
        private static readonly IDictionary<string, Assembly> _additional = new Dictionary<string, Assembly>();

        [STAThread]
        private static int Main(string[] args)
        {
            // subscribe to assembly resolving happenings
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            var dlls = Directory.GetFiles(
                Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location ?? string.Empty) ?? Environment.CurrentDirectory,
                "*.dll");
            foreach (var dll in dlls)
            {
                var asm = Assembly.LoadFile(dll);
                // Add throws on a duplicate short name, and since this runs before the try block,
                // that exception goes to the unhandled-exception handler, not the -1 path.
                _additional.Add(asm.GetName().Name, asm);
            }
            AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += CurrentDomain_ResolveAssembly;
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_ResolveAssembly;

            LogCentral.Current.LogInfo("Application started.");
            try
            {
                // Enable TLS support.
                System.Net.ServicePointManager.SecurityProtocol =
                    SecurityProtocolType.Tls | SecurityProtocolType.Tls11 |
                    SecurityProtocolType.Tls12;

                Uploader uploader = new Uploader();
                return uploader.Process(args);
            }
            catch (Exception x)
            {
                LogCentral.Current.LogError("", x);

                Exception e = x;
                while (e != null)
                {
                    // oh this is so incredibly bad/wrong. Nevertheless, we want to catch every exception here, log it, then exit the application.
                    ConsoleLogger.LogError(e);
                    e = e.InnerException;
                }

                return -1;
            }
            finally
            {
                LogCentral.Current.LogInfo("Application terminated.");
            }
        }

        private static Assembly CurrentDomain_ResolveAssembly(object sender, ResolveEventArgs e)
        {
            var commaIndex = e.Name.IndexOf(',');
            var shortName = commaIndex < 0 ? e.Name : e.Name.Substring(0, commaIndex);
            Assembly asm;
            // For an unknown name asm stays null, telling the runtime this handler cannot supply
            // the assembly.
            _additional.TryGetValue(shortName, out asm);
            return asm;
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception exception = (Exception)e.ExceptionObject;
            LogCentral.Current.LogError("Unhandled exception occurred.", exception);
            ConsoleLogger.LogError("Error: " + exception.Message); // just for debugging...
        }
    }
}
