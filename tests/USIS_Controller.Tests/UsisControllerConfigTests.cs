using System.Reflection;
using Xunit;

namespace USIS_Controller.Tests;

/// <summary>
/// The USIS controller's settings: language, communication log, device and port, kept in its ini
/// file for the next start. UsisControllerConfig is internal and its Instance shows a WPF MessageBox when the
/// constructor fails, so the constructor is called as Instance calls it.
/// </summary>
public class UsisControllerConfigTests
{
    static readonly Type s_config = Type.GetType("USIS_Controller.UsisControllerConfig, USIS_Controller", true);

    static object Start() => Activator.CreateInstance(s_config, true);
    static object Get(object config, string name) => s_config.GetProperty(name).GetValue(config);
    static void Set(object config, string name, object value) => s_config.GetProperty(name).SetValue(config, value);

    [Fact]
    public void Settings_are_kept_for_the_next_start()
    {
        // the ini file is under the user's documents folder, HOME/Documents here
        DirectoryInfo root = Directory.CreateTempSubdirectory("usis-controller-");
        Environment.SetEnvironmentVariable("HOME", root.FullName);
        root.CreateSubdirectory("Documents");
        try
        {
            object first = Start();
            s_config.GetMethod("Init").Invoke(first, null);
            Assert.Equal("en-US", ((System.Globalization.CultureInfo)Get(first, "Language")).Name);
            Assert.False((bool)Get(first, "ShowLog"));
            Set(first, "Language", new System.Globalization.CultureInfo("fr-FR"));
            Set(first, "ShowLog", true);
            Set(first, "DeviceName", "USIS Demo");
            Set(first, "DeviceComPort", "COM3");

            object next = Start();
            Assert.Equal("fr-FR", ((System.Globalization.CultureInfo)Get(next, "Language")).Name);
            Assert.True((bool)Get(next, "ShowLog"));
            Assert.Equal("USIS Demo", Get(next, "DeviceName"));
            Assert.Equal("COM3", Get(next, "DeviceComPort"));
            Assert.Equal(1, Get(next, "VersionConfig"));
        }
        finally { root.Delete(true); }
    }
}
