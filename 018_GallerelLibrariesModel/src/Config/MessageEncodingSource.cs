using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Model.Config
{
    // ================================================================================
    // EXISTING ENUMS
    // ================================================================================

    /// <summary>
    /// Defines the source parameter used to determine message encoding
    /// </summary>
    /// <remarks>
    /// - Default: Uses the default encoding (UTF-8) for all messages, unless a validXML declaration is found
    /// - MessageType: Uses the Message Type to determine the encoding (e.g., schema-based encoding)
    /// - EndPoint: Uses the source endpoint to determine the encoding
    /// - XmlDeclaration: Uses the XML declaration within the message to determine the encoding
    /// </remarks>
    public enum MessageEncodingSource
    {
        /// <summary>
        /// Default encoding source - use UTF-8 for all messages, unless a validXML declaration is found
        /// </summary>
        [Display(Name = "default")]
        Default = 0, // Default encoding source - use UTF-8 for all messages, unless a validXML declaration is found

        /// <summary>
        /// Use the Message Type to determine the encoding (e.g., schema-based encoding)
        /// </summary>
        [Display(Name = "Message Type")]
        MessageType = 1, // Use the Message Type to determine the encoding (e.g., schema-based encoding)

        /// <summary>
        /// Use the source Endpoint to determine the encoding (e.g., endpoint-specific character encoding)
        /// </summary>
        [Display(Name = "Endpoint")]
        EndPoint = 2, // Use the source Endpoint to determine the encoding (e.g., endpoint-specific character encoding)

        /// <summary>
        /// Use the XML declaration within the message to determine the encoding
        /// </summary>
        [Display(Name = "XML declaration")]
        XmlDeclaration = 3, // Use the XML declaration within the message to determine the encoding

        /// <summary>
        /// Use the Context Property value to determine the encoding
        /// </summary>
        [Display(Name = "context property")]
        Context = 4, // Use the Context Property value to determine the encoding
    }

    // ================================================================================
    // EXTENDED ENUM WITH BASE64 OPTIONS - v7.2.0+
    // ================================================================================

    /// <summary>
    /// Specifies available character encodings for converting encoded message bytes to text representation.
    /// Gallerel internally works with UTF-8 strings, so this enum only controls how incoming endpoint bytes
    /// are decoded into readable text before storage.
    /// </summary>
    /// <remarks>
    /// <para><strong>Three-Tier Encoding Logic:</strong></para>
    /// <list type="number">
    ///   <item>If endpoint configured with encoding (UTF8/UTF16/ASCII) → Use that specific encoding</item>
    ///   <item>If endpoint set to Base64 → Use default encoding setting to convert bytes to proper type before encoding</item>
    ///   <item>If default encoding setting = MessageType/EndPoint/XmlDeclaration/Context → Use that source with optional fallback</item>
    /// </list>
    /// <para><strong>Supported Encodings:</strong></para>
    /// <para><strong>Unicode Encodings:</strong></para>
    /// <list type="bullet">
    ///   <item><strong>None (Binary)</strong> - Raw binary data, not converted</item>
    ///   <item><strong>UTF-8 (without BOM)</strong> - 8-bit Unicode Transformation Format (auto-detected)</item>
    ///   <item><strong>UTF-8 (with BOM)</strong> - UTF-8 with Byte Order Mark</item>
    ///   <item><strong>UTF-16 (without BOM)</strong> - 16-bit Unicode Transformation Format (auto-detected)</item>
    ///   <item><strong>UTF-16 (with BOM)</strong> - UTF-16 with Byte Order Mark</item>
    /// </list>
    /// <para><strong>Legacy Character Encodings:</strong></para>
    /// <list type="bullet">
    ///   <item><strong>ASCII</strong> - US-ASCII (7-bit character encoding)</item>
    ///   <item><strong>Windows-1252</strong> - Western European (Windows codepage 1252)</item>
    ///   <item><strong>ISO-8859-1</strong> - Latin-1 (Western European)</item>
    ///   <item><strong>EBCDIC (IBM037)</strong> - IBM Mainframe EBCDIC encoding</item>
    /// </list>
    /// <para><strong>Special Options:</strong></para>
    /// <list type="bullet">
    ///   <item><strong>MIME Mail to Text</strong> - Extract text body from MIME email format</item>
    ///   <item><strong>Base64 Encode</strong> - Encode raw bytes as Base64 string (no content change)</item>
    ///   <item><strong>Base64 Decode into UTF-8/UTF-16/ASCII/Windows-1252/ISO-8859-1/EBCDIC</strong> - Decode Base64 to bytes, then encode to specified character encoding</item>
    /// </list>
    /// <para><strong>IMPORTANT - Base64 Encoding Purpose:</strong></para>
    /// <list type="bullet">
    ///   <item><strong>Base64 Encode</strong>: Converts RAW binary bytes → Base64 string representation. Message INPUT must be raw bytes (not Base64 string). Message OUTPUT will be a Base64-encoded string.</item>
    ///   <item><strong>Base64 Decode into [Encoding]</strong>: Converts Base64 string → raw bytes → text in specified encoding. Message INPUT must be Base64 string.</item>
    /// </list>
    /// </remarks>
    public enum MessageEncodingType
    {
        /// <summary>
        /// No encoding - binary content (raw bytes, not converted).
        /// </summary>
        [Display(Name = "None (Binary)")]
        None = 0,

        /// <summary>
        /// UTF-8 encoding without BOM (Byte Order Mark).
        /// Most common encoding for web applications and XML files.
        /// Auto-detected from message bytes if possible.
        /// </summary>
        [Display(Name = "UTF-8 (without BOM)")]
        UTF8 = 1,

        /// <summary>
        /// UTF-8 encoding with Byte Order Mark (BOM).
        /// BOM explicitly indicates the text is UTF-8 encoded.
        /// </summary>
        [Display(Name = "UTF-8 (with BOM)")]
        UTF8WithBom = 2,

        /// <summary>
        /// UTF-16 encoding without BOM (Byte Order Mark).
        /// Auto-detected from message bytes if possible.
        /// </summary>
        [Display(Name = "UTF-16 (without BOM)")]
        UTF16 = 3,

        /// <summary>
        /// UTF-16 encoding with Byte Order Mark (BOM).
        /// BOM explicitly indicates the text is UTF-16 encoded.
        /// </summary>
        [Display(Name = "UTF-16 (with BOM)")]
        UTF16WithBom = 4,

        /// <summary>
        /// US-ASCII (7-bit character encoding).
        /// Universal encoding supporting characters 0-127.
        /// </summary>
        [Display(Name = "ASCII")]
        ASCII = 5,

        /// <summary>
        /// Windows codepage 1252 (Western European).
        /// Extended ASCII with characters 128-255.
        /// </summary>
        [Display(Name = "Windows-1252")]
        Windows1252 = 6,

        /// <summary>
        /// ISO-8859-1 (Latin-1, Western European).
        /// Extended ASCII with characters 128-255 (same as Windows-1252).
        /// </summary>
        [Display(Name = "ISO-8859-1")]
        ISO8859_1 = 7,

        /// <summary>
        /// EBCDIC (Extended Binary Coded Decimal Interchange Code).
        /// IBM mainframe and legacy terminal encoding.
        /// </summary>
        [Display(Name = "EBCDIC (IBM037)")]
        EBCDIC = 8,

        /// <summary>
        /// MIME Mail to Text - extract the text body content from a MIME-encoded email message.
        /// Used for X12 channels to extract business data from MDN messages while preserving MIME headers and all attachments.
        /// </summary>
        [Display(Name = "MIME Mail to Text")]
        MimeMailToText = 9,

        // ================================================================================
        // NEW BASE64 ENCODING OPTIONS - v7.2.0+
        // ================================================================================

        /// <summary>
        /// Base64 Encode - convert the raw message bytes to a Base64-encoded string representation.
        /// Use this when the endpoint expects Base64 output (e.g., binary to text conversion).
        /// No character encoding transformation - input bytes are directly Base64-encoded as UTF-8 string.
        /// IMPORTANT: Message input should already be raw bytes, not a Base64 string.
        /// </summary>
        [Display(Name = "Base64 Encode")]
        Base64Encode = 10,

        /// <summary>
        /// Base64 Decode into UTF-8 (without BOM) - decode the Base64 string into raw bytes, then encode those bytes as UTF-8 without BOM.
        /// Use when the endpoint receives a Base64 string representation of encoded content.
        /// IMPORTANT: Message input must already be in Base64 string format.
        /// </summary>
        [Display(Name = "Base64 Decode into UTF-8 (without BOM)")]
        Base64UTF8 = 11,

        /// <summary>
        /// Base64 Decode into UTF-8 (with BOM) - decode the Base64 string into raw bytes, then encode those bytes as UTF-8 with Byte Order Mark.
        /// Use when the endpoint receives a Base64 string representation and consumers need BOM metadata.
        /// IMPORTANT: Message input must already be in Base64 string format.
        /// </summary>
        [Display(Name = "Base64 Decode into UTF-8 (with BOM)")]
        Base64UTF8WithBom = 12,

        /// <summary>
        /// Base64 Decode into UTF-16 (without BOM) - decode the Base64 string into raw bytes, then encode those bytes as UTF-16 without BOM.
        /// Use when consumers expect UTF-16 text but no BOM rendering.
        /// IMPORTANT: Message input must already be in Base64 string format.
        /// </summary>
        [Display(Name = "Base64 Decode into UTF-16 (without BOM)")]
        Base64UTF16 = 13,

        /// <summary>
        /// Base64 Decode into UTF-16 (with BOM) - decode the Base64 string into raw bytes, then encode those bytes as UTF-16 with Byte Order Mark.
        /// Use when the endpoint receives a Base64 string representation and UTF-16-aware consumers need BOM.
        /// IMPORTANT: Message input must already be in Base64 string format.
        /// </summary>
        [Display(Name = "Base64 Decode into UTF-16 (with BOM)")]
        Base64UTF16WithBom = 14,

        /// <summary>
        /// Base64 Decode into ASCII - decode the Base64 string into raw bytes, then encode those bytes as ASCII.
        /// Use when consumers expect ASCII-safe text.
        /// IMPORTANT: Message input must already be in Base64 string format.
        /// </summary>
        [Display(Name = "Base64 Decode into ASCII")]
        Base64ASCII = 15,

        /// <summary>
        /// Base64 Decode into Windows-1252 - decode the Base64 string into raw bytes, then encode those bytes as Windows-1252.
        /// Use when endpoint receives Base64 of legacy Western European content.
        /// IMPORTANT: Message input must already be in Base64 string format.
        /// </summary>
        [Display(Name = "Base64 Decode into Windows-1252")]
        Base64Windows1252 = 16,

        /// <summary>
        /// Base64 Decode into ISO-8859-1 - decode the Base64 string into raw bytes, then encode those bytes as ISO-8859-1.
        /// Use when consumers expect Latin-1 compatible bytes.
        /// IMPORTANT: Message input must already be in Base64 string format.
        /// </summary>
        [Display(Name = "Base64 Decode into ISO-8859-1")]
        Base64ISO8859_1 = 17,

        /// <summary>
        /// Base64 Decode into EBCDIC (IBM037) - decode the Base64 string into raw bytes, then encode those bytes as EBCDIC.
        /// Use when consumers expect mainframe-compatible byte output.
        /// IMPORTANT: Message input must already be in Base64 string format.
        /// </summary>
        [Display(Name = "Base64 Decode into EBCDIC (IBM037)")]
        Base64EBCDIC = 18,
        Undefined = None,
        Unknown = None,
        Original = 19
    }

    /// <summary>
    /// Defines the usage context for MessageEncodingType in different UI sections.
    /// Allows ValidationAttribute-based filtering instead of type-checking when populating dropdowns.
    /// </summary>
    public enum MessageEncodingUsage
    {
        /// <summary>
        /// Used in View/Log endpoints - filters out Base64 encodings (redundant for UI display).
        /// </summary>
        View = 0,

        /// <summary>
        /// Used in Configuration/Endpoint endpoints - filters out Base64 encodings (use setup-only types).
        /// </summary>
        Configuration = 1,

        /// <summary>
        /// Used in DownloadTarget - only shows Base64 encodings (binary output for disk writes).
        /// </summary>
        DownloadTarget = 2,
        Both = 3
    }
}
