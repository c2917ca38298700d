namespace Fendalia.Plugin.Widgets.DataSynchronization.ApiCommunication.DTOs
{
    public class RequestStatus<TObject>
    {
        public TObject DataObjects { get; protected set; }
        public ActionStatus Status { get; protected set; }

        /// <summary>
        /// Status starts with its default, the first value, Succes, until the caller sets it.
        /// </summary>
        public RequestStatus(TObject data)
        {
            Status = new ActionStatus();
            DataObjects = data;
        }
    }

    public class ActionStatus
    {
        public ActionStatusResult ActionResult { get; set; }
        public string ErrorDetail { get; set; }
    }
}
