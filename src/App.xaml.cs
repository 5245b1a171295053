/*
 * Starts the WPF application in a fixed order: it reads the command line for an isolated zero-test
 * data directory, and in a distribution build with neither a loaded licence nor an active trial it
 * asks for activation. It then validates or resumes the Access database before creating
 * MainWindow. In distribution builds the main window's content is wrapped in a banner showing
 * licence or trial status, refreshed every 30 seconds by a timer that reopens the activation
 * dialog when the trial ends. DatabaseConfiguration holds shared static paths; Configure must run
 * before Initialize because it can redirect DataDirectory, and Initialize sets DatabasePath.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Microsoft.Win32;
using BrimeNex.Services;

namespace BrimeNex
{
    /// <summary>
    /// Modal dialog built entirely in code. DialogResult becomes true only when
    /// LicenseService.TryInstall succeeds and false on the close button; closing the window any
    /// other way also makes ShowDialog return false, which callers treat as refusal.
    /// </summary>
    internal sealed class ActivationWindow : Window
    {
        /// <summary>
        /// The optional message fills the orange status line; callers pass the trial's Reason so
        /// the user sees why activation is required.
        /// </summary>
        internal ActivationWindow(string message = "")
        {
            Title = "BrimeNex – Vollversion aktivieren";
            Width = 650; Height = 410; MinWidth = 600; MinHeight = 380;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Background = new SolidColorBrush(Color.FromRgb(9, 13, 16));

            var root = new StackPanel { Margin = new Thickness(28) };
            var title = new TextBlock { FontSize = 26, FontWeight = FontWeights.Bold, Foreground = Brushes.DeepSkyBlue };
            title.Inlines.Add(new Run("OrchaStra"));
            title.Inlines.Add(new Run("IQ") { Foreground = Brushes.DarkOrange });
            root.Children.Add(title);
            root.Children.Add(new TextBlock { Text = "Vollversion aktivieren", FontSize = 22, Foreground = Brushes.White, Margin = new Thickness(0,12,0,10) });
            root.Children.Add(new TextBlock { Text = "Gib diesen Gerätecode bei deiner Lizenzanforderung an. Die erhaltene Lizenzdatei schaltet den gesamten Funktionsumfang frei.", Foreground = Brushes.LightGray, TextWrapping = TextWrapping.Wrap });

            // Read-only so the code can be selected and copied but not altered before it goes into
            // a licence request.
            var code = new TextBox { Text = LicenseService.MachineCode, IsReadOnly = true, FontSize = 18, Margin = new Thickness(0,18,0,12), Padding = new Thickness(8) };
            root.Children.Add(code);

            // MinHeight reserves room for up to a few lines of feedback so the buttons do not
            // shift when a message appears.
            var status = new TextBlock { Text = message, Foreground = Brushes.Orange, TextWrapping = TextWrapping.Wrap, MinHeight = 46 };
            root.Children.Add(status);

            var actions = new WrapPanel();
            var copy = new Button { Content = "GERÄTECODE KOPIEREN", Padding = new Thickness(12), Margin = new Thickness(0, 0, 8, 0) };
            copy.Click += (_, _) => { Clipboard.SetText(code.Text); status.Text = "Gerätecode kopiert."; };
            var open = new Button { Content = "LIZENZDATEI ÖFFNEN", Padding = new Thickness(12), Margin = new Thickness(0, 0, 8, 0) };
            open.Click += (_, _) =>
            {
                var dialog = new OpenFileDialog { Title = "BrimeNex-Lizenzdatei auswählen", Filter = "BrimeNex-Lizenz (*.osqlicense)|*.osqlicense", CheckFileExists = true };
                // Cancelling the file picker leaves the activation window open and unchanged.
                if (dialog.ShowDialog(this) != true) return;
                // Setting DialogResult closes the modal window; on failure the message from
                // TryInstall is shown and the user can pick another file.
                if (LicenseService.TryInstall(dialog.FileName, out string result)) { DialogResult = true; return; }
                status.Text = result;
            };
            var cancel = new Button { Content = "SCHLIESSEN", Padding = new Thickness(12) };
            cancel.Click += (_, _) => DialogResult = false;
            actions.Children.Add(copy); actions.Children.Add(open); actions.Children.Add(cancel);
            root.Children.Add(actions);
            Content = root;
        }
    }
    public partial class App : Application
    {
        /// <summary>
        /// These three fields are assigned only in AttachLicenseStatus, so they stay null unless
        /// the build is a distribution.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer? _trialTimer;
        private TextBlock? _licenseText;
        private Button? _activationButton;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Configure throws for an invalid zero-test id or a zero test in a distribution build;
            // the error is shown and the app ends before any window opens.
            try { DatabaseConfiguration.Configure(e.Args); }
            catch (Exception exception) { MessageBox.Show(exception.Message, "BrimeNex", MessageBoxButton.OK, MessageBoxImage.Error); Shutdown(); return; }
            // Closing the activation dialog would otherwise end the application, because it can be
            // the first window shown before MainWindow exists. OnMainWindowClose below restores
            // normal close behaviour once the main window is in place.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            // Activation is demanded only when all three hold: distribution build, no licence
            // loads, and the trial is inactive. Cancelling the dialog ends the application.
            if (LicenseService.IsDistribution && !LicenseService.TryLoad(out _) && !TrialService.Current.IsActive)
            {
                if (!new ActivationWindow(TrialService.Current.Reason).ShowDialog().GetValueOrDefault()) { Shutdown(); return; }
            }
            // Initialize shows its own error box, so a false result only needs to shut down.
            if (!DatabaseConfiguration.Initialize()) { Shutdown(); return; }
            MainWindow = new MainWindow();
            if (LicenseService.IsDistribution) AttachLicenseStatus(MainWindow);
            // Switched only after MainWindow is assigned, so from here closing the main window
            // ends the process.
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            MainWindow.Show();
        }

        private void AttachLicenseStatus(Window window)
        {
            // The old content is detached first because a UIElement can have only one logical
            // parent; it is re-added under the new DockPanel below.
            var existing = window.Content as UIElement;
            window.Content = null;
            var dock = new DockPanel();
            var bannerGrid = new DockPanel { LastChildFill = true, Margin = new Thickness(14, 6, 14, 6) };
            _activationButton = new Button { Content = "VOLLVERSION AKTIVIEREN", Padding = new Thickness(12, 4, 12, 4), Foreground = Brushes.White, Background = new SolidColorBrush(Color.FromRgb(48,31,14)), BorderBrush=Brushes.DarkOrange };
            // The banner is refreshed after the dialog whether or not a licence was installed.
            _activationButton.Click += (_, _) => { new ActivationWindow { Owner = window }.ShowDialog(); UpdateLicenseStatus(); };
            // Docked right and added before the text so that, with LastChildFill, the text takes
            // the remaining width.
            DockPanel.SetDock(_activationButton, Dock.Right); bannerGrid.Children.Add(_activationButton);
            _licenseText = new TextBlock { Foreground=Brushes.Orange, FontSize=14, FontWeight=FontWeights.SemiBold, VerticalAlignment=VerticalAlignment.Center };
            bannerGrid.Children.Add(_licenseText);
            var banner = new Border { Child=bannerGrid, Background=new SolidColorBrush(Color.FromRgb(18,22,26)), BorderBrush=Brushes.DarkOrange, BorderThickness=new Thickness(0,0,0,1) };
            DockPanel.SetDock(banner, Dock.Top);
            // The banner is docked to the top and the original content is the last child, so it
            // fills everything below the banner.
            dock.Children.Add(banner); dock.Children.Add(existing!); window.Content = dock;
            UpdateLicenseStatus();
            _trialTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(30) };
            _trialTimer.Tick += (_, _) =>
            {
                UpdateLicenseStatus();
                if (!LicenseService.IsFullVersion && !TrialService.Current.IsActive)
                {
                    // ShowDialog runs a nested message loop in which the timer would keep ticking,
                    // so it is stopped first to avoid stacking a second dialog. Refusing
                    // activation here ends the application.
                    _trialTimer.Stop();
                    if (!new ActivationWindow(TrialService.Current.Reason) { Owner = window }.ShowDialog().GetValueOrDefault()) Shutdown();
                    else UpdateLicenseStatus();
                }
            };
            _trialTimer.Start();
        }

        private void UpdateLicenseStatus()
        {
            // Returns early when the banner was never built, for example outside distribution
            // builds.
            if (_licenseText == null || _activationButton == null) return;
            if (LicenseService.IsFullVersion)
            {
                _licenseText.Text = "VOLLVERSION · GESAMTER FUNKTIONSUMFANG AKTIV";
                _licenseText.Foreground = Brushes.LightGreen;
                _activationButton.Visibility = Visibility.Collapsed;
                // Once the full version is active there is nothing left to poll.
                _trialTimer?.Stop();
            }
            else
            {
                var trial = TrialService.Current;
                // Picks singular or plural: DaysRemaining 1 gives "1 Tag", 5 gives "5 Tage".
                _licenseText.Text = trial.IsActive ? $"DEMO · {trial.DaysRemaining} {(trial.DaysRemaining == 1 ? "Tag" : "Tage")} verbleibend · gesamter Funktionsumfang" : "DEMO ABGELAUFEN · Vollversion aktivieren";
            }
        }

        protected override void OnExit(ExitEventArgs e) { _trialTimer?.Stop(); base.OnExit(e); }
    }

    /// <summary>
    /// Static paths shared by the whole program. Configure may redirect DataDirectory; Initialize
    /// then picks and validates a database and sets DatabasePath; ActivateInventory later switches
    /// to a database inside DataDirectory.
    /// </summary>
    internal static class DatabaseConfiguration
    {
        private const string LegacyPath = "K:\\BrimeNex -ACCESS-Datenbank\\Sounddesigner_2026-08-08_StabileVersion.accdb";
        internal static string DatabasePath { get; private set; } = string.Empty;
        /// <summary>
        /// Equals SettingsDirectory until Configure redirects it to a per-test subfolder.
        /// </summary>
        internal static string DataDirectory { get; private set; } = SettingsDirectory;
        internal static string ReferenceDatabasePath { get; private set; } = string.Empty;
        internal static string SettingsDirectory => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BrimeNex");
        internal static bool IsZeroTest { get; private set; }
        /// <summary>
        /// Inventory mode applies in zero tests, in distribution builds, or when neither a saved
        /// path file in SettingsDirectory nor the legacy database exists.
        /// </summary>
        internal static bool UsesInventory => IsZeroTest || LicenseService.IsDistribution || (!File.Exists(Path.Combine(SettingsDirectory, "DatabasePath.txt")) && !File.Exists(LegacyPath));
        internal static string IntegrationStatePath => Path.Combine(DataDirectory, "LibraryIntegration.json");
        private static string SettingsPath => Path.Combine(DataDirectory, "DatabasePath.txt");
        private static string ReferencePath => Path.Combine(DataDirectory, "ReferenceDatabasePath.txt");
        internal static bool InventoryReady { get; private set; }

        internal static void Configure(string[] args)
        {
            int index = Array.IndexOf(args, "--zero-test");
            if (index < 0) return;
            if (LicenseService.IsDistribution) throw new InvalidOperationException("Der Zero-Test wird ausschließlich aus dem Entwicklungsprojekt gestartet.");
            // For "--zero-test run-7" the name is "run-7"; with no following argument a
            // 32-character hex GUID is used.
            string name = index + 1 < args.Length ? args[index + 1] : Guid.NewGuid().ToString("N");
            // Allowing only 1 to 80 letters, digits and hyphens keeps the name a single folder
            // under ZeroTests, with no separators or dots.
            if (name.Length > 80 || name.Length == 0 || name.Any(c => !char.IsLetterOrDigit(c) && c != '-')) throw new InvalidOperationException("Ungültige Zero-Test-Kennung.");
            IsZeroTest = true;
            DataDirectory = Path.Combine(SettingsDirectory, "ZeroTests", name);
        }

        internal static void ActivateInventory(string databasePath, string completedReport)
        {
            string source = Path.GetFullPath(databasePath);
            // The trailing separator stops a sibling folder whose name merely starts with the same
            // text from passing the prefix check.
            string root = Path.GetFullPath(DataDirectory) + Path.DirectorySeparatorChar;
            if (!source.StartsWith(root, StringComparison.OrdinalIgnoreCase) || !File.Exists(source)) throw new InvalidOperationException("Der neue Bestand liegt nicht im eigenen Datenverzeichnis.");
            // Both files are written to .tmp and then moved. The integration report is moved last,
            // so it appears only after the settings file already points at the new database.
            File.WriteAllText(IntegrationStatePath + ".tmp", completedReport, System.Text.Encoding.UTF8);
            File.WriteAllText(SettingsPath + ".tmp", source, System.Text.Encoding.UTF8);
            File.Move(SettingsPath + ".tmp", SettingsPath, overwrite: true);
            File.Move(IntegrationStatePath + ".tmp", IntegrationStatePath, overwrite: true);
            DatabasePath = source;
            InventoryReady = true;
        }
        /// <summary>
        /// The builder quotes the DBQ value, so paths with spaces or semicolons form a valid
        /// connection string.
        /// </summary>
        internal static string CreateConnectionString(string path) => new System.Data.Odbc.OdbcConnectionStringBuilder { Driver = "Microsoft Access Driver (*.mdb, *.accdb)", ["DBQ"] = path }.ConnectionString;

        /// <summary>
        /// Returns true only when the saved report names an existing database inside DataDirectory
        /// that opens, has all five tables, and whose tblPatches row count is positive and equals
        /// MatchedPatches. Any exception counts as false, so Initialize falls back to the reference
        /// catalog.
        /// </summary>
        private static bool TryResumeInventory()
        {
            try
            {
                if (!File.Exists(IntegrationStatePath)) return false;
                using var state = JsonDocument.Parse(File.ReadAllText(IntegrationStatePath, System.Text.Encoding.UTF8));
                string path = state.RootElement.GetProperty("DatabasePath").GetString() ?? "";
                string root = Path.GetFullPath(DataDirectory) + Path.DirectorySeparatorChar;
                if (!File.Exists(path) || !Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase)) return false;
                using var connection = new System.Data.Odbc.OdbcConnection(CreateConnectionString(path));
                connection.Open();
                // "WHERE 1=0" returns no rows; each query only proves the table exists, and a
                // missing table throws.
                foreach (string table in new[] { "tblLibraries", "tblPatches", "tblAttribute", "tblPatchAttribute", "tblMusikprofilGewichtung" })
                { using var command = new System.Data.Odbc.OdbcCommand($"SELECT * FROM [{table}] WHERE 1=0", connection); using var reader = command.ExecuteReader(); }
                using var countCommand = new System.Data.Odbc.OdbcCommand("SELECT Count(*) FROM tblPatches", connection);
                int matched = Convert.ToInt32(countCommand.ExecuteScalar());
                // A report of 1200 with 1200 rows resumes; a count of 0 or 1199 does not.
                if (matched <= 0 || matched != state.RootElement.GetProperty("MatchedPatches").GetInt32()) return false;
                DatabasePath = path; InventoryReady = true; return true;
            }
            catch { return false; }
        }

        internal static bool Initialize()
        {
            try
            {
                Directory.CreateDirectory(DataDirectory);
                string path = Path.Combine(SettingsDirectory, "DatabasePath.txt");
                string reference = Path.Combine(AppContext.BaseDirectory, "Data", "ReferenceCatalog.accdb");
                // In inventory mode the bundled reference catalog is used; otherwise the saved
                // path, then the legacy file, then the reference catalog.
                string requested = UsesInventory ? reference : (File.Exists(path) ? File.ReadAllText(path, System.Text.Encoding.UTF8).Trim() : (File.Exists(LegacyPath) ? LegacyPath : reference));
                ReferenceDatabasePath = requested;
                // A resumed inventory returns before the reference path is checked or normalised.
                if (UsesInventory && TryResumeInventory()) return true;
                if (!File.Exists(requested)) throw new FileNotFoundException("Der Referenzkatalog fehlt. Bitte BrimeNex vollständig installieren.", requested);
                requested = Path.GetFullPath(requested);
                if (!requested.EndsWith(".accdb", StringComparison.OrdinalIgnoreCase)) throw new InvalidOperationException("Der Datenbankpfad verweist nicht auf eine Access-Datenbank.");
                // Opening the connection and probing the five tables makes a wrong or damaged file
                // fail here rather than later.
                using (var connection = new System.Data.Odbc.OdbcConnection(CreateConnectionString(requested))) { connection.Open(); foreach (string table in new[] { "tblLibraries", "tblPatches", "tblAttribute", "tblPatchAttribute", "tblMusikprofilGewichtung" }) { using var command = new System.Data.Odbc.OdbcCommand($"SELECT * FROM [{table}] WHERE 1=0", connection); using var reader = command.ExecuteReader(); } }
                ReferenceDatabasePath = requested;
                // Inventory mode records the catalog in ReferencePath and leaves SettingsPath
                // untouched; otherwise the validated full path is written back as the saved
                // setting.
                File.WriteAllText(UsesInventory ? ReferencePath : SettingsPath, requested, System.Text.Encoding.UTF8);
                DatabasePath = requested;
                return true;
            }
            catch (Exception exception)
            {
                // Every failure, including a missing file or ODBC error, shows this message and
                // returns false so OnStartup shuts down.
                MessageBox.Show("Die Datenbankeinstellung konnte nicht gespeichert werden.\n\n" + exception.Message, "BrimeNex", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }
    }
}
