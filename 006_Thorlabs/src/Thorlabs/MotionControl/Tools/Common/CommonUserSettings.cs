using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Thorlabs.MotionControl.Tools.Logging;

namespace Thorlabs.MotionControl.Tools.Common
{
	public static class CommonUserSettings
	{
		#region Fields
		static XmlDocument _XmlSettings = new XmlDocument(); //Holds the xml layout
		static XmlDocument _legacySettings = new XmlDocument();
		static string _settingsPath = "";
		static string _legacySettingsPath;
		static bool _isInitialised = false;

		private static readonly string _company = "Thorlabs";
		private static readonly string _domain = "Motion Control";
		private static readonly string _settingsFileName = "ThorlabsUserSettings.xml";
		private static readonly List<EventLoggerEntry> _preLogInitializationEntries = new List<EventLoggerEntry>();

		private static readonly string _settingsTag = "Setting";
		private static readonly string _idAttribute = "id";
		static object _XmlLock = new object();
		private static TimeSpan _timeout = TimeSpan.FromMilliseconds(100);
		
		#endregion Fields

		#region Public Methods

		/// <summary>
		/// This logs events that occurred during the initialization of this object. Once
		/// this object is handed off to the EventManager, this method should be called to 
		/// log the initialization events.
		/// </summary>
		public static void LogPreInitializationEntries()
		{
			// Entries are built up during initialization, before a logger can be used. They are
			// pushed in the order they were added and then cleared, so a second call adds nothing.
			foreach(EventLoggerEntry entry in _preLogInitializationEntries)
			{
				EventLogManager.DefaultLogger.EventBuilderAppend(entry);
			}
			
			_preLogInitializationEntries.Clear();
		}

		#endregion Public Methods

		#region Private Methods
		/// <summary>
		/// Serializes an object to a string
		/// </summary>
		/// <typeparam name="T">Type of the object</typeparam>
		/// <param name="toSerialize">object to serialize</param>
		/// <returns>string</returns>
		static string SerializeObject<T>(T toSerialize)
		{
			XmlSerializer xmlSerializer = new XmlSerializer(toSerialize.GetType());

			using(StringWriter textWriter = new StringWriter())
			{
				xmlSerializer.Serialize(textWriter, toSerialize);
				return textWriter.ToString();
			}
		}

		/// <summary>
		/// Desrializes an object from a string
		/// </summary>
		/// <typeparam name="T">Type of the returned object</typeparam>
		/// <param name="xml">un-serialized string</param>
		/// <returns>Object of type T</returns>
		static T DeserialiseObject<T>(string xml)
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
			MemoryStream memoryStream = new MemoryStream();
			StreamWriter xmlStreamWriter = new StreamWriter(memoryStream);

			//Fill memorystream with xml settings
			xmlStreamWriter.Write(xml);
			xmlStreamWriter.Flush();
			memoryStream.Position = 0;

			XmlReader xmlSettingsReader = XmlReader.Create(memoryStream);
			// The reader works on the whole in-memory copy of the string, and the stream is reset
			// to position 0 first so reading starts at the beginning.
			return (T)xmlSerializer.Deserialize(xmlSettingsReader);
		}


		/// <summary>
		/// Desrializes an object from a string
		/// </summary>
		/// <typeparam name="T">Type of the returned object</typeparam>
		/// <param name="xml">un-serialized string</param>
		/// <returns>Object of type T</returns>
		static T DeserialiseObject<T>(string xml, T defaultValue)
		{
			// defaultValue only fixes T at the call site and is not used as a fallback.
			return DeserialiseObject<T>(xml);
		}

