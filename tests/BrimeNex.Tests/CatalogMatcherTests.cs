/*
 * Checks CatalogMatcher against small in-memory catalogues built with the Patch helper. Match must
 * find a patch by its catalogue path in any spelling, and find a moved file through library folder
 * names plus the catalogue-relative path. Ties must come back as ambiguous with no patch.
 * EffectiveRoots must reduce scan roots to distinct folders that are not nested, and Locate must
 * split a found file into a library folder and a relative path.
 */
using BrimeNex.Services;

namespace BrimeNex.Tests;

public sealed class CatalogMatcherTests
{
    /// <summary>
    /// The full path is joined with a backslash, so catalogue paths keep Windows form on any
    /// platform; the signature defaults to empty.
    /// </summary>
    static CatalogPatch Patch(int id, int library, string libraryName, string libraryPath, string relative, string signature = "") =>
        new(id, library, libraryName, libraryPath, libraryPath + "\\" + relative, relative, signature);

    /// <summary>
    /// Libraries 2 to 4 have short names, so a moved file can only be tied to them through folder
    /// names in their library paths. "Hybrid" occurs in the paths of both 3 and 4, and patches 5
    /// and 6 share one relative path under different libraries.
    /// </summary>
    static readonly CatalogMatcher Catalog = new([
        Patch(1, 1, "Orchestral Strings", @"D:\Libs\Orchestral Strings", @"Instruments\Violins.nki"),
        Patch(2, 2, "EB", @"D:\Libs\Epic Brass\Instruments", @"Horns\Horns.nki"),
        Patch(3, 3, "HX", @"D:\Libs\Hybrid\Instruments", @"Pulse\Pulse.nki"),
        Patch(4, 4, "HY", @"D:\Libs\Hybrid\Snapshots", @"Pulse\Pulse.nksn"),
        Patch(5, 5, "Alpha Strings", @"D:\Libs\Alpha Strings", @"Legato\Long.nki"),
        Patch(6, 6, "Beta Strings", @"D:\Libs\Beta Strings", @"Legato\Long.nki")]);

    [Fact]
    public void Match_finds_the_catalogue_path_in_any_spelling()
    {
        // Case, forward slashes and a doubled separator all differ from the stored path, yet patch
        // 1 is found.
        Assert.Equal(1, Catalog.Match("d:/LIBS//Orchestral Strings/instruments/Violins.nki", out bool ambiguous)?.PatchId);
        Assert.False(ambiguous);
    }

    [Theory]
    [InlineData(@"E:\Neu\Orchestral Strings\Instruments\Violins.nki", 1, false)]          // library name, file and folder agree
    [InlineData(@"E:\Neu\Orchestral Strings\Instruments\Celli.nki", 0, false)]            // file name not in the catalogue
    [InlineData(@"E:\Neu\Orchestral Strings\Violins.nki", 0, false)]                      // only the file name agrees
    [InlineData(@"E:\Neu\Andere\Instruments\Violins.nki", 0, false)]                      // no library in the path
    [InlineData(@"E:\Epic Brass\Horns\Horns.nki", 2, false)]                              // folder alias from the library path
    [InlineData(@"E:\Hybrid\Pulse\Pulse.nki", 0, false)]                                  // alias that two libraries share
    [InlineData(@"E:\Alpha Strings\Beta Strings\Legato\Long.nki", 6, false)]              // the longer agreement wins
    [InlineData(@"E:\Alpha Strings\Beta Strings\Kopie\Legato\Long.nki", 0, true)]         // a tie
    public void Match_of_a_moved_file(string file, int patchId, bool isAmbiguous)
    {
        Assert.Equal(patchId, Catalog.Match(file, out bool ambiguous)?.PatchId ?? 0);
        Assert.Equal(isAmbiguous, ambiguous);
    }

    /// <summary>Two rows at one path are ambiguous, unless both are the same catalogue entry (same signature) under X:\Catalog.</summary>
    [Theory]
    [InlineData("", 0, true)]
    [InlineData("Signatur", 8, false)]
    public void Match_of_a_path_with_two_catalogue_rows(string signature, int patchId, bool isAmbiguous)
    {
        // Rows 7 and 8 share name and path but not library. With a common signature the test
        // expects row 8, the second in the list, so list order alone does not pick it.
        var matcher = new CatalogMatcher([Patch(7, 2, "Pads", @"X:\Catalog\Pads", "Pad.nksn", signature), Patch(8, 1, "Pads", @"X:\Catalog\Pads", "Pad.nksn", signature)]);
        Assert.Equal(patchId, matcher.Match(@"X:\Catalog\Pads\Pad.nksn", out bool ambiguous)?.PatchId ?? 0);
        Assert.Equal(isAmbiguous, ambiguous);
    }

    [Fact]
    public void EffectiveRoots_drops_nested_and_repeated_roots()
    {
        string root = Path.Combine(Path.GetTempPath(), "Wurzeln");
        string lib = Path.Combine(root, "Lib"), lib2 = Path.Combine(root, "Lib2");
        // Lib\Sub is covered by Lib, and Lib with a trailing separator repeats Lib. Lib2 survives
        // although it shares Lib's prefix. Lib is expected first even though Lib2 comes first in
        // the input.
        Assert.Equal([lib, lib2], CatalogMatcher.EffectiveRoots([Path.Combine(lib, "Sub"), lib2, lib + Path.DirectorySeparatorChar, lib]));
    }

    [Fact]
    public void Locate_takes_the_library_folder_before_the_catalogue_relative_path_or_else_the_file_folder()
    {
        var violins = Patch(1, 1, "Orchestral Strings", @"D:\Libs\Orchestral Strings", @"Instruments\Violins.nki");
        string moved = Path.Combine(Path.GetTempPath(), "Neu", "Orchestral Strings");
        string file = Path.Combine(moved, "Instruments", "Violins.nki");
        // The moved folder ends in the library name, so it becomes the normalized library folder
        // and the catalogue-relative path is kept. The flat file has no such folder, so its
        // directory (not normalized) and its bare file name are expected instead.
        Assert.Equal(new InstalledPatch(violins, file, CatalogMatcher.NormalizePath(moved), @"Instruments\Violins.nki"), CatalogMatcher.Locate(violins, file));
        string flat = Path.Combine(Path.GetTempPath(), "Flach", "Violins.nki");
        Assert.Equal(new InstalledPatch(violins, flat, Path.GetDirectoryName(flat)!, "Violins.nki"), CatalogMatcher.Locate(violins, flat));
    }
}
