/*
 * Builds seven plain-text diagnostic reports about the open database in one run folder obtained
 * from GetWorkshopRunFolder. One ODBC connection is opened and shared by every query. The schema's
 * table list drives the structure report and the existence checks, while fixed count queries and a
 * map of required columns feed the quality and compatibility reports. Their OK/FEHLER tallies also
 * feed the master summary and the closing message box. The report texts collect in StringBuilders
 * and reach disk only after all queries have run, and the last two reports receive the still-open
 * connection and their paths.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

namespace BrimeNex
{
    public partial class MainWindow
    {
        // F12: erstellt Master-, Struktur-, Datenqualitäts-, CORTEX-/TÜV-, Scanner-, Forensik- und Verlustbericht.
        // Alle Abfragen sind lesend; es wird keine Datenbank verändert.
        private void ExportDatabaseWorkshopDiagnostic()
        {
            // Starts empty and is set first inside the try, so the catch can tell whether a folder
            // path was obtained; an empty value leaves the folder line out of the error box.
            string folderPath = string.Empty;

            try
            {
                folderPath = GetWorkshopRunFolder();

                // The prefixes 00–06 make the seven reports sort in reading order in the folder;
                // the master text lists the same names further down, so renaming a file here means
                // changing that list too.
                string masterPath = Path.Combine(folderPath, "00_MASTER_TUEV_ASU.txt");
                string structurePath = Path.Combine(folderPath, "01_DATENBANK_STRUKTUR.txt");
                string qualityPath = Path.Combine(folderPath, "02_DATENQUALITAET_ASU.txt");
                string compatibilityPath = Path.Combine(folderPath, "03_CORTEX_KOMPATIBILITAET_TUEV.txt");
                string scannerPath = Path.Combine(folderPath, "04_SCANNER_PFLICHTENHEFT.txt");
                string forensicsPath = Path.Combine(folderPath, "05_IMPORT_FORENSIK.txt");
                string lossPath = Path.Combine(folderPath, "06_VERLUST_DIFFERENZANALYSE.txt");

                // There are only five builders because the forensics and loss reports are produced
                // by their own methods from the open connection at the end.
                StringBuilder masterSb = new StringBuilder();
                StringBuilder structureSb = new StringBuilder();
                StringBuilder qualitySb = new StringBuilder();
                StringBuilder compatibilitySb = new StringBuilder();
                StringBuilder scannerSb = new StringBuilder();

                masterSb.AppendLine("BrimeNex – WERKSTATT / TÜV + ASU");
                masterSb.AppendLine("MASTERPROTOKOLL");
                masterSb.AppendLine($"Erzeugt: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
                masterSb.AppendLine($"Version: {CortexLabVersion}");
                masterSb.AppendLine($"Aktive Datenbank: {DatabasePath}");
                masterSb.AppendLine(new string('=', 118));
                masterSb.AppendLine();
                masterSb.AppendLine("PRÜFPRINZIP");
                masterSb.AppendLine("• ausschließlich lesender Zugriff");
                masterSb.AppendLine("• keine INSERT/UPDATE/DELETE-Abfragen");
                masterSb.AppendLine("• keine Tabellenänderungen");
                masterSb.AppendLine("• Ziel: Scanner und neue Datenbasis exakt an CORTEX anpassen");
                masterSb.AppendLine();

                using OdbcConnection connection = new OdbcConnection(CreateConnectionString());
                // The using declaration keeps the connection open to the end of the try block, so
                // it still serves the two report builders at the end and is disposed before the
                // catch runs if an exception escapes.
                connection.Open();

                // The schema lists every object the driver reports; the filters below keep only
                // user tables.
                DataTable tablesSchema = connection.GetSchema("Tables");
                List<string> tableNames = new List<string>();

                foreach (DataRow row in tablesSchema.Rows)
                {
                    // A missing name becomes an empty string and is skipped just below.
                    string tableName = Convert.ToString(row["TABLE_NAME"])?.Trim() ?? string.Empty;
                    string tableType = Convert.ToString(row["TABLE_TYPE"])?.Trim() ?? string.Empty;

                    if (string.IsNullOrWhiteSpace(tableName))
                        continue;

                    // Names with this prefix are dropped even when their type contains TABLE, so
                    // catalog tables of this prefix never reach the reports.
                    if (tableName.StartsWith("MSys", StringComparison.OrdinalIgnoreCase))
                        continue;

                    // Contains rather than equality: any type whose text includes TABLE passes,
                    // while types such as VIEW are dropped.
                    if (!tableType.Contains("TABLE", StringComparison.OrdinalIgnoreCase))
                        continue;

                    tableNames.Add(tableName);
                }

                // Names differing only in letter case collapse to the first one met, then the list
                // is sorted with the default comparer; the compatibility section also uses this
                // list to decide whether a table exists.
                tableNames = tableNames
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .OrderBy(x => x)
                    .ToList();

                structureSb.AppendLine("BrimeNex – 01 DATENBANK-STRUKTUR");
                structureSb.AppendLine($"Datenbank: {DatabasePath}");
                structureSb.AppendLine(new string('=', 118));
                structureSb.AppendLine();
                structureSb.AppendLine($"Benutzertabellen gefunden: {tableNames.Count}");

                // Each table gets its column list, a row count and up to three sample rows.
                foreach (string tableName in tableNames)
                {
                    structureSb.AppendLine();
                    structureSb.AppendLine();
                    structureSb.AppendLine($"TABELLE: {tableName}");
                    structureSb.AppendLine(new string('-', 118));

                    // ODBC column restrictions are catalog, schema, table and column; only the
                    // table is fixed, so every column of this one table is returned.
                    DataTable columnsSchema = connection.GetSchema(
                        "Columns",
                        new string?[] { null, null, tableName, null });

                    List<string> columnNames = new List<string>();

                    foreach (DataRow columnRow in columnsSchema.Rows)
                    {
                        string columnName = Convert.ToString(columnRow["COLUMN_NAME"])?.Trim() ?? string.Empty;
                        // The schema table is checked for TYPE_NAME and NULLABLE before indexing,
                        // because reading a column the driver did not supply would throw and end
                        // the whole run; a missing one prints as blank.
                        string typeName = columnsSchema.Columns.Contains("TYPE_NAME")
                            ? Convert.ToString(columnRow["TYPE_NAME"])?.Trim() ?? string.Empty
                            : string.Empty;
                        string nullable = columnsSchema.Columns.Contains("NULLABLE")
                            ? Convert.ToString(columnRow["NULLABLE"])?.Trim() ?? string.Empty
                            : string.Empty;

                        // Blank column names still appear in the listing but stay out of
                        // columnNames, so they never reach the sample SELECT.
                        if (!string.IsNullOrWhiteSpace(columnName))
                            columnNames.Add(columnName);

                        structureSb.AppendLine($"  {columnName,-34} | Typ: {typeName,-18} | Nullable: {nullable}");
                    }

                    structureSb.AppendLine();
                    // The table name is bracketed so names with spaces work; the count is taken
                    // for every table, whether or not the sample query below succeeds.
                    structureSb.AppendLine("  DATENSÄTZE: " + ReadScalarAsText(connection, "SELECT COUNT(*) FROM [" + tableName + "]"));

                    // With no usable column names no sample query is built, and no sample section
                    // is printed for that table.
                    if (columnNames.Count > 0)
                    {
                        try
                        {
                            // Columns are listed by name from the schema rather than with *, so
                            // the sample shows them in the same order as the column list above.
                            string columnList = string.Join(", ", columnNames.Select(x => "[" + x + "]"));
                            string sampleSql = $"SELECT TOP 3 {columnList} FROM [{tableName}]";

                            using OdbcCommand sampleCommand = new OdbcCommand(sampleSql, connection);
                            using OdbcDataReader sampleReader = sampleCommand.ExecuteReader();

                            structureSb.AppendLine();
                            structureSb.AppendLine("  BEISPIELDATEN (max. 3 Zeilen):");

                            int sampleIndex = 0;

                            while (sampleReader.Read())
                            {
                                sampleIndex++;
                                structureSb.AppendLine($"    --- Beispiel {sampleIndex} ---");

                                for (int fieldIndex = 0; fieldIndex < sampleReader.FieldCount; fieldIndex++)
                                {
                                    string name = sampleReader.GetName(fieldIndex);
                                    // NULL cells print as <NULL> so they can be told apart from
                                    // empty strings, which print as nothing after the colon.
                                    string value = sampleReader.IsDBNull(fieldIndex)
                                        ? "<NULL>"
                                        : Convert.ToString(sampleReader.GetValue(fieldIndex)) ?? string.Empty;

                                    // Keeps one line per field: a 250-character value prints its
                                    // first 180 characters followed by " …".
                                    if (value.Length > 180)
                                        value = value.Substring(0, 180) + " …";

                                    structureSb.AppendLine($"    {name,-30}: {value}");
                                }
                            }

                            // sampleIndex counts the rows read, so zero after the loop means the
                            // query ran but the table has no rows.
                            if (sampleIndex == 0)
                                structureSb.AppendLine("    (Tabelle leer)");
                        }
                        catch (Exception sampleEx)
                        {
                            // A failing sample query adds only this line, so one unreadable table
                            // does not stop the structure report for the others.
                            structureSb.AppendLine("  Beispieldaten nicht lesbar: " + sampleEx.Message);
                        }
                    }
                }

                qualitySb.AppendLine("BrimeNex – 02 DATENQUALITÄT / ASU");
                qualitySb.AppendLine("Abgasuntersuchung für die aktuelle Datenbasis");
                qualitySb.AppendLine(new string('=', 118));
                qualitySb.AppendLine();

                (string Name, string Sql)[] qualityChecks =
                {
                    ("Libraries gesamt", "SELECT COUNT(*) FROM tblLibraries"),
                    ("Patches gesamt", "SELECT COUNT(*) FROM tblPatches"),
                    ("Attribute gesamt", "SELECT COUNT(*) FROM tblAttribute"),
                    ("Patch-Attribut-Zuordnungen", "SELECT COUNT(*) FROM tblPatchAttribute"),
                    ("Musikprofil-Gewichtungen", "SELECT COUNT(*) FROM tblMusikprofilGewichtung"),
                    ("Libraries ohne Namen", "SELECT COUNT(*) FROM tblLibraries WHERE LibraryName IS NULL OR Trim(LibraryName)=''"),
                    ("Patches ohne Namen", "SELECT COUNT(*) FROM tblPatches WHERE PatchName IS NULL OR Trim(PatchName)=''"),
                    ("Patches ohne gültige Library", "SELECT COUNT(*) FROM tblPatches AS P LEFT JOIN tblLibraries AS L ON P.LibraryID=L.LibraryID WHERE L.LibraryID IS NULL"),
                    ("PatchAttribute ohne gültigen Patch", "SELECT COUNT(*) FROM tblPatchAttribute AS PA LEFT JOIN tblPatches AS P ON PA.PatchID=P.PatchID WHERE P.PatchID IS NULL"),
                    ("PatchAttribute ohne gültiges Attribut", "SELECT COUNT(*) FROM tblPatchAttribute AS PA LEFT JOIN tblAttribute AS A ON PA.AttributID=A.AttributID WHERE A.AttributID IS NULL"),
                    ("Aktive Musikprofil-Gewichtungen", "SELECT COUNT(*) FROM tblMusikprofilGewichtung WHERE Aktiv=True"),
                };

                // Each check is one COUNT query printed as text under its label; the LEFT JOIN …
                // IS NULL checks count orphans, for example a tblPatches row whose LibraryID
                // matches no tblLibraries row.
                foreach (var check in qualityChecks)
                {
                    qualitySb.AppendLine($"{check.Name,-42}: {ReadScalarAsText(connection, check.Sql)}");
                }

                qualitySb.AppendLine();
                qualitySb.AppendLine("ATTRIBUTE NACH KATEGORIE");
                qualitySb.AppendLine(new string('-', 80));

                // The grouped query has its own catch, so a missing tblAttribute or Kategorie
                // column yields one "Nicht ermittelbar" line instead of ending the run.
                try
                {
                    using OdbcCommand categoriesCommand = new OdbcCommand(
                        "SELECT Kategorie, COUNT(*) AS Anzahl FROM tblAttribute GROUP BY Kategorie ORDER BY Kategorie",
                        connection);
                    using OdbcDataReader categoriesReader = categoriesCommand.ExecuteReader();

                    while (categoriesReader.Read())
                    {
                        qualitySb.AppendLine($"{Convert.ToString(categoriesReader["Kategorie"]),-34}: {Convert.ToString(categoriesReader["Anzahl"])}");
                    }
                }
                catch (Exception catEx)
                {
                    qualitySb.AppendLine("Nicht ermittelbar: " + catEx.Message);
                }

                compatibilitySb.AppendLine("BrimeNex – 03 CORTEX-KOMPATIBILITÄT / TÜV");
                compatibilitySb.AppendLine("Pflichtstruktur für die aktuell funktionierende Engine");
                compatibilitySb.AppendLine(new string('=', 118));
                compatibilitySb.AppendLine();

                // Keys compare case-insensitively; the five tables list 15 mandatory columns in
                // all.
                Dictionary<string, string[]> requiredColumnsByTable = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
                {
                    ["tblLibraries"] = new[] { "LibraryID", "LibraryName" },
                    ["tblPatches"] = new[] { "PatchID", "PatchName", "LibraryID" },
                    ["tblAttribute"] = new[] { "AttributID", "Kategorie", "AttributeName" },
                    ["tblPatchAttribute"] = new[] { "PatchID", "AttributID" },
                    ["tblMusikprofilGewichtung"] = new[] { "Musiktyp", "Kategorie", "AttributeName", "Gewicht", "Aktiv" }
                };

                // A present column adds one OK and a missing one one FEHLER, but a missing table
                // counts a single FEHLER however many columns it requires. A complete database
                // therefore ends at 15 columns plus the join, 16 OK / 0 FEHLER.
                int passCount = 0;
                int failCount = 0;

                foreach (var requirement in requiredColumnsByTable)
                {
                    // Existence comes from the filtered list above, so a table removed by the
                    // prefix or type filter counts as missing here.
                    bool tableExists = tableNames.Contains(requirement.Key, StringComparer.OrdinalIgnoreCase);
                    compatibilitySb.AppendLine();
                    compatibilitySb.AppendLine($"[{(tableExists ? "OK" : "FEHLER")}] TABELLE {requirement.Key}");

                    if (!tableExists)
                    {
                        failCount++;
                        continue;
                    }

                    HashSet<string> columns = GetTableColumns(connection, requirement.Key);

                    foreach (string columnName in requirement.Value)
                    {
                        bool exists = columns.Contains(columnName);
                        compatibilitySb.AppendLine($"    [{(exists ? "OK" : "FEHLER")}] {columnName}");
                        if (exists) passCount++;
                        else failCount++;
                    }
                }

                compatibilitySb.AppendLine();
                compatibilitySb.AppendLine();
                compatibilitySb.AppendLine("CORTEX JOIN-SMOKETEST");
                compatibilitySb.AppendLine(new string('-', 80));

                // TOP 1 is enough, since one row proves that all three joins resolve on the live
                // data; the parentheses pair each INNER JOIN with the result of the previous one.
                string joinSql = @"
SELECT TOP 1
    P.PatchID,
    P.PatchName,
    L.LibraryID,
    L.LibraryName,
    A.Kategorie,
    A.AttributeName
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
        ON PA.AttributID = A.AttributID;
";

                try
                {
                    using OdbcCommand joinCommand = new OdbcCommand(joinSql, connection);
                    using OdbcDataReader joinReader = joinCommand.ExecuteReader();

                    // There are three outcomes: a row adds one OK, an empty result only adds a
                    // warning line and changes neither tally, and an exception adds one FEHLER.
                    if (joinReader.Read())
                    {
                        compatibilitySb.AppendLine("[OK] Kernbeziehungen Libraries → Patches → Attribute sind abfragbar.");
                        passCount++;
                    }
                    else
                    {
                        compatibilitySb.AppendLine("[WARNUNG] Join ist technisch gültig, liefert aber keine Zeile.");
                    }
                }
                catch (Exception joinEx)
                {
                    compatibilitySb.AppendLine("[FEHLER] Kern-Join nicht ausführbar: " + joinEx.Message);
                    failCount++;
                }

                compatibilitySb.AppendLine();
                compatibilitySb.AppendLine($"TÜV-Ergebnis: {passCount} OK / {failCount} FEHLER");

                // The scanner requirements are fixed text and do not depend on the database
                // contents.
                scannerSb.AppendLine("BrimeNex – 04 SCANNER-PFLICHTENHEFT");
                scannerSb.AppendLine("Aus der heute funktionierenden CORTEX-Datenbasis abgeleitet");
                scannerSb.AppendLine(new string('=', 118));
                scannerSb.AppendLine();
                scannerSb.AppendLine("A. ZWINGENDE IDENTITÄTEN");
                scannerSb.AppendLine("1. Jede Library benötigt eine stabile LibraryID und LibraryName.");
                scannerSb.AppendLine("2. Jeder Patch benötigt PatchID, PatchName und LibraryID.");
                scannerSb.AppendLine("3. Attribute benötigen AttributID, Kategorie und AttributeName.");
                scannerSb.AppendLine("4. Patch ↔ Attribut muss über tblPatchAttribute eindeutig verknüpft werden.");
                scannerSb.AppendLine();
                scannerSb.AppendLine("B. CORTEX-RELEVANTE MUSIKINFORMATION");
                scannerSb.AppendLine("Der Scanner muss – soweit technisch erkennbar – Material für folgende Kategorien erzeugen:");
                scannerSb.AppendLine("• Instrumentengruppe");
                scannerSb.AppendLine("• Instrument");
                scannerSb.AppendLine("• Funktion / Rolle");
                scannerSb.AppendLine("• Artikulation");
                scannerSb.AppendLine("• weitere in tblAttribute vorhandene CORTEX-Kategorien");
                scannerSb.AppendLine();
                scannerSb.AppendLine("C. SICHERHEITSARCHITEKTUR");
                scannerSb.AppendLine("1. Benutzer definiert explizit alle KONTAKT-Library-Speicherorte.");
                scannerSb.AppendLine("2. Scanner baut einen NEUEN temporären Index / eine neue Datenbank.");
                scannerSb.AppendLine("3. Aktive Datenbank bleibt während des kompletten Scans unangetastet.");
                scannerSb.AppendLine("4. TÜV + ASU laufen gegen den neuen Index.");
                scannerSb.AppendLine("5. Aktivierung erst nach bestandener Validierung.");
                scannerSb.AppendLine("6. Alter Index bleibt bis zur erfolgreichen Umschaltung als Rückfallbasis erhalten.");
                scannerSb.AppendLine();
                scannerSb.AppendLine("D. ABNAHMEKRITERIEN");
                scannerSb.AppendLine("• alle CORTEX-Pflichttabellen vorhanden");
                scannerSb.AppendLine("• alle Pflichtfelder vorhanden");
                scannerSb.AppendLine("• keine verwaisten Patch-/Attribut-Beziehungen");
                scannerSb.AppendLine("• Library- und Patchnamen nicht leer");
                scannerSb.AppendLine("• Kern-Join ausführbar");
                scannerSb.AppendLine("• mindestens ein gültiger CORTEX-Testlauf mit dem neuen Index");
                scannerSb.AppendLine("• erst danach: NEUE DATENBASIS AKTIVIEREN");

                masterSb.AppendLine("ERZEUGTE PRÜFBERICHTE");
                masterSb.AppendLine("01_DATENBANK_STRUKTUR.txt");
                masterSb.AppendLine("02_DATENQUALITAET_ASU.txt");
                masterSb.AppendLine("03_CORTEX_KOMPATIBILITAET_TUEV.txt");
                masterSb.AppendLine("04_SCANNER_PFLICHTENHEFT.txt");
                masterSb.AppendLine("05_IMPORT_FORENSIK.txt");
                masterSb.AppendLine("06_VERLUST_DIFFERENZANALYSE.txt");
                masterSb.AppendLine();
                masterSb.AppendLine("TÜV-KURZSTATUS");
                masterSb.AppendLine($"Pflicht-/Smokechecks: {passCount} OK / {failCount} FEHLER");
                masterSb.AppendLine();
                // The overall status depends on failCount alone, so warnings such as an empty join
                // result do not stop "BESTANDEN".
                masterSb.AppendLine(failCount == 0
                    ? "GESAMTSTATUS: TÜV STRUKTURELL BESTANDEN"
                    : "GESAMTSTATUS: PRÜFBEDARF – mindestens ein Struktur-/Kompatibilitätsfehler erkannt");
                masterSb.AppendLine();
                masterSb.AppendLine("NÄCHSTE WERKSTATTSTUFE");
                masterSb.AppendLine("Die Reports dienen als Referenz für Setup, Vollscan, temporären Neuindex und Alt/Neu-CORTEX-Vergleich.");

                // The report files are written only here, after every query. An exception earlier
                // in the try leaves none of these five files from this run, and the catch still
                // names the folder if its path was obtained. UTF-8 is passed explicitly for the
                // umlauts and arrows in the texts.
                File.WriteAllText(masterPath, masterSb.ToString(), Encoding.UTF8);
                File.WriteAllText(structurePath, structureSb.ToString(), Encoding.UTF8);
                File.WriteAllText(qualityPath, qualitySb.ToString(), Encoding.UTF8);
                File.WriteAllText(compatibilityPath, compatibilitySb.ToString(), Encoding.UTF8);
                File.WriteAllText(scannerPath, scannerSb.ToString(), Encoding.UTF8);
                // Both builders get the still-open connection and their own path. They run after
                // the five files above are written, so if they throw, those files stay on disk but
                // the error box replaces the success box.
                BuildImportForensicsReport(connection, forensicsPath);
                BuildLossAndDifferenceReport(connection, lossPath);

                // The icon follows the tally: Information when there are zero FEHLER, Warning
                // otherwise. The figure of seven reports is fixed text.
                MessageBox.Show(
                    "BrimeNex – TÜV + ASU ABGESCHLOSSEN\n\n" +
                    "Prüfberichte erzeugt: 7\n" +
                    $"TÜV: {passCount} OK / {failCount} FEHLER\n\n" +
                    "Es wurde NICHTS an der aktiven Datenbank verändert.\n\n" +
                    "Werkstattordner:\n" + folderPath,
                    "BrimeNex – Werkstatt / TÜV + ASU",
                    MessageBoxButton.OK,
                    failCount == 0 ? MessageBoxImage.Information : MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                // The crash trace gets the full exception with its stack trace, while the box
                // shows only the message.
                WriteCrashTrace("F12 TÜV/ASU-Werkstatt FEHLER: " + ex);
                MessageBox.Show(
                    "Die TÜV-/ASU-Werkstatt konnte nicht vollständig abgeschlossen werden.\n\n" +
                    ex.Message +
                    "\n\nEs wurde nichts an der aktiven Datenbank verändert." +
                    (string.IsNullOrWhiteSpace(folderPath) ? string.Empty : "\n\nWerkstattordner:\n" + folderPath),
                    "BrimeNex – Werkstatt / TÜV + ASU",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }
    }
}