		/// <summary>
		/// Checks whether the given strings are a version using the following pattern '*.*.*.*'
		/// </summary>
		/// <param name="input">string to test</param>
		/// <returns></returns>
		private static bool IsVersion(string input)
		{
			string[] parts = input.Split('.');
			if (parts.Length != 4)
			{
				return false;
			}
			for (int i = 0; i < 4; i++)
			{
				try
				{
					// Any part that int.Parse rejects, such as an empty part from "1..2.3" or a
					// value beyond the int range, makes the string not a version.
					int.Parse(parts[i]);
				}
				catch
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Compares the provided verion strings to see which is larger.
		/// </summary>
		/// <param name="version1"></param>
		/// <param name="version2"></param>
		/// <returns>a value smaller than 0 indicates that the first string is a smaller version</returns>
		private static int CompareVersions(string version1, string version2)
		{
			string[] version1Parts = version1.Split('.');
			string[] version2Parts = version2.Split('.');

			for (int i = 0; i < 4; i++)
			{
				// A string compare only finds the first differing part, and the numbers are then
				// compared as integers so that "10" ranks above "9". Both strings must have at
				// least four parts or indexing throws.
				if (version1Parts[i].CompareTo(version2Parts[i]) != 0)
				{
					int v1 = int.Parse(version1Parts[i]);
					int v2 = int.Parse(version2Parts[i]);
					return v1.CompareTo(v2);
				}
			}

			return 0;
		}

		/// <summary>
		/// Gets the file name and path for the user.config xml file which is saved by all .Net WinForm applications
		/// </summary>
		/// <returns>The directory name contianing the settings version folders</returns>
		private static string GetLegacySettingsPath()
		{
			var configPath = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;

			string dirName = Path.GetDirectoryName(configPath);
			string currentVersionName = Path.GetFileName(dirName);
			dirName = Path.GetDirectoryName(dirName);
			
			// When the parent folder is missing, the folder path itself is returned, and the
			// caller's File.Exists check on it is false.
			if(!Directory.Exists(dirName))
			{
				return dirName;
			}

			string[] directoryNames = Directory.GetDirectories(dirName);
		
			string highestSettingsVersion = "0.0.0.0";
			foreach (string name in directoryNames)
			{
				string nameOnly = Path.GetFileName(name);
				
				if(IsVersion(nameOnly) && CompareVersions(nameOnly, highestSettingsVersion) > 0 && CompareVersions(nameOnly, currentVersionName) < 0)
				{
					highestSettingsVersion = nameOnly;
				}					
			}

			return Path.Combine(dirName, highestSettingsVersion, "user.config");
		}

		/// <summary>
		/// Takes the setting name and returns the correct setting element, otherwise null
		/// </summary>
		/// <param name="settingName"></param>
		/// <returns>XmlElement, null if non existent</returns>
		private static XmlElement GetLegacySetting(string settingName)
		{
			try
			{
				Console.WriteLine(settingName);
				return _legacySettings.SelectSingleNode("//*[@name='" + settingName + "']") as XmlElement;
			}
			catch (Exception exception)
			{
				_preLogInitializationEntries.Add(new EventLoggerEntry("5377129",
					String.Format("getLegacySetting - There was a problem retrieving {0} from the legacy settings file (this may be expected).", settingName),
					EventCatagory.Error, exception));

				return null;
			}
		}
		#endregion Private Methods
		#region Initializing Settings File

		
			/// <summary>
		/// Initializes the Motion Control Common settings. Here we attempt to load the common configuration file. If this file does not exist
		/// we attempt to inherit the user settings from a legacy configuration file. This legacy settings file is the .Net Winform configuration
		/// file which is normally stored in your app data directory. We then look in this file for the current setting being processed and
		/// include it in our output xml configuration settings file. We do this on a setting by setting basis. Once the new settings file is
		/// created we should never have to reference the old one(using the above process) again.
		/// </summary>
		/// <param name="settingsMap">Map of settings to input into the config file</param>
		/// <param name="appName">This is the application name that will be used for creating the folder structure</param>
		public static void InitializeCommonSettings(Dictionary<string, object> settingsMap, string appName)
		{
			_settingsPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), _company, _domain);
			_settingsPath = System.IO.Path.Combine(_settingsPath, appName);
			// The folder is created before the file name is added, so the later Save calls have a
			// folder to write into.
			Directory.CreateDirectory(_settingsPath);

			_settingsPath = System.IO.Path.Combine(_settingsPath, _settingsFileName);

			//Attempt to load the new settings file
			if (File.Exists(_settingsPath))
			{
				_preLogInitializationEntries.Add(new EventLoggerEntry("5377129", "InitializeCommonSettings - The ThorlabsUserSettings XML file exists"));

				try
				{
					using (FileStream stream = new FileStream(_settingsPath, FileMode.Open))
					{
						_XmlSettings.Load(stream);
					}
				
					_preLogInitializationEntries.Add(new EventLoggerEntry("5377129", "InitializeCommonSettings - Settings successfully loaded from ThorlabsUserSetting file"));
				}
				catch (Exception exception)
				{
					// A file that cannot be read is replaced by an empty root, and the loop below
					// refills it with every default, so the saved values are lost.
					_preLogInitializationEntries.Add(new EventLoggerEntry("5377129", "InitializeCommonSettings - There was a problem loading ThorlabsUserSettings, resetting to defaults. " + exception.ToString(), EventCatagory.Fatal));
					_XmlSettings.LoadXml("<UserSettings></UserSettings>");
				}

				//Insert settings element if it doesn't exist in the input file
				foreach (string key in settingsMap.Keys)
				{
					// Only keys with no element in the loaded file get their default added, so
					// saved values are never overwritten. A key containing a quote breaks this
					// XPath.
					if (_XmlSettings.SelectSingleNode("//*[@" + _idAttribute + "='" + key + "']") is XmlElement)
					{ continue; }

					AddSettingsElement(key, settingsMap[key]);
				}

				// The file is saved even when nothing was added, so a file that failed to load is
				// rewritten with the defaults.
				_XmlSettings.Save(_settingsPath);

				//We can access settings from here on
				_isInitialised = true;
				return;
			}

			// Common settings file doesn't exist - attempt to import legacy settings.
			_preLogInitializationEntries.Add(new EventLoggerEntry("5377129", "InitializeCommonSettings - The ThorlabsUserSettings XML file does not exist, attempting to import legacy settings."));

			_legacySettingsPath = GetLegacySettingsPath();

			bool legacyExists = File.Exists(_legacySettingsPath);
			if (legacyExists)
			{
				try
				{
					using(FileStream stream = new FileStream(_legacySettingsPath, FileMode.Open))
					{
						_legacySettings.Load(stream);
					}
					
					_preLogInitializationEntries.Add(new EventLoggerEntry("5377129", "InitializeCommonSettings - Migrating legacy settings from " + _legacySettingsPath));
				}
				catch (Exception e)
				{
					_preLogInitializationEntries.Add(new EventLoggerEntry("5377129", 
						"InitializeCommonSettings - The legacy settings exist, but there was an issue importing it.",
						EventCatagory.Error, e));
					legacyExists = false;
				}
			}
			else
			{
				_preLogInitializationEntries.Add(new EventLoggerEntry("5377129", "InitializeCommonSettings - The legacy settings don't exist."));
			}

			GenerateSettingsDocument(settingsMap, legacyExists);
			_XmlSettings.Save(_settingsPath);

			_preLogInitializationEntries.Add(new EventLoggerEntry("5377129", "InitializeCommonSettings - The settings have been successfully been created."));
			_isInitialised = true;
		}

