// Stand-in for Microsoft.BizTalk.ExplorerOM's BtsCatalogExplorer (BizTalk Server, not served): the catalog of one
// BizTalk group, read from its management database at ConnectionString. Reading the catalog opens that SQL Server
// connection for real and fails as a machine without the database does; the catalog schema itself is not rebuilt.
using System;
using System.Data.SqlClient;

namespace Microsoft.BizTalk.ExplorerOM
{
    public class BtsCatalogExplorer : IDisposable
    {
        private bool _loaded;

        public string ConnectionString { get; set; }

        public ApplicationCollection Applications { get { Load(); return new ApplicationCollection(); } }

        public SendPortCollection SendPorts { get { Load(); return new SendPortCollection(); } }

        public SendPortGroupCollection SendPortGroups { get { Load(); return new SendPortGroupCollection(); } }

        public ReceivePortCollection ReceivePorts { get { Load(); return new ReceivePortCollection(); } }

        public PipelineCollection Pipelines { get { Load(); return new PipelineCollection(); } }

        public AssemblyCollection Assemblies { get { Load(); return new AssemblyCollection(); } }

        public void Refresh() => _loaded = false;

        public void SaveChanges() => Load();

        public void DiscardChanges()
        {
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Opens the management database; with no SQL Server at the address this throws the SqlException a client gets.
        /// </summary>
        private void Load()
        {
            if (_loaded) return;
            if (string.IsNullOrWhiteSpace(ConnectionString))
                throw new InvalidOperationException("The BizTalk management database connection string is not set.");
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
            }
            throw new NotSupportedException("The BizTalk management database catalog is not part of this stand-in.");
        }
    }
}
