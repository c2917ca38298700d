/*
 * Backs the admin screens for XML feeds: it builds list, create and edit models from feed rows and
 * writes submitted forms back to the repository. Each feed's store assignment lives in store
 * mappings rather than on the row. An empty set of mapped store ids means the feed covers every
 * store, so LimitedToStores is always derived from whether any store id was selected. Create and
 * edit preparation fill the language, currency and store drop-downs last, because their Selected
 * flags are read from ids already set on the model.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fendalia.Plugin.Misc.XMLFeedsGeneral.Presentation.Models;
using Fendalia.Plugin.Misc.XMLFeedsGeneral.Services.Interfaces;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using Nop.Core;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Stores;

namespace Fendalia.Plugin.Misc.XMLFeedsGeneral.Services.Implementations;

public class XmlFeedsAdminService : IXmlFeedsAdminService
{
    private readonly IRepository<Core.Domain.XMLFeed> _feedRepository;
    private readonly ILanguageService _languageService;
    private readonly ICurrencyService _currencyService;
    private readonly IWebHelper _webHelper;
    private readonly IStoreService _storeService;
    private readonly IStoreMappingService _storeMappingService;

    public XmlFeedsAdminService(IRepository<Core.Domain.XMLFeed> feedRepository, ILanguageService languageService, ICurrencyService currencyService, IWebHelper webHelper, IStoreService storeService, IStoreMappingService storeMappingService)
    {
        _feedRepository = feedRepository;
        _languageService = languageService;
        _currencyService = currencyService;
        _webHelper = webHelper;
        _storeService = storeService;
        _storeMappingService = storeMappingService;
    }

    public async Task<XmlFeedListModel> PrepareFeedListModelAsync()
    {
        // Rows are only read to build display models here, so change tracking is switched off.
        List<Core.Domain.XMLFeed> feeds = await _feedRepository.Table.AsNoTracking().ToListAsync();
        var baseUrl = _webHelper.GetStoreLocation().TrimEnd('/');
        IList<Store> allStores = await _storeService.GetAllStoresAsync();

        var model = new XmlFeedListModel();
        foreach (Core.Domain.XMLFeed feed in feeds)
        {
            // One mapping query runs per feed, so the number of calls grows with the feed count.
            IList<StoreMapping> storeMappings = await _storeMappingService.GetStoreMappingsAsync(feed);
            List<int> storeIds = [.. storeMappings.Select(x => x.StoreId)];
            // Names come only from stores that still exist in allStores, so a mapped id with no
            // matching store adds no name; a feed with no mappings shows the all-shops label.
            var storeNames = storeIds.Any()
                ? string.Join(", ", allStores.Where(s => storeIds.Contains(s.Id)).Select(s => s.Name))
                : "Všechny shopy";

            model.Feeds.Add(new XmlFeedListItemModel
            {
                Id = feed.Id,
                FeedUrl = feed.FeedUrl,
                IsEnabled = feed.IsEnabled,
                LanguageId = feed.LanguageId,
                CurrencyId = feed.CurrencyId,
                XsltTransformation = feed.XsltTransformation,
                FullFeedUrl = baseUrl + "/feed/" + feed.FeedUrl,
                SelectedStoreIds = storeIds,
                StoreNames = storeNames
            });
        }
        return model;
    }

    public async Task<XmlFeedListItemModel> PrepareCreateModelAsync()
    {
        // A new feed starts enabled; all other fields keep their defaults until the form is
        // posted.
        var model = new XmlFeedListItemModel
        {
            IsEnabled = true
        };
        await PrepareLanguagesAndCurrenciesAsync(model);
        await PrepareStoresAsync(model);
        return model;
    }

    public async Task CreateFeedAsync(XmlFeedListItemModel model)
    {
        // Selecting two stores gives LimitedToStores true and two mappings; selecting none gives
        // false and no mappings.
        var entity = new Core.Domain.XMLFeed
        {
            FeedUrl = model.FeedUrl,
            IsEnabled = model.IsEnabled,
            LanguageId = model.LanguageId,
            CurrencyId = model.CurrencyId,
            XsltTransformation = model.XsltTransformation,
            LimitedToStores = model.SelectedStoreIds.Any()
        };
        // The row is inserted first so the entity carries its Id when the mappings below reference
        // it.
        await _feedRepository.InsertAsync(entity);

        foreach (int selectedId in model.SelectedStoreIds)
        {
            await _storeMappingService.InsertStoreMappingAsync(entity, selectedId);
        }
    }

    public async Task<XmlFeedListItemModel?> PrepareEditModelAsync(int feedId)
    {
        Core.Domain.XMLFeed? entity = await _feedRepository.GetByIdAsync(feedId);
        // A null result tells the caller that no feed has this id.
        if (entity is null)
        {
            return null;
        }

        // Store ids are copied into SelectedStoreIds before PrepareStoresAsync runs, so the
        // matching drop-down entries come out selected.
        IList<StoreMapping> storeMappings = await _storeMappingService.GetStoreMappingsAsync(entity);

        var model = new XmlFeedListItemModel
        {
            Id = entity.Id,
            FeedUrl = entity.FeedUrl,
            IsEnabled = entity.IsEnabled,
            LanguageId = entity.LanguageId,
            CurrencyId = entity.CurrencyId,
            XsltTransformation = entity.XsltTransformation,
            SelectedStoreIds = [.. storeMappings.Select(x => x.StoreId)]
        };
        await PrepareLanguagesAndCurrenciesAsync(model);
        await PrepareStoresAsync(model);
        return model;
    }

    public async Task UpdateFeedAsync(XmlFeedListItemModel model)
    {
        Core.Domain.XMLFeed? entity = await _feedRepository.GetByIdAsync(model.Id);
        if (entity is null)
        {
            // An update for an unknown id returns without writing anything.
            return;
        }

        entity.FeedUrl = model.FeedUrl;
        entity.IsEnabled = model.IsEnabled;
        entity.LanguageId = model.LanguageId;
        entity.CurrencyId = model.CurrencyId;
        entity.XsltTransformation = model.XsltTransformation;
        entity.LimitedToStores = model.SelectedStoreIds.Any();
        await _feedRepository.UpdateAsync(entity);

        // Mappings are replaced wholesale: changing stores {1,2} to {2,3} deletes both old rows
        // and inserts 2 and 3, even though 2 was unchanged.
        IList<StoreMapping> storeMappings = await _storeMappingService.GetStoreMappingsAsync(entity);
        foreach (StoreMapping entry in storeMappings)
        {
            await _storeMappingService.DeleteStoreMappingAsync(entry);
        }
        foreach (int selectedId in model.SelectedStoreIds)
        {
            await _storeMappingService.InsertStoreMappingAsync(entity, selectedId);
        }
    }

    public async Task PrepareLanguagesAndCurrenciesAsync(XmlFeedListItemModel model)
    {
        // Only published languages and currencies are offered. A feed whose saved language or
        // currency is unpublished gets no selected entry in that list.
        IList<Language> allLanguages = await _languageService.GetAllLanguagesAsync();
        model.AvailableLanguages = allLanguages
            .Where(l => l.Published)
            .Select(l => new SelectListItem
            {
                Text = l.Name,
                Value = l.Id.ToString(),
                Selected = l.Id == model.LanguageId
            })
            .ToList();

        IList<Currency> allCurrencies = await _currencyService.GetAllCurrenciesAsync();
        model.AvailableCurrencies = allCurrencies
            .Where(c => c.Published)
            .Select(c => new SelectListItem
            {
                Text = $"{c.CurrencyCode} ({c.Name})",
                Value = c.Id.ToString(),
                Selected = c.Id == model.CurrencyId
            })
            .ToList();
    }

    private async Task PrepareStoresAsync(XmlFeedListItemModel model)
    {
        IList<Store> allStores = await _storeService.GetAllStoresAsync();
        // Every store returned by the store service is listed, and an entry is selected when its
        // Id is in SelectedStoreIds.
        model.AvailableStores = allStores.Select(s => new SelectListItem
        {
            Text = s.Name,
            Value = s.Id.ToString(),
            Selected = model.SelectedStoreIds.Contains(s.Id)
        }).ToList();
    }
}
