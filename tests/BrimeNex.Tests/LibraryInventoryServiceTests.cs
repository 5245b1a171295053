/*
 * Lays down, once per test run, a folder tree under two source roots and a reference catalogue
 * with libraries, patches and attributes. It then runs LibraryInventoryService.Run over that tree
 * and checks the report counts and details, the report files, the rows of the new inventory
 * database and which database the configuration activates. Inventories, ActiveState and
 * SavedReport read back what a run left in the data directory. The failing runs (no roots, an
 * unreachable root, nothing matched, cancellation, a target outside the data directory) are
 * checked to leave no new inventory file behind. Where a test compares the active state, it must
 * also be unchanged.
 */
using System.Security.Cryptography;
using System.Text.Json;
using BrimeNex.Services;

namespace BrimeNex.Tests;

/// <summary>
/// The library re-read job („ALLES NEU EINLESEN“) over a folder tree made here, against a catalogue made
/// from the shipped schema. The tests share the program's DataDirectory, so they run one after another.
/// </summary>
public sealed class LibraryInventoryServiceTests
{
    static readonly string Work = Path.Combine(TestEnvironment.Root, "Bibliotheken");
    static readonly string SourceA = Path.Combine(Work, "Quelle A"), SourceB = Path.Combine(Work, "Quelle B");
    static readonly string Strings = Path.Combine(SourceA, "Orchestral Strings"), MovedBrass = Path.Combine(SourceB, "Neu", "Epic Brass");
    static readonly string Pad = Path.Combine(SourceA, "Synth", "Pad.nksn"), Unknown = Path.Combine(Strings, "Instruments", "Unbekannt.nkb");
    static readonly string ViolaCopy = Path.Combine(SourceB, "Backup", "Orchestral Strings", "Instruments", "Violas.nkm");
    /// <summary>
    /// Built on first use and shared by every test, so the tree and the catalogue are made once per
    /// test run.
    /// </summary>
    static readonly Lazy<string> Catalog = new(MakeTreeAndCatalog);
    static string Data => DatabaseConfiguration.DataDirectory;

    static string MakeTreeAndCatalog()
    {
        // Stops before writing anything if the configured data directory is not inside the test
        // root, since every run writes and activates inventories there.
        if (!Data.StartsWith(TestEnvironment.Root, StringComparison.Ordinal)) throw new InvalidOperationException("DataDirectory liegt nicht im Testordner: " + Data);
        // Besides patches in place, this lays down a text file and a copy inside a recycle-bin
        // folder. It adds a second Violas under another Orchestral Strings folder, and puts Horns
        // under SourceB although the catalogue places Epic Brass under SourceA.
        foreach (var file in new[] { Path.Combine(Strings, "Instruments", "Violins.nki"), Path.Combine(Strings, "Instruments", "Violas.nkm"), Unknown,
                     Path.Combine(Strings, "Liesmich.txt"), Path.Combine(SourceA, "$RECYCLE.BIN", "Violins.nki"), Pad, ViolaCopy, Path.Combine(MovedBrass, "Horns.nki") })
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            File.WriteAllText(file, "patch");
        }

