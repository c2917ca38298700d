/*
 * Lists return channel choices, with an explicit integer fixed for each member.
 */
namespace Fendalia.Plugin.Shipping.PPL.Models.DTOs;

public enum EpsApiMyApi2BusinessEnumsConstReturnChannel
{
    Email = 0,

    Ftp = 1,

    None = 2
}