		/// <summary>
		/// Generates a settings document based on the given map if values. 
		/// </summary>
		/// <param name="settingsMap"></param>
		/// <param name="legacyExists">Whether the legacy settings file exists</param>
		static void GenerateSettingsDocument(Dictionary<string, object> settingsMap, bool legacyExists)
		{
			// Migration always starts from an empty root. Each key gets exactly one element, from
			// the legacy value when one is found and from the default otherwise.
			_XmlSettings.LoadXml("<UserSettings></UserSettings>");

			foreach (string key in settingsMap.Keys)
			{
				XmlElement legacyXMLSetting = legacyExists ? GetLegacySetting(key) : null;

				if (legacyXMLSetting == null)
				{
					AddSettingsElement(key, settingsMap[key]);
				}
				else
				{
					object setting = settingsMap[key];
					// The legacy element's last child element holds the stored value. If it is not
					// an element, childNode is null and the code below throws.
					XmlElement childNode = legacyXMLSetting.LastChild as XmlElement;
					// Values written with serializeAs="String" are plain text. Strings are used as
					// they are and other types go through their TypeConverter. Anything else is
					// treated as serialized XML.
					if (legacyXMLSetting.GetAttribute("serializeAs").CompareTo("String") == 0)
					{
						if (setting.GetType() == typeof(string))
						{
							string output = childNode.InnerText;
							if (output == null)
							{
								output = (string)setting; // The child's inner value was null, inherit from default setting
							}

							AddSettingsElement(key, output);
						}
						else
						{
							var output = System.ComponentModel.TypeDescriptor.GetConverter(setting.GetType())
								.ConvertFromString(childNode.InnerXml);
							if (output == null)
							{
								output = setting; // The child's inner value was null, inherit from default setting
							}

							AddSettingsElement(key, output);
						}
					}
					else
					{
						// The dynamic cast makes overload resolution pick T from the default
						// value's runtime type, so the legacy XML is deserialized into that type
						// rather than object.
						object output = DeserialiseObject(childNode.InnerXml.Trim(), (dynamic)setting);

						if (output == null)
						{
							output = setting; // The child's inner value was null, inherit from default setting
						}

						AddSettingsElement(key, output);
					}
				}
			}
		}
		#endregion

