namespace VelneLio.CommonRuntime.IO.Compression
{
    using System;
    using System.IO;
    using ZetaShortPaths;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Liefert Informationen zu Komprimierenden Informationen. Z.B. für ArchiverZeta.
    /// </summary>
    [ComVisible(true)]
    public  class CompressHeterogeneousInfo
    {
        /// <summary>
        /// Legt den TYP der Komprimierung fest.
        /// </summary>
        public InfoType Type{get;set; }

        /// <summary>
        /// Der zu komprimierende Inhalt.
        /// </summary>
        public string Content{get;set; }

        /// <summary>
        /// Der Pfad und Name der zu komprimierenden Datei
        /// </summary>
        public string FilePath{get;set; }

        /// <summary>
        /// Der zu speichernde Byte Inhalt
        /// </summary>
        public byte[] Bytes { get; set; }


        /// <summary>
        /// Pfad[Und-Name.Extenz].
        /// Dieses entscheidet, in welcher Form gespeichert werden soll.
        /// Ist er Leer, so wird der vollständige Dateipfad gespeichert. <br></br>
        /// Ist relatice path em, so wird NUR der Dateiname gespeichert. Der Name- und ggf der Dateipfad wird an den relativen Pfad angehängt.
        /// </summary>
        public string RelativeFilePath {get;set; }

        /// <summary>
        /// Der Typ, bestimmt wie komprimiert werden soll.
        /// </summary>
        public enum InfoType
        {
            /// <summary>
            /// Textliche Komprimierung.
            /// </summary>
            String = 0,

            /// <summary>
            /// Binäre Datei
            /// </summary>
            File = 1,

            /// <summary>
            /// Bytes direkt.
            /// </summary>
            Bytes = 2
        }
    }
}
