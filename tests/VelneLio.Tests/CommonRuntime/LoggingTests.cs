/*
 * Checks both outputs of LogCentral: the text written to the Trace listeners and the LogType
 * carried by the Log event. Run attaches a capturing listener and a Log handler around one action
 * and detaches both in finally. This keeps a failed test from leaving them on the static
 * Trace.Listeners collection or on LogCentral.Current.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using VelneLio.CommonRuntime.Logging;
using Xunit;

namespace VelneLio.Tests.CommonRuntime;

public class LoggingTests
{
    private sealed class Capture : TraceListener
    {
        private readonly StringBuilder _text = new StringBuilder();
        /// <summary>
        /// Every access locks the builder, so writes arriving on any thread cannot interleave with
        /// the read.
        /// </summary>
        public string Text { get { lock (_text) return _text.ToString(); } }
        public override void Write(string m) { lock (_text) _text.Append(m); }
        public override void WriteLine(string m) { lock (_text) _text.AppendLine(m); }
    }

    private static string Run(Action action, List<LogType> types)
    {
        var capture = new Capture();
        EventHandler<LogCentralLogEventArgs> onLog = (s, e) => types.Add(e.Type);
        Trace.Listeners.Add(capture);
        LogCentral.Current.Log += onLog;
        try
        {
            action();
            return capture.Text;
        }
        finally
        {
            LogCentral.Current.Log -= onLog;
            Trace.Listeners.Remove(capture);
        }
    }

    [Fact]
    public void LogInfo_TracesMessageAndRaisesInfo()
    {
        var types = new List<LogType>();
        var text = Run(() => LogCentral.Current.LogInfo("info-" + Guid.NewGuid()), types);
        // The GUID makes the message unique, so output from other code cannot satisfy the match,
        // and the trailing newline shows it was written as a whole line.
        Assert.Matches("info-[0-9a-f-]{36}" + Environment.NewLine, text);
        Assert.Equal(LogType.Info, Assert.Single(types));
    }

    [Fact]
    public void LogError_TracesExceptionAndMoreInformation_AndRaisesError()
    {
        var types = new List<LogType>();
        var exception = new InvalidOperationException("boom");
        // The handler answers with the log type, so the expected "more:Error" shows that the type
        // is passed in and that the answer follows the exception text.
        EventHandler<LogCentralRequestMoreInformationEventArgs> more = (s, e) => e.MoreInformationMessage = "more:" + e.Type;
        LogCentral.Current.RequestMoreInformation += more;
        try
        {
            var text = Run(() => LogCentral.Current.LogError("failed", exception), types);
            Assert.Contains("failed" + Environment.NewLine + exception + Environment.NewLine + "more:Error", text);
            Assert.Equal(LogType.Error, Assert.Single(types));
        }
        finally
        {
            LogCentral.Current.RequestMoreInformation -= more;
        }
    }
}
