/*
 * Builds a multi-page A4 consultation PDF from an orchestration plan and the user's patch choices,
 * then saves it. Each page's content stream is collected in its own StringBuilder through the
 * drawing helpers, always starting with the shared page chrome. BuildConsultationPdf lays out a
 * title page, the wrapped recommendation text, the chosen direction (beside that text or on its
 * own pages), two role blocks per page and a summary page. BuildPdfDocument then wraps those
 * strings into numbered PDF objects with a cross-reference table and trailer. SaveConsultationPdf
 * asks for a path first, then builds, checks and writes, while PdfTr localizes the fixed German
 * strings according to AiAdviceLanguage.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;

namespace BrimeNex
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Call this first on a fresh page builder: PDF paints in stream order, and the full-page
        /// dark fill would cover anything drawn before it. 595 × 842 points is A4 portrait.
        /// </summary>
        private void DrawConsultationPdfPageChrome(StringBuilder page, string sectionTitle, int pageNumber)
        {
            PdfFillRect(page, 0, 0, 595, 842, 0.035, 0.050, 0.065);
            // Accent band across the top edge, from y 822 up to 842, the page's upper limit.
            PdfFillRect(page, 0, 822, 595, 20, 0.000, 0.520, 0.700);
            PdfText(page, "BrimeNex", 42, 794, 10, true, 0.000, 0.720, 0.920);
            // sectionTitle is passed in German, so it is translated before being upper-cased.
            PdfText(page, PdfTr(sectionTitle).ToUpperInvariant(), 42, 776, 8.5, true, 0.62, 0.69, 0.73);
            PdfLine(page, 42, 48, 553, 48, 0.16, 0.22, 0.25, 0.8);
            // Footer text sits at y 31, below the rule drawn at y 48. AiAdvicePhrase receives the
            // phrase in German, English, French, Spanish and Italian order, and the page number is
            // appended after the localized word.
            PdfText(page, PdfTr("Persönliche KI-Beratung") + "  |  " + AiAdvicePhrase("Seite ", "Page ", "Page ", "Página ", "Pagina ") + pageNumber.ToString(), 42, 31, 8, false, 0.48, 0.54, 0.58);
            // Right-hand footer part on the same baseline, starting at x 317.
            PdfText(page, AiAdvicePhrase("Die endgültige künstlerische Entscheidung bleibt bei dir.", "The final artistic decision is yours.", "La décision artistique finale vous appartient.", "La decisión artística final es tuya.", "La decisione artistica finale spetta a te."), 317, 31, 8, false, 0.48, 0.54, 0.58);
        }

        /// <summary>
        /// Quick structural check before writing to disk, which throws InvalidOperationException
        /// when it fails. Null or anything under 500 bytes is rejected outright.
        /// </summary>
        private static void ValidateGeneratedPdf(byte[] pdf)
        {
            if (pdf == null || pdf.Length < 500)
                throw new InvalidOperationException("Der erzeugte PDF-Datenstrom ist unerwartet klein.");
            // Latin-1 maps each byte to exactly one char, so the ordinal searches below match raw
            // byte sequences.
            string raw = Encoding.Latin1.GetString(pdf);
            // Requires the %PDF- header plus the xref, stream, text-object (BT) and text-showing
            // (" Tj") markers, so a file that draws no text at all is rejected.
            if (!raw.StartsWith("%PDF-", StringComparison.Ordinal) ||
                !raw.Contains("xref", StringComparison.Ordinal) ||
                !raw.Contains("stream", StringComparison.Ordinal) ||
                !raw.Contains("BT", StringComparison.Ordinal) ||
                !raw.Contains(" Tj", StringComparison.Ordinal))
                throw new InvalidOperationException("Die erzeugte PDF-Struktur ist unvollständig.");
        }

        /// <summary>
        /// Object numbering is fixed: 1 catalog, 2 page tree, 3 Helvetica (F1), 4 Helvetica-Bold
        /// (F2), then for page i the page object 5 + 2i and its content stream 6 + 2i. For example,
        /// three pages give Kids "5 0 R 7 0 R 9 0 R", contents 6, 8 and 10, and 11 list entries
        /// including slot 0.
        /// </summary>
        private static byte[] BuildPdfDocument(List<string> pageStreams)
        {
            int pageCount = pageStreams.Count;
            List<byte[]> objects = new List<byte[]>(4 + pageCount * 2 + 1);
            // Slot 0 keeps list indices equal to PDF object numbers; object 0 is only the free
            // head entry of the xref table.
            objects.Add(Array.Empty<byte>()); // placeholder for index 0
            // References to the page objects only, which are the odd numbers starting at 5.
            string kids = string.Join(" ", Enumerable.Range(0, pageCount).Select(i => $"{5 + i * 2} 0 R"));
            objects.Add(EncodePdfLatin1("<< /Type /Catalog /Pages 2 0 R >>"));
            objects.Add(EncodePdfLatin1($"<< /Type /Pages /Kids [{kids}] /Count {pageCount} >>"));
            // Both fonts use WinAnsiEncoding, so the single-byte content streams are read in that
            // encoding.
            objects.Add(EncodePdfLatin1("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"));
            objects.Add(EncodePdfLatin1("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica-Bold /Encoding /WinAnsiEncoding >>"));
            for (int i = 0; i < pageCount; i++)
            {
                // Each content stream immediately follows its page object.
                int contentObject = 5 + i * 2 + 1;
                string page = "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] " +
                              "/Resources << /Font << /F1 3 0 R /F2 4 0 R >> >> " +
                              $"/Contents {contentObject} 0 R >>";
                objects.Add(EncodePdfLatin1(page));
                byte[] streamBytes = EncodePdfLatin1(pageStreams[i]);
                // /Length must be the byte count of the stream data, so it is taken after
                // encoding. The newline before "endstream" is not counted.
                byte[] header = EncodePdfLatin1($"<< /Length {streamBytes.Length} >>\nstream\n");
                byte[] footer = EncodePdfLatin1("\nendstream");
                byte[] combined = new byte[header.Length + streamBytes.Length + footer.Length];
                Buffer.BlockCopy(header, 0, combined, 0, header.Length);
                Buffer.BlockCopy(streamBytes, 0, combined, header.Length, streamBytes.Length);
                Buffer.BlockCopy(footer, 0, combined, header.Length + streamBytes.Length, footer.Length);
                objects.Add(combined);
            }
            using MemoryStream ms = new MemoryStream();
            void WriteBytes(byte[] bytes) => ms.Write(bytes, 0, bytes.Length);
            WriteBytes(EncodePdfLatin1("%PDF-1.4\n%BRIMENEX\n"));
            // offsets[0] is never set and never written, because the free entry is emitted
            // literally.
            long[] offsets = new long[objects.Count];
            for (int objectNumber = 1; objectNumber < objects.Count; objectNumber++)
            {
                // The xref table needs the byte offset where "n 0 obj" begins, so the position is
                // captured before the header is written.
                offsets[objectNumber] = ms.Position;
                WriteBytes(EncodePdfLatin1($"{objectNumber} 0 obj\n"));
                WriteBytes(objects[objectNumber]);
                WriteBytes(EncodePdfLatin1("\nendobj\n"));
            }
            // startxref must point at the "xref" keyword itself.
            long xref = ms.Position;
            // A single subsection that starts at object 0 and holds one entry per list slot.
            WriteBytes(EncodePdfLatin1($"xref\n0 {objects.Count}\n"));
            // Every xref entry is exactly 20 bytes, including the trailing space and newline. The
            // free head entry uses generation 65535.
            WriteBytes(EncodePdfLatin1("0000000000 65535 f \n"));
            for (int i = 1; i < objects.Count; i++)
                WriteBytes(EncodePdfLatin1($"{offsets[i]:0000000000} 00000 n \n"));
            // /Size counts all entries including object 0, and /Root is the catalog object 1.
            WriteBytes(EncodePdfLatin1(
                "trailer\n" +
                $"<< /Size {objects.Count} /Root 1 0 R >>\n" +
                "startxref\n" +
                $"{xref}\n" +
                "%%EOF"));
            return ms.ToArray();
        }

        /// <summary>
        /// Card height grows by 15 points per line on a 78-point base, and the card hangs down from
        /// top. For example, four lines give a height of 138, with the title at top − 28 and lines
        /// at top − 56, −71, −86 and −101.
        /// </summary>
        private static void DrawConsultationPdfDirectionCard(StringBuilder page, string title, List<string> lines, double top)
        {
            double height = 78 + lines.Count * 15;
            PdfFillRect(page, 42, top - height, 511, height, 0.085, 0.075, 0.045);
            PdfStrokeRect(page, 42, top - height, 511, height, 0.56, 0.41, 0.12, 1.0);
            PdfText(page, title, 60, top - 28, 15, true, 0.95, 0.78, 0.30);
            for (int i = 0; i < lines.Count; i++)
                PdfText(page, lines[i], 60, top - 56 - i * 15, 10.5, false, 0.85, 0.85, 0.81);
        }

        /// <summary>
        /// German is the source language and is returned unchanged for "de". Other languages first
        /// try the patterns with embedded numbers, then an exact match in PdfTranslationMap, then
        /// the prefix patterns, and fall back to the German text.
        /// </summary>
        private string PdfTr(string de)
        {
            if (AiAdviceLanguage == "de")
                return de;
            // Texts with counts cannot be map keys. For example, in English "3 von 12 Rollen
            // individuell entschieden" keeps "3 von 12", becomes "3 of 12" and gains " roles
            // selected".
            if (de.Contains(" Rollen individuell entschieden"))
            {
                string rest = de.Substring(0, de.IndexOf(" Rollen individuell entschieden", StringComparison.Ordinal));
                return rest.Replace(" von ", AiAdvicePhrase("", " of ", " sur ", " de ", " di ")) + AiAdvicePhrase("", " roles selected", " rôles choisis", " roles elegidos", " ruoli scelti");
            }
            // Only the prefix is translated; the date keeps its dd.MM.yyyy HH:mm format.
            if (de.StartsWith("Erstellt am ", StringComparison.Ordinal))
                return AiAdvicePhrase("", "Created ", "Créé le ", "Creado el ", "Creato il ") + de.Substring("Erstellt am ".Length);
            // Linear scan for an exact key match; values are indexed en 0, fr 1, es 2, it 3.
            foreach (var pair in PdfTranslationMap)
            {
                if (pair.Key != de)
                    continue;
                int idx = AiAdviceLanguage switch
                {
                    "en" => 0,
                    "fr" => 1,
                    "es" => 2,
                    "it" => 3,
                    _ => -1
                };
                // A language outside those four gets the German text back.
                return idx >= 0 ? pair.Value[idx] : de;
            }
            // Both prefix checks carry a count after the colon, which is appended untranslated.
            if (de.StartsWith("Rollen im Plan: ", StringComparison.Ordinal))
                return AiAdvicePhrase("", "Roles in plan: ", "Rôles prévus : ", "Roles del plan: ", "Ruoli nel piano: ")
                    + de.Substring("Rollen im Plan: ".Length);
            if (de.StartsWith("Individuell entschieden: ", StringComparison.Ordinal))
                return AiAdvicePhrase("", "Individually chosen: ", "Choix personnels : ", "Elecciones personales: ", "Scelte personali: ")
                    + de.Substring("Individuell entschieden: ".Length);
            return de;
        }

        /// <summary>
        /// Pages are produced in a fixed order: title, recommendation text, the direction (if it
        /// did not fit beside the text), role blocks and summary. Page numbers are derived from
        /// pages.Count as each page is started.
        /// </summary>
        private byte[] BuildConsultationPdf(Dictionary<string, List<OrchestrationPlanItem>> plan, List<ScorePatchResult> allPatches, Dictionary<string, int> workingSelection, string selectedDirection)
        {
            List<string> pages = new List<string>();
            // Flattens the plan into one row per role, in dictionary enumeration order. Every row
            // becomes one block on the role pages.
            var rows = plan.SelectMany(g => g.Value.Select(item => new { Group = g.Key, Item = item })).ToList();

            // Seite 1: Musikalisches Profil und Beratungsstatus
            StringBuilder page = new StringBuilder();
            DrawConsultationPdfPageChrome(page, "Persönliche KI-Beratung", 1);
            PdfText(page, PdfTr("PERSÖNLICHE KI-BERATUNG"), 42, 710, 12, true, 0.000, 0.720, 0.920);
            PdfText(page, PdfTr("Dein musikalischer Fahrplan"), 42, 678, 27, true, 0.96, 0.97, 0.98);
            PdfParagraph(page, PdfTr("Vom CORTEX-Orchestrierungsplan zur konkreten musikalischen Entscheidung ") +
                               PdfTr("- mit Empfehlungen aus deinem eigenen Library-Bestand."),
                         42, 649, 11.5, 16, 72, false, 0.72, 0.76, 0.79, 100);
            // Profile box spanning y 472 to 600; the label and text inside are positioned to fall
            // within it.
            PdfFillRect(page, 42, 472, 511, 128, 0.065, 0.090, 0.110);
            PdfStrokeRect(page, 42, 472, 511, 128, 0.12, 0.33, 0.41, 1.0);
            PdfText(page, PdfTr("MUSIKALISCHES PROFIL"), 60, 574, 9.5, true, 0.000, 0.720, 0.920);
            // Six profile values joined by "  |  " and wrapped as one paragraph.
            string profileLine =
                string.Join("  |  ", new[] {
                    AiAdviceProfileValue(_ausgewaehlteMusikrichtung),
                    AiAdviceProfileValue(_ausgewaehlteWirkung),
                    AiAdviceProfileValue(_ausgewaehlteGroesse),
                    AiAdviceProfileValue(_ausgewaehlteBewegung),
                    AiAdviceProfileValue(_ausgewaehltesTempo),
                    AiAdviceProfileValue(_ausgewaehlteDichte)
                });
            PdfParagraph(page, profileLine, 60, 548, 12, 17, 72, true, 0.95, 0.96, 0.97, 4);
            PdfText(page, PdfTr("KLANGREFERENZ"), 60, 502, 8.8, true, 0.85, 0.65, 0.20);
            // The reference value's x position moves from 170 to 208 for Italian and Spanish only.
            // Without a reference, the translated "Eigener Weg" is shown.
            PdfText(page, string.IsNullOrWhiteSpace(_ausgewaehlteProfiReferenz) ? PdfTr("Eigener Weg") : _ausgewaehlteProfiReferenz, AiAdviceLanguage == "it" ? 208 : AiAdviceLanguage == "es" ? 208 : 170, 502, 11, true, 0.96, 0.97, 0.98);
            PdfFillRect(page, 42, 336, 511, 102, 0.055, 0.075, 0.090);
            PdfStrokeRect(page, 42, 336, 511, 102, 0.16, 0.21, 0.24, 1.0);
            PdfText(page, PdfTr("BERATUNGSSTATUS"), 60, 412, 9.5, true, 0.43, 0.80, 0.57);
            // The number is formatted into the German sentence first; PdfTr then rebuilds it for
            // other languages through the " Rollen individuell entschieden" pattern.
            PdfText(page, PdfTr($"{workingSelection.Count} von {rows.Count} Rollen individuell entschieden"), 60, 386, 12.5, true, 0.95, 0.96, 0.97);
            PdfText(page, PdfTr("Weiterentwicklung:"), 60, 360, 10, false, 0.62, 0.68, 0.72);
            PdfText(page, string.IsNullOrWhiteSpace(selectedDirection) ? PdfTr("Keine zusätzliche Richtung gewählt") : AiAdviceUi(selectedDirection), 168, 360, 10.5, true, 0.000, 0.720, 0.920);
            // Local time, formatted before translation, so PdfTr only replaces the "Erstellt am "
            // prefix.
            PdfText(page, PdfTr($"Erstellt am {DateTime.Now:dd.MM.yyyy HH:mm}"), 42, 274, 10, false, 0.58, 0.64, 0.68);
            PdfText(page, PdfTr("BrimeNex · CORTEX-Beratung"), 42, 254, 10, false, 0.58, 0.64, 0.68);
            pages.Add(page.ToString());

            // Recommendation text is wrapped at 77 characters per line, the direction text at 76.
            var profileLines = WrapPdfText(LocalizedMusicalConsultingText(plan), 77);
            string directionTitle = string.IsNullOrWhiteSpace(selectedDirection) ? PdfTr("Keine zusätzliche Richtung gewählt") : AiAdviceUi(selectedDirection);
            var directionLines = WrapPdfText(string.IsNullOrWhiteSpace(selectedDirection)
                ? PdfTr("Der ursprüngliche CORTEX-Plan bleibt unverändert die Ausgangsbasis.")
                : LocalizedDirectionAdvice(selectedDirection), 76);
            // Set once the direction card has fit under the last chunk of recommendation text.
            // Otherwise the card gets its own pages below.
            bool directionPlaced = false;
            // At most 34 lines per page; for example, 80 lines give chunks of 34, 34 and 12. With
            // no lines at all, no recommendation page is created.
            for (int offset = 0; offset < profileLines.Count; offset += 34)
            {
                int count = Math.Min(34, profileLines.Count - offset);
                var p = new StringBuilder();
                DrawConsultationPdfPageChrome(p, "Musikalische Empfehlung", pages.Count + 1);
                PdfText(p, offset == 0 ? PdfTr("MEINE MUSIKALISCHE EMPFEHLUNG") : PdfTr("MUSIKALISCHE EMPFEHLUNG – FORTSETZUNG"), 42, 730, 15, true, 0.96, 0.97, 0.98);
                // 16 points per line plus 48 of padding, with the box bottom measured down from
                // 696. A full 34-line chunk ends at y 104.
                double bodyHeight = count * 16 + 48;
                double bodyTop = 696 - bodyHeight;
                PdfFillRect(p, 42, bodyTop, 511, 696 - bodyTop, 0.065, 0.090, 0.110);
                PdfStrokeRect(p, 42, bodyTop, 511, 696 - bodyTop, 0.000, 0.520, 0.700, 1.0);
                for (int i = 0; i < count; i++)
                    PdfText(p, profileLines[offset + i], 60, 664 - i * 16, 11, false, 0.86, 0.89, 0.91);
                double directionHeight = 78 + directionLines.Count * 15;
                double cardTop = bodyTop - 48;
                // The card is placed only after the final chunk and only if its bottom stays at or
                // above y 78. For example, 12 lines put bodyTop at 456 and cardTop at 408, and a
                // four-line card (height 138) ends at 270, so it fits.
                if (offset + count == profileLines.Count && cardTop - directionHeight >= 78)
                {
                    // The heading sits 28 points below the text box and the card starts 48 points
                    // below it, so the heading falls between them.
                    PdfText(p, PdfTr("GEWÄHLTE WEITERENTWICKLUNG"), 42, bodyTop - 28, 11, true, 0.85, 0.65, 0.20);
                    DrawConsultationPdfDirectionCard(p, directionTitle, directionLines, cardTop);
                    directionPlaced = true;
                }
                pages.Add(p.ToString());
            }
            // Fallback when the card did not fit: the direction lines are split 34 per page, and
            // each card starts at y 696.
            if (!directionPlaced)
            {
                for (int offset = 0; offset < directionLines.Count; offset += 34)
                {
                    var p = new StringBuilder();
                    DrawConsultationPdfPageChrome(p, "Gewählte Weiterentwicklung", pages.Count + 1);
                    PdfText(p, offset == 0 ? PdfTr("GEWÄHLTE WEITERENTWICKLUNG") : PdfTr("WEITERENTWICKLUNG – FORTSETZUNG"), 42, 730, 15, true, 0.85, 0.65, 0.20);
                    DrawConsultationPdfDirectionCard(p, directionTitle, directionLines.Skip(offset).Take(34).ToList(), 696);
                    pages.Add(p.ToString());
                }
            }

            // Rollenzuordnung ist auf bis zu zwei Blöcke pro Seite verteilt.
            int rolePageStart = pages.Count + 1;
            // Two rows per page, so page numbers advance by one for every two rows, counted from
            // rolePageStart.
            for (int offset = 0; offset < rows.Count; offset += 2)
            {
                var p = new StringBuilder();
                DrawConsultationPdfPageChrome(p, "Persönliche Rollen- und Patchentscheidungen", rolePageStart + offset / 2);
                PdfText(p, PdfTr("DEINE KONKRETEN KLANGENTSCHEIDUNGEN"), 42, 730, 14, true, 0.96, 0.97, 0.98);
                for (int blockIndex = 0; blockIndex < 2; blockIndex++)
                {
                    int rowIndex = offset + blockIndex;
                    if (rowIndex >= rows.Count) break;
                    string group = rows[rowIndex].Group;
                    OrchestrationPlanItem item = rows[rowIndex].Item;
                    // The group|role key format must match the keys used in workingSelection.
                    string key = group + "|" + item.Role;
                    // May be null. Every use below checks for that, and a null alternative simply
                    // produces no support line.
                    var alternative = FindServiceAlternative(group, item, allPatches);
                    int chosenPatchId;
                    bool hasPersonalChoice = workingSelection.TryGetValue(key, out chosenPatchId);
                    var displayedPatch = item.Recommendation.Patch;
                    string statusLabel = PdfTr("CORTEX-EMPFEHLUNG");
                    bool usesAlternative = false;
                    // The choice is resolved in order: the recommended patch keeps its display and
                    // only changes the label, the alternative switches to the alternative patch,
                    // and any other id is looked up in allPatches. An id found nowhere leaves the
                    // recommendation shown under the default label.
                    if (hasPersonalChoice)
                    {
                        if (chosenPatchId == item.Recommendation.Patch.PatchID)
                            statusLabel = PdfTr("PERSÖNLICH · ERSTWAHL");
                        else if (alternative != null && chosenPatchId == alternative.Patch.PatchID)
                        {
                            displayedPatch = alternative.Patch;
                            statusLabel = PdfTr("PERSÖNLICH · ALTERNATIVE");
                            usesAlternative = true;
                        }
                        else
                        {
                            var manualPatch = allPatches.FirstOrDefault(candidate => candidate.PatchID == chosenPatchId);
                            if (manualPatch != null)
                            {
                                displayedPatch = manualPatch;
                                statusLabel = PdfTr("PERSÖNLICH FESTGELEGT");
                            }
                        }
                    }

                    bool differsFromRecommendation = displayedPatch.PatchID != item.Recommendation.Patch.PatchID;
                    // The support line shows the other option: the CORTEX first choice when a
                    // different patch is displayed, otherwise the alternative.
                    var supportRecommendation = differsFromRecommendation
                        ? item.Recommendation
                        : alternative;
                    // The alternative case is tested first, because differsFromRecommendation is also
                    // true for it and would otherwise give the generic manual text.
                    string mainReason = usesAlternative && alternative != null
                        ? PdfTr("Du hast diese Klangfarbe persönlich gewählt. ") + LocalizedAlternativeReason(item, alternative)
                        : differsFromRecommendation
                            ? PdfTr("Du hast diesen Patch persönlich für diese musikalische Rolle festgelegt.")
                            : LocalizedServiceReason(group, item);

                    // Upper block spans y 392 to 682 and lower block 78 to 368, both 290 points
                    // tall, leaving room above for the page heading at 730.
                    double boxTop = blockIndex == 0 ? 392 : 78;
                    double boxHeight = 290;
                    // Amber tones mark a block that uses the alternative; the others stay
                    // blue-grey.
                    PdfFillRect(p, 42, boxTop, 511, boxHeight, usesAlternative ? 0.095 : 0.065, usesAlternative ? 0.082 : 0.090, usesAlternative ? 0.045 : 0.110);
                    PdfStrokeRect(p, 42, boxTop, 511, boxHeight, usesAlternative ? 0.65 : 0.000, usesAlternative ? 0.49 : 0.52, usesAlternative ? 0.12 : 0.70, 1.0);
                    // y walks downward from 24 points below the box top, one element at a time.
                    double y = boxTop + boxHeight - 24;
                    PdfText(p, PdfTr(group.ToUpperInvariant()), 58, y, 8.5, true, 0.52, 0.60, 0.65);
                    PdfText(p, statusLabel, 395, y, 8.5, true, usesAlternative ? 0.95 : 0.30, usesAlternative ? 0.76 : 0.85, usesAlternative ? 0.25 : 0.50);
                    y -= 24;
                    PdfText(p, AiAdviceRole(item.Role), 58, y, 14, true, 0.96, 0.97, 0.98);
                    y -= 28;
                    PdfText(p, "Library", 58, y, 8.5, true, 0.000, 0.720, 0.920);
                    PdfText(p, displayedPatch.LibraryName, 112, y, 10.5, true, 0.43, 0.80, 0.57);
                    y -= 19;
                    PdfText(p, "Patch", 58, y, 8.5, true, 0.000, 0.720, 0.920);
                    // PdfParagraph returns the y where following text continues, so the reason
                    // heading moves down with a wrapped patch name.
                    y = PdfParagraph(p, displayedPatch.PatchName, 112, y, 10.5, 14, 63, true, 0.92, 0.93, 0.94, 2);
                    y -= 6;
                    PdfText(p, PdfTr("WARUM DIESE WAHL?"), 58, y, 8.5, true, 0.68, 0.72, 0.75);
                    y -= 18;
                    y = PdfParagraph(p, mainReason, 58, y, 9.5, 13, 79, false, 0.79, 0.82, 0.84, 5);
                    if (supportRecommendation != null)
                    {
                        // The support line is anchored to the box bottom, with its rule at boxTop
                        // + 68, independent of the flowing y.
                        double supportY = boxTop + 26;
                        PdfLine(p, 58, supportY + 42, 537, supportY + 42, 0.18, 0.22, 0.24, 0.7);
                        // The label names what the support line shows: the CORTEX first choice
                        // when the displayed patch differs from it, otherwise the alternative.
                        PdfText(p, differsFromRecommendation ? PdfTr("CORTEX-ERSTWAHL") : PdfTr("ALTERNATIVE"), 58, supportY + 25, 7.5, true, 0.85, 0.65, 0.20);
                        PdfParagraph(p, supportRecommendation.Patch.PatchName + "  |  " + supportRecommendation.Patch.LibraryName, 158, supportY + 25, 8.8, 12, 60, false, 0.82, 0.84, 0.85, 2);
                    }
                }
                pages.Add(p.ToString());
            }

            // The summary is always the last page, numbered after all previous pages.
            int summaryPageNumber = pages.Count + 1;
            StringBuilder finalPage = new StringBuilder();
            DrawConsultationPdfPageChrome(finalPage, "Zusammenfassung", summaryPageNumber);
            PdfText(finalPage, PdfTr("DEINE BERATUNG IST DOKUMENTIERT."), 42, 700, 22, true, 0.96, 0.97, 0.98);
            PdfParagraph(finalPage, PdfTr("Dieses Dokument hält das musikalische Profil, die CORTEX-Empfehlung, ") +
                                      PdfTr("deine gewünschte Weiterentwicklung und die konkreten Klangentscheidungen ") +
                                      PdfTr("aus deinem persönlichen Library-Bestand fest."),
                         42, 662, 11.5, 17, 74, false, 0.76, 0.80, 0.82, 7);
            PdfFillRect(finalPage, 42, 430, 511, 150, 0.060, 0.090, 0.105);
            PdfStrokeRect(finalPage, 42, 430, 511, 150, 0.000, 0.520, 0.700, 1.0);
            PdfText(finalPage, PdfTr("BERATUNGSÜBERSICHT"), 60, 548, 10, true, 0.000, 0.720, 0.920);
            // Same counts as on the title page, formatted into German prefixes that PdfTr
            // translates.
            PdfText(finalPage, PdfTr($"Rollen im Plan: {rows.Count}"), 60, 515, 12, true, 0.95, 0.96, 0.97);
            PdfText(finalPage, PdfTr($"Individuell entschieden: {workingSelection.Count}"), 60, 489, 12, true, 0.43, 0.80, 0.57);
            // Without a direction this shows "Originaler CORTEX-Plan" instead of the wording used
            // on the title page.
            PdfText(finalPage, PdfTr("Weiterentwicklung:") + " " + (string.IsNullOrWhiteSpace(selectedDirection) ? PdfTr("Originaler CORTEX-Plan") : AiAdviceUi(selectedDirection)), 60, 463, 12, true, 0.95, 0.78, 0.30);
            PdfParagraph(finalPage, PdfTr("Die Beratung ist eine musikalische Entscheidungshilfe. ") +
                                     PdfTr("Sie dokumentiert keine starre Vorgabe, sondern einen nachvollziehbaren ") +
                                     PdfTr("Arbeitsstand für deine weitere Komposition und Orchestrierung."),
                         42, 354, 11, 16, 74, false, 0.72, 0.76, 0.79, 6);
            PdfText(finalPage, "BrimeNex", 42, 208, 16, true, 0.000, 0.720, 0.920);
            PdfText(finalPage, PdfTr("CORTEX analysiert. Die Beratung übersetzt. Du entscheidest."), 42, 183, 11.5, true, 0.94, 0.95, 0.96);
            pages.Add(finalPage.ToString());

            // Always at least two pages (the title and summary pages), plus the variable sections
            // between them.
            return BuildPdfDocument(pages);
        }

        /// <summary>
        /// Asks where to save, builds the consultation PDF from the plan and the direction and
        /// role choices of the advice page, checks it and writes it. Returns the chosen path, or
        /// null when the dialog was cancelled; a failed check or write throws.
        /// </summary>
        private string? SaveConsultationPdf(Dictionary<string, List<OrchestrationPlanItem>> plan, List<ScorePatchResult> allPatches)
        {
            // The default file name is fixed and not localized; only the title and filter text go
            // through AiAdviceUi.
            var dialog = new SaveFileDialog
            {
                Title = AiAdviceUi("BrimeNex – grafische Beratung als PDF speichern"),
                Filter = AiAdviceUi("PDF-Dokument (*.pdf)|*.pdf"),
                DefaultExt = ".pdf",
                AddExtension = true,
                FileName = "BrimeNex_KI-Beratung.pdf"
            };
            // ShowDialog returns a nullable bool, and anything but true counts as cancelled, so
            // nothing is built.
            if (dialog.ShowDialog(this) != true)
                return null;

            // Direction and personal choices come from the advice page's window fields, not from
            // parameters.
            byte[] pdf = BuildConsultationPdf(plan, allPatches, _aiRecommendationChosenPatchIds, _aiRecommendationDirection);
            // The check runs before writing, so a failed check leaves the target file untouched.
            ValidateGeneratedPdf(pdf);
            // File.WriteAllBytes overwrites an existing file at the chosen path.
            File.WriteAllBytes(dialog.FileName, pdf);
            return dialog.FileName;
        }
    }
}
