/*
 * Describes an upload before any bytes are sent: file name and size, packet count, e-mail to
 * recipients, password and expiry options, and extra key-value pairs. It has the same fields the
 * SOAP client fills in before InitializeTransfer4.
 */
using System.Web.Services;
using System;
using System.Runtime.InteropServices;

namespace VelneLio.SharedClientRuntime.UploadModels
{
    [ComVisible(true)]
    public sealed class UploadTransferConfiguration
    {
        public string UserUniqueID { get; set; }

        public string ClientVersionNumber { get; set; }

        public DateTime ClientVersionDate { get; set; }

        public string FileName { get; set; }

        public long TotalFileSizeBytes { get; set; }

        /// <summary>
        /// The SOAP client fills the matching field with the file size divided by the chunk size,
        /// rounded up.
        /// </summary>
        public int TotalNumberOfPackets { get; set; }

        public string EMailSubject { get; set; }

        public string EMailBody { get; set; }

        public string AdditionalRemarks { get; set; }

        public string[] EMailReceiverAddresses { get; set; }

        /// <summary>
        /// The SOAP client fills the matching field with the first two characters of the culture
        /// name.
        /// </summary>
        public string Language { get; set; }

        public bool IsPasswordProtected { get; set; }

        public string Password { get; set; }

        public bool DoesExpire { get; set; }

        public DateTime ExpirationDate { get; set; }

        public bool DoesExpireAfterDownloads { get; set; }

        public int DoesExpireAfterNumberOfDownloads { get; set; }

        public string ReceiverLanguageCode { get; set; }

        public bool NotifyUponDownload { get; set; }

        public UploadValue[] UploadValues { get; set; }

        public string AlternativeEMailSenderFromName { get; set; }

        public string AlternativeEMailSenderFromAddress { get; set; }

        public string AlternativeEMailSenderReplyToName { get; set; }

        public string AlternativeEMailSenderReplyToAddress { get; set; }
    }
}
