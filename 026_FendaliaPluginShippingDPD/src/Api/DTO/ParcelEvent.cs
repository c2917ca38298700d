/*
 * Newtonsoft.Json mapping of one parcel tracking event: an id, a creation time, a status code with
 * its description, and a service code with an additional code.
 */
using System;
using Newtonsoft.Json;

namespace Fendalia.Plugin.Shipping.DPD.Api.DTO;

public class ParcelEvent
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("createdAt")]
    public DateTimeOffset? CreatedAt { get; set; }

    [JsonProperty("status")]
    public EventStatus Status { get; set; }

    [JsonProperty("service")]
    public EventService Service { get; set; }
}

public class EventStatus
{
    [JsonProperty("description")]
    public string Description { get; set; }

    [JsonProperty("statusCode")]
    public string StatusCode { get; set; }
}

public class EventService
{
    [JsonProperty("code")]
    public string Code { get; set; }

    [JsonProperty("additionalCode")]
    public string AdditionalCode { get; set; }
}
