/*
 * Lists label output formats, numbered explicitly from Jpeg = 0 to Zpl = 4.
 */
namespace Fendalia.Plugin.Shipping.PPL.Models.DTOs;

public enum EpsApiMyApi2WebConstantsConstLabelFormat
{
    Jpeg = 0,

    Pdf = 1,

    Png = 2,

    Svg = 3,

    Zpl = 4
}
