// Stand-in for Microsoft.Azure.Relay (not served): the listener side of a Hybrid Connection. Opening it reaches out to the relay namespace; nothing here speaks the relay protocol, so Open fails as a client that cannot reach Azure does.
using System.Net.Sockets;

namespace Microsoft.Azure.Relay
{
    public class HybridConnectionListener
    {
        private readonly TokenProvider? _tokenProvider;

        public HybridConnectionListener(string connectionString) : this(connectionString, null) { }

        public HybridConnectionListener(string connectionString, string? path)
        {
            // Same rules as the package's connection string builder: Endpoint is required, the entity comes from the path or EntityPath.
            var parts = connectionString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(new[] { '=' }, 2)).Where(kv => kv.Length == 2)
                .ToDictionary(kv => kv[0].Trim(), kv => kv[1].Trim(), StringComparer.OrdinalIgnoreCase);
            if (!parts.TryGetValue("Endpoint", out var endpoint))
                throw new ArgumentException("The connection string has no Endpoint.", nameof(connectionString));
            parts.TryGetValue("EntityPath", out var entityPath);
            if (!string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(entityPath))
                throw new ArgumentException("EntityPath must not be in the connection string when a path is given.", nameof(connectionString));
            var entity = string.IsNullOrEmpty(path) ? entityPath : path;
            if (string.IsNullOrEmpty(entity))
                throw new ArgumentException("The connection string has no EntityPath.", nameof(connectionString));
            Address = new Uri(new Uri(endpoint), entity);
            if (parts.TryGetValue("SharedAccessKeyName", out var keyName) && parts.TryGetValue("SharedAccessKey", out var key))
                _tokenProvider = TokenProvider.CreateSharedAccessSignatureTokenProvider(keyName, key);
        }

        public Uri Address { get; }

        public event EventHandler? Connecting;
        /// <summary>
        /// OpenAsync here always throws, so Online is never raised; the library raises it once the
        /// listener is connected.
        /// </summary>
        public event EventHandler? Online;
        public event EventHandler? Offline;

        /// <summary>
        /// Never called in this stub, as no listener gets online; the library calls it for each
        /// relayed HTTP request.
        /// </summary>
        public Action<RelayedHttpListenerContext>? RequestHandler { get; set; }

        public Task OpenAsync() => OpenAsync(CancellationToken.None);

        public async Task OpenAsync(CancellationToken cancellationToken)
        {
            Connecting?.Invoke(this, EventArgs.Empty);
            if (_tokenProvider != null)
                await _tokenProvider.GetTokenAsync(Address.AbsoluteUri, TimeSpan.FromHours(1)).ConfigureAwait(false);
            using (var client = new TcpClient())
            {
                try
                {
                    await client.ConnectAsync(Address.Host, 443).ConfigureAwait(false);
                }
                catch (SocketException ex)
                {
                    Offline?.Invoke(this, EventArgs.Empty);
                    throw new RelayException($"Could not reach the relay namespace {Address.Host}: {ex.Message}", ex);
                }
            }
            Offline?.Invoke(this, EventArgs.Empty);
            throw new RelayException($"The stand-in cannot open the Hybrid Connections control channel of {Address}.");
        }

        public Task CloseAsync() => CloseAsync(CancellationToken.None);

        // Never online, so there is no control channel to close.
        public Task CloseAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }

    public class RelayException : Exception
    {
        public RelayException(string message, Exception? innerException = null) : base(message, innerException) { }
    }
}
