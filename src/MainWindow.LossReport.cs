/*
 * Measures where rows go missing between the raw scan table and impPatches, and how import
 * libraries differ from production libraries, then writes the findings and fixed release criteria
 * to a text file. Scalar counts come from SafeSqlCountInt. For the row-level comparison, the two
 * loaders read every relevant row into a HashSet of composite keys built by
 * BuildPatchCompositeKey, and the report counts keys found on only one side. The counts gathered
 * early (the difference, rows without a patch, the unmatched counts and the same-key mismatches)
 * are reused at the end for the classification and the OK or PRÜFBEDARF verdicts, so those steps
 * must stay after the queries that fill them.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

namespace BrimeNex
{
    public partial class MainWindow
    {
        /// <summary>
        /// Joins library name, patch name and extension into one key, each trimmed and upper-cased
        /// so case and surrounding spaces don't matter, with null treated as empty. The U+001F
        /// control character separates the fields, so ("AB","C","X") and ("A","BC","X") stay
        /// distinct as long as no name contains that character. For example, (" Strings
        /// ","Violin","nki") gives STRINGS, VIOLIN and NKI joined by that separator.
        /// </summary>
        private static string BuildPatchCompositeKey(string? libraryName, string? patchName, string? extension)
        {
            return (libraryName ?? string.Empty).Trim().ToUpperInvariant()
                + "\u001F"
                + (patchName ?? string.Empty).Trim().ToUpperInvariant()
                + "\u001F"
                + (extension ?? string.Empty).Trim().ToUpperInvariant();
        }
        /// <summary>
        /// Reads every impPatches row and passes NULL columns as null. Because the result is a set,
        /// rows with equal keys collapse into one entry, so its Count is the number of distinct
        /// keys, not of rows.
        /// </summary>
        private static HashSet<string> LoadImportPatchCompositeKeys(OdbcConnection connection)
        {
            var result = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using var command = new OdbcCommand("SELECT LibraryName, PatchName, Dateiendung FROM impPatches", connection);
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                result.Add(BuildPatchCompositeKey(
                    reader.IsDBNull(0) ? null : Convert.ToString(reader.GetValue(0)),
                    reader.IsDBNull(1) ? null : Convert.ToString(reader.GetValue(1)),
                    reader.IsDBNull(2) ? null : Convert.ToString(reader.GetValue(2))));
            }
            return result;
        }
        private static HashSet<string> LoadRawPatchCompositeKeys(OdbcConnection connection)
        {
            var result = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Uses the same key form as the import loader, so keys from both tables compare equal
            // when their trimmed, upper-cased values match.
            using var command = new OdbcCommand("SELECT LibraryName, PatchName, Dateiendung, PatchGefunden FROM Soundwerk_Libraries_und_Patches", connection);
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                // Only rows whose PatchGefunden value is "Ja", ignoring case, contribute a key.
                // NULL becomes empty and is skipped like every other value, so raw rows without a
                // found patch never reach the set comparison.
                string found = reader.IsDBNull(3) ? string.Empty : (Convert.ToString(reader.GetValue(3)) ?? string.Empty);
                if (!found.Equals("Ja", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                result.Add(BuildPatchCompositeKey(
                    reader.IsDBNull(0) ? null : Convert.ToString(reader.GetValue(0)),
                    reader.IsDBNull(1) ? null : Convert.ToString(reader.GetValue(1)),
                    reader.IsDBNull(2) ? null : Convert.ToString(reader.GetValue(2))));
            }
            return result;
        }
        private void BuildLossAndDifferenceReport(OdbcConnection connection, string path)
        {
            var report = new StringBuilder();
            report.AppendLine("BrimeNex – 06 VERLUST- & DIFFERENZANALYSE");
            report.AppendLine("Rohscan-Differenz + Library-Namensabweichungen");
            report.AppendLine($"Erzeugt: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
            report.AppendLine(new string('=', 118));
            report.AppendLine();
            report.AppendLine("SICHERHEIT");
            report.AppendLine("Dieser Bericht arbeitet ausschließlich LESEND.");
            report.AppendLine("Keine INSERT-, UPDATE-, DELETE- oder DDL-Anweisungen.");
            report.AppendLine();

            // The difference compares all raw rows, including those without a found patch, with
            // all import rows; for example, 5000 raw and 4600 import rows give 400.
            int rawCount = SafeSqlCountInt(connection, "SELECT COUNT(*) FROM Soundwerk_Libraries_und_Patches");
            int importPatchCount = SafeSqlCountInt(connection, "SELECT COUNT(*) FROM impPatches");
            int differenz = rawCount - importPatchCount;

            report.AppendLine("A. MENGENBILD");
            report.AppendLine(new string('-', 100));
            report.AppendLine($"Rohscan gesamt                          : {rawCount}");
            report.AppendLine($"Import-Patches                         : {importPatchCount}");
            report.AppendLine($"Differenz                              : {differenz}");
            report.AppendLine();

            // A raw row counts as without a patch if PatchGefunden is 'Nein' or the patch name is
            // NULL, empty or whitespace. One row can match more than one of these four counts, so
            // they are not additive.
            int rawWithoutPatch = SafeSqlCountInt(connection, "SELECT COUNT(*) FROM Soundwerk_Libraries_und_Patches WHERE PatchGefunden='Nein' OR PatchName IS NULL OR Trim(PatchName)=''");
            int rawRecycle = SafeSqlCountInt(connection, "SELECT COUNT(*) FROM Soundwerk_Libraries_und_Patches WHERE LibraryName LIKE '%RECYCLE%' OR LibraryPfad LIKE '%$RECYCLE.BIN%'");
            int rawSystemVolume = SafeSqlCountInt(connection, "SELECT COUNT(*) FROM Soundwerk_Libraries_und_Patches WHERE LibraryName LIKE '%System Volume Information%' OR LibraryPfad LIKE '%System Volume Information%'");
            // Unlike the two counts above, this one tests only the path and only rows with
            // PatchGefunden 'Ja', which gives real patch hits inside those system folders.
            int rawSystemPatches = SafeSqlCountInt(connection, "SELECT COUNT(*) FROM Soundwerk_Libraries_und_Patches WHERE (LibraryPfad LIKE '%$RECYCLE.BIN%' OR LibraryPfad LIKE '%System Volume Information%') AND PatchGefunden='Ja'");

            report.AppendLine("B. FILTER-/SYSTEMBEREICHE");
            report.AppendLine(new string('-', 100));
            report.AppendLine($"Rohdatensätze ohne Patch                : {rawWithoutPatch}");
            report.AppendLine($"Rohdatensätze unter $RECYCLE.BIN        : {rawRecycle}");
            report.AppendLine($"Rohdatensätze unter System Volume Info  : {rawSystemVolume}");
            report.AppendLine($"Echte Patchfunde in Systembereichen     : {rawSystemPatches}");
            report.AppendLine();

            // Trace messages are emitted before and after each set is loaded, the later ones
            // carrying the number of distinct keys.
            WriteCrashTrace("F12 Verlustanalyse: Import-Patchkeys laden START.");
            HashSet<string> importPatchKeys = LoadImportPatchCompositeKeys(connection);
            WriteCrashTrace($"F12 Verlustanalyse: Import-Patchkeys geladen: {importPatchKeys.Count}.");
            WriteCrashTrace("F12 Verlustanalyse: Rohscan-Patchkeys laden START.");
            HashSet<string> rawPatchKeys = LoadRawPatchCompositeKeys(connection);
            WriteCrashTrace($"F12 Verlustanalyse: Rohscan-Patchkeys geladen: {rawPatchKeys.Count}.");

            // Each side counts its distinct keys that are missing from the other set, so duplicate
            // raw rows with the same key count once. For example, raw keys {A,B,C} and import keys
            // {B,C,D} give 1 raw-only key (A) and 1 import-only key (D).
            int rawUnmatchedCount = rawPatchKeys.Count(key => !importPatchKeys.Contains(key));
            int importUnmatchedCount = importPatchKeys.Count(key => !rawPatchKeys.Contains(key));

            report.AppendLine("C. ROHSCAN ↔ IMPORT – KOMPOSITABGLEICH");
            report.AppendLine(new string('-', 100));
            report.AppendLine($"Rohscan-Patchfunde ohne Import-Treffer      : {rawUnmatchedCount}");
            report.AppendLine($"impPatches ohne Rohscan-Treffer             : {importUnmatchedCount}");
            report.AppendLine();

            // Each example helper receives the opposite side's key set so it can test its own rows
            // against it.
            AppendUnmatchedRawPatchExamples(report, connection, importPatchKeys, 80);
            AppendUnmatchedImportPatchExamples(report, connection, rawPatchKeys, 80);
            report.AppendLine();

            report.AppendLine("D. LIBRARY-NAMENSABWEICHUNGEN");
            report.AppendLine(new string('-', 100));
            // Matching is by name, and only rows with no same-named partner pass the IS NULL test.
            int importLibraryNotInProductionByName = SafeSqlCountInt(connection, "SELECT COUNT(*) FROM impLibraries AS I LEFT JOIN tblLibraries AS L ON I.LibraryName=L.LibraryName WHERE L.LibraryID IS NULL");
            // A production row counts as unmatched here when the join finds no import row, which
            // shows up as I.ID being NULL.
            int productionLibraryNotInImportByName = SafeSqlCountInt(connection, "SELECT COUNT(*) FROM tblLibraries AS L LEFT JOIN impLibraries AS I ON L.LibraryName=I.LibraryName WHERE I.ID IS NULL");
            report.AppendLine($"impLibraries ohne gleichnamige tblLibrary : {importLibraryNotInProductionByName}");
            report.AppendLine($"tblLibraries ohne gleichnamige impLibrary : {productionLibraryNotInImportByName}");
            report.AppendLine();

            AppendQueryRows(report, connection, "Import-Libraries ohne gleichnamigen Produktionseintrag", @"
SELECT TOP 30
    I.ID,
    I.LibraryKey,
    I.LibraryName,
    I.LibraryPfad,
    I.Laufwerk,
    I.HatNICNT,
    I.AnzahlPatchesGesamt
FROM impLibraries AS I
LEFT JOIN tblLibraries AS L
    ON I.LibraryName = L.LibraryName
WHERE
    L.LibraryID IS NULL
ORDER BY
    I.LibraryName,
    I.LibraryPfad
", 30);

            AppendQueryRows(report, connection, "Produktive Libraries ohne gleichnamigen Importeintrag", @"
SELECT TOP 30
    L.LibraryID,
    L.LibraryKey,
    L.LibraryName,
    L.LibraryPfad,
    L.Laufwerk,
    L.HatNICNT,
    L.AnzahlPatchesGesamt
FROM tblLibraries AS L
LEFT JOIN impLibraries AS I
    ON L.LibraryName = I.LibraryName
WHERE
    I.ID IS NULL
ORDER BY
    L.LibraryName,
    L.LibraryPfad
", 30);

            // In SQL, <> with a NULL operand is not true, so the two extra conditions catch the
            // case where exactly one side's name is NULL. Rows where both names are NULL count as
            // equal and are left out. Only libraries whose LibraryKey exists in both tables take
            // part.
            int sameKeyDifferentName = SafeSqlCountInt(connection, @"
SELECT COUNT(*)
FROM impLibraries AS I
INNER JOIN tblLibraries AS L
    ON I.LibraryKey = L.LibraryKey
WHERE
       (I.LibraryName <> L.LibraryName)
    OR (I.LibraryName IS NULL AND L.LibraryName IS NOT NULL)
    OR (I.LibraryName IS NOT NULL AND L.LibraryName IS NULL)
");

            // Applies the same NULL handling as the name check, this time to LibraryPfad.
            int sameKeyDifferentPath = SafeSqlCountInt(connection, @"
SELECT COUNT(*)
FROM impLibraries AS I
INNER JOIN tblLibraries AS L
    ON I.LibraryKey = L.LibraryKey
WHERE
       (I.LibraryPfad <> L.LibraryPfad)
    OR (I.LibraryPfad IS NULL AND L.LibraryPfad IS NOT NULL)
    OR (I.LibraryPfad IS NOT NULL AND L.LibraryPfad IS NULL)
");

            report.AppendLine();
            report.AppendLine("E. LIBRARYKEY ALS STABILE IDENTITÄT");
            report.AppendLine(new string('-', 100));
            report.AppendLine($"Gleicher LibraryKey, anderer Name       : {sameKeyDifferentName}");
            report.AppendLine($"Gleicher LibraryKey, anderer Pfad       : {sameKeyDifferentPath}");
            report.AppendLine();

            // The listing combines the name and path conditions, so a library whose name and path
            // both differ appears only once.
            AppendQueryRows(report, connection, "LibraryKey gleich, Name/Pfad abweichend", @"
SELECT TOP 50
    I.LibraryKey,
    I.LibraryName AS ImportName,
    L.LibraryName AS ProduktivName,
    I.LibraryPfad AS ImportPfad,
    L.LibraryPfad AS ProduktivPfad,
    I.Laufwerk AS ImportLaufwerk,
    L.Laufwerk AS ProduktivLaufwerk
FROM impLibraries AS I
INNER JOIN tblLibraries AS L
    ON I.LibraryKey = L.LibraryKey
WHERE
       (I.LibraryName <> L.LibraryName)
    OR (I.LibraryName IS NULL AND L.LibraryName IS NOT NULL)
    OR (I.LibraryName IS NOT NULL AND L.LibraryName IS NULL)
    OR (I.LibraryPfad <> L.LibraryPfad)
    OR (I.LibraryPfad IS NULL AND L.LibraryPfad IS NOT NULL)
    OR (I.LibraryPfad IS NOT NULL AND L.LibraryPfad IS NULL)
ORDER BY
    I.LibraryKey
", 50);

            report.AppendLine();
            report.AppendLine("F. DUPLIKATE LIBRARY-NAMEN / MEHRFACHINSTALLATIONEN");
            report.AppendLine(new string('-', 100));

            // Groups with a count above 1 show names imported more than once. NULL names are
            // grouped together and appear here too if there are at least two of them.
            AppendQueryRows(report, connection, "Library-Namen mit mehreren Importeinträgen", @"
SELECT
    LibraryName,
    COUNT(*) AS Anzahl
FROM impLibraries
GROUP BY LibraryName
HAVING COUNT(*) > 1
ORDER BY
    COUNT(*) DESC,
    LibraryName
", 80);

            // Lists each row of a repeated name with its key, path and drive so multiple
            // installations can be told apart. Rows with a NULL name never satisfy IN and are left
            // out, even when the grouping above counts them.
            AppendQueryRows(report, connection, "Mehrfach vorkommende Library-Namen inklusive Pfade", @"
SELECT TOP 100
    I.LibraryName,
    I.LibraryKey,
    I.LibraryPfad,
    I.Laufwerk,
    I.AnzahlPatchesGesamt
FROM impLibraries AS I
WHERE
    I.LibraryName IN
    (
        SELECT LibraryName
        FROM impLibraries
        GROUP BY LibraryName
        HAVING COUNT(*) > 1
    )
ORDER BY
    I.LibraryName,
    I.LibraryPfad
", 100);

            report.AppendLine();
            report.AppendLine("G. KLASSIFIZIERUNG DER DIFFERENZ");
            report.AppendLine(new string('-', 100));
            // Rows without a patch can at most explain the whole difference. With a difference of
            // 500 and 320 such rows, 320 count as explained and 180 remain; with 100 and 320, the
            // figures are 100 and 0. A negative difference is carried into the explained figure
            // and leaves 0 remaining.
            int explainedByEmptyPatchRows = Math.Min(differenz, rawWithoutPatch);
            int remainingByCountOnly = Math.Max(0, differenz - explainedByEmptyPatchRows);
            report.AppendLine($"Durch 'kein Patch gefunden'/leere Patchzeilen potenziell erklärbar : {explainedByEmptyPatchRows}");
            report.AppendLine($"Rein mengenmäßig danach noch ungeklärt                         : {remainingByCountOnly}");
            report.AppendLine();
            // The patch verdict is OK only when the composite key sets match in both directions;
            // any one-sided key gives PRÜFBEDARF.
            if (rawUnmatchedCount == 0 && importUnmatchedCount == 0)
            {
                report.AppendLine("[OK] Der echte Patchbestand ist über PatchName + LibraryName + Dateiendung zwischen Rohscan und Import deckungsgleich.");
            }
            else
            {
                report.AppendLine("[PRÜFBEDARF] Zwischen Rohscan und Import existieren echte Patchpfad-Abweichungen.");
            }
            // Likewise, the library verdict needs both same-key mismatch counts to be 0.
            if (sameKeyDifferentName == 0 && sameKeyDifferentPath == 0)
            {
                report.AppendLine("[OK] LibraryKey-identische Datensätze sind zwischen Import und Produktion namens-/pfadstabil.");
            }
            else
            {
                report.AppendLine("[PRÜFBEDARF] Gleiche LibraryKeys tragen zwischen Import und Produktion unterschiedliche Namen oder Pfade.");
            }
            report.AppendLine();

            report.AppendLine("H. FREIGABEKRITERIUM FÜR DEN NEUEN SCANNER");
            report.AppendLine(new string('-', 100));
            // Section H is fixed text and queries nothing.
            report.AppendLine("Vor dem Kappen der bestehenden Datenbasis müssen folgende Punkte erfüllt sein:");
            report.AppendLine("1. Jede Rohscan→Import-Differenz ist technisch erklärbar.");
            report.AppendLine("2. Kein gültiger KONTAKT-Patch geht unbemerkt verloren.");
            report.AppendLine("3. Systempfade wie $RECYCLE.BIN und System Volume Information werden im Neu-Scanner gezielt ausgeschlossen.");
            report.AppendLine("4. Mehrfachinstallationen derselben Library werden bewusst erkannt und behandelt.");
            report.AppendLine("5. LibraryKey/PatchKey-Identität ist dokumentiert und reproduzierbar.");
            report.AppendLine("6. Alt- und Neuindex bestehen danach erneut TÜV + ASU + CORTEX-Vergleichstest.");

            // The report is written in one call, replacing any existing file; Encoding.UTF8 writes
            // a byte order mark first.
            File.WriteAllText(path, report.ToString(), Encoding.UTF8);
        }
    }
}
