using Newtonsoft.Json;

namespace Fendalia.Plugin.Shipping.PPL.Api.DTOs;

/// <summary>
/// Answer of the client credentials sign-in; ExpiresIn is the token's lifetime in seconds.
/// </summary>
public class PPLTokenResponse
{
    [JsonProperty("access_token")]
    public string AccessToken { get; set; } = string.Empty;

    [JsonProperty("expires_in")]
    public int ExpiresIn { get; set; }
}
