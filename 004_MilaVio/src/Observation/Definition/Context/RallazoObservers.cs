/*
 * Keeps the list of observers and persists it as a text file named Observers.rallazo, one observer
 * per line, in the user context folder. Load reads the user file, falls back to a single "Nobody"
 * entry when that read fails, then merges in a copy found in the common application data folder
 * and writes the merged list back. Read only appends, skipping empty names and names already
 * present, so successive reads stack on the current list. Add, Remove and Reset save right after
 * changing the list; Contains and Exist match by name, while Add and Remove match with IsEqual.
 */
using System.Collections.Generic;
using System.IO;

using MilaVio.Config;
using MilaVio.Common.Log;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Definition.Context
{
    public class RallazoObservers
    {
        private static readonly string s_FileName = "Observers.rallazo";

        /// <summary>
        /// Liste des observateurs
        /// </summary>
        /// 
        public List<RallazoObserver> Observers = new List<RallazoObserver>();

        /// <summary>
        /// Matches by Name only, with ordinal string equality, so an observer whose other data
        /// differ still counts as present.
        /// </summary>
        public bool Contains(RallazoObserver observer)
        {
            foreach (RallazoObserver item in Observers)
            {
                if (item.Name == observer.Name)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Replaces the whole list with one observer named "Nobody" and overwrites the file, so
        /// every previous entry is lost.
        /// </summary>
        public void Reset()
        {
            Observers.Clear();
            RallazoObserver observer = new RallazoObserver
            {
                Name = "Nobody"
            };
            Observers.Add(observer);
            Save();
        }

        public int Add(string observer_name)
        {
            RallazoObserver observer = new RallazoObserver
            {
                Name = observer_name
            };
            return Add(observer);
        }
        /// <summary>
        /// Returns the index of the first entry that IsEqual accepts, without saving; otherwise
        /// appends, saves and returns the new last index. With three entries and no match, the
        /// observer lands at index 3 and 3 is returned.
        /// </summary>
        public int Add(RallazoObserver new_observer)
        {
            bool found = false;

            for (int i = 0; i < Observers.Count; i++)
            {
                if (Observers[i].IsEqual(new_observer))
                {
                    found = true;
                    return i;
                }
            }
            if (!found)
            {
                Observers.Add(new_observer);
                Save();
                return (Observers.Count - 1);
            }

            return 0;
        }

        public bool Exist(RallazoObserver observer)
        {
            foreach (RallazoObserver s in Observers)
            {
                if (observer.Name == s.Name)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Removes only the first IsEqual match and then saves; when nothing matches, the list and
        /// the file stay untouched.
        /// </summary>
        public void Remove(RallazoObserver observer)
        {
            for (int iObserver = 0; iObserver < Observers.Count; iObserver++)
            {
                if (Observers[iObserver].IsEqual(observer))
                {
                    Observers.RemoveAt(iObserver);
                    Save();
                    return;
                }
            }
        }

        /// <summary>
        /// Always returns true: a failed read of the user file is replaced by Reset, and a failed
        /// read of the installation copy is only logged.
        /// </summary>
        public bool Load()
        {
            string sInstallationFilename = RallazoConfig.CommonApplicationDataFolder + s_FileName;
            string sDataFilename = RallazoConfig.INSTANCE.UserContextFolder + s_FileName;

            bool bResult = Read(sDataFilename);

            if (!bResult)
            {
                Reset();
                bResult = true;
            }

            // The installation copy is merged on every load in which it exists. Because Read skips
            // names already in the list, entries from the user file win and only new names are
            // added before saving.
            if (File.Exists(sInstallationFilename) )
            {
                // Read from installation folder not result in attempting of moving the file
                try
                {
                    bool bResultCopy = Read(sInstallationFilename);
                    if (bResultCopy)
                        Save();
                }
                catch(System.Exception exception)
                {
                    RallazoLogger.LogError(string.Format("Failure while moving observers file from \"{0}\" to \"{1}\": \"{2}\"", sInstallationFilename, sDataFilename, exception.Message));
                }
            }

            return bResult;
        }
        /// <summary>
        /// Returns false without logging when the file is missing, and logs and returns false on
        /// any read error; observers added before the error stay in the list.
        /// </summary>
        private bool Read(string filename)
        {
            try
            {
                if (!File.Exists(filename))
                    return false;

                using (StreamReader sr = new StreamReader(filename))
                {
                    while (!sr.EndOfStream)
                    {
                        RallazoObserver observer = new RallazoObserver();
                        observer.ReadFromLine(sr.ReadLine());

                        // Lines whose parsed name is empty are skipped, and a name already in the
                        // list keeps its first entry.
                        if (observer.Name.Length > 0)
                        {
                            bool bFound = false;

                            foreach (RallazoObserver item in Observers)
                            {
                                if (item.Name == observer.Name)
                                {
                                    bFound = true;
                                    break;
                                }
                            }

                            if (!bFound)
                                Observers.Add(observer);
                        }

                    }
                    sr.Close();
                }
            }
            catch (System.Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoObserver_Read_error, ex.Message), LogLevel.Basic);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Overwrites the whole file in the user context folder with one GetLine output per
        /// observer, in list order; errors are logged and reported as false.
        /// </summary>
        public bool Save()
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(RallazoConfig.INSTANCE.UserContextFolder.FullName + "\\" + s_FileName))
                {
                    for (int iObserver = 0; iObserver < Observers.Count; iObserver++)
                    {
                        sw.WriteLine(Observers[iObserver].GetLine());
                    }
                    sw.Close();
                }
                return true;
            }
            catch (System.Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoObserver_Save_error, ex.Message), LogLevel.Basic);
                return false;
            }
        }
    }
}
