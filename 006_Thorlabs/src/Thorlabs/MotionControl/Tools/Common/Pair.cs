/*
 * Holds two values as a mutable pair with value equality. XmlSerializer writes V1 as an XML
 * attribute and V2 as a child element.
 */
using System;
using System.Xml.Serialization;

namespace Thorlabs.MotionControl.Tools.Common
{
    /// <summary>
    /// For serializing a data pair
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="U"></typeparam>
    /// 
    [Serializable]
    public class Pair<T, U> : IEquatable<Pair<T, U>> 
    {
        public Pair()
        {
            V1 = default(T);
            V2 = default(U);
        }

        public Pair(T v1, U v2)
        {
            V1 = v1;
            V2 = v2;
        }

        /// <summary>
        /// Copies both members; reference-type values end up shared between the two pairs.
        /// </summary>
        public Pair(Pair<T, U> p)
        {
            V1 = p.V1;
            V2 = p.V2;
        }

        [XmlAttribute]
        public T V1 { get; set; }

        public U V2 { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as Pair<T,U>;
            if (other == null)
            {
                return false;    
            }
            return Equals(other);
        }

        public bool Equals(Pair<T,U> obj)
        {
            if (obj == null)
            {
                return false;
            }

            return V1.Equals(obj.V1) && V2.Equals(obj.V2);
        }

        public override int GetHashCode()
        {
            // A bitwise OR of the two hashes keeps equal pairs hashing alike; with int members,
            // (1, 2) hashes to 3.
            return V1.GetHashCode() | V2.GetHashCode();
        }
    }
}
