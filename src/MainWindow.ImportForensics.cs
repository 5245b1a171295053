/*
 * Builds a read-only forensic text report and writes it to the given path. The report covers the
 * raw scan table, the two import tables, the production library, patch and attribute tables, and
 * the keyword rules, all reached through one ODBC connection. Sections A to H are appended in
 * fixed order to one StringBuilder: scalar counts go through SafeSqlCount, grouped and sample
 * listings go through AppendQueryRows, and the last two sections are fixed text. The method itself
 * neither opens nor closes the connection, and the file is written only once, after every query
 * has run.
 */
using System;
using System.Data.Odbc;
using System.IO;
using System.Text;

namespace BrimeNex
{
    public partial class MainWindow
    {
        private void BuildImportForensicsReport(OdbcConnection connection, string path)
        {
            var report = new StringBuilder();
            report.AppendLine("BrimeNex – 05 IMPORT-FORENSIK");
            report.AppendLine("Rohscan → Import → Produktion → Klassifizierung → CORTEX");
            report.AppendLine($"Erzeugt: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
            report.AppendLine(new string('=', 118));
            report.AppendLine();
            report.AppendLine("SICHERHEIT");
            report.AppendLine("Dieser Bericht arbeitet ausschließlich LESEND.");
            report.AppendLine("Keine INSERT-, UPDATE-, DELETE- oder DDL-Anweisungen.");
            report.AppendLine();

            report.AppendLine("A. BESTAND / STUFENVERGLEICH");
            report.AppendLine(new string('-', 100));
            // Each pair is a report label plus a single-value COUNT query, so adding a stage count
            // needs only one more entry in this array.
            foreach ((string Label, string Sql) in new[]
            {
                ("Rohdaten Soundwerk_Libraries_und_Patches", "SELECT COUNT(*) FROM Soundwerk_Libraries_und_Patches"),
                ("Import Libraries impLibraries", "SELECT COUNT(*) FROM impLibraries"),
                ("Import Patches impPatches", "SELECT COUNT(*) FROM impPatches"),
                ("Produktive Libraries tblLibraries", "SELECT COUNT(*) FROM tblLibraries"),
                ("Produktive Patches tblPatches", "SELECT COUNT(*) FROM tblPatches"),
                ("Patch-Attribut-Zuordnungen tblPatchAttribute", "SELECT COUNT(*) FROM tblPatchAttribute"),
                ("Schlüsselwortregeln tblSchluesselwoerter", "SELECT COUNT(*) FROM tblSchluesselwoerter")
            })
            {
                // The label is left-aligned and padded to 52 characters so all counts line up in
                // one column; SafeSqlCount returns the count as text.
                report.AppendLine($"{Label,-52}: {SafeSqlCount(connection, Sql)}");
            }
            report.AppendLine();

            report.AppendLine("B. SCHLÜSSEL-INTEGRITÄT / DUPLIKATE");
            report.AppendLine(new string('-', 100));
            // Whitespace-only keys count as missing because of the Trim(...)='' test. The
            // duplicate queries count distinct keys that occur more than once, not rows, so a key
            // present three times adds 1. NULL keys form one group, so two NULL keys also count as
            // a duplicate. The orphan query also counts a patch whose LibraryKey is NULL, since
            // NULL never matches in the join.
            foreach ((string Label, string Sql) in new[]
            {
                ("impLibraries ohne LibraryKey", "SELECT COUNT(*) FROM impLibraries WHERE LibraryKey IS NULL OR Trim(LibraryKey)=''"),
                ("impPatches ohne PatchKey", "SELECT COUNT(*) FROM impPatches WHERE PatchKey IS NULL OR Trim(PatchKey)=''"),
                ("impPatches ohne LibraryKey", "SELECT COUNT(*) FROM impPatches WHERE LibraryKey IS NULL OR Trim(LibraryKey)=''"),
                ("Doppelte LibraryKeys in impLibraries", "SELECT COUNT(*) FROM (SELECT LibraryKey FROM impLibraries GROUP BY LibraryKey HAVING COUNT(*)>1)"),
                ("Doppelte PatchKeys in impPatches", "SELECT COUNT(*) FROM (SELECT PatchKey FROM impPatches GROUP BY PatchKey HAVING COUNT(*)>1)"),
                ("impPatches ohne passenden impLibrary-Key", "SELECT COUNT(*) FROM impPatches AS P LEFT JOIN impLibraries AS L ON P.LibraryKey=L.LibraryKey WHERE L.LibraryKey IS NULL")
            })
            {
                report.AppendLine($"{Label,-52}: {SafeSqlCount(connection, Sql)}");
            }
            report.AppendLine();

            report.AppendLine("C. DATEITYPEN / PATCHTYPEN");
            report.AppendLine(new string('-', 100));
            // Each listing groups one column of an import table and sorts by frequency, so the
            // most common values come first; NULL values appear as their own group.
            AppendQueryRows(report, connection, "Dateiendungen in impPatches",
                "SELECT Dateiendung, COUNT(*) AS Anzahl FROM impPatches GROUP BY Dateiendung ORDER BY COUNT(*) DESC", 40);
            AppendQueryRows(report, connection, "Patchtypen in impPatches",
                "SELECT PatchTyp, COUNT(*) AS Anzahl FROM impPatches GROUP BY PatchTyp ORDER BY COUNT(*) DESC", 40);
            AppendQueryRows(report, connection, "Erkennungsstatus in impLibraries",
                "SELECT Erkennungsstatus, COUNT(*) AS Anzahl FROM impLibraries GROUP BY Erkennungsstatus ORDER BY COUNT(*) DESC", 40);
            report.AppendLine();

            report.AppendLine("D. ROHSCAN → IMPORT: VERLUST-/FILTERFORENSIK");
            report.AppendLine(new string('-', 100));
            // Both counts are taken as text again, and the difference below is a plain count
            // difference that says nothing about which rows differ.
            string rawCountText = SafeSqlCount(connection, "SELECT COUNT(*) FROM Soundwerk_Libraries_und_Patches");
            string importCountText = SafeSqlCount(connection, "SELECT COUNT(*) FROM impPatches");
            // A count text that doesn't parse as an integer is treated as 0, so a raw "1200" with
            // an unparsable import count prints 1200. A negative result means the import holds
            // more rows than the raw scan.
            report.AppendLine($"Rohscan minus impPatches (reine Mengen-Differenz): {(int.TryParse(rawCountText, out int rawCount) ? rawCount : 0) - (int.TryParse(importCountText, out int importCount) ? importCount : 0)}");
            // The patterns match library names that contain RECYCLE or System Volume, or that
            // begin with a dot or a dollar sign; only the library name column is tested here, not
            // the path.
            AppendQueryRows(report, connection, "Verdächtige Rohscan-Pfade / Systembereiche",
                "SELECT TOP 50 * FROM Soundwerk_Libraries_und_Patches WHERE LibraryName LIKE '%RECYCLE%' OR LibraryName LIKE '%System Volume%' OR LibraryName LIKE '.%' OR LibraryName LIKE '$%'", 50);
            report.AppendLine();

            report.AppendLine("E. IMPORT → PRODUKTION: NAMENS-/MENGENABGLEICH");
            report.AppendLine(new string('-', 100));
            // These four comparisons match on names, not keys. Only rows with no same-named
            // partner pass the IS NULL filter, so duplicate names on the other side don't inflate
            // the counts. Two different libraries that share a name still count as matched.
            report.AppendLine("impLibraries ohne gleichnamigen Eintrag in tblLibraries: " + SafeSqlCount(connection, "SELECT COUNT(*) FROM impLibraries AS I LEFT JOIN tblLibraries AS L ON I.LibraryName=L.LibraryName WHERE L.LibraryID IS NULL"));
            report.AppendLine("tblLibraries ohne gleichnamigen Eintrag in impLibraries: " + SafeSqlCount(connection, "SELECT COUNT(*) FROM tblLibraries AS L LEFT JOIN impLibraries AS I ON L.LibraryName=I.LibraryName WHERE I.LibraryKey IS NULL"));
            report.AppendLine("impPatches ohne gleichnamigen produktiven Patch: " + SafeSqlCount(connection, "SELECT COUNT(*) FROM impPatches AS I LEFT JOIN tblPatches AS P ON I.PatchName=P.PatchName WHERE P.PatchID IS NULL"));
            report.AppendLine("tblPatches ohne gleichnamigen Import-Patch: " + SafeSqlCount(connection, "SELECT COUNT(*) FROM tblPatches AS P LEFT JOIN impPatches AS I ON P.PatchName=I.PatchName WHERE I.PatchKey IS NULL"));
            AppendQueryRows(report, connection, "Beispiele impLibraries",
                "SELECT TOP 20 LibraryKey, LibraryName, LibraryPfad, Laufwerk, HatNICNT, AnzahlPatchesGesamt, Erkennungsstatus FROM impLibraries ORDER BY LibraryName", 20);
            AppendQueryRows(report, connection, "Beispiele impPatches",
                "SELECT TOP 20 PatchKey, LibraryKey, PatchName, PatchTyp, PatchDateiname, RelativerPfad, Dateiendung FROM impPatches ORDER BY PatchName", 20);
            report.AppendLine();

            report.AppendLine("F. KLASSIFIZIERUNG / CORTEX-ÜBERGABE");
            report.AppendLine(new string('-', 100));
            // EXISTS counts each patch once however many attributes it has, and the NOT EXISTS
            // query counts the rest, so the two figures together equal the tblPatches count when
            // both queries succeed.
            report.AppendLine("Produktive Patches mit mindestens einem Attribut: " + SafeSqlCount(connection, "SELECT COUNT(*) FROM tblPatches AS P WHERE EXISTS (SELECT * FROM tblPatchAttribute AS PA WHERE PA.PatchID=P.PatchID)"));
            report.AppendLine("Produktive Patches ohne Attribut: " + SafeSqlCount(connection, "SELECT COUNT(*) FROM tblPatches AS P WHERE NOT EXISTS (SELECT * FROM tblPatchAttribute AS PA WHERE PA.PatchID=P.PatchID)"));
            AppendQueryRows(report, connection, "Attribute nach Kategorie",
                "SELECT Kategorie, COUNT(*) AS Anzahl FROM tblAttribute GROUP BY Kategorie ORDER BY Kategorie", 40);
            // The rule sample is sorted by Prioritaet descending, so the highest-priority rules
            // are listed first.
            AppendQueryRows(report, connection, "Schlüsselwortregeln – Stichprobe",
                "SELECT TOP 40 * FROM tblSchluesselwoerter ORDER BY Prioritaet DESC", 40);
            report.AppendLine();

            report.AppendLine("G. FORENSIK-FRAGEN FÜR DEN NEUEN SCANNER");
            report.AppendLine(new string('-', 100));
            // Sections G and H are fixed text and query nothing.
            report.AppendLine("1. Wie werden LibraryKey und PatchKey exakt gebildet?");
            report.AppendLine("2. Welche Rohfunde werden zwischen Rohscan und impPatches bewusst verworfen?");
            report.AppendLine("3. Welche Dateiendungen und Patchtypen gelten als produktiv?");
            report.AppendLine("4. Wie wird eine gefundene Library stabil identifiziert, wenn Laufwerksbuchstaben wechseln?");
            report.AppendLine("5. Welche Klassifikation entsteht automatisch aus Patchnamen/Schlüsselwörtern?");
            report.AppendLine("6. Welche Attribute können nicht aus dem Dateisystem erkannt werden und benötigen Regelwerk/Heuristik?");
            report.AppendLine("7. Welche Tabellen gehören zum Scanner, welche ausschließlich zur CORTEX-Engine?");
            report.AppendLine("8. Welche Prüfsummen/Kennzahlen müssen Alt- und Neuindex vor Aktivierung erfüllen?");
            report.AppendLine();
            report.AppendLine("H. FREIGABEREGEL");
            report.AppendLine(new string('-', 100));
            report.AppendLine("KEINE aktive Datenbasis ersetzen, solange diese Forensikfragen nicht beantwortet sind.");
            report.AppendLine("Der spätere Scanner schreibt ausschließlich in einen separaten Neuindex.");
            report.AppendLine("Aktivierung erst nach TÜV + ASU + CORTEX-Vergleichstest.");

            // The whole report is written in one call, replacing any existing file; Encoding.UTF8
            // writes a byte order mark before the text.
            File.WriteAllText(path, report.ToString(), Encoding.UTF8);
        }
    }
}
