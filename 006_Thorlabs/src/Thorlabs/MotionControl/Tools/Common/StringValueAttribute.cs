using System;

namespace Thorlabs.MotionControl.Tools.Common
{
    /// <summary>
    /// Holds the display text of an enum member; EnumAttribute.GetStringValue reads it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class StringValueAttribute : Attribute
    {
        public StringValueAttribute(string value)
        {
            StringValue = value;
        }

        public string StringValue { get; private set; }
    }
}
