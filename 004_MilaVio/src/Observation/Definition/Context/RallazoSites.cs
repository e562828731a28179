/*
 * Holds the known sites in a dictionary keyed by name and stores them all in one XML file,
 * Sites.rallazo, under a "Sites" root in the user application data folder. Load clears the
 * dictionary and reads that file, falls back to Reset with a single default "Nowhere" site if the
 * read fails, then imports older per-site files from the common application data folder whose
 * names are not yet known, saving if that added anything. Save writes every site through
 * RallazoSite.WriteXml. ProcessReference, declared alongside, pairs a process definition with its
 * results.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;

using MilaVio.Common.Tools;
using MilaVio.Config;
using MilaVio.Common.Log;
using MilaVio.Resources.Localization;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Results;

namespace MilaVio.Observation.Definition.Context
{
    public class RallazoSites
    {
        public static string NoSiteName = "Nowhere";

        /// <summary>
        /// Liste des sites
        /// </summary>
        private static string SitesFilename => RallazoConfig.UserApplicationDataFolder + "Sites.rallazo";
        /// <summary>
        /// Keys are site names as passed to the indexer setter, so a key can differ from the stored
        /// site's Name if a caller passes another string.
        /// </summary>
        private Dictionary<string, RallazoSite> Sites { get; } = new Dictionary<string, RallazoSite>();

        /// <summary>
        /// Exposes the dictionary enumerator so callers can foreach over name and site pairs; the
        /// collection must not change during enumeration.
        /// </summary>
        public Dictionary<string, RallazoSite>.Enumerator GetEnumerator()
        {
            return Sites.GetEnumerator();
        }

        /// <summary>
        /// Leaves exactly one site, "Nowhere" with zero coordinates and altitude, and overwrites
        /// the sites file.
        /// </summary>
        public void Reset()
        {
            Sites.Clear();

            RallazoSite site = new RallazoSite
            {
                Name = RallazoSites.NoSiteName,
                Altitude = 0,
                Description = "Default site",
                Latitude = new RallazoGeoCoordinate(),
                Longitude = new RallazoGeoCoordinate()
            };
            Sites.Add(site.Name, site);
            Save();
        }

        /// <summary>
        /// Getting an unknown name throws KeyNotFoundException; setting adds or replaces an entry
        /// without saving.
        /// </summary>
        public RallazoSite this[string name]
        {
            get
            {
                return Sites[name];
            }
            set
            {
                if (Sites.ContainsKey(name))
                {
                    Sites[name] = value;
                }
                else
                {
                    Sites.Add(name, value);
                }
            }
        }

        public bool Exists(string name)
        {
            return (Sites.ContainsKey(name));
        }

        /// <summary>
        /// Empties memory only; the file is untouched until Save.
        /// </summary>
        public void Clear()
        {
            Sites.Clear();
        }

        public bool Load()
        {
            Sites.Clear();

            // Load always returns true, because a failed read is replaced by Reset.
            bool bResult = LoadCurrentSites();
            if (!bResult)
            {
                Reset();
                bResult = true;
            }

            // load old sites
            LoadOldSites();

            return bResult;
        }

        private void LoadOldSites()
        {
            // Load old sites
            int iCount = Sites.Count;
            try
            {
                var dir = new DirectoryInfo(RallazoConfig.CommonApplicationDataFolder);
                var files = dir.GetFiles("*" + RallazoSite.s_FileExt);
                foreach (FileInfo f in files)
                {
                    RallazoSite site = new RallazoSite();
                    bool bResult_old = site.LoadXml(f);
                    // An old file only adds a site whose name is non-empty and not already
                    // present, so entries from Sites.rallazo take precedence.
                    if (bResult_old && site.Name.Length > 0 && !Exists(site.Name))
                        this[site.Name] = site;
                }

                // Comparing the count before and after the import means the file is rewritten only
                // when an old site was actually added.
                if (iCount < Sites.Count)
                    Save();
            }
            catch (System.Exception ex)
            {
                RallazoLogger.LogError(string.Format("Failure while loading old sites files: \"{0}\"", ex.Message));
            }
        }

        private bool LoadCurrentSites()
        {
            try
            {
                if (!File.Exists(SitesFilename))
                    return false;

                XmlDocument doc = new XmlDocument();
                doc.Load(SitesFilename);

                // A file without a Sites node counts as unreadable, which makes Load fall back to
                // Reset.
                XmlNode parentNode = RallazoXmlTools.FindNode(doc, "Sites");
                if (parentNode == null)
                {
                    RallazoLogger.LogError(string.Format("Wrong sites file format: {0}", SitesFilename), LogLevel.Basic);
                    return false;
                }

                Sites.Clear();
                // Each child is parsed on its own; children that fail ReadXml are skipped, and a
                // later site with the same name replaces an earlier one.
                foreach (XmlNode node in parentNode.ChildNodes)
                {
                    RallazoSite newSite = new RallazoSite();
                    if (newSite.ReadXml(node))
                        this[newSite.Name] = newSite;
                }

                return true;
            }
            catch (System.Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoSite_LoadXml_error, ex.Message), LogLevel.Basic);
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the whole document from the dictionary and overwrites the file even when some
        /// sites fail to write; those failures only turn the result to false.
        /// </summary>
        public bool Save()
        {
            try
            {
                bool bResult = true;

                XmlDocument _XmlDoc = RallazoXmlTools.CreateXmlDoc();

                XmlNode parentNode = RallazoXmlTools.AddNode(_XmlDoc, "Sites");

                foreach (var site in Sites.Values)
                {
                    if (!site.WriteXml(parentNode))
                        bResult = false;
                }
                _XmlDoc.Save(SitesFilename);

                return bResult;
            }
            catch (System.Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoSite_SaveXml_error, ex.Message), LogLevel.Basic);
                return false;
            }
        }
    }


    public class ProcessReference
    {
        /// <summary>
        /// Additional properties related to the process, kept in separated instances
        /// </summary>
        public ObsProcessDefinition Definition { get; set; }
        public ProcessResults Results { get; set; }

        public override string ToString()
        {
            // Definition must be set, otherwise this throws a NullReferenceException.
            return Definition.ToString();
        }
    }
}
