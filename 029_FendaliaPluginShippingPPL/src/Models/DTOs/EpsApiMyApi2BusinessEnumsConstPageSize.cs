/*
 * Lists page size choices, with an explicit integer fixed for each member.
 */
namespace Fendalia.Plugin.Shipping.PPL.Models.DTOs;

public enum EpsApiMyApi2BusinessEnumsConstPageSize
{
    A4 = 0,

    Default = 1
}
