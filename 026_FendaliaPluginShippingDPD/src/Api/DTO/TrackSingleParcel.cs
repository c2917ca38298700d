/*
 * Maps the tracking reply for one parcel into parcel details and a list of events. ParcelInfo
 * describes sender, receiver and declared sender through the shared Party shape, which pairs a
 * PartyInfo with this namespace's Address and Contact classes. It also holds the parcel id and
 * number, service designation, routing, pickup point id and cash-on-delivery data. JsonProperty
 * attributes pin each key to its camelCase JSON name.
 */
using System.Collections.Generic;

namespace Fendalia.Plugin.Shipping.DPD.Api.DTO
{
    public class DPDSingleParcelTrackingResponse
    {
        [Newtonsoft.Json.JsonProperty("parcelInfo")]
        public ParcelInfo ParcelInfo { get; set; }

        [Newtonsoft.Json.JsonProperty("parcelEvents")]
        public List<ParcelEvent> ParcelEvents { get; set; } = new List<ParcelEvent>();
    }

    public class ParcelInfo
    {
        /// <summary>
        /// Sender, Receiver and DeclaredSender have no initializer, so each is null when the reply
        /// omits it.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("sender")]
        public Party Sender { get; set; }

        [Newtonsoft.Json.JsonProperty("receiver")]
        public Party Receiver { get; set; }

        [Newtonsoft.Json.JsonProperty("parcelId")]
        public int ParcelId { get; set; }

        [Newtonsoft.Json.JsonProperty("parcelNumber")]
        public string ParcelNumber { get; set; }

        [Newtonsoft.Json.JsonProperty("serviceDesignation")]
        public ServiceDesignation ServiceDesignation { get; set; }

        [Newtonsoft.Json.JsonProperty("routing")]
        public Routing Routing { get; set; }

        [Newtonsoft.Json.JsonProperty("declaredSender")]
        public Party DeclaredSender { get; set; }

        [Newtonsoft.Json.JsonProperty("pickupPointId")]
        public string PickupPointId { get; set; }

        [Newtonsoft.Json.JsonProperty("cod")]
        public CashOnDelivery Cod { get; set; }
    }

    public class Party
    {
        [Newtonsoft.Json.JsonProperty("info")]
        public PartyInfo Info { get; set; }

        [Newtonsoft.Json.JsonProperty("address")]
        public Address Address { get; set; }
    }

    public class PartyInfo
    {
        [Newtonsoft.Json.JsonProperty("name1")]
        public string Name1 { get; set; }

        [Newtonsoft.Json.JsonProperty("name2")]
        public string Name2 { get; set; }

        [Newtonsoft.Json.JsonProperty("contact")]
        public Contact Contact { get; set; }
    }

    public class ServiceDesignation
    {
        [Newtonsoft.Json.JsonProperty("code")]
        public string Code { get; set; }

        [Newtonsoft.Json.JsonProperty("combination")]
        public string Combination { get; set; }

        [Newtonsoft.Json.JsonProperty("prefix")]
        public string Prefix { get; set; }
    }
}
