using System.ComponentModel;

namespace Fendalia.Plugin.Shipping.PPL.Core.Enums;

/// <summary>
/// Member names are carrier service codes and must match them exactly. Values are implicit and
/// positional, so inserting or reordering members renumbers every later one; append new codes at
/// the end if values are stored as integers. The Description text is the English label, while the
/// summary keeps the carrier's own wording.
/// </summary>
public enum PPLService
{
    /// <summary>
    /// Transportní náklady
    /// </summary>
    [Description("Transport costs")]
    B2OC,
    /// <summary>
    /// Mýtné
    /// </summary>
    [Description("Toll")]
    TOLL,
    /// <summary>
    /// Příplatek za palivo
    /// </summary>
    [Description("Fuel surcharge")]
    FUEL,
    /// <summary>
    /// Dobírka
    /// </summary>
    [Description("COD")]
    COD,
    /// <summary>
    /// Navýšení poplatku za pojištění zásilky
    /// </summary>
    [Description("Increased Shipment Protection Fee")]
    INSR,
    /// <summary>
    /// Garantovaný VD - výstupní doklad předáván na předepsané adrese
    /// </summary>
    [Description("Garantované VD")]
    EDG,
    /// <summary>
    /// Doručení od dveří k dveřím
    /// </summary>
    [Description("DTD")]
    DTD,
    /// <summary>
    /// Osobní vyzvednutí
    /// </summary>
    [Description("Personal pickup")]
    PPCK,
    /// <summary>
    /// Atypická rozměrná zásilka
    /// </summary>
    [Description("Atyp SPR")]
    ASPR,
    /// <summary>
    /// Vrácení dokumentů odesílateli
    /// </summary>
    [Description("Documents Back")]
    DB,
    /// <summary>
    /// Přeprava přes centrální překladiště
    /// </summary>
    [Description("Transportation by central transit")]
    DCEB,
    /// <summary>
    /// Překládka zboží na palety
    /// </summary>
    [Description("Transshipment of goods")]
    PREP,
    /// <summary>
    /// Úhrada kartou
    /// </summary>
    [Description("Payment by card")]
    PBC,
    /// <summary>
    /// Poplatek za přepravu
    /// </summary>
    [Description("TCP Fee")]
    TCPF,
    /// <summary>
    /// Jiné
    /// </summary>
    [Description("Other")]
    OSTA,
    /// <summary>
    /// Mýtné v zahraničí
    /// </summary>
    [Description("Toll abroad")]
    TLSK,
    /// <summary>
    /// Příkaz k dopravě
    /// </summary>
    [Description("Transport order")]
    OBJP,
    /// <summary>
    /// Atypická zásilka
    /// </summary>
    [Description("Atypical Package")]
    ATPB,
    /// <summary>
    /// ADR LQ
    /// </summary>
    [Description("ADR LQ")]
    ADRL,
    /// <summary>
    /// Sobotní vyzvednutí
    /// </summary>
    [Description("Saturday pickup")]
    SOSV
}

/// <summary>
/// Members are listed in the usual order of a pickup-point parcel's life, but values are implicit
/// and positional, so reordering changes any stored integers. The last three are outcomes that can
/// happen outside that order.
/// </summary>
public enum PickupPointStatus
{
    /// <summary>
    /// The point of pickup was created for this order / customer
    /// </summary>
    Created,

    /// <summary>
    /// The point of pickup is set for an order and has not yet been sent to Ppl
    /// </summary>
    LinkedToNopOrder,

    /// <summary>
    /// Order for shpment created by nop and send to ppl
    /// </summary>
    OrderCreatedByPPL,

    /// <summary>
    /// Shipment sent to pickup point
    /// </summary>
    PackageSentToPPL,

    /// <summary>
    /// Order accepted - package sent to pickup point
    /// </summary>
    AcceptedByPPL,

    /// <summary>
    /// Package on the way for pickup point
    /// </summary>
    BeingDelivered,

    /// <summary>
    /// Package waiting in pickup point
    /// </summary>
    InPickupPoint,

    /// <summary>
    /// Package Has been collected - order completed
    /// </summary>
    PickedUpByCustomer,

    /// <summary>
    /// Package returned to sender (on the way back)
    /// </summary>
    ReturnedToSender,

    /// <summary>
    /// Delivery failed (e.g. wrong address)
    /// </summary>
    DeliveryFailed,

    /// <summary>
    /// Shipment cancelled by sender prior to delivery
    /// </summary>
    CancelledBySender,

    /// <summary>
    /// Delivery to pickup point was delayed
    /// </summary>
    DeliveryDelayed,
}
