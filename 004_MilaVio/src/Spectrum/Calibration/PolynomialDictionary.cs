/*
 * Keeps a library of named calibration polynomials, each a coefficient array keyed by name, stored
 * as XML in the user context folder and exchangeable as semicolon-separated CSV. The single shared
 * instance is built on first access and filled from the XML file. Set writes the whole library
 * back through Save and WriteXml on each change, while Load and ReadXml rebuild it from scratch.
 * LoadCsv replaces the contents, whereas Merge adds another library after renaming clashing names
 * and leaves saving to the caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using MilaVio.Config;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;

namespace MilaVio.Spectrum.Calibration
{
    public class PolynomialDictionary : Dictionary<string, double[]>
    {
        /// <summary>
        /// Computed once when the type is initialized, so a later change of the user context folder
        /// in the configuration does not move this path.
        /// </summary>
        public static readonly string CONFIG_FILENAME = RallazoConfig.INSTANCE.UserContextFolder + @"\CalibrationPolynomials.xml";

        private static PolynomialDictionary s_instance = null;

        public static PolynomialDictionary INSTANCE
        {
            get
            {
                // The instance is created on first access only. When Load fails, including when
                // the XML file does not exist yet, the contents are cleared so callers get an
                // empty library rather than a partly read one.
                if (s_instance == null)
                {
                    s_instance = new PolynomialDictionary();

                    if (!s_instance.Load())
                    {
                        s_instance.Clear();
                    }
                }

                return s_instance;
            }
        }

        /// <summary>
        /// Add or update polynomial in calibration library
        /// </summary>
        public void Set(string name, double[] coefficients)
        {
            if (!this.ContainsKey(name))
            {
                base.Add(name, coefficients);
            }
            else
            {
                base[name] = coefficients;
            }

            // Every Set rewrites the whole XML file, so adding many polynomials in a row costs one
            // full save each.
            this.Save();
        }

        public bool Save()
        {
            try
            {
                bool result = true;

                XmlDocument doc = RallazoXmlTools.CreateXmlDoc();

                // WriteXml's result only affects the return value; the document is written to disk
                // either way.
                if (!WriteXml(doc))
                {
                    result = false;
                }

                // Any exception here, such as a missing folder or a locked file, is logged and
                // turned into false.
                doc.Save(CONFIG_FILENAME);

                RallazoLogger.LogInfo(RallazoStrings.PolynomialsLibrary_SaveOk, LogLevel.Expert);

                return result;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.PolynomialsLibrary_SaveError, e.Message), LogLevel.Basic, false);
                return false;
            }
        }

        public bool WriteXml(XmlNode node)
        {
            bool result = true;

            // One root element holds one child element per polynomial. ReadXml relies on this
            // nesting and on each child carrying only Version, Name and the A0..An attributes.
            XmlNode tmpNode = RallazoXmlTools.AddElemWithAttribute(node, "PolynomialsLibrary", "Version", 1);

            foreach (string name in this.Keys)
            {
                XmlNode polanode = RallazoXmlTools.AddElemWithAttribute(tmpNode, "Polynomials", "Version", 1);
                RallazoXmlTools.SetAttribute(polanode, "Name", name, false);
                double[] d = this[name];
                for (int i = 0; i < d.Length; i++)
                {
                    RallazoXmlTools.SetAttribute(polanode, string.Format("A{0}", i), d[i], false);
                }
                // Arrays shorter than five are padded with zero attributes up to A4, so {1.2, 0.5}
                // is written as A0=1.2, A1=0.5, A2=A3=A4=0 and reads back as a five-element array;
                // longer arrays keep all their coefficients.
                for (int i = d.Length; i < 5; i++)
                {
                    RallazoXmlTools.SetAttribute(polanode, string.Format("A{0}", i), 0, false);
                }
            }

            // ---------------------
            return result;
        }

        /// <summary>
        /// Record calibration polynomial library into CSV file
        /// </summary>
        public bool RecordCsv(string filename)
        {
            try
            {
                FileInfo fic = new FileInfo(filename);
                // FileInfo.OpenWrite does not truncate an existing file, so deleting it first
                // keeps a shorter output from ending in bytes left over from the old content.
                if (fic.Exists)
                {
                    fic.Delete();
                }

                using (StreamWriter stream = new StreamWriter(fic.OpenWrite()))
                {
                    // The header fixes five coefficient columns; LoadCsv discards this first line
                    // without checking it.
                    stream.WriteLine("Name;A0;A1;A2;A3;A4");

                    foreach (string name in this.Keys)
                    {
                        StringBuilder line = new StringBuilder(6);
                        line.Append(name + ";");

                        // Each row gets exactly five coefficient fields, each followed by ';', so
                        // a two-coefficient polynomial gives "Ne;1.5;0.2;;;;". The invariant
                        // culture matches the parsing in LoadCsv regardless of the user's locale.
                        for (int k = 0; k < 5; k++)
                        {
                            if (this[name].Length > k)
                                line.Append(this[name][k].ToString(CultureInfo.InvariantCulture) + ";");
                            else
                                line.Append(";");
                        }
                        stream.WriteLine(line.ToString());
                    }

                    // The trailing empty line is harmless on reading, since LoadCsv skips rows
                    // with an empty name.
                    stream.WriteLine();
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError("Polynomial library record file \"" + filename + "\" failure: " + e.Message);
                return false;
            }

            // ----
            return true;
        }

        /// <summary>
        /// Load polynomial library from CSV file
        /// </summary>
        public bool LoadCsv(string filename)
        {
            bool result = true;

            try
            {
                FileInfo fic = new FileInfo(filename);
                // A missing file returns false and leaves the current contents untouched. Past
                // this point the library is cleared, so a file that fails partway leaves only the
                // rows read so far.
                if (!fic.Exists)
                {
                    return false;
                }

                this.Clear();

                using (StreamReader stream = fic.OpenText())
                {
                    // The first line is the header and is discarded.
                    string line = stream.ReadLine();

                    while (!stream.EndOfStream)
                    {
                        line = stream.ReadLine();
                        try
                        {
                            // A row needs at least six fields. A shorter one throws an index
                            // error, which the inner catch logs, marking the result false before
                            // moving to the next row.
                            string[] coefs1 = line.Split(';');

                            string name = coefs1[0];

                            if (name.Length == 0)
                                continue;

                            double[] polynomial = new double[5];

                            for (int k = 0; k < 5; k++)
                            {
                                // Empty fields become 0, so every polynomial loaded from CSV has
                                // exactly five coefficients.
                                if (coefs1[k + 1].Length > 0)
                                    polynomial[k] = Double.Parse(coefs1[k + 1], CultureInfo.InvariantCulture);
                                else
                                    polynomial[k] = 0;
                            }

                            // With duplicate names the first row wins; later ones are logged and
                            // make the method return false, while loading goes on.
                            if (!this.ContainsKey(name))
                            {
                                this.Add(name, polynomial);
                            }
                            else
                            {
                                RallazoLogger.LogError("Polynomial library file import name " + name + " already exist");
                                result = false;
                            }
                        }
                        catch (Exception e)
                        {
                            RallazoLogger.LogError(RallazoStrings.PolynomialDictionary_LoadFailure + e.Message);
                            result = false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError("Polynomial library file import failed to load file \"" + filename + "\": " + e.Message);
                return false;
            }

            return result;
        }

        public void Merge(PolynomialDictionary polynomials)
        {
            // The method works in three passes: choose new names for clashes, rename them inside
            // the incoming library, then add everything. The dictionary passed in is modified in
            // place.
            Dictionary<string, string> rename_table = new Dictionary<string, string>();
            StringBuilder renamed = new StringBuilder();

            // --- generate renaming table
            foreach (string name in polynomials.Keys)
            {
                if (this.ContainsKey(name))
                {
                    int index = 1;
                    string name2 = name + string.Format("_{0}", index);
                    // The candidate must be free in both libraries, so the renamed entry clashes
                    // neither with this library nor with another incoming name. Example: both hold
                    // "Ne" and the incoming one also holds "Ne_1", so "Ne_1" is rejected and "Ne"
                    // becomes "Ne_2".
                    while (this.ContainsKey(name2) || polynomials.ContainsKey(name2))
                    {
                        index++;
                        name2 = name + string.Format("_{0}", index);
                    }
                    rename_table.Add(name, name2);
                    renamed.Append("\"" + name + "\"->\"" + name2 + "\"; ");
                }
            }

            // --- rename the duplicated names
            foreach (string name in rename_table.Keys)
            {
                // The loop runs over rename_table rather than polynomials, so adding and removing
                // entries in polynomials here does not disturb the enumeration.
                polynomials.Add(rename_table[name], polynomials[name]);
                polynomials.Remove(name);
            }

            // --- merge
            foreach (string name in polynomials.Keys)
            {
                // Add is used rather than Set, so nothing is saved here; the caller must call
                // Save. After renaming, no incoming name already exists here.
                this.Add(name, polynomials[name]);
            }

            // The warning is logged on every merge, with an empty list when no name clashed.
            RallazoLogger.LogWarning("Existing polynomial(s) renamed: " + renamed.ToString(), LogLevel.Basic);
        }

        public bool Load()
        {
            try
            {
                bool result = true;

                // --- Check if the config file exists
                FileInfo config_fi = new FileInfo(CONFIG_FILENAME);
                // A missing file returns false without logging, and INSTANCE then starts with an
                // empty library.
                if (!File.Exists(CONFIG_FILENAME))
                {
                    return false;
                }

                XmlDocument doc = new XmlDocument();
                // XmlDocument.Load throws on a malformed file; the catch logs it and returns
                // false.
                doc.Load(CONFIG_FILENAME);

                if (!ReadXml(doc))
                {
                    result = false;
                }

                if (result)
                {
                    RallazoLogger.LogInfo(RallazoStrings.LineCalib_LoadOk, LogLevel.Expert);
                }

                return result;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.LineCalib_ReadError, e.Message), LogLevel.Basic);
                return false;
            }
        }

        public bool ReadXml(XmlNode node)
        {
            try
            {
                // Clearing first makes the library reflect only the given XML. A missing root
                // element returns false with the library left empty.
                this.Clear();

                bool result = true;

                XmlNode configNode = RallazoXmlTools.FindNode(node, "PolynomialsLibrary");
                if (configNode == null)
                {
                    return false;
                }

                double version;
                RallazoXmlTools.ReadAttribute(node, "Version", out version);

                // Every child node is read as a polynomial. An exception, such as a duplicate name
                // in Add, is logged and returns false, with the entries added so far still
                // present.
                foreach (XmlNode anode in configNode.ChildNodes)
                {
                    double tmpversion;
                    RallazoXmlTools.ReadAttribute(anode, "Version", out tmpversion);

                    string name;
                    RallazoXmlTools.ReadAttribute(anode, "Name", out name);

                    // The coefficient count is the attribute count minus Version and Name: a node
                    // written by WriteXml with A0..A4 has seven attributes and gives five
                    // coefficients.
                    double[] d = new double[anode.Attributes.Count - 2];
                    for (int i = 0; i < d.Length; i++)
                    {
                        RallazoXmlTools.ReadAttribute(anode, string.Format("A{0}", i), out d[i]);
                    }

                    this.Add(name, d);
                }

                return result;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.LineCalib_ReadError, e.Message), LogLevel.Basic);
                return false;
            }
        }
    }
}