		#region Settings IO
		/// <summary>
		/// Reads the log settings. Gets the requested setting if it exists, otherwise returns the default.
		/// </summary>
		/// <typeparam name="T">Type of the requested setting</typeparam>
		/// <param name="propertyName"> Name of the setting</param>
		/// <param name="defaultValue">Value to return if the setting doesn't exist</param>
		/// <param name="SettingsMap"></param>
		/// <returns>Setting of type T</returns>
		public static T ReadUserSetting<T>(string propertyName, T defaultValue, Dictionary<string, object> SettingsMap)
		{
			//Make sure setting exists
			if (!SettingsMap.ContainsKey(propertyName))
			{
				EventLogManager.DefaultLogger.RecordWarning(5377129, "ReadUserSettings", propertyName + ": Setting doesn't exist, returning default");
				return defaultValue;
			}

			//Check if its the wrong type
			if (SettingsMap[propertyName].GetType() != defaultValue.GetType())
			{
				EventLogManager.DefaultLogger.RecordWarning(5377129, "ReadUserSettings", propertyName + ": Wrong type has been input, returning default");
				return defaultValue;
			}

			return ReadUserSetting(propertyName, defaultValue);
		}

		/// <summary>
		/// Reads a setting from the file of the specified type. Handles serialisation issue internally
		/// </summary>
		/// <typeparam name="T">Type of the setting to read/</typeparam>
		/// <param name="propertyName">Settings name</param>
		/// <param name="defaultValue">default value to return</param>
		/// <returns>Saved setting, otherwise the default value</returns>
		public static T ReadUserSetting<T>(string propertyName, T defaultValue)
		{
			XmlNode node = _XmlSettings.SelectSingleNode("//*[@" + _idAttribute + "='" + propertyName + "']");
			if (node == null)
			{
				return defaultValue;
			}

			try
			{
				// Whatever the element holds is deserialized as T, so a value saved under a
				// different type makes this throw, and the default is returned.
				return DeserialiseObject<T>(node.InnerXml);
			}
			catch (Exception exception)
			{
				EventLogManager.DefaultLogger.RecordWarning(5377129, "ReadUserSettings", propertyName + ": Something went wrong when trying to deserialise the setting. " + exception);
				return defaultValue;
			}
		}

