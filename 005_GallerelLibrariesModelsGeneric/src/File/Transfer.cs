/*
 * Serializable file payload. Size is a separate field that nothing here keeps equal to Content's
 * length.
 */
using System;

namespace Gallerel.Libraries.Models.Generic.File
{
    [Serializable]
    public class Transfer
    {
        public string Name { get; set; }
        public string ContentType { get; set; }
        public Int64 Size { get; set; }
        public Byte[] Content { get; set; }

        public FileFormat Format { get; set; }
    }
}
