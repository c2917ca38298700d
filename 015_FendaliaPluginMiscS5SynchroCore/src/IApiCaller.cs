/*
 * Declares a generic contract for calling a remote API for one object type. It covers fetching
 * arrays or single items, with or without a filter, and updating or inserting, and each result is
 * wrapped in a request status.
 */
using Fendalia.Plugin.Misc.S5SynchroCore.DTOs;
using Newtonsoft.Json;

namespace Fendalia.Plugin.Misc.S5SynchroCore;

public enum SendingMethods
{
    POST,
    GET
}

public interface IApiCaller<TObject>
{
    public RequestStatus<TObject[]> Get();

    public RequestStatus<TObject[]> Get(Filter request);

    public RequestStatus<TObject> GetSingle();

    public RequestStatus<TObject> GetSingle(Filter request);

    public RequestStatus<TObject> Update(TObject request);

    public IEnumerable<RequestStatus<TObject>> Update(IEnumerable<TObject> request);

    public RequestStatus<TObject> Insert(TObject request);

    public RequestStatus<string> GetSingleString();

    public RequestStatus<TResponse> Insert<TRequest, TResponse>(TRequest request);
}
