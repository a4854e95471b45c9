/*
 * Icon Library service that forwards each call unchanged to an IconAssets data context and adds no
 * checks of its own.
 */
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Gallerel.Libraries.Core;

/// <summary>
/// CRUD over the Icon Library.
/// </summary>
public class IconAssetRepository : BaseManager, IIconAssetService
{
    private readonly IconAssets _iconAssetsContext;

    public IconAssetRepository(string connectionString, string currentUser) : base(connectionString, currentUser)
    {
        // Builds its own context from the same connection string and user that it passes to the
        // base manager.
        _iconAssetsContext = new IconAssets(connectionString, currentUser);
    }

    /// <summary>
    /// Accepts a ready-made context so callers can share one or supply a substitute. A null
    /// argument is stored as given and fails only when a method is called.
    /// </summary>
    public IconAssetRepository(string connectionString, string currentUser, IconAssets iconAssets) : base(connectionString, currentUser)
    {
        _iconAssetsContext = iconAssets;
    }

    public Task<List<IconAssetModel>> GetAllAsync() => _iconAssetsContext.SelectAllAsync();
    public Task<IconAssetModel> GetByIdAsync(int iconAssetId) => _iconAssetsContext.SelectByIdAsync(iconAssetId);
    /// <summary>
    /// Write methods pass the correlation id straight through to the context.
    /// </summary>
    public Task<int> InsertAsync(IconAssetModel model, Guid correlationId) => _iconAssetsContext.InsertAsync(model, correlationId);
    public Task<IconAssetModel> UpdateAsync(IconAssetModel model, Guid correlationId) => _iconAssetsContext.UpdateAsync(model, correlationId);
    public Task DeleteAsync(int iconAssetId, Guid correlationId) => _iconAssetsContext.DeleteAsync(iconAssetId, correlationId);

}
