using System;

namespace VelneLio.ClientLib {
  /// <summary>
  /// How mails with the download link and the password are sent to the receivers; flags that
  /// may be combined.
  /// </summary>
  [Flags]
  public enum PasswordMode {
    /// <summary>
    /// Link and password go out in one mail.
    /// </summary>
    SendInOneMail = 1
  }
}
