using System;

namespace VelneLio.ClientLib {
  /// <summary>
  /// Provides data for the WantLog-event.
  /// </summary>
  public class WantLogEventArgs : EventArgs {

    /// <summary>
    /// Instances the class.
    /// </summary>
    /// <param name="text">The LOG text</param>
    public WantLogEventArgs(string text) {
      this.Text = text;
    } // ctor()

    /// <summary>
    /// Gets the text that should be logged.
    /// </summary>
    public string Text { get; }
  }
}
