/*
 * Manages the list of library source folders on the setup page and runs the full inventory scan
 * over them. Adding, removing and toggling a source compare paths case-insensitively, save the
 * list through SaveLibraryScanRoots and then redraw every panel through RefreshLibraryScanRoots.
 * ScanAsync copies the list and runs LibraryInventoryService.Run on a worker thread. That worker
 * uses a cancellation token source that CancelInventory reaches through a shared field, and
 * progress is written back to the page's text blocks. When the scan ends, the finally block
 * restores the controls and closes the window if a close was requested while the scan ran.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using BrimeNex.Services;

namespace BrimeNex;

public partial class MainWindow : Window
{
    // The controls of the library setup page. ShowLibraryInstallationPage builds the page once and
    // assigns them; the handlers below read them.
    private StackPanel selection;
    private TextBox pathInput;
    private TextBlock status;
    private TextBlock counters;
    private TextBlock current;
    private ProgressBar bar;
    private Button scan;
    private Button cancel;
    private Button reportButton;
    private Button proceed;
    private StackPanel sources;
    private Dictionary<string, CheckBox> driveChecks;
    private Style buttonStyle;

    /// <summary>
    /// Shows the saved library sources wherever they are listed: the source list and the drive
    /// check boxes of the setup page once it is built, and the older assistant panels.
    /// </summary>
    private void RefreshLibraryScanRoots()
    {
        // sources stays null until the setup page is built, so before that only the older panels
        // are refreshed.
        if (sources is not null) RenderSetupSources(sources, driveChecks, buttonStyle);
        RefreshLibraryScanRootsPanel();
        RefreshLibraryDriveSelectionPanel();
    }

    private void AddLibraryScanRoot(string value)
    {
        try
        {
            // The path is normalized before the existence and duplicate checks, so two spellings
            // that differ only in case end up as one entry.
            var root = NormalizeLibraryScanRoot(value);
            // If the folder is unreachable, the catch below shows a warning, and the list is
            // neither changed nor saved.
            if (!Directory.Exists(root)) throw new IOException(SetupUi("Dieser Ordner ist nicht erreichbar: ") + root);
            // A duplicate is skipped silently, but the list is still saved and the panels are
            // redrawn.
            if (!_libraryScanRoots.Contains(root, StringComparer.OrdinalIgnoreCase)) _libraryScanRoots.Add(root);
            SaveLibraryScanRoots();
            RefreshLibraryScanRoots();
        }
        catch (Exception exception)
        {
            // This catches any failure, including failures from normalizing, saving or refreshing,
            // and shows its message.
            MessageBox.Show(this, exception.Message, SetupUi("Library-Quelle"), MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private void BrowseLibraryScanRoots(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFolderDialog { Title = SetupUi("Library-Quellen auswählen"), Multiselect = true };
        if (dialog.ShowDialog(this).GetValueOrDefault())
        {
            // Each folder is added on its own, so one unreachable folder shows its own warning
            // while the others are still added.
            foreach (var folder in dialog.FolderNames) AddLibraryScanRoot(folder);
        }
    }

    private void AddTypedLibraryScanRoot(object sender, RoutedEventArgs e)
    {
        AddLibraryScanRoot(pathInput.Text.Trim());
        // The box is cleared even when the add failed, because AddLibraryScanRoot handles its own
        // errors.
        pathInput.Clear();
    }

    private void CancelInventory(object sender, RoutedEventArgs e)
    {
        // The null check covers the case where no scan is running. This only requests
        // cancellation, and ScanAsync later reports it through its OperationCanceledException
        // handler.
        _installationCancellation?.Cancel();
        cancel.IsEnabled = false;
        status.Text = SetupUi("Scan wird abgebrochen …");
    }

    private void OpenScanReport(object sender, RoutedEventArgs e)
    {
        try
        {
            // The report opens with the shell's default program for its file type, and a missing
            // file ends in the warning below.
            Process.Start(new ProcessStartInfo(Path.Combine(DatabaseConfiguration.DataDirectory, "Scanbericht.txt")) { UseShellExecute = true });
        }
        catch (Exception exception)
        {
            MessageBox.Show(this, exception.Message, SetupUi("Scanbericht"), MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private void ProceedFromInventory(object sender, RoutedEventArgs e)
    {
        _installationView.Visibility = Visibility.Collapsed;
        ShowModernStartView();
    }

    private void RemoveLibraryScanRoot(string root)
    {
        // Every entry that matches case-insensitively is removed, not just the first.
        _libraryScanRoots.RemoveAll(x => x.Equals(root, StringComparison.OrdinalIgnoreCase));
        SaveLibraryScanRoots();
        RefreshLibraryScanRoots();
    }

    private void ToggleLibraryScanRoot(CheckBox check, string root)
    {
        // An indeterminate check box reads as unchecked, so it removes the root.
        if (check.IsChecked.GetValueOrDefault())
        {
            AddLibraryScanRoot(root);
            return;
        }
        _libraryScanRoots.RemoveAll(x => x.Equals(root, StringComparison.OrdinalIgnoreCase));
        SaveLibraryScanRoots();
        RefreshLibraryScanRoots();
    }

    private async Task ScanAsync()
    {
        // Both guards return before any control is changed, so the page stays usable.
        if (_libraryScanRoots.Count == 0) { status.Text = SetupUi("Bitte mindestens ein Laufwerk oder einen Library-Ordner auswählen."); return; }
        if (!Services.TrialService.RequireActive(this, "Library-Neuabruf")) return;
        selection.IsEnabled = false; scan.IsEnabled = false; cancel.IsEnabled = true; bar.Visibility = Visibility.Visible; reportButton.Visibility = proceed.Visibility = Visibility.Collapsed;
        status.Text = SetupUi("Vollständiger Neuabruf startet …");
        // A new source is made for each scan and stored in the field so CancelInventory can
        // trigger it.
        _installationCancellation = new CancellationTokenSource();
        var token = _installationCancellation.Token;
        // The array is a snapshot, so the worker thread never reads the live list.
        var roots = _libraryScanRoots.ToArray();
        // Because the Progress is created on the UI thread, it posts each update back to that
        // thread, which lets the handler set control text.
        var progress = new Progress<ScanProgress>(update =>
        {
            status.Text = update.Phase;
            counters.Text = $"{update.Folders:N0} {SetupUi("Ordner ·")} {update.Files:N0} {SetupUi("Dateien geprüft ·")} {update.Found:N0} {SetupUi("Patches gefunden ·")} {update.Matched:N0} {SetupUi("zugeordnet ·")} {update.Unknown:N0} {SetupUi("ohne eindeutige Zuordnung ·")} {update.Skipped:N0} {SetupUi("Bereiche übersprungen · Laufzeit")} {update.Elapsed:hh\\:mm\\:ss}";
            current.Text = update.CurrentPath;
        });
        try
        {
            var report = await Task.Run(() => Services.LibraryInventoryService.Run(DatabaseConfiguration.ReferenceDatabasePath, DatabaseConfiguration.DataDirectory, roots, progress, token));
            status.Text = $"{SetupUi("Fertig: ")}{report.MatchedPatches:N0}{SetupUi(" Patches aus ")}{report.MatchedLibraries:N0}{SetupUi(" Libraries sind in der Analyse verfügbar.")}";
            // The warning text is chosen when any of the three counts is non-zero. For example, 0
            // unknown, 2 ambiguous and 0 skipped sum to 2, so the report hint is shown.
            current.Text = report.UnknownPatches + report.AmbiguousPatches + report.SkippedAreas > 0
                ? $"{SetupUi("Bitte den Scanbericht prüfen: ")}{report.UnknownPatches:N0}{SetupUi(" unbekannte Patches, ")}{report.AmbiguousPatches:N0}{SetupUi(" mehrdeutige Treffer, ")}{report.SkippedAreas:N0}{SetupUi(" übersprungene Bereiche.")}"
                : SetupUi("Der neue Bestand wurde geprüft und aktiviert.");
            reportButton.Visibility = proceed.Visibility = Visibility.Visible;
            scan.Content = SetupUi("ERNEUT VOLLSTÄNDIG EINLESEN");
        }
        catch (OperationCanceledException)
        {
            status.Text = SetupUi("Abgebrochen. Es wurde kein neuer Analysebestand aktiviert.");
        }
        catch (Exception exception)
        {
            status.Text = SetupUi("Der Neuabruf konnte nicht abgeschlossen werden. Es wurde kein neuer Analysebestand aktiviert.");
            current.Text = exception.Message;
            WriteCrashTrace("Library-Integration: " + exception);
        }
        finally
        {
            // This runs after success, cancellation and failure. Setting the field to null makes a
            // later CancelInventory do nothing.
            _installationCancellation?.Dispose(); _installationCancellation = null; selection.IsEnabled = true; scan.IsEnabled = true; cancel.IsEnabled = false; bar.Visibility = Visibility.Collapsed;
            // The report button is shown whenever a report file exists, even after a failed or
            // cancelled scan.
            if (File.Exists(Path.Combine(DatabaseConfiguration.DataDirectory, "Scanbericht.txt"))) reportButton.Visibility = Visibility.Visible;
            // Proceed depends on InventoryReady, not on this scan's outcome, so an earlier active
            // inventory still allows moving on.
            if (DatabaseConfiguration.InventoryReady) proceed.Visibility = Visibility.Visible;
            // A close that was requested during the scan is carried out only now, after cleanup.
            if (_installationCloseRequested) Close();
        }
    }
}
