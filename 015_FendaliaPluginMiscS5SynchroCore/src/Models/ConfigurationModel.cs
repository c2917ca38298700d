/*
 * Admin form model carrying the same API base URL field as CreateApiRequestSettings.
 */
using Nop.Web.Framework.Models;

namespace Fendalia.Plugin.Misc.S5SynchroCore.Models
{
	public record ConfigurationModel : BaseNopModel
	{
		public string MS5ApiUrl { get; set; }
	}
}
