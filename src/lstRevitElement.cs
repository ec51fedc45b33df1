/*
 * Wraps a list of RevitElement records that can be appended, read by position, trimmed from the
 * front or back, and disposed together. Disposing the wrapper also disposes every element still in
 * the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelroVio
{
    public class lstRevitElement : IDisposable
    {
        private List<RevitElement> _list;
        public int Count { get { return _list.Count; } }

        public RevitElement ElementAt(int index)
        {
            // Returns null only when the list is empty. On a non-empty list, an index out of range
            // throws ArgumentOutOfRangeException.
            return _list.Count > 0 ? _list.ElementAt(index) : null ;
        }
        public void Add(RevitElement element)
        {
            _list.Add(element);
        }
        public void Clear()
        {
            _list.Clear();
        }
        public void RemoveFront(int iCount)
        {
            // If iCount is larger than Count, this throws ArgumentException.
            _list.RemoveRange(0, iCount);
        }
        public void RemoveLatest()
        {
            // On an empty list, RemoveAt(-1) throws ArgumentOutOfRangeException.
            _list.RemoveAt(_list.Count - 1);
        }

        public lstRevitElement(int iCapacity)
        {
            _list = new List<RevitElement>(iCapacity);
        }

        #region IDisposable Support
        public void Dispose()
        {
            // After Dispose the inner list is null: Dispose again does nothing, and any other call
            // on this object throws.
            if (_list == null) return;
            _list.TrimExcess();
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Each element is disposed before the list is dropped, so no element may still be
                // in use elsewhere afterwards.
                _list.ForEach(st => st.Dispose());
                _list.Clear();
                _list.TrimExcess();
                _list = null;
            }
        }

        ~lstRevitElement()
        {
            Dispose(false);
        }
        #endregion
    }
}
