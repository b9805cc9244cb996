/*
 * Keeps objects under ids counting up from one; retrieving an id hands its object back and removes
 * it, so each id can be redeemed only once.
 */
using System;
using System.Collections.Generic;

namespace DORRAVEL.IHearYou.Core
{
    public class ViewModelStore
    {
        readonly Dictionary<int, Object> table = new Dictionary<int, object>();
        int count;

        public int StoreObject(Object o) {
            table[++count] = o;
            return count;
        }

        public Object RetrieveObject(int id) {
            // The dictionary indexer throws KeyNotFoundException for an id that was never stored
            // or was already retrieved.
            Object obj = table[id];
            table.Remove(id);
            return obj;
        }
    }
}
