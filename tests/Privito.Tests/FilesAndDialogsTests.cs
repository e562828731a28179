using System.Collections;
using System.Reflection;
using System.Resources;
using MilaVio.Common.Tools;
using Xunit;

namespace Privito.Tests;

public class FilesAndDialogsTests
{
    /// <summary>
    /// Every filter RallazoFileDlg hands to a file dialog (its RallazoStrings texts included) is made of
    /// "description|pattern" pairs, as WPF and Windows Forms dialogs require; FITS lists its three extensions.
    /// </summary>
    [Fact]
    public void FileDialogFiltersAreDescriptionPatternPairs()
    {
        var filters = typeof(RallazoFileDlg).GetProperties(BindingFlags.Public | BindingFlags.Static)
            .Where(p => p.Name.StartsWith("Filter") && p.PropertyType == typeof(string)).ToList();
        Assert.Equal(22, filters.Count);
        foreach (var property in filters)
        {
            string[] parts = ((string)property.GetValue(null)).Split('|');
            Assert.True(parts.Length % 2 == 0, property.Name + ": " + string.Join("|", parts));
            for (int i = 0; i < parts.Length; i += 2)
            {
                Assert.False(string.IsNullOrWhiteSpace(parts[i]), property.Name);
                var patterns = parts[i + 1].Split(';').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
                Assert.NotEmpty(patterns);
                Assert.All(patterns, s => Assert.StartsWith("*.", s));
            }
        }
        Assert.Equal("*.fit;*.fits;*.fts", RallazoFileDlg.Filter_FITS.Split('|')[1]);
    }

    /// <summary>
    /// The filter-wheel images the devices name are resources of Privito.dll.
    /// </summary>
    [Fact]
    public void FilterWheelImagesAreResources()
    {
        Assembly privito = typeof(RallazoFileDlg).Assembly;
        using var reader = new ResourceReader(privito.GetManifestResourceStream("Privito.g.resources"));
        var names = reader.Cast<DictionaryEntry>().Select(e => (string)e.Key).ToList();
        Assert.Contains("resources/devices/filterwheel/filterwheelnull.png", names);
        Assert.Contains("resources/devices/filterwheel/sxminiwheel.jpg", names);
    }

    /// <summary>
    /// Tools > Files: files already named root_NNN keep their name, the others take the next free numbers, and
    /// a second run renames nothing.
    /// </summary>
    [Fact]
    public void RenamePlanKeepsNumberedFilesAndSecondRunRenamesNothing()
    {
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "privito_rename_" + Path.GetRandomFileName()));
        foreach (string name in new[] { "m42.fit", "m42b.fits", "m42_001.fit", "m42_002.fit" })
            File.WriteAllText(Path.Combine(folder.FullName, name), name);

        var plan = FilesRename.Plan(folder, "m42", 3);
        Assert.Equal(new[] { "m42.fit>m42_003.fit", "m42b.fits>m42_004.fits", "m42_001.fit>m42_001.fit", "m42_002.fit>m42_002.fit" },
                     plan.Select(p => p.Key.Name + ">" + p.Value));
        foreach (var item in plan.Where(p => p.Key.Name != p.Value))
            File.Move(item.Key.FullName, Path.Combine(folder.FullName, item.Value));

        var second = FilesRename.Plan(folder, "m42", 3);
        Assert.Equal(4, second.Count);
        Assert.All(second, p => Assert.Equal(p.Key.Name, p.Value));
        folder.Delete(true);
    }
}
