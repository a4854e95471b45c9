#if NET48
namespace Gallerel.Libraries.Model;

/// <summary>
/// KeyValuePair.Deconstruct, which .NET Framework lacks, for foreach (var (key, value) in ...).
/// </summary>
internal static class KeyValuePairDeconstruct
{
    public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> pair, out TKey key, out TValue value)
    {
        key = pair.Key;
        value = pair.Value;
    }
}
#endif
