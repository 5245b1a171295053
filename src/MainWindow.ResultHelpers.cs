/*
 * Holds lookup tables and small helpers for the analysis result view. Report values are read from
 * "Key: value" lines in an AnalysisSnapshot, and GetReportNumber and GetReportDouble both go
 * through GetReportValue before filtering characters. CreateResultMetric turns a label and value
 * into a bordered card using the snapshot's brushes, and CreateResultParagraph builds plain
 * wrapped text. The remaining helpers deduplicate inferred articulations, test token sets, and
 * classify a patch as legato from keywords in its search text.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrimeNex
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        // ===== Lookup tables =====
        private static readonly string[] MoodKeys = new[]
        {
            "HEROISCH","BEDROHLICH","AGGRESSIV","SPANNEND","DÜSTER","TRIUMPHIEREND",
            "MAGISCH","ABENTEUERLICH","MYSTISCH","AUTHENTISCH","ERZÄHLEND","ERHABEN",
            "DÜSTER / ERNST","DRAMATISCH","RÄTSELHAFT","UNHEIMLICH","EMOTIONAL","DRÄNGEND",
            "ERHABEN / MYSTISCH","FEIERLICH","KRIEGERISCH","TRIUMPHAL","SPANNUNGSVOLL",
            "Größe, Aufbruch und Mut · kraftvolle, strahlende Orchesterfarben.",
            "Unheilvolle Spannung und Gefahr · tiefe, dunkle Klangfarben.",
            "Wucht, Druck und kompromisslose Energie · treibt konsequent nach vorn.",
            "Aufbau von Spannung und Nervenkitzel · unvorhersehbar und fesselnd.",
            "Schwere, Schatten und dunkle Harmonik · tiefe Streicher und Klangflächen.",
            "Nähe, Gefühl und Entwicklung · warme Farben und ausdrucksstarke Bögen.",
            "Klangcharakter und musikalische Wirkung gezielt formen."
        };


        /// <summary>
        /// Folder names matched case-insensitively through StringComparer.OrdinalIgnoreCase, so
        /// "Cache" and "CACHE" both count as members of this set.
        /// </summary>
        private static readonly HashSet<string> InvalidKontaktLibraryRootNames = new HashSet<string>(
            new[]
            {
                ".pulse", "pulse", "extract", "extracted", "cache", "temp", "tmp", "resources", "resource", "data"
            },
            StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Windows-Systemordner nie indexieren.
        /// </summary>
        private static readonly HashSet<string> ExcludedKontaktSystemDirectories = new HashSet<string>(
            new[]
            {
                "$RECYCLE.BIN", "System Volume Information", "DeliveryOptimization", "$WinREAgent",
                "$Windows.~BT", "$Windows.~WS", "Recovery", "Config.Msi", "MSOCache",
                "PerfLogs", "WindowsApps", "WpSystem"
            },
            StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Maps German PDF text to replacements, with four entries per key in English, French,
        /// Spanish and Italian order. Keys use ordinal comparison, so case and trailing spaces must
        /// match exactly. That is why both the mixed-case and upper-case forms of a heading are
        /// listed as separate keys, and why a sentence fragment with a trailing space only matches
        /// text that also ends in that space.
        /// </summary>
        private static readonly Dictionary<string, string[]> PdfTranslationMap = new Dictionary<string, string[]>(
            StringComparer.Ordinal)
        {
            { "Persönliche KI-Beratung", new[] { "Personal AI guidance", "Conseil IA personnel", "Asesoramiento IA personal", "Consulenza IA personale" } },
            { "PERSÖNLICHE KI-BERATUNG", new[] { "PERSONAL AI GUIDANCE", "CONSEIL IA PERSONNEL", "ASESORAMIENTO IA PERSONAL", "CONSULENZA IA PERSONALE" } },
            { "Dein musikalischer Fahrplan", new[] { "Your musical roadmap", "Votre feuille de route musicale", "Tu hoja de ruta musical", "Il tuo percorso musicale" } },
            { "Vom CORTEX-Orchestrierungsplan zur konkreten musikalischen Entscheidung ", new[] { "From the CORTEX orchestration plan to concrete musical choices ", "Du plan orchestral CORTEX aux choix musicaux concrets ", "Del plan de orquestación CORTEX a decisiones musicales concretas ", "Dal piano orchestrale CORTEX alle scelte musicali concrete " } },
            { "- mit Empfehlungen aus deinem eigenen Library-Bestand.", new[] { "- with recommendations from your own libraries.", "- avec des recommandations de vos bibliothèques.", "- con recomendaciones de tus bibliotecas.", "- con consigli dalle tue librerie." } },
            { "MUSIKALISCHES PROFIL", new[] { "MUSICAL PROFILE", "PROFIL MUSICAL", "PERFIL MUSICAL", "PROFILO MUSICALE" } },
            { "KLANGREFERENZ", new[] { "SOUND REFERENCE", "RÉFÉRENCE SONORE", "REFERENCIA SONORA", "RIFERIMENTO SONORO" } },
            { "Eigener Weg", new[] { "Own path", "Voie personnelle", "Camino propio", "Percorso personale" } },
            { "BERATUNGSSTATUS", new[] { "GUIDANCE STATUS", "ÉTAT DU CONSEIL", "ESTADO DEL ASESORAMIENTO", "STATO DELLA CONSULENZA" } },
            { "Weiterentwicklung:", new[] { "Development:", "Évolution :", "Desarrollo:", "Sviluppo:" } },
            { "Keine zusätzliche Richtung gewählt", new[] { "No additional direction selected", "Aucune orientation supplémentaire", "Sin dirección adicional", "Nessuna direzione aggiuntiva" } },
            { "BrimeNex · CORTEX-Beratung", new[] { "BrimeNex · CORTEX guidance", "BrimeNex · Conseil CORTEX", "BrimeNex · Asesoramiento CORTEX", "BrimeNex · Consulenza CORTEX" } },
            { "Der ursprüngliche CORTEX-Plan bleibt unverändert die Ausgangsbasis.", new[] { "The original CORTEX plan remains the starting point.", "Le plan CORTEX initial reste la base.", "El plan CORTEX original sigue siendo la base.", "Il piano CORTEX originale resta la base." } },
            { "Musikalische Empfehlung", new[] { "Musical recommendation", "Recommandation musicale", "Recomendación musical", "Consiglio musicale" } },
            { "MEINE MUSIKALISCHE EMPFEHLUNG", new[] { "MY MUSICAL RECOMMENDATION", "MA RECOMMANDATION MUSICALE", "MI RECOMENDACIÓN MUSICAL", "IL MIO CONSIGLIO MUSICALE" } },
            { "MUSIKALISCHE EMPFEHLUNG – FORTSETZUNG", new[] { "MUSICAL RECOMMENDATION - CONT.", "RECOMMANDATION - SUITE", "RECOMENDACIÓN - CONT.", "CONSIGLIO - SEGUITO" } },
            { "GEWÄHLTE WEITERENTWICKLUNG", new[] { "SELECTED DEVELOPMENT", "ÉVOLUTION CHOISIE", "DESARROLLO ELEGIDO", "SVILUPPO SCELTO" } },
            { "Gewählte Weiterentwicklung", new[] { "Selected development", "Évolution choisie", "Desarrollo elegido", "Sviluppo scelto" } },
            { "WEITERENTWICKLUNG – FORTSETZUNG", new[] { "DEVELOPMENT - CONT.", "ÉVOLUTION - SUITE", "DESARROLLO - CONT.", "SVILUPPO - SEGUITO" } },
            { "Persönliche Rollen- und Patchentscheidungen", new[] { "Personal role and patch choices", "Choix personnels des rôles et patches", "Elecciones personales de roles y patches", "Scelte personali di ruoli e patch" } },
            { "DEINE KONKRETEN KLANGENTSCHEIDUNGEN", new[] { "YOUR SOUND CHOICES", "VOS CHOIX SONORES", "TUS ELECCIONES SONORAS", "LE TUE SCELTE SONORE" } },
            { "CORTEX-EMPFEHLUNG", new[] { "CORTEX RECOMMENDATION", "CONSEIL CORTEX", "RECOMENDACIÓN CORTEX", "CONSIGLIO CORTEX" } },
            { "PERSÖNLICH · ERSTWAHL", new[] { "PERSONAL · FIRST CHOICE", "PERSONNEL · PREMIER CHOIX", "PERSONAL · PRIMERA OPCIÓN", "PERSONALE · PRIMA SCELTA" } },
            { "PERSÖNLICH · ALTERNATIVE", new[] { "PERSONAL · ALTERNATIVE", "PERSONNEL · ALTERNATIVE", "PERSONAL · ALTERNATIVA", "PERSONALE · ALTERNATIVA" } },
            { "PERSÖNLICH FESTGELEGT", new[] { "PERSONALLY SELECTED", "CHOIX PERSONNEL", "ELECCIÓN PERSONAL", "SCELTA PERSONALE" } },
            { "WARUM DIESE WAHL?", new[] { "WHY THIS CHOICE?", "POURQUOI CE CHOIX ?", "¿POR QUÉ ESTA ELECCIÓN?", "PERCHÉ QUESTA SCELTA?" } },
            { "CORTEX-ERSTWAHL", new[] { "CORTEX FIRST CHOICE", "PREMIER CHOIX CORTEX", "PRIMERA OPCIÓN CORTEX", "PRIMA SCELTA CORTEX" } },
            { "ALTERNATIVE", new[] { "ALTERNATIVE", "ALTERNATIVE", "ALTERNATIVA", "ALTERNATIVA" } },
            { "Zusammenfassung", new[] { "Summary", "Résumé", "Resumen", "Riepilogo" } },
            { "DEINE BERATUNG IST DOKUMENTIERT.", new[] { "YOUR GUIDANCE IS DOCUMENTED.", "VOTRE CONSEIL EST DOCUMENTÉ.", "TU ASESORAMIENTO ESTÁ DOCUMENTADO.", "LA TUA CONSULENZA È DOCUMENTATA." } },
            { "Dieses Dokument hält das musikalische Profil, die CORTEX-Empfehlung, ", new[] { "This document records your musical profile, CORTEX recommendations, ", "Ce document présente votre profil musical, les conseils CORTEX, ", "Este documento recoge tu perfil musical, las recomendaciones CORTEX, ", "Questo documento riporta il profilo musicale, i consigli CORTEX, " } },
            { "deine gewünschte Weiterentwicklung und die konkreten Klangentscheidungen ", new[] { "your chosen development and specific sound choices ", "votre évolution choisie et vos décisions sonores ", "el desarrollo elegido y las decisiones sonoras ", "lo sviluppo scelto e le decisioni sonore " } },
            { "aus deinem persönlichen Library-Bestand fest.", new[] { "from your own libraries.", "issues de vos bibliothèques.", "de tus propias bibliotecas.", "dalle tue librerie." } },
            { "BERATUNGSÜBERSICHT", new[] { "GUIDANCE OVERVIEW", "RÉSUMÉ DU CONSEIL", "RESUMEN DEL ASESORAMIENTO", "RIEPILOGO DELLA CONSULENZA" } },
            { "Originaler CORTEX-Plan", new[] { "Original CORTEX plan", "Plan CORTEX initial", "Plan CORTEX original", "Piano CORTEX originale" } },
            { "Die Beratung ist eine musikalische Entscheidungshilfe. ", new[] { "This guidance supports your musical decisions. ", "Ce conseil vous aide à prendre vos décisions musicales. ", "Este asesoramiento apoya tus decisiones musicales. ", "Questa consulenza supporta le tue scelte musicali. " } },
            { "Sie dokumentiert keine starre Vorgabe, sondern einen nachvollziehbaren ", new[] { "It records a flexible, transparent ", "Il présente une base de travail souple et compréhensible ", "Documenta una base de trabajo flexible y comprensible ", "Documenta una base di lavoro flessibile e comprensibile " } },
            { "Arbeitsstand für deine weitere Komposition und Orchestrierung.", new[] { "basis for your composition and orchestration.", "pour poursuivre la composition et l’orchestration.", "para continuar la composición y orquestación.", "per proseguire composizione e orchestrazione." } },
            { "CORTEX analysiert. Die Beratung übersetzt. Du entscheidest.", new[] { "CORTEX analyzes. Guidance interprets. You decide.", "CORTEX analyse. Le conseil interprète. Vous décidez.", "CORTEX analiza. El asesoramiento interpreta. Tú decides.", "CORTEX analizza. La consulenza interpreta. Tu decidi." } },
            { "STREICHER", new[] { "STRINGS", "CORDES", "CUERDAS", "ARCHI" } },
            { "BLECHBLÄSER", new[] { "BRASS", "CUIVRES", "METALES", "OTTONI" } },
            { "HOLZBLÄSER", new[] { "WOODWINDS", "BOIS", "MADERAS", "LEGNI" } },
            { "CHOR", new[] { "CHOIR", "CHOEUR", "CORO", "CORO" } },
            { "Du hast diese Klangfarbe persönlich gewählt. ", new[] { "You personally selected this timbre. ", "Vous avez choisi ce timbre. ", "Has elegido este timbre. ", "Hai scelto questo timbro. " } },
            { "Du hast diesen Patch persönlich für diese musikalische Rolle festgelegt.", new[] { "You selected this patch for this musical role.", "Vous avez choisi ce patch pour ce rôle musical.", "Has elegido este patch para esta función musical.", "Hai scelto questa patch per questo ruolo musicale." } }
        };

        /// <summary>
        /// Builds a light-gray, wrapping text block with a 12-unit bottom margin so consecutive
        /// paragraphs stack with a gap; size defaults to 14.
        /// </summary>
        internal static TextBlock CreateResultParagraph(string text, double size = 14)
        {
            // A new TextBlock is created on each call, so the result can be added to exactly one
            // parent panel.
            return new TextBlock
            {
                Text = text,
                Foreground = Brushes.LightGray,
                FontSize = size,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 12)
            };
        }

        /// <summary>
        /// The report lines and theme brushes of one built analysis page, handed to its card
        /// helpers.
        /// </summary>
        private struct AnalysisSnapshot
        {
            /// <summary>
            /// Report text lines searched by GetReportValue; must not be null, since FirstOrDefault
            /// throws on a null source.
            /// </summary>
            public List<string> lines;
            /// <summary>
            /// Brush for the small upper-case labels on metric cards.
            /// </summary>
            public Brush muted;
            /// <summary>
            /// Background brush of metric cards.
            /// </summary>
            public Brush panel;
            /// <summary>
            /// Border brush of metric cards.
            /// </summary>
            public Brush line;
        }

        /// <summary>The articulations inferred so far for one patch.</summary>
        private struct OrchestrationPreferenceState
        {
            /// <summary>
            /// Collected articulation names; AddUniqueText keeps it free of case-insensitive
            /// duplicates.
            /// </summary>
            public List<string> inferred;
        }

        /// <summary>The word set of one patch text.</summary>
        private struct ScoreTokenSet
        {
            /// <summary>
            /// Words looked up by ContainsAny; case sensitivity depends on the comparer the set was
            /// built with.
            /// </summary>
            public HashSet<string> words;
        }

        /// <summary>
        /// Returns the text after the first colon of the first line starting with "prefix:", or "—"
        /// when no line matches. Example: prefix "Tempo" with line "  Tempo: 120 BPM" yields "120
        /// BPM".
        /// </summary>
        private static string GetReportValue(string prefix, ref AnalysisSnapshot snapshot)
        {
            // The display label "Library-Score" is looked up under the report key "LibraryScore";
            // every other prefix is used as given.
            string reportKey = prefix.Equals("Library-Score", StringComparison.OrdinalIgnoreCase)
                ? "LibraryScore"
                : prefix;
            // Leading whitespace is ignored and the comparison is case-insensitive, so "  tempo:
            // 90" matches prefix "Tempo"; only the first match counts when a key repeats.
            string? line = snapshot.lines.FirstOrDefault(x =>
                x.TrimStart().StartsWith(reportKey + ":", StringComparison.OrdinalIgnoreCase));
            if (string.IsNullOrWhiteSpace(line)) return "—";

            // The first colon is the one right after the key, so colons inside the value, such as
            // "3:4", are kept.
            int colon = line.IndexOf(':');
            if (colon < 0) return line.Trim();
            return line.Substring(colon + 1).Trim();
        }

        /// <summary>
        /// Extracts an integer by keeping only the digit characters of the report value and joining
        /// them. "120 BPM" gives 120, "3-5" gives 35, and a minus sign is dropped. A missing value
        /// ("—") or a number too large for int gives 0.
        /// </summary>
        private static int GetReportNumber(string prefix, ref AnalysisSnapshot snapshot)
        {
            // Digits anywhere in the value are concatenated, so separate numbers merge into one.
            string value = new string(GetReportValue(prefix, ref snapshot).Where(char.IsDigit).ToArray());
            return int.TryParse(value, out int n) ? n : 0;
        }

        /// <summary>
        /// Extracts a decimal from the report value, accepting either comma or dot as the decimal
        /// separator.
        /// </summary>
        private static double GetReportDouble(string prefix, ref AnalysisSnapshot snapshot)
        {
            // Commas become dots before filtering, so "87,5 %" reduces to "87.5". A value with
            // both separators, such as "1.234,5", becomes "1.234.5", fails to parse and yields 0.
            string value = new string(GetReportValue(prefix, ref snapshot)
                .Replace(",", ".")
                .Where(c => char.IsDigit(c) || c == '.')
                .ToArray());
            // Invariant culture makes the dot the decimal separator regardless of system locale;
            // any parse failure, including an empty string, returns 0.
            return double.TryParse(value, System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture, out double n) ? n : 0;
        }

        /// <summary>
        /// Builds a metric card: the label in upper case and muted color above the value in the
        /// accent color, inside a rounded, bordered panel using the snapshot's panel and line
        /// brushes.
        /// </summary>
        private static Border CreateResultMetric(string label, string value,
            Brush accent, ref AnalysisSnapshot snapshot)
        {
            var stack = new StackPanel();
            // The label is upper-cased here, so callers may pass it in any case.
            stack.Children.Add(new TextBlock
            {
                Text = label.ToUpperInvariant(),
                Foreground = snapshot.muted,
                FontSize = 9.2,
                FontWeight = FontWeights.Bold
            });
            // The value is shown as given, including the "—" placeholder that GetReportValue
            // returns for missing keys.
            stack.Children.Add(new TextBlock
            {
                Text = value,
                Foreground = accent,
                FontSize = 21,
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 4, 0, 0)
            });

            // MinWidth 180 with right and bottom margins of 10 keeps cards a uniform minimum size
            // with gaps when placed side by side in a wrapping container.
            return new Border
            {
                MinWidth = 180,
                Margin = new Thickness(0, 0, 10, 10),
                Padding = new Thickness(13, 11, 13, 11),
                Background = snapshot.panel,
                BorderBrush = snapshot.line,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Child = stack
            };
        }

        /// <summary>
        /// Click handler that switches the result view to the technical tab; sender and event
        /// arguments are not used.
        /// </summary>
        private void NavigateDatabaseControls_Click(object sender, RoutedEventArgs e)
        {
            SelectTechnicalResultTab();
        }

        /// <summary>
        /// Adds the value only if no entry equal to it ignoring case exists yet. "Legato" is
        /// skipped when "legato" is already present. The check scans the whole list on each call.
        /// </summary>
        private static void AddUniqueText(string value, ref OrchestrationPreferenceState prefs)
        {
            if (!prefs.inferred.Contains(value, StringComparer.OrdinalIgnoreCase))
                prefs.inferred.Add(value);
        }

        /// <summary>
        /// True when at least one of the given tokens is in the word set; an empty token array
        /// gives false.
        /// </summary>
        private static bool ContainsAny(string[] tokens, ref ScoreTokenSet sourceTokens)
        {
            return tokens.Any(sourceTokens.words.Contains);
        }

        /// <summary>
        /// Classifies a patch as legato when its search text names a sustained or expressive
        /// articulation and names no short articulation.
        /// </summary>
        private static bool PatchLooksLikeLegato(ScorePatchResult patch)
        {
            // Contains below is ordinal and case-sensitive, so only the exact lower-case spellings
            // are matched in this text.
            string searchText = BuildPatchSearchText(patch);
            // Plain substring matching, so "long" also matches inside longer words such as
            // "belong", and "sustained" is already covered by "sustain".
            bool legatoLike = searchText.Contains("legato") ||
                              searchText.Contains("sustain") ||
                              searchText.Contains("sustained") ||
                              searchText.Contains("long") ||
                              searchText.Contains("expressive") ||
                              searchText.Contains("expression");
            // Any short term vetoes the result. For example, "legato short" has legatoLike true
            // and shortOnly true, so the patch is not treated as legato.
            bool shortOnly = searchText.Contains("staccato") ||
                             searchText.Contains("spiccato") ||
                             searchText.Contains("short");
            // Both conditions must hold: text with no legato-like term returns false even when it
            // has no short term either.
            return legatoLike && !shortOnly;
        }
    }
}
