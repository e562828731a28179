/*
 * Works out which process type the application starts with, read from a first_start.ini file
 * beside the application. The file is looked up once, when the class is first used, and parsed
 * into a shared reader. If the file was missing then, ProcessId always returns its default of
 * Alpy600 with second argument 1, even if the file appears later. Each read of ProcessId builds a
 * fresh id, so callers can change the returned value without affecting later results.
 */
using System;

using MilaVio.Common.Tools;

using MilaVio.Observation.Process;
using System.IO;
using System.Windows;
using MilaVio.Resources.Localization;

namespace MilaVio.Config
{
    internal class RallazoFirstStartIni
    {
        public static readonly string FirstStartFilename = "first_start.ini";

        private static string m_ini_filename = string.Format("{0}\\{1}", RallazoConfig.ApplicationPath, FirstStartFilename);

        private static RallazoIniFile m_ini_file = File.Exists(m_ini_filename) ? new RallazoIniFile(m_ini_filename) : null;

        public static RallazoProcessId ProcessId
        {
            get
            {
                // This default is returned whenever the file is absent, the value is unrecognised,
                // or reading throws.
                RallazoProcessId id = new RallazoProcessId(ERallazoProcessType.Alpy600, 1);

                try
                {
                    if (m_ini_file != null)
                    {
                        // Matching is exact and case-sensitive. For example, "Uvex" gives Uvex
                        // with Subtype 3, and "Lisa" gives Lisa with Subtype left as constructed.
                        // "uvex", or any other unknown text, falls to default and keeps Alpy600.
                        switch (m_ini_file.IniReadValue("General", "Process", "Alpy"))
                        {
                            case "eShel":
                                {
                                    id.Type = ERallazoProcessType.eShel;
                                }
                                break;
                            case "Whoppshel":
                                {
                                    id.Type = ERallazoProcessType.Whoppshel;
                                }
                                break;
                            case "Alpy":
                                {
                                    id.Type = ERallazoProcessType.Alpy600;
                                }
                                break;
                            case "Lisa":
                                {
                                    id.Type = ERallazoProcessType.Lisa;
                                }
                                break;
                            case "Polarimetry":
                                {
                                    id.Type = ERallazoProcessType.Polarimetry;
                                }
                                break;
                            case "Uvex":
                                {
                                    id.Type = ERallazoProcessType.Uvex;
                                    id.Subtype = 3;
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
                catch (Exception)
                {
                    
                }

                return id;
            }
        }
    }
}
