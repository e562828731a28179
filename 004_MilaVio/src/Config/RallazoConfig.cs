/*
 * Keeps the program's settings in an ini file under the per-user Privito folder. Each setting is a
 * property whose getter reads one key of one section, with a default, and whose setter writes the
 * value straight back to the file. Apart from the core count and FolderLocation, no values are
 * held in fields. INSTANCE builds a single object lazily. Its constructor counts processor cores
 * through WMI, moves an older shared config.ini into the per-user location, and runs Init when the
 * file exists. Getters turn stored text and integers into booleans, enums, cultures and folders,
 * each with its own rule. Section and key texts come from the private static properties at the
 * end.
 */
#region Using Directives
using System;
using System.IO;
using System.Globalization;
using MilaVio.Common.Tools;
using MilaVio.Common.Log;
using System.Management;
using MilaVio.Img;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Step.CalibX;
#endregion

namespace MilaVio.Config
{
    /// <summary>
    /// Configuration use by MilaVio process
    /// </summary>
    class RallazoConfig
    {
        // object to lock for lock. Use new object() because with just object you have this warning :
        // A variable that was never assigned
        public static Object LockCom = new Object();


        // local variables
        private RallazoIniFile  m_ini;


        // default value for CalibrationReferenceFile_ThAr (to have a relative path, so it could be set up for any computer)
        public string CalibrationReferenceFile_ThAr_Factory = RallazoConfig.CommonDocumentFolder + "\\Docs\\CalibrationReferenceThAr.pdf";

        // default value for CalibrationReferenceFile_ArNe
        private string CalibrationReferenceFile_ArNe_Factory = RallazoConfig.CommonDocumentFolder + "\\Docs\\CalibrationReferenceArNe.pdf";

        // default value for Uvex_600 linecatlog filename
        private string CalibrationReferenceFile_ArNe_Uvex_Factory = RallazoConfig.CommonDocumentFolder + "\\Docs\\CalibrationReferenceArNe_UVEX_600.pdf";

        // default value for Located_in_UVEX_1200 linecatlog filename
        private string CalibrationReferenceFile_ArNe_Uvex_1200_default = RallazoConfig.CommonDocumentFolder + "\\Docs\\CalibrationReferenceArNe_UVEX_1200.pdf";


        /// <summary>
        /// number of processor in this computer
        /// </summary>
        public int ProcessorCoreCount = 1;


        /// <summary>
        /// ctor (singleton mode, instance file is where running program file, no load of config file yet for this one
        /// </summary>
        RallazoConfig()
        {
			// read current configuration of this computer
			ProcessorCoreCount = 0;
			// The field starts at 1, so it is reset before summing cores over every processor
			// returned by the WMI query. Two sockets of 4 cores each give 8. If the query returns
			// no rows, the count stays 0.
			// WMI exists only on Windows; elsewhere the query has no rows.
			if (OperatingSystem.IsWindows())
			foreach (ManagementBaseObject item in new ManagementObjectSearcher("Select * from Win32_Processor").Get())
			{
				// If NumberOfCores is null, or its text is not an integer, an exception leaves the
				// constructor. INSTANCE then shows the message and returns null, so no partial
				// configuration object is ever handed out.
				ProcessorCoreCount += int.Parse(item["NumberOfCores"].ToString());
			}

            // The current file lives in the per-user LocalApplicationData Privito folder. The
            // older file checked next sits in the shared CommonApplicationData Privito folder
            // under the same name, config.ini.
            FileInfo ini = new FileInfo(Configuration_Filename);
            // CommonApplicationDataFolder already ends with a backslash, so the plain file name is
            // appended directly.
            string   oldFile = CommonApplicationDataFolder + "config.ini";
            // Becomes true only when the old file was actually moved into place, and triggers the
            // factory reset further down.
            bool doClean = false;

            // Migration runs only when the shared file is present. On a machine that never had
            // one, the per-user file is used as it stands.
            if (File.Exists(oldFile))
            {
                // move it if new ini file is missing
                try
                {
                    // When a per-user file already exists, it wins: the shared file is deleted
                    // below without any of its content being merged.
                    if (! ini.Exists)
                    {
                        // File.Move does not create missing directories, so the Privito folder
                        // under LocalApplicationData must exist before the move on a first run.
                        if (! ini.Directory.Exists)
                            ini.Directory.Create();

                        // move old file to new location
                        File.Move(oldFile, ini.FullName);

                        // Set before the delete, so if the move succeeds but File.Delete then
                        // throws, the moved file still gets its factory reset.
                        doClean = true;
                    }

                    // remove old file  wether it has just move to new fie location, either new file alrady exist
                    File.Delete(oldFile);
                }
                catch (Exception ex)
                {
                    // Any failure of Create, Move or Delete is only logged. Construction carries
                    // on with whatever file is found at the per-user path, which may not exist
                    // yet.
                    RallazoLogger.LogError(string.Format("Failure while moving configuration ini file from \"{0}\" to \"{1}\": \"{2}\"", oldFile, ini, ex.Message));
                }
            }

            // prepare access to new config file
            m_ini = new RallazoIniFile(ini.FullName);

            // FolderLocation is bound to the per-user file here so that it is valid even when Init
            // is skipped. When Init runs, it builds a new FolderLocation on an instance for the
            // same path.
            FolderLocation = new RallazoFolderLocation(m_ini);

            // if file already exist, read all it content
            if (  ini.Exists == true
               && RallazoFile.CreateStream(ini.FullName))
            {
                // Init is given the same path that m_ini already uses. Its read-then-write pass
                // therefore adds every key it covers that is missing from this file, filled with
                // its default.
                Init(ini.FullName);
            }

            // The reset writes through the setters into the moved file. Only these five settings
            // are replaced; every other moved value is kept. For example, a moved Logfile Filename
            // of "D:\\old.log" becomes LogFileName_Factory.
            if (doClean)
            {
                // reset moved configuration to factory values
                this.LibraryDefaultFolder   = new DirectoryInfo(LibraryDefaultFolder_Factory);
                // LogFileName_Factory holds a backslash, so the LogFileName getter returns it
                // unchanged later.
                this.LogFileName            = LogFileName_Factory;
                // Uses the instance field, so any value a caller assigned to
                // CalibrationReferenceFile_ThAr_Factory before this point would be used. Inside
                // the constructor, that is the field initializer's value.
                this.CalibrationReferenceFile_ThAr = CalibrationReferenceFile_ThAr_Factory;
                this.CalibrationReferenceFile_ArNe = CalibrationReferenceFile_ArNe_Factory;

                // DefaultUserContextFolder is a static field computed once, at type
                // initialisation, rather than on each call like the folder properties.
                this.UserContextFolder = new DirectoryInfo(DefaultUserContextFolder);
            }
        }

