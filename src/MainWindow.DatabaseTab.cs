/*
 * Turns database content into readable text for the window's database tab. The loader opens an
 * ODBC connection from the configured database path and reads joined library, patch and attribute
 * rows through the null-tolerant Read helpers. It groups those rows into a library → patch →
 * attribute tree and writes that tree into txtDatabaseResults, with a summary dialog.
 * BuildPatchDiagnosticText writes a fixed-layout report for one patch from a PatchDiagnosticResult
 * together with the window's currently selected musical profile fields. Every database action
 * catches all exceptions and shows them in a message box, so a failure never leaves the handler.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using System.Text;
using System.Windows;

namespace BrimeNex
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Builds the report in fixed sections: profile, patch, database attributes, scoring, quick
        /// check and a closing hint. It is an instance method because the profile lines read the
        /// window's _ausgewaehlte… selection fields, while every other value comes from the
        /// diagnostic argument.
        /// </summary>
        private string BuildPatchDiagnosticText(
            PatchDiagnosticResult diagnostic)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(
                "============================================================");

            sb.AppendLine(
                "BrimeNex – PATCH-DIAGNOSE");

            sb.AppendLine(
                "============================================================");

            sb.AppendLine();

            sb.AppendLine(
                "AKTUELLES MUSIKALISCHES PROFIL");

            sb.AppendLine(
                "------------------------------------------------------------");

            sb.AppendLine(
                $"Musikrichtung : {_ausgewaehlteMusikrichtung}");

            sb.AppendLine(
                $"Wirkung       : {_ausgewaehlteWirkung}");

            sb.AppendLine(
                $"Größe         : {_ausgewaehlteGroesse}");

            sb.AppendLine(
                $"Bewegung      : {_ausgewaehlteBewegung}");

            sb.AppendLine(
                $"Tempo         : {_ausgewaehltesTempo} {_ausgewaehlterBpmBereich}");

            sb.AppendLine(
                $"Dichte        : {_ausgewaehlteDichte}");

            sb.AppendLine(
                $"Testgruppe    : {diagnostic.TestGruppe}");

            sb.AppendLine();

            sb.AppendLine("PATCH");

            sb.AppendLine(
                "------------------------------------------------------------");

            sb.AppendLine(
                $"PatchID       : {diagnostic.PatchID}");

            sb.AppendLine(
                $"Patch         : {diagnostic.PatchName}");

            sb.AppendLine(
                $"Library       : {diagnostic.LibraryName}");

            sb.AppendLine(
                $"LibraryID     : {diagnostic.LibraryID}");

            sb.AppendLine();

            sb.AppendLine("DATENBANKATTRIBUTE");

            sb.AppendLine(
                "------------------------------------------------------------");

            // With no attributes, a placeholder line stands in, so the section never appears
            // blank.
            if (diagnostic.Attribute.Count == 0)
            {
                sb.AppendLine(
                    "(keine Patchattribute vorhanden)");
            }
            else
            {
                foreach (PatchDiagnosticAttribute attr in
                         diagnostic.Attribute)
                {
                    // Kategorie is left-aligned and padded to 20 characters and AttributeName to
                    // 28, so the ID and source columns line up. A longer value is not cut; it
                    // pushes the rest of its line to the right.
                    sb.AppendLine(
                        $"{attr.Kategorie,-20} " +
                        $"{attr.AttributeName,-28} " +
                        $"[ID {attr.AttributID}] " +
                        $"Quelle={attr.Quelle}, " +
                        $"Sicherheit={attr.Sicherheit}, " +
                        $"Bestätigt={(attr.Bestaetigt ? "JA" : "NEIN")}");
                }
            }

            sb.AppendLine();
            sb.AppendLine();

            sb.AppendLine("BEWERTUNG");

            sb.AppendLine(
                "------------------------------------------------------------");

            // The ",4" alignment right-aligns each value in four characters, so the scores line up
            // above the dashed sum line. FormatSigned adds "+" to positive parts, so 5 prints as "
            // +5" while MusikScore and FinalScore print without a sign.
            sb.AppendLine(
                $"MusikScore          : {diagnostic.Score.MusikScore,4}");

            sb.AppendLine(
                $"RollenScore         : {FormatSigned(diagnostic.Score.RollenScore),4}");

            sb.AppendLine(
                $"InstrumentScore     : {FormatSigned(diagnostic.Score.InstrumentScore),4}");

            sb.AppendLine(
                $"InstrumentPriorität : {FormatSigned(diagnostic.Score.InstrumentPrioritaetsScore),4}");

            sb.AppendLine(
                $"ArtikulationsScore  : {FormatSigned(diagnostic.Score.ArtikulationsScore),4}");

            sb.AppendLine(
                $"BesetzungsScore     : {FormatSigned(diagnostic.Score.BesetzungsScore),4}");

            sb.AppendLine(
                "                       ----");

            sb.AppendLine(
                $"FinalScore          : {diagnostic.Score.FinalScore,4}");

            sb.AppendLine(
                $"Treffer             : {diagnostic.Patch.TrefferAnzahl,4}");

            sb.AppendLine(
                $"Empfehlung          : {GetScoreRecommendation(diagnostic.Score.FinalScore)}");

            sb.AppendLine();

            sb.AppendLine("SCHNELLPRÜFUNG");

            sb.AppendLine(
                "------------------------------------------------------------");

            // JoinOrDash sorts each collection and prints an en dash for an empty one, so every
            // quick-check line always has a value.
            sb.AppendLine(
                $"Instrumentengruppe  : {JoinOrDash(diagnostic.Patch.Instrumentengruppen)}");

            sb.AppendLine(
                $"Instrument          : {JoinOrDash(diagnostic.Patch.Instrumente)}");

            sb.AppendLine(
                $"Funktion            : {JoinOrDash(diagnostic.Patch.Funktionen)}");

            sb.AppendLine(
                $"Artikulation        : {JoinOrDash(diagnostic.Patch.Artikulationen)}");

            sb.AppendLine(
                $"Besetzung           : {JoinOrDash(diagnostic.Patch.Besetzungen)}");

            sb.AppendLine();

            // Checks whether the selected test group is among the patch's instrument groups, and
            // prints ✓ or ✗ depending on the result.
            bool zielgruppeTreffer =
                diagnostic.Patch.Instrumentengruppen
                    .Contains(diagnostic.TestGruppe);

            sb.AppendLine(
                zielgruppeTreffer
                ? "✓ Patch gehört zur gewählten Testgruppe."
                : "✗ Patch gehört NICHT zur gewählten Testgruppe.");

            // The HIT line appears only when the patch's functions contain "Hit". It then reports
            // whether RollenScore is above zero, so a score of exactly 0 still counts as not
            // positive.
            if (diagnostic.Patch.Funktionen.Contains("Hit"))
            {
                sb.AppendLine(
                    diagnostic.Score.RollenScore > 0
                    ? "✓ Funktion HIT erkannt und positiv bewertet."
                    : "✗ Funktion HIT vorhanden, aber RollenScore nicht positiv.");
            }

            // Picks the attribute names whose category equals "Charakter" in any letter case and
            // sorts them. When none are found, no Charakter line is written.
            string[] charaktere = diagnostic.Attribute
                .Where(a =>
                    a.Kategorie.Equals(
                        "Charakter",
                        StringComparison.OrdinalIgnoreCase))
                .Select(a => a.AttributeName)
                .OrderBy(a => a)
                .ToArray();

            if (charaktere.Length > 0)
            {
                sb.AppendLine($"✓ Charakter erkannt: {string.Join(", ", charaktere)}");
            }

            sb.AppendLine();

            sb.AppendLine(
                "TIPP: F8 drücken, um direkt den nächsten Patch zu testen.");

            return sb.ToString();
        }

        /// <summary>
        /// Adds a plus sign only to values above zero: 7 gives "+7", 0 gives "0" and -3 keeps its
        /// own minus as "-3".
        /// </summary>
        private static string FormatSigned(int value)
        {
            if (value > 0)
            {
                return "+" + value;
            }

            return value.ToString();
        }

        /// <summary>
        /// Sorts the values with the default string ordering before joining them with ", ". For
        /// example, {"Strings", "Brass"} gives "Brass, Strings", and an empty sequence gives "–".
        /// </summary>
        private static string JoinOrDash(IEnumerable<string> values)
        {
            string[] list = values
                .OrderBy(v => v)
                .ToArray();

            if (list.Length == 0)
            {
                return "–";
            }

            return string.Join(", ", list);
        }

        /// <summary>
        /// Looks up the column by name, so an unknown column name throws from GetOrdinal. A
        /// database NULL becomes 0, so a caller cannot tell NULL from a stored zero.
        /// </summary>
        private static int ReadNullableInt(
            OdbcDataReader reader,
            string columnName)
        {
            int ordinal =
                reader.GetOrdinal(columnName);

            if (reader.IsDBNull(ordinal))
            {
                return 0;
            }

            // Convert.ToInt32 accepts any convertible value. A non-numeric string or a number
            // outside the int range throws instead of returning a default.
            return Convert.ToInt32(
                reader.GetValue(ordinal));
        }

        /// <summary>
        /// Like ReadNullableInt, but NULL maps to false. A numeric value converts to true when it
        /// is non-zero, and a string must read "True" or "False" in some letter case.
        /// </summary>
        private static bool ReadBoolSafe(
            OdbcDataReader reader,
            string columnName)
        {
            int ordinal =
                reader.GetOrdinal(columnName);

            if (reader.IsDBNull(ordinal))
            {
                return false;
            }

            return Convert.ToBoolean(
                reader.GetValue(ordinal));
        }

        /// <summary>
        /// Every database method builds a fresh connection string from DatabasePath at call time,
        /// so a changed path takes effect on the next action.
        /// </summary>
        private string CreateConnectionString()
        {
            return DatabaseConfiguration.CreateConnectionString(DatabasePath);
        }

        // ============================================================
        // DATENBANK
        // ============================================================

        private void DatabaseTestButton_Click(
            object sender,
            RoutedEventArgs e)
        {
            TestDatabaseConnection();
        }

        /// <summary>
        /// Checks connectivity by counting rows in tblLibraries, which also proves that this table
        /// exists and can be read. Any failure is shown in full through ex.ToString(), including
        /// the stack trace, instead of being rethrown.
        /// </summary>
        private void TestDatabaseConnection()
        {
            try
            {
                using OdbcConnection connection =
                    new OdbcConnection(
                        CreateConnectionString());

                // The using declarations dispose the command and connection when the try block is
                // left, on success and on exception alike, before the catch block runs.
                connection.Open();

                using OdbcCommand command =
                    new OdbcCommand(
                        "SELECT COUNT(*) FROM tblLibraries",
                        connection);

                // ExecuteScalar returns the single COUNT value. Convert.ToInt32 turns it into an
                // int whatever numeric type the driver reports.
                int libraryCount =
                    Convert.ToInt32(
                        command.ExecuteScalar());

                MessageBox.Show(
                    "Datenbankverbindung erfolgreich!\n\n" +
                    $"Gefundene Libraries: {libraryCount}",
                    "BrimeNex – Datenbanktest",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Datenbankfehler:\n\n" +
                    ex.ToString(),
                    "BrimeNex – Datenbankfehler",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private void LoadLibrariesButton_Click(
            object sender,
            RoutedEventArgs e)
        {
            LoadLibrariesPatchesAndAttributes();
        }

        /// <summary>
        /// Loads up to 200 joined attribute rows and folds them into libraries and patches with two
        /// dictionary levels keyed by ID, then renders the tree as text. The status text is set
        /// first, and then replaced either by the result, by the no-data message or by the error
        /// text.
        /// </summary>
        private void LoadLibrariesPatchesAndAttributes()
        {
            try
            {
                txtDatabaseResults.Text =
                    "Libraries, Patches und Attribute werden geladen ...";

                using OdbcConnection connection =
                    new OdbcConnection(
                        CreateConnectionString());

                connection.Open();

                // The INNER JOINs keep only libraries that have patches and only patches that have
                // at least one attribute. TOP 200 limits attribute rows, not patches, so the
                // attributes of the last patch shown can be cut off at the limit. The ORDER BY
                // gives each patch's attributes in category and then name order inside the list
                // built below.
                string sql = @"
SELECT TOP 200

    L.LibraryID,
    L.LibraryName,

    P.PatchID,
    P.PatchName,
    P.PatchTyp,

    A.AttributID,
    A.Kategorie,
    A.AttributeName,

    PA.Quelle,
    PA.Sicherheit,
    PA.Bestaetigt

FROM
    (
        (
            tblLibraries AS L

            INNER JOIN tblPatches AS P
                ON L.LibraryID = P.LibraryID
        )

        INNER JOIN tblPatchAttribute AS PA
            ON P.PatchID = PA.PatchID
    )

    INNER JOIN tblAttribute AS A
        ON PA.AttributID = A.AttributID

ORDER BY
    L.LibraryID,
    P.PatchID,
    A.Kategorie,
    A.AttributeName;
";

                using OdbcCommand command =
                    new OdbcCommand(
                        sql,
                        connection);

                using OdbcDataReader reader =
                    command.ExecuteReader();

                // Maps LibraryID to its LibraryResult, so rows for a library already seen reuse
                // the same object instead of creating a duplicate.
                Dictionary<int, LibraryResult> libraryMap =
                    new Dictionary<int, LibraryResult>();

                int totalRows = 0;

                while (reader.Read())
                {
                    // Each column goes through the Read helpers, so a NULL becomes 0, an empty
                    // string or false instead of throwing. A NULL ID therefore lands under key 0.
                    int libraryID =
                        ReadInt(reader, "LibraryID");

                    string libraryName =
                        ReadString(reader,
                            "LibraryName");

                    int patchID =
                        ReadInt(reader, "PatchID");

                    string patchName =
                        ReadString(reader,
                            "PatchName");

                    string patchTyp =
                        ReadString(reader,
                            "PatchTyp");

                    int attributID =
                        ReadInt(reader,
                            "AttributID");

                    string kategorie =
                        ReadString(reader,
                            "Kategorie");

                    string attributeName =
                        ReadString(reader,
                            "AttributeName");

                    string quelle =
                        ReadString(reader,
                            "Quelle");

                    int sicherheit =
                        ReadInt(reader,
                            "Sicherheit");

                    bool bestaetigt =
                        ReadBool(reader,
                            "Bestaetigt");

                    // The first row for a new LibraryID creates the library. A blank name is
                    // replaced by a placeholder, but only at creation, so later rows of the same
                    // library cannot change its name.
                    if (!libraryMap.TryGetValue(
                            libraryID,
                            out LibraryResult? library))
                    {
                        library = new LibraryResult
                        {
                            LibraryID =
                                libraryID,

                            LibraryName =
                                string.IsNullOrWhiteSpace(
                                    libraryName)
                                ? "(ohne LibraryName)"
                                : libraryName
                        };

                        libraryMap.Add(
                            libraryID,
                            library);
                    }

                    // Patches are looked up inside their own library's dictionary, with the same
                    // create-once rule as libraries. A blank name gets a placeholder, while
                    // PatchTyp is stored as read.
                    if (!library.Patches.TryGetValue(
                            patchID,
                            out PatchResult? patch))
                    {
                        patch = new PatchResult
                        {
                            PatchID =
                                patchID,

                            PatchName =
                                string.IsNullOrWhiteSpace(
                                    patchName)
                                ? "(ohne PatchName)"
                                : patchName,

                            PatchTyp = patchTyp
                        };

                        library.Patches.Add(
                            patchID,
                            patch);
                    }

                    // Each row adds one attribute to its patch without checking for duplicates, so
                    // two rows with the same AttributID both appear.
                    AttributeResult attribute =
                        new AttributeResult
                        {
                            AttributID =
                                attributID,

                            Kategorie =
                                kategorie,

                            AttributeName =
                                attributeName,

                            Quelle =
                                quelle,

                            Sicherheit =
                                sicherheit,

                            Bestaetigt =
                                bestaetigt
                        };

                    patch.Attribute.Add(attribute);

                    // totalRows counts attribute rows. The summary dialog shows it as the number
                    // of attributes.
                    totalRows++;
                }

                // Every row read adds a library, so an empty map means the query returned no rows
                // at all. The method warns and returns early, leaving the no-data message in the
                // text box.
                if (libraryMap.Count == 0)
                {
                    txtDatabaseResults.Text =
                        "Keine Library-/Patch-/Attribut-Daten gefunden.";

                    MessageBox.Show(
                        "Keine verknüpften Datensätze gefunden.",
                        "BrimeNex – Datenbank",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);

                    return;
                }

                StringBuilder result =
                    new StringBuilder();

                // Libraries and patches are counted while the text is written, so the dialog
                // counts match what was rendered.
                int libraryCount = 0;
                int patchCount = 0;

                foreach (LibraryResult library
                         in libraryMap.Values)
                {
                    libraryCount++;

                    result.AppendLine(
                        "============================================================");

                    result.AppendLine(
                        $"LIBRARY: {library.LibraryName}");

                    result.AppendLine(
                        $"LibraryID: {library.LibraryID}");

                    result.AppendLine(
                        "============================================================");

                    result.AppendLine();

                    foreach (PatchResult patch
                             in library.Patches.Values)
                    {
                        patchCount++;

                        result.AppendLine(
                            $"PATCH: {patch.PatchName}");

                        result.AppendLine(
                            $"PatchID: {patch.PatchID}");

                        // The type line is printed only for a non-blank PatchTyp, because blank
                        // values are stored as read rather than replaced.
                        if (!string.IsNullOrWhiteSpace(
                                patch.PatchTyp))
                        {
                            result.AppendLine(
                                $"Typ: {patch.PatchTyp}");
                        }

                        result.AppendLine(
                            "ATTRIBUTE:");

                        foreach (AttributeResult attribute
                                 in patch.Attribute)
                        {
                            // Each attribute is built on one line from several Append calls, and a
                            // single AppendLine closes it. The source part is left out when it is
                            // blank.
                            result.Append(
                                $"   • {attribute.Kategorie}: {attribute.AttributeName}");

                            result.Append(
                                $"   [AttributID {attribute.AttributID}]");

                            if (!string.IsNullOrWhiteSpace(
                                    attribute.Quelle))
                            {
                                result.Append(
                                    $"   Quelle: {attribute.Quelle}");
                            }

                            result.Append(
                                $"   Sicherheit: {attribute.Sicherheit}");

                            // Bestaetigt true is shown as confirmed, and everything else,
                            // including a NULL read as false, is shown as automatic.
                            if (attribute.Bestaetigt)
                            {
                                result.Append(
                                    "   ✓ bestätigt");
                            }
                            else
                            {
                                result.Append(
                                    "   automatisch");
                            }

                            result.AppendLine();
                        }

                        result.AppendLine();
                    }

                    result.AppendLine();
                }

                // The text box is filled before the modal summary dialog opens, so the results are
                // already visible behind it.
                txtDatabaseResults.Text =
                    result.ToString();

                MessageBox.Show(
                    "Daten erfolgreich geladen!\n\n" +
                    $"Libraries: {libraryCount}\n" +
                    $"Patches: {patchCount}\n" +
                    $"Attribute: {totalRows}\n\n" +
                    "Die Daten wurden jetzt nach\n\n" +
                    "Library → Patch → Attribute\n\n" +
                    "gruppiert.",
                    "BrimeNex – Datenbank",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // On any failure, the full exception text goes into the text box as well as the
                // dialog. This replaces the loading message and any earlier results.
                txtDatabaseResults.Text =
                    "Fehler beim Laden der Patchattribute:\n\n" +
                    ex.ToString();

                MessageBox.Show(
                    "Patchattribute konnten nicht geladen werden.\n\n" +
                    ex.ToString(),
                    "BrimeNex – Datenbankfehler",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        // ============================================================
        // HILFSMETHODEN
        // ============================================================

        private static string ReadString(
            OdbcDataReader reader,
            string fieldName)
        {
            // Reads the column through the name indexer, so an unknown column name throws. A
            // database NULL becomes an empty string, and so does a null result from
            // Convert.ToString.
            object value =
                reader[fieldName];

            if (value == DBNull.Value)
            {
                return string.Empty;
            }

            return Convert.ToString(value)
                   ?? string.Empty;
        }

        /// <summary>
        /// Returns 0 for NULL, so callers cannot tell it apart from a stored 0. Convert.ToInt32
        /// rounds a fractional value to the nearest even integer: 2.5 gives 2 and 3.5 gives 4. A
        /// non-numeric or out-of-range value throws, which ends the whole load in its catch block.
        /// </summary>
        private static int ReadInt(
            OdbcDataReader reader,
            string fieldName)
        {
            object value =
                reader[fieldName];

            if (value == DBNull.Value)
            {
                return 0;
            }

            return Convert.ToInt32(value);
        }

        /// <summary>
        /// NULL maps to false. Other values go through Convert.ToBoolean, so a non-zero number
        /// gives true and a string must read "True" or "False" in some letter case, or it throws.
        /// </summary>
        private static bool ReadBool(
            OdbcDataReader reader,
            string fieldName)
        {
            object value =
                reader[fieldName];

            if (value == DBNull.Value)
            {
                return false;
            }

            return Convert.ToBoolean(value);
        }
    }
}
