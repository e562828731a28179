using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Thorlabs.MotionControl.Tools.Logging;

namespace Thorlabs.MotionControl.Tools.Common
{
    public static class EnumAttribute
    {
        /// <summary>
        /// StringValueAttribute takes precedence over EventStringValueAttribute. s stays unchanged
        /// when neither attribute is present or when fieldInfo is null.
        /// </summary>
        private static bool GetStringFromAttribute(FieldInfo fieldInfo, ref string s)
        {
            if (fieldInfo != null)
            {

                // Get descriptionLog attribute, if not return
                var attributes = (StringValueAttribute[]) fieldInfo.GetCustomAttributes(typeof (StringValueAttribute), false);
                if (attributes != null && attributes.Length > 0)
                {
                    s = attributes[0].StringValue;
                    return true;
                }
                // Check for logging attribute
                var eventAttributes = (EventStringValueAttribute[])fieldInfo.GetCustomAttributes(typeof(EventStringValueAttribute), false);
                if (eventAttributes != null && eventAttributes.Length > 0)
                {
                    s = eventAttributes[0].StringValue;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Get value from an enum
        /// </summary>
        /// <param name="value">enum type</param>
        /// <returns>the enum string value, else enum ToString</returns>
        public static string GetStringValue(this Enum value)
        {
            // Get the type
            var type = value.GetType();

            // Get fieldinfo for this type
            var fieldInfo = type.GetField(value.ToString());

            // Check it exists
            if (fieldInfo == null)
            {
                return value.ToString();
            }

            var result = value.ToString();
            GetStringFromAttribute(fieldInfo, ref result);
            return result;
        }

        /// <summary>
        /// Get enum descriptions
        /// </summary>
        /// <param name="type">type</param>
        /// <returns>a string array of descriptions</returns>
        public static string[] EnumDescriptions(Type type)
        {
            var descriptions = new List<string>();

            if (type.BaseType == typeof(Enum))
            {
                foreach (var s in Enum.GetNames(type))
                {
                    var value = type.GetField(s);
                    var result = s;
                    GetStringFromAttribute(value, ref result);
                    descriptions.Add(result);
                }
            }
            return descriptions.ToArray();
        }

        /// <summary>
        /// Get enum descriptions
        /// </summary>
        /// <typeparam name="T">must be an enum</typeparam>
        /// <returns>a dictionary of T, string from the descriptions</returns>
        public static Dictionary<T, string> EnumDescriptions<T>()
        {
            // Get the type from the generic type
            var type = typeof(T);

            var dictionary = new Dictionary<T, string>();

            if (type.BaseType == typeof(Enum))
            {
                // Interrogate each value in the enum
                foreach (var t in type.GetEnumValues())
                {
                    var result = t.ToString();
                    // Get the value using reflection
                    GetStringFromAttribute(type.GetField(t.ToString()), ref result);

                    // Ensure no exception if same value appears twice
                    if (!dictionary.ContainsKey((T)t))
                    {
                        // Add it to the dictionary
                        dictionary.Add((T)t, result);
                    }
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Get all the possible values of an enum
        /// </summary>
        /// <typeparam name="T">enum type</typeparam>
        /// <returns>list of all enums</returns>
        public static List<T> EnumValues<T>()
        {
            // Get the type from the generic type
            var type = typeof(T);

            var list = new List<T>();

            if (type.BaseType == typeof(Enum))
            {
                // Interrogate each value in the enum
                foreach (var t in type.GetEnumValues())
                {
                    list.Add((T)t);
                }
            }

            return list;
        }

        /// <summary>
        /// Matches either the member name or its attribute text, checking the name first for each
        /// member. Non-enum T returns false with default(T).
        /// </summary>
        public static bool ParseFromDescription<T>(string description, out T result)
        {
            result = default(T);

            // Get the type from the generic type
            var type = typeof(T);

            if (type.BaseType == typeof(Enum))
            {
                // Interrogate each value in the enum
                foreach (var t in type.GetEnumValues())
                {
                    var value = t.ToString();

                    // Get description from the attribute
                    if (value == description)
                    {
                        result = (T) t;
                        return true;
                    }
                    
                    GetStringFromAttribute(type.GetField(t.ToString()), ref value);
                    if (value == description)
                    {
                        result = (T)t;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Only attribute text is matched, never member names. An empty description never matches.
        /// Returns null when nothing matches, and throws for a non-enum type.
        /// </summary>
        public static object ParseFromDescription(Type type, string description)
        {
            var values = Enum.GetValues(type);

            foreach (var value in values)
            {
                var field = type.GetField(value.ToString());
                var str = string.Empty;

                GetStringFromAttribute(field, ref str);

                if (!string.IsNullOrEmpty(str) && str == description)
                {
                    return value;
                }
            }

            return null;
        }

        /// <summary>
        /// Example: (MyEnum)99 with no defined member 99 returns defaultValue. T must be an enum
        /// type, or Enum.IsDefined throws.
        /// </summary>
        public static T ValidateValue<T>(this T value, T defaultValue)
        {
            if (!Enum.IsDefined(typeof(T), value))
            {
                return defaultValue;
            }
            return value;
        }
    }
}
