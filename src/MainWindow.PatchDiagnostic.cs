/*
 * Runs a patch diagnostic in two steps: a modal input dialog picks a patch, then a second dialog
 * shows a text report on it. In manual mode the typed PatchID is used as is. In the two automatic
 * modes, FindAutomaticDiagnosticPatch asks the database for the lowest PatchID in the chosen group
 * that has the chosen feature (positive probe) or lacks it (counter probe).
 * ShowPatchDiagnosticResult then calls LoadPatchDiagnostic, which runs three queries on one
 * connection (patch header, weighted profile score, attribute list), sorts the attributes into
 * category lists and computes the final score. Any failure while loading or building the report
 * ends in an error message box instead of the result window.
 */
using System;
using System.Data.Odbc;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;

namespace BrimeNex;

public partial class MainWindow : Window
{
    private void ShowPatchDiagnosticInput()
    {
        // Owned by this window and opened with ShowDialog, so the main window is blocked until the
        // user closes the dialog or a valid test starts.
        var dialog = new Window
        {
            Title = "BrimeNex – Patch-Diagnose",
            Width = 560,
            Height = 430,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Owner = this,
            ResizeMode = ResizeMode.NoResize,
            Background = new SolidColorBrush(Color.FromRgb(39, 41, 43))
        };

        var panel = new StackPanel { Margin = new Thickness(24) };

        panel.Children.Add(new TextBlock
        {
            Text = "PATCH-DIAGNOSE / TESTPRÜFSTAND",
            Foreground = Brushes.White,
            FontSize = 18,
            FontWeight = FontWeights.SemiBold,
            Margin = new Thickness(0, 0, 0, 18)
        });

        panel.Children.Add(new TextBlock
        {
            Text = "Testart",
            Foreground = Brushes.LightGray,
            Margin = new Thickness(0, 0, 0, 5)
        });

        // The click handler compares these item texts literally, so renaming an entry here changes
        // which branch that entry takes.
        var modeBox = new ComboBox
        {
            Height = 32,
            SelectedIndex = 0,
            Margin = new Thickness(0, 0, 0, 14)
        };

        modeBox.Items.Add("PatchID manuell");
        modeBox.Items.Add("Positivprobe automatisch");
        modeBox.Items.Add("Gegenprobe automatisch");

        panel.Children.Add(modeBox);

        panel.Children.Add(new TextBlock
        {
            Text = "Orchestergruppe",
            Foreground = Brushes.LightGray,
            Margin = new Thickness(0, 0, 0, 5)
        });

        // Index 3 is the position of "Percussion" in the list below, which matches the fallback
        // the click handler uses when nothing is selected.
        var groupBox = new ComboBox
        {
            Height = 32,
            SelectedIndex = 3,
            Margin = new Thickness(0, 0, 0, 14)
        };

        groupBox.Items.Add("Streicher");
        groupBox.Items.Add("Blechbläser");
        groupBox.Items.Add("Holzbläser");
        groupBox.Items.Add("Percussion");
        groupBox.Items.Add("Chor");

        panel.Children.Add(groupBox);

        panel.Children.Add(new TextBlock
        {
            Text = "Testmerkmal",
            Foreground = Brushes.LightGray,
            Margin = new Thickness(0, 0, 0, 5)
        });

        // These texts are passed unchanged to FindAutomaticDiagnosticPatch, which maps them to a
        // category and attribute by exact string comparison.
        var featureBox = new ComboBox
        {
            Height = 32,
            SelectedIndex = 0,
            Margin = new Thickness(0, 0, 0, 14)
        };

        featureBox.Items.Add("Auto passend zum aktuellen Profil");
        featureBox.Items.Add("Hit");
        featureBox.Items.Add("Marcato");
        featureBox.Items.Add("Spiccato");
        featureBox.Items.Add("Staccato");
        featureBox.Items.Add("Legato");
        featureBox.Items.Add("Episch");
        featureBox.Items.Add("Ambient");
        featureBox.Items.Add("Düster");
        featureBox.Items.Add("Emotional");
        featureBox.Items.Add("Ensemble");
        featureBox.Items.Add("Solo");

        panel.Children.Add(featureBox);

        panel.Children.Add(new TextBlock
        {
            Text = "PatchID (nur bei manueller Testart)",
            Foreground = Brushes.LightGray,
            Margin = new Thickness(0, 0, 0, 5)
        });

        // Read only when the mode is "PatchID manuell"; in the automatic modes its content is
        // ignored.
        var patchBox = new TextBox
        {
            Text = "23223",
            FontSize = 15,
            Height = 32,
            Margin = new Thickness(0, 0, 0, 18)
        };

        panel.Children.Add(patchBox);

        var testButton = new Button
        {
            Content = "TEST AUSFÜHREN",
            Height = 38,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };

        testButton.Click += (_, _) =>
        {
            // The null-coalescing fallbacks give a usable value even when a combo box has no
            // selection.
            var gruppe = groupBox.SelectedItem?.ToString() ?? "Percussion";
            var mode = modeBox.SelectedItem?.ToString() ?? "PatchID manuell";
            var merkmal = featureBox.SelectedItem?.ToString() ?? "Auto passend zum aktuellen Profil";

            int patchId;

            if (mode == "PatchID manuell")
            {
                // Surrounding blanks are trimmed before parsing, so " 23223 " gives 23223. Text
                // such as "abc" or an empty box shows a warning and leaves the dialog open for a
                // new attempt.
                if (!int.TryParse(patchBox.Text.Trim(), out patchId))
                {
                    // The manual PatchID is not checked against the database here. An unknown ID
                    // only fails later in LoadPatchDiagnostic, and ShowPatchDiagnosticResult
                    // reports that failure.
                    MessageBox.Show(
                        "Bitte eine gültige numerische PatchID eingeben.",
                        "Patch-Diagnose",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);

                    return;
                }
            }
            else
            {
                // Only the exact text "Gegenprobe automatisch" selects the counter probe; every
                // other automatic mode runs the positive probe.
                bool gegenprobe = mode == "Gegenprobe automatisch";

                patchId = FindAutomaticDiagnosticPatch(
                    gruppe,
                    merkmal,
                    gegenprobe);

                // FindAutomaticDiagnosticPatch returns 0 when the query finds no row, so 0 means
                // no matching patch. Zero or negative IDs are rejected and the dialog stays open.
                if (patchId <= 0)
                {
                    MessageBox.Show(
                        "Für diese Kombination wurde kein geeigneter Testpatch gefunden.",
                        "Patch-Diagnose",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);

                    return;
                }
            }

            // The input dialog is closed first so it does not stay open behind the result window.
            dialog.Close();
            ShowPatchDiagnosticResult(patchId, gruppe);
        };

        panel.Children.Add(testButton);

        dialog.Content = panel;
        dialog.ShowDialog();
    }

