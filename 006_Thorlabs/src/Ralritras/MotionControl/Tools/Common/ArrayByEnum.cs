using System;
using System.Collections.Generic;

namespace Ralritras.MotionControl.Tools.Common
{
    /// <summary>
    /// An array where indexes are defined as the types inside an enum (E).
    /// The value type (T) is stored for each index.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="E"></typeparam>
    public class ArrayByEnum<T, E> : List<T> where E : IConvertible
    {
        /// <summary>
        /// Fills the list with default values so every index below size can be read and written at
        /// once.
        /// </summary>
        public ArrayByEnum(int size) : base(size)
        {
            for (int i = 0; i < size; i++) Add(default(T));
        }

        public ArrayByEnum(int size, T value) : base(size)
        {
            for (int i = 0; i < size; i++) Add(value);
        }

        /// <summary>
        /// Copies the data, so the list's capacity and count match the array length.
        /// </summary>
        public ArrayByEnum(T[] data)
        {
            for (int i = 0; i < data.GetLength(0); i++) Add(data[i]);
        }

        /// <summary>
        /// Gets or sets the data where an index type is the given enum type, E.
        /// </summary>
        /// <param name="Index">The index.</param>
        /// <returns></returns>
        public T this[E Index]
        {
            get
            {
                // The enum is converted to its integer value, so members with out-of-range values
                // still compile.
                var I = Convert.ToInt32(Index);
                // Reads outside the bounds return the default value instead of throwing.
                if (I < 0 || I >= Count) return default(T);
                return base[I];
            }
            set
            {
                var I = Convert.ToInt32(Index);
                // Writes outside the bounds are silently dropped. The list never grows through
                // this indexer.
                if (I >= 0 && I < Count) base[I] = value;
            }
        }

        /// <summary>
        /// Returns true if the given index of type E is within the bounds of the array
        /// </summary>
        /// <param name="Index"></param>
        /// <returns></returns>
        public Boolean Has(E Index)
        {
            var I = Convert.ToInt32(Index);
            return I >= 0 && I < Count;
        }

        public override string ToString()
        {
            String S = "{";
            foreach (T item in this)
            {
                S += item + ",";
            }
            // Remove the last character, except if there are no items
            if (S != "{") S = S.Remove(S.Length-1);

            S += "}";
            return S;
        }
    }
}
