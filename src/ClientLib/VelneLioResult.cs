using System;

namespace VelneLio.ClientLib {
  public sealed class VelneLioResult {

    #region TransferResult

    /// <summary>
    /// Describes all possible results for transserring a file to the server.
    /// </summary>
    public enum TransferResult {
      /// <summary>
      /// Everything went fine.
      /// </summary>
      SuccessfullyUploaded = 0,

      /// <summary>
      /// File could not be uploaded, since one or more destination mail addresses where incorrect.
      /// </summary>
      UploadedWithErrors = 1,

      /// <summary>
      /// The user canceled the process. A transfer may not have started or was
      /// not completed, so that a partial upload is determined and it's not sure
      /// that there is a valid download url.
      /// </summary>
      UserCanceled = 2,
    }

    #endregion

    #region properties...

    public TransferResult Result { get; set; }

    /// <summary>
    /// Gets or sets the fill dowload link that can be opened by browser or clicked in e-mail in order
    /// to download the file from the VelneLioServer.
    /// </summary>
    public string DownloadUrl { get; set; }

    public string UploadUniqueID { get; set; }

    /// <summary>
    /// Gets or sets the date and time when the link is valid until.
    /// </summary>
    public DateTime DownloadUrlValidUntil { get; set; }

    #endregion
  }
}
