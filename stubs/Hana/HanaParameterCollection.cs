// Stand-in for the SAP HANA client for .NET (Sap.Data.Hana, Sap.Data.Hana.v4.5.dll from the HANA
// client install; on no package registry). Written from SapProviderBase's calls; only the members it
// uses.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

namespace Sap.Data.Hana
{
    /// <summary>
    /// The parameters of a HanaCommand, in the order of the statement's "?" markers. A name may
    /// occur more than once when the same value is bound to several markers.
    /// </summary>
    public sealed class HanaParameterCollection : DbParameterCollection
    {
        private readonly List<HanaParameter> _items = new List<HanaParameter>();

        internal HanaParameterCollection()
        {
        }

        public override int Count => _items.Count;

        public override object SyncRoot => ((ICollection)_items).SyncRoot;

        /// <summary>
        /// Adds a parameter with the given value at the end of the collection.
        /// </summary>
        public HanaParameter AddWithValue(string parameterName, object value)
        {
            var parameter = new HanaParameter(parameterName, value);
            _items.Add(parameter);
            return parameter;
        }

        public override int Add(object value)
        {
            _items.Add(Cast(value));
            return _items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (var value in values)
                Add(value);
        }

        public override void Clear()
        {
            _items.Clear();
        }

        public override bool Contains(object value)
        {
            return value is HanaParameter parameter && _items.Contains(parameter);
        }

        public override bool Contains(string value)
        {
            return IndexOf(value) >= 0;
        }

        public override void CopyTo(Array array, int index)
        {
            ((ICollection)_items).CopyTo(array, index);
        }

        public override IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        public override int IndexOf(object value)
        {
            return value is HanaParameter parameter ? _items.IndexOf(parameter) : -1;
        }

        /// <summary>
        /// The first parameter with this name (names compare case-insensitively), or -1.
        /// </summary>
        public override int IndexOf(string parameterName)
        {
            return _items.FindIndex(x => string.Equals(x.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase));
        }

        public override void Insert(int index, object value)
        {
            _items.Insert(index, Cast(value));
        }

        public override void Remove(object value)
        {
            _items.Remove(Cast(value));
        }

        public override void RemoveAt(int index)
        {
            _items.RemoveAt(index);
        }

        public override void RemoveAt(string parameterName)
        {
            _items.RemoveAt(IndexOfExisting(parameterName));
        }

        protected override DbParameter GetParameter(int index)
        {
            return _items[index];
        }

        protected override DbParameter GetParameter(string parameterName)
        {
            return _items[IndexOfExisting(parameterName)];
        }

        protected override void SetParameter(int index, DbParameter value)
        {
            _items[index] = Cast(value);
        }

        protected override void SetParameter(string parameterName, DbParameter value)
        {
            _items[IndexOfExisting(parameterName)] = Cast(value);
        }

        private int IndexOfExisting(string parameterName)
        {
            var index = IndexOf(parameterName);
            if (index < 0)
                throw new IndexOutOfRangeException("No parameter named " + parameterName + " in the collection.");
            return index;
        }

        private static HanaParameter Cast(object value)
        {
            if (value is HanaParameter parameter)
                return parameter;
            throw new InvalidCastException("Only HanaParameter objects can be added to a HanaParameterCollection.");
        }
    }
}
