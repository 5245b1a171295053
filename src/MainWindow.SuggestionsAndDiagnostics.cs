/*
 * Builds German composition advice from the current style selections and exports read-only
 * diagnostics from the music-profile and patch tables over ODBC. The three suggestion builders
 * only read the _ausgewaehlte… selection fields and return plain strings. TryGenreTestPreflight
 * temporarily overwrites those same fields with a fixed test profile, runs the recommendation
 * engine once, and restores every field in a finally block. The static helpers take an open
 * OdbcConnection from their caller and write results into a shared StringBuilder. Some helpers
 * turn query failures into report text, while the two unmatched-patch samplers let exceptions
 * reach the caller. ExportMusicProfileWeightingDiagnostic opens its own connection and writes a
 * desktop file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Windows;
using Microsoft.Win32;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using ComboBox = System.Windows.Controls.ComboBox;
using Controls = System.Windows.Controls;

namespace BrimeNex
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Returns one to four sentences joined by single spaces. The music-type chain always
        /// contributes exactly one sentence, and its final else covers empty, null or unknown
        /// types. Effect, size and density each add at most one more. Example: music "drama",
        /// effect "Heroisch", size "Intim" and density "Offen" yield four sentences, while all-null
        /// selections yield only the default sentence.
        /// </summary>
        private string CreateInstrumentationSuggestion()
        {
            // Null selections become empty strings and outer spaces are removed, so the
            // comparisons below never throw and " Drama " still matches.
            var music = (_ausgewaehlteMusikrichtung ?? string.Empty).Trim();
            var effect = (_ausgewaehlteWirkung ?? string.Empty).Trim();
            var size = (_ausgewaehlteGroesse ?? string.Empty).Trim();
            var density = (_ausgewaehlteDichte ?? string.Empty).Trim();

            var suggestions = new List<string>();

            // Music types are compared as whole values ignoring case, so "drama" matches but
            // "Drama Noir" falls through to the default sentence.
            if (music.Equals("Drama", StringComparison.OrdinalIgnoreCase))
            {
                suggestions.Add("Warme Streicher und solistische Farben bilden den emotionalen Kern; Holzbläser und zurückhaltendes Blech erweitern erst an dramaturgisch wichtigen Punkten.");
            }
            else if (music.Equals("Historisch", StringComparison.OrdinalIgnoreCase))
            {
                suggestions.Add("Streicher, Hörner und charaktervolle Holzbläser tragen die historische Grundfarbe; Blech und große Percussion werden gezielt für Würde, Konflikt und Größe eingesetzt.");
            }
            else if (music.Equals("Mystery", StringComparison.OrdinalIgnoreCase))
            {
                suggestions.Add("Tiefe Streicher, reduzierte Holzfarben, Drones und kontrollierte Texturen bilden die Spannungsbasis; Blech bleibt zunächst eher Schatten als Hauptdarsteller.");
            }
            else if (music.Equals("Documentary", StringComparison.OrdinalIgnoreCase))
            {
                suggestions.Add("Transparente Streicher, Klavier/Harfe und ausgewählte Holzfarben halten Raum für Bild und Sprache; große Orchesterfarben werden nur an erzählerischen Wendepunkten geöffnet.");
            }
            else if (music.Equals("Fantasy", StringComparison.OrdinalIgnoreCase))
            {
                suggestions.Add("Breite Streicher, Hörner, Holzbläser und farbige Soloinstrumente schaffen die Welt; Chor, Harfe und großes Blech erweitern sie für Magie, Mythos und Höhepunkte.");
            }
            else
            {
                suggestions.Add("Tiefe Streicher und rhythmische Mittelstimmen liefern das Fundament; Hörner, tiefes Blech und orchestrale Percussion übernehmen Kraft, Richtung und große Akzente.");
            }

            // Effect uses substring tests, not equality, so "Bedrohlich" matches "Bedroh" and
            // "Heroisch" matches "Hero". The first matching branch wins: a value containing both
            // "Düster" and "Magisch" only gets the dark sentence.
            if (effect.Contains("Bedroh", StringComparison.OrdinalIgnoreCase) || effect.Contains("Düster", StringComparison.OrdinalIgnoreCase))
            {
                suggestions.Add("Die dunkle Wirkung sollte aus tiefen Registern, kontrollierten Dissonanzen und zurückgehaltenen Höhen entstehen – nicht aus permanent maximaler Lautstärke.");
            }
            else if (effect.Contains("Emotional", StringComparison.OrdinalIgnoreCase) || effect.Contains("Magisch", StringComparison.OrdinalIgnoreCase))
            {
                suggestions.Add("Für die gewünschte Wirkung sollten klare melodische Stimmen genügend Raum erhalten; Begleitlayer bleiben weich und unterstützen statt zu konkurrieren.");
            }
            else if (effect.Contains("Hero", StringComparison.OrdinalIgnoreCase) ||
                     effect.Contains("Triumph", StringComparison.OrdinalIgnoreCase) ||
                     effect.Contains("Erhaben", StringComparison.OrdinalIgnoreCase))
            {
                suggestions.Add("Hörner und obere Streicher dürfen die musikalische Aussage tragen; Trompeten und großes Blech werden für Öffnung und Höhepunkt reserviert.");
            }

            // Size needs an exact case-insensitive match; any other value adds no sentence.
            if (size.Equals("Monumental", StringComparison.OrdinalIgnoreCase))
            {
                suggestions.Add("Monumentale Größe entsteht durch gestaffelte Register und Layer: Chor, Low Brass und große Percussion ergänzen das Orchester, ohne alle Ebenen permanent gleichzeitig auszureizen.");
            }
            else if (size.Equals("Intim", StringComparison.OrdinalIgnoreCase))
            {
                suggestions.Add("Die Besetzung bewusst klein halten: wenige charakteristische Stimmen, solistische Farben und viel Luft zwischen den Registern.");
            }
            else if (size.Equals("Groß", StringComparison.OrdinalIgnoreCase))
            {
                suggestions.Add("Ein volles Orchester ist sinnvoll, aber mit klar getrennten Aufgaben für Fundament, Bewegung, Thema, Farbe und Akzent.");
            }

            // Only "Offen" and "Extrem dicht" add a sentence here; "Dicht" adds nothing, although
            // the articulation builder reacts to it.
            if (density.Equals("Offen", StringComparison.OrdinalIgnoreCase))
            {
                suggestions.Add("Nur wenige Rollen gleichzeitig aktivieren und zwischen den Instrumentengruppen bewusst Raum lassen.");
            }
            else if (density.Equals("Extrem dicht", StringComparison.OrdinalIgnoreCase))
            {
                suggestions.Add("Bei maximaler Dichte die Register strikt staffeln und Doppelungen funktional begrenzen, damit Wucht nicht in Unschärfe kippt.");
            }

            // The list always holds the music-type sentence, so the result is never empty.
            return string.Join(" ", suggestions);
        }

        /// <summary>
        /// Returns one to three sentences. Movement always adds one, and an empty or unknown
        /// movement gets the Spiccato/Staccato default. Tempo adds one only for Langsam, Schnell or
        /// Sehr schnell. Density adds one for Dicht or Extrem dicht. Example: movement
        /// "Pulsierend", tempo "Moderat" and density "Dicht" give two sentences.
        /// </summary>
        private string CreateArticulationSuggestion()
        {
            var suggestions = new List<string>();

            var movement = (_ausgewaehlteBewegung ?? string.Empty).Trim();
            var tempo = (_ausgewaehltesTempo ?? string.Empty).Trim();
            var density = (_ausgewaehlteDichte ?? string.Empty).Trim();

            if (movement.Equals("Fließend", StringComparison.OrdinalIgnoreCase))
            {
                suggestions.Add("Legato, expressive Longs, dynamische Swells und weiche Übergänge bilden die Hauptsprache.");
            }
            else if (movement.Equals("Wuchtig", StringComparison.OrdinalIgnoreCase))
            {
                suggestions.Add("Marcato, Sforzato, schwere Staccati, Brass-Blasts und klar gesetzte Ensemble-Hits liefern die Hauptimpulse.");
            }
            else if (movement.Equals("Statisch / bedrohlich", StringComparison.OrdinalIgnoreCase))
            {
                suggestions.Add("Drones, Tremolo, Sul ponticello, tiefe Sustains, Cluster und langsam wandernde Texturen tragen die Spannung.");
            }
            else if (movement.Equals("Pulsierend", StringComparison.OrdinalIgnoreCase))
            {
                suggestions.Add("Kurze wiederkehrende Artikulationen, dezente Ostinati und kontrollierte Pulse erzeugen innere Bewegung.");
            }
            else if (movement.Equals("Rhythmisch", StringComparison.OrdinalIgnoreCase))
            {
                suggestions.Add("Staccato, Spiccato und präzise Marcato-Figuren sollten klar ineinandergreifen und rhythmische Rollen trennen.");
            }
            else
            {
                suggestions.Add("Spiccato und Staccato treiben die Streicher, während Marcato-Blech und kurze Percussion-Akzente die größeren Impulse markieren.");
            }

            // "Moderat" and every other tempo add no sentence.
            if (tempo.Equals("Langsam", StringComparison.OrdinalIgnoreCase))
            {
                suggestions.Add("Im langsamen Tempo funktionieren längere Notenwerte, Crescendi und hörbare Artikulationswechsel besser als dauernde Kurznoten.");
            }
            else if (tempo.Equals("Schnell", StringComparison.OrdinalIgnoreCase) ||
                     tempo.Equals("Sehr schnell", StringComparison.OrdinalIgnoreCase))
            {
                suggestions.Add("Bei höherem Tempo Artikulationen kürzer und präziser halten; lange Layer nur als Fundament einsetzen, damit die rhythmische Kontur erhalten bleibt.");
            }

            if (density.Equals("Dicht", StringComparison.OrdinalIgnoreCase) ||
                density.Equals("Extrem dicht", StringComparison.OrdinalIgnoreCase))
            {
                suggestions.Add("Nicht jede Gruppe benötigt dieselbe Artikulation: Kontraste zwischen kurzen Bewegungsstimmen und langen tragenden Ebenen erhalten die Lesbarkeit.");
            }

            return string.Join(" ", suggestions);
        }

        private string CreateStructureSuggestion()
        {
            var movement = (_ausgewaehlteBewegung ?? string.Empty).Trim();
            var density = (_ausgewaehlteDichte ?? string.Empty).Trim();
            var effect = (_ausgewaehlteWirkung ?? string.Empty).Trim();

            // Only an exact "Offen" gives the open intro; every other density, including empty,
            // gets KERN ETABLIEREN.
            var intro = density.Equals("Offen", StringComparison.OrdinalIgnoreCase)
                ? "1. OFFENER EINSTIEG – eine prägnante Kernfarbe etabliert Raum und Charakter."
                : "1. KERN ETABLIEREN – Fundament und zentrale Klangfarbe klar definieren.";

            // The static case is tested first, then Fließend. Every other movement, such as
            // Rhythmisch, Wuchtig or empty, falls through to BEWEGUNG AKTIVIEREN.
            var development = movement.Equals("Statisch / bedrohlich", StringComparison.OrdinalIgnoreCase)
                ? "2. SPANNUNG HALTEN – Texturen und Register langsam verändern, ohne den Druck früh aufzulösen."
                : movement.Equals("Fließend", StringComparison.OrdinalIgnoreCase)
                    ? "2. ENTWICKLUNG – Stimmen organisch hinzufügen und Bögen miteinander verzahnen."
                    : "2. BEWEGUNG AKTIVIEREN – Puls, Ostinato oder rhythmische Figur als wiedererkennbaren Motor etablieren.";

            var expansion = density.Equals("Extrem dicht", StringComparison.OrdinalIgnoreCase)
                ? "3. VERDICHTUNG – neue Ebenen gestaffelt ergänzen; Register und Rollen bleiben klar getrennt."
                : "3. ERWEITERUNG – Farbe, Gegenstimmen und zusätzliche rhythmische Ebenen kontrolliert hinzufügen.";

            // As in the instrumentation builder, this is a substring test, so any effect
            // containing "Bedroh" switches the peak line to DRUCKPUNKT.
            var peak = effect.Contains("Bedroh", StringComparison.OrdinalIgnoreCase)
                ? "4. DRUCKPUNKT – maximale Spannung erzeugen, ohne zwingend harmonisch aufzulösen."
                : "4. HÖHEPUNKT – thematische Aussage, Blech/Percussion und volle räumliche Breite gezielt zusammenführen.";

            return intro + "\n" +
                   development + "\n" +
                   expansion + "\n" +
                   peak + "\n" +
                   "5. KONTRAST / ENTlastUNG – Material reduzieren, damit der Höhepunkt rückwirkend größer erscheint.\n" +
                   "6. SCHLUSSENTSCHEIDUNG – entweder klar auflösen oder eine bewusste Restspannung für den nächsten Szenenübergang stehen lassen.";
        }


        /// <summary>
        /// Before a full genre test, checks that the genre resolves to an active database music
        /// type and that one recommendation run produces both expected report sections. On success
        /// it returns true with an empty message; on failure the message holds a user-facing
        /// explanation. The selection fields and both suppression flags are overwritten for the
        /// probe and restored in finally on every path, including early returns and exceptions.
        /// </summary>
        private bool TryGenreTestPreflight(string genre, out string message)
        {
            message = string.Empty;

            // Every field assigned in the try block is captured here. A field newly assigned there
            // must also be saved here and restored in finally, or the probe would leak into the
            // caller's state.
            var oldMusicType = _ausgewaehlteMusikrichtung;
            var oldEffect = _ausgewaehlteWirkung;
            var oldSize = _ausgewaehlteGroesse;
            var oldMovement = _ausgewaehlteBewegung;
            var oldTempo = _ausgewaehltesTempo;
            var oldBpm = _ausgewaehlterBpmBereich;
            var oldDensity = _ausgewaehlteDichte;

            var oldSuppressOrchestrationUi = _suppressOrchestrationUiDuringBatch;
            var oldSuppressTechnicalDetail = _suppressTechnicalDetailDesktopOutput;

            try
            {
                // Resolution runs before any field is changed. On failure, availableTypes feeds
                // the message, and an empty list is shown as a placeholder instead of a blank
                // line.
                if (!TryResolveDatabaseMusicType(genre, out var resolvedType, out var availableTypes))
                {
                    var typeList = availableTypes.Count == 0
                        ? "(keine aktiven Musiktypen gefunden)"
                        : string.Join(", ", availableTypes);

                    message =
                        $"Für '{genre}' wurde kein aktiver Datenbank-Musiktyp gefunden.\n\n" +
                        $"Aktive Musiktypen in tblMusikprofilGewichtung:\n{typeList}\n\n" +
                        "Der Volltest wurde NICHT gestartet.";
                    return false;
                }

                // The probe uses a fixed profile. The music type is the UI genre as passed in, not
                // resolvedType.
                _ausgewaehlteMusikrichtung = genre;
                _ausgewaehlteWirkung = "Heroisch";
                _ausgewaehlteGroesse = "Intim";
                _ausgewaehlteBewegung = "Fließend";
                _ausgewaehltesTempo = "Moderat";
                // This must follow the tempo assignment because it is given the new tempo; moving
                // it up would derive the range from the caller's tempo.
                _ausgewaehlterBpmBereich = GetBpmRangeForTestMatrix(_ausgewaehltesTempo);
                _ausgewaehlteDichte = "Offen";

                // Both flags are raised only for the probe run and are set back in finally.
                _suppressOrchestrationUiDuringBatch = true;
                _suppressTechnicalDetailDesktopOutput = true;

                var preflight = LoadDatabaseRecommendations();

                // Success is judged only by both marker texts appearing in the returned string,
                // ignoring case. Missing either one fails the check.
                bool hasGesamtplan = preflight.Contains("GESAMTPLAN-PLAUSIBILITÄT", StringComparison.OrdinalIgnoreCase);
                bool hasInterneAnalyse = preflight.Contains("INTERNE ANALYSEWERKZEUGE", StringComparison.OrdinalIgnoreCase);

                if (!hasGesamtplan || !hasInterneAnalyse)
                {
                    // Longer output is cut to the first 700 characters plus " …". For example, a
                    // 2000-character result shows 700 characters in the message.
                    var preview = preflight.Length > 700 ? preflight.Substring(0, 700) + " …" : preflight;

                    message =
                        $"F9-Vorprüfung für {genre} fehlgeschlagen.\n\n" +
                        $"Datenbank-Musiktyp: {resolvedType}\n" +
                        $"Gesamtplan-Analyse: {(hasGesamtplan ? "JA" : "NEIN")}\n" +
                        $"Interne Analyse: {(hasInterneAnalyse ? "JA" : "NEIN")}\n\n" +
                        "Rückgabe der Engine:\n" +
                        preview +
                        "\n\nDer Volltest wurde NICHT gestartet.";

                    return false;
                }

                // The trace records both the UI name and the resolved database name, which can
                // differ.
                WriteCrashTrace("GENRE-VOLLTEST PRECHECK OK | UI=" + genre + " | DB=" + resolvedType);

                return true;
            }
            catch (Exception ex)
            {
                // Exceptions from the resolver or the engine become a false result. Only the
                // exception message goes to the user, while the full exception text goes to the
                // trace.
                message =
                    $"F9-Vorprüfung für {genre} ist fehlgeschlagen.\n\n" +
                    ex.Message +
                    "\n\nDer Volltest wurde NICHT gestartet.";

                WriteCrashTrace($"GENRE-VOLLTEST PRECHECK FEHLER | {genre} | {ex}");

                return false;
            }
            finally
            {
                // The restore runs whether the try block returned true or false or threw, so the
                // caller's selections and flags are always back in place afterwards.
                _suppressOrchestrationUiDuringBatch = oldSuppressOrchestrationUi;
                _suppressTechnicalDetailDesktopOutput = oldSuppressTechnicalDetail;

                _ausgewaehlteMusikrichtung = oldMusicType;
                _ausgewaehlteWirkung = oldEffect;
                _ausgewaehlteGroesse = oldSize;
                _ausgewaehlteBewegung = oldMovement;
                _ausgewaehltesTempo = oldTempo;
                _ausgewaehlterBpmBereich = oldBpm;
                _ausgewaehlteDichte = oldDensity;
            }
        }

        // ---------------------------------------------------------
        // ANALYSEWERKZEUGE - F11 Musikprofil
        // ---------------------------------------------------------
        private void ExportMusicProfileWeightingDiagnostic()
        {
            // Both queries are SELECTs, and the report goes to a UTF-8 text file on the desktop
            // with a fixed name, so each run overwrites the previous file. Any exception from
            // connecting, querying or writing skips the success box and lands in the catch.
            try
            {
                var sb = new StringBuilder();

                sb.AppendLine("BrimeNex – MUSIKPROFIL-GEWICHTUNGEN");
                // The timestamp uses local time.
                sb.AppendLine($"Erzeugt: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
                sb.AppendLine(new string('=', 110));
                sb.AppendLine();

                // Resources declared with using var are disposed in reverse order when the try
                // block is left, normally or by exception.
                using var connection = new OdbcConnection(CreateConnectionString());
                connection.Open();

                // Only active rows are read. Sorting by category, attribute and then type keeps
                // the rows for one attribute across music types next to each other.
                string query = @"
SELECT
    G.Musiktyp,
    G.Kategorie,
    G.AttributeName,
    G.Gewicht,
    G.Aktiv
FROM
    tblMusikprofilGewichtung AS G
WHERE
    G.Aktiv = True
ORDER BY
    G.Kategorie,
    G.AttributeName,
    G.Musiktyp;
";

                using var command = new OdbcCommand(query, connection);
                using var reader = command.ExecuteReader();

                int rows = 0;

                // A negative width left-aligns and pads, and the weight is right-aligned in 8
                // characters. Values longer than their width are not cut, so they push later
                // columns to the right.
                sb.AppendLine($"{"Musiktyp",-16} | {"Kategorie",-24} | {"Attribut",-38} | {"Gewicht",8}");
                sb.AppendLine(new string('-', 110));

                while (reader.Read())
                {
                    rows++;

                    // Each value is converted to text and trimmed, with an empty-string fallback
                    // if the conversion yields null.
                    string musiktyp = Convert.ToString(reader["Musiktyp"])?.Trim() ?? string.Empty;
                    string kategorie = Convert.ToString(reader["Kategorie"])?.Trim() ?? string.Empty;
                    string attribut = Convert.ToString(reader["AttributeName"])?.Trim() ?? string.Empty;
                    string gewicht = Convert.ToString(reader["Gewicht"])?.Trim() ?? string.Empty;

                    sb.AppendLine($"{musiktyp,-16} | {kategorie,-24} | {attribut,-38} | {gewicht,8}");
                }

                sb.AppendLine();
                sb.AppendLine(new string('=', 110));
                // The count covers every active row read, across all music types.
                sb.AppendLine($"Aktive Gewichtungszeilen: {rows}");

                sb.AppendLine();
                sb.AppendLine("ACTION / DRAMA – STRUKTURVERGLEICH");
                sb.AppendLine(new string('-', 110));

                // Pivots Action and Drama into one row per category and attribute. IIf adds a
                // row's weight only to its own column and 0 to the other, and Sum merges
                // duplicates. Example: an attribute with Action weight 3 and no Drama row gives
                // Action 3, Drama 0; two Action rows of 2 and 1 give Action 3.
                string compareQuery = @"
SELECT
    G.Kategorie,
    G.AttributeName,
    Sum(IIf(G.Musiktyp='Action', G.Gewicht, 0)) AS ActionGewicht,
    Sum(IIf(G.Musiktyp='Drama', G.Gewicht, 0)) AS DramaGewicht
FROM
    tblMusikprofilGewichtung AS G
WHERE
    G.Aktiv = True
    AND (G.Musiktyp='Action' OR G.Musiktyp='Drama')
GROUP BY
    G.Kategorie,
    G.AttributeName
ORDER BY
    G.Kategorie,
    G.AttributeName;
";

                using var compareCommand = new OdbcCommand(compareQuery, connection);
                using var compareReader = compareCommand.ExecuteReader();

                sb.AppendLine($"{"Kategorie",-24} | {"Attribut",-38} | {"Action",8} | {"Drama",8}");
                sb.AppendLine(new string('-', 110));

                while (compareReader.Read())
                {
                    string kategorie = Convert.ToString(compareReader["Kategorie"])?.Trim() ?? string.Empty;
                    string attribut = Convert.ToString(compareReader["AttributeName"])?.Trim() ?? string.Empty;
                    // The sums fall back to "0" text if their conversion yields null.
                    string actionGewicht = Convert.ToString(compareReader["ActionGewicht"])?.Trim() ?? "0";
                    string dramaGewicht = Convert.ToString(compareReader["DramaGewicht"])?.Trim() ?? "0";

                    sb.AppendLine($"{kategorie,-24} | {attribut,-38} | {actionGewicht,8} | {dramaGewicht,8}");
                }

                // The file always goes to the current user's desktop under this fixed name.
                var desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                var path = Path.Combine(desktop, "BrimeNex_Musikprofil_Gewichtungen.txt");

                File.WriteAllText(path, sb.ToString(), Encoding.UTF8);

                System.Windows.MessageBox.Show(
                    "Die Musikprofil-Gewichtungen wurden aus Access ausgelesen.\n\n" +
                    "Es wurde NICHTS an der Datenbank verändert.\n\n" +
                    "Datei auf dem Desktop:\n" +
                    "BrimeNex_Musikprofil_Gewichtungen.txt",
                    "BrimeNex – F11 Profil-Diagnose",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // The full exception goes to the trace, while the user sees only its message.
                WriteCrashTrace("F11 Musikprofil-Diagnose FEHLER: " + ex);

                System.Windows.MessageBox.Show(
                    "Die Musikprofil-Gewichtungen konnten nicht ausgelesen werden.\n\n" +
                    ex.Message,
                    "BrimeNex – F11 Profil-Diagnose",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }
                
        /// <summary>
        /// Creates the TUEV_ASU folder under the lab folder if it is absent, plus a subfolder named
        /// by local time in yyyy-MM-dd_HH-mm-ss form. Two calls within the same second return the
        /// same folder, because CreateDirectory does nothing for an existing directory.
        /// </summary>
        private static string GetWorkshopRunFolder()
        {
            var root = Path.Combine(GetCortexLabFolder(), "TUEV_ASU");
            Directory.CreateDirectory(root);

            var run = Path.Combine(root, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
            Directory.CreateDirectory(run);
            return run;
        }

        /// <summary>
        /// Returns the first column of the first row as trimmed text. Any exception, including SQL
        /// errors, is returned as a string starting with "FEHLER: " instead of being thrown, so
        /// report code can print it inline.
        /// </summary>
        private static string ReadScalarAsText(OdbcConnection connection, string sql)
        {
            try
            {
                using var command = new OdbcCommand(sql, connection);
                return Convert.ToString(command.ExecuteScalar())?.Trim() ?? "0";
            }
            catch (Exception ex)
            {
                return "FEHLER: " + ex.Message;
            }
        }

        /// <summary>
        /// Reads one table's column names from the ODBC Columns schema collection. The restriction
        /// array is catalog, schema, table, column, so only the table name filters. Names are
        /// compared ignoring case, blank names are skipped and duplicates collapse; an unknown
        /// table yields an empty set.
        /// </summary>
        private static HashSet<string> GetTableColumns(OdbcConnection connection, string tableName)
        {
            var columns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            var schema = connection.GetSchema("Columns", new[] { null, null, tableName, null });
            foreach (DataRow row in schema.Rows)
            {
                var name = Convert.ToString(row["COLUMN_NAME"])?.Trim() ?? string.Empty;
                if (!string.IsNullOrWhiteSpace(name))
                    columns.Add(name);
            }

            return columns;
        }

        /// <summary>
        /// This only forwards to ReadScalarAsText, so errors arrive as "FEHLER: …" text rather than
        /// exceptions.
        /// </summary>
        private static string SafeSqlCount(OdbcConnection connection, string sql)
        {
            return ReadScalarAsText(connection, sql);
        }

        private static int SafeSqlCountInt(OdbcConnection connection, string sql)
        {
            // Any text that is not a plain integer gives 0, including error text and empty
            // results. Example: "42" gives 42 and "FEHLER: …" gives 0, so a failed query and a
            // real zero look the same.
            return int.TryParse(SafeSqlCount(connection, sql), out var value) ? value : 0;
        }

        /// <summary>
        /// Appends a titled section listing up to maxRows rows of any query, each as numbered
        /// Column=value pairs joined by " | ". Query errors are written into the report as
        /// ABFRAGEFEHLER text instead of being thrown, so one broken query does not end the whole
        /// report.
        /// </summary>
        private static void AppendQueryRows(
            StringBuilder sb,
            OdbcConnection connection,
            string title,
            string sql,
            int maxRows = 30)
        {
            sb.AppendLine();
            sb.AppendLine(title);
            sb.AppendLine(new string('-', 100));

            try
            {
                using var command = new OdbcCommand(sql, connection);
                using var reader = command.ExecuteReader();

                int rowsWritten = 0;

                // The loop stops once maxRows lines are written. With no rows, or with maxRows 0,
                // the section shows "(keine Treffer)".
                while (reader.Read() && rowsWritten < maxRows)
                {
                    rowsWritten++;

                    var parts = new List<string>();

                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // Database NULL prints as "<NULL>" so it can be told apart from an empty
                        // string.
                        string value = reader.IsDBNull(i)
                            ? "<NULL>"
                            : Convert.ToString(reader.GetValue(i)) ?? string.Empty;

                        // Long values are cut to their first 160 characters plus " …". For
                        // example, a 200-character path shows 160 characters.
                        if (value.Length > 160)
                            value = value.Substring(0, 160) + " …";

                        parts.Add(reader.GetName(i) + "=" + value);
                    }

                    // The row number is right-aligned in three characters, for example "  7. ".
                    sb.AppendLine($"{rowsWritten,3}. " + string.Join(" | ", parts));
                }

                if (rowsWritten == 0)
                    sb.AppendLine("(keine Treffer)");
            }
            catch (Exception ex)
            {
                sb.AppendLine("ABFRAGEFEHLER: " + ex.Message);
            }
        }

        /// <summary>
        /// Samples raw-scan rows marked as found whose composite key, built from LibraryName,
        /// PatchName and Dateiendung, is missing from the caller's importKeys set. Up to maxRows
        /// unmatched rows are printed, and skipped rows don't count toward that limit. Unlike
        /// AppendQueryRows, nothing is caught here, so query errors reach the caller.
        /// </summary>
        private static void AppendUnmatchedRawPatchExamples(
            StringBuilder sb,
            OdbcConnection connection,
            HashSet<string> importKeys,
            int maxRows = 80)
        {
            sb.AppendLine();
            sb.AppendLine("Rohscan-Patchfunde ohne Import-Treffer – Stichprobe");
            sb.AppendLine(new string('-', 100));

            const string rawSql = @"
SELECT
    ID,
    LibraryName,
    LibraryPfad,
    PatchName,
    PatchTyp,
    PatchPfad,
    Dateiendung,
    PatchGefunden
FROM
    Soundwerk_Libraries_und_Patches
";

            using var rawCommand = new OdbcCommand(rawSql, connection);
            using var rawReader = rawCommand.ExecuteReader();

            int rowsWritten = 0;

            while (rawReader.Read() && rowsWritten < maxRows)
            {
                // GetValue indexes follow the SELECT column order (0 ID, 1 LibraryName, 2
                // LibraryPfad, 3 PatchName, 4 PatchTyp, 5 PatchPfad, 6 Dateiendung, 7
                // PatchGefunden), so reordering the SELECT breaks them. Only "Ja" in any case
                // counts as found; NULL becomes empty and the row is skipped.
                string patchFound = rawReader.IsDBNull(7)
                    ? string.Empty
                    : Convert.ToString(rawReader.GetValue(7)) ?? string.Empty;

                if (!patchFound.Equals("Ja", StringComparison.OrdinalIgnoreCase))
                    continue;

                // NULL columns are passed as null rather than as text. The key must be built the
                // same way as the caller's importKeys, or no row can ever match.
                string rawKey = BuildPatchCompositeKey(
                    rawReader.IsDBNull(1) ? null : Convert.ToString(rawReader.GetValue(1)),
                    rawReader.IsDBNull(3) ? null : Convert.ToString(rawReader.GetValue(3)),
                    rawReader.IsDBNull(6) ? null : Convert.ToString(rawReader.GetValue(6)));

                if (importKeys.Contains(rawKey))
                    continue;

                rowsWritten++;

                // NULL columns print as empty text here, unlike the "<NULL>" marker in
                // AppendQueryRows.
                sb.AppendLine(
                    $"{rowsWritten,3}. " +
                    $"ID={Convert.ToString(rawReader.GetValue(0))} | " +
                    $"LibraryName={Convert.ToString(rawReader.GetValue(1))} | " +
                    $"LibraryPfad={Convert.ToString(rawReader.GetValue(2))} | " +
                    $"PatchName={Convert.ToString(rawReader.GetValue(3))} | " +
                    $"PatchTyp={Convert.ToString(rawReader.GetValue(4))} | " +
                    $"Dateiendung={Convert.ToString(rawReader.GetValue(6))}");
            }

            if (rowsWritten == 0)
                sb.AppendLine("(keine Treffer)");
        }

        /// <summary>
        /// Runs the opposite direction from the raw-scan sampler. Every impPatches row is checked
        /// with no found-flag filter, and a row is printed when its key is missing from rawKeys. As
        /// in the raw sampler, query errors are not caught and only unmatched rows count toward
        /// maxRows.
        /// </summary>
        private static void AppendUnmatchedImportPatchExamples(
            StringBuilder sb,
            OdbcConnection connection,
            HashSet<string> rawKeys,
            int maxRows = 80)
        {
            sb.AppendLine();
            sb.AppendLine("Import-Patches ohne Rohscan-Treffer – Stichprobe");
            sb.AppendLine(new string('-', 100));

            const string importSql = @"
SELECT
    ID,
    LibraryName,
    LibraryPfad,
    PatchName,
    PatchTyp,
    PatchPfad,
    Dateiendung
FROM
    impPatches
";

            using var importCommand = new OdbcCommand(importSql, connection);
            using var importReader = importCommand.ExecuteReader();

            int rowsWritten = 0;

            while (importReader.Read() && rowsWritten < maxRows)
            {
                // The key uses the same columns 1, 3 and 6 as the raw side, so keys from both
                // tables can be compared.
                string importKey = BuildPatchCompositeKey(
                    importReader.IsDBNull(1) ? null : Convert.ToString(importReader.GetValue(1)),
                    importReader.IsDBNull(3) ? null : Convert.ToString(importReader.GetValue(3)),
                    importReader.IsDBNull(6) ? null : Convert.ToString(importReader.GetValue(6)));

                if (rawKeys.Contains(importKey))
                    continue;

                rowsWritten++;

                sb.AppendLine(
                    $"{rowsWritten,3}. " +
                    $"ID={Convert.ToString(importReader.GetValue(0))} | " +
                    $"LibraryName={Convert.ToString(importReader.GetValue(1))} | " +
                    $"LibraryPfad={Convert.ToString(importReader.GetValue(2))} | " +
                    $"PatchName={Convert.ToString(importReader.GetValue(3))} | " +
                    $"PatchTyp={Convert.ToString(importReader.GetValue(4))} | " +
                    $"Dateiendung={Convert.ToString(importReader.GetValue(6))}");
            }

            if (rowsWritten == 0)
                sb.AppendLine("(keine Treffer)");
        }
    }
}
