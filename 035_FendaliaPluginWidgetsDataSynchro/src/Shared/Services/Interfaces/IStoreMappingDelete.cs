namespace Fendalia.Plugin.Widgets.DataSynchronization.Shared.Services.Interfaces
{
    /// <summary>
    /// Removes the store mappings of a whole entity type at once, before they are built again.
    /// </summary>
    public interface IStoreMappingDelete
    {
        Task BulkDeleteStoreMappingsByEntityName(string entityName);
    }
}
