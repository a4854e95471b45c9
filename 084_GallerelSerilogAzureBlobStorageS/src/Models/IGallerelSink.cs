using System.Threading.Tasks;

namespace Gallerel.Serilog.Models {
    /// <summary>
    /// A sink that delivers Gallerel log events.
    /// </summary>
    public interface IGallerelSink {
        Task LogMessageAsync(GallerelLogEvent logEvent);
    }
}