        // Kept in Work, outside both source roots, so the scan never sees the catalogue file
        // itself.
        string catalog = TestEnvironment.NewCatalog(Path.Combine(Work, "Referenzkatalog.accdb"));
        // Libraries 4 and 5 share the Synth folder, which makes the one Pad file match two rows.
        // Choir's folder is never created. Each library claims 99 patches, so the counts asserted
        // later must come from the scan.
        string[] libraries = [Strings, Path.Combine(SourceA, "Epic Brass"), Path.Combine(SourceA, "Choir"), Path.Combine(SourceA, "Synth"), Path.Combine(SourceA, "Synth")];
        string[] names = ["Orchestral Strings", "Epic Brass", "Choir", "Synth Pads", "Synth Pads Pro"];
        for (int i = 0; i < libraries.Length; i++)
            TestEnvironment.Execute(catalog, "INSERT INTO tblLibraries (LibraryID, LibraryName, LibraryPfad, AnzahlPatchesGesamt) VALUES (?, ?, ?, ?)", i + 1, names[i], libraries[i], 99);
        // PatchID, LibraryID, path below the library: Violins and Violas in place, Basses missing, Horns moved,
        // Choir missing, and two rows for the one Pad file.
        foreach (var (id, library, relative) in new[] { (1, 1, @"Instruments\Violins.nki"), (2, 1, @"Instruments\Violas.nkm"), (3, 1, @"Instruments\Basses.nki"),
                     (4, 2, "Horns.nki"), (5, 3, "Choir.nki"), (6, 4, "Pad.nksn"), (7, 5, "Pad.nksn") })
            TestEnvironment.Execute(catalog, "INSERT INTO tblPatches (PatchID, LibraryID, PatchName, PatchTyp, PatchPfad, RelativerPfad, PatchOrdner) VALUES (?, ?, ?, ?, ?, ?, ?)",
                id, library, Path.GetFileNameWithoutExtension(relative), "Instrument", Path.Combine(libraries[library - 1], relative.Replace('\\', Path.DirectorySeparatorChar)), relative, relative.Contains('\\') ? "Instruments" : "");
        TestEnvironment.Execute(catalog, "INSERT INTO tblAttribute (AttributID, Kategorie, AttributeName) VALUES (?, ?, ?)", 1, "Instrument", "Violine");
        // Patch 1 is installed and patch 3 (Basses) is not, so the inventory should keep only the
        // first attribute row.
        foreach (int patch in new[] { 1, 3 })
            TestEnvironment.Execute(catalog, "INSERT INTO tblPatchAttribute (PatchID, AttributID, Quelle, Sicherheit, Bestaetigt) VALUES (?, ?, ?, ?, ?)", patch, 1, "Test", 90, 1);
        return catalog;
    }

    static InventoryReport Run(params string[] roots) => Run(Data, CancellationToken.None, _ => { }, roots);

    static InventoryReport Run(string dataDirectory, CancellationToken token, Action<ScanProgress> progress, params string[] roots) =>
        LibraryInventoryService.Run(Catalog.Value, dataDirectory, roots, new OnProgress(progress), token);

    /// <summary>
    /// Report calls the callback before it returns, unlike Progress&lt;T&gt;, which posts to a
    /// captured context or the thread pool. The cancel test relies on that.
    /// </summary>
    sealed class OnProgress(Action<ScanProgress> report) : IProgress<ScanProgress> { public void Report(ScanProgress value) => report(value); }

    /// <summary>
    /// CreateDirectory lets the listing work before any run; sorting lets two listings be compared
    /// as equal.
    /// </summary>
    static string[] Inventories() => Directory.CreateDirectory(Data).GetFiles("Inventory-*").Select(x => x.FullName).Order().ToArray();

    /// <summary>
    /// Joins the two files that record which inventory is active, so one comparison covers both.
    /// </summary>
    static string ActiveState() => File.ReadAllText(Path.Combine(Data, "DatabasePath.txt")) + "\n" + File.ReadAllText(DatabaseConfiguration.IntegrationStatePath);

    static InventoryReport SavedReport() => JsonSerializer.Deserialize<InventoryReport>(File.ReadAllText(Path.Combine(Data, "Scanbericht.json")))!;

    [Fact]
    public void Run_builds_and_activates_an_inventory_of_exactly_the_installed_patches()
    {
        byte[] reference = SHA256.HashData(File.ReadAllBytes(Catalog.Value));
        // SourceA\Synth lies inside SourceA, and SourceB is given first, so the expected roots are
        // the two sources in sorted order.
        var report = Run(SourceB, SourceA, Path.Combine(SourceA, "Synth"));

        Assert.Equal([SourceA, SourceB], report.Roots);
        // Eight files were written. The recycle-bin copy is skipped, leaving 7, and Liesmich.txt
        // is not a patch, leaving 6. Of those, Violins, Violas and Horns match, Unbekannt is
        // unknown, Pad is ambiguous and the backup Violas is a further copy.
        Assert.Equal((10, 7, 6, 3, 2, 1, 1, 1, 1), ((int)report.Folders, (int)report.Files, report.FoundPatches, report.MatchedPatches, report.MatchedLibraries, report.UnknownPatches, report.AmbiguousPatches, report.DuplicateCopies, report.SkippedAreas));
        Assert.Equal(["Mehrdeutig: " + Pad, "Ohne Katalogzuordnung: " + Unknown, "Weitere Kopie desselben Katalog-Patches: " + ViolaCopy], report.Details.Where(x => !x.StartsWith("Übersprungen")).Order());
        // The catalogue must be byte for byte unchanged, so the inventory is written to a copy.
        Assert.Equal(reference, SHA256.HashData(File.ReadAllBytes(Catalog.Value)));

        string database = report.DatabasePath;
        Assert.StartsWith(Path.Combine(Data, "Inventory-"), database);
        Assert.Equal((database, true), (DatabaseConfiguration.DatabasePath, DatabaseConfiguration.InventoryReady));
        Assert.Equal(database, File.ReadAllText(Path.Combine(Data, "DatabasePath.txt")));
        using (var state = JsonDocument.Parse(File.ReadAllText(DatabaseConfiguration.IntegrationStatePath)))
            Assert.Equal((database, 3), (state.RootElement.GetProperty("DatabasePath").GetString(), state.RootElement.GetProperty("MatchedPatches").GetInt32()));
        Assert.Equal((database, 3, 1), (SavedReport().DatabasePath, SavedReport().MatchedPatches, SavedReport().DuplicateCopies));
        Assert.Contains("Eindeutig zugeordnet: 3 Patches / 2 Libraries\r\nOhne Zuordnung: 1\r\nMehrdeutig: 1\r\nWeitere Kopien: 1\r\nÜbersprungene Bereiche: 1", File.ReadAllText(Path.Combine(Data, "Scanbericht.txt")));

        // Only installed patches remain. PatchPfad becomes the found location, so Horns points
        // into SourceB, while RelativerPfad keeps its backslash form.
        Assert.Equal([
            $"1|{Path.Combine(Strings, "Instruments", "Violins.nki")}|Instruments\\Violins.nki|Instruments",
            $"2|{Path.Combine(Strings, "Instruments", "Violas.nkm")}|Instruments\\Violas.nkm|Instruments",
            $"4|{Path.Combine(MovedBrass, "Horns.nki")}|Horns.nki|"], TestEnvironment.Rows(database, "SELECT PatchID, PatchPfad, RelativerPfad, PatchOrdner FROM tblPatches ORDER BY PatchID"));
        // Library 1 counts 2 patches, the .nki as an instrument and the .nkm as a multi, although
        // every catalogue row had PatchTyp "Instrument". Laufwerk is the root of the found folder.
        Assert.Equal([
            $"1|{CatalogMatcher.NormalizePath(Strings)}|{Path.GetPathRoot(Strings)}|2|1|1|0|0",
            $"2|{CatalogMatcher.NormalizePath(MovedBrass)}|{Path.GetPathRoot(MovedBrass)}|1|1|0|0|0"],
            TestEnvironment.Rows(database, "SELECT LibraryID, LibraryPfad, Laufwerk, AnzahlPatchesGesamt, AnzahlInstrumente, AnzahlMultis, AnzahlBaenke, AnzahlSnapshots FROM tblLibraries ORDER BY LibraryID"));
        Assert.Empty(TestEnvironment.Rows(database, "SELECT LibraryID FROM tblLibraries WHERE LetzterScan IS NULL"));
        // Patch 3's attribute row is gone along with the missing patch.
        Assert.Equal(["1"], TestEnvironment.Rows(database, "SELECT PatchID FROM tblPatchAttribute"));
        Assert.Equal(["1", "2", "4"], TestEnvironment.Rows(database, "SELECT PatchID FROM OSQInstalled ORDER BY PatchID"));
    }

    [Theory]
    [InlineData(null, typeof(InvalidOperationException), "Bitte mindestens eine Library-Quelle auswählen.")]
    [InlineData("Fehlt", typeof(IOException), "Die ausgewählte Quelle ist nicht erreichbar: ")]
    public void Run_without_reachable_roots_stops_before_writing_anything(string? missing, Type exception, string message)
    {
        string report = Path.Combine(Directory.CreateDirectory(Data).FullName, "Scanbericht.json");
        File.Delete(report);
        // A missing root stops the run even with the reachable SourceA beside it; in neither case
        // does a report file appear.
        var error = Assert.Throws(exception, () => Run(missing == null ? [] : [SourceA, Path.Combine(Work, missing)]));
        Assert.Equal(message + (missing == null ? "" : Path.Combine(Work, missing)), error.Message);
        Assert.False(File.Exists(report));
    }

    [Fact]
    public void Run_that_matches_nothing_reports_it_and_keeps_the_previous_inventory()
    {
        // A successful run comes first, so there is an active inventory to keep.
        var previous = Run(SourceA);
        string active = ActiveState();
        var inventories = Inventories();
        string foreign = Path.Combine(Work, "Fremd", "Andere Library", "Fremd.nki");
        Directory.CreateDirectory(Path.GetDirectoryName(foreign)!);
        File.WriteAllText(foreign, "patch");

        // The foreign file is found but matches no library, so the run fails. Its report is still
        // saved, while no new inventory file stays and the active state does not change.
        var error = Assert.Throws<InvalidOperationException>(() => Run(Path.Combine(Work, "Fremd")));
        Assert.EndsWith("Der bisherige Bestand bleibt erhalten.", error.Message);
        Assert.Equal((1, 1, 0), (SavedReport().FoundPatches, SavedReport().UnknownPatches, SavedReport().MatchedPatches));
        Assert.Equal(inventories, Inventories());
        Assert.Equal((active, previous.DatabasePath), (ActiveState(), DatabaseConfiguration.DatabasePath));
    }

    [Fact]
    public void Cancelled_run_deletes_its_copy()
    {
        var inventories = Inventories();
        string active = DatabaseConfiguration.DatabasePath;
        using var cancel = new CancellationTokenSource();
        // Cancels from inside the progress callback at the catalogue copy step; afterwards the set
        // of inventory files must equal the set from before.
        Assert.Throws<OperationCanceledException>(() => Run(Data, cancel.Token, progress => { if (progress.CurrentPath == "Referenzkatalog kopieren") cancel.Cancel(); }, SourceA));
        Assert.True(cancel.IsCancellationRequested);
        Assert.Equal(inventories, Inventories());
        Assert.Equal(active, DatabaseConfiguration.DatabasePath);
    }

    [Fact]
    public void Run_into_a_folder_outside_the_data_directory_is_not_activated_and_leaves_no_copy()
    {
        string elsewhere = Path.Combine(Work, "Anderswo");
        var error = Assert.Throws<InvalidOperationException>(() => Run(elsewhere, CancellationToken.None, _ => { }, SourceA));
        Assert.Equal("Der neue Bestand liegt nicht im eigenen Datenverzeichnis.", error.Message);
        // Only the two report files are left in the foreign folder, so the copy made there is
        // removed.
        Assert.Equal(["Scanbericht.json", "Scanbericht.txt"], Directory.GetFiles(elsewhere).Select(Path.GetFileName).Order());
    }
}
