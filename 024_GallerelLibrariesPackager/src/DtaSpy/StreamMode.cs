namespace Gallerel.DtaSpy.Utils;

/// <summary>
/// Direction of a BizTalkMessagePartStream: Encode compresses what is written, Decode
/// decompresses what is read.
/// </summary>
public enum StreamMode
{
    Encode,
    Decode
}
