/*
 * Strongly typed access to Properties/Resources.resx.
 */
using System.Globalization;
using System.Resources;

namespace VelneLio.ClientLib.Properties {
    public static class Resources {
        private static ResourceManager resourceMan;

        public static ResourceManager ResourceManager {
            get {
                return resourceMan ?? (resourceMan = new ResourceManager("VelneLio.ClientLib.Properties.Resources", typeof(Resources).Assembly));
            }
        }

        /// <summary>
        /// The culture that the strings are looked up in; null means the current UI culture.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        public static string Str_FormatFileSize_Bytes {
            get { return ResourceManager.GetString("Str_FormatFileSize_Bytes", Culture); }
        }

        public static string Str_FormatFileSize_KB {
            get { return ResourceManager.GetString("Str_FormatFileSize_KB", Culture); }
        }

        public static string Str_FormatFileSize_MB {
            get { return ResourceManager.GetString("Str_FormatFileSize_MB", Culture); }
        }

        public static string Str_FormatFileSize_GB {
            get { return ResourceManager.GetString("Str_FormatFileSize_GB", Culture); }
        }

        public static string Str_FormatFileSize_TB {
            get { return ResourceManager.GetString("Str_FormatFileSize_TB", Culture); }
        }

        public static string Str_VelneLioClient_TransferFileAsync_UserStateMustBeUnique {
            get { return ResourceManager.GetString("Str_VelneLioClient_TransferFileAsync_UserStateMustBeUnique", Culture); }
        }
    }
}
