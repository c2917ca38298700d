/*
 * Outcome codes held in ActionStatus; WebBaseApiCaller and CreateApiRequest set Succes or Error.
 */
namespace Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.DTOs
{
    public enum ActionStatusResult
    {
        Succes,
        Error,
        ErrorLoad,
        ErrorSave,
        AlreadyExists,
        UserAlreadyExists
    }
}
