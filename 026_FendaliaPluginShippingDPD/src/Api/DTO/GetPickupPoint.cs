/*
 * Maps a pickup point detail reply. An envelope with status text, a numeric code, a count and a
 * hash wraps one Data object. That object lists the point's address, contact, capability flags,
 * coordinates, photo and weekly hours, using the reply's snake_case keys as property names.
 */
namespace Fendalia.Plugin.Shipping.DPD.Api.DTO;

public class DPDPickupPointDetailDTO
{
    public string status { get; set; }
    public int code { get; set; }
    public int count { get; set; }
    public string hash { get; set; }
    public Data data { get; set; }
}

public class Data
{
    public string id { get; set; }
    public string company { get; set; }
    public string street { get; set; }
    public string city { get; set; }
    public int country_id { get; set; }
    public string house_number { get; set; }
    public string postcode { get; set; }
    public string phone { get; set; }
    public string fax { get; set; }
    public string email { get; set; }
    public string homepage { get; set; }
    public string pickup_network_type { get; set; }
    /// <summary>
    /// These allowed and open flags are ints rather than bools, so callers must test them as
    /// numbers.
    /// </summary>
    public int pickup_allowed { get; set; }
    public int return_allowed { get; set; }
    public int dropoff_allowed { get; set; }
    public int express_allowed { get; set; }
    public int cardpayment_allowed { get; set; }
    public int cod_allowed { get; set; }
    public int service { get; set; }
    public int open_weekend { get; set; }
    public float latitude { get; set; }
    public float longitude { get; set; }
    /// <summary>
    /// Each Hour gives a day number and name and separate morning and afternoon open and close
    /// times. The times are kept as strings, so nothing is parsed here.
    /// </summary>
    public Hour[] hours { get; set; }
    public string photo { get; set; }
}

public class Hour
{
    public int day { get; set; }
    public string dayName { get; set; }
    public string openMorning { get; set; }
    public string closeMorning { get; set; }
    public string openAfternoon { get; set; }
    public string closeAfternoon { get; set; }
}
