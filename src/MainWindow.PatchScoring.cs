/*
 * Scores sound patches against a weighted music profile and loads the data the scoring needs.
 * Per-type weight rows live in tblMusikprofilGewichtung; the Ensure methods seed a type's rows
 * when it has no active rows, inserting only attributes that exist in tblAttribute.
 * TryResolveDatabaseMusicType maps the UI selection to an active database type by cache, then
 * direct name, then an alias list, and stores the answer in _databaseMusicTypeCache, which seeding
 * clears. LoadScoredPatches sums matched weights per patch with that type, then fills each patch's
 * group and category lists on the same connection. The Calculate methods read those lists and the
 * _ausgewaehlte* selection fields, so they only give meaningful results after loading.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using System.Windows;

namespace BrimeNex
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Seeds musicType's weight rows only when it has no active row at all, so a partly filled
        /// profile is left as it is. Each profile row is inserted only if its category and
        /// attribute name exist in tblAttribute; missing ones are logged and skipped. For example,
        /// a profile of three rows with one unknown attribute inserts two rows and logs
        /// Gewichtungszeilen=2. The check is against tblAttribute, not the weight table, so a row
        /// listed twice in profile is inserted twice.
        /// </summary>
        private void EnsureMusicProfileExists(
            string musicType,
            (string Category, string AttributeName, int Weight)[] profile)
        {
            // One connection serves the existence check, every attribute check and every insert,
            // and is disposed when the method returns.
            using var connection = new OdbcConnection(CreateConnectionString());
            connection.Open();

            const string existsSql = @"
SELECT Count(*) AS Treffer
FROM tblMusikprofilGewichtung
WHERE Musiktyp = ?
  AND Aktiv = True;
";

            using (var existsCommand = new OdbcCommand(existsSql, connection))
            {
                // OdbcCommand binds ? markers by position, so the order of the Add calls must
                // match the order of the markers; the names given here are not used for binding.
                existsCommand.Parameters.Add("Musiktyp", OdbcType.VarChar, 50).Value = musicType;

                // Count(*) always yields one row; the ?? 0 only covers a null scalar. Any active
                // row counts as an existing profile, so repeated calls return here without
                // writing.
                int existingRows = Convert.ToInt32(existsCommand.ExecuteScalar() ?? 0);
                if (existingRows > 0)
                {
                    return;
                }
            }

            const string attributeExistsSql = @"
SELECT Count(*) AS Treffer
FROM tblAttribute
WHERE Kategorie = ?
  AND AttributeName = ?;
";

            const string insertSql = @"
INSERT INTO tblMusikprofilGewichtung
    (Musiktyp, Kategorie, AttributeName, Gewicht, Aktiv)
VALUES
    (?, ?, ?, ?, True);
";

            int inserted = 0;

            foreach (var profileRow in profile)
            {
                using (var attributeExistsCommand = new OdbcCommand(attributeExistsSql, connection))
                {
                    attributeExistsCommand.Parameters.Add("Kategorie", OdbcType.VarChar, 100).Value = profileRow.Category;
                    attributeExistsCommand.Parameters.Add("AttributeName", OdbcType.VarChar, 255).Value = profileRow.AttributeName;

                    int attributeMatches = Convert.ToInt32(attributeExistsCommand.ExecuteScalar() ?? 0);
                    // Skipping instead of failing lets a profile be built from whichever of its
                    // attributes exist.
                    if (attributeMatches == 0)
                    {
                        WriteCrashTrace(
                            $"{musicType.ToUpperInvariant()} PROFIL | Attribut nicht vorhanden | {profileRow.Category}/{profileRow.AttributeName}");
                        continue;
                    }
                }

                // The using declaration inside the loop disposes each insert command at the end of
                // its iteration.
                using var insertCommand = new OdbcCommand(insertSql, connection);
                insertCommand.Parameters.Add("Musiktyp", OdbcType.VarChar, 50).Value = musicType;
                insertCommand.Parameters.Add("Kategorie", OdbcType.VarChar, 100).Value = profileRow.Category;
                insertCommand.Parameters.Add("AttributeName", OdbcType.VarChar, 255).Value = profileRow.AttributeName;
                insertCommand.Parameters.Add("Gewicht", OdbcType.Int).Value = profileRow.Weight;
                // No transaction wraps the inserts, so rows written before a failing insert stay
                // in the table.
                insertCommand.ExecuteNonQuery();

                inserted++;
            }

            // Only the case where nothing was inserted is an error; the table then still has no
            // active rows for this type, so the next call tries the whole seeding again.
            if (inserted == 0)
            {
                throw new InvalidOperationException(
                    $"Das {musicType}-Profil konnte nicht aufgebaut werden, weil keines der vorgesehenen Attribute in tblAttribute gefunden wurde.");
            }

            // Drops any mapping cached under this name so the next resolution reads the newly
            // active types instead of an older answer.
            _databaseMusicTypeCache.Remove(musicType);

            WriteCrashTrace(
                $"{musicType.ToUpperInvariant()} PROFIL ANGELEGT | Gewichtungszeilen={inserted}");
        }

        /// <summary>
        /// Does the same steps as EnsureMusicProfileExists with the type fixed to "Historisch" and
        /// a built-in profile of 16 rows.
        /// </summary>
        private void EnsureHistoricalMusicProfileExists()
        {
            using var connection = new OdbcConnection(CreateConnectionString());
            connection.Open();

            const string existsSql = @"
SELECT Count(*) AS Treffer
FROM tblMusikprofilGewichtung
WHERE Musiktyp = ?
  AND Aktiv = True;
";

            using (var existsCommand = new OdbcCommand(existsSql, connection))
            {
                existsCommand.Parameters.Add("Musiktyp", OdbcType.VarChar, 50).Value = "Historisch";

                int existingRows = Convert.ToInt32(existsCommand.ExecuteScalar() ?? 0);
                if (existingRows > 0)
                {
                    return;
                }
            }

            // Weights add up per matched attribute in LoadScoredPatches: a patch tagged
            // Charakter/Episch and Instrument/Streicher gets MusikScore 30 + 28 = 58 and
            // TrefferAnzahl 2 under this profile.
            var profile = new (string Category, string AttributeName, int Weight)[]
            {
                ("Charakter", "Episch", 30),
                ("Charakter", "Emotional", 15),
                ("Charakter", "Düster", 12),

                ("Artikulation", "Legato", 22),
                ("Artikulation", "Marcato", 18),
                ("Artikulation", "Staccato", 8),
                ("Artikulation", "Tremolo", 10),

                ("Besetzung", "Ensemble", 22),
                ("Besetzung", "Solo", 8),

                ("Instrument", "Streicher", 28),
                ("Instrument", "Blechbläser", 24),
                ("Instrument", "Percussion", 18),
                ("Instrument", "Cello", 14),
                ("Instrument", "Violine", 12),

                ("Funktion", "Hit", 12),
                ("Funktion", "Drone", 8)
            };

            const string attributeExistsSql = @"
SELECT Count(*) AS Treffer
FROM tblAttribute
WHERE Kategorie = ?
  AND AttributeName = ?;
";

            const string insertSql = @"
INSERT INTO tblMusikprofilGewichtung
    (Musiktyp, Kategorie, AttributeName, Gewicht, Aktiv)
VALUES
    (?, ?, ?, ?, True);
";

            int inserted = 0;

            foreach (var profileRow in profile)
            {
                using (var attributeExistsCommand = new OdbcCommand(attributeExistsSql, connection))
                {
                    attributeExistsCommand.Parameters.Add("Kategorie", OdbcType.VarChar, 100).Value = profileRow.Category;
                    attributeExistsCommand.Parameters.Add("AttributeName", OdbcType.VarChar, 255).Value = profileRow.AttributeName;

                    int attributeMatches = Convert.ToInt32(attributeExistsCommand.ExecuteScalar() ?? 0);
                    if (attributeMatches == 0)
                    {
                        WriteCrashTrace(
                            $"HISTORISCH PROFIL | Attribut nicht vorhanden | {profileRow.Category}/{profileRow.AttributeName}");
                        continue;
                    }
                }

                using var insertCommand = new OdbcCommand(insertSql, connection);
                insertCommand.Parameters.Add("Musiktyp", OdbcType.VarChar, 50).Value = "Historisch";
                insertCommand.Parameters.Add("Kategorie", OdbcType.VarChar, 100).Value = profileRow.Category;
                insertCommand.Parameters.Add("AttributeName", OdbcType.VarChar, 255).Value = profileRow.AttributeName;
                insertCommand.Parameters.Add("Gewicht", OdbcType.Int).Value = profileRow.Weight;
                insertCommand.ExecuteNonQuery();

                inserted++;
            }

            if (inserted == 0)
            {
                throw new InvalidOperationException(
                    "Das Historisch-Profil konnte nicht aufgebaut werden, weil keines der vorgesehenen Attribute in tblAttribute gefunden wurde.");
            }

            _databaseMusicTypeCache.Remove("Historisch");

            WriteCrashTrace(
                $"HISTORISCH PROFIL ANGELEGT | Gewichtungszeilen={inserted}");
        }



        /// <summary>
        /// Returns the active music types in query order, trimmed, without blanks and without
        /// duplicates that differ only in case or surrounding spaces; the first spelling seen is
        /// kept.
        /// </summary>
        private List<string> GetActiveDatabaseMusicTypes()
        {
            var result = new List<string>();

            using var connection = new OdbcConnection(CreateConnectionString());
            connection.Open();

            const string sql = @"
SELECT DISTINCT
    G.Musiktyp
FROM
    tblMusikprofilGewichtung AS G
WHERE
    G.Aktiv = True
ORDER BY
    G.Musiktyp;
";

            using var command = new OdbcCommand(sql, connection);
            using var reader = command.ExecuteReader();

            while (reader.Read())
            {
                // Convert.ToString turns a DBNull value into an empty string, which the blank
                // check then drops.
                string value = Convert.ToString(reader["Musiktyp"])?.Trim() ?? string.Empty;
                if (!string.IsNullOrWhiteSpace(value) &&
                    !result.Contains(value, StringComparer.OrdinalIgnoreCase))
                {
                    result.Add(value);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns true with the database type the UI name maps to. The four known UI names get
        /// their profiles seeded first, so a fresh database can still match them directly.
        /// availableTypes is filled only when the database was queried; it stays empty for blank
        /// input and cache hits, and the caller's error message relies on that.
        /// </summary>
        private bool TryResolveDatabaseMusicType(
            string uiMusicType,
            out string databaseMusicType,
            out List<string> availableTypes)
        {
            // Both out values are set before any return, as the compiler requires on every path.
            databaseMusicType = string.Empty;
            availableTypes = new List<string>();

            if (string.IsNullOrWhiteSpace(uiMusicType))
            {
                return false;
            }

            // Seeding runs before the cache check, so each call for these names costs at least one
            // count query.
            if (uiMusicType.Equals("Historisch", StringComparison.OrdinalIgnoreCase))
            {
                EnsureHistoricalMusicProfileExists();
            }
            else if (uiMusicType.Equals("Mystery", StringComparison.OrdinalIgnoreCase))
            {
                EnsureMysteryMusicProfileExists();
            }
            else if (uiMusicType.Equals("Documentary", StringComparison.OrdinalIgnoreCase))
            {
                EnsureDocumentaryMusicProfileExists();
            }
            else if (uiMusicType.Equals("Fantasy", StringComparison.OrdinalIgnoreCase))
            {
                EnsureFantasyMusicProfileExists();
            }

            // A cached non-blank answer returns without querying the active types.
            if (_databaseMusicTypeCache.TryGetValue(uiMusicType, out var cached) &&
                !string.IsNullOrWhiteSpace(cached))
            {
                databaseMusicType = cached;
                return true;
            }

            // Read after seeding so types created just now are included.
            availableTypes = GetActiveDatabaseMusicTypes();

            // 1. Direkte UI-Benennung ist bereits ein Datenbank-Musiktyp.
            var direct = availableTypes.FirstOrDefault(x =>
                x.Equals(uiMusicType, StringComparison.OrdinalIgnoreCase));

            if (!string.IsNullOrWhiteSpace(direct))
            {
                databaseMusicType = direct;
                _databaseMusicTypeCache[uiMusicType] = direct;
                return true;
            }

            // 2. Alias-Mechanismus der Datenbank.
            var aliases = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
            {
                ["Historisch"] = new[] { "Historical", "History", "Historic", "Historisch" },
                ["Documentary"] = new[] { "Documentary", "Dokumentation", "Dokumentarisch" }
            };

            // Candidates are tried in listed order and the first one present among the active
            // types wins: for "Documentary" with only "Dokumentarisch" and "Dokumentation" active,
            // "Dokumentation" is returned because it comes earlier in the list.
            if (aliases.TryGetValue(uiMusicType, out var candidates))
            {
                foreach (string candidate in candidates)
                {
                    var match = availableTypes.FirstOrDefault(x =>
                        x.Equals(candidate, StringComparison.OrdinalIgnoreCase));

                    if (!string.IsNullOrWhiteSpace(match))
                    {
                        databaseMusicType = match;
                        _databaseMusicTypeCache[uiMusicType] = match;
                        return true;
                    }
                }
            }

            // A failed lookup is not cached, so the next call queries the database again.
            return false;
        }

        /// <summary>
        /// Returns the database type for the current selection or throws with the list of active
        /// types. An alias result differing from the UI name is logged, so the mapping shows up in
        /// the trace.
        /// </summary>
        private string GetDatabaseMusicTypeForCurrentSelection()
        {
            if (TryResolveDatabaseMusicType(_ausgewaehlteMusikrichtung, out var databaseMusicType, out var availableTypes))
            {
                if (!databaseMusicType.Equals(_ausgewaehlteMusikrichtung, StringComparison.OrdinalIgnoreCase))
                {
                    WriteCrashTrace(
                        $"Musiktyp-Alias: UI={_ausgewaehlteMusikrichtung} | DB={databaseMusicType}");
                }

                return databaseMusicType;
            }

            // The list is empty when no type is active or when the selection was blank and no
            // query ran.
            string available = availableTypes.Count == 0
                ? "(keine aktiven Musiktypen gefunden)"
                : string.Join(", ", availableTypes);

            throw new InvalidOperationException(
                $"Für die Musikrichtung '{_ausgewaehlteMusikrichtung}' existiert kein passender aktiver Musiktyp in tblMusikprofilGewichtung.\n\nAktive Datenbank-Musiktypen: {available}");
        }

        /// <summary>
        /// Loads every patch with at least one attribute weighted in the resolved profile, best
        /// score first, then fills each patch's instrument groups and scoring categories. Patches
        /// without any matching attribute are absent because all joins are inner joins. The
        /// follow-up loaders reuse the open connection, so they must run inside this block. The
        /// trace calls mark each step so a crash log shows the last one reached.
        /// </summary>
        private List<ScorePatchResult> LoadScoredPatches()
        {
            WriteCrashTrace("LoadScoredPatches: Methode betreten.");

            var results = new List<ScorePatchResult>();

            WriteCrashTrace("LoadScoredPatches: CreateConnectionString START.");

            string connectionString = CreateConnectionString();

            WriteCrashTrace("LoadScoredPatches: CreateConnectionString ENDE.");

            using (var connection = new OdbcConnection(connectionString))
            {
                WriteCrashTrace("LoadScoredPatches: connection.Open START.");

                connection.Open();

                WriteCrashTrace("LoadScoredPatches: connection.Open ENDE.");

                // Each patch attribute is joined to the active weight rows with the same category
                // and name; Sum gives MusikScore and Count gives the number of joined rows. Two
                // active weight rows for one attribute would both be added and both counted. Ties
                // fall back to more hits, then library name, then patch name.
                const string sql = @"
SELECT

    P.PatchID,
    P.PatchName,

    L.LibraryID,
    L.LibraryName,

    Sum(G.Gewicht) AS MusikScore,

    Count(PA.AttributID) AS TrefferAnzahl

FROM
    (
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
    )

    INNER JOIN tblMusikprofilGewichtung AS G
        ON
            A.Kategorie = G.Kategorie
        AND
            A.AttributeName = G.AttributeName

WHERE
        G.Musiktyp = ?
    AND G.Aktiv = True

GROUP BY
    P.PatchID,
    P.PatchName,
    L.LibraryID,
    L.LibraryName

ORDER BY
    Sum(G.Gewicht) DESC,
    Count(PA.AttributID) DESC,
    L.LibraryName ASC,
    P.PatchName ASC;
";

                WriteCrashTrace("LoadScoredPatches: OdbcCommand erzeugen START.");

                using (var command = new OdbcCommand(sql, connection))
                {
                    WriteCrashTrace("LoadScoredPatches: OdbcCommand erzeugt.");

                    // The parameter is created before the type is resolved; if resolution throws,
                    // the using blocks still dispose the command and the connection.
                    var parameter = command.Parameters.Add(
                        "Musiktyp",
                        OdbcType.VarChar,
                        50);

                    // Resolution may open its own connections for seeding and lookup while this
                    // one stays open.
                    string databaseMusicType = GetDatabaseMusicTypeForCurrentSelection();

                    parameter.Value = databaseMusicType;

                    WriteCrashTrace(
                        $"LoadScoredPatches: Parameter gesetzt | UI-Musiktyp={_ausgewaehlteMusikrichtung} | DB-Musiktyp={databaseMusicType}.");

                    WriteCrashTrace("LoadScoredPatches: ExecuteReader START.");

                    using (var reader = command.ExecuteReader())
                    {
                        WriteCrashTrace("LoadScoredPatches: ExecuteReader ENDE.");

                        int row = 0;

                        while (reader.Read())
                        {
                            row++;

                            // Traces the first row and every hundredth, e.g. rows 1, 100, 200, so
                            // large results do not flood the log.
                            if (row == 1 || row % 100 == 0)
                            {
                                WriteCrashTrace(
                                    $"LoadScoredPatches: Reader Zeile {row}.");
                            }

                            results.Add(new ScorePatchResult
                            {
                                PatchID = ReadInt(reader, "PatchID"),
                                PatchName = ReadString(reader, "PatchName"),

                                LibraryID = ReadInt(reader, "LibraryID"),
                                LibraryName = ReadString(reader, "LibraryName"),

                                MusikScore = ReadInt(reader, "MusikScore"),

                                TrefferAnzahl = ReadInt(reader, "TrefferAnzahl")
                            });
                        }

                        WriteCrashTrace(
                            $"LoadScoredPatches: Reader abgeschlossen | Count={results.Count}.");
                    }
                }

                WriteCrashTrace("LoadScoredPatches: Command/Reader-Block verlassen.");

                WriteCrashTrace("LoadScoredPatches: LoadInstrumentGroups START.");

                // Runs after the reader has been disposed, reusing the same open connection for
                // its own reader.
                LoadInstrumentGroups(connection, results);

                WriteCrashTrace("LoadScoredPatches: LoadInstrumentGroups ENDE.");

                WriteCrashTrace("LoadScoredPatches: LoadOrchestraScoringAttributes START.");

                LoadOrchestraScoringAttributes(connection, results);
                // The F9 test matrix reports how many attributes this run sorted into the scoring
                // categories.
                _lastAttributeCount = results.Sum(p => p.Instrumente.Count + p.Funktionen.Count + p.Artikulationen.Count + p.Besetzungen.Count);

                WriteCrashTrace("LoadScoredPatches: LoadOrchestraScoringAttributes ENDE.");

                WriteCrashTrace(
                    $"LoadScoredPatches ENDE | Count={results.Count}.");

                return results;
            }
        }

        /// <summary>
        /// Adds each patch's Instrumentengruppe attribute names to its Instrumentengruppen list.
        /// The query reads these attributes for all patches, and rows whose PatchID is not in the
        /// list are dropped through the lookup. Names are appended, so calling this twice on the
        /// same list duplicates them.
        /// </summary>
        private static void LoadInstrumentGroups(
            OdbcConnection connection,
            List<ScorePatchResult> patches)
        {
            // An empty list skips the query; ToDictionary would also have nothing to index.
            if (patches.Count == 0)
            {
                return;
            }

            // ToDictionary throws if the same PatchID appears twice in the list.
            var lookup = patches.ToDictionary(p => p.PatchID);

            const string sql = @"
SELECT

    PA.PatchID,
    A.AttributeName AS Instrumentengruppe

FROM
    tblPatchAttribute AS PA

    INNER JOIN tblAttribute AS A
        ON PA.AttributID = A.AttributID

WHERE
    A.Kategorie = 'Instrumentengruppe'

ORDER BY
    PA.PatchID,
    A.AttributeName;
";

            using var command = new OdbcCommand(sql, connection);
            using var reader = command.ExecuteReader();

            while (reader.Read())
            {
                int patchId = ReadInt(reader, "PatchID");
                string group = ReadString(reader, "Instrumentengruppe");

                if (!string.IsNullOrWhiteSpace(group) &&
                    lookup.TryGetValue(patchId, out var patch))
                {
                    patch.Instrumentengruppen.Add(group);
                }
            }
        }
        /// <summary>
        /// Sorts each patch's Instrument, Funktion, Artikulation and Besetzung attributes into the
        /// matching list, in the query's order by category and name. Like LoadInstrumentGroups it
        /// reads the whole table, keeps only listed patches and appends, so it must run once per
        /// list.
        /// </summary>
        private static void LoadOrchestraScoringAttributes(
            OdbcConnection connection,
            List<ScorePatchResult> patches)
        {
            if (patches.Count == 0)
            {
                return;
            }

            var lookup = patches.ToDictionary(p => p.PatchID);

            const string sql = @"
SELECT
    PA.PatchID,
    A.Kategorie,
    A.AttributeName
FROM
    tblPatchAttribute AS PA
    INNER JOIN tblAttribute AS A
        ON PA.AttributID = A.AttributID
WHERE
       A.Kategorie = 'Instrument'
    OR A.Kategorie = 'Funktion'
    OR A.Kategorie = 'Artikulation'
    OR A.Kategorie = 'Besetzung'
ORDER BY
    PA.PatchID,
    A.Kategorie,
    A.AttributeName;
";

            using var command = new OdbcCommand(sql, connection);
            using var reader = command.ExecuteReader();

            while (reader.Read())
            {
                int patchId = ReadInt(reader, "PatchID");
                string category = ReadString(reader, "Kategorie");
                string attribute = ReadString(reader, "AttributeName");

                // Blank attribute names and patches outside the loaded list are skipped.
                if (string.IsNullOrWhiteSpace(attribute) || !lookup.TryGetValue(patchId, out var patch))
                {
                    continue;
                }

                // Trimming and lower-casing lets category values that differ in case or
                // surrounding spaces still land in the right list; any other value falls through
                // the switch and is ignored.
                switch (category.Trim().ToLowerInvariant())
                {
                    case "instrument":
                        patch.Instrumente.Add(attribute);
                        break;
                    case "funktion":
                        patch.Funktionen.Add(attribute);
                        break;
                    case "artikulation":
                        patch.Artikulationen.Add(attribute);
                        break;
                    case "besetzung":
                        patch.Besetzungen.Add(attribute);
                        break;
                }
            }
        }

        /// <summary>
        /// Builds the score parts for one patch in one instrument group; FinalScore is their plain
        /// sum. With MusikScore 58, a role score of 12, an instrument score of 45 and the remaining
        /// parts at 0, FinalScore is 115.
        /// </summary>
        private OrchestraScoreResult CalculateOrchestraFinalScore(ScorePatchResult patch, string gruppe)
        {
            var result = new OrchestraScoreResult
            {
                MusikScore = patch.MusikScore,
                InstrumentScore = CalculateInstrumentScore(patch, gruppe),
                InstrumentPrioritaetsScore = CalculateInstrumentPrioritaetsScore(patch, gruppe),
                RollenScore = CalculateRoleScore(patch, gruppe),
                ArtikulationsScore = CalculateArticulationScore(patch, gruppe),
                BesetzungsScore = CalculateBesetzungsScore(patch, gruppe),
                ProfilScore = CalculateProfileFitScore(patch, gruppe)
            };
            // The composer bonus is folded into ProfilScore, so that field holds more than the
            // profile-fit value.
            result.ProfilScore += CalculateComposerInfluenceScore(patch, gruppe);

            result.FinalScore =
                result.MusikScore +
                result.RollenScore +
                result.InstrumentScore +
                result.InstrumentPrioritaetsScore +
                result.ArtikulationsScore +
                result.BesetzungsScore +
                result.ProfilScore;

            return result;
        }

        /// <summary>
        /// Adds a bonus only for the Howard Shore reference combined with the Fantasy direction;
        /// every other selection gets 0. Only one group branch can apply because gruppe is compared
        /// against distinct names. For Blechbläser with the text "french horn ensemble sustain" and
        /// size Groß the score is 7 + 9 + 3 + 4 = 23, inside the clamp of 0 to 24.
        /// </summary>
        private int CalculateComposerInfluenceScore(ScorePatchResult patch, string gruppe)
        {
            if (!_ausgewaehlteProfiReferenz.Equals("HOWARD SHORE", StringComparison.OrdinalIgnoreCase))
            {
                return 0;
            }

            if (!_ausgewaehlteMusikrichtung.Equals("Fantasy", StringComparison.OrdinalIgnoreCase))
            {
                return 0;
            }

            // All category values and the patch name are joined with spaces and lower-cased, and
            // the checks below are substring tests, so "bass" also matches "bassoon" and
            // "contrabass".
            string searchable = string.Join(" ", patch.Instrumente
                .Concat(patch.Funktionen)
                .Concat(patch.Artikulationen)
                .Concat(patch.Besetzungen)
                .Append(patch.PatchName))
                .ToLowerInvariant();

            int score = 0;

            if (gruppe.Equals("Streicher", StringComparison.OrdinalIgnoreCase))
            {
                score += 5;

                // Each condition adds its amount once, no matter how many of its words occur.
                if (searchable.Contains("low") ||
                    searchable.Contains("bass") ||
                    searchable.Contains("cello") ||
                    searchable.Contains("celli") ||
                    searchable.Contains("contrabass") ||
                    searchable.Contains("ensemble"))
                {
                    score += 8;
                }

                if (searchable.Contains("legato") ||
                    searchable.Contains("sustain"))
                {
                    score += 4;
                }
            }

            if (gruppe.Equals("Blechbläser", StringComparison.OrdinalIgnoreCase))
            {
                score += 7;

                if (searchable.Contains("horn") ||
                    searchable.Contains("french horn") ||
                    searchable.Contains("brass") ||
                    searchable.Contains("ensemble"))
                {
                    score += 9;
                }

                if (searchable.Contains("sustain") ||
                    searchable.Contains("legato"))
                {
                    score += 3;
                }
            }

            if (gruppe.Equals("Chor", StringComparison.OrdinalIgnoreCase))
            {
                score += 8;

                if (searchable.Contains("choir") ||
                    searchable.Contains("chor") ||
                    searchable.Contains("ensemble"))
                {
                    score += 7;
                }
            }

            if (gruppe.Equals("Holzbläser", StringComparison.OrdinalIgnoreCase))
            {
                if (searchable.Contains("solo") ||
                    searchable.Contains("flute") ||
                    searchable.Contains("flöte") ||
                    searchable.Contains("oboe") ||
                    searchable.Contains("clarinet"))
                {
                    score += 5;
                }
            }

            // The size bonus applies to every group, including groups without their own branch.
            if (_ausgewaehlteGroesse.Equals("Groß", StringComparison.OrdinalIgnoreCase) ||
                _ausgewaehlteGroesse.Equals("Monumental", StringComparison.OrdinalIgnoreCase))
            {
                if (searchable.Contains("ensemble") ||
                    searchable.Contains("section"))
                {
                    score += 4;
                }
            }

            return Math.Clamp(score, 0, 24);
        }

        /// <summary>
        /// Starts at 25 for a patch in exactly one instrument group and at 12 for none or several.
        /// Adds 20 if the text contains any word of the requested group and subtracts 12 for each
        /// other group with a matching word. One group, an own match and one foreign match give 25
        /// + 20 - 12 = 33; several groups with four foreign matches give 12 - 48 = -36, clamped to
        /// -30.
        /// </summary>
        private static int CalculateInstrumentScore(ScorePatchResult patch, string gruppe)
        {
            int score = patch.Instrumentengruppen.Count == 1 ? 25 : 12;

            // Only instrument attributes and the patch name are searched here, not functions,
            // articulations or ensemble tags.
            string searchable = string.Join(
                " ",
                patch.Instrumente.Append(patch.PatchName)).ToLowerInvariant();

            var wanted = GetInstrumentTokensForGroup(gruppe);

            if (wanted.Any(token => searchable.Contains(token)))
            {
                score += 20;
            }

            // The requested group is skipped case-insensitively; a group name outside these five
            // leaves all five as foreign groups.
            foreach (var otherGruppe in new[] { "Streicher", "Blechbläser", "Holzbläser", "Percussion", "Chor" })
            {
                if (otherGruppe.Equals(gruppe, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                var otherTokens = GetInstrumentTokensForGroup(otherGruppe);

                if (otherTokens.Any(token => searchable.Contains(token)))
                {
                    score -= 12;
                }
            }

            return Math.Clamp(score, -30, 45);
        }

        /// <summary>
        /// Ranks woodwind patches; every other group gets 0. The else-if chain scores only the
        /// first instrument found, so a patch mentioning both bassoon and flute gets 12, not 14.
        /// "Bassoon section" with a Monumental size and an aggressive fast selection reaches 12 +
        /// 10 + 4 = 26 and is clamped to 22; "flute solo" in a dense setting gives 2 - 6 = -4.
        /// </summary>
        private int CalculateInstrumentPrioritaetsScore(ScorePatchResult patch, string gruppe)
        {
            if (!gruppe.Equals("Holzbläser", StringComparison.OrdinalIgnoreCase))
            {
                return 0;
            }

            string searchable = string.Join(
                " ",
                patch.Instrumente.Concat(patch.Besetzungen).Append(patch.PatchName)).ToLowerInvariant();

            int score = 0;

            if (searchable.Contains("bassoon") || searchable.Contains("fagott"))
            {
                score += 12;
            }
            else if (searchable.Contains("piccolo"))
            {
                score += 8;
            }
            else if (searchable.Contains("oboe"))
            {
                score += 6;
            }
            else if (searchable.Contains("clarinet"))
            {
                score += 4;
            }
            else if (searchable.Contains("flute") || searchable.Contains("flöte"))
            {
                score += 2;
            }

            bool structural =
                _ausgewaehlteGroesse.Equals("Monumental", StringComparison.OrdinalIgnoreCase) ||
                _ausgewaehlteDichte.Equals("Dicht", StringComparison.OrdinalIgnoreCase) ||
                _ausgewaehlteDichte.Equals("Extrem dicht", StringComparison.OrdinalIgnoreCase);

            // The tempo test is a case-insensitive substring check, so any tempo text containing
            // "schnell" counts.
            bool aggressiveFast =
                _ausgewaehlteWirkung.Equals("Aggressiv", StringComparison.OrdinalIgnoreCase) &&
                _ausgewaehltesTempo.Contains("Schnell", StringComparison.OrdinalIgnoreCase);

            if (structural)
            {
                if (searchable.Contains("ensemble") || searchable.Contains("section"))
                {
                    score += 10;
                }

                if (searchable.Contains("solo"))
                {
                    score -= 6;
                }
            }

            if (aggressiveFast)
            {
                if (searchable.Contains("bassoon") || searchable.Contains("fagott"))
                {
                    score += 4;
                }
                else if (searchable.Contains("piccolo"))
                {
                    score += 3;
                }
            }

            return Math.Clamp(score, -12, 22);
        }

        /// <summary>
        /// Scores how the patch's functions fit the group. Percussion rewards impact first, then
        /// pulse or rhythm, then transitions, and gives 5 otherwise. Other groups lose 18 for any
        /// impact or transition function before melodic roles are looked at, so a patch with both
        /// "Hit" and "Melody" gets -18. A patch without functions gets 0 for any group.
        /// </summary>
        private static int CalculateRoleScore(ScorePatchResult patch, string gruppe)
        {
            string functions = string.Join(" ", patch.Funktionen).ToLowerInvariant();

            if (string.IsNullOrWhiteSpace(functions))
            {
                return 0;
            }

            // Substring tests on the joined text, so these flags also catch function names that
            // merely contain these words.
            bool impactFunction = functions.Contains("hit") || functions.Contains("impact");
            bool transitionFunction = functions.Contains("transition") || functions.Contains("riser") ||
                                      functions.Contains("fx");

            if (gruppe.Equals("Percussion", StringComparison.OrdinalIgnoreCase))
            {
                if (impactFunction)
                {
                    return 18;
                }

                if (functions.Contains("pulse") || functions.Contains("rhythmic"))
                {
                    return 14;
                }

                if (transitionFunction)
                {
                    return 10;
                }

                return 5;
            }

            if (impactFunction || transitionFunction)
            {
                return -18;
            }

            if (functions.Contains("melody") ||
                functions.Contains("theme") ||
                functions.Contains("support") ||
                functions.Contains("foundation") ||
                functions.Contains("ostinato") ||
                functions.Contains("accent"))
            {
                return 12;
            }

            return 4;
        }
    }
}
