/*
 * Writes an object out as indented text. The public Dump starts a StringBuilder, and the private
 * Dump and DumpItem then call each other recursively. Dump chooses the layout by type, and
 * DumpItem decides whether a value stays on its own line or opens a block one tab deeper.
 */
namespace Thorlabs.MotionControl.Tools.Logging
{
    using System.Collections;
    using System.Text;

    /// <summary>
    /// Writes an object out as indented text: dictionaries as "key = value" lines, other
    /// collections one item a line, nested collections one level deeper.
    /// </summary>
    public class ObjectDumper
    {
        public string Dump(object value)
        {
            var stringBuilder = new StringBuilder();
            Dump(stringBuilder, value, 0);
            return stringBuilder.ToString();
        }

        private static void Dump(StringBuilder stringBuilder, object value, int level)
        {
            var indent = new string('\t', level);
            // Dictionaries are tested before IEnumerable because they are enumerable too.
            // Otherwise each entry would print as "-" followed by a DictionaryEntry.
            if (value is IDictionary dictionary)
            {
                foreach (DictionaryEntry entry in dictionary)
                {
                    stringBuilder.Append(indent).Append(entry.Key).Append(" =");
                    DumpItem(stringBuilder, entry.Value, level);
                }
            }
            else if (value is IEnumerable items && !(value is string))
            {
                foreach (var item in items)
                {
                    stringBuilder.Append(indent).Append('-');
                    DumpItem(stringBuilder, item, level);
                }
            }
            else
            {
                // A null value prints as an empty line.
                stringBuilder.Append(indent).AppendLine(value?.ToString());
            }
        }

        private static void DumpItem(StringBuilder stringBuilder, object value, int level)
        {
            // Strings are enumerable, but they are printed whole. For example, a dictionary
            // holding a = [1, 2] gives the lines "a =", then "\t- 1" and "\t- 2".
            if (value is IEnumerable && !(value is string))
            {
                stringBuilder.AppendLine();
                Dump(stringBuilder, value, level + 1);
            }
            else
            {
                stringBuilder.Append(' ').AppendLine(value?.ToString());
            }
        }
    }
}
