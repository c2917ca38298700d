/*
 * Newtonsoft.Json-mapped routing payload: Routing wraps MainRouting, which nests the destination
 * depot, the dispatch depot with its address, and the sort codes. Depot and DispatchDepot both
 * reuse DepotNumbers, so each carries the same long and short number pair.
 */
using Newtonsoft.Json;

namespace Fendalia.Plugin.Shipping.DPD.Api.DTO;

public class Routing
{
    [JsonProperty("main")]
    public MainRouting Main { get; set; }
}

public class MainRouting
{
    [JsonProperty("destinationDepot")]
    public Depot DestinationDepot { get; set; }

    [JsonProperty("dispatchDepot")]
    public DispatchDepot DispatchDepot { get; set; }

    /// <summary>
    /// Inside MainRouting, Routing holds RoutingInfo, not the outer Routing class.
    /// </summary>
    [JsonProperty("routing")]
    public RoutingInfo Routing { get; set; }
}

public class Depot
{
    [JsonProperty("depotNumbers")]
    public DepotNumbers DepotNumbers { get; set; }
}

public class DispatchDepot
{
    [JsonProperty("city")]
    public string City { get; set; }

    [JsonProperty("street")]
    public string Street { get; set; }

    [JsonProperty("postalCode")]
    public string PostalCode { get; set; }

    [JsonProperty("depotNumbers")]
    public DepotNumbers DepotNumbers { get; set; }

    [JsonProperty("countryAlpha2")]
    public string CountryAlpha2 { get; set; }
}

public class DepotNumbers
{
    [JsonProperty("longNumber")]
    public string LongNumber { get; set; }

    [JsonProperty("shortNumber")]
    public string ShortNumber { get; set; }
}

public class RoutingInfo
{
    /// <summary>
    /// The three sort-code JSON keys are upper-case, unlike the camelCase keys used elsewhere in
    /// this payload.
    /// </summary>
    [JsonProperty("DSORT")]
    public string Dsort { get; set; }

    [JsonProperty("OSORT")]
    public string Osort { get; set; }

    [JsonProperty("SSORT")]
    public string Ssort { get; set; }

    [JsonProperty("routingText")]
    public string RoutingText { get; set; }
}
