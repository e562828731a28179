namespace Thorlabs.MotionControl.Tools.Logging
{

    using System;

    /// <summary>Used to note the relevant string value associated with enumerator items in EventCatagory.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class EventStringValueAttribute : Attribute
    {

        #region Construction
        /// <summary>
        /// Initializes a new instance of the <see cref="T:System.Object" /> class.
        /// </summary>
        public EventStringValueAttribute(string value)
        {
            // Holds the display text for an enum field.
            StringValue = value;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the string value of the enumerator entry.
        /// </summary>
        /// <value>The string value.</value>
        public string StringValue { get; set; }

        #endregion
    }
}