        /// <summary>
        /// read ini file given as parameter and update configuration accordingly
        /// </summary>
        /// <param name="filename"></param>
        public void Init(string filename)
        {
            // remember current iniFile instance to restore it at the end
            RallazoIniFile restoreIniFileInstance = m_ini;

            // overwrite class instance with the new file one
            m_ini = new RallazoIniFile(filename);

            // reset instance else warning : read-only we do not write value
            FolderLocation = new RallazoFolderLocation(m_ini);

            // perform reading
            VersionConfig               = VersionConfig;
            // Each line assigns a property to itself. The getter reads from the file named by
            // filename, falling back to its default, and the setter writes the result to that same
            // file, because m_ini points at it for both calls. A missing key is thus added with
            // its default value.
            LogToFile                   = LogToFile;
            // The getter prefixes a bare name with UserApplicationDataFolder, so a stored
            // "run.log" is written back as the full path under the per-user Privito folder.
            LogFileName                 = LogFileName;
            LogFileLength               = LogFileLength;
            LogFileCount                = LogFileCount;
            // An unparseable stored level is reported on the console by the getter. The Basic it
            // falls back to then replaces the bad text in the file.
            LogLevel                    = LogLevel;
            CalibrationReferenceFile_ThAr      = CalibrationReferenceFile_ThAr;
            CalibrationReferenceFile_ArNe      = CalibrationReferenceFile_ArNe;
            // The setter stores only 1 or 0, so a stored 5 is rewritten as 1 and a stored -3 as 0.
            // This follows the getter's rule that only positive values are true.
            IsisCheck                   = IsisCheck;
            // Here any nonzero value counts as true, so a stored -1 is rewritten as 1, and only 0
            // stays 0.
            CameraSettingQhy            = CameraSettingQhy;
            CameraSettingQhyClientName  = CameraSettingQhyClientName;
            // After this line m_ini returns to the previous file, but FolderLocation remains built
            // on the instance for filename. When called from the constructor, both name the same
            // file.
            USIS_TemplateFolder         = USIS_TemplateFolder;

            // restore configuration file pointer
            m_ini = restoreIniFileInstance;
        }


		/// <summary>
		/// get current MilaVio version
		/// </summary>
		public string RallazoVersion
        {
            // This reports the version of the assembly that defines RallazoConfig, not of the entry
            // executable.
            get
            {
                // Version.ToString renders the assembly version exactly as stored, with all its
                // defined components.
                return GetType().Assembly.GetName().Version.ToString();
            }
        }
        /// <summary>
        /// get current MilaVio version
        /// </summary>
        public string PrivitoVersion
        {
            // Rebuilt from RallazoVersion on every read; nothing is cached.
            get
            {
                return "Privito v" + RallazoVersion;
            }
        }

        /// <summary>
        /// ini file version, 1 if not managed
        /// </summary>
        public int VersionConfig
        {
            get
            {
                // A file without the key reads as 1. After the constructor's Init has run, the key
                // is present in the file with whatever value was read.
                return m_ini.IniReadValue(
                       RallazoConfig.General_Section, 
                       RallazoConfig.General_Version,
                       1);
            }
            set
            {
                // Within this class, nothing reads VersionConfig to change how other keys are
                // interpreted. The number is only stored and returned.
                m_ini.IniWriteValue(RallazoConfig.General_Section, RallazoConfig.General_Version, value);
            }
        }

        /// <summary>
        /// Language use by U-SIS Server
        /// </summary>
        public CultureInfo Language
        {
            get
            {
                // CultureInfo throws CultureNotFoundException for a name it does not recognise, so
                // a mistyped stored language makes this getter throw. A missing key gives "en-US".
                return new System.Globalization.CultureInfo(
            m_ini.IniReadValue(RallazoConfig.General_Section, 
                               RallazoConfig.General_Language, 
                               "en-US"));
            }
            set
            {
                // Stores the culture name, for example "fr-FR" for French (France), which is the
                // same form the getter passes back to the CultureInfo constructor.
                m_ini.IniWriteValue(RallazoConfig.General_Section,
                                    RallazoConfig.General_Language,
                                    value.Name);
            }
        }

        /// <summary>
        /// manage file lib to used for FITS processing
        /// </summary>
        public FitsSource FitsLib
        {
            get
            {
                // The comparisons below are exact and case-sensitive. Any other stored text,
                // including a missing key, selects the Rallazo library.
                string fitslib = m_ini.IniReadValue(
                                    RallazoConfig.General_Section,
                                    RallazoConfig.General_FitsLib,
                                    "RallazoFitsIO");
                // Matching is exact, so a stored "csharpfitsio" or " CSharpFitsIO" falls through
                // to the Rallazo library.
                if (fitslib == "CSharpFitsIO")
                    return FitsSource.CSharpFitsIO;

                if (fitslib == "ISISFitsIO")
                    return FitsSource.ISIS;

                return FitsSource.Rallazo;
            }
            // A round trip keeps the three recognised choices stable: each value written here is
            // one of the texts the getter tests for.
            set
            {
                // FitsSource values other than ISIS and CSharpFitsIO are stored as "RallazoFitsIO". A
                // round trip therefore always gives ISIS, CSharpFitsIO or Rallazo.
                string fitslib = "RallazoFitsIO";

                if (value == FitsSource.ISIS)
                {
                    fitslib = "ISISFitsIO";
                }
                else
                if (value == FitsSource.CSharpFitsIO)
                {
                    fitslib = "CSharpFitsIO";
                }

                // Writes text, not the enum's integer, so reordering FitsSource members does not
                // change what an existing file selects.
                m_ini.IniWriteValue(RallazoConfig.General_Section,
                                    RallazoConfig.General_FitsLib,
                                    fitslib);
            }
        }

        /// <summary>
        /// force refresh of displayed bitmaps
        /// </summary>
        public bool ForceBitmapRefresh
        {
            get
            {
                // Only exactly 1 counts as true, so a stored 2 or -1 reads as false. LogToFile, by
                // contrast, treats any nonzero value as true. A missing key reads as 1, meaning
                // refresh is on.
                return m_ini.IniReadValue(
                       RallazoConfig.General_Section,
                       RallazoConfig.General_ForceBitmapRefresh,
                       1) == 1;
            }
            set
            {
                // Writing 1 or 0 keeps the value inside what the getter's equality test
                // understands.
                m_ini.IniWriteValue(RallazoConfig.General_Section, RallazoConfig.General_ForceBitmapRefresh, value ? 1 : 0);
            }
        }


        /// <summary>
        /// filename that contain default line catalog for ARC
        /// </summary>
        public string CalibrationReferenceFile_ThAr
        {
            get
            {
                // Falls back to the public field CalibrationReferenceFile_ThAr_Factory, so
                // reassigning that field on the instance changes what a missing key yields. It
                // also changes what the constructor's reset writes.
                return m_ini.IniReadValue(RallazoConfig.Process_Section,
                                          RallazoConfig.Process_CalibrationReferenceFileThAr,
                                          CalibrationReferenceFile_ThAr_Factory);
            }
            set
            {
                // The path is stored as given; nothing checks that the file exists or that it is a
                // line catalogue.
                m_ini.IniWriteValue(RallazoConfig.Process_Section, RallazoConfig.Process_CalibrationReferenceFileThAr, value);
            }
        }
        
        /// <summary>
        /// filename that contain default line catalog for ARC
        /// </summary>
        public string CalibrationReferenceFile_ArNe
        {
            get
            {
                // The fallback is a private field built once per instance from
                // CommonDocumentFolder, with "Docs" and the file name appended.
                return m_ini.IniReadValue(RallazoConfig.Process_Section,
                                          RallazoConfig.Process_CalibrationReferenceFileArNe,
                                          CalibrationReferenceFile_ArNe_Factory);
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Process_Section, RallazoConfig.Process_CalibrationReferenceFileArNe, value);
            }
        }

