using Fendalia.Plugin.Shipping.Packeta.Core.Domain;
using Fendalia.Plugin.Shipping.Packeta.Presentation.Models;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Fendalia.Plugin.Shipping.Packeta.Services.Interfaces
{
    /// <summary>
    /// Maps delivery options between entities and admin models and handles their localized names.
    /// </summary>
    public interface IPacketaShippingOptionModelService
    {
        /// <summary>
        /// Prepares list of select list items with countries available for selection
        /// </summary>
        /// <returns></returns>
        Task<IList<SelectListItem>> GetCountrySelectListAsync();

        /// <summary>
        /// Prepares locales for selected model class
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        Task PrepareLocalesAsync(PacketaShippingOptionModel model);

        /// <summary>
        /// Maps entity to model
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        PacketaShippingOptionModel MapToModel(PacketaShippingOption entity);


        /// <summary>
        /// Maps model to entity. If entity parameter is given, it changes its values and then returns it. Otherwise it creates new object.
        /// </summary>
        /// <param name="model"></param>
        /// <param name="entity"></param>
        /// <returns></returns>
        PacketaShippingOption MapToEntity(PacketaShippingOptionModel model, PacketaShippingOption entity = null);

        /// <summary>
        /// Save localized Public Names
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="locales"></param>
        /// <returns></returns>
        Task SaveLocalesAsync(PacketaShippingOption entity, IList<PacketaShippingOptionLocalizedModel> locales);
        /// <summary>
        /// Duplicate packeta shipping option
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        Task<int> DuplicateAsync(PacketaShippingOptionModel model);
    }
}
