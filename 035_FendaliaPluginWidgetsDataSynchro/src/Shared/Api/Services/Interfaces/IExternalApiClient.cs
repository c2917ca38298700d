/*
 * Typed client for one external object kind: it reads lists or single items, with or without a
 * Filter, and inserts, updates and tests the connection, wrapping every outcome in RequestStatus.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.DTOs;
using System.Collections.Generic;

namespace Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.Services.Interfaces
{
    public interface IExternalApiClient<TObject>
    {
        RequestStatus<TObject[]> Get();

        RequestStatus<TObject[]> Get(Filter request);

        RequestStatus<TObject> GetSingle();

        RequestStatus<TObject> GetSingle(Filter request);

        RequestStatus<TObject> Update(TObject request);

        /// <summary>
        /// The batch update yields one status per item, so failures can be told apart item by item.
        /// </summary>
        IEnumerable<RequestStatus<TObject>> Update(IEnumerable<TObject> request);

        RequestStatus<TObject> Insert(TObject request);

        RequestStatus<string> GetSingleString();

        RequestStatus<TResponse> Insert<TRequest, TResponse>(TRequest request);

        RequestStatus<ConnectionTestDTO> TestConnection();
    }
}
