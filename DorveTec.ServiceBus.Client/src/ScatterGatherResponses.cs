/*
 * Keeps the successful responses and the exceptions from a scatter-gather request in two separate
 * lists, and exposes both along with a count of the responses.
 */
using System;
using System.Collections.Generic;

namespace DorveTec.ServiceBus.Client
{
    public class ScatterGatherResponses<TResponse>
    {
        private readonly List<TResponse> _responses;

        private readonly List<Exception> _errors;

        public ScatterGatherResponses()
        {
            _responses = new List<TResponse>();
            _errors = new List<Exception>();
        }

        public void AddError(Exception error)
        {
            _errors.Add(error);
        }

        public void AddResponse(TResponse response)
        {
            _responses.Add(response);
        }

        /// <summary>
        /// Returns the underlying list itself, so responses added later show up through it.
        /// </summary>
        public IEnumerable<TResponse> Responses
        {
            get { return _responses; }
        }
        public IEnumerable<Exception> Errors
        {
            get { return _errors; }
        }

        /// <summary>
        /// Counts successful responses only; recorded errors are not included.
        /// </summary>
        public int NoResponses
        {
            get { return _responses == null ? 0 : _responses.Count; }
        }
    }
}
