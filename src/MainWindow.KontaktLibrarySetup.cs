/*
 * Builds the KONTAKT library setup UI and holds the static helpers for scanning libraries. The
 * drive checkboxes and the root list both read the shared `_libraryScanRoots` list. The checkboxes
 * change it through `AddLibraryScanRoot`/`RemoveLibraryScanRoot`, and the root list's remove
 * buttons change it, save it and redraw. Scanning uses an iterative file enumerator that skips
 * excluded system folder names, reparse points and unreadable folders.
 * `ResolveKontaktLibraryRootFromPatch` maps a patch file to the library folder directly below its
 * configured root. Smaller helpers classify patch extensions, hash strings into hex keys, and
 * create timestamped scan folders and a startup trace file under the lab folder.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrimeNex;

public partial class MainWindow : Window
{
    #region KONTAKT Library Setup / Preflight / Index

    /// <summary>
    /// Rebuilds the drive checkboxes from scratch on every call, and does nothing while the panel
    /// field is still null. Only drives that report ready and are not optical drives are listed,
    /// sorted by name. A box starts checked when its root (such as "D:\") already appears in
    /// `_libraryScanRoots`, compared case-insensitively.
    /// </summary>
    private void RefreshLibraryDriveSelectionPanel()
    {
        if (_libraryDriveSelectionPanel is null) return;

        _libraryDriveSelectionPanel.Children.Clear();
        var drives = DriveInfo.GetDrives()
            .Where(x =>
            {
                // Reading `IsReady` or `DriveType` can throw for some drives. The catch drops such
                // a drive instead of aborting the whole refresh.
                try { return x.IsReady && x.DriveType != DriveType.CDRom; }
                catch { return false; }
            })
            .OrderBy(x => x.Name)
            .ToList();

        if (drives.Count == 0)
        {
            _libraryDriveSelectionPanel.Children.Add(new TextBlock
            {
                Text = "Keine erreichbaren Laufwerke gefunden.",
                Foreground = Brushes.Gray,
                FontSize = 11.5
            });
            return;
        }

        foreach (var drive in drives)
        {
            var driveRoot = drive.RootDirectory.FullName;
            var selected = _libraryScanRoots.Any(x =>
                string.Equals(x, driveRoot, StringComparison.OrdinalIgnoreCase));

            // `VolumeLabel` can throw on its own. The label then stays as the bare root, and
            // otherwise becomes something like "D:\   Samples".
            var label = driveRoot;
            try
            {
                if (!string.IsNullOrWhiteSpace(drive.VolumeLabel))
                    label += $"   {drive.VolumeLabel}";
            }
            catch { }

            var box = new CheckBox
            {
                Content = label,
                IsChecked = selected,
                Foreground = Brushes.White,
                FontSize = 12,
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 4, 18, 4),
                Cursor = System.Windows.Input.Cursors.Hand,
                Tag = driveRoot
            };

            // The handlers are attached after `IsChecked` is set in the initializer, so building
            // the box does not add its root a second time. Only user toggles reach
            // `AddLibraryScanRoot`/`RemoveLibraryScanRoot`, with the drive root taken from `Tag`.
            box.Checked += (_, _) =>
            {
                if (box.Tag is string path) AddLibraryScanRoot(path);
            };

            box.Unchecked += (_, _) =>
            {
                if (box.Tag is string path) RemoveLibraryScanRoot(path);
            };

            _libraryDriveSelectionPanel.Children.Add(box);
        }
    }

    /// <summary>
    /// Redraws the configured roots as one bordered row each, or as a single hint text when the
    /// list is empty.
    /// </summary>
    private void RefreshLibraryScanRootsPanel()
    {
        if (_libraryScanRootsPanel is null) return;

        _libraryScanRootsPanel.Children.Clear();

        if (_libraryScanRoots.Count == 0)
        {
            _libraryScanRootsPanel.Children.Add(new TextBlock
            {
                Text = "Noch keine KONTAKT-Library-Speicherorte definiert.",
                Foreground = Brushes.Gray,
                FontSize = 12,
                Margin = new Thickness(8),
                TextWrapping = TextWrapping.Wrap
            });
            return;
        }

        foreach (var root in _libraryScanRoots)
        {
            var row = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(15, 20, 24)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(45, 54, 61)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(7),
                Padding = new Thickness(12, 9, 12, 9),
                Margin = new Thickness(0, 0, 0, 7)
            };

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var left = new StackPanel();
            left.Children.Add(new TextBlock
            {
                Text = root,
                Foreground = Brushes.White,
                FontSize = 12,
                FontWeight = FontWeights.SemiBold,
                TextWrapping = TextWrapping.Wrap
            });

            // Reachability is checked once, when the panel is drawn. The green or red status does
            // not change until the panel is refreshed again.
            var exists = Directory.Exists(root);
            left.Children.Add(new TextBlock
            {
                Text = exists ? "● Pfad erreichbar" : "● Pfad derzeit nicht erreichbar",
                Foreground = exists
                    ? new SolidColorBrush(Color.FromRgb(120, 210, 155))
                    : new SolidColorBrush(Color.FromRgb(225, 120, 110)),
                FontSize = 10,
                Margin = new Thickness(0, 3, 0, 0)
            });

            grid.Children.Add(left);

            var remove = new Button
            {
                Content = "ENTFERNEN",
                MinWidth = 95,
                Height = 30,
                Margin = new Thickness(12, 0, 0, 0),
                Background = new SolidColorBrush(Color.FromRgb(42, 26, 26)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(116, 66, 66)),
                BorderThickness = new Thickness(1),
                Foreground = Brushes.White,
                Cursor = System.Windows.Input.Cursors.Hand,
                Tag = root
            };

            // Removes every entry equal to the row's path ignoring case, so entries that differ
            // only in letter case go together. The list is then persisted and the panel rebuilt,
            // which discards this row and its handler.
            remove.Click += (_, _) =>
            {
                var value = Convert.ToString(remove.Tag) ?? string.Empty;
                _libraryScanRoots.RemoveAll(x =>
                    x.Equals(value, StringComparison.OrdinalIgnoreCase));
                SaveLibraryScanRoots();
                RefreshLibraryScanRootsPanel();
            };

            Grid.SetColumn(remove, 1);
            grid.Children.Add(remove);

            row.Child = grid;
            _libraryScanRootsPanel.Children.Add(row);
        }
    }

    /// <summary>
    /// Returns a new, unattached banner. The caller decides where to place it.
    /// </summary>
    private Border CreateLibrarySetupWarning()
    {
        var border = new Border
        {
            Background = new SolidColorBrush(Color.FromRgb(43, 31, 15)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(225, 158, 48)),
            BorderThickness = new Thickness(2),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(17),
            Margin = new Thickness(0, 0, 0, 12)
        };

        var stack = new StackPanel();
        stack.Children.Add(new TextBlock
        {
            Text = "⚠  SETUP-MODUS – DIE AKTIVE CORTEX-DATENBANK BLEIBT UNANGETASTET",
            Foreground = new SolidColorBrush(Color.FromRgb(255, 205, 105)),
            FontSize = 13,
            FontWeight = FontWeights.Bold,
            TextWrapping = TextWrapping.Wrap
        });

        stack.Children.Add(new TextBlock
        {
            Text = "Hier definierst du ausschließlich die Speicherorte deiner Native Instruments KONTAKT-Libraries. Der Preflight prüft nur Dateisystem und erreichbare Patchdateien. Systembereiche sowie technische PULSE-/Extract-/Zahlenordner werden als Library-Wurzel ausgeschlossen. Es werden noch keine bestehenden Tabellen gelöscht, ersetzt oder umgeschaltet.",
            Foreground = Brushes.White,
            FontSize = 11.5,
            LineHeight = 18,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 7, 0, 0)
        });

        border.Child = stack;
        return border;
    }

    /// <summary>
    /// Returns true for blank names, names in `InvalidKontaktLibraryRootNames`, purely numeric
    /// names such as "2023", and the recycle bin and system volume folders. Surrounding whitespace
    /// is trimmed first, so " 2023 " is also rejected.
    /// </summary>
    private static bool IsInvalidKontaktLibraryRootName(string folderName)
    {
        if (string.IsNullOrWhiteSpace(folderName))
            return true;

        var name = folderName.Trim();

        // Only these technical / forbidden folders are hard-excluded.
        // The real container folder "NATIVE_INSTRUMENTS" and normal KONTAKT library
        // folders must never be converted into their parent path.
        if (InvalidKontaktLibraryRootNames.Contains(name))
            return true;

        // Numeric names are not valid KONTAKT library roots.
        // Names that contain digits elsewhere, e.g. “4LIEVE_DARK_TURN_4”, remain valid.
        if (name.All(char.IsDigit))
            return true;

        // These two names are compared ignoring case here, whatever comparer the set above uses.
        if (name.Equals("$RECYCLE.BIN", StringComparison.OrdinalIgnoreCase) ||
            name.Equals("System Volume Information", StringComparison.OrdinalIgnoreCase))
            return true;

        return false;
    }

    /// <summary>
    /// Returns the folder one level below the configured scan root that contains the patch.
    /// Example: root "D:\Libs\" and patch "D:\Libs\Foo\Instruments\a.nki" give the relative path
    /// "Foo\Instruments", the segments ["Foo", "Instruments"], and the result "D:\Libs\Foo".
    /// Leading segments rejected by `IsInvalidKontaktLibraryRootName` are passed over, and the
    /// first accepted name is combined directly with the root.
    /// </summary>
    private static string ResolveKontaktLibraryRootFromPatch(string patchFile, string configuredScanRoot)
    {
        var fullPatch = Path.GetFullPath(patchFile);
        // A trailing separator is trimmed so the relative path and the combined result do not
        // depend on whether the setting was saved as "D:\Libs\" or "D:\Libs"; a drive root keeps it.
        var configuredRoot = Path.TrimEndingDirectorySeparator(Path.GetFullPath(configuredScanRoot));

        var patchDir = Path.GetDirectoryName(fullPatch) ?? configuredRoot;
        var relative = Path.GetRelativePath(configuredRoot, patchDir);

        // "." means the patch sits directly in the root. A leading ".." means it lies outside the
        // root. In both cases the root itself is the answer.
        if (relative == "." || relative.StartsWith("..", StringComparison.Ordinal))
            return configuredRoot;

        var parts = relative.Split(
            new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar },
            StringSplitOptions.RemoveEmptyEntries);

        // Important: the first segment below the configured Library source may legitimately be
        // NATIVE_INSTRUMENTS. Do not skip it. Skip only genuinely technical segments and use the
        // first real library folder below that point.
        var startIndex = 0;
        while (startIndex < parts.Length && IsInvalidKontaktLibraryRootName(parts[startIndex]))
            startIndex++;

        // When every segment is rejected, as in "D:\Libs\2023\a.nki", the patch is attributed to
        // the configured root.
        if (startIndex >= parts.Length)
            return configuredRoot;

        var libraryName = parts[startIndex];
        if (IsInvalidKontaktLibraryRootName(libraryName))
            return configuredRoot;

        return Path.Combine(configuredRoot, libraryName);
    }


    /// <summary>
    /// Matches whole path segments, not substrings. "C:\Data\$RECYCLE.BIN\x" is excluded only if a
    /// segment equals an entry of `ExcludedKontaktSystemDirectories` under that set's comparer.
    /// Both slash styles are normalized before splitting.
    /// </summary>
    private static bool IsExcludedKontaktScanPath(string path) =>
        path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar)
            .Split(Path.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries)
            .Any(part => ExcludedKontaktSystemDirectories.Contains(part));

    /// <summary>
    /// Treats a directory as unsafe when it is on the exclusion list or is a reparse point. It is
    /// also treated as unsafe when its attributes cannot be read, for example because it is missing
    /// or access is denied, so doubtful folders are skipped rather than entered.
    /// </summary>
    private static bool IsUnsafeKontaktDirectory(string directory)
    {
        if (IsExcludedKontaktScanPath(directory))
            return true;
        try
        {
            // Avoid symbolic links, reparse points, management-path loops and similar reads.
            if ((File.GetAttributes(directory) & FileAttributes.ReparsePoint) != 0)
                return true;
        }
        catch
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// A lazy depth-first walk driven by an explicit stack, so deep trees cannot overflow the call
    /// stack. Nothing runs until the result is enumerated. The root itself passes the same safety
    /// check as its children. Each skipped directory is reported through the optional callback.
    /// Subdirectories are pushed in listing order, so the last one listed is walked first.
    /// </summary>
    private static IEnumerable<string> EnumerateKontaktFilesSafe(string root, Action<string>? onSkippedDirectory = null)
    {
        var pending = new Stack<string>();
        pending.Push(root);
        // Non-recursive listing keeps control of descent here. `AttributesToSkip` keeps linked
        // files and folders out of both listings, and `IgnoreInaccessible` leaves out entries that
        // cannot be accessed.
        var options = new EnumerationOptions
        {
            RecurseSubdirectories = false,
            IgnoreInaccessible = true,
            ReturnSpecialDirectories = false,
            AttributesToSkip = FileAttributes.ReparsePoint
        };

        while (pending.Count > 0)
        {
            var current = pending.Pop();
            if (IsUnsafeKontaktDirectory(current))
            {
                onSkippedDirectory?.Invoke(current);
                continue;
            }

            string[] files;
            // If the files of a folder cannot be listed, its subfolders are not walked either.
            try { files = Directory.GetFiles(current, "*.*", options); }
            catch { onSkippedDirectory?.Invoke(current); continue; }

            // Every file type is yielded; `IsKontaktPatchExtension` applies no filter here. A file
            // path containing an excluded segment is dropped.
            foreach (var file in files)
                if (!IsExcludedKontaktScanPath(file)) yield return file;

            string[] directories;
            // If this listing fails after the folder's files were already yielded, the folder is
            // still reported as skipped.
            try { directories = Directory.GetDirectories(current, "*", options); }
            catch { onSkippedDirectory?.Invoke(current); continue; }

            foreach (var nested in directories)
            {
                if (IsUnsafeKontaktDirectory(nested)) onSkippedDirectory?.Invoke(nested);
                else pending.Push(nested);
            }
        }
    }

    /// <summary>
    /// Produces a deterministic 64-character uppercase hex SHA-256 of the UTF-8 bytes. The same
    /// string therefore gives the same key on every run, and null hashes like an empty string.
    /// </summary>
    private static string BuildStableSha256Key(string value)
    {
        var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(value ?? string.Empty));
        return Convert.ToHexString(bytes);
    }

    /// <summary>
    /// Expects the extension with its leading dot, as `Path.GetExtension` returns it. Matching
    /// ignores case, so ".NKI" gives "Instrument", and anything else gives "Unbekannt".
    /// </summary>
    private static string GetPatchTypeFromExtension(string extension) =>
        extension.ToLowerInvariant() switch
        {
            ".nki" => "Instrument",
            ".nksn" => "Snapshot",
            ".nkm" => "Multi",
            ".nkb" => "Instrument-Bank",
            _ => "Unbekannt"
        };

    /// <summary>
    /// Accepts the same four extensions that `GetPatchTypeFromExtension` names, ignoring case.
    /// </summary>
    private static bool IsKontaktPatchExtension(string extension) =>
        extension.Equals(".nki", StringComparison.OrdinalIgnoreCase) ||
        extension.Equals(".nksn", StringComparison.OrdinalIgnoreCase) ||
        extension.Equals(".nkm", StringComparison.OrdinalIgnoreCase) ||
        extension.Equals(".nkb", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Creates the parent "NEUINDEX_SCAN" folder and then a subfolder named after the local time to
    /// the second. Two calls within the same second return the same existing folder, because
    /// `CreateDirectory` does nothing when the folder is there.
    /// </summary>
    private static string GetNewIndexScanFolder()
    {
        var root = Path.Combine(GetCortexLabFolder(), "NEUINDEX_SCAN");
        Directory.CreateDirectory(root);

        var folder = Path.Combine(root, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>
    /// Uses one fixed file name in the scan parent folder and recreates that folder on each call,
    /// so tracing still works after it was deleted.
    /// </summary>
    private static string GetNeuindexStartupTracePath()
    {
        var root = Path.Combine(GetCortexLabFolder(), "NEUINDEX_SCAN");
        Directory.CreateDirectory(root);
        return Path.Combine(root, "00_NEUINDEX_STARTTRACE.txt");
    }

    /// <summary>
    /// Appends one UTF-8 line of the form "timestamp with milliseconds | message". Errors from
    /// creating the folder and from writing are both swallowed here.
    /// </summary>
    private static void AppendNeuindexStartupTrace(string message)
    {
        try
        {
            File.AppendAllText(
                GetNeuindexStartupTracePath(),
                $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} | {message}{Environment.NewLine}",
                Encoding.UTF8);
        }
        catch
        {
            // Diagnostics must never block the application.
        }
    }

    #endregion
}