    /// <summary>
    /// Maps the feature text to a category and attribute name, then returns the lowest matching
    /// PatchID, or 0 if no patch qualifies. In "Auto" mode the choice depends on the group:
    /// Percussion gives Funktion/Hit, Streicher and Blechbläser give Artikulation/Marcato, and any
    /// other group, such as Holzbläser or Chor, gives Besetzung/Ensemble.
    /// </summary>
    private int FindAutomaticDiagnosticPatch(
        string gruppe,
        string merkmal,
        bool gegenprobe)
    {
        string kategorie = string.Empty;
        string attribut = string.Empty;

        if (merkmal == "Auto passend zum aktuellen Profil")
        {
            if (gruppe == "Percussion")
            {
                kategorie = "Funktion";
                attribut = "Hit";
            }
            else if (gruppe == "Streicher")
            {
                kategorie = "Artikulation";
                attribut = "Marcato";
            }
            else if (gruppe == "Blechbläser")
            {
                kategorie = "Artikulation";
                attribut = "Marcato";
            }
            else
            {
                kategorie = "Besetzung";
                attribut = "Ensemble";
            }
        }
        else if (merkmal == "Hit")
        {
            kategorie = "Funktion";
            attribut = "Hit";
        }
        else if (
            merkmal == "Marcato"
            || merkmal == "Spiccato"
            || merkmal == "Staccato"
            || merkmal == "Legato")
        {
            kategorie = "Artikulation";
            attribut = merkmal;
        }
        else if (
            merkmal == "Episch"
            || merkmal == "Ambient"
            || merkmal == "Düster"
            || merkmal == "Emotional")
        {
            kategorie = "Charakter";
            attribut = merkmal;
        }
        else if (
            merkmal == "Ensemble"
            || merkmal == "Solo")
        {
            kategorie = "Besetzung";
            attribut = merkmal;
        }

        // The connection is opened for this one lookup and disposed when the method returns.
        using var connection = new OdbcConnection(CreateConnectionString());
        connection.Open();

        string sql;

        // The positive query joins tblPatchAttribute twice: the PG/AG aliases match the group row
        // and the PT/AT aliases match the feature row. TOP 1 with ORDER BY PatchID returns the
        // smallest ID that has both. For example, Streicher with Legato returns the lowest patch
        // that has both Instrumentengruppe=Streicher and Artikulation=Legato.
        if (!gegenprobe)
        {
            // Positivprobe:
            // Der Patch muss zur gewünschten Gruppe passen
            // UND das gewünschte Merkmal besitzen.
            sql = @"
SELECT TOP 1
    P.PatchID
FROM
    (
        (
            tblPatches AS P
            INNER JOIN tblPatchAttribute AS PG
                ON P.PatchID = PG.PatchID
        )
        INNER JOIN tblAttribute AS AG
            ON PG.AttributID = AG.AttributID
    )
    INNER JOIN
    (
        tblPatchAttribute AS PT
        INNER JOIN tblAttribute AS AT
            ON PT.AttributID = AT.AttributID
    )
        ON P.PatchID = PT.PatchID
WHERE
        AG.Kategorie = 'Instrumentengruppe'
    AND AG.AttributeName = ?
    AND AT.Kategorie = ?
    AND AT.AttributeName = ?
ORDER BY
    P.PatchID;
";
        }
        else
        {
            // Gegenprobe:
            // Der Patch muss zur ausgewählten Gruppe passen,
            // darf aber das ausgewählte Merkmal NICHT besitzen.
            sql = @"
SELECT TOP 1
    P.PatchID
FROM
    (
        tblPatches AS P
        INNER JOIN tblPatchAttribute AS PG
            ON P.PatchID = PG.PatchID
    )
    INNER JOIN tblAttribute AS AG
        ON PG.AttributID = AG.AttributID
WHERE
        AG.Kategorie = 'Instrumentengruppe'
    AND AG.AttributeName = ?
    AND NOT EXISTS
    (
        SELECT *
        FROM
            tblPatchAttribute AS PX
            INNER JOIN tblAttribute AS AX
                ON PX.AttributID = AX.AttributID
        WHERE
                PX.PatchID = P.PatchID
            AND AX.Kategorie = ?
            AND AX.AttributeName = ?
    )
ORDER BY
    P.PatchID;
";
        }

        // OdbcCommand binds "?" placeholders by position, not by name. The three parameters must
        // therefore be added in the same order in which the placeholders appear: group, category,
        // attribute. Both query variants use that order.
        using var command = new OdbcCommand(sql, connection);

        command.Parameters.Add(
            "Gruppe",
            OdbcType.VarChar,
            50).Value = gruppe;

        command.Parameters.Add(
            "Kategorie",
            OdbcType.VarChar,
            50).Value = kategorie;

        command.Parameters.Add(
            "Attribut",
            OdbcType.VarChar,
            100).Value = attribut;

        // ExecuteScalar returns the first column of the first row, or null when there are no rows.
        // The DBNull check also covers a row whose value is NULL.
        object? result = command.ExecuteScalar();

        if (result is null || result == DBNull.Value)
            return 0;

        return Convert.ToInt32(result);
    }

