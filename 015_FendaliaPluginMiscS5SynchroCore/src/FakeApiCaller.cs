/*
 * In-memory IApiCaller whose reads return whatever the supplied delegate produces, marked as
 * success. Any filter passed in is ignored. The write calls and the raw-string call throw
 * NotImplementedException.
 */
using Fendalia.Plugin.Misc.S5SynchroCore.DTOs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fendalia.Plugin.Misc.S5SynchroCore
{
	public class FakeApiCaller<T> : IApiCaller<T>
	{
		private Func<T[]> _ObjectGetter;

		public FakeApiCaller(Func<T[]> objectGetter)
		{
			_ObjectGetter = objectGetter;
		}

		public RequestStatus<T[]> Get()
		{
			return new RequestStatus<T[]>(_ObjectGetter()) { Status = { ActionResult = ActionStatusResult.Succes } };
		}

		public RequestStatus<T[]> Get(Filter request)
		{
			return new RequestStatus<T[]>(_ObjectGetter()) { Status = { ActionResult = ActionStatusResult.Succes } };
		}

		public RequestStatus<T> GetSingle()
		{
			// The delegate runs on every call; First() throws InvalidOperationException when it
			// returns an empty array.
			return new RequestStatus<T>(_ObjectGetter().First()) { Status = { ActionResult = ActionStatusResult.Succes } };
		}

		public RequestStatus<T> GetSingle(Filter request)
		{
			return new RequestStatus<T>(_ObjectGetter().First()) { Status = { ActionResult = ActionStatusResult.Succes } };
		}

		public RequestStatus<string> GetSingleString()
		{
			throw new NotImplementedException();
		}

		public RequestStatus<T> Insert(T request)
		{
			throw new NotImplementedException();
		}

		public RequestStatus<TResponse> Insert<TRequest, TResponse>(TRequest request)
		{
			throw new NotImplementedException();
		}

		public RequestStatus<T> Update(T request)
		{
			throw new NotImplementedException();
		}

		public IEnumerable<RequestStatus<T>> Update(IEnumerable<T> request)
		{
			throw new NotImplementedException();
		}
	} 
}
