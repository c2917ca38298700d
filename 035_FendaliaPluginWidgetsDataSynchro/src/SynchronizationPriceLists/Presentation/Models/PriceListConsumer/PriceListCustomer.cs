using System.Collections.Generic;
using Nop.Web.Framework.Models;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Presentation.Models.PriceListConsumer;

/// <summary>
/// Represents a customer price list model used within the PriceListConsumer namespace.
/// </summary>
public partial record CustomerPriceListModel : BaseNopModel
{
    /// <summary>
    /// Gets or sets the identifier of the price list.
    /// </summary>
    public int PriceListId { get; set; }

    /// <summary>
    /// Gets or sets the name of the price list.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the code of the price list.
    /// </summary>
    public string Code { get; set; }

    /// <summary>
    /// Gets or sets the display order of the price list.
    /// </summary>
    public int Order { get; set; }
}

/// <summary>
/// Represents a model for managing customer price list associations.
/// Contains the customer identifier and a list of selected price list IDs.
/// </summary>
public partial record CustomerPriceListSelectedPriceListModel : BaseNopModel
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CustomerPriceListSelectedPriceListModel"/> class.
    /// Sets up the default collection for storing selected price list IDs.
    /// </summary>
    public CustomerPriceListSelectedPriceListModel()
    {
        // Starts empty, not null, so code can enumerate or add IDs at once; an empty list means no
        // price list is selected for the customer.
        SelectedPriceListIds = new List<int>();
    }

    /// <summary>
    /// Gets or sets the unique identifier of the customer.
    /// </summary>
    public int CustomerId { get; set; }

    /// <summary>
    /// Gets or sets a collection of price list IDs that are selected for this operation.
    /// The default value is an empty list of integers.
    /// </summary>
    public IList<int> SelectedPriceListIds { get; set; }
}

/// <summary>
/// Represents a model for price list customer mapping.
/// </summary>
public partial record PriceListCustomerMappingModel : BaseNopModel
{
    /// <summary>
    /// Gets or sets the identifier.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the code.
    /// </summary>
    public string Code { get; set; }

    /// <summary>
    /// Gets or sets the display order.
    /// </summary>
    public int Order { get; set; }
}

/// <summary>
/// Represents a paged list model for price list customer mappings.
/// </summary>
public partial record PriceListCustomerMappingPagedListModel : BasePagedListModel<PriceListCustomerMappingModel>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PriceListCustomerMappingPagedListModel"/> class.
    /// Sets up the search model for price list customer mappings.
    /// </summary>
    public PriceListCustomerMappingPagedListModel()
    {
        // Set here so the nested search model exists even when the paged list is built without
        // one.
        PriceListCustomerMappingSearchModel = new PriceListCustomerMappingSearchModel();
    }

    /// <summary>
    /// Gets or sets the search model for price list customer mappings.
    /// </summary>
    public PriceListCustomerMappingSearchModel PriceListCustomerMappingSearchModel { get; set; }
}

/// <summary>
/// Represents a search model for price list customer mappings.
/// </summary>
public partial record PriceListCustomerMappingSearchModel : BaseSearchModel
{
    /// <summary>
    /// Gets or sets the unique identifier of the customer.
    /// </summary>
    public int CustomerId { get; set; }
}

/// <summary>
/// Represents a paged list model for price lists with a search model.
/// </summary>
public partial record PriceListPagedListModel : BasePagedListModel<PriceListModel>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PriceListPagedListModel"/> class.
    /// Sets up the search model for the paged list.
    /// </summary>
    public PriceListPagedListModel()
    {
        // Set here so the nested search model exists even when the paged list is built without
        // one; model binding may still replace it.
        PriceListSearchModel = new PriceListSearchModel();
    }

    /// <summary>
    /// Gets or sets the search model for the price list results.
    /// </summary>
    public PriceListSearchModel PriceListSearchModel { get; set; }
}
