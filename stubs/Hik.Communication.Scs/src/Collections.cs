// Stand-in for Hik.Collections of the Hik SCS remote-call library (not served on NuGet): a locked sorted list.
using System.Collections.Generic;

namespace Hik.Collections
{
    /// <summary>A sorted list that may be used from several threads; a missing key reads as default.</summary>
    public class ThreadSafeSortedList<TK, TV>
    {
        private readonly SortedList<TK, TV> _items = new SortedList<TK, TV>();

        public TV this[TK key]
        {
            get { lock (_items) { TV value; return _items.TryGetValue(key, out value) ? value : default(TV); } }
            set { lock (_items) _items[key] = value; }
        }

        public bool ContainsKey(TK key) { lock (_items) return _items.ContainsKey(key); }

        public bool Remove(TK key) { lock (_items) return _items.Remove(key); }

        public List<TV> GetAllItems() { lock (_items) return new List<TV>(_items.Values); }
    }
}
