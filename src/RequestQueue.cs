/*
 * Holds requests in insertion order, keyed by the request object itself, so lookups and removals
 * rely on the request's own equality.
 */
using System.Collections.ObjectModel;

namespace Elnerex.Wildcat.RestClient
{
    class RequestQueue : KeyedCollection<RestRequest, RestRequest>
    {
        public bool AddItem(RestRequest request)
        {
            if (request == null)
            {
                // Null and duplicate requests are refused with false, where a plain Add would
                // throw.
                return false;
            }
            if (Contains(request))
            {
                return false;
            }

            Add(request);
            return true;
        }

        protected override RestRequest GetKeyForItem(RestRequest request)
        {
            return request;
        }
    }
}