        /// <summary>
        /// filename that contain default line catalog for Located_in_UVEX_600
        /// </summary>
        public string CalibrationReferenceFile_ArNe_Uvex_600
        {
            get
            {
                // Neither this key nor the 1200 one is in Init or in the constructor's reset. A
                // missing key is therefore only defaulted on read and is not written until
                // something calls the setter.
                return m_ini.IniReadValue(RallazoConfig.Process_Section,
                                          RallazoConfig.Process_CalibrationReferenceFileArNe_Uvex600,
                                          CalibrationReferenceFile_ArNe_Uvex_Factory);
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Process_Section, RallazoConfig.Process_CalibrationReferenceFileArNe_Uvex600, value);
            }
        }

        /// <summary>
        /// filename that contain default line catalog for Located_in_UVEX_1200
        /// </summary>
        public string CalibrationReferenceFile_ArNe_Uvex_1200
        {
            get
            {
                // The default comes from the field with the _default suffix. It is used only here
                // and only when the key is absent.
                return m_ini.IniReadValue(RallazoConfig.Process_Section,
                                          RallazoConfig.Process_CalibrationReferenceFileArNe_Uvex1200,
                                          CalibrationReferenceFile_ArNe_Uvex_1200_default);
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Process_Section, RallazoConfig.Process_CalibrationReferenceFileArNe_Uvex1200, value);
            }
        }

        /// <summary>
        /// font size of text displayed in Calibration dialog window (Calib X / Calib UVEX)
        /// </summary>
        public int CalibrationDisplayTextSize
        {
            get
            {
                // Returned as stored with no range check, so 0 or a negative size passes straight
                // to the calibration display. A missing key gives 4.
                return m_ini.IniReadValue(RallazoConfig.Process_Section, RallazoConfig.Process_CalibrationDisplayTextSize, 4);
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Process_Section, RallazoConfig.Process_CalibrationDisplayTextSize, value);
            }
        }

        /// <summary>
        /// enable/diable merge of isis database information with line catalog database
        /// </summary>
        public bool IsisCheck
        {
            get
            {
                // Unlike most flags here, the test is on sign: a stored -1 or 0 is false, and 1 or
                // 3 is true. The default 0 means the merge is off.
                int val = m_ini.IniReadValue(
                                    RallazoConfig.Process_Section,
                                    RallazoConfig.Process_IsisCheck,
                                    0);
                if (0 >= val)
                    return false;
                return true;
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Process_Section, RallazoConfig.Process_IsisCheck, value ? 1 : 0);
            }
        }

        /// <summary>
        /// Number of tasks to run in parallel in the Task pool.
        /// (0 value is dedicated to automatic number of available logical core
        /// </summary>
        public int ThreadPoolCapacity
        {
            get
            {
                // Zero or negative means automatic. For example, a stored 0 on a machine where WMI
                // reported two sockets of 4 cores returns 8, while a stored 3 returns 3.
                int val = m_ini.IniReadValue(RallazoConfig.Process_Section, RallazoConfig.Process_ThreadPoolCapacity, 0);
                // ProcessorCoreCount itself may be 0 when the WMI query returned no rows, and in
                // that case the automatic choice also comes back as 0.
                if (0 >= val)
                    return this.ProcessorCoreCount;
                return val;
            }
            set
            {
                // The raw value is stored, so writing 0 keeps automatic mode in the file even
                // though the getter substitutes the core count.
                m_ini.IniWriteValue(RallazoConfig.Process_Section, RallazoConfig.Process_ThreadPoolCapacity, value);
            }
        }

        /// <summary>
        /// In calibX step, the function used to compute the Threshold value need a parameter wich can be :
        /// - the object FWHM in pixel value
        /// - the object Spatial resolution (in nb of pixel per arcsec)
        /// </summary>
        public CalibrationMethodType CalibX_Method_Threshold
        {
            get
            {
                // The integer is cast without any check, so a stored 7 comes back as
                // (CalibrationMethodType)7 even when no member has that value. A missing key gives
                // the member whose value is 1.
                return (CalibrationMethodType)m_ini.IniReadValue(RallazoConfig.Process_Section, RallazoConfig.Process_AutoCalibrationMethod, 1);
            }
            set
            {
                // The file holds the enum's integer value, so renumbering CalibrationMethodType
                // members silently changes the meaning of existing files.
                m_ini.IniWriteValue(RallazoConfig.Process_Section, RallazoConfig.Process_AutoCalibrationMethod, (int) value);
            }
        }



        /// <summary>
        /// enable/disable writing of log into file
        /// </summary>
        public bool LogToFile
        {
            get
            {
               // Any nonzero value is true, for example 2 or -1. A missing key reads as 1, so
               // logging to file is on by default.
               return m_ini.IniReadValue(RallazoConfig.Log_section, 
                                         RallazoConfig.Log_enable,
                                         1) != 0;
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Log_section, RallazoConfig.Log_enable, value ? 1 : 0);
            }
        }

        /// <summary>
        /// factory default value for filename
        /// </summary>
        public static string LogFileName_Factory
        {
            get
            {
                // The factory name has no extension and sits directly in the per-user Privito
                // folder.
                return UserApplicationDataFolder + "LogFile";
            }
        }


        /// <summary>
        /// Log file name, used only if LogToFile is set to true
        /// </summary>
        public string LogFileName
        {
            get
            {
                // The factory default already contains backslashes, so it skips the prefix below
                // and is returned as is.
                string filename =  m_ini.IniReadValue(RallazoConfig.Log_section, 
                                         RallazoConfig.Log_Filename,
                                         LogFileName_Factory);
                // Only a backslash counts as a folder separator. A stored "logs/run.txt" has none,
                // so it is prefixed and becomes the Privito folder followed by "logs/run.txt".
                if (! filename.Contains("\\"))
                    filename = UserApplicationDataFolder + filename;

                return filename;
            }
            set
            {
                // Stored exactly as given; a bare name stays bare in the file until Init writes
                // back the expanded path.
                m_ini.IniWriteValue(RallazoConfig.Log_section, RallazoConfig.Log_Filename, value);
            }
        }
        /// <summary>
        /// The key text labels the limit in Mo. The value is returned unchanged, with a missing key
        /// giving 10.
        /// </summary>
        public uint LogFileLength
        {
            get
            {
                // The uint literal 10u makes the default, and so the value read, a uint that
                // matches the property type.
                return m_ini.IniReadValue(RallazoConfig.Log_section, RallazoConfig.Log_FileLen, 10u);
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Log_section, RallazoConfig.Log_FileLen, value);
            }
        }
        /// <summary>
        /// Returned as stored; a missing key gives 10 files.
        /// </summary>
        public ushort LogFileCount
        {
            get
            {
                // The cast makes the default a ushort so that the read yields a ushort. A plain 10
                // is an int, which C# does not convert implicitly to ushort.
                return m_ini.IniReadValue(RallazoConfig.Log_section, RallazoConfig.Log_FileCount, (ushort)10);
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Log_section, RallazoConfig.Log_FileCount, value);
            }
        }
        public LogLevel LogLevel
        {
            get
            {
                // The default text is the Basic member's name, so a missing key parses cleanly to
                // Basic.
                string lvl = m_ini.IniReadValue(RallazoConfig.Log_section,
                                                RallazoConfig.Log_Level,
                                                LogLevel.Basic.ToString());
                LogLevel ret;
                try
                {
                    // Enum.Parse here is case-sensitive, so "basic" throws and lands in the catch.
                    // Digit text such as "3" parses into that numeric value whether or not a
                    // member has it.
                    ret = (LogLevel)System.Enum.Parse(typeof(LogLevel), lvl);
                }
                catch (Exception e)
                {
                    // The bad value is reported on the console rather than through RallazoLogger, and
                    // the default Basic is used instead.
                    Console.WriteLine("Ini file invalid value: [" + Log_section + "] " + Log_Level + " : " + lvl + "; "+e.Message);
                    ret = LogLevel.Basic;
                }
                return ret;
            }
            set
            {
                // A defined member is written as its name; a value with no member is written as
                // its digits, which the getter can parse back.
                m_ini.IniWriteValue(RallazoConfig.Log_section, RallazoConfig.Log_Level, value.ToString());
            }
        }

        /// <summary>
        /// Allow user to select his preferrend console text editor
        /// 
        /// Example : notepad++
        /// </summary>
        public string LogExternalEditor
        {
            get
            {
                // The key name and the default are the same text, returned by Log_ExternalEditor,
                // so a missing key returns that text itself.
                return m_ini.IniReadValue(RallazoConfig.Log_section,
                                                RallazoConfig.Log_ExternalEditor,
                                                RallazoConfig.Log_ExternalEditor);
            }
            set
            {
                // Stored as given, under the key whose name is that same editor text.
                m_ini.IniWriteValue(RallazoConfig.Log_section, RallazoConfig.Log_ExternalEditor, value);
            }
        }


        /// <summary>
        /// where user context is saved
        /// </summary>
        public DirectoryInfo UserContextFolder
        {
            get
            {
                // The folder is read as text and wrapped on every call. Nothing checks that the
                // directory exists. Callers join file names to it both with and without a
                // backslash of their own, so it always ends with one.
                string folder = m_ini.IniReadValue(RallazoConfig.Context_section,
                	                    RallazoConfig.Context_Folder,
                	                    DefaultUserContextFolder);
                // For example, "D:\\ctx" is returned as a folder for "D:\\ctx\\", while
                // "D:\\ctx\\" is left as it is.
                if (!folder.EndsWith("\\"))
                    folder += "\\";
                return new DirectoryInfo(folder);
            }
            set
            {
                // The setter stores FullName, and the getter adds the trailing backslash back on
                // read if FullName lacks one.
                m_ini.IniWriteValue(RallazoConfig.Context_section, RallazoConfig.Context_Folder, value.FullName);
            }
        }

        /// <summary>
        /// where session exemple files are stored
        /// </summary>
        public DirectoryInfo SessionDefaultFolder
        {
            get
            {
                string localfilepath = CommonDocumentFolder;
                // The default example folder depends on the process type chosen at first start and
                // is recomputed on every read. Types not listed fall back to the public Privito
                // documents folder itself.
                switch(RallazoFirstStartIni.ProcessId.Type){
                    case ERallazoProcessType.Alpy600:      localfilepath += "Demo_Alpy\\";       break;
                    case ERallazoProcessType.Lisa:         localfilepath += "Demo_LISA\\";       break;
                    case ERallazoProcessType.eShel:        localfilepath += "Demo_eShel #1\\";   break;
                    case ERallazoProcessType.Whoppshel:    localfilepath += "Demo_Whoppshel\\";  break;
                    case ERallazoProcessType.Uvex:         localfilepath += "Demo_Uvex\\";       break;
                }

                // A stored folder always wins over the process-type default. Once the key is
                // written, changing the first-start process type no longer moves the session
                // folder.
                return new DirectoryInfo(m_ini.IniReadValue(RallazoConfig.Session_section,
                	                    RallazoConfig.Session_DefaultFolder,
                	                    localfilepath));
            }
            set
            {
                // Stores FullName; later reads return that path regardless of process type.
                m_ini.IniWriteValue(RallazoConfig.Session_section, RallazoConfig.Session_DefaultFolder, value.FullName);
            }
        }
        public bool SessionDuplicateObject
        {
            get
            {
                // Any nonzero value is true, and a missing key reads as 1, so duplication is on by
                // default.
                if (m_ini.IniReadValue(RallazoConfig.Session_section,
                    RallazoConfig.Session_DuplicateObject,
                    1) != 0)
                    return true;
                return false;
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Session_section, RallazoConfig.Session_DuplicateObject, value ? 1 : 0);
            }
        }
        public bool SessionDuplicateProcessParams
        {
            get
            {
                // The key text "DuplicateCalibNResp" differs from the property name. Renaming the
                // key constant would orphan values already saved under it.
                if (m_ini.IniReadValue(RallazoConfig.Session_section,
                    RallazoConfig.Session_DuplicateCalibNResp,
                    1) != 0)
                    return true;
                return false;
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Session_section, RallazoConfig.Session_DuplicateCalibNResp, value ? 1 : 0);
            }
        }
        public string TemplateFolder
        {
            get
            {
                // Read from the Library section, using the "Template folder" key text defined
                // under the session group. USIS_TemplateFolder uses the same key text in the USIS
                // section, with a default under CommonDocumentFolder instead of
                // UserDocumentFolder.
                return m_ini.IniReadValue(RallazoConfig.Library_section,
                    RallazoConfig.Session_TemplateFolder,
                    UserDocumentFolder+"Templates\\");
            }
            set
            {
                // Stored as plain text, with no trailing backslash added.
                m_ini.IniWriteValue(RallazoConfig.Library_section, RallazoConfig.Session_TemplateFolder, value);
            }
        }

        /// <summary>
        /// factory default value for filename
        /// </summary>
        public static string LibraryDefaultFolder_Factory
        {
            get
            {
                // The default points to the reference database folder inside the public Privito
                // documents, and ends with a backslash.
                return CommonDocumentFolder+"SpectrumReferenceDatabase\\isis_database_v7\\";
            }
        }
        public DirectoryInfo LibraryDefaultFolder
        {
            get
            {
                
                // A new DirectoryInfo is built on every read, so each caller gets its own object.
                // The key "Folder" is distinct from the Context and Session keys of that name only
                // because the section differs.
                return new DirectoryInfo(m_ini.IniReadValue(RallazoConfig.Library_section,
                	                    RallazoConfig.Library_DefaultFolder,
                	                    LibraryDefaultFolder_Factory));
            }
            set
            {
                // Stores FullName, so a relative folder given by a caller is saved as an absolute
                // path resolved against the current directory at the time of the call.
                m_ini.IniWriteValue(RallazoConfig.Library_section, RallazoConfig.Library_DefaultFolder, value.FullName);
            }
        }

		

		/// <summary>
        /// last known main Window position or last session opened position
        /// </summary>
        public int WindowsMain_Top
        {
            get
            {
                // Window geometry getters return stored integers unchecked. A missing key gives
                // 100 for top and left.
                return m_ini.IniReadValue(RallazoConfig.Windows_section, RallazoConfig.Windows_Main_Top, 100);
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_Main_Top, value);
            }
        }

        /// <summary>
        /// last known main Window position or last session opened position
        /// </summary>
        public int WindowsMain_Left
        {
            get
            {
                return m_ini.IniReadValue(RallazoConfig.Windows_section, RallazoConfig.Windows_Main_Left, 100);
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_Main_Left, value);
            }
        }

        /// <summary>
        /// last known main Window size or last session opened size
        /// </summary>
        public int WindowsMain_Width
        {
            get
            {
                // The main window defaults to 500 wide when the key is absent.
                return m_ini.IniReadValue(RallazoConfig.Windows_section, RallazoConfig.Windows_Main_Width, 500);
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_Main_Width, value);
            }
        }
        /// <summary>
        /// last known main Window size with session opened (add 140px)
        /// </summary>
        public int WindowsMain_Height
        {
            get
            {
                // The default height is 280 when the key is absent.
                return m_ini.IniReadValue(RallazoConfig.Windows_section, RallazoConfig.Windows_Main_Height, 280);
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_Main_Height, value);
            }
        }

		/// <summary>
		/// The acquisition window has positional defaults of 100 and size defaults of -1. Nothing
		/// in this class interprets -1, so callers receive it as is.
		/// </summary>
		public int WindowsAcq_Top
        {
            get
            {
                return m_ini.IniReadValue(RallazoConfig.Windows_section, RallazoConfig.Windows_Acquisition_Top, 100);
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_Acquisition_Top, value);
            }
        }
        public int WindowsAcq_Left
        {
            get
            {
                return m_ini.IniReadValue(RallazoConfig.Windows_section, RallazoConfig.Windows_Acquisition_Left, 100);
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_Acquisition_Left, value);
            }
        }
        public int WindowsAcq_Width
        {
            get
            {
                // A missing key returns -1, which is passed through unchanged.
                return m_ini.IniReadValue(RallazoConfig.Windows_section, RallazoConfig.Windows_Acquisition_Width, -1);
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_Acquisition_Width, value);
            }
        }
        public int WindowsAcq_Height
        {
            get
            {
                return m_ini.IniReadValue(RallazoConfig.Windows_section, RallazoConfig.Windows_Acquisition_Height, -1);
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_Acquisition_Height, value);
            }
        }
		public System.Windows.WindowState WindowsAcq_WinState
        {
            get
            {
                System.Windows.WindowState winSt;
                // A missing key supplies the text "Maximized", which parses to Maximized. Text
                // that cannot be parsed gives Normal. Generic TryParse here is case-sensitive, so
                // "maximized" gives Normal, and digit text such as "1" parses as the member with
                // that value.
                if (!System.Enum.TryParse<System.Windows.WindowState>(m_ini.IniReadValue(RallazoConfig.Windows_section,
                                                                    RallazoConfig.Windows_Acquisition_WinState,
                                                                    System.Windows.WindowState.Maximized.ToString()), out winSt))
                {
                    winSt = System.Windows.WindowState.Normal;
                }
                return winSt;
            }
            set
            {
                // Writes the member name, for example "Normal", which the getter parses back
                // exactly.
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_Acquisition_WinState, value.ToString());
            }
        }

        /// <summary>
        /// The session window defaults to 100, 100 for position and 700 by 500 for size.
        /// </summary>
        public int WindowsSession_Top
        {
            get
            {
                return m_ini.IniReadValue(RallazoConfig.Windows_section, RallazoConfig.Windows_Session_Top, 100);
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_Session_Top, value);
            }
        }
        public int WindowsSession_Left
        {
            get
            {
                return m_ini.IniReadValue(RallazoConfig.Windows_section, RallazoConfig.Windows_Session_Left, 100);
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_Session_Left, value);
            }
        }
        public int WindowsSession_Width
        {
            get
            {
                return m_ini.IniReadValue(RallazoConfig.Windows_section, RallazoConfig.Windows_Session_Width, 700);
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_Session_Width, value);
            }
        }
        public int WindowsSession_Height
        {
            get
            {
                return m_ini.IniReadValue(RallazoConfig.Windows_section, RallazoConfig.Windows_Session_Height, 500);
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_Session_Height, value);
            }
        }
        public System.Windows.WindowState WindowsSession_WinState
        {
            get
            {
                System.Windows.WindowState winSt;
                // Same rules as the acquisition state: a missing key means Maximized, and
                // unreadable text means Normal.
                if (! System.Enum.TryParse<System.Windows.WindowState>(m_ini.IniReadValue(RallazoConfig.Windows_section,
                                                                    RallazoConfig.Windows_Session_WinState,
                                                                    System.Windows.WindowState.Maximized.ToString()), out winSt))
                {
                    winSt = System.Windows.WindowState.Normal;
                }
                return winSt;
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_Session_WinState, value.ToString());
            }
        }

		/// <summary>
		/// The fit viewer has positional defaults of 100 and size defaults of -1, returned
		/// unchanged.
		/// </summary>
		public int WindowsFitViewer_Top
        {
            get
            {
                return m_ini.IniReadValue(RallazoConfig.Windows_section, RallazoConfig.Windows_FitViewer_Top, 100);
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_FitViewer_Top, value);
            }
        }
        public int WindowsFitViewer_Left
        {
            get
            {
                return m_ini.IniReadValue(RallazoConfig.Windows_section, RallazoConfig.Windows_FitViewer_Left, 100);
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_FitViewer_Left, value);
            }
        }
        public int WindowsFitViewer_Width
        {
            get
            {
                return m_ini.IniReadValue(RallazoConfig.Windows_section, RallazoConfig.Windows_FitViewer_Width, -1);
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_FitViewer_Width, value);
            }
        }
        public int WindowsFitViewer_Height
        {
            get
            {
                return m_ini.IniReadValue(RallazoConfig.Windows_section, RallazoConfig.Windows_FitViewer_Height, -1);
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_FitViewer_Height, value);
            }
        }
		public System.Windows.WindowState WindowsFitViewer_WinState
        {
            get
            {
                System.Windows.WindowState winSt;
                // A missing key gives Maximized, and text that does not parse gives Normal.
                if (!System.Enum.TryParse<System.Windows.WindowState>(
                                m_ini.IniReadValue(RallazoConfig.Windows_section,
                                                    RallazoConfig.Windows_FitViewer_WinState,
                                                    System.Windows.WindowState.Maximized.ToString()), out winSt))
                {
                    winSt = System.Windows.WindowState.Normal;
                }
                return winSt;
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_FitViewer_WinState, value.ToString());
            }
        }

		/// <summary>
		/// Same defaults as the fit viewer, stored under the "RiBuilder" key prefix.
		/// </summary>
		public int WindowsRiBuilder_Top
        {
            get
            {
                return m_ini.IniReadValue(RallazoConfig.Windows_section, RallazoConfig.Windows_RiBuilder_Top, 100);
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_RiBuilder_Top, value);
            }
        }
        public int WindowsRiBuilder_Left
        {
            get
            {
                return m_ini.IniReadValue(RallazoConfig.Windows_section, RallazoConfig.Windows_RiBuilder_Left, 100);
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_RiBuilder_Left, value);
            }
        }
        public int WindowsRiBuilder_Width
        {
            get
            {
                return m_ini.IniReadValue(RallazoConfig.Windows_section, RallazoConfig.Windows_RiBuilder_Width, -1);
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_RiBuilder_Width, value);
            }
        }
        public int WindowsRiBuilder_Height
        {
            get
            {
                return m_ini.IniReadValue(RallazoConfig.Windows_section, RallazoConfig.Windows_RiBuilder_Height, -1);
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_RiBuilder_Height, value);
            }
        }
		public System.Windows.WindowState WindowsRiBuilder_WinState
        {
            get
            {
                System.Windows.WindowState winSt;
                // A missing key gives Maximized, and text that does not parse gives Normal.
                if (!System.Enum.TryParse<System.Windows.WindowState>(
                                m_ini.IniReadValue(RallazoConfig.Windows_section,
                                                    RallazoConfig.Windows_RiBuilder_WinState,
                                                    System.Windows.WindowState.Maximized.ToString()), out winSt))
                {
                    winSt = System.Windows.WindowState.Normal;
                }
                return winSt;
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_RiBuilder_WinState, value.ToString());
            }
        }

		/// <summary>
		/// Keys start with "RiBuilderEchelle", so they never collide with the plain "RiBuilder"
		/// keys in the same section.
		/// </summary>
		public int WindowsRiBuilderEchelle_Top
        {
            get
            {
                return m_ini.IniReadValue(RallazoConfig.Windows_section, RallazoConfig.Windows_RiBuilderEchelle_Top, 100);
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_RiBuilderEchelle_Top, value);
            }
        }
        public int WindowsRiBuilderEchelle_Left
        {
            get
            {
                return m_ini.IniReadValue(RallazoConfig.Windows_section, RallazoConfig.Windows_RiBuilderEchelle_Left, 100);
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_RiBuilderEchelle_Left, value);
            }
        }
        public int WindowsRiBuilderEchelle_Width
        {
            get
            {
                return m_ini.IniReadValue(RallazoConfig.Windows_section, RallazoConfig.Windows_RiBuilderEchelle_Width, -1);
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_RiBuilderEchelle_Width, value);
            }
        }
        public int WindowsRiBuilderEchelle_Height
        {
            get
            {
                return m_ini.IniReadValue(RallazoConfig.Windows_section, RallazoConfig.Windows_RiBuilderEchelle_Height, -1);
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_RiBuilderEchelle_Height, value);
            }
        }
		public System.Windows.WindowState WindowsRiBuilderEchelle_WinState
        {
            get
            {
                System.Windows.WindowState winSt;
                // A missing key gives Maximized, and text that does not parse gives Normal.
                if (!System.Enum.TryParse<System.Windows.WindowState>(
                                m_ini.IniReadValue(RallazoConfig.Windows_section,
                                                   RallazoConfig.Windows_RiBuilderEchelle_WinState,
                                                   System.Windows.WindowState.Maximized.ToString()), out winSt))
                {
                    winSt = System.Windows.WindowState.Normal;
                }
                return winSt;
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_RiBuilderEchelle_WinState, value.ToString());
            }
        }

		/// <summary>
		/// Keys start with "Global Calibration", including the space. The defaults are 100, 100 for
		/// position and 700 by 500 for size.
		/// </summary>
		public int WindowsGlobalCalibration_Top
        {
            get
            {
                return m_ini.IniReadValue(RallazoConfig.Windows_section, RallazoConfig.Windows_GlobalCalibration_Top, 100);
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_GlobalCalibration_Top, value);
            }
        }
        public int WindowsGlobalCalibration_Left
        {
            get
            {
                return m_ini.IniReadValue(RallazoConfig.Windows_section, RallazoConfig.Windows_GlobalCalibration_Left, 100);
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_GlobalCalibration_Left, value);
            }
        }
        public int WindowsGlobalCalibration_Width
        {
            get
            {
                return m_ini.IniReadValue(RallazoConfig.Windows_section, RallazoConfig.Windows_GlobalCalibration_Width, 700);
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_GlobalCalibration_Width, value);
            }
        }
        public int WindowsGlobalCalibration_Height
        {
            get
            {
                return m_ini.IniReadValue(RallazoConfig.Windows_section, RallazoConfig.Windows_GlobalCalibration_Height, 500);
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_GlobalCalibration_Height, value);
            }
        }
		public System.Windows.WindowState WindowsGlobalCalibration_WinState
        {
            get
            {
                System.Windows.WindowState winSt;
                // A missing key gives Maximized, and text that does not parse gives Normal.
                if (!System.Enum.TryParse<System.Windows.WindowState>(
                                m_ini.IniReadValue(RallazoConfig.Windows_section,
                                                    RallazoConfig.Windows_GlobalCalibration_WinState,
                                                    System.Windows.WindowState.Maximized.ToString()), out winSt))
                {
                    winSt = System.Windows.WindowState.Normal;
                }
                return winSt;
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_GlobalCalibration_WinState, value.ToString());
            }
        }

		/// <summary>
		/// "Calibration TOP" and "Global Calibration TOP" are separate keys, so the two calibration
		/// windows keep separate geometry. Their defaults match.
		/// </summary>
		public int WindowsCalibration_Top
        {
            get
            {
                return m_ini.IniReadValue(RallazoConfig.Windows_section, RallazoConfig.Windows_Calibration_Top, 100);
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_Calibration_Top, value);
            }
        }
        public int WindowsCalibration_Left
        {
            get
            {
                return m_ini.IniReadValue(RallazoConfig.Windows_section, RallazoConfig.Windows_Calibration_Left, 100);
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_Calibration_Left, value);
            }
        }
        public int WindowsCalibration_Width
        {
            get
            {
                return m_ini.IniReadValue(RallazoConfig.Windows_section, RallazoConfig.Windows_Calibration_Width, 700);
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_Calibration_Width, value);
            }
        }
        public int WindowsCalibration_Height
        {
            get
            {
                return m_ini.IniReadValue(RallazoConfig.Windows_section, RallazoConfig.Windows_Calibration_Height, 500);
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_Calibration_Height, value);
            }
        }
		public System.Windows.WindowState WindowsCalibration_WinState
        {
            get
            {
                System.Windows.WindowState winSt;
                // A missing key gives Maximized, and text that does not parse gives Normal.
                if (!System.Enum.TryParse<System.Windows.WindowState>(
                                m_ini.IniReadValue(RallazoConfig.Windows_section,
                                                    RallazoConfig.Windows_Calibration_WinState,
                                                    System.Windows.WindowState.Maximized.ToString()), out winSt))
                {
                    winSt = System.Windows.WindowState.Normal;
                }
                return winSt;
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_Calibration_WinState, value.ToString());
            }
        }

        /// <summary>
        /// The four log-viewer column flags treat any nonzero value as true and default to 1, so
        /// every column shows until it is turned off.
        /// </summary>
        public bool WindowsLogViewer_ShowDate
        {
            get
            {
                return m_ini.IniReadValue(RallazoConfig.Windows_section,
                    RallazoConfig.Windows_Log_ShowDate,
                    1) != 0;
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_Log_ShowDate, value ? 1 : 0);
            }
        }
        public bool WindowsLogViewer_ShowTime
        {
            get
            {
                return m_ini.IniReadValue(RallazoConfig.Windows_section,
                    RallazoConfig.Windows_Log_ShowTime,
                    1) != 0;
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_Log_ShowTime, value ? 1 : 0);
            }
        }
        public bool WindowsLogViewer_ShowType
        {
            get
            {
                return m_ini.IniReadValue(RallazoConfig.Windows_section,
                    RallazoConfig.Windows_Log_ShowType,
                    1) != 0;
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_Log_ShowType, value ? 1 : 0);
            }
        }
        public bool WindowsLogViewer_ShowPlvl
        {
            get
            {
                return m_ini.IniReadValue(RallazoConfig.Windows_section,
                    RallazoConfig.Windows_Log_ShowPlvl,
                    1) != 0;
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Windows_section, RallazoConfig.Windows_Log_ShowPlvl, value ? 1 : 0);
            }
        }
        public bool CameraSettingQhy
        {
            get
            {
                int val = m_ini.IniReadValue(RallazoConfig.CameraSetting_section,
                                             RallazoConfig.CameraSetting_Qhy,
                                            0);
                // Only 0 is false, so a stored -1 reads as true. IsisCheck, by contrast, reads -1
                // as false.
                if (0 == val)
                    return false;
                return true;
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.CameraSetting_section, RallazoConfig.CameraSetting_Qhy, value ? 1 : 0);
            }
        }
        public string CameraSettingQhyClientName
        {
            get
            {
                // A missing key returns a fixed absolute path to an executable. It is returned
                // without checking that the file exists.
                return m_ini.IniReadValue(RallazoConfig.CameraSetting_section,
                	                    RallazoConfig.CameraSetting_QhyClientName,
                                        @"C:\Projets\Vendor\SideReal Light\dev\trunk\Dev\SideRealCam\PipeClientTester\Debug\PipeClientTester.exe");
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.CameraSetting_section, RallazoConfig.CameraSetting_QhyClientName, value);
            }
        }

        /// <summary>
        /// If true, when MilaVio starts, it tries to connects to the default camera configured
        /// </summary>
        public bool CameraAutoConnectAtStartup
        {
            get
            {
                // Only a stored 0 turns auto-connect off. A missing key reads as 1, so connection
                // at startup is attempted by default.
                if (m_ini.IniReadValue(
                      RallazoConfig.Camera_section,
                      RallazoConfig.Camera_AutoConnectAtStartup, 1) == 0)
                    return false;
                return true;
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Camera_section, RallazoConfig.Camera_AutoConnectAtStartup, value ? 1 : 0);
            }
        }

        /// <summary>
        /// The camera driver flags share one rule: only a stored 0 is false. Missing keys default
        /// to on for ASCOM and INDI and to off for Atik, SBig, TIS, Qhy and TISC.
        /// </summary>
        public bool CameraAtikEnabled
        {
            get
            {
                if (m_ini.IniReadValue(
                      RallazoConfig.Camera_section,
                      RallazoConfig.Camera_AtikEnabled, 0) == 0)
                    return false;
                return true;
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Camera_section, RallazoConfig.Camera_AtikEnabled, value ? 1 : 0);
            }
        }
        public bool CameraSBigEnabled
        {
            get
            {
                if (m_ini.IniReadValue(
                      RallazoConfig.Camera_section,
                      RallazoConfig.Camera_SBigEnabled, 0) == 0)
                    return false;
                return true;
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Camera_section, RallazoConfig.Camera_SBigEnabled, value ? 1 : 0);
            }
        }
        public bool CameraAscomEnabled
        {
            get
            {
                // The default 1 enables ASCOM on a fresh file.
                if (m_ini.IniReadValue(
                      RallazoConfig.Camera_section,
                      RallazoConfig.Camera_AscomEnabled, 1) == 0)
                    return false;
                return true;
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Camera_section, RallazoConfig.Camera_AscomEnabled, value ? 1 : 0);
            }
        }
        public bool CameraTisEnabled
        {
            get
            {
                if (m_ini.IniReadValue(
                      RallazoConfig.Camera_section,
                      RallazoConfig.Camera_TisEnabled, 0) == 0)
                    return false;
                return true;
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Camera_section, RallazoConfig.Camera_TisEnabled, value ? 1 : 0);
            }
        }
        public bool CameraQhyEnabled
        {
            get
            {
                if (m_ini.IniReadValue(
                      RallazoConfig.Camera_section,
                      RallazoConfig.Camera_QhyEnabled, 0) == 0)
                    return false;
                return true;
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Camera_section, RallazoConfig.Camera_QhyEnabled, value ? 1 : 0);
            }
        }
        public bool CameraTiscEnabled
        {
            get
            {
                if (m_ini.IniReadValue(
                      RallazoConfig.Camera_section,
                      RallazoConfig.Camera_TiscEnabled, 0) == 0)
                    return false;
                return true;
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Camera_section, RallazoConfig.Camera_TiscEnabled, value ? 1 : 0);
            }
        }
        public bool CameraIndiEnabled
        {
            get
            {
                // The default 1 enables INDI on a fresh file.
                if (m_ini.IniReadValue(
                      RallazoConfig.Camera_section,
                      RallazoConfig.Camera_IndiEnabled, 1) == 0)
                    return false;
                return true;
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Camera_section, RallazoConfig.Camera_IndiEnabled, value ? 1 : 0);
            }
        }
        public int CameraIndiTraceLevel
        {
            get
            {
                // Read from the key "Enable INDI trace" as a plain integer and returned unchanged,
                // so any stored level passes through. A missing key gives 0.
                return m_ini.IniReadValue(RallazoConfig.Camera_section,
                    RallazoConfig.Camera_IndiTraceEnabled,
                    0);
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.Camera_section, RallazoConfig.Camera_IndiTraceEnabled, value);
            }
        }

        /// <summary>
        /// folder for template files used within USIS protocol
        /// </summary>
        public string USIS_TemplateFolder
        {
            get
            {
                // Init includes this property, so the constructor writes this default into the
                // file when the key is absent.
                return m_ini.IniReadValue(RallazoConfig.USIS_Section, RallazoConfig.USIS_TemplateFolderId, CommonDocumentFolder + "Templates\\");
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.USIS_Section, RallazoConfig.USIS_TemplateFolderId, value);
            }
        }

        /// <summary>
        /// enable/disable debug log of communication between client & server
        /// </summary>
        public bool USIS_LogCommunication
        {
            get
            {
                // Any nonzero value is true. A missing key reads as 0, so communication logging is
                // off by default.
                return m_ini.IniReadValue(RallazoConfig.USIS_Section, RallazoConfig.USIS_LogCommunications, 0) != 0;
            }
            set
            {
                m_ini.IniWriteValue(RallazoConfig.USIS_Section, RallazoConfig.USIS_LogCommunications, value ? 1 : 0);
            }
        }

        /// <summary>
        /// folder locations read from the configuration file
        /// </summary>
        public RallazoFolderLocation FolderLocation
        {
            // The constructor and Init both assign a new RallazoFolderLocation built on their
            // RallazoIniFile instance. Other code can also replace it through this setter.
            get;
            set;
        }

        #region direstories managemement 
        /// <summary>
        /// Recomputed on every call from LocalApplicationData. For example, it gives the
        /// LocalApplicationData folder followed by "\\Privito\\config.ini", the same file name the
        /// constructor migrates from the shared folder.
        /// </summary>
        public static string Configuration_Filename { get { return UserApplicationDataFolder + "config.ini"; } }

        /// <summary>
        /// directory that should only contain files, not changed when user is changed
        /// </summary>
        public static string CommonApplicationDataFolder  { get { return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)+"\\Privito\\"; } }
        
        /// <summary>
        /// directory that should only contain files, changed when user is changed
        /// user has all right on these folders
        /// </summary>
        public static string UserApplicationDataFolder    { get { return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Privito\\"; } }
        
        /// <summary>
        /// directory used to contain documents (catalog, library, ...)
        /// </summary>
        public static string CommonDocumentFolder         { get { return Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\Privito\\"; } }
        
        /// <summary>
        /// directory used to contain user documents (acquired fits, reduced data and so on)
        /// </summary>
        public static string UserDocumentFolder           { get { return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Privito\\"; } }
        
        /// <summary>
        /// directory where the running program file is located
        /// </summary>
        public static DirectoryInfo ApplicationPath    { get { var path = new FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location); return path.Directory; } }

        /// <summary>
        /// default folder where user context is saved
        /// </summary>
        public static string DefaultUserContextFolder = UserApplicationDataFolder;

        /// <summary>
        /// internal member that is instance of this class. Use instance Property to get instance
        /// </summary>
        static RallazoConfig m_instance = null;

        /// <summary>
        /// Singleton mode used in case of RallazoConfig class
        /// </summary>
        public static RallazoConfig INSTANCE
        {
            get
            {
                // The null check is the only guard. If construction throws, m_instance stays null,
                // so this call returns null and the next access tries construction again, showing
                // another message.
                if (m_instance == null)
                {
                    try
                    {
                        // Failures here include the WMI query, parsing of core counts, ini access
                        // and Init. Any of them reaches the catch below.
                        m_instance = new RallazoConfig();
                    }
                    catch (Exception e)
                    {
                        // Only the exception message is shown, prefixed with the constructor's
                        // name; the stack trace is not kept.
                        ShowError("RallazoConfig::constructor : " + e.Message);
                    }
                }
                // The caller receives null after a failure, so every use of INSTANCE depends on
                // construction having succeeded.
                return m_instance;
            }
        }

        /// <summary>
        /// Kept out of INSTANCE so that reading the configuration needs WPF only when it fails.
        /// </summary>
        static void ShowError(string text)
        {
            // MessageBox.Show is modal, so INSTANCE returns only after the user has closed the
            // box.
            System.Windows.MessageBox.Show(text, "error");
        }
        #endregion

        #region define section
        /// <summary>
        /// These texts are the exact section and key names stored in the file. Changing one makes
        /// existing files read as if that key were missing, so the getter's default is used.
        /// </summary>
        static string General_Section { get { return "General"; } }
        static string General_Version { get { return "Version"; } }
        static string General_Language { get { return "Language"; } }
        static string General_FitsLib { get { return "FitsLib"; } }
        static string General_ForceBitmapRefresh { get { return "ForceBitmapRefresh"; } }


        /// <summary>
        /// The calibration reference keys, text size, Isis merge flag, thread pool size and
        /// threshold method all live in the "Process" section.
        /// </summary>
        static string Process_Section { get { return "Process"; } }
        static string Process_CalibrationReferenceFileThAr { get { return "CalibrationReferenceFileThAr"; } }
        static string Process_CalibrationReferenceFileArNe { get { return "CalibrationReferenceFileArNe"; } }
        static string Process_CalibrationReferenceFileArNe_Uvex600 { get { return "CalibrationReferenceFileArNe_Uvex600"; } }
        static string Process_CalibrationReferenceFileArNe_Uvex1200 { get { return "CalibrationReferenceFileArNe_Uvex1200"; } }

        static string Process_CalibrationDisplayTextSize { get { return "CalibrationDisplayTextSize"; } }
        static string Process_IsisCheck { get { return "IsisCheck"; } }
        static string Process_ThreadPoolCapacity { get { return "ThreadPoolCapacity"; } }
        static string Process_AutoCalibrationMethod { get { return "AutoCalibrationMethod"; } }

        /// <summary>
        /// The Log section is named "Logfile" in the file, not "Log".
        /// </summary>
        static string Log_section { get { return "Logfile"; } }
        static string Log_enable { get { return "Enabled"; } }
        static string Log_Filename { get { return "Filename"; } }
        /// <summary>
        /// Key texts may contain spaces and parentheses; they are passed to the ini reader exactly
        /// as written.
        /// </summary>
        static string Log_FileLen { get { return "Max file length (Mo)"; } }
        static string Log_FileCount { get { return "Max number of files"; } }
        static string Log_Level { get { return "LogLevel"; } }
        /// <summary>
        /// Used both as the key name and as the default value by LogExternalEditor.
        /// </summary>
        static string Log_ExternalEditor { get { return "notepad"; } }

        static string Context_section { get { return "Context"; } }
        /// <summary>
        /// "Folder" is reused as the key in the Context, Session and Library sections. The section
        /// keeps the three values apart.
        /// </summary>
        static string Context_Folder { get { return "Folder"; } }

        static string Session_section { get { return "Session"; } }
        static string Session_DefaultFolder { get { return "Folder"; } }
        static string Session_DuplicateObject { get { return "DuplicateObject"; } }
        static string Session_DuplicateCalibNResp { get { return "DuplicateCalibNResp"; } }
        /// <summary>
        /// Also used by TemplateFolder, but under the Library section rather than the Session
        /// section.
        /// </summary>
        static string Session_TemplateFolder { get { return "Template folder"; } }

        static string Library_section { get { return "Library"; } }
        static string Library_DefaultFolder { get { return "Folder"; } }

        /// <summary>
        /// Every window's geometry and state, plus the log-viewer flags, share this one section.
        /// They are kept apart by key prefixes.
        /// </summary>
        static string Windows_section { get { return "Windows"; } }
        static string Windows_Main_Top { get { return "Main TOP"; } }
        static string Windows_Main_Left { get { return "Main LEFT"; } }
        static string Windows_Main_Width { get { return "Main WIDTH"; } }
        static string Windows_Main_Height { get { return "Main HEIGHT"; } }
        static string Windows_Acquisition_Top { get { return "Acquisition TOP"; } }
        static string Windows_Acquisition_Left { get { return "Acquisition LEFT"; } }
        static string Windows_Acquisition_Width { get { return "Acquisition WIDTH"; } }
        static string Windows_Acquisition_Height { get { return "Acquisition HEIGHT"; } }
        static string Windows_Acquisition_WinState { get { return "Acquisition WindowState"; } }
        static string Windows_Session_Top { get { return "Session TOP"; } }
        static string Windows_Session_Left { get { return "Session LEFT"; } }
        static string Windows_Session_Width { get { return "Session WIDTH"; } }
        static string Windows_Session_Height { get { return "Session HEIGHT"; } }
        static string Windows_Session_WinState { get { return "Session WindowState"; } }
        static string Windows_FitViewer_Top { get { return "FitViewer TOP"; } }
        static string Windows_FitViewer_Left { get { return "FitViewer LEFT"; } }
        static string Windows_FitViewer_Width { get { return "FitViewer WIDTH"; } }
        static string Windows_FitViewer_Height { get { return "FitViewer HEIGHT"; } }
        static string Windows_FitViewer_WinState { get { return "FitViewer WindowState"; } }
        static string Windows_RiBuilder_Top { get { return "RiBuilder TOP"; } }
        static string Windows_RiBuilder_Left { get { return "RiBuilder LEFT"; } }
        static string Windows_RiBuilder_Width { get { return "RiBuilder WIDTH"; } }
        static string Windows_RiBuilder_Height { get { return "RiBuilder HEIGHT"; } }
        static string Windows_RiBuilder_WinState { get { return "RiBuilder WindowState"; } }
        static string Windows_RiBuilderEchelle_Top { get { return "RiBuilderEchelle TOP"; } }
        static string Windows_RiBuilderEchelle_Left { get { return "RiBuilderEchelle LEFT"; } }
        static string Windows_RiBuilderEchelle_Width { get { return "RiBuilderEchelle WIDTH"; } }
        static string Windows_RiBuilderEchelle_Height { get { return "RiBuilderEchelle HEIGHT"; } }
        static string Windows_RiBuilderEchelle_WinState { get { return "RiBuilderEchelle WindowState"; } }
        static string Windows_GlobalCalibration_Top { get { return "Global Calibration TOP"; } }
        static string Windows_GlobalCalibration_Left { get { return "Global Calibration LEFT"; } }
        static string Windows_GlobalCalibration_Width { get { return "Global Calibration WIDTH"; } }
        static string Windows_GlobalCalibration_Height { get { return "Global Calibration HEIGHT"; } }
        static string Windows_GlobalCalibration_WinState { get { return "Global Calibration WindowState"; } }
        static string Windows_Calibration_Top { get { return "Calibration TOP"; } }
        static string Windows_Calibration_Left { get { return "Calibration LEFT"; } }
        static string Windows_Calibration_Width { get { return "Calibration WIDTH"; } }
        static string Windows_Calibration_Height { get { return "Calibration HEIGHT"; } }
        static string Windows_Calibration_WinState { get { return "Calibration WindowState"; } }
        static string Windows_Log_ShowDate { get { return "LogViewer showDate"; } }
        static string Windows_Log_ShowTime { get { return "LogViewer showTime"; } }
        static string Windows_Log_ShowType { get { return "LogViewer showType"; } }
        static string Windows_Log_ShowPlvl { get { return "LogViewer showPlvl"; } }

        /// <summary>
        /// "CameraSetting" and "Camera" are separate sections; the Qhy flag exists in both under
        /// different key texts.
        /// </summary>
        static string CameraSetting_section { get { return "CameraSetting"; } }
        static string CameraSetting_Qhy { get { return "Qhy"; } }
        static string CameraSetting_QhyClientName { get { return "Qhy pipe client Name"; } }

        static string Camera_section { get { return "Camera"; } }
        static string Camera_AutoConnectAtStartup { get { return "Automatic camera connection"; } }
        static string Camera_AtikEnabled { get { return "Enable Atik"; } }
        static string Camera_SBigEnabled { get { return "Enable SBig"; } }
        static string Camera_AscomEnabled { get { return "Enable ASCOM"; } }
        static string Camera_IndiEnabled { get { return "Enable INDI"; } }
        /// <summary>
        /// The key text names a flag, but CameraIndiTraceLevel reads and writes it as an integer
        /// level.
        /// </summary>
        static string Camera_IndiTraceEnabled { get { return "Enable INDI trace"; } }
        static string Camera_TisEnabled { get { return "Enable TIS"; } }
        static string Camera_QhyEnabled { get { return "Enable Qhy"; } }
        static string Camera_TiscEnabled { get { return "Enable TISC"; } }

        /// <summary>
        /// This section holds the USIS template folder and the communication logging flag.
        /// </summary>
        static string USIS_Section { get { return "USIS"; } }
        /// <summary>
        /// Same key text as Session_TemplateFolder. It refers to a different value only because it
        /// sits in the USIS section.
        /// </summary>
        static string USIS_TemplateFolderId { get { return "Template folder"; } }
        static string USIS_LogCommunications { get { return "Log communications"; } }
        #endregion
    }
}
