/*
 * Builds the AI recommendation tab of the main window in code and translates its fixed German
 * texts. BuildRecommendationResultPage creates every control from a plan and a patch list. Its
 * local functions share the fields _aiRecommendationDirection and _aiRecommendationChosenPatchIds
 * with one AdviceCardChoice per role card, and each card receives the shared dictionary and
 * RefreshSummary. Direction clicks write the stored direction and then redraw the direction box
 * and the summary. AiAdviceUi resolves each German literal once, at build time, so another
 * language only appears after the page is rebuilt; that rebuild restores the stored direction and
 * card choices from the two fields.
 */
using System.Data.Odbc;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrimeNex
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Maps a fixed German UI string to the interface language picked in LanguagePicker. Lookup
        /// is by exact text, so the German key here must match the caller's literal character for
        /// character, including the bullet and check glyphs, the runs of spaces before "→" and the
        /// trailing spaces and colons. Any text not listed, or listed with a small difference,
        /// comes back unchanged in German.
        /// </summary>
        private string AiAdviceUi(string german)
        {
            // Each picker item's Tag holds the language code. If the picker is not created yet,
            // nothing is selected, the item is not a ComboBoxItem or its Tag is null, the code
            // falls back to "de", so the German text is shown.
            string language = (LanguagePicker?.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "de";
            // German is the source language, so it returns the input before the table is searched.
            if (language == "de")
            {
                // Returning here also skips the phrase table entirely, so in German mode any text,
                // listed or not, passes through untouched.
                return german;
            }

            // The outer switch picks the phrase, the inner one the language. Each inner switch
            // ends in "_ => german", so a code other than en, fr, es or it, such as a newly added
            // picker entry, shows German for every phrase. A new phrase needs a new arm here. A
            // new language needs a case in every arm.
            return german switch
            {
                "●  INTERAKTIVE BERATUNG" => language switch { "en" => "●  INTERACTIVE GUIDANCE", "fr" => "●  CONSEIL INTERACTIF", "es" => "●  ASESORAMIENTO INTERACTIVO", "it" => "●  CONSULENZA INTERATTIVA", _ => german },
                "Noch keine persönliche Klangentscheidung bestätigt." => language switch { "en" => "No personal sound choice confirmed yet.", "fr" => "Aucun choix sonore personnel confirmé.", "es" => "Aún no has confirmado ninguna elección sonora.", "it" => "Nessuna scelta sonora personale confermata.", _ => german },
                "ROLLEN ENTSCHIEDEN" => language switch { "en" => "ROLES SELECTED", "fr" => "RÔLES CHOISIS", "es" => "ROLES ELEGIDOS", "it" => "RUOLI SCELTI", _ => german },
                "MEINE MUSIKALISCHE EMPFEHLUNG" => language switch { "en" => "MY MUSICAL RECOMMENDATION", "fr" => "MA RECOMMANDATION MUSICALE", "es" => "MI RECOMENDACIÓN MUSICAL", "it" => "IL MIO CONSIGLIO MUSICALE", _ => german },
                "1. WOHIN MÖCHTEST DU DEINE ORCHESTRIERUNG ENTWICKELN?" => language switch { "en" => "1. HOW WOULD YOU LIKE TO DEVELOP YOUR ORCHESTRATION?", "fr" => "1. COMMENT SOUHAITEZ-VOUS FAIRE ÉVOLUER VOTRE ORCHESTRATION ?", "es" => "1. ¿HACIA DÓNDE QUIERES LLEVAR TU ORQUESTACIÓN?", "it" => "1. IN QUALE DIREZIONE VUOI SVILUPPARE LA TUA ORCHESTRAZIONE?", _ => german },
                "2. DEINE ORCHESTERBESETZUNG" => language switch { "en" => "2. YOUR ORCHESTRAL INSTRUMENTATION", "fr" => "2. VOTRE EFFECTIF ORCHESTRAL", "es" => "2. TU PLANTILLA ORQUESTAL", "it" => "2. IL TUO ORGANICO ORCHESTRALE", _ => german },
                "Dunkler" => language switch { "en" => "Darker", "fr" => "Plus sombre", "es" => "Más oscuro", "it" => "Più scuro", _ => german },
                "Größer" => language switch { "en" => "Bigger", "fr" => "Plus ample", "es" => "Más grande", "it" => "Più grande", _ => german },
                "Aggressiver" => language switch { "en" => "More aggressive", "fr" => "Plus agressif", "es" => "Más agresivo", "it" => "Più aggressivo", _ => german },
                "Emotionaler" => language switch { "en" => "More emotional", "fr" => "Plus émotionnel", "es" => "Más emotivo", "it" => "Più emotivo", _ => german },
                "Reduzierter" => language switch { "en" => "More restrained", "fr" => "Plus épuré", "es" => "Más reducido", "it" => "Più essenziale", _ => german },
                "Andere Klangfarbe" => language switch { "en" => "Different timbre", "fr" => "Autre couleur sonore", "es" => "Otro color sonoro", "it" => "Altro colore sonoro", _ => german },
                "NOCH OFFEN" => language switch { "en" => "PENDING", "fr" => "EN ATTENTE", "es" => "PENDIENTE", "it" => "DA DECIDERE", _ => german },
                "CORTEX EMPFIEHLT" => language switch { "en" => "CORTEX RECOMMENDS", "fr" => "CORTEX RECOMMANDE", "es" => "CORTEX RECOMIENDA", "it" => "CORTEX CONSIGLIA", _ => german },
                "DIESE EMPFEHLUNG ÜBERNEHMEN" => language switch { "en" => "ACCEPT THIS RECOMMENDATION", "fr" => "ADOPTER CETTE RECOMMANDATION", "es" => "ACEPTAR ESTA RECOMENDACIÓN", "it" => "ACCETTA QUESTO CONSIGLIO", _ => german },
                "ANDERE KLANGFARBE AUS DEINEM BESTAND" => language switch { "en" => "ALTERNATIVE TIMBRE FROM YOUR LIBRARIES", "fr" => "AUTRE COULEUR SONORE DE VOS BIBLIOTHÈQUES", "es" => "OTRO COLOR SONORO DE TUS BIBLIOTECAS", "it" => "ALTRO COLORE SONORO DALLE TUE LIBRERIE", _ => german },
                "ANDERE KLANGFARBE WÄHLEN" => language switch { "en" => "CHOOSE ALTERNATIVE TIMBRE", "fr" => "CHOISIR UNE AUTRE COULEUR", "es" => "ELEGIR OTRO COLOR SONORO", "it" => "SCEGLI UN ALTRO COLORE SONORO", _ => german },
                "Keine belastbare Alternative im erfassten Bestand gefunden." => language switch { "en" => "No suitable alternative found in your scanned libraries.", "fr" => "Aucune alternative fiable trouvée dans vos bibliothèques analysées.", "es" => "No se encontró una alternativa fiable en tus bibliotecas analizadas.", "it" => "Nessuna alternativa affidabile trovata nelle librerie analizzate.", _ => german },
                "✓ ERSTE WAHL" => language switch { "en" => "✓ FIRST CHOICE", "fr" => "✓ PREMIER CHOIX", "es" => "✓ PRIMERA OPCIÓN", "it" => "✓ PRIMA SCELTA", _ => german },
                "✓ ALTERNATIVE" => language switch { "en" => "✓ ALTERNATIVE", "fr" => "✓ ALTERNATIVE", "es" => "✓ ALTERNATIVA", "it" => "✓ ALTERNATIVA", _ => german },
                "ALLE ERSTWAHLEN" => language switch { "en" => "ALL FIRST CHOICES", "fr" => "TOUS LES PREMIERS CHOIX", "es" => "TODAS LAS PRIMERAS OPCIONES", "it" => "TUTTE LE PRIME SCELTE", _ => german },
                "✓  BERATUNG ALS PDF SPEICHERN" => language switch { "en" => "✓  SAVE GUIDANCE AS PDF", "fr" => "✓  ENREGISTRER EN PDF", "es" => "✓  GUARDAR ASESORAMIENTO EN PDF", "it" => "✓  SALVA CONSULENZA IN PDF", _ => german },
                "✓  PDF-BERATUNG GESPEICHERT" => language switch { "en" => "✓  PDF GUIDANCE SAVED", "fr" => "✓  CONSEIL PDF ENREGISTRÉ", "es" => "✓  ASESORAMIENTO PDF GUARDADO", "it" => "✓  CONSULENZA PDF SALVATA", _ => german },
                "BERATUNG ÜBERNEHMEN   →" => language switch { "en" => "ACCEPT GUIDANCE   →", "fr" => "VALIDER LE CONSEIL   →", "es" => "ACEPTAR ASESORAMIENTO   →", "it" => "CONFERMA CONSULENZA   →", _ => german },
                "✓ BERATUNG ÜBERNOMMEN" => language switch { "en" => "✓ GUIDANCE ACCEPTED", "fr" => "✓ CONSEIL VALIDÉ", "es" => "✓ ASESORAMIENTO ACEPTADO", "it" => "✓ CONSULENZA CONFERMATA", _ => german },
                "ZUR ANALYSE" => language switch { "en" => "BACK TO ANALYSIS", "fr" => "RETOUR À L’ANALYSE", "es" => "VOLVER AL ANÁLISIS", "it" => "TORNA ALL’ANALISI", _ => german },
                "Beratung als PDF speichern" => language switch { "en" => "Save guidance as PDF", "fr" => "Enregistrer le conseil en PDF", "es" => "Guardar asesoramiento en PDF", "it" => "Salva consulenza in PDF", _ => german },
                "BrimeNex – grafische Beratung als PDF speichern" => language switch { "en" => "BrimeNex – Save illustrated guidance as PDF", "fr" => "BrimeNex – Enregistrer le conseil illustré en PDF", "es" => "BrimeNex – Guardar asesoramiento gráfico en PDF", "it" => "BrimeNex – Salva consulenza grafica in PDF", _ => german },
                "PDF-Dokument (*.pdf)|*.pdf" => language switch { "en" => "PDF document (*.pdf)|*.pdf", "fr" => "Document PDF (*.pdf)|*.pdf", "es" => "Documento PDF (*.pdf)|*.pdf", "it" => "Documento PDF (*.pdf)|*.pdf", _ => german },
                "✓ Grafische PDF-Beratung gespeichert: " => language switch { "en" => "✓ Illustrated PDF guidance saved: ", "fr" => "✓ Conseil illustré enregistré en PDF : ", "es" => "✓ Asesoramiento gráfico guardado en PDF: ", "it" => "✓ Consulenza grafica salvata in PDF: ", _ => german },
                "Ziellinie: Deine persönliche, grafisch aufbereitete Beratung als PDF speichern" => language switch { "en" => "Save your personal illustrated guidance as a PDF", "fr" => "Enregistrer votre conseil personnalisé et illustré en PDF", "es" => "Guardar tu asesoramiento personalizado e ilustrado como PDF", "it" => "Salva la tua consulenza personalizzata e illustrata in PDF", _ => german },
                "Keine konkrete Patch-Auswahl festgelegt." => language switch { "en" => "No specific patch selection yet.", "fr" => "Aucun patch choisi pour le moment.", "es" => "Aún no se ha elegido ningún patch.", "it" => "Nessuna patch selezionata.", _ => german },
                "CORTEX liefert die belastbare Vorauswahl. Hier entscheidest du, welche Richtung und welche konkreten Klangfarben du wirklich übernehmen möchtest." => language switch { "en" => "CORTEX provides the reliable shortlist. Here you choose the direction and the specific timbres you want to use.", "fr" => "CORTEX fournit une présélection fiable. Choisissez ici la direction et les timbres que vous souhaitez utiliser.", "es" => "CORTEX ofrece una selección fiable. Aquí eliges la dirección y los timbres que deseas utilizar.", "it" => "CORTEX offre una selezione affidabile. Qui scegli la direzione e i timbri da utilizzare.", _ => german },
                "Wähle eine Richtung. Die CORTEX-Auswahl bleibt deine Ausgangsbasis – die Beratung interpretiert sie musikalisch neu." => language switch { "en" => "Choose a direction. The CORTEX selection remains your starting point; the guidance reinterprets it musically.", "fr" => "Choisissez une direction. La sélection CORTEX reste la base ; le conseil la réinterprète musicalement.", "es" => "Elige una dirección. La selección CORTEX sigue siendo la base; el asesoramiento la reinterpreta musicalmente.", "it" => "Scegli una direzione. La selezione CORTEX resta la base; la consulenza la reinterpreta musicalmente.", _ => german },
                "Wähle eine Richtung – der BrimeNex zeigt dir sofort, wie der bestehende Plan musikalisch weitergeführt werden könnte." => language switch { "en" => "Choose a direction to see how BrimeNex could develop the existing plan musically.", "fr" => "Choisissez une direction pour voir comment BrimeNex pourrait développer le plan musicalement.", "es" => "Elige una dirección para ver cómo BrimeNex podría desarrollar musicalmente el plan.", "it" => "Scegli una direzione per vedere come BrimeNex potrebbe sviluppare musicalmente il piano.", _ => german },
                "Für jede musikalische Rolle zeigt dir CORTEX seine stärkste Empfehlung – mit einer passenden Alternative aus deinem Bestand." => language switch { "en" => "For each musical role, CORTEX shows its top recommendation and a suitable alternative from your libraries.", "fr" => "Pour chaque rôle musical, CORTEX présente sa meilleure recommandation et une alternative de vos bibliothèques.", "es" => "Para cada función musical, CORTEX muestra su mejor recomendación y una alternativa de tus bibliotecas.", "it" => "Per ogni ruolo musicale, CORTEX mostra la scelta migliore e un’alternativa dalle tue librerie.", _ => german },
                "Du kannst einzelne Rollen entscheiden oder alle CORTEX-Erstwahlen auf einmal übernehmen." => language switch { "en" => "You can select individual roles or accept all CORTEX first choices at once.", "fr" => "Vous pouvez choisir les rôles individuellement ou accepter tous les premiers choix CORTEX.", "es" => "Puedes elegir cada función o aceptar todas las primeras opciones CORTEX.", "it" => "Puoi scegliere i singoli ruoli oppure accettare tutte le prime scelte CORTEX.", _ => german },
                "Musikalische Richtung: " => language switch { "en" => "Musical direction: ", "fr" => "Direction musicale : ", "es" => "Dirección musical: ", "it" => "Direzione musicale: ", _ => german },
                "Richtung: " => language switch { "en" => "Direction: ", "fr" => "Direction : ", "es" => "Dirección: ", "it" => "Direzione: ", _ => german },
                "Eigene Klangentscheidung" => language switch { "en" => "Personal timbre selection", "fr" => "Choix sonore personnel", "es" => "Elección sonora personal", "it" => "Scelta timbrica personale", _ => german },
                "Rollen individuell entschieden." => language switch { "en" => "roles selected individually.", "fr" => "rôles choisis individuellement.", "es" => "funciones elegidas individualmente.", "it" => "ruoli scelti individualmente.", _ => german },
                "Rollen festgelegt." => language switch { "en" => "roles selected.", "fr" => "rôles choisis.", "es" => "funciones elegidas.", "it" => "ruoli scelti.", _ => german },
                "alle CORTEX-Erstwahlen übernommen." => language switch { "en" => "all CORTEX first choices accepted.", "fr" => "tous les premiers choix CORTEX acceptés.", "es" => "aceptadas todas las primeras opciones CORTEX.", "it" => "accettate tutte le prime scelte CORTEX.", _ => german },
                " von " => language switch { "en" => " of ", "fr" => " sur ", "es" => " de ", "it" => " di ", _ => german },
                "STREICHER" => language switch { "en" => "STRINGS", "fr" => "CORDES", "es" => "CUERDAS", "it" => "ARCHI", _ => german },
                "BLECHBLÄSER" => language switch { "en" => "BRASS", "fr" => "CUIVRES", "es" => "METALES", "it" => "OTTONI", _ => german },
                "HOLZBLÄSER" => language switch { "en" => "WOODWINDS", "fr" => "BOIS", "es" => "MADERAS", "it" => "LEGNI", _ => german },
                "PERCUSSION" => language switch { "en" => "PERCUSSION", "fr" => "PERCUSSIONS", "es" => "PERCUSIÓN", "it" => "PERCUSSIONI", _ => german },
                " / KI-EMPFEHLUNG" => language switch { "en" => " / AI RECOMMENDATION", "fr" => " / RECOMMANDATION IA", "es" => " / RECOMENDACIÓN IA", "it" => " / RACCOMANDAZIONE IA", _ => german },
                "DEINE ORCHESTRIERUNG IST BEREIT." => language switch { "en" => "YOUR ORCHESTRATION IS READY.", "fr" => "VOTRE ORCHESTRATION EST PRÊTE.", "es" => "TU ORQUESTACIÓN ESTÁ LISTA.", "it" => "LA TUA ORCHESTRAZIONE È PRONTA.", _ => german },
                _ => german,
            };
        }

        /// <summary>
        /// Builds the tab „KI-BERATUNG“ from the stored plan and patches: the musical advice, the
        /// choice of a direction, one card per role with the CORTEX first choice and an
        /// alternative from the user's libraries, and at the end the PDF. Direction and choices
        /// are kept in _aiRecommendationDirection and _aiRecommendationChosenPatchIds, so a rebuild
        /// in another language shows them again.
        /// </summary>
        private void BuildRecommendationResultPage(
            Dictionary<string, List<OrchestrationPlanItem>> plan,
            List<ScorePatchResult> patches)
        {
            // The accent brushes are created once per build and shared by headings, buttons and
            // the choice cards. They are passed to each AdviceCardChoice as Cyan, Green and Gold.
            Brush cyan = new SolidColorBrush(Color.FromRgb(0, 174, 239));
            Brush green = new SolidColorBrush(Color.FromRgb(111, 205, 145));
            Brush gold = new SolidColorBrush(Color.FromRgb(218, 170, 52));
            // Muted grey is used for secondary text such as captions, the open card state and the
            // "no alternative" note.
            Brush muted = new SolidColorBrush(Color.FromRgb(160, 174, 183));
            // The role count sums the items of all groups, so empty groups add nothing. For
            // example, a plan with three string roles and two brass roles gives 5, which matches
            // the number of cards built below because empty groups get no card.
            int roleCount = plan.Values.Sum(x => x.Count);
            // Filled in the card loop further down. DecisionText and the all-first button are
            // closures over this list, so they see every card even though they are defined before
            // the cards exist.
            var choices = new List<AdviceCardChoice>();

            // Section heading with 18 units of space above it, so each numbered block is set apart
            // from the one before.
            TextBlock Heading(string text, Brush accent) => new TextBlock
            {
                Text = text,
                Foreground = accent,
                FontSize = 13,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 18, 0, 6),
                TextWrapping = TextWrapping.Wrap
            };

            // Line height follows the font size plus 6. The default 12.5 gives 18.5, and the 13
            // used for the intro gives 19.
            TextBlock Paragraph(string text, Brush foreground, double size = 12.5) => new TextBlock
            {
                Text = text,
                Foreground = foreground,
                FontSize = size,
                LineHeight = size + 6,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 6)
            };

            // Each call creates a new button with its own dark background brush. Only the border
            // colour differs between callers, and ShowDirection later overwrites BorderBrush and
            // BorderThickness on the direction buttons.
            Button AdviceButton(string text, Brush border) => new Button
            {
                Content = text,
                Padding = new Thickness(14, 8, 14, 8),
                Margin = new Thickness(0, 10, 10, 0),
                HorizontalAlignment = HorizontalAlignment.Left,
                Foreground = Brushes.White,
                Background = new SolidColorBrush(Color.FromRgb(18, 37, 46)),
                BorderBrush = border,
                Cursor = System.Windows.Input.Cursors.Hand
            };

            // The gold frame of the decision summary and of the chosen direction's advice.
            Border DecisionPanel(UIElement child, Thickness margin) => new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(24, 22, 17)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(94, 76, 31)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(9),
                Padding = new Thickness(16, 12, 16, 12),
                Margin = margin,
                Child = child
            };

            // Root of the tab content. Every section is appended to it in display order, and at
            // the end it is handed to WrapAnalysisTab.
            var page = new StackPanel { Margin = new Thickness(4, 0, 4, 24) };

            // Header: title in the result page's brand style, then the intro.
            page.Children.Add(new TextBlock { Text = AiAdviceUi("●  INTERAKTIVE BERATUNG"), Foreground = green, FontSize = 11, FontWeight = FontWeights.Bold });
            // The product name stays untranslated. Only the suffix, including its leading space
            // and slash, is looked up, so the key must keep that leading space.
            page.Children.Add(new TextBlock { Text = "BrimeNex" + AiAdviceUi(" / KI-EMPFEHLUNG"), Foreground = Brushes.DeepSkyBlue, FontSize = 22, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 4, 0, 6) });
            // The intro is drawn in light grey at size 13, so its line height is 19 by the
            // Paragraph rule.
            page.Children.Add(Paragraph(AiAdviceUi("CORTEX liefert die belastbare Vorauswahl. Hier entscheidest du, welche Richtung und welche konkreten Klangfarben du wirklich übernehmen möchtest."), Brushes.LightGray, 13));

            // Decision summary: caption, state sentence, chosen direction and the role counter.
            var summaryGrid = new Grid();
            // The star column gives the text block all remaining width, so long state sentences
            // wrap there instead of pushing the counter.
            summaryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // An auto-sized second column keeps the counter as narrow as its text and
            // right-aligned beside the summary.
            summaryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var summaryText = new StackPanel();
            summaryText.Children.Add(new TextBlock { Text = AiAdviceUi("Eigene Klangentscheidung"), Foreground = gold, FontSize = 10.5, FontWeight = FontWeights.Bold });
            // State sentence, left empty here. RefreshSummary fills it from DecisionText on the
            // first call at the end of the build and after every change.
            var summaryState = new TextBlock { Foreground = Brushes.White, FontSize = 14, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 4, 0, 2), TextWrapping = TextWrapping.Wrap };
            // Shows the chosen direction. It remains empty while no direction is stored.
            var summaryDirection = new TextBlock { Foreground = muted, FontSize = 11.5, TextWrapping = TextWrapping.Wrap };
            summaryText.Children.Add(summaryState);
            summaryText.Children.Add(summaryDirection);
            summaryGrid.Children.Add(summaryText);
            var counter = new StackPanel { Margin = new Thickness(16, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
            // Counter value in the form "decided / total", written only by RefreshSummary.
            var counterValue = new TextBlock { Foreground = cyan, FontSize = 24, FontWeight = FontWeights.Bold, HorizontalAlignment = HorizontalAlignment.Right };
            counter.Children.Add(counterValue);
            counter.Children.Add(new TextBlock { Text = AiAdviceUi("ROLLEN ENTSCHIEDEN"), Foreground = muted, FontSize = 9.5, FontWeight = FontWeights.Bold, HorizontalAlignment = HorizontalAlignment.Right });
            // Places the counter in the auto column. The text stack has no column set, so it stays
            // in column 0.
            Grid.SetColumn(counter, 1);
            summaryGrid.Children.Add(counter);
            page.Children.Add(DecisionPanel(summaryGrid, new Thickness(0, 8, 0, 4)));

            // Created before the closing section exists because RefreshSummary, defined next,
            // writes to it. It is only added to the closing panel near the end of the build.
            var finalState = new TextBlock { Foreground = Brushes.White, FontSize = 13, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 0) };

            // Picks one of four sentences from the count of stored choices and the number of
            // roles. With 5 roles: 0 stored gives the "none confirmed" sentence; 3 stored gives "3
            // von 5 Rollen individuell entschieden."; 5 stored, all first choices, gives "5 von 5
            // – alle CORTEX-Erstwahlen übernommen."; 5 stored with any alternative gives "5 Rollen
            // festgelegt."
            string DecisionText()
            {
                // Counts every entry in the shared dictionary, including entries whose key has no
                // card on this page.
                int decided = _aiRecommendationChosenPatchIds.Count;
                if (decided == 0)
                    return AiAdviceUi("Noch keine persönliche Klangentscheidung bestätigt.");

                // The Count guard is needed because All on an empty list returns true. Each card
                // counts as a first choice only if its key is stored with exactly the PatchID of
                // the CORTEX recommendation.
                bool allFirst = choices.Count > 0 && choices.All(c =>
                    _aiRecommendationChosenPatchIds.TryGetValue(c.SelectionKey, out int id) &&
                    id == c.Item.Recommendation.Patch.PatchID);
                // Using >= rather than == lets a dictionary holding more entries than roles still
                // count as complete.
                if (decided >= roleCount && allFirst)
                    return decided + AiAdviceUi(" von ") + roleCount + " – " + AiAdviceUi("alle CORTEX-Erstwahlen übernommen.");
                // Reached when the count is complete but at least one card holds a different id.
                // The count shown is roleCount, not the entry count.
                if (decided >= roleCount)
                    return roleCount + " " + AiAdviceUi("Rollen festgelegt.");
                return decided + AiAdviceUi(" von ") + roleCount + " " + AiAdviceUi("Rollen individuell entschieden.");
            }

            // Called by every card choice and direction change; it only reads the stored state.
            void RefreshSummary()
            {
                // All four texts are rebuilt from the fields on every call, so the order of calls
                // does not matter and repeated calls are harmless.
                summaryState.Text = DecisionText();
                // The direction is stored as its German label, so the same lookup table translates
                // it. For example, "Größer" in English becomes "Direction: Bigger".
                summaryDirection.Text = string.IsNullOrWhiteSpace(_aiRecommendationDirection)
                    ? string.Empty
                    : AiAdviceUi("Richtung: ") + AiAdviceUi(_aiRecommendationDirection);
                // Example: 3 stored choices with 5 roles shows "3 / 5".
                counterValue.Text = _aiRecommendationChosenPatchIds.Count + " / " + roleCount;
                // The closing panel repeats the summary sentence once a choice exists. With none
                // it shows its own "no patch selection" sentence instead of the summary's wording.
                finalState.Text = _aiRecommendationChosenPatchIds.Count == 0
                    ? AiAdviceUi("Keine konkrete Patch-Auswahl festgelegt.")
                    : DecisionText();
            }

            // The musical advice for the whole plan.
            page.Children.Add(Heading(AiAdviceUi("MEINE MUSIKALISCHE EMPFEHLUNG"), cyan));
            // Box with the overall musical advice for the plan. Its text comes from
            // LocalizedMusicalConsultingText and is set once per build.
            page.Children.Add(new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(15, 22, 27)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(33, 93, 117)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(9),
                Padding = new Thickness(16, 12, 16, 8),
                Child = Paragraph(LocalizedMusicalConsultingText(plan), Brushes.WhiteSmoke, 13)
            });

            // 1. Direction: one button per direction; the advice box below follows the choice.
            page.Children.Add(Heading(AiAdviceUi("1. WOHIN MÖCHTEST DU DEINE ORCHESTRIERUNG ENTWICKELN?"), gold));
            // Explains that the directions reinterpret the CORTEX choice rather than replace it.
            page.Children.Add(Paragraph(AiAdviceUi("Wähle eine Richtung. Die CORTEX-Auswahl bleibt deine Ausgangsbasis – die Beratung interpretiert sie musikalisch neu."), Brushes.LightGray));
            // WrapPanel lets the six direction buttons flow onto more rows when the tab is narrow.
            var directionButtons = new WrapPanel();
            // Title above the advice text. It stays collapsed while no direction is chosen, so the
            // empty line takes no space.
            var directionTitle = new TextBlock { Foreground = gold, FontSize = 12, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap };
            var directionAdvice = new TextBlock { Foreground = Brushes.WhiteSmoke, FontSize = 12.5, LineHeight = 19, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0) };

            // Redraws the direction box and marks the matching button. It is called once after the
            // buttons are created and again from each button click.
            void ShowDirection()
            {
                // A blank or whitespace-only stored direction counts as "none chosen", the same
                // test RefreshSummary uses.
                bool chosen = !string.IsNullOrWhiteSpace(_aiRecommendationDirection);
                directionTitle.Text = chosen ? AiAdviceUi("Musikalische Richtung: ") + AiAdviceUi(_aiRecommendationDirection) : string.Empty;
                directionTitle.Visibility = chosen ? Visibility.Visible : Visibility.Collapsed;
                // With a direction, the advice text comes from LocalizedDirectionAdvice keyed by
                // the German label. Without one, a prompt to choose is shown.
                directionAdvice.Text = chosen
                    ? LocalizedDirectionAdvice(_aiRecommendationDirection)
                    : AiAdviceUi("Wähle eine Richtung – der BrimeNex zeigt dir sofort, wie der bestehende Plan musikalisch weitergeführt werden könnte.");
                // OfType skips any child that is not a Button, so only the direction buttons are
                // restyled.
                foreach (Button button in directionButtons.Children.OfType<Button>())
                {
                    // The Tag holds the untranslated German label, so the match works in every
                    // interface language. Ordinal comparison requires exact case and umlauts.
                    bool selected = string.Equals(button.Tag as string, _aiRecommendationDirection, StringComparison.Ordinal);
                    // Unselected buttons get the dark gold border used by DecisionPanel, with a
                    // new brush each call. The selected one gets the bright gold accent.
                    button.BorderBrush = selected ? gold : new SolidColorBrush(Color.FromRgb(94, 76, 31));
                    button.BorderThickness = new Thickness(selected ? 2 : 1);
                    button.FontWeight = selected ? FontWeights.Bold : FontWeights.Normal;
                }
            }

            // The German labels are the keys of the advice texts and of the PDF.
            foreach (string direction in new[] { "Dunkler", "Größer", "Aggressiver", "Emotionaler", "Reduzierter", "Andere Klangfarbe" })
            {
                // The visible caption is translated, while the Tag set next keeps the German key
                // used for state, advice lookup and highlighting.
                Button directionButton = AdviceButton(AiAdviceUi(direction), gold);
                directionButton.Tag = direction;
                // Each iteration of the foreach has its own direction variable, so every handler
                // stores its own label. The handler stores first, then redraws, because both
                // redraw calls read only the field.
                directionButton.Click += (_, _) =>
                {
                    _aiRecommendationDirection = direction;
                    ShowDirection();
                    RefreshSummary();
                };
                // Buttons are added in the fixed order of the array, so the layout is the same in
                // every language.
                directionButtons.Children.Add(directionButton);
            }
            // The button row is placed on the page before the advice box that follows it.
            page.Children.Add(directionButtons);
            var directionPanel = new StackPanel();
            directionPanel.Children.Add(directionTitle);
            directionPanel.Children.Add(directionAdvice);
            page.Children.Add(DecisionPanel(directionPanel, new Thickness(0, 12, 0, 0)));
            // Runs after all buttons exist, so a direction stored before a rebuild is highlighted
            // and its advice shown at once.
            ShowDirection();

            // 2. Instrumentation: per group one card per role.
            page.Children.Add(Heading(AiAdviceUi("2. DEINE ORCHESTERBESETZUNG"), cyan));
            // Two translated sentences are joined with a space into one paragraph. Each is looked
            // up as its own key.
            page.Children.Add(Paragraph(
                AiAdviceUi("Für jede musikalische Rolle zeigt dir CORTEX seine stärkste Empfehlung – mit einer passenden Alternative aus deinem Bestand.") + " " +
                AiAdviceUi("Du kannst einzelne Rollen entscheiden oder alle CORTEX-Erstwahlen auf einmal übernehmen."),
                Brushes.LightGray));
            // Placed above the cards. Its Click handler is attached only after the card loop, once
            // the choices list is complete.
            Button allFirstButton = AdviceButton(AiAdviceUi("ALLE ERSTWAHLEN"), cyan);
            // Overrides the default button margin so the button sits closer to the paragraph
            // above.
            allFirstButton.Margin = new Thickness(0, 4, 0, 6);
            page.Children.Add(allFirstButton);

            // Groups appear in the dictionary's enumeration order. Each non-empty group gets an
            // upper-case heading and one card per role.
            foreach (var group in plan)
            {
                // An empty group would otherwise show a heading with no cards under it.
                if (group.Value.Count == 0)
                    continue;

                // The key is upper-cased before lookup, so "Streicher" matches "STREICHER" and
                // becomes "STRINGS" in English. A key without a table entry is shown upper-cased
                // in German.
                page.Children.Add(new TextBlock { Text = AiAdviceUi(group.Key.ToUpperInvariant()), Foreground = Brushes.White, FontSize = 12, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 14, 0, 6) });

                foreach (OrchestrationPlanItem item in group.Value)
                {
                    // The alternative may be null. The card then shows a note instead of a second
                    // option, and it has no alternative button.
                    OrchestraPatchRecommendation? alternative = FindServiceAlternative(group.Key, item, patches);

                    // The key has the form the PDF reads: "group|role".
                    var choice = new AdviceCardChoice
                    {
                        Owner = this,
                        WorkingSelection = _aiRecommendationChosenPatchIds,
                        Cyan = cyan,
                        Green = green,
                        Gold = gold,
                        RefreshSummary = RefreshSummary,
                        Item = item,
                        SelectionKey = group.Key + "|" + item.Role
                    };

                    // The card is a vertical stack: a header row with role name and state, then
                    // the two-column options grid.
                    var cardStack = new StackPanel();
                    var cardHeader = new Grid { Margin = new Thickness(0, 0, 0, 10) };
                    cardHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    cardHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    // The role name is translated by AiAdviceRole. Its star column lets long names
                    // wrap beside the state label.
                    cardHeader.Children.Add(new TextBlock { Text = AiAdviceRole(item.Role), Foreground = Brushes.White, FontSize = 15, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap });
                    // Every card starts as "open". A stored choice is re-applied at the end of
                    // this iteration, after the whole card exists.
                    choice.CardState = new TextBlock { Text = AiAdviceUi("NOCH OFFEN"), Foreground = muted, FontSize = 10.5, FontWeight = FontWeights.Bold, VerticalAlignment = VerticalAlignment.Center };
                    Grid.SetColumn(choice.CardState, 1);
                    cardHeader.Children.Add(choice.CardState);
                    cardStack.Children.Add(cardHeader);

                    // Two equal star columns with a fixed 10-unit gap column between them, so
                    // first choice and alternative always get the same width.
                    var options = new Grid();
                    options.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    options.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
                    options.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                    // The first-choice column shows the CORTEX patch name, its library, the reason
                    // text from LocalizedServiceReason, and the accept button.
                    var firstStack = new StackPanel();
                    firstStack.Children.Add(new TextBlock { Text = AiAdviceUi("CORTEX EMPFIEHLT"), Foreground = cyan, FontSize = 10, FontWeight = FontWeights.Bold });
                    firstStack.Children.Add(new TextBlock { Text = item.Recommendation.Patch.PatchName, Foreground = Brushes.White, FontSize = 13.5, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 4, 0, 2), TextWrapping = TextWrapping.Wrap });
                    firstStack.Children.Add(new TextBlock { Text = item.Recommendation.Patch.LibraryName, Foreground = green, FontSize = 11.5, TextWrapping = TextWrapping.Wrap });
                    firstStack.Children.Add(new TextBlock { Text = LocalizedServiceReason(group.Key, item), Foreground = Brushes.LightGray, FontSize = 11, Margin = new Thickness(0, 6, 0, 0), TextWrapping = TextWrapping.Wrap });
                    choice.ChooseFirst = AdviceButton(AiAdviceUi("DIESE EMPFEHLUNG ÜBERNEHMEN"), cyan);
                    // The named handler is attached here and is also called directly, both when
                    // restoring a stored choice and from the all-first button.
                    choice.ChooseFirst.Click += choice.ChooseFirst_Click;
                    firstStack.Children.Add(choice.ChooseFirst);
                    choice.FirstChoicePanel = new Border
                    {
                        Background = new SolidColorBrush(Color.FromRgb(13, 22, 27)),
                        BorderBrush = new SolidColorBrush(Color.FromRgb(42, 78, 92)),
                        BorderThickness = new Thickness(1),
                        CornerRadius = new CornerRadius(8),
                        Padding = new Thickness(12),
                        Child = firstStack
                    };
                    // No column is set, so the first-choice panel stays in column 0.
                    options.Children.Add(choice.FirstChoicePanel);

                    var alternativeStack = new StackPanel();
                    // The caption appears even when no alternative exists, so both columns keep a
                    // header.
                    alternativeStack.Children.Add(new TextBlock { Text = AiAdviceUi("ANDERE KLANGFARBE AUS DEINEM BESTAND"), Foreground = gold, FontSize = 10, FontWeight = FontWeights.Bold });
                    // Without an alternative only the note is added. The column has no button, and
                    // AlternativePanel is not assigned below.
                    if (alternative == null)
                    {
                        alternativeStack.Children.Add(new TextBlock { Text = AiAdviceUi("Keine belastbare Alternative im erfassten Bestand gefunden."), Foreground = muted, FontSize = 11.5, Margin = new Thickness(0, 6, 0, 0), TextWrapping = TextWrapping.Wrap });
                    }
                    else
                    {
                        alternativeStack.Children.Add(new TextBlock { Text = alternative.Patch.PatchName, Foreground = Brushes.White, FontSize = 13.5, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 4, 0, 2), TextWrapping = TextWrapping.Wrap });
                        alternativeStack.Children.Add(new TextBlock { Text = alternative.Patch.LibraryName, Foreground = green, FontSize = 11.5, TextWrapping = TextWrapping.Wrap });
                        // LocalizedAlternativeReason receives both the role item and the
                        // alternative.
                        alternativeStack.Children.Add(new TextBlock { Text = LocalizedAlternativeReason(item, alternative), Foreground = Brushes.LightGray, FontSize = 11, Margin = new Thickness(0, 6, 0, 0), TextWrapping = TextWrapping.Wrap });
                        choice.ChooseAlternative = AdviceButton(AiAdviceUi("ANDERE KLANGFARBE WÄHLEN"), gold);
                        // The lambda captures this iteration's alternative, so each card hands its
                        // own patch to ChooseAlternativeRecommendation.
                        choice.ChooseAlternative.Click += (_, _) => choice.ChooseAlternativeRecommendation(alternative);
                        alternativeStack.Children.Add(choice.ChooseAlternative);
                    }
                    var alternativeBorder = new Border
                    {
                        Background = new SolidColorBrush(Color.FromRgb(22, 20, 15)),
                        BorderBrush = new SolidColorBrush(Color.FromRgb(94, 76, 31)),
                        BorderThickness = new Thickness(1),
                        CornerRadius = new CornerRadius(8),
                        Padding = new Thickness(12),
                        Child = alternativeStack
                    };
                    // Only a real alternative is a choice whose frame the card marks.
                    if (alternative != null)
                        choice.AlternativePanel = alternativeBorder;
                    // The alternative sits in column 2, to the right of the gap column.
                    Grid.SetColumn(alternativeBorder, 2);
                    options.Children.Add(alternativeBorder);
                    cardStack.Children.Add(options);

                    // The outer card frame is stored on the choice as Card, so the choice object
                    // can reach it after the build.
                    choice.Card = new Border
                    {
                        Background = new SolidColorBrush(Color.FromRgb(16, 21, 25)),
                        BorderBrush = new SolidColorBrush(Color.FromRgb(47, 58, 65)),
                        BorderThickness = new Thickness(1),
                        CornerRadius = new CornerRadius(10),
                        Padding = new Thickness(14),
                        Margin = new Thickness(0, 0, 0, 10),
                        Child = cardStack
                    };
                    // The card joins the page before the choice joins the list, so everything is
                    // in place if a restore below refreshes the summary.
                    page.Children.Add(choice.Card);
                    // Adding here, before the restore, lets DecisionText include this card when a
                    // restore calls RefreshSummary.
                    choices.Add(choice);

                    // A choice made before a rebuild is shown again on its card.
                    if (_aiRecommendationChosenPatchIds.TryGetValue(choice.SelectionKey, out int chosenId))
                    {
                        // The stored id is compared with the first choice before the alternative,
                        // so if both patches share one id the first choice is applied. An id that
                        // matches neither leaves the card showing its initial open state.
                        if (chosenId == item.Recommendation.Patch.PatchID)
                            choice.ChooseFirst_Click(choice.ChooseFirst, new RoutedEventArgs());
                        else if (alternative != null && chosenId == alternative.Patch.PatchID)
                            choice.ChooseAlternativeRecommendation(alternative);
                    }
                }
            }

            // One click replays the first-choice handler for every card, in page order, passing on
            // the original sender and arguments.
            allFirstButton.Click += (sender, e) =>
            {
                foreach (AdviceCardChoice choice in choices)
                    choice.ChooseFirst_Click(sender, e);
            };

            // Closing: accept the advice, then the way to the PDF appears.
            var acceptButton = AdviceButton(AiAdviceUi("BERATUNG ÜBERNEHMEN   →"), green);
            // Switches the result tab control back to its first tab.
            var backButton = AdviceButton(AiAdviceUi("ZUR ANALYSE"), Brushes.Gray);
            // The back button only changes the selected tab; the stored direction and choices stay
            // as they are.
            backButton.Click += (_, _) => _resultTabs.SelectedIndex = 0;
            var closingButtons = new WrapPanel { Margin = new Thickness(0, 12, 0, 0) };
            closingButtons.Children.Add(acceptButton);
            closingButtons.Children.Add(backButton);
            // Accept and back sit together in one wrapping row under the cards.
            page.Children.Add(closingButtons);

            // Empty until a save succeeds. It then shows the saved path.
            var pdfStatus = new TextBlock { Foreground = green, FontSize = 11.5, Margin = new Thickness(0, 8, 0, 0), TextWrapping = TextWrapping.Wrap };
            // Created here but only reachable inside the closing section, which stays hidden until
            // the advice is accepted.
            var pdfButton = AdviceButton(AiAdviceUi("✓  BERATUNG ALS PDF SPEICHERN"), green);
            pdfButton.Click += (_, _) =>
            {
                try
                {
                    // The PDF is produced by SaveConsultationPdf from the same plan and patch list
                    // this page was built from. A null path leaves the button and status text
                    // unchanged.
                    string? path = SaveConsultationPdf(plan, patches);
                    if (path == null)
                        return;

                    // After a successful save the label changes, but the handler stays attached,
                    // so another click saves again.
                    pdfButton.Content = AiAdviceUi("✓  PDF-BERATUNG GESPEICHERT");
                    // The translated prefix ends in a space (or " : " in French) so the path
                    // follows it directly.
                    pdfStatus.Text = AiAdviceUi("✓ Grafische PDF-Beratung gespeichert: ") + path;
                }
                catch (Exception ex)
                {
                    // A failed check or write is reported; the page stays as it is.
                    MessageBox.Show(this, ex.Message, AiAdviceUi("Beratung als PDF speichern"), MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            };

            // The closing section contains the ready heading, the live final state line, the PDF
            // hint, the save button and its status.
            var finalStack = new StackPanel();
            finalStack.Children.Add(new TextBlock { Text = AiAdviceUi("DEINE ORCHESTRIERUNG IST BEREIT."), Foreground = Brushes.White, FontSize = 18, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap });
            finalStack.Children.Add(finalState);
            finalStack.Children.Add(new TextBlock { Text = AiAdviceUi("Ziellinie: Deine persönliche, grafisch aufbereitete Beratung als PDF speichern"), Foreground = muted, FontSize = 12, Margin = new Thickness(0, 12, 0, 0), TextWrapping = TextWrapping.Wrap });
            finalStack.Children.Add(pdfButton);
            finalStack.Children.Add(pdfStatus);
            // Starts collapsed, so the PDF step appears only after the accept button is clicked.
            var finalSection = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(14, 26, 21)),
                BorderBrush = green,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(18),
                Margin = new Thickness(0, 16, 0, 0),
                Visibility = Visibility.Collapsed,
                Child = finalStack
            };
            // Added last, so it appears below the accept and back buttons once shown.
            page.Children.Add(finalSection);

            // Accepting only changes the button caption and reveals the closing section. It
            // neither checks nor changes the stored choices.
            acceptButton.Click += (_, _) =>
            {
                acceptButton.Content = AiAdviceUi("✓ BERATUNG ÜBERNOMMEN");
                finalSection.Visibility = Visibility.Visible;
                // BringIntoView raises a request that an enclosing ScrollViewer can handle by
                // scrolling the newly shown section into sight.
                finalSection.BringIntoView();
            };

            // The summary texts were left empty while the controls were built. This call fills
            // them once, after all cards and any restored choices exist.
            RefreshSummary();
            // The whole page is rebuilt on each call and replaces the tab's previous content. Any
            // state that must survive the rebuild lives in the two fields, not in the controls.
            _recommendationResultTab.Content = WrapAnalysisTab(page);
        }
    }
}
