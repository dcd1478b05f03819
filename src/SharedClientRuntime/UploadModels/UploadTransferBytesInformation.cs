/*
 * Data for one uploaded chunk: the upload's UniqueID token, its zero-based PacketNumber, and the
 * chunk's bytes.
 */
using System.Web.Services;
using System.Runtime.InteropServices;

namespace VelneLio.SharedClientRuntime.UploadModels
{
    [ComVisible(true)]
    public sealed class UploadTransferBytesInformation
    {
        public string UserUniqueID { get; set; }

        public string UniqueID { get; set; }

        public byte[] Bytes { get; set; }

        public int PacketNumber { get; set; }
    }
}
