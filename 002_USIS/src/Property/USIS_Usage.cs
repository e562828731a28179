/*
 * Holds the usage categories of a property, read from a YAML "ParameterType" sequence. Read clears
 * the list and then adds enum values for recognised strings in a fixed order. A present but
 * unrecognised or non-sequence entry defaults to factory. Clone builds an independent list so that
 * copies of a property can diverge.
 */
using System;
using System.Collections.Generic;
using System.Text;

using YamlDotNet.RepresentationModel;

namespace USIS.Property
{
    public class USIS_Usage
    {
        public List<EUSIS_Usage> Usages { get; set; } = new List<EUSIS_Usage>();

        public USIS_Usage()
        { }
        
        public USIS_Usage Clone()
        {
            USIS_Usage result = new USIS_Usage();
            // A new list is created so that later changes to the clone never reach the original.
            result.Usages = new List<EUSIS_Usage>(this.Usages.Count);
            foreach(EUSIS_Usage u in this.Usages)
            {
                result.Usages.Add(u);
            }
            return result;
        }

        public bool Contains(EUSIS_Usage usage)
            => Usages.Contains(usage);

        public override string ToString()
        {
            // The capacity is only an initial hint. The output looks like "Usage[acquisition
            // device ]", with a trailing space after each entry.
            System.Text.StringBuilder _builder = new System.Text.StringBuilder(Usages.Count + 2);
            _builder.Append("Usage[");
            foreach (EUSIS_Usage _u in Usages)
            {
                _builder.Append($"{_u.ToString()} ");
            }
            _builder.Append("]");
            return _builder.ToString();
        }

        public bool Read(YamlMappingNode node)
        {
            try
            {
                // Clearing first makes repeated reads replace the usages instead of accumulating
                // them. With no ParameterType key the list stays empty and Read still returns
                // true.
                Usages.Clear();
                if (node.Children.ContainsKey("ParameterType"))
                {
                    // A ParameterType that is not a sequence gives null, so no names are matched
                    // and the factory default applies.
                    YamlSequenceNode _parameter_type = node.Children["ParameterType"] as YamlSequenceNode;

                    if (_parameter_type != null)
                    {
                        // Each check only tests whether the name is present, so the list order
                        // follows these checks, not the YAML order.
                        if (_parameter_type.Children.Contains("connexion"))
                        {
                            Usages.Add(EUSIS_Usage.connexion);
                        }
                        if (_parameter_type.Children.Contains("acquisition"))
                        {
                            Usages.Add(EUSIS_Usage.acquisition);
                        }
                        if (_parameter_type.Children.Contains("device"))
                        {
                            Usages.Add(EUSIS_Usage.device);
                        }
                        if (_parameter_type.Children.Contains("factory"))
                        {
                            Usages.Add(EUSIS_Usage.factory);
                        }
                        if (_parameter_type.Children.Contains("monitoring"))
                        {
                            Usages.Add(EUSIS_Usage.monitoring);
                        }
                        // "source" and "light_source" both map to light_source, so listing both
                        // adds it twice.
                        if (_parameter_type.Children.Contains("source"))
                        {
                            Usages.Add(EUSIS_Usage.light_source);
                        }
                        if (_parameter_type.Children.Contains("light_source"))
                        {
                            Usages.Add(EUSIS_Usage.light_source);
                        }
                    }

                    // For example, ParameterType: [foo] yields the single usage factory.
                    if (Usages.Count == 0)
                    {
                        Usages.Add(EUSIS_Usage.factory);
                    }
                }
                return true;
            }
            catch (Exception )
            {
                // Any exception reports failure after the list has already been cleared.
                return false;
            }
        }
    }
}
