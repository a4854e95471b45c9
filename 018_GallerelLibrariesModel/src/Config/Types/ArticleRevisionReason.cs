using System.Linq;

namespace Gallerel.Libraries.Model.Config.Types
{
    /// <summary>
    /// Stored as a byte, so values must stay between 0 and 255.
    /// </summary>
    public enum ArticleRevisionReason : byte
    {
        ManualSave = 0,        // Explicit user save
        GeneratorRun = 1,         // Auto-Generate button clicked
        ProfileChange = 2,         // Template profile changed by user
        Restore = 3,         // Reverted from history
        AdministrativeEdit = 4,
        BeforeGeneratorWrite = GeneratorRun,
        DocumentProfileChanged = ProfileChange,
        Edited = ManualSave,
        ProfileChanged = ProfileChange,
        Save = ManualSave,
    }
}
