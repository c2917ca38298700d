/*
 * Holds the plugin's fixed names and paths, plus the Czech texts the API returns in
 * ResultModel.Message for ping and login outcomes. These are constants in code, not locale
 * resources.
 */
namespace Fendalia.Plugin.Misc.EshopManager.Infrastructure;

/// <summary>
/// Constants for working with plugin.
/// </summary>
public static class EshopManagerDefaults
{
    /// <summary>
    /// Gets a plugin name
    /// </summary>
    public static string PluginSystemName => System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;

    /// <summary>
    /// Route path to plugin resources
    /// </summary>
    public static string PluginPath = $"/Plugins/{PluginSystemName}";

    #region Admin

    public static string EshopManagerAdminMenuItemSystemName => "EshopManager";

    #endregion

    #region Resource messages

    public static string ApiInfo_PingOk => "EshopManager API je dostupné.";

    public static string LoginInfo_LoginSuccesful => "Přihlášení bylo úspěšné.";
    /// <summary>
    /// Returned with 400 by both the login endpoint and the authentication filter when either
    /// credential is blank.
    /// </summary>
    public static string LoginWarning_MissingCredentials => "Login a heslo musí být vyplněné.";
    /// <summary>
    /// The LoginError_ texts are chosen by LoginErrorMessageHelper, with LoginError_Unknown
    /// covering any unlisted result.
    /// </summary>
    public static string LoginError_CustomerNotExist => "Uživatel neexistuje.";
    public static string LoginError_Deleted => "Účet je smazaný.";
    public static string LoginError_NotActive => "Účet není aktivní.";
    public static string LoginError_LockedOut => "Účet je dočasně zablokovaný.";
    public static string LoginError_WrongPassword => "Nesprávné heslo.";
    public static string LoginError_Unknown => "Přihlášení se nezdařilo.";

    #endregion
}
