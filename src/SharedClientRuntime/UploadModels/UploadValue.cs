/*
 * One key-value pair sent with an upload, either one of the SOAP client's reserved keys or a
 * custom one.
 */
using System.Web.Services;
using System.Runtime.InteropServices;

namespace VelneLio.SharedClientRuntime.UploadModels
{
    [ComVisible(true)]
    public sealed class UploadValue
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
