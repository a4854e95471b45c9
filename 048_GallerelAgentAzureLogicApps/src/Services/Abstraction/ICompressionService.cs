/*
 * Compresses raw bytes or typed objects, and decompresses back to a string or a typed object.
 */
using System.Runtime.CompilerServices;

namespace Gallerel.Agent.AzureLogicApps.Services.Abstraction;

public interface ICompressionService
{
    byte[] Compress(byte[] data);
    byte[] Compress<T>(T data);


    /// <summary>
    /// When callerName is left out, the compiler fills it with the calling member's name.
    /// </summary>
    string Decompress(byte[] bytes, [CallerMemberName] string callerName = "");
    T Decompress<T>(byte[] bytes, [CallerMemberName] string callerName = "") where T : class, new();
}
