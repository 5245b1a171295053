/*
 * Builds the text, icons and PDF drawing pieces for an orchestration recommendation. The first
 * half draws a small vector icon for an instrument group and picks a same-family alternative patch
 * for a role that is already filled. It also turns scores and the user's chosen profile fields
 * into German advice text, and keeps a copy of the last plan and patch list. The second half
 * converts strings to single-byte PDF text and writes raw content-stream operators for rectangles,
 * lines, text runs and wrapped paragraphs into a StringBuilder page supplied by the caller.
 * Paragraph output calls WrapPdfText, then PdfText, EscapePdfText and NormalizePdfText in turn,
 * and y drops as each line is written.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using Microsoft.Win32;

namespace BrimeNex
{
    public partial class MainWindow : Window
    {
        #region ORCHESTRA PATCH DECISION ENGINE

        /// <summary>
        /// Turns a group name into a frozen 320 by 120 drawing: a graphite background, then the
        /// motif of the first keyword that matches. Highlighted strokes use the 4-wide cyan pen and
        /// the rest use the 2-wide steel pen.
        /// </summary>
        private static ImageSource CreateGroupVectorImage(string gruppe)
        {
            // Null becomes empty, matches no keyword and falls through to the default motif.
            // Matching is by substring in this fixed order, so a name containing both "blech" and
            // "holz" takes the blech branch.
            string key = (gruppe ?? string.Empty).Trim().ToLowerInvariant();

            var drawing = new DrawingGroup();
            Brush graphite = new SolidColorBrush(Color.FromRgb(24, 31, 37));
            Brush cyan = new SolidColorBrush(Color.FromRgb(0, 174, 239));
            Brush steel = new SolidColorBrush(Color.FromRgb(103, 124, 139));
            // The background goes in first because children paint in order, so every later
            // geometry lies on top of it.
            drawing.Children.Add(new GeometryDrawing(graphite, null, new RectangleGeometry(new Rect(0, 0, 320, 120))));
            Pen activePen = new Pen(cyan, 4);
            Pen passivePen = new Pen(steel, 2);

            if (key.Contains("streicher"))
            {
                // Five lines start at y 28, 42, 56, 70 and 84. Each end tilts 6 points down for
                // even i and 6 up for odd i, and only the first three lines use the active pen.
                for (int i = 0; i < 5; i++)
                {
                    double y = 28 + i * 14;
                    drawing.Children.Add(new GeometryDrawing(null, i < 3 ? activePen : passivePen, new LineGeometry(new Point(28, y), new Point(292, y + (i % 2 == 0 ? 6 : -6)))));
                }
                // This ellipse is centred at (72, 60) with radii 25 and 38, so it overlaps the
                // left ends of the lines.
                drawing.Children.Add(new GeometryDrawing(null, activePen, new EllipseGeometry(new Point(72, 60), 25, 38)));
            }
            else if (key.Contains("blech"))
            {
                // The path string uses the WPF path mini-language: a move followed by two cubic
                // Bézier segments.
                drawing.Children.Add(new GeometryDrawing(null, activePen, Geometry.Parse("M 45,60 C 95,15 165,18 205,52 C 235,78 265,80 296,55")));
                drawing.Children.Add(new GeometryDrawing(null, passivePen, new EllipseGeometry(new Point(246, 60), 42, 30)));
            }
            else if (key.Contains("holz"))
            {
                for (int j = 0; j < 3; j++)
                {
                    // Line tops sit at x 78, 150 and 222, and each line leans 12 points left at
                    // the bottom. Only the middle line (j == 1) is highlighted.
                    double x = 78 + j * 72;
                    drawing.Children.Add(new GeometryDrawing(null, j == 1 ? activePen : passivePen, new LineGeometry(new Point(x, 20), new Point(x - 12, 100))));
                    for (int k = 0; k < 4; k++)
                    {
                        // Each line gets four dots at y 38, 54, 70 and 86, set 4 points left of
                        // the line's top x, with colours alternating cyan and steel.
                        drawing.Children.Add(new GeometryDrawing(k % 2 == 0 ? cyan : steel, null, new EllipseGeometry(new Point(x - 4, 38 + k * 16), 4, 4)));
                    }
                }
            }
            else if (key.Contains("percussion"))
            {
                // Two ellipses and a crossing diagonal. The larger left ellipse and the diagonal
                // use the active pen.
                drawing.Children.Add(new GeometryDrawing(null, activePen, new EllipseGeometry(new Point(112, 63), 52, 38)));
                drawing.Children.Add(new GeometryDrawing(null, passivePen, new EllipseGeometry(new Point(222, 63), 40, 30)));
                drawing.Children.Add(new GeometryDrawing(null, activePen, new LineGeometry(new Point(76, 20), new Point(154, 100))));
            }
            else if (key.Contains("chor"))
            {
                for (int v = 0; v < 5; v++)
                {
                    // Five figures at x 64, 112, 160, 208 and 256. Only the middle one (v == 2)
                    // gets a cyan head and the active stem.
                    double x = 64 + v * 48;
                    drawing.Children.Add(new GeometryDrawing(v == 2 ? cyan : steel, null, new EllipseGeometry(new Point(x, 38), 10, 10)));
                    drawing.Children.Add(new GeometryDrawing(null, v == 2 ? activePen : passivePen, new LineGeometry(new Point(x, 50), new Point(x, 94))));
                }
            }
            else
            {
                // Eight segments sample a sine at 1.2-radian steps, 28 points above and below y
                // 60. Segments are 25 wide but start 38 apart, leaving 13-point gaps. For i = 0
                // the segment runs from (25, 60) to (50, about 86.1).
                for (int i = 0; i < 8; i++)
                {
                    double x1 = 25 + i * 38;
                    double y1 = 60 + Math.Sin(i * 1.2) * 28;
                    double x2 = x1 + 25;
                    double y2 = 60 + Math.Sin((i + 1) * 1.2) * 28;
                    drawing.Children.Add(new GeometryDrawing(null, i % 2 == 0 ? activePen : passivePen, new LineGeometry(new Point(x1, y1), new Point(x2, y2))));
                }
            }

            var image = new DrawingImage(drawing);
            // Freezing locks the whole drawing tree against changes so the image can be shared,
            // including across threads. If any sub-object cannot be frozen, the image is returned
            // unfrozen.
            if (image.CanFreeze) image.Freeze();

            return image;
        }

        /// <summary>
        /// Uses the same keyword order as the icon, without trimming and with an extra "synth"
        /// case. The first substring match wins, and null or unmatched names get the generic
        /// phrase.
        /// </summary>
        private static string GetGroupDescriptor(string gruppe)
        {
            string key = (gruppe ?? string.Empty).ToLowerInvariant();

            if (key.Contains("streicher")) return "Fundament, Bewegung und klangliche Breite";
            if (key.Contains("blech")) return "Gewicht, Akzente und dramaturgische Energie";
            if (key.Contains("holz")) return "Farbe, Gegenstimmen und melodische Kontur";
            if (key.Contains("percussion")) return "Impuls, Rhythmus und zusätzliche Textur";
            if (key.Contains("chor")) return "Emotionale Vergrößerung und epische Tiefe";
            if (key.Contains("synth")) return "Atmosphäre, Bewegung und moderne Textur";

            return "Rollenbasierte musikalische Aufgabenverteilung";
        }

        /// <summary>
        /// Picks one replacement for a role whose first patch is already chosen. Each candidate is
        /// scored with CalculateOrchestraFinalScore and must come within 20 points of the chosen
        /// score: a chosen 85 keeps candidates at 65 or above. Ranking uses final score plus role
        /// suitability, then a different library first (true sorts before false when descending),
        /// then hit count, then library and patch name as a stable tie-break. Returns null when
        /// nothing passes.
        /// </summary>
        private OrchestraPatchRecommendation FindServiceAlternative(
            string gruppe,
            OrchestrationPlanItem selected,
            List<ScorePatchResult> allPatches)
        {
            ScorePatchResult first = selected.Recommendation.Patch;
            // The first patch's instrument family is worked out once here and passed to every
            // suitability check. An empty family lifts the family rule.
            string firstFamily = GetServiceInstrumentFamily(BuildPatchSearchText(first));
            string firstSoundKey = BuildRecommendationDiversityKey(first);

            // Candidates are dropped if they share the PatchID, the diversity key, or the trimmed
            // library plus patch name (ignoring case) with the first patch. They are also dropped
            // if they are not listed under this group or fail IsSuitableServiceAlternative.
            return allPatches
                .Where(p => p.PatchID != first.PatchID)
                .Where(p => !BuildRecommendationDiversityKey(p).Equals(firstSoundKey, StringComparison.OrdinalIgnoreCase))
                .Where(p => !(string.Equals(p.LibraryName?.Trim(), first.LibraryName?.Trim(), StringComparison.OrdinalIgnoreCase) &&
                              string.Equals(p.PatchName?.Trim(), first.PatchName?.Trim(), StringComparison.OrdinalIgnoreCase)))
                .Where(p => p.Instrumentengruppen.Contains(gruppe))
                .Where(p => IsSuitableServiceAlternative(p, selected, firstFamily))
                .Select(p => new OrchestraPatchRecommendation
                {
                    Patch = p,
                    Score = CalculateOrchestraFinalScore(p, gruppe)
                })
                .Where(x => x.Score.FinalScore >= selected.Recommendation.Score.FinalScore - 20)
                .OrderByDescending(x => x.Score.FinalScore + CalculateRoleSuitabilityScore(
                    x.Patch,
                    selected.PositiveRoleWeights,
                    selected.NegativeRoleWeights))
                .ThenByDescending(x => !string.Equals(x.Patch.LibraryName, first.LibraryName, StringComparison.OrdinalIgnoreCase))
                .ThenByDescending(x => x.Patch.TrefferAnzahl)
                .ThenBy(x => x.Patch.LibraryName)
                .ThenBy(x => x.Patch.PatchName)
                .FirstOrDefault();
        }

        /// <summary>
        /// Returns false at the first rule that fails and true only when all four checks pass: role
        /// fit, instrument family, sustain in slow flowing profiles, and no harsh effects in
        /// intimate sparse settings.
        /// </summary>
        private bool IsSuitableServiceAlternative(ScorePatchResult patch, OrchestrationPlanItem selected, string firstFamily)
        {
            // The role-fit threshold of 8 applies only when the role defines positive weights.
            // Roles without them skip this check entirely.
            if (selected.PositiveRoleWeights.Count > 0 &&
                CalculateRoleSuitabilityScore(patch, selected.PositiveRoleWeights, selected.NegativeRoleWeights) < 8)
            {
                return false;
            }

            string patchText = BuildPatchSearchText(patch);
            string alternativeFamily = GetServiceInstrumentFamily(patchText);
            // If the first patch named no known instrument, any family passes. Otherwise the
            // family must match exactly, so a cello first patch allows only cello alternatives.
            if (firstFamily.Length > 0 && alternativeFamily != firstFamily)
            {
                return false;
            }

            // Both profile fields are dereferenced, so they must be set before this runs. The
            // comparison ignores case.
            bool slowFlowing = _ausgewaehlteBewegung.Equals("Fließend", StringComparison.OrdinalIgnoreCase) &&
                               _ausgewaehltesTempo.Equals("Langsam", StringComparison.OrdinalIgnoreCase);
            // Tokens match whole words only. "Violins Spiccato" splits into violins and spiccato
            // and counts as clearly short.
            bool clearlyShort = HasServiceToken(patchText, "short", "staccato", "spiccato");
            // Either role flag is enough to reject a clearly short patch when the profile is both
            // flowing and slow.
            if (slowFlowing && (selected.RequireSustainedInSlowFlowingProfile || selected.RejectClearlyShortInSlowFlowingProfile) && clearlyShort)
            {
                return false;
            }

            // Only the stronger flag also demands a sustained-style word. A patch with no
            // articulation word at all fails here.
            if (slowFlowing &&
                selected.RequireSustainedInSlowFlowingProfile &&
                !HasServiceToken(patchText, "legato", "sustain", "sustains", "sustained", "long", "expressive", "expression"))
            {
                return false;
            }

            bool intimate = _ausgewaehlteGroesse.Equals("Intim", StringComparison.OrdinalIgnoreCase);
            // "Reduced" means either open density in the profile or a role name containing
            // "Dezent", compared ignoring case.
            bool openOrReduced = _ausgewaehlteDichte.Equals("Offen", StringComparison.OrdinalIgnoreCase) ||
                                 selected.Role.Contains("Dezent", StringComparison.OrdinalIgnoreCase);
            bool hasHarshEffectToken = HasServiceToken(patchText,
                "rip", "rips", "fall", "falls", "fx", "effect", "effects", "flutter",
                "blast", "impact", "impacts", "hit", "hits", "taiko", "taikos", "taikosolohi",
                "fff", "fortissimo", "sforzando", "sforzato", "epic", "giant");
            // All three conditions must hold. An intimate profile with dense writing and a
            // non-Dezent role still accepts effect patches.
            if (intimate && openOrReduced && hasHarshEffectToken)
            {
                return false;
            }

            return true;
        }

        private static bool HasServiceToken(string text, params string[] tokens)
        {
            // Splits the text into runs of letters and digits and lowercases them. "Brass_Rips-FX"
            // yields brass, rips and fx, because underscores and hyphens break words. A token
            // matches only as a whole word.
            HashSet<string> words = Regex.Matches(text, @"[\p{L}\p{N}]+")
                .Select(x => x.Value.ToLowerInvariant())
                .ToHashSet(StringComparer.Ordinal);
            return tokens.Any(words.Contains);
        }

        private static string GetServiceInstrumentFamily(string text)
        {
            // Uses the same tokenization as HasServiceToken. The first family in the fixed check
            // order wins, so text with both "cello" and "bass" returns cello, and "bassoon" is
            // caught before "bass".
            HashSet<string> words = Regex.Matches(text, @"[\p{L}\p{N}]+")
                .Select(x => x.Value.ToLowerInvariant())
                .ToHashSet(StringComparer.Ordinal);

            // The local function closes over the word set, so each family check is just a set
            // lookup.
            bool HasWord(params string[] tokens) => tokens.Any(words.Contains);

            if (HasWord("bassoon", "bassoons", "fagott", "contrabassoon")) return "bassoon";
            if (HasWord("oboe", "oboes")) return "oboe";
            if (HasWord("clarinet", "clarinets", "klarinette")) return "clarinet";
            if (HasWord("flute", "flutes", "flöte", "piccolo")) return "flute";
            if (HasWord("cello", "cellos", "celli", "violoncello")) return "cello";
            if (HasWord("violin", "violins", "violine")) return "violin";
            if (HasWord("viola", "violas", "bratsche")) return "viola";
            if (HasWord("trombone", "trombones", "posaune")) return "trombone";
            if (HasWord("trumpet", "trumpets", "trompete")) return "trumpet";
            if (HasWord("horn", "horns")) return "horn";
            if (HasWord("tuba", "tubas")) return "tuba";
            if (HasWord("bass", "basses", "kontrabass")) return "bass";
            return string.Empty;
        }

        private string BuildServiceReason(string gruppe, OrchestrationPlanItem item)
        {
            // Takes up to two non-blank articulations joined by " / ". If no instrument is listed,
            // the group name stands in for it.
            ScorePatchResult p = item.Recommendation.Patch;
            string artikulation = string.Join(" / ", p.Artikulationen.Where(x => !string.IsNullOrWhiteSpace(x)).Take(2));
            string instrument = p.Instrumente.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x)) ?? gruppe;

            // RoleScore bands: 18 and up is very strong, 10 to 17 is clear, and anything lower is
            // usable. For example, 12 gives "klare Rollenpassung".
            string roleMatch = item.RoleScore >= 18
                ? "sehr starke Rollenpassung"
                : item.RoleScore >= 10
                    ? "klare Rollenpassung"
                    : "brauchbare Rollenpassung";

            // The switch expression maps the score label to sentence case. Two labels get fixed
            // wording, and any other label is lowercased whole.
            return
                $"{instrument} · " +
                $"{(string.IsNullOrWhiteSpace(artikulation) ? "passender Klangcharakter" : "Artikulation " + artikulation)} · " +
                $"{roleMatch}. " +
                $"Für dein Profil {_ausgewaehlteWirkung} / {_ausgewaehlteBewegung} " +
                $"bewertet CORTEX diesen Patch als {GetScoreRecommendation(item.Recommendation.Score.FinalScore) switch { "PERFEKTE WAHL" => "perfekte Wahl", "ERGÄNZUNG" => "Ergänzung", var x => x.ToLowerInvariant() }}.";
        }

        private string BuildAlternativeReason(OrchestrationPlanItem selected, OrchestraPatchRecommendation alternative)
        {
            // A positive delta means the alternative scores lower. Alternatives from
            // FindServiceAlternative are within 20 points, and a negative delta, where the
            // alternative scores higher, lands in the first band.
            int delta = selected.Recommendation.Score.FinalScore - alternative.Score.FinalScore;
            string libraryHint = string.Equals(
                selected.Recommendation.Patch.LibraryName,
                alternative.Patch.LibraryName,
                StringComparison.OrdinalIgnoreCase)
                ? "aus derselben Library"
                : "aus einer anderen Library";

            // Bands: a delta of 5 or less is near-equal, 6 to 15 is good, and above 15 is a
            // reserve. For example, 80 against 72 gives 8 and the "Gute Alternative" wording.
            if (delta <= 5)
                return $"Nahezu gleichwertige Alternative {libraryHint}; ideal zum klanglichen Gegenhören.";

            if (delta <= 15)
                return $"Gute Alternative {libraryHint}; etwas geringere Profilpassung, aber musikalisch weiterhin belastbar.";

            return $"Reserve-Alternative {libraryHint}; sinnvoll, wenn du bewusst eine andere Klangfarbe ausprobieren möchtest.";
        }

        private string BuildMusicalConsultingText(Dictionary<string, List<OrchestrationPlanItem>> plan)
        {
            // Blank profile fields are replaced with placeholder words so the sentences still
            // read.
            string stueck = string.IsNullOrWhiteSpace(_ausgewaehlteMusikrichtung)
                ? "dein Stück"
                : _ausgewaehlteMusikrichtung;

            string wirkung = string.IsNullOrWhiteSpace(_ausgewaehlteWirkung)
                ? "gewählt"
                : _ausgewaehlteWirkung;

            string groesse = string.IsNullOrWhiteSpace(_ausgewaehlteGroesse)
                ? "gewählt"
                : _ausgewaehlteGroesse;

            string bewegung = string.IsNullOrWhiteSpace(_ausgewaehlteBewegung)
                ? "gewählt"
                : _ausgewaehlteBewegung;

            string dichte = string.IsNullOrWhiteSpace(_ausgewaehlteDichte)
                ? "gewählt"
                : _ausgewaehlteDichte;

            // Counts plan items across all groups. Groups holding 2, 3 and 1 items give 6 roles.
            int anzahlRollen = plan.Values.Sum(x => x.Count);

            StringBuilder sb = new StringBuilder();

            sb.AppendLine($"Für {stueck} mit dem Charakter „{wirkung}“ würde ich den CORTEX-Plan " +
                "nicht einfach vollständig gleichzeitig einsetzen.");
            sb.AppendLine();

            sb.AppendLine(
                $"Bei der Besetzungsgröße „{groesse}“, der Bewegung „{bewegung}“ und der Dichte „{dichte}“ " +
                "würde ich zunächst die tragenden Rollen klar hörbar etablieren und zusätzliche Farben erst mit der dramaturgischen Entwicklung öffnen.");

            sb.AppendLine();

            sb.AppendLine(
                $"CORTEX hat aktuell {anzahlRollen} musikalische Rollen mit konkreten Patches belegt. " +
                "Meine Empfehlung ist, diese Auswahl als orchestrales Material zu verstehen – nicht als Anweisung, alles von Takt 1 an gleichzeitig spielen zu lassen.");

            // These checks read the raw fields rather than the placeholder locals, so the fields
            // must be non-null here. Matching is a case-insensitive substring test.
            if (_ausgewaehlteWirkung.Contains("Bedroh", StringComparison.OrdinalIgnoreCase) ||
                _ausgewaehlteWirkung.Contains("Düster", StringComparison.OrdinalIgnoreCase))
            {
                sb.AppendLine();
                sb.AppendLine(
                    "Für die dunkle Wirkung würde ich das Fundament zunächst in den tiefen Registern verankern " +
                    "und helle Farben gezielt als Kontrast einsetzen. So bleibt für spätere Steigerungen noch deutlich hörbarer Raum.");
            }

            if (_ausgewaehlteBewegung.Contains("Wucht", StringComparison.OrdinalIgnoreCase))
            {
                sb.AppendLine();
                sb.AppendLine(
                    "Bei wuchtiger Bewegung sollten große Impulse nicht permanent laufen. " +
                    "Gezielte Akzente wirken stärker, wenn zwischen ihnen Luft bleibt.");
            }

            // Trim removes the trailing newline left by the last AppendLine.
            return sb.ToString().Trim();
        }

        private string BuildDirectionAdvice(string direction)
        {
            // Matches exact labels, case-sensitively. Any other string, including null, falls to
            // the default advice.
            switch (direction)
            {
                case "Dunkler":
                    return
                        "Ich würde den Schwerpunkt stärker auf tiefe Streicher, tiefes Blech und dunkle Texturen legen. " +
                        "Hohe Register zunächst reduzieren und erst später als Kontrast öffnen.";

                case "Größer":
                    return
                        "Ich würde die vorhandenen Rollen nicht einfach verdoppeln, sondern die Breite schrittweise erweitern: " +
                        "mehr Registerabdeckung, gezielte Blechstützen, zusätzliche Percussion und erst im Höhepunkt maximale Layer.";

                case "Aggressiver":
                    return
                        "Ich würde kürzere Artikulationen, härtere rhythmische Akzente und mehr Impulsenergie bevorzugen. " +
                        "Wichtig wäre dabei, die Transparenz nicht durch dauerhaftes Voll-Layering zu verlieren.";

                case "Emotionaler":
                    return
                        "Ich würde mehr Raum für lange Linien, Legato-Verbindungen und dynamische Entwicklung schaffen. " +
                        "Rhythmische Elemente könnten dafür etwas zurücktreten.";

                case "Reduzierter":
                    return
                        "Ich würde nur die wirklich tragenden Rollen behalten und Sekundärfarben zunächst entfernen. " +
                        "So entsteht mehr Raum für Motiv, Harmonie und einzelne charakteristische Instrumente.";

                case "Andere Klangfarbe":
                    return
                        "Ich würde die CORTEX-Rollen beibehalten, aber gezielt alternative Libraries oder Patches aus deinem Bestand " +
                        "mit ähnlicher Funktion und anderer Klangästhetik gegenüberstellen.";

                default:
                    return "Die bestehende CORTEX-Auswahl bleibt die Ausgangsbasis. Ich würde nur die musikalische Gewichtung verändern.";
            }
        }

        private void CacheAiRecommendationSession(
            Dictionary<string, List<OrchestrationPlanItem>> plan,
            List<ScorePatchResult> allPatches)
        {
            // Copies the dictionary and each list so later changes to the caller's collections
            // leave the cache unchanged. The new dictionary ignores case, so two source keys that
            // differ only in case throw here.
            _lastAiRecommendationPlan = plan.ToDictionary(
                x => x.Key,
                x => x.Value.ToList(),
                StringComparer.OrdinalIgnoreCase);
            _lastAiRecommendationPatches = allPatches.ToList();
        }
        #endregion

        // ================================================================
        // PDF WRITER
        // ================================================================

        private static string NormalizePdfText(string value)
        {
            // Swaps common typographic punctuation for ASCII so it survives single-byte output.
            // For example, „Text“ becomes "Text". Any other character above 255 becomes '?' later.
            return (value ?? string.Empty)
                .Replace("–", "-")
                .Replace("—", "-")
                .Replace("…", "...")
                .Replace("→", "->")
                .Replace("←", "<-")
                .Replace("✓", "OK")
                .Replace("•", "-")
                .Replace("„", "\"")
                .Replace("“", "\"")
                .Replace("”", "\"")
                .Replace("’", "'")
                .Replace("‘", "'");
        }

        /// <summary>
        /// Prepares text for a PDF literal string, where backslash and parentheses must be escaped.
        /// "(a)" becomes "\(a\)".
        /// </summary>
        private static string EscapePdfText(string value)
        {
            string normalized = NormalizePdfText(value);
            StringBuilder sb = new StringBuilder();

            foreach (char ch in normalized)
            {
                // Characters outside the Latin-1 range turn into '?' before the escape check, so
                // the escape rules only ever see single-byte characters.
                char safe = ch <= 255 ? ch : '?';
                if (safe == '\\' || safe == '(' || safe == ')')
                {
                    sb.Append('\\');
                }

                sb.Append(safe);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Produces one byte per normalized character, so the array length equals the normalized
        /// string length. Characters above 255 become '?'.
        /// </summary>
        private static byte[] EncodePdfLatin1(string value)
        {
            string normalized = NormalizePdfText(value);
            byte[] bytes = new byte[normalized.Length];

            for (int i = 0; i < normalized.Length; i++)
            {
                char c = normalized[i];
                bytes[i] = c <= 255 ? (byte)c : (byte)'?';
            }

            return bytes;
        }

        /// <summary>
        /// A greedy word wrap that counts characters, not glyph widths. A blank or whitespace-only
        /// paragraph adds an empty line, so blank lines are kept. A word longer than maxChars stays
        /// whole on its own line.
        /// </summary>
        private static List<string> WrapPdfText(string text, int maxChars)
        {
            List<string> result = new List<string>();
            string[] paragraphs = NormalizePdfText(text).Replace("\r\n", "\n").Split('\n');

            foreach (string paragraph in paragraphs)
            {
                string clean = paragraph.Trim();

                if (clean.Length == 0)
                {
                    result.Add(string.Empty);
                    continue;
                }

                string[] words = clean.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                StringBuilder line = new StringBuilder();

                foreach (string word in words)
                {
                    if (line.Length == 0)
                    {
                        line.Append(word);
                    }
                    else if (line.Length + 1 + word.Length <= maxChars)
                    {
                        line.Append(' ');
                        line.Append(word);
                    }
                    else
                    {
                        result.Add(line.ToString());
                        line.Clear();
                        line.Append(word);
                    }
                }

                if (line.Length > 0)
                {
                    result.Add(line.ToString());
                }
            }

            return result;
        }

        private static string PdfNumber(double value, string format = "0.###")
        {
            // Invariant culture keeps '.' as the decimal separator, which PDF needs even on a
            // German locale. "0.###" drops trailing zeros, so 1.0 prints as "1" and 0.5 as "0.5".
            return value.ToString(format, CultureInfo.InvariantCulture);
        }

        private static void PdfFillRect(StringBuilder page, double x, double y, double width, double height, double r, double g, double b)
        {
            // rg sets the fill colour from components in 0 to 1. re adds a rectangle from its
            // lower-left corner with the given width and height, and f fills it.
            page.AppendLine($"{PdfNumber(r)} {PdfNumber(g)} {PdfNumber(b)} rg {PdfNumber(x, "0.##")} {PdfNumber(y, "0.##")} {PdfNumber(width, "0.##")} {PdfNumber(height, "0.##")} re f");
        }

        private static void PdfStrokeRect(StringBuilder page, double x, double y, double width, double height, double r, double g, double b, double lineWidth = 1.0)
        {
            // RG sets the stroke colour and w the line width before re adds the rectangle and S
            // strokes its outline.
            page.AppendLine($"{PdfNumber(r)} {PdfNumber(g)} {PdfNumber(b)} RG {PdfNumber(lineWidth, "0.##")} w {PdfNumber(x, "0.##")} {PdfNumber(y, "0.##")} {PdfNumber(width, "0.##")} {PdfNumber(height, "0.##")} re S");
        }

        private static void PdfLine(StringBuilder page, double x1, double y1, double x2, double y2, double r, double g, double b, double lineWidth = 1.0)
        {
            // m moves to the start point, l adds a straight segment, and S strokes it in the given
            // colour and width.
            page.AppendLine($"{PdfNumber(r)} {PdfNumber(g)} {PdfNumber(b)} RG {PdfNumber(lineWidth, "0.##")} w {PdfNumber(x1, "0.##")} {PdfNumber(y1, "0.##")} m {PdfNumber(x2, "0.##")} {PdfNumber(y2, "0.##")} l S");
        }

        private static void PdfText(StringBuilder page, string value, double x, double y, double size, bool bold, double r, double g, double b)
        {
            // Text starting with "BrimeNex" is drawn in three runs so "IQ" appears in orange;
            // the offsets are hand-tuned advances of 4.835 (bold) or 4.557 (regular) ems for
            // "OrchaStra" and 1.056 ems for "IQ". At size 10 regular, "IQ" starts 45.57 points
            // right of x. Changing fonts F1/F2 shifts these runs out of line.
            if (value.StartsWith("BrimeNex", StringComparison.Ordinal))
            {
                PdfText(page, "OrchaStra", x, y, size, bold, r, g, b);
                double iqX = x + size * (bold ? 4.835 : 4.557);
                PdfText(page, "IQ", iqX, y, size, bold, 1.0, 0.60, 0.0);
                string suffix = value.Substring("BrimeNex".Length);
                if (suffix.Length > 0)
                    PdfText(page, suffix, iqX + size * 1.056, y, size, bold, r, g, b);
                return;
            }

            // Each call writes its own text object. The font names F1 (regular) and F2 (bold) must
            // exist in the page resources. Tm places the baseline at x, y, and Tj draws the
            // escaped string.
            page.AppendLine("BT");
            page.AppendLine($"/{(bold ? "F2" : "F1")} {PdfNumber(size, "0.##")} Tf");
            page.AppendLine($"{PdfNumber(r)} {PdfNumber(g)} {PdfNumber(b)} rg");
            page.AppendLine($"1 0 0 1 {PdfNumber(x, "0.##")} {PdfNumber(y, "0.##")} Tm");
            page.AppendLine($"({EscapePdfText(value)}) Tj");
            page.AppendLine("ET");
        }

        /// <summary>
        /// Draws wrapped lines from y downward and returns the y for the next content, one
        /// lineHeight below the last line. Three lines from 700 with lineHeight 12 sit at 700, 688
        /// and 676 and return 664.
        /// </summary>
        private static double PdfParagraph(StringBuilder page, string value, double x, double y, double size, double lineHeight, int maxChars, bool bold, double r, double g, double b, int maxLines = 100)
        {
            int used = 0;

            foreach (string line in WrapPdfText(value, maxChars))
            {
                // Once maxLines lines are drawn and more remain, one "..." line is added and the
                // loop stops. The output is therefore at most maxLines + 1 lines.
                if (used >= maxLines)
                {
                    PdfText(page, "...", x, y, size, bold, r, g, b);
                    y -= lineHeight;
                    break;
                }

                PdfText(page, line, x, y, size, bold, r, g, b);
                y -= lineHeight;
                used++;
            }

            return y;
        }

    }
}