    private void ShowPatchDiagnosticResult(
        int patchId,
        string gruppe)
    {
        // The try block covers loading, report building and the window itself. This includes the
        // InvalidOperationException thrown for an unknown PatchID, which is shown with its full
        // ToString text.
        try
        {
            PatchDiagnosticResult result =
                LoadPatchDiagnostic(
                    patchId,
                    gruppe);

            var dialog = new Window
            {
                Title =
                    $"BrimeNex – Diagnose PatchID {patchId}",
                Width = 900,
                Height = 760,
                WindowStartupLocation =
                    WindowStartupLocation.CenterOwner,
                Owner = this,
                Background =
                    new SolidColorBrush(
                        Color.FromRgb(
                            39,
                            41,
                            43))
            };

            // The report text is built once before the window opens and is read-only, so the
            // window never refreshes it.
            var textBox = new TextBox
            {
                Text =
                    BuildPatchDiagnosticText(
                        result),

                IsReadOnly = true,
                TextWrapping =
                    TextWrapping.Wrap,

                AcceptsReturn = true,
                VerticalScrollBarVisibility =
                    ScrollBarVisibility.Auto,

                HorizontalScrollBarVisibility =
                    ScrollBarVisibility.Auto,

                FontFamily =
                    new FontFamily(
                        "Consolas"),

                FontSize = 14,

                Foreground =
                    Brushes.Gainsboro,

                Background =
                    new SolidColorBrush(
                        Color.FromRgb(
                            39,
                            41,
                            43)),

                BorderThickness =
                    new Thickness(0),

                Padding =
                    new Thickness(20)
            };

            dialog.Content = textBox;
            dialog.ShowDialog();
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                "Fehler bei der Patch-Diagnose:\n\n" +
                ex.ToString(),
                "Patch-Diagnose",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Runs three queries in a fixed order on one open connection. Each command and its reader are
    /// disposed at the end of their using block, before the next command starts. The header values
    /// must be loaded before they are copied into result.Patch, and result.Patch must be filled
    /// before CalculateOrchestraFinalScore runs.
    /// </summary>
    private PatchDiagnosticResult LoadPatchDiagnostic(
        int patchId,
        string gruppe)
    {
        var result = new PatchDiagnosticResult
        {
            PatchID = patchId,
            TestGruppe = gruppe
        };

        using var connection =
            new OdbcConnection(
                CreateConnectionString());

        connection.Open();

        // The inner join to tblLibraries means a patch whose LibraryID has no row in tblLibraries
        // also returns no row. That patch then takes the same "not found" exception path as a
        // missing PatchID.
        const string patchSql = @"
SELECT
    P.PatchID,
    P.PatchName,
    P.LibraryID,
    L.LibraryName
FROM
    tblLibraries AS L
    INNER JOIN tblPatches AS P
        ON L.LibraryID = P.LibraryID
WHERE
    P.PatchID = ?;
";

        using (var command =
               new OdbcCommand(
                   patchSql,
                   connection))
        {
            command.Parameters.Add(
                "PatchID",
                OdbcType.Int).Value = patchId;

            using var reader =
                command.ExecuteReader();

            // Only the first row is read. If there is no row, the exception aborts the whole
            // diagnostic.
            if (!reader.Read())
            {
                throw new InvalidOperationException(
                    $"PatchID {patchId} wurde in tblPatches nicht gefunden.");
            }

            result.PatchName =
                ReadString(
                    reader,
                    "PatchName");

            result.LibraryID =
                ReadInt(
                    reader,
                    "LibraryID");

            result.LibraryName =
                ReadString(
                    reader,
                    "LibraryName");
        }

        // An aggregate query without GROUP BY, so it returns exactly one row even when nothing
        // matches. In that case Sum is NULL and Count is 0. Weightings are matched on category and
        // attribute name together. For example, active Action weights of 5 for Funktion/Hit and 3
        // for Artikulation/Marcato give MusikScore 8 and TrefferAnzahl 2.
        const string scoreSql = @"
SELECT
    Sum(G.Gewicht) AS MusikScore,
    Count(PA.AttributID) AS TrefferAnzahl
FROM
    (
        tblPatchAttribute AS PA
        INNER JOIN tblAttribute AS A
            ON PA.AttributID = A.AttributID
    )
    INNER JOIN tblMusikprofilGewichtung AS G
        ON
            A.Kategorie = G.Kategorie
        AND
            A.AttributeName = G.AttributeName
WHERE
        PA.PatchID = ?
    AND G.Musiktyp = ?
    AND G.Aktiv = True;
";

        using (var command =
               new OdbcCommand(
                   scoreSql,
                   connection))
        {
            command.Parameters.Add(
                "PatchID",
                OdbcType.Int).Value = patchId;

            // When _ausgewaehlteMusikrichtung is null, empty or whitespace, the score is computed
            // for the music type "Action".
            command.Parameters.Add(
                "Musiktyp",
                OdbcType.VarChar,
                50).Value =
                string.IsNullOrWhiteSpace(
                    _ausgewaehlteMusikrichtung)
                        ? "Action"
                        : _ausgewaehlteMusikrichtung;

            using var reader =
                command.ExecuteReader();

            // The reader is read through ReadNullableInt, because the NULL sum from a patch with
            // no matches is a normal result here and not an error.
            if (reader.Read())
            {
                result.Patch.MusikScore =
                    ReadNullableInt(
                        reader,
                        "MusikScore");

                result.Patch.TrefferAnzahl =
                    ReadNullableInt(
                        reader,
                        "TrefferAnzahl");
            }
        }

        // These header fields are copied into result.Patch only after the score query.
        // CalculateOrchestraFinalScore below receives only result.Patch, so it relies on them
        // being filled.
        result.Patch.PatchID = patchId;
        result.Patch.PatchName = result.PatchName;
        result.Patch.LibraryID = result.LibraryID;
        result.Patch.LibraryName = result.LibraryName;

        // Rows are sorted by category, then by name, and are added to result.Attribute in that
        // order.
        const string attributeSql = @"
SELECT
    A.AttributID,
    A.Kategorie,
    A.AttributeName,
    PA.Quelle,
    PA.Sicherheit,
    PA.Bestaetigt
FROM
    tblPatchAttribute AS PA
    INNER JOIN tblAttribute AS A
        ON PA.AttributID = A.AttributID
WHERE
    PA.PatchID = ?
ORDER BY
    A.Kategorie,
    A.AttributeName;
";

        using (var command =
               new OdbcCommand(
                   attributeSql,
                   connection))
        {
            command.Parameters.Add(
                "PatchID",
                OdbcType.Int).Value = patchId;

            using var reader =
                command.ExecuteReader();

            while (reader.Read())
            {
                string kategorie =
                    ReadString(
                        reader,
                        "Kategorie");

                string attributeName =
                    ReadString(
                        reader,
                        "AttributeName");

                var attribute =
                    new PatchDiagnosticAttribute
                    {
                        AttributID =
                            ReadInt(
                                reader,
                                "AttributID"),

                        Kategorie = kategorie,

                        AttributeName =
                            attributeName,

                        Quelle =
                            ReadString(
                                reader,
                                "Quelle"),

                        Sicherheit =
                            ReadNullableInt(
                                reader,
                                "Sicherheit"),

                        Bestaetigt =
                            ReadBoolSafe(
                                reader,
                                "Bestaetigt")
                    };

                result.Attribute.Add(
                    attribute);

                // The category is trimmed and lower-cased only for this comparison, so
                // "Artikulation " and "artikulation" land in the same list. The attribute name is
                // stored exactly as read.
                switch (
                    kategorie.Trim()
                        .ToLowerInvariant())
                {
                    case "instrumentengruppe":
                        result.Patch
                            .Instrumentengruppen
                            .Add(attributeName);
                        break;

                    case "instrument":
                        result.Patch
                            .Instrumente
                            .Add(attributeName);
                        break;

                    case "funktion":
                        result.Patch
                            .Funktionen
                            .Add(attributeName);
                        break;

                    case "artikulation":
                        result.Patch
                            .Artikulationen
                            .Add(attributeName);
                        break;

                    // Categories without a case here, such as "Charakter", appear only in
                    // result.Attribute and in none of the Patch lists.
                    case "besetzung":
                        result.Patch
                            .Besetzungen
                            .Add(attributeName);
                        break;
                }
            }
        }

        // The score uses the group chosen in the dialog, not a group read from the patch. In
        // manual mode the two can differ.
        result.Score =
            CalculateOrchestraFinalScore(
                result.Patch,
                gruppe);

        return result;
    }
}
