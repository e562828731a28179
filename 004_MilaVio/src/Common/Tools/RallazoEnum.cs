using System;

namespace MilaVio.Common.Tools
{
    /// <summary>
    /// Wraps an enum value. Derived classes give it a display name (Name) and a stored text form
    /// (InvariantName); both default to the enum member's own name.
    /// </summary>
    public class RallazoEnum<T> where T : struct, Enum
    {
        public T Value { get; set; }

        public RallazoEnum(T value)
        {
            Value = value;
        }

        /// <summary>
        /// Display name of the value.
        /// </summary>
        public virtual string Name()
        {
            return GetEnumName(Value);
        }

        /// <summary>
        /// Culture-independent name of the value, for files.
        /// </summary>
        public virtual string InvariantName()
        {
            return GetEnumName(Value);
        }

        /// <summary>
        /// The member name of the value (it is stored in files, so it is never translated); a value
        /// with no member gives its number.
        /// </summary>
        public static string GetEnumName(T value)
        {
            return Enum.GetName(typeof(T), value) ?? value.ToString();
        }

        /// <summary>
        /// The member name of the value; setting it to a name that is no member throws.
        /// </summary>
        public string EnumName
        {
            get { return GetEnumName(Value); }
            set { Value = (T)Enum.Parse(typeof(T), value); }
        }

        /// <summary>
        /// Every member of the enum, in declaration value order.
        /// </summary>
        public static T[] Values()
        {
            return (T[])Enum.GetValues(typeof(T));
        }

        public override string ToString()
        {
            return Name();
        }

        public override bool Equals(object obj)
        {
            if (obj is RallazoEnum<T> other)
                return Value.Equals(other.Value);
            if (obj is T value)
                return Value.Equals(value);
            return false;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public static implicit operator RallazoEnum<T>(T value)
        {
            return new RallazoEnum<T>(value);
        }

        public static implicit operator T(RallazoEnum<T> value)
        {
            return value.Value;
        }

        /// <summary>
        /// Two wrappers are equal when they hold the same value (or are both null); a bare value
        /// compares through the conversion above.
        /// </summary>
        public static bool operator ==(RallazoEnum<T> left, RallazoEnum<T> right)
        {
            if (ReferenceEquals(left, right))
                return true;
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
                return false;
            return left.Value.Equals(right.Value);
        }

        public static bool operator !=(RallazoEnum<T> left, RallazoEnum<T> right)
        {
            return !(left == right);
        }
    }
}
