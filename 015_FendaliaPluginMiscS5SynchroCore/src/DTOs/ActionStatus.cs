/*
 * Carries the outcome of one API call and, on failure, the error text built by the callers.
 */
namespace Fendalia.Plugin.Misc.S5SynchroCore.DTOs
{
	public class ActionStatus
	{
		public ActionStatusResult ActionResult { get; set; }
		public string ErrorDetail { get; set; }
	}
}
