using Fendalia.Plugin.Shipping.DPD.Core.Domain;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Shipping.DPD.Services.Interfaces
{
    /// <summary>
    /// Service interface for handling model preparation and associated updates for DPD shipping options.
    /// </summary>
    public interface IDPDShippingOptionModelService
    {
        /// <summary>
        /// Prepares the model for creating a new DPD shipping option.
        /// </summary>
        /// <returns></returns>
        Task<Presentation.Models.DPDShippingOptionModel> PrepareCreateModelAsync();

        /// <summary>
        /// Prepares the model for editing an existing DPD shipping option.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<Presentation.Models.DPDShippingOptionModel> PrepareEditModelAsync(int id);

        /// <summary>
        /// Creates a new DPD shipping option from the given model.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        Task<DPDShippingOption> CreateOptionAsync(Presentation.Models.DPDShippingOptionModel model);

        /// <summary>
        /// Updates an existing DPD shipping option based on the provided model.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        Task<bool> UpdateOptionAsync(Presentation.Models.DPDShippingOptionModel model);

        /// <summary>
        /// Deletes a DPD shipping option by its ID.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<bool> DeleteOptionAsync(int id);

        /// <summary>
        /// Duplicates a DPD shipping option based on the provided model.
        /// </summary>
        Task<int?> DuplicateOptionAsync(Presentation.Models.DPDShippingOptionModel model);
    }
}
