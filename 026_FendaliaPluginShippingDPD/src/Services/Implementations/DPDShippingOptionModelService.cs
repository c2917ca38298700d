/*
 * Prepares and saves the admin model for DPD shipping options, translating between
 * DPDShippingOption entities and DPDShippingOptionModel along with their per-language PublicName
 * and PublicDescription. Preparing a model adds one locale entry per language, and editing also
 * loads each language's stored values. Create, update and duplicate first persist the entity
 * through IDPDShippingOptionService and then store the locale values against it. Update and delete
 * return false when the id is not found.
 */
using Fendalia.Plugin.Shipping.DPD.Core.Domain;
using Fendalia.Plugin.Shipping.DPD.Presentation.Models;
using Fendalia.Plugin.Shipping.DPD.Services.Helpers;
using Fendalia.Plugin.Shipping.DPD.Services.Interfaces;
using Nop.Core.Domain.Localization;
using Nop.Services.Localization;
using Nop.Web.Framework.Models.Extensions;

namespace Fendalia.Plugin.Shipping.DPD.Services.Implementations
{
    public class DPDShippingOptionModelService : IDPDShippingOptionModelService
    {
        private readonly IDPDShippingOptionService _optionService;
        private readonly ILanguageService _languageService;
        private readonly ILocalizedEntityService _localizedEntityService;
        private readonly ILocalizationService _localizationService;


        public DPDShippingOptionModelService(
            IDPDShippingOptionService optionService,
            ILanguageService languageService,
            ILocalizedEntityService localizedEntityService,
            ILocalizationService localizationService
        )
        {
            _optionService = optionService;
            _languageService = languageService;
            _localizedEntityService = localizedEntityService;
            _localizationService = localizationService;
        }

        public async Task<DPDShippingOptionModel> PrepareCreateModelAsync()
        {
            var model = new DPDShippingOptionModel();
            // A new model gets an empty locale entry for every language so the form shows a field
            // for each.
            await EnsureLocalesAsync(model);
            return model;
        }

        public async Task<DPDShippingOptionModel> PrepareEditModelAsync(int id)
        {
            var entity = await _optionService.GetByIdAsync(id);
            // A null model tells the caller that no option has this id.
            if (entity == null) return null;

            var model = MapEntityToModel(entity);
            await EnsureLocalesAsync(model);

            // The two false arguments request the stored translation only, with no fallback to the
            // entity's own value, so a language without a translation shows an empty field rather
            // than the default text.
            foreach (var locale in model.Locales)
            {
                locale.PublicName = await _localizationService
                    .GetLocalizedAsync(entity, e => e.PublicName, locale.LanguageId, false, false);

                locale.PublicDescription = await _localizationService
                    .GetLocalizedAsync(entity, e => e.PublicDescription, locale.LanguageId, false, false);
            }

            return model;
        }

        public async Task<DPDShippingOption> CreateOptionAsync(DPDShippingOptionModel model)
        {
            var entity = MapModelToEntity(model);
            // The entity is inserted before its locales are saved, because localized values are
            // stored against the entity's Id.
            await _optionService.InsertAsync(entity);

            await SaveLocalesAsync(entity, model);

            return entity;
        }

        public async Task<bool> UpdateOptionAsync(DPDShippingOptionModel model)
        {
            // Only the Id is taken from the posted model to find the row; the other fields are
            // then copied onto the loaded entity, so the existing record is what gets updated.
            var entity = await _optionService.GetByIdAsync(model.Id);
            if (entity == null) return false;

            UpdateEntityFromModel(entity, model);
            await _optionService.UpdateAsync(entity);

            await SaveLocalesAsync(entity, model);

            return true;
        }

        public async Task<bool> DeleteOptionAsync(int id)
        {
            var entity = await _optionService.GetByIdAsync(id);
            if (entity == null) return false;

            await _optionService.DeleteAsync(entity);
            return true;
        }

        public async Task<int?> DuplicateOptionAsync(DPDShippingOptionModel model)
        {
            var newEntity = MapModelToEntity(model);
            // The copy keeps every posted field and locale but takes a name built from the
            // original InternalName by NameHelper.BuildCopyName.
            newEntity.InternalName = NameHelper.BuildCopyName(model.InternalName);

            await _optionService.InsertAsync(newEntity);

            // SaveLocalesAsync also returns on null locales, so this check only makes the skip
            // visible here.
            if (model.Locales != null)
            {
                await SaveLocalesAsync(newEntity, model);
            }

            // Returns the Id the entity holds after InsertAsync.
            return newEntity.Id;
        }

        // ============================================
        // PRIVATE MAPPING / HELPER METHODS
        // ============================================

