/*
 * Server reply to starting an upload; its UniqueID is the token sent with every chunk.
 */
using System.Web.Services;
using System.Runtime.InteropServices;

namespace VelneLio.SharedClientRuntime.UploadModels
{
    [ComVisible(true)]
    public sealed class UploadTransferConfigurationResult
    {
        public string UniqueID { get; set; }
    }
}
