using Microsoft.Extensions.Logging;

using Gallerel.Agent.FileFolder.Abstractions;
using Gallerel.Agent.FileFolder.FtpClients;

namespace Gallerel.Agent.FileFolder.Factories
{
		/// <summary>
		/// Factory that creates classic System.Net.Ftp.Client-based FTP clients.
		/// </summary>
		public sealed class SystemNetFtpClientFactory : IFtpClientFactory
		{
				private readonly ILoggerFactory _loggerFactory;

				/// <summary>
				/// Initializes a new instance of the <see cref="SystemNetFtpClientFactory"/> class.
				/// </summary>
				/// <param name="loggerFactory">Logger factory used to create logger instances.</param>
				public SystemNetFtpClientFactory(ILoggerFactory loggerFactory)
				{
						_loggerFactory = loggerFactory;
				}

				/// <summary>
				/// Creates a new FTP client instance backed by System.Net.Ftp.Client.
				/// </summary>
				/// <returns>An <see cref="IFtpClient"/> implementation.</returns>
				public IFtpClient Create()
				{
						// The logger is typed to the client, not the factory, so client log
						// entries carry the client's category.
						ILogger<SystemNetFtpClient> logger = _loggerFactory.CreateLogger<SystemNetFtpClient>();
						// Each call returns a fresh client; none is cached or shared between
						// callers.
						return new SystemNetFtpClient(logger);
				}
		}
}
