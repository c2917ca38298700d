/*
 * Pairs the data returned by a call with an ActionStatus describing how the call went.
 */
namespace Fendalia.Plugin.Misc.S5SynchroCore.DTOs
{
	public class RequestStatus<TObject>
	{
		// VRACENA DATA
		public TObject DataObjects { get; protected set; }

		// STAV OPERACE
		public ActionStatus Status { get; protected set; }


		public RequestStatus(TObject data)
		{
			// Created here so callers can write Status = { ActionResult = ... } in object
			// initializers; that nested form needs an instance that already exists.
			Status = new ActionStatus();
			DataObjects = data;
		}
	}
}
