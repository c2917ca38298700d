/*
 * Holds the API base URL that the plugin saves on install and that ApiCallerFactory reads back by
 * key.
 */
using Nop.Core.Configuration;

namespace Fendalia.Plugin.Misc.S5SynchroCore
{
	public class CreateApiRequestSettings : ISettings
	{
		public string MS5ApiUrl { get; set; }
	}
}
