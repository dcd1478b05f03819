using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Reflection;
using VelneLio.CommonRuntime.Logging;

namespace VelneLio.ConsoleClient
{
    public sealed class Program
    {
        #region Constants and Fields

        private static readonly IDictionary<string, Assembly> _additional = new Dictionary<string, Assembly>();

        #endregion

        #region Methods

        [STAThread]
        private static int Main(string[] args)
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            // Falls back to the working directory when no entry assembly location is known.
            var a = Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location ?? String.Empty) ?? Environment.CurrentDirectory;
            var files = Directory.GetFiles(a, "*.dll");
            foreach (var s in files)
            {
                var loadFile = Assembly.LoadFile(s);
                // Add throws if two files share an assembly name, stopping startup before the try
                // block.
                _additional.Add(loadFile.GetName().Name, loadFile);
            }

            // Both handlers must be registered before any code needing these libraries is
            // resolved, since the upload types live in them.
            AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += CurrentDomain_ResolveAssembly;
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_ResolveAssembly;
            LogCentral.Current.LogInfo("Application started.");
            var retCode = 0;
            try
            {
                // Only TLS 1.2 is offered, replacing the framework's default protocol set.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var p = new Uploader();
                retCode = p.Process(args);
            }
            catch (Exception x)
            {
                LogCentral.Current.LogError("", x);
                // Each inner exception is printed so the root cause reaches the console.
                while (x != null)
                {
                    ConsoleLogger.LogError(x);
                    x = x.InnerException;
                }
                retCode = -1;
            }
            finally
            {
                LogCentral.Current.LogInfo("Application terminated.");
            }
            return retCode;
        }

        private static Assembly CurrentDomain_ResolveAssembly(object sender, ResolveEventArgs e)
        {
            // Strips version and culture, so any requested version maps to the loaded file.
            var comma = e.Name.IndexOf(',');
            var name = comma < 0 ? e.Name : e.Name.Substring(0, comma);
            _additional.TryGetValue(name, out var result);
            return result;
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The cast throws if a non-exception object was thrown.
            var x = (Exception) e.ExceptionObject;
            LogCentral.Current.LogError("Unhandled exception occurred.", x);
            ConsoleLogger.LogError("Error: " + x.Message);
        }

        #endregion
    }
}
