/*
 * Server reply to one chunk: a non-negative WantPacketNumber asks for that packet next, and the
 * SOAP client takes DownloadUrl from the last reply.
 */
using System.Web.Services;
using System;
using System.Runtime.InteropServices;

namespace VelneLio.SharedClientRuntime.UploadModels
{
    [ComVisible(true)]
    public sealed class UploadTransferBytesInformationResult
    {
        public int WantPacketNumber { get; set; }

        public bool FinishedUploading { get; set; }

        public string DownloadUrl { get; set; }

        public DateTime DownloadUrlExpirationDate { get; set; }
    }
}
