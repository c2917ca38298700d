/*
 * Binds the web request behaviour of WebBaseApiCaller to one base URL, one authorization header
 * value and one endpoint name.
 */
using Fendalia.Plugin.Misc.S5SynchroCore.DTOs;

namespace Fendalia.Plugin.Misc.S5SynchroCore
{
	public sealed class ApiCaller<T> : WebBaseApiCaller<T>
	{
		public ApiCaller(string apiUrl, string authorization, string endpointMethod) : base(apiUrl, authorization, endpointMethod)
		{
		}
	}
}
