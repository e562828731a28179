/*
 * Tests three pieces of the common layer: the INI file reader and writer, checked by reading
 * values back through a second instance; the typed wrapper around the device-type enum; and the
 * rotating log writer, reached by its type name through reflection and driven only through its
 * public methods. Each test works in a new random folder under the temp path.
 */
using System.IO;
using System.Reflection;
using MilaVio.Common.Tools;
using MilaVio.Device;
using Xunit;

namespace Privito.Tests
{
    public class IniFileTests
    {
        /// <summary>
        /// The random folder is not created here. The first test leaves that to the first write;
        /// the second test creates it before writing the file by hand.
        /// </summary>
        private static string TempIni()
        {
            return Path.Combine(Path.GetTempPath(), "privito_" + Path.GetRandomFileName(), "config.ini");
        }

        [Fact]
        public void ValuesWrittenAreReadBackByAnotherInstance()
        {
            string path = TempIni();
            RallazoIniFile ini = new RallazoIniFile(path);
            // Each typed overload is used once: int, string, uint and double. Each read below
            // passes a default of the same type, which selects the matching reader.
            ini.IniWriteValue("General", "Version", 3);
            ini.IniWriteValue("General", "Language", "fr-FR");
            ini.IniWriteValue("Log", "File length", 10u);
            ini.IniWriteValue("Log", "Ratio", 0.25);
            // Version is written twice. The read at 124 must give 4, and the check at 128 shows
            // the second write replaced the line instead of adding one.
            ini.IniWriteValue("General", "Version", 4);

            RallazoIniFile other = new RallazoIniFile(path);
            // The section and key are spelt in a different case from how they were written, so
            // this only passes if lookups ignore case.
            Assert.Equal(4, other.IniReadValue("general", "VERSION", 1));
            Assert.Equal("fr-FR", other.IniReadValue("General", "Language", "en-US"));
            Assert.Equal(10u, other.IniReadValue("Log", "File length", 1u));
            Assert.Equal(0.25, other.IniReadValue("Log", "Ratio", 1.0));
            Assert.Single(File.ReadAllLines(path), l => l.StartsWith("Version="));
        }

        [Fact]
        public void MissingOrUnreadableValuesGiveTheDefault()
        {
            string path = TempIni();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The file holds a leading comment, a value that is not a number, and a blank line
            // between the two sections.
            File.WriteAllLines(path, new[] { "; settings", "[Log]", "Level=abc", "", "[Windows]", "Top=12" });
            RallazoIniFile ini = new RallazoIniFile(path);

            Assert.Equal(7, ini.IniReadValue("Log", "Level", 7));
            Assert.Equal(100, ini.IniReadValue("Windows", "Left", 100));
            Assert.Equal(5, ini.IniReadValue("Session", "Top", 5));
            Assert.Equal("x", new RallazoIniFile(path + ".none").IniReadValue("Log", "Level", "x"));

            // Adding a key to an existing section must keep the leading comment and put the key
            // inside [Log], before [Windows]. The later section must stay readable.
            ini.IniWriteValue("Log", "Enable", 1);
            string[] lines = File.ReadAllLines(path);
            Assert.Equal("; settings", lines[0]);
            Assert.True(System.Array.IndexOf(lines, "Enable=1") < System.Array.IndexOf(lines, "[Windows]"));
            Assert.Equal(12, ini.IniReadValue("Windows", "Top", 0));
        }
    }

    public class RallazoEnumTests
    {
        [Fact]
        public void WrapperComparesAndConvertsByValue()
        {
            RallazoDeviceType rotator = new RallazoDeviceType(ERallazoDeviceType.Rotator);
            Assert.True(rotator == new RallazoDeviceType(ERallazoDeviceType.Rotator));
            Assert.True(rotator == ERallazoDeviceType.Rotator);
            Assert.True(rotator != ERallazoDeviceType.Camera);
            // The wrapper converts implicitly back to the raw enum value.
            ERallazoDeviceType value = rotator;
            Assert.Equal(ERallazoDeviceType.Rotator, value);

            Assert.Equal("Rotator", RallazoEnum<ERallazoDeviceType>.GetEnumName(ERallazoDeviceType.Rotator));
            Assert.Contains(ERallazoDeviceType.Usis, RallazoEnum<ERallazoDeviceType>.Values());
        }

        [Fact]
        public void DisplayNamesComeFromTheLocalizedStrings()
        {
            // The display text is localized, so only a non-empty name is checked.
            Assert.False(string.IsNullOrEmpty(new RallazoDeviceType(ERallazoDeviceType.Rotator).Name()));
            Assert.False(string.IsNullOrEmpty(RallazoDeviceType.Name(ERallazoDeviceType.Usis)));
        }
    }

    public class LogFileTests
    {
        private static object NewCircularFiles(string filename, uint limitMb, ushort count)
        {
            // The arguments are the file name, a size limit in MB and a file count.
            System.Type type = typeof(RallazoIniFile).Assembly.GetType("MilaVio.Common.Log.CircularFiles");
            return System.Activator.CreateInstance(type, filename, limitMb, count);
        }

        private static void Call(object files, string method, params object[] args)
        {
            // GetMethod by name alone needs exactly one public method with that name.
            files.GetType().GetMethod(method).Invoke(files, args);
        }

        [Fact]
        public void LinesFollowTheHeaderAndFullFilesRotate()
        {
            string folder = Path.Combine(Path.GetTempPath(), "privito_" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            object files = NewCircularFiles(Path.Combine(folder, "trace.log"), 1, 3);
            Call(files, "SetHeaderLine", "time;type;text");

            string line = new string('x', 1000);
            // 1100 lines of 1000 characters make about 1.1 MB, more than the 1 MB limit, so at
            // least one rotation happens.
            for (int i = 0; i < 1100; i++)
                Call(files, "WriteLine", line);
            Call(files, "StopWrite");

            string first = Path.Combine(folder, "trace.1.log"), second = Path.Combine(folder, "trace.2.log");
            Assert.True(File.Exists(second));
            Assert.Equal("time;type;text", File.ReadAllLines(second)[0]);
            string[] newest = File.ReadAllLines(first);
            Assert.Equal("time;type;text", newest[0]);
            // Each of the two files repeats the header. So 1100 lines plus two headers must all
            // sit in trace.1.log, the newest file, and trace.2.log.
            Assert.Equal(1100 + 2, File.ReadAllLines(second).Length + newest.Length);
        }
    }
}
