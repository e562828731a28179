using System;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;
using System.Configuration;

namespace Thorlabs.MotionControl.Tools.Common
{
	public class ConfigDocumentSettings
	{
		private ConfigDocumentSettings() 
		{

		}

        /// <summary>
        /// Enum types are handled by Enum.TryParse, which returns false on an unknown name. Any
        /// other struct needs a public static Parse(string), which is found by reflection.
        /// Failures in that Parse are swallowed and reported as false.
        /// </summary>
        static bool Parse<T>(string str, out T result) where T : struct
        {
            var t = typeof(T);

            if (t.BaseType == typeof(Enum))
            {
                return Enum.TryParse(str, out result);
            }

            var mi = t.GetMethod("Parse", new[] { typeof(string)});

            if (mi != null)
            {
                try
                {
                    result = (T) mi.Invoke(null, new[] {str});
                    return true;
                }
                catch (Exception)
                {
                    
                }
            }

            result = default(T);
            return false;
        }

        public static string ReadSetting(string key, string defaultValue)
        {
            string result = ConfigurationManager.AppSettings[key];
            if (string.IsNullOrEmpty(result))
            {
                return defaultValue;
            }
            else
            {
                return result;
            }
        }

        /// <summary>
        /// Returns defaultValue when the key is missing, the value is empty, or the text does not
        /// parse as T. Example: "abc" read as int gives defaultValue.
        /// </summary>
        public static T ReadSetting<T>(string key, T defaultValue) where T : struct
        {
            string result = ConfigurationManager.AppSettings[key];
            if (string.IsNullOrEmpty(result))
            {
                return defaultValue;
            }
            else
            {
                T value;
                if (Parse(result, out value))
                   return value;
               
                return defaultValue;
            }
        }

        public static void WriteSetting<T>(string key, T value) where T : struct
        {
            WriteSetting(key, value.ToString());
        }

        public static string ReadSetting(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }
        
        /// <summary>
        /// Rewrites the config file on disk and then reloads the in-memory AppSettings from it. This
        /// way the current process sees the value immediately and it also persists across restarts.
        /// </summary>
        public static void WriteSetting(string key, string value)
        {
            XmlDocument doc = LoadConfigDocument();

            XmlNode node = doc.SelectSingleNode("//appSettings");

            // appSettings node not found, throw exception
            if (node == null)
            {
                throw new InvalidOperationException("appSettings section not found in config file.");
            }

            // The key is spliced straight into the XPath, so a key containing a single quote makes
            // the expression invalid. The leading // searches the whole document, not just this
            // appSettings node.
            XmlElement element = (XmlElement)node.SelectSingleNode("//add[@key='" + key + "']");

            if (element != null) // result found, simply update value
            {
                element.SetAttribute("value", value);
            }
            else // no result; create node
            {
                element = doc.CreateElement("add");
                element.SetAttribute("key", key);
                element.SetAttribute("value", value);
                node.AppendChild(element);
            }
            doc.Save(GetConfigFilePath());
            ConfigurationManager.RefreshSection("appSettings");
        }

        /// <summary>
        /// A missing key makes SelectSingleNode return null. RemoveChild then throws, and the catch
        /// rewraps that as a "key does not exist" exception.
        /// </summary>
        public static void RemoveSetting(string key)
        {
            XmlDocument doc = LoadConfigDocument();

            XmlNode node = doc.SelectSingleNode("//appSettings");

            try
            {
                // appSettings node not found, throw exception
                if (node == null)
                {
                    throw new InvalidOperationException("appSettings section not found in config file.");
                }

                node.RemoveChild(node.SelectSingleNode("//add[@key='" + key + "']"));

                doc.Save(GetConfigFilePath());
                ConfigurationManager.RefreshSection("appSettings");
            }
            catch (NullReferenceException e)
            {
                throw new Exception(string.Format("The key {0} does not exist.", key), e);
            }
        }

        /// <summary>
        /// A missing file is rewrapped with a general message. Other load or XML errors propagate
        /// unchanged.
        /// </summary>
        static XmlDocument LoadConfigDocument()
        {
            try
            {
                // open working directory config file
                XmlDocument doc = new XmlDocument();
                doc.Load(GetConfigFilePath());
                return doc;
            }
            catch (FileNotFoundException e)
            {
                throw new Exception("No configuration file found.", e);
            }
        }

        /// <summary>
        /// This is the config file path ConfigurationManager reads, normally the executable's .config
        /// file.
        /// </summary>
        static string GetConfigFilePath()
        {
            return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath;
        }
    }
}
