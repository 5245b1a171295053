/*
 * Re-applies the chosen language to the wizard's tempo, density and result pages whenever the
 * language picker changes. The tempo and density refreshers cache each TextBlock's first-seen
 * text. They rewrite it by swapping German phrases for numbered placeholder tokens, then swapping
 * each token for the phrase at the same index in the target language's array. The summary line
 * under each page is rebuilt separately from the stored German selections. The picker's change
 * handler runs the motion, tempo and density refreshes at once. It then queues the result header,
 * analysis, recommendation and modern-size refreshes on the dispatcher at Background priority.
 */
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Data.Odbc;
using System.Linq;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Win32;
using static BrimeNex.MainWindow;

namespace BrimeNex;

public partial class MainWindow : Window
{
    /// <summary>
    /// Translates every TextBlock on the tempo page except the selection summary, then rebuilds
    /// that summary from the stored selections.
    /// </summary>
    private void RefreshTempoLanguage()
    {
        // Returns before anything is cached, so TextBlocks are only recorded once the tempo view
        // exists.
        if (TempoView is null) return;

        // Falls back to "de" when the picker, its selected item or the item's Tag is missing.
        var tag = (LanguagePicker?.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "de";

        // The German array is both the search key and the index map. Entry i found in a cached
        // text becomes entry i of the chosen language's array, so all five arrays must list the
        // same 21 phrases in the same order. A shorter target array would make lang[i] throw.
        string[] ger =
        {
        "← ZURÜCK ZUR BEWEGUNG",
        "WEITER ZUR DICHTE →",

        "Welches Tempo soll die historische Szene tragen?",
        "Das Tempo bestimmt Würde, Bewegung, Dramatik und rhythmische Energie der historischen Szene.",

        "Welches Tempo soll die Musik haben?",
        "Das Tempo beeinflusst Energie, Artikulation, rhythmische Figuren und die Auswahl geeigneter Spielarten.",

        "LANGSAM", "GEMESSEN", "BEWEGT", "DRÄNGEND", "MODERAT", "SCHNELL", "SEHR SCHNELL",

        "Getragen, feierlich und mit viel Raum für lange Linien.",
        "Ruhiger Vorwärtsfluss mit klarer erzählerischer Bewegung.",
        "Deutlich mehr Energie für Reise, Konflikt oder Bewegung.",
        "Hohe Energie für Schlacht, Flucht oder dramatische Zuspitzung.",
        "Viel Raum, lange Bögen und kontrollierte Entwicklung.",
        "Ausgewogene Bewegung mit klarer musikalischer Entwicklung.",
        "Hohe Energie, kurze Artikulationen und deutlicher Vorwärtsdrang.",
        "Maximale Bewegung und hohe rhythmische Aktivität."
    };

        string[] eng =
        {
        "← BACK TO MOVEMENT",
        "CONTINUE TO DENSITY →",

        "What tempo should carry the historical scene?",
        "Tempo shapes the dignity, movement, drama and rhythmic energy of the historical scene.",

        "What tempo should the music have?",
        "Tempo influences energy, articulation, rhythmic figures and the choice of playing techniques.",

        "SLOW", "MEASURED", "MOVING", "URGENT", "MODERATE", "FAST", "VERY FAST",

        "Sustained and solemn, with plenty of space for long phrases.",
        "Calm forward motion with a clear narrative flow.",
        "More energy for journeys, conflict or action.",
        "High energy for battle, escape or dramatic escalation.",
        "Spacious phrasing, long arcs and controlled development.",
        "Balanced movement with clear musical development.",
        "High energy, short articulations and strong forward momentum.",
        "Maximum movement and intense rhythmic activity."
    };

        string[] fra =
        {
        "← RETOUR AU MOUVEMENT",
        "CONTINUER VERS LA DENSITÉ →",

        "Quel tempo doit accompagner la scène historique ?",
        "Le tempo détermine la solennité, le mouvement, la dramaturgie et l’énergie rythmique de la scène historique.",

        "Quel tempo souhaitez-vous pour la musique ?",
        "Le tempo influence l’énergie, l’articulation, les figures rythmiques et les techniques de jeu.",

        "LENT", "MESURÉ", "ANIMÉ", "PRESSANT", "MODÉRÉ", "RAPIDE", "TRÈS RAPIDE",

        "Solennel et ample, laissant de l’espace aux longues phrases.",
        "Progression calme avec un mouvement narratif clair.",
        "Davantage d’énergie pour le voyage, le conflit ou l’action.",
        "Forte énergie pour la bataille, la fuite ou la montée dramatique.",
        "De l’espace, de longues phrases et un développement maîtrisé.",
        "Mouvement équilibré et développement musical clair.",
        "Forte énergie, articulations courtes et élan marqué.",
        "Mouvement maximal et activité rythmique intense."
    };

        string[] spa =
        {
        "← VOLVER AL MOVIMIENTO",
        "CONTINUAR A LA DENSIDAD →",

        "¿Qué tempo debe acompañar la escena histórica?",
        "El tempo determina la solemnidad, el movimiento, el dramatismo y la energía rítmica de la escena histórica.",

        "¿Qué tempo debe tener la música?",
        "El tempo influye en la energía, la articulación, las figuras rítmicas y las técnicas de interpretación.",

        "LENTO", "MESURADO", "ANIMADO", "APREMIANTE", "MODERADO", "RÁPIDO", "MUY RÁPIDO",

        "Solemne y sostenido, con espacio para frases largas.",
        "Avance tranquilo con un movimiento narrativo claro.",
        "Más energía para viajes, conflictos o acción.",
        "Gran energía para batallas, huidas o intensificación dramática.",
        "Amplitud, frases largas y desarrollo controlado.",
        "Movimiento equilibrado con desarrollo musical claro.",
        "Alta energía, articulaciones breves y fuerte impulso.",
        "Movimiento máximo y actividad rítmica intensa."
    };

        string[] ita =
        {
        "← TORNA AL MOVIMENTO",
        "CONTINUA ALLA DENSITÀ →",

        "Quale tempo deve accompagnare la scena storica?",
        "Il tempo determina solennità, movimento, drammaticità ed energia ritmica della scena storica.",

        "Quale tempo deve avere la musica?",
        "Il tempo influenza energia, articolazione, figure ritmiche e tecniche esecutive.",

        "LENTO", "MISURATO", "MOSSO", "INCALZANTE", "MODERATO", "VELOCE", "MOLTO VELOCE",

        "Solenne e disteso, con ampio spazio per frasi lunghe.",
        "Avanzamento calmo con un chiaro andamento narrativo.",
        "Più energia per viaggi, conflitti o azione.",
        "Grande energia per battaglie, fughe o crescendo drammatici.",
        "Ampio respiro, frasi lunghe e sviluppo controllato.",
        "Movimento equilibrato con uno sviluppo musicale chiaro.",
        "Alta energia, articolazioni brevi e forte slancio.",
        "Massimo movimento e intensa attività ritmica."
    };

        // Any tag other than en, fr, es or it selects the German array. The two passes then put
        // the same German phrases back, which restores the cached text.
        var lang =
            tag == "en" ? eng :
            tag == "fr" ? fra :
            tag == "es" ? spa :
            tag == "it" ? ita :
            ger;

        // Each visited TextBlock is translated from its cached base text, so repeated calls do not
        // stack translations.
        foreach (var tb in FindVisualChildren<TextBlock>(TempoView))
        {
            // The summary block is skipped because its text comes from the stored selections
            // below, not from fixed phrases. Caching it would freeze an old summary.
            if (ReferenceEquals(tb, txtTempoSelection))
                continue;

            // On first sight the block's current text is stored as its base. Later calls, for
            // example a switch from English to French, start again from that stored text rather
            // than from the English already shown. The cache assumes the first text seen is
            // German. A block first seen in another language matches no German phrase and keeps
            // that text.
            if (!_tempoOriginalText.TryGetValue(tb, out var baseText))
            {
                baseText = tb.Text;
                _tempoOriginalText[tb] = baseText;
            }

            var text = baseText;

            // Replacing from the last index down handles overlapping phrases. "SEHR SCHNELL"
            // (index 12) is tokenised before "SCHNELL" (index 11), so the shorter phrase can no
            // longer match inside it. The long sentences (13 to 20) are likewise tokenised before
            // the short labels. Tokens are built from private-use delimiters around the index, so
            // no German phrase can match inside a token.
            for (int i = ger.Length - 1; i >= 0; i--)
                text = text.Replace(ger[i], $"\uE100{i}\uE101");

            // Order does not matter in this pass. The closing delimiter keeps token 1 from
            // matching the start of token 12, and a translated phrase is never searched for again.
            for (int i = 0; i < ger.Length; i++)
                text = text.Replace($"\uE100{i}\uE101", lang[i]);

            tb.Text = text;
        }

        // Label order must match the summary below: direction, mood, scale, movement.
        var labels = tag == "en" ? new[] { "Music direction:", "Mood:", "Scale:", "Movement:" }
                    : tag == "fr" ? new[] { "Direction musicale :", "Ambiance :", "Ampleur :", "Mouvement :" }
                    : tag == "es" ? new[] { "Dirección musical:", "Carácter:", "Escala:", "Movimiento:" }
                    : tag == "it" ? new[] { "Direzione musicale:", "Atmosfera:", "Dimensione:", "Movimento:" }
                    : new[] { "Musikrichtung:", "Wirkung:", "Größe:", "Bewegung:" };

        // The summary is only rebuilt once a music direction has been stored. Otherwise the block
        // keeps whatever it showed before. Each stored German value is passed through
        // TranslateGermanCategory, with three leading non-breaking spaces and bullet separators
        // between the parts.
        if (!string.IsNullOrWhiteSpace(_ausgewaehlteMusikrichtung))
            txtTempoSelection.Text =
                "\u00A0\u00A0\u00A0" +
                labels[0] + " " + TranslateGermanCategory(_ausgewaehlteMusikrichtung) + "   •   " +
                labels[1] + " " + TranslateGermanCategory(_ausgewaehlteWirkung) + "   •   " +
                labels[2] + " " + TranslateGermanCategory(_ausgewaehlteGroesse) + "   •   " +
                labels[3] + " " + TranslateGermanCategory(_ausgewaehlteBewegung);
    }
    /// <summary>
    /// A stored German selection value in the selected language, the same way the motion page
    /// translates its summary.
    /// </summary>
    private string TranslateGermanCategory(string value) => TranslateSel(value, SelectedLanguageCode);

    private void RefreshDensityLanguage()
    {
        // Returns before caching when the density view does not exist yet.
        if (DensityView is null) return;

        var tag = (LanguagePicker?.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "de";

        // Holds 22 phrases, index-aligned with each of the other four arrays below. The eight
        // uppercase option labels sit at indices 6 to 13.
        string[] ger =
        {
        "← ZURÜCK ZUM TEMPO",
        "WEITER ZUM ERGEBNIS →",

        "Wie dicht soll die rhythmische Struktur sein?",
        "Die Dichte beeinflusst Layering, Anzahl paralleler Figuren, Percussion, Ostinati und die Transparenz des Arrangements.",

        "Wie dicht soll die historische Orchestrierung sein?",
        "Bestimme, wie transparent oder massiv sich Instrumentengruppen und rhythmische Ebenen überlagern.",

        "OFFEN", "KLAR", "DICHT", "EXTREM DICHT", "TRANSPARENT", "KLAR GESCHICHTET", "VOLL", "MASSIV",

        "Wenige Elemente, viel Raum und eine transparente orchestrale Struktur.",
        "Mehrere Elemente mit sauberer Trennung und deutlichen musikalischen Rollen.",
        "Viele gleichzeitig aktive Ebenen und ein voller orchestraler Satz.",
        "Maximales Layering und sehr hohe orchestrale Aktivität.",
        "Wenige Stimmen, viel Raum und deutlich erkennbare Instrumentalfarben.",
        "Mehrere Ebenen, aber sauber getrennt und gut nachvollziehbar.",
        "Breite Orchestrierung mit mehreren gleichzeitig tragenden Ebenen.",
        "Maximale Klangfülle für monumentale Höhepunkte und große Szenen."
    };

        string[] eng =
        {
        "← BACK TO TEMPO",
        "CONTINUE TO RESULTS →",

        "How dense should the rhythmic texture be?",
        "Density affects layering, the number of simultaneous patterns, percussion, ostinatos and the clarity of the arrangement.",

        "How dense should the historical orchestration be?",
        "Choose how transparently or powerfully the instrumental groups and rhythmic layers overlap.",

        "OPEN", "CLEAR", "DENSE", "VERY DENSE", "TRANSPARENT", "CLEARLY LAYERED", "FULL", "MASSIVE",

        "Few elements, plenty of space and a transparent orchestral texture.",
        "Several elements with clear separation and distinct musical roles.",
        "Many simultaneous layers and a full orchestral texture.",
        "Maximum layering and very high orchestral activity.",
        "Few voices, plenty of space and clearly distinguishable instrumental colours.",
        "Multiple layers, but clearly separated and easy to follow.",
        "Broad orchestration with several supporting layers at once.",
        "Maximum sonic fullness for monumental climaxes and large scenes."
    };

        string[] fra =
        {
        "← RETOUR AU TEMPO",
        "CONTINUER VERS LES RÉSULTATS →",

        "Quelle densité pour la structure rythmique ?",
        "La densité influence les couches sonores, les figures simultanées, les percussions, les ostinatos et la clarté de l’arrangement.",

        "Quelle densité pour l’orchestration historique ?",
        "Choisissez comment les groupes instrumentaux et les couches rythmiques se superposent.",

        "OUVERT", "CLAIR", "DENSE", "TRÈS DENSE", "TRANSPARENT", "COUCHES DISTINCTES", "AMPLE", "MASSIF",

        "Peu d’éléments, beaucoup d’espace et une texture orchestrale transparente.",
        "Plusieurs éléments bien séparés, aux rôles musicaux distincts.",
        "De nombreuses couches simultanées et une texture orchestrale riche.",
        "Superposition maximale et activité orchestrale très intense.",
        "Peu de voix, beaucoup d’espace et des timbres instrumentaux bien distincts.",
        "Plusieurs couches clairement séparées et faciles à suivre.",
        "Orchestration ample avec plusieurs couches porteuses simultanées.",
        "Plénitude sonore maximale pour les sommets monumentaux et les grandes scènes."
    };

        string[] spa =
        {
        "← VOLVER AL TEMPO",
        "CONTINUAR A LOS RESULTADOS →",

        "¿Qué densidad debe tener la estructura rítmica?",
        "La densidad influye en las capas, las figuras simultáneas, la percusión, los ostinatos y la claridad del arreglo.",

        "¿Qué densidad debe tener la orquestación histórica?",
        "Elige cómo se superponen los grupos instrumentales y las capas rítmicas.",

        "ABIERTA", "CLARA", "DENSA", "MUY DENSA", "TRANSPARENTE", "CAPAS DEFINIDAS", "PLENA", "MASIVA",

        "Pocos elementos, mucho espacio y una textura orquestal transparente.",
        "Varios elementos bien separados y con funciones musicales claras.",
        "Muchas capas simultáneas y una textura orquestal plena.",
        "Máxima superposición de capas y una actividad orquestal muy intensa.",
        "Pocas voces, mucho espacio y colores instrumentales claramente distinguibles.",
        "Varias capas, bien separadas y fáciles de seguir.",
        "Orquestación amplia con varias capas protagonistas a la vez.",
        "Máxima plenitud sonora para clímax monumentales y grandes escenas."
    };

        string[] ita =
        {
        "← TORNA AL TEMPO",
        "CONTINUA AI RISULTATI →",

        "Quanto deve essere densa la struttura ritmica?",
        "La densità influisce su stratificazione, figure simultanee, percussioni, ostinati e chiarezza dell’arrangiamento.",

        "Quanto deve essere densa l’orchestrazione storica?",
        "Scegli come si sovrappongono i gruppi strumentali e gli strati ritmici.",

        "APERTA", "CHIARA", "DENSA", "MOLTO DENSA", "TRASPARENTE", "STRATI DISTINTI", "PIENA", "MASSICCIA",

        "Pochi elementi, molto spazio e una trama orchestrale trasparente.",
        "Diversi elementi ben separati, con ruoli musicali distinti.",
        "Molti strati simultanei e una trama orchestrale piena.",
        "Massima stratificazione e attività orchestrale molto intensa.",
        "Poche voci, molto spazio e timbri strumentali ben distinguibili.",
        "Più strati, chiaramente separati e facili da seguire.",
        "Orchestrazione ampia con diversi strati portanti simultanei.",
        "Massima pienezza sonora per culmini monumentali e grandi scene."
    };
        // Unknown tags fall back to German, which restores the cached texts unchanged.
        var lang =
            tag == "en" ? eng :
            tag == "fr" ? fra :
            tag == "es" ? spa :
            tag == "it" ? ita :
            ger;

        foreach (var tb in FindVisualChildren<TextBlock>(DensityView))
        {
            // The summary block is excluded here and rebuilt below from the stored selections.
            if (ReferenceEquals(tb, txtDensitySelection))
                continue;

            // The first text seen becomes the permanent base for this TextBlock, as on the tempo
            // page.
            if (!_densityOriginalText.TryGetValue(tb, out var baseText))
            {
                baseText = tb.Text;
                _densityOriginalText[tb] = baseText;
            }

            var text = baseText;

            // The descending order matters for phrases that contain other phrases. "EXTREM DICHT"
            // (9) is tokenised before "DICHT" (8), and "KLAR GESCHICHTET" (11) before "KLAR" (7).
            // String.Replace is ordinal and case-sensitive, so "DICHT" does not hit the lowercase
            // "dicht" in the heading sentence.
            for (int i = ger.Length - 1; i >= 0; i--)
                text = text.Replace(ger[i], $"\uE200{i}\uE201");

            // The delimited tokens cannot be confused with each other, so this forward pass is
            // order-independent.
            for (int i = 0; i < ger.Length; i++)
                text = text.Replace($"\uE200{i}\uE201", lang[i]);

            tb.Text = text;
        }

        // Five labels, in the order used below: direction, mood, scale, movement, tempo.
        var labels =
            tag == "en" ? new[] { "Music direction:", "Mood:", "Scale:", "Movement:", "Tempo:" }
          : tag == "fr" ? new[] { "Direction musicale :", "Ambiance :", "Ampleur :", "Mouvement :", "Tempo :" }
          : tag == "es" ? new[] { "Dirección musical:", "Carácter:", "Escala:", "Movimiento:", "Tempo:" }
          : tag == "it" ? new[] { "Direzione musicale:", "Atmosfera:", "Dimensione:", "Movimento:", "Tempo:" }
          : new[] { "Musikrichtung:", "Wirkung:", "Größe:", "Bewegung:", "Tempo:" };

        // As on the tempo page, the line is only rebuilt when a music direction exists. The tempo
        // part is added last.
        if (!string.IsNullOrWhiteSpace(_ausgewaehlteMusikrichtung))
            txtDensitySelection.Text =
                "\u00A0\u00A0\u00A0" +
                labels[0] + " " + TranslateGermanCategory(_ausgewaehlteMusikrichtung) + "   •   " +
                labels[1] + " " + TranslateGermanCategory(_ausgewaehlteWirkung) + "   •   " +
                labels[2] + " " + TranslateGermanCategory(_ausgewaehlteGroesse) + "   •   " +
                labels[3] + " " + TranslateGermanCategory(_ausgewaehlteBewegung) + "   •   " +
                labels[4] + " " + TranslateGermanCategory(_ausgewaehltesTempo);
    }
    /// <summary>
    /// Finds the result page header purely by position: ResultView's first child must be a Grid,
    /// and that Grid's first child must be the header Grid. If the result page has not been built,
    /// or has another shape, the method returns without changing anything.
    /// </summary>
    private void RefreshResultNavigationLanguageSafe()
    {
        if (_resultTabs is null || ResultView is null) return;
        // Each check guards the next cast or index, so an empty or differently built result view
        // ends the method quietly.
        if (ResultView.Children.Count == 0 || ResultView.Children[0] is not Grid analysisPage || analysisPage.Children.Count == 0 || analysisPage.Children[0] is not Grid header)
            return;

        // Each of these stays null if the header holds no matching element, and the matching
        // update below is then skipped.
        TextBlock? title = null;
        Button? backButton = null;
        Button? newProfileButton = null;

        // The children are copied to an array before the loop. The last TextBlock found becomes
        // the title. The first Button is taken as the back button, and any later Button overwrites
        // newProfileButton, so the last button wins.
        foreach (var child in header.Children.Cast<UIElement>().ToArray())
        {
            if (child is TextBlock textBlock)
                title = textBlock;
            else if (child is Button button)
            {
                if (backButton is null)
                    backButton = button;
                else
                    newProfileButton = button;
            }
        }

        // Only the title's final inline is rewritten, and only when it is a Run. Earlier inlines
        // keep their text, and a title ending in another inline type is left alone.
        if (title is not null && title.Inlines.LastInline is Run titleSuffixRun)
            titleSuffixRun.Text = ResultUiText(" / DEIN ERGEBNIS");

        // Each label is produced by passing its German text to ResultUiText.
        if (backButton is not null)
            backButton.Content = ResultUiText("← ZURÜCK ZUR AUSWAHL");

        if (newProfileButton is not null)
            newProfileButton.Content = ResultUiText("NEUES MUSIKPROFIL");

        // Tab headers are updated only for tabs that have been created.
        if (_analysisResultTab is not null)
            _analysisResultTab.Header = ResultUiText("ANALYSE");

        if (_technicalResultTab is not null)
            _technicalResultTab.Header = ResultUiText("TECHNIKDATEN");

        if (_recommendationResultTab is not null)
            _recommendationResultTab.Header = ResultUiText("KI-BERATUNG");
    }
    /// <summary>
    /// Runs the page refreshes in order: motion, tempo and density synchronously. The result-page
    /// work is posted with BeginInvoke at Background priority, so it runs after the current
    /// selection-change handling and higher-priority dispatcher work have finished.
    /// </summary>
    private void ModernSizeLanguageChanged(object sender, SelectionChangedEventArgs e)
    {
        RefreshMotionLanguage();
        RefreshTempoLanguage();
        RefreshDensityLanguage();
        // The header refresh is queued even before the result page exists. It simply returns when
        // the expected layout is not there.
        Dispatcher.BeginInvoke(RefreshResultNavigationLanguageSafe, DispatcherPriority.Background);
        // The analysis page is rebuilt only if it already has content. The outer check avoids
        // queueing needless work. The inner check repeats the test because the tab's content can
        // change before the queued callback runs.
        if (_analysisResultTab?.Content is not null)
            Dispatcher.BeginInvoke(() =>
            {
                if (_analysisResultTab?.Content is not null)
                    BuildAnalysisResultPage();
            }, DispatcherPriority.Background);

        // The recommendation page is rebuilt only when it has content and a stored plan exists.
        // The callback checks again because the tab or the plan can change while the work waits in
        // the queue.
        if (_recommendationResultTab?.Content is not null && _lastAiRecommendationPlan.Count > 0)
            Dispatcher.BeginInvoke(() =>
            {
                if (_recommendationResultTab is null || _lastAiRecommendationPlan.Count == 0)
                    return;

                // The tab's content is cleared before the page is rebuilt from the last stored
                // plan and patches.
                _recommendationResultTab.Content = null;
                BuildRecommendationResultPage(_lastAiRecommendationPlan, _lastAiRecommendationPatches);
            }, DispatcherPriority.Background);


        // This early return comes after the result-page work has been queued, so a hidden or
        // missing modern-size view only skips its own refresh.
        if (_modernSizeView is null || _modernSizeView.Visibility != Visibility.Visible) return;
        Dispatcher.BeginInvoke(RefreshModernViewAfterLanguageChange, DispatcherPriority.Background);
    }
}
