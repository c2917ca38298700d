namespace Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.Enums
{
    /// <summary>
    /// Usable request methods for sendthing request
    /// </summary>
    public enum SendingMethods
    {
        /// <summary>
        /// ToString() of these names becomes the HTTP method, so the names must stay upper case.
        /// </summary>
        POST,
        GET
    }
}
