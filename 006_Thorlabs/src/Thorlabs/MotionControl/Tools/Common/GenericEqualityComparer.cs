/*
 * Wraps delegates in an IEqualityComparer so that lambdas can drive hashing collections and LINQ
 * set operations.
 */
using System;
using System.Collections.Generic;

namespace Thorlabs.MotionControl.Tools.Common
{
    public class GenericEqualityComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, T, bool> _comparer;
        private readonly Func<T, int> _hashCodeEvaluator;

        public GenericEqualityComparer(Func<T, T, bool> comparer)
        {
            _comparer = comparer;
        }

        public GenericEqualityComparer(Func<T, T, bool> comparer, Func<T, int> hashCodeEvaluator)
        {
            _comparer = comparer;
            _hashCodeEvaluator = hashCodeEvaluator;
        }

        public bool Equals(T x, T y)
        {
            return _comparer(x, y);
        }

        public int GetHashCode(T obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            // Without an evaluator the object's own hash is used, so the comparer delegate must
            // treat as equal only items whose own hashes already match.
            if (_hashCodeEvaluator == null)
            {
                return obj.GetHashCode();
            }

            return _hashCodeEvaluator(obj);
        }
    }
}
