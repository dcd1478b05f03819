/*
 * Event arguments carrying a LogType fixed at construction; the derived type adds a settable
 * MoreInformationMessage that a handler can fill in.
 */
using System;

namespace VelneLio.CommonRuntime.Logging
{
   public class LogCentralLogEventArgs : EventArgs
   {
      private readonly LogType _type;

      public LogCentralLogEventArgs(LogType type)
      {
         _type = type;
      }
      public LogType Type
      {
         get { return _type; }
      }
   }

   public sealed class LogCentralRequestMoreInformationEventArgs : LogCentralLogEventArgs
   {
      public LogCentralRequestMoreInformationEventArgs(LogType type) : base(type)
      {
      }

      public string MoreInformationMessage { get; set; }
   }
}