		/// <summary>
		/// Writes a settings file if the setting type matches
		/// </summary>
		/// <typeparam name="T">Type of setting to write</typeparam>
		/// <param name="propertyName">Setting to find in the file</param>
		/// <param name="value">value to write</param>
		/// <param name="SettingsMap">Settings map, which contains the types</param>
		public static void WriteUserSetting<T>(string propertyName, T value, Dictionary<string, object> SettingsMap)
		{
			//If setting doesn't exist, insert it
			if (!SettingsMap.ContainsKey(propertyName))
			{
				EventLogManager.DefaultLogger.RecordWarning(5377129, "ReadUserSettings", propertyName + ": Setting doesn't exist, creating it");
			}

			//Skip if setting exists and is the incorrect type
			if (SettingsMap.ContainsKey(propertyName) && (SettingsMap[propertyName].GetType() != value.GetType()))
			{
				EventLogManager.DefaultLogger.RecordWarning(5377129, "WriteUserSettings", propertyName + ": Wrong tupe has been input, skipping");
				return;
			}

			WriteUserSetting(propertyName, value);
		}

		/// <summary>
		/// Appends a setting element holding the serialized value to the document
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		static void AddSettingsElement(string name, object value)
		{
			XmlElement settingsElement = _XmlSettings.CreateElement(_settingsTag);

			XmlAttribute settingsAttribute = _XmlSettings.CreateAttribute(_idAttribute);
			settingsAttribute.Value = name;
			settingsElement.SetAttributeNode(settingsAttribute);

			XmlDocument valueDocument = new XmlDocument();
			valueDocument.LoadXml(SerializeObject(value));
			// LastChild skips the XML declaration that XmlSerializer writes first, so only the
			// value's root element is imported into the settings document.
			XmlNode importNode = _XmlSettings.ImportNode(valueDocument.LastChild, true);

			settingsElement.AppendChild(importNode);

			// The new element is appended at the end and duplicates are not checked, so callers
			// remove any earlier element with the same id before calling this.
			_XmlSettings.DocumentElement.AppendChild(settingsElement);
		}

		/// <summary>
		/// Writes a setting to the document
		/// </summary>
		/// <typeparam name="T">Type of setting to write</typeparam>
		/// <param name="propertyName">Setting to find in the file</param>
		/// <param name="value">value to write</param>
		public static void WriteUserSetting<T>(string propertyName, T value)
		{
			// Writes before initialization are dropped without any log entry, since the settings
			// path and document are not ready yet.
			if(!_isInitialised)
			{
				return;
			}
			// The lock is only tried for 100 ms. If another write still holds it, this value is
			// logged as an error and not saved.
			if (Monitor.TryEnter(_XmlLock, _timeout))
			{
				try
				{
					//If setting exists, remove it
					XmlElement oldNode = _XmlSettings.SelectSingleNode("//*[@" + _idAttribute + "='" + propertyName + "']") as XmlElement; ;
					if (oldNode != null)
					{
						// FirstChild is expected to be the UserSettings root. The document is
						// either built by LoadXml with no declaration or loaded from a file saved
						// in this shape.
						_XmlSettings.FirstChild.RemoveChild(oldNode);
					}

					AddSettingsElement(propertyName, value);
					_XmlSettings.Save(_settingsPath);

					EventLogManager.DefaultLogger.RecordInfo(5377129, String.Format("WriteUserSettings - Setting {0} was written ", propertyName));
				}
				finally
				{
					Monitor.Exit(_XmlLock);
				}
			}
			else
			{
				EventLogManager.DefaultLogger.RecordError(5377129, "WriteUserSettings", propertyName + ": Unable to aquire lock");
			}
		}

		public static void ResetConfig()
		{
			lock (_XmlLock)
			{
				_XmlSettings.LoadXml("<UserSettings></UserSettings>");
				if (_isInitialised)
					_XmlSettings.Save(_settingsPath);
			}
		}
		#endregion
	}
}
