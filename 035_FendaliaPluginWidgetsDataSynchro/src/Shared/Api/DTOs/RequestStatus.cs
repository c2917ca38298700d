namespace Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.DTOs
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

        /// <summary>
        /// The same outcome with the data read as the response type; data of another type is dropped.
        /// </summary>
        public RequestStatus<TResponse> ToResponseStatus<TResponse>() =>
            new(DataObjects is TResponse data ? data : default!) { Status = { ActionResult = Status.ActionResult, ErrorDetail = Status.ErrorDetail } };
    }

    public class ActionStatus
    {
        public ActionStatusResult ActionResult { get; set; }
        public string ErrorDetail { get; set; }
    }
}