        private static DPDShippingOptionModel MapEntityToModel(DPDShippingOption entity)
        {
            // Copies every scalar field; Locales is left unset here and is filled by
            // EnsureLocalesAsync.
            return new DPDShippingOptionModel
            {
                Id = entity.Id,
                InternalName = entity.InternalName,
                PublicName = entity.PublicName,
                PublicDescription = entity.PublicDescription,
                DisplayOrder = entity.DisplayOrder,
                Enabled = entity.Enabled,
                PickupPoint = entity.PickupPoint,
                AllowBoxDelivery = entity.AllowBoxDelivery,
                MinWeight = entity.MinWeight,
                MaxWeight = entity.MaxWeight,
                AllowedDimensionsFormula = entity.AllowedDimensionsFormula,
                MinOrderTotal = entity.MinOrderTotal,
                MaxOrderTotal = entity.MaxOrderTotal,
                TargetCountryIso2 = entity.TargetCountryIso2,
                Price = entity.Price,
                ForbidCashOnDeliveryPaymentMethod = entity.ForbidCashOnDeliveryPaymentMethod
            };
        }

        private static DPDShippingOption MapModelToEntity(DPDShippingOptionModel model)
        {
            // Id is copied as well, so create and duplicate pass on whatever Id the posted model
            // holds.
            return new DPDShippingOption
            {
                Id = model.Id,
                InternalName = model.InternalName,
                PublicName = model.PublicName,
                PublicDescription = model.PublicDescription,
                DisplayOrder = model.DisplayOrder,
                Enabled = model.Enabled,
                PickupPoint = model.PickupPoint,
                AllowBoxDelivery = model.AllowBoxDelivery,
                MinWeight = model.MinWeight,
                MaxWeight = model.MaxWeight,
                AllowedDimensionsFormula = model.AllowedDimensionsFormula,
                MinOrderTotal = model.MinOrderTotal,
                MaxOrderTotal = model.MaxOrderTotal,
                TargetCountryIso2 = model.TargetCountryIso2,
                Price = model.Price,
                ForbidCashOnDeliveryPaymentMethod = model.ForbidCashOnDeliveryPaymentMethod
            };
        }

        /// <summary>
        /// Uses the same field list as the two mappers except Id, which stays as loaded. A field
        /// added to the entity must be added to all three methods to round-trip.
        /// </summary>
        private static void UpdateEntityFromModel(DPDShippingOption entity, DPDShippingOptionModel model)
        {
            entity.InternalName = model.InternalName;
            entity.PublicName = model.PublicName;
            entity.PublicDescription = model.PublicDescription;
            entity.DisplayOrder = model.DisplayOrder;
            entity.Enabled = model.Enabled;
            entity.PickupPoint = model.PickupPoint;
            entity.AllowBoxDelivery = model.AllowBoxDelivery;
            entity.MinWeight = model.MinWeight;
            entity.MaxWeight = model.MaxWeight;
            entity.AllowedDimensionsFormula = model.AllowedDimensionsFormula;
            entity.MinOrderTotal = model.MinOrderTotal;
            entity.MaxOrderTotal = model.MaxOrderTotal;
            entity.TargetCountryIso2 = model.TargetCountryIso2;
            entity.Price = model.Price;
            entity.ForbidCashOnDeliveryPaymentMethod = model.ForbidCashOnDeliveryPaymentMethod;
        }

        // ---------------------
        // LOCALIZATION HELPERS
        // ---------------------
        private async Task EnsureLocalesAsync(DPDShippingOptionModel model)
        {
            // A posted model may arrive with null Locales, so the list is created before languages
            // are appended.
            model.Locales ??= new List<DPDShippingOptionLocalizedModel>();

            // Passing true includes hidden languages, so they can be translated as well.
            var languages = await _languageService.GetAllLanguagesAsync(true);
            // Existing entries keep their values, and only missing languages get a blank entry.
            // For example, a locale for language 1 with languages 1, 2 and 3 adds entries for 2
            // and 3, and a second call adds nothing.
            var existingLocaleIds = model.Locales.Select(l => l.LanguageId).ToHashSet();

            foreach (var lang in languages)
            {
                if (!existingLocaleIds.Contains(lang.Id))
                {
                    model.Locales.Add(new DPDShippingOptionLocalizedModel { LanguageId = lang.Id });
                }
            }
        }

        private async Task SaveLocalesAsync(DPDShippingOption entity, DPDShippingOptionModel model)
        {
            // A null Locales list leaves the stored translations as they are.
            if (model.Locales == null) 
                return;

            foreach (var locale in model.Locales)
            {
                // Both fields are written for every locale entry, including blank ones, keyed by
                // the entity and the entry's LanguageId.
                await _localizedEntityService.SaveLocalizedValueAsync(entity, e => e.PublicName, locale.PublicName, locale.LanguageId);
                await _localizedEntityService.SaveLocalizedValueAsync(entity, e => e.PublicDescription, locale.PublicDescription, locale.LanguageId);
            }
        }
    }
}
