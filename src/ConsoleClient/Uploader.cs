/*
 * Runs one upload from the command line:
 *
 *   VelneLio.ConsoleClient.exe <file> -url:<server address> [-rest] [-apikey:<key>]
 *       [-apisecret:<secret>] [-to:<addresses>] [-subject:<text>] [-body:<text>]
 *
 * -rest uploads over REST with -url as the REST base address; without it, over SOAP with -url as
 * the web service address. Wrong arguments are reported and give 1 before any request; a
 * successful upload prints the download link and gives 0; a failing upload throws.
 */
namespace VelneLio.ConsoleClient
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    using VelneLio.ClientLib;
    using VelneLio.ClientLib.Implementations;
    using VelneLio.CommonRuntime.Logging;
    using VelneLio.CommonRuntime.Translation;

    /// <summary>
    /// Parses the arguments, checks them, builds one VelneLioInformation and runs a single
    /// synchronous upload through the client that -rest picks.
    /// </summary>
    public sealed class Uploader
    {
        private const string Usage =
            "Usage: VelneLio.ConsoleClient.exe <file> -url:<server address> [-rest] [-apikey:<key>] " +
            "[-apisecret:<secret>] [-to:<addresses>] [-subject:<text>] [-body:<text>]";

        public int Process(string[] args)
        {
            var parameters = parse(args);
            string filePath = null;
            // Every item that is not a switch overwrites filePath, so the last one wins: "a.txt
            // b.txt" uploads b.txt and drops a.txt without a message.
            foreach (var parameter in parameters)
            {
                if (!parameter.IsSwitch)
                {
                    filePath = parameter.Value;
                }
            }

            string url = getValue(parameters, "url");
            // A switch written without a colon, such as a bare "-url", has a null value and counts
            // as missing; when both are missing, only the file is reported.
            if (string.IsNullOrEmpty(filePath) || string.IsNullOrEmpty(url))
            {
                ConsoleLogger.LogError((string.IsNullOrEmpty(filePath) ? "No file to upload is given." : "No server address (-url) is given.") +
                    Environment.NewLine + Usage);
                return 1;
            }

            string[] receivers = StringHelper.SplitEMailAddresses(getValue(parameters, "to"), false);
            // The first invalid address stops the run with 1, so no request is sent with a bad
            // receiver.
            foreach (string receiver in receivers)
            {
                if (!StringHelper.IsValidEMailAddress(receiver))
                {
                    ConsoleLogger.LogError(string.Format("The e-mail address '{0}' is not valid.", receiver));
                    return 1;
                }
            }

            // Only the presence of -rest matters and its value is ignored, so "-rest:no" still
            // selects REST.
            bool isRest = getParameter(parameters, "rest") != null;
            var information = new VelneLioInformation
            {
                ClientFilePath = filePath,
                Culture = LanguageHelper.CreateSpecificCulture(CultureInfo.CurrentCulture.Name),
                ApiKey = getValue(parameters, "apikey"),
                ApiSecret = getValue(parameters, "apisecret"),
                EMailReceiverAddresses = receivers,
                EMailSubject = getValue(parameters, "subject"),
                EMailBody = getValue(parameters, "body")
            };
            if (isRest)
            {
                information.ServerRestBaseUri = url;
            }
            else
            {
                // new Uri throws UriFormatException on a malformed address; this happens after the
                // argument checks, so such an address does not give 1.
                information.ServerWebServiceUri = new Uri(url);
            }

            IVelneLioClient client = isRest ? (IVelneLioClient)new VelneLioRestClientFast() : new VelneLioSoapClient();
            // Client log texts go to the central log as info entries, so they reach the Trace
            // listeners and not the console.
            client.WantLog += (sender, e) => LogCentral.Current.LogInfo(e.Text);
            bool progressShown = false;
            client.TransferFileProgressChanged += (sender, e) =>
            {
                // From the second report on, the cursor first goes one line up, so each percentage
                // overwrites the last one instead of adding a line.
                if (progressShown)
                {
                    ConsoleLogger.GoOneLineUp();
                }
                Console.WriteLine("Uploading... {0}%", e.ProgressPercentage);
                progressShown = true;
            };

            ConsoleLogger.Log(string.Format("Uploading '{0}' to {1}.", filePath, url));
            VelneLioResult result = client.TransferFile(information);
            ConsoleLogger.Log(string.Format("Download link: {0}", result.DownloadUrl));
            ConsoleLogger.Log(string.Format("Valid until: {0}", result.DownloadUrlValidUntil));
            return 0;
        }

        /// <summary>
        /// An item that starts with '-' is a switch, "-name" or "-name:value"; any other item is the
        /// file to upload.
        /// </summary>
        private static List<CommandLineParameter> parse(string[] args)
        {
            var parameters = new List<CommandLineParameter>();
            // A null array is treated as empty.
            foreach (string arg in args ?? new string[0])
            {
                if (arg.StartsWith("-"))
                {
                    int colon = arg.IndexOf(':');
                    parameters.Add(new CommandLineParameter
                    {
                        IsSwitch = true,
                        Name = colon < 0 ? arg.Substring(1) : arg.Substring(1, colon - 1),
                        Value = colon < 0 ? null : arg.Substring(colon + 1)
                    });
                }
                else
                {
                    parameters.Add(new CommandLineParameter { Value = arg });
                }
            }
            return parameters;
        }

        private static CommandLineParameter getParameter(List<CommandLineParameter> parameters, string name)
        {
            // Names match without regard to case, and a repeated switch yields its first
            // occurrence: "-url:a -URL:b" uses a.
            return parameters.Find(p => p.IsSwitch && string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        private static string getValue(List<CommandLineParameter> parameters, string name)
        {
            // Null both when the switch is absent and when it has no colon.
            return getParameter(parameters, name)?.Value;
        }
    }
}
