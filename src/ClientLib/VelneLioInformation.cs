using System;
using System.Globalization;
using System.Net;
using System.Threading;
using VelneLio.ApplicationResources;

namespace VelneLio.ClientLib {
  // used to serialize to the context file a project is saved to
  public sealed class VelneLioInformation {

    #region properties...

    #region client values...

    /// <summary>
    /// Gets or sets the number of files that will be uploaded, since e.g. a directory
    /// may also be zipped and transferred. In this case more than one file will be
    /// uploaded and processed.
    /// </summary>
    public int OriginalFileCount { get; set; } = 1;

    /// <summary>
    /// Gets or sets the number of bytes that will be used for transferring chunk by chunk.
    /// </summary>
    public int ChunkSizeBytes { get; set; } = 128 * 1024;

    /// <summary>
    /// Gets or sets the culture which is used for uploading.
    /// </summary>
    public CultureInfo Culture { get; set; } = Thread.CurrentThread.CurrentCulture;

    /// <summary>
    /// Instances the class.
    /// </summary>
    public VelneLioInformation() {
      PasswordMode = PasswordMode.SendInOneMail;
      SendMailsToReceiversAsBcc = true;
    } // ctor()

    /// <summary>
    /// Gets or sets the unique id of a client that is using the Web Service.
    /// </summary>
    public string UserUniqueID { get; set; }

    /// <summary>
    /// Gets or sets the full path of the file on the client machine.
    /// </summary>
    public string ClientFilePath { get; set; }

    /// <summary>
    /// Gets or sets the suggested file name.
    /// </summary>
    public string SuggestedFileName { get; set; }

    #endregion

    #region server values...

    /// <summary>
    /// Gets or sets a flag whether mails should be sent to all receivers
    /// as primary or secondary receivers. Setting this value to true means
    /// that all receivers get the mail as hidden copy (BCC) receivers.
    /// </summary>
    public bool SendMailsToReceiversAsBcc { get; set; }

    /// <summary>
    /// Gets or set several flags -- possible in combination -- on how mails
    /// -- containing download links and password to access the uploaded files --
    /// should be sent to all receivers.
    /// </summary>
    public PasswordMode PasswordMode { get; set; }

    /// <summary>
    /// Gets or sets the URL to the VelneLio Server including ASMX service in the path.
    /// </summary>
    public Uri ServerWebServiceUri { get; set; }

    public string ServerRestBaseUri { get; set; }

    /// <summary>
    /// Gets or sets the email subject.
    /// </summary>
    public string EMailSubject { get; set; }

    /// <summary>
    /// Gets or sets the email body.
    /// </summary>
    public string EMailBody { get; set; }

    /// <summary>
    /// Gets or sets some additional remarks to be sent to the server. The server may then
    /// use these information e.g. to log some additional user note.
    /// </summary>
    public string AdditionalRemarks { get; set; }

    /// <summary>
    /// Gets or sets the email receiver addresses.
    /// </summary>
    public string[] EMailReceiverAddresses { get; set; }

    /// <summary>
    /// Gets or sets a value which contains an additional email sender name that may be used
    /// when sending mails.
    /// </summary>
    public string AlternativeEMailSenderFromName { get; set; }

    /// <summary>
    /// Gets or sets a value which contains an additional email sender address that may be used
    /// when sending mails.
    /// </summary>
    public string AlternativeEMailSenderFromAddress { get; set; }

    /// <summary>
    /// Gets or sets a value with additional email reply-to informarion.
    /// </summary>
    public string AlternativeEMailSenderReplyToName { get; set; }

    /// <summary>
    /// Gets or sets a value with additional email reply-to information.
    /// </summary>
    public string AlternativeEMailSenderReplyToAddress { get; set; }

    /// <summary>
    /// Gets or sets the custom values for this file transfer.
    /// </summary>
    public CustomValue[] CustomValues { get; set; }

    /// <summary>
    /// Gets or sets the IWebProxy object to be used for communication with the Web Service.
    /// </summary>
    public IWebProxy Proxy { get; set; }

    /// <summary>
    /// Gets or sets a flag whether the uploaded file should be password protected or not. If it is password
    /// protected you have to -- of course -- also specify a password to open the file.
    /// </summary>
    public bool IsPasswordProtected { get; set; }

    /// <summary>
    /// Gets or sets the password to open the file resp. the ZIP archive. According to 
    /// <see cref="IsPasswordProtected"/> you should make ensure that if password protection
    /// is on you also specify a password to open the file resp. the ZIP archive.
    /// </summary>
    public string Password { get; set; }

    /// <summary>
    /// Gets or sets a flag whether the uploaded file should remain on the server for only
    /// a specified time span. This can be specified by the flag <see cref="ExpirationDate"/>.
    /// </summary>
    public bool DoesExpire { get; set; }

    /// <summary>
    /// Gets or sets the date and time when the uploaded file on the server should expire.
    /// This will only be used if you also set <see cref="DoesExpire"/>. The date should contain
    /// the time in UTC.
    /// </summary>
    public DateTime ExpirationDate { get; set; }

    /// <summary>
    /// Gets or sets a flag whether an uploaded file should expire after a certain number of
    /// times being downloaded. Consider also setting <see cref="DoesExpireAfterNumberOfDownloads"/>.
    /// </summary>
    public bool DoesExpireAfterDownloads { get; set; }

    /// <summary>
    /// Gets or sets the number of downloads per recipient an uploaded file can be downloaded
    /// until it finally expires on the server.
    /// </summary>
    public int DoesExpireAfterNumberOfDownloads { get; set; }

    /// <summary>
    /// Gets or sets the receiver language code.
    /// </summary>
    public string ReceiverLanguageCode { get; set; }

    /// <summary>
    /// Gets or sets a flag whether an e-mail notification should be sent to the 
    /// sender of the e-mail with a request to download the file.
    /// </summary>
    public bool NotifyUponDownload { get; set; }

    public string[] ExcludeSubStrings { get; set; }

    /// <summary>
    /// Gets or sets a key that is used to authenticate requests to the server.
    /// </summary>
    public string ApiKey { get; set; }

    /// <summary>
    /// Gets or sets a secret used in combination with the API key to authenticate requests to the server.
    /// </summary>
    public string ApiSecret { get; set; }

    #endregion

    #endregion
  }
}
