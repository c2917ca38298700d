/*
 * Declares the sync operations: a string call by endpoint name, plus asynchronous product and file
 * runs that report success as a bool.
 */
using Fendalia.Plugin.Misc.S5SynchroProduct.DTOs;

namespace Fendalia.Plugin.Misc.S5SynchroProduct.Services;

public interface ISynchroProductJobService
{
    string Execute(string endpointName);
    Task<bool> Execute(IEnumerable<ProductDTO> products);
    Task<bool> ExecuteProductFiles(ProductFileDTO productFiles);
}
