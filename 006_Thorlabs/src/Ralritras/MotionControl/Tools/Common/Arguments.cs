using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Ralritras.MotionControl.Tools.Common
{
    /// <summary>
    /// Maps each switch name to its value. Switches given without a value map to "true".
    /// </summary>
    public class Arguments : Dictionary<String, String>
    {
        /// <summary>
        /// Parameter constructor. Takes arguments as an IEnumerable of Strings
        /// </summary>
        /// <param name="args">The arguments that were parsed in to Program.Main</param>
        public Arguments(IEnumerable<String> args)
        {
            // Splits off a leading "-", "--" or "/", then the first "=" or ":". With a limit of 3,
            // further separators stay inside the value.
            Regex splitter = new Regex(@"^-{1,2}|^/|=|:", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            Regex remover = new Regex(@"^['""]?(.*?)['""]?$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            String parameter = null;
            String[] parts;

            // Valid parameters forms:
            // {-,/,--}param{ ,=,:}((",')value(",'))
            // Examples: 
            // -param1 value1 --param2 /param3:"Test-:-work" 
            //   /param4=happy -param5 '--=nice=--'

            foreach (var tempArg in args)
            {
                // Look for new parameters (-,/ or --) and a possible enclosed value (=,:)
                parts = splitter.Split(tempArg.ToLower(), 3);

                // One part means a bare value. Two parts mean a switch with no inline value. Three
                // parts mean a switch with an inline value.
                switch (parts.Length)
                {
                    // Found a value (for the last parameter found (space separator))
                    case 1:
                        if (parameter != null)
                        {
                            // The first occurrence of a switch wins. Later duplicates are dropped.
                            if (!ContainsKey(parameter))
                            {
                                // Strips one optional quote from each end of the value.
                                parts[0] = remover.Replace(parts[0], "$1");

                                Add(parameter, parts[0]);
                            }
                            parameter = null;
                        }
                        // else Error: no parameter waiting for a value (skipped)
                        break;

                    // Found just a parameter
                    case 2:
                        // The last parameter is still waiting. With no value, set it to true.
                        if (parameter != null)
                        {
                            if (!ContainsKey(parameter))
                            {
                                Add(parameter, "true");
                            }
                        }
                        // Held until the next argument shows whether this switch has a separate
                        // value.
                        parameter = parts[1];
                        break;

                    // Parameter with enclosed value
                    case 3:
                        // The last parameter is still waiting. With no value, set it to true.
                        if (parameter != null)
                        {
                            if (!ContainsKey(parameter)) Add(parameter, "true");
                        }

                        parameter = parts[1];

                        // Remove possible enclosing characters (",')
                        if (!ContainsKey(parameter))
                        {
                            parts[2] = remover.Replace(parts[2], "$1");
                            Add(parameter, parts[2]);
                        }
                        parameter = null;
                        break;
                }
            }
            // In case a parameter is still waiting
            if (parameter != null)
            {
                // A trailing switch that has no value becomes a flag.
                if (!ContainsKey(parameter)) Add(parameter, "true");
            }
        }

        /// <summary>
        /// Reads an argument from two keys and returns it
        /// </summary>
        /// <param name="key1">The name of the first key</param>
        /// <param name="key2">The name of the second key</param>
        /// <returns>If found, the value in the argument for the specified key, null otherwise.</returns>
        public String ReadArguement(String key1, String key2)
        {
            // key1 takes precedence when both keys are present.
            if (ContainsKey(key1))
            {
                return this[key1];
            }
            else if (ContainsKey(key2))
            {
                return this[key2];
            }
            return null;
        }
    }
}
