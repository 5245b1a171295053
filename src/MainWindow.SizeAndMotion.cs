/*
 * Builds a code-made size page that mirrors the XAML size buttons and translates the motion page,
 * for the German source language and for English, French, Spanish and Italian. SizeUi maps a
 * German text to the selected language. BuildModernSizeView reads the title, subtitle and
 * btnSize1-4 texts, which ConfigureAttributeViewsForMusicDirection has already set, and wraps the
 * XAML click handlers so the new page hides itself after navigating. ShowModernSizeView discards
 * and rebuilds the page on every show. RefreshMotionLanguage rewrites every TextBlock under
 * MotionView from its cached German text and rebuilds the selection line from the stored German
 * selections.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Text.Json;
using Microsoft.Win32;

namespace BrimeNex
{
    public partial class MainWindow
    {
        /// <summary>
        /// Looks up key in historicalLabels first, but only when the language is not German, then
        /// by its position in de. It returns the entry at that same position in the target array.
        /// For example, "GROSS" with "fr" gives IndexOf 5 and returns fr[5], "GRANDE". A key found
        /// in neither table comes back unchanged, so untranslated or empty texts pass through as
        /// they are.
        /// </summary>
        private string SizeUi(string key)
        {
            // The language code comes from the Tag of the selected ComboBoxItem. A missing picker,
            // selection or tag falls back to "de".
            string lang = (LanguagePicker?.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "de";
            // The five arrays de, en, fr, es and it are parallel tables. An entry must sit at the
            // same index in each, and every array must be at least as long as de, or the lookup
            // below indexes past the end.
            string[] de =
            {
"←  ZURÜCK",
"Wie groß und intensiv soll die Musik wirken?",
"Die Größe beeinflusst Besetzung, Dynamik, Layering und die Auswahl geeigneter Instrumente und Spielarten.",
"INTIM",
"MITTEL",
"GROSS",
"MONUMENTAL",
"Solistisch, nah, transparent und emotional.",
"Ausgewogene Besetzung mit klarer orchestraler Wirkung.",
"Volles Orchester, kräftige Dynamik und breite Klangwirkung.",
"Maximale Größe, Layering, Chor, massives Blech und Percussion.",
"Musikrichtung:",
"Wirkung:",
"Heroisch",
"Bedrohlich",
"Aggressiv",
"Spannend",
"Düster",
"Triumphierend"
};
            string[] en =
            {
"←  BACK",
"How large and intense should the music feel?",
"Scale influences instrumentation, dynamics, layering and the choice of instruments and techniques.",
"INTIMATE",
"MEDIUM",
"LARGE",
"MONUMENTAL",
"Solo-led, close, transparent and emotional.",
"Balanced ensemble with a clear orchestral impact.",
"Full orchestra, powerful dynamics and a broad sound.",
"Maximum scale, layering, choir, massive brass and percussion.",
"Music direction:",
"Mood:",
"Heroic",
"Threatening",
"Aggressive",
"Suspenseful",
"Dark",
"Triumphant"
};
            string[] fr =
            {
"←  RETOUR",
"Quelle ampleur et quelle intensité souhaitez-vous donner à votre musique ?",
"L’ampleur influence l’instrumentation, la dynamique, les couches sonores et les techniques de jeu.",
"INTIME",
"MOYENNE",
"GRANDE",
"MONUMENTALE",
"Soliste, proche, transparent et émotionnel.",
"Ensemble équilibré avec un effet orchestral clair.",
"Orchestre complet, dynamique puissante et son ample.",
"Ampleur maximale, superpositions, chœur, cuivres massifs et percussions.",
"Direction musicale :",
"Ambiance :",
"Héroïque",
"Menaçante",
"Agressive",
"Captivante",
"Sombre",
"Triomphante"
};
            string[] es =
            {
"←  VOLVER",
"¿Qué amplitud e intensidad debe tener la música?",
"La escala influye en la instrumentación, la dinámica, las capas y las técnicas de interpretación.",
"ÍNTIMA",
"MEDIA",
"GRANDE",
"MONUMENTAL",
"Solista, cercana, transparente y emotiva.",
"Conjunto equilibrado con un efecto orquestal claro.",
"Orquesta completa, dinámica potente y sonido amplio.",
"Máxima amplitud, capas, coro, metales masivos y percusión.",
"Dirección musical:",
"Carácter:",
"Heroico",
"Amenazante",
"Agresivo",
"Intrigante",
"Oscuro",
"Triunfal"
};
            string[] it =
            {
"←  INDIETRO",
"Quanto deve essere ampia e intensa la musica?",
"La dimensione influenza strumentazione, dinamica, stratificazione e tecniche esecutive.",
"INTIMA",
"MEDIA",
"GRANDE",
"MONUMENTALE",
"Solistica, vicina, trasparente ed emotiva.",
"Ensemble equilibrato con un chiaro effetto orchestrale.",
"Orchestra completa, dinamica potente e suono ampio.",
"Massima ampiezza, stratificazione, coro, ottoni imponenti e percussioni.",
"Direzione musicale:",
"Atmosfera:",
"Eroico",
"Minaccioso",
"Aggressivo",
"Avvincente",
"Cupo",
"Trionfante"
};
            // Built again on every call. It holds the texts of the historical music direction,
            // which have no slot in the parallel arrays above.
            var historicalLabels = new Dictionary<string,string[]>{
{"Welche Besetzungsgröße soll deine historische Musik haben?",new[]{"What size ensemble should your historical music have?","Quelle taille d’ensemble pour votre musique historique ?","¿Qué tamaño de conjunto debe tener tu música histórica?","Quale dimensione deve avere l’organico della tua musica storica?"}},
{"Von kammermusikalischer Nähe bis zur monumentalen historischen Klangkulisse.",new[]{"From intimate chamber music to a monumental historical soundscape.","De l’intimité de la musique de chambre à une fresque sonore historique monumentale.","Desde la intimidad de la música de cámara hasta un paisaje sonoro histórico monumental.","Dall’intimità cameristica a un paesaggio sonoro storico monumentale."}},
{"KAMMERENSEMBLE",new[]{"CHAMBER ENSEMBLE","ENSEMBLE DE CHAMBRE","CONJUNTO DE CÁMARA","ENSEMBLE DA CAMERA"}},
{"ENSEMBLE",new[]{"ENSEMBLE","ENSEMBLE","CONJUNTO","ENSEMBLE"}},
{"GROSSES ORCHESTER",new[]{"LARGE ORCHESTRA","GRAND ORCHESTRE","GRAN ORQUESTA","GRANDE ORCHESTRA"}},
{"Kleine Besetzung, solistische Farben und viel Nähe.",new[]{"Small ensemble, solo colours and an intimate sound.","Petit ensemble, couleurs solistes et grande proximité.","Conjunto pequeño, colores solistas y mucha cercanía.","Organico ridotto, colori solistici e grande intimità."}},
{"Ausgewogene historische Besetzung mit klaren Instrumentengruppen.",new[]{"Balanced historical ensemble with clearly defined instrument sections.","Ensemble historique équilibré aux familles instrumentales bien définies.","Conjunto histórico equilibrado con familias instrumentales bien definidas.","Organico storico equilibrato con sezioni strumentali ben definite."}},
{"Breite Streicher, kräftiges Blech und tragende Holzbläser.",new[]{"Broad strings, powerful brass and supportive woodwinds.","Cordes amples, cuivres puissants et bois porteurs.","Cuerdas amplias, metales potentes y maderas de apoyo.","Archi ampi, ottoni potenti e legni di sostegno."}},
{"Maximale Größe mit Chor, massivem Blech und großer Percussion.",new[]{"Maximum scale with choir, massive brass and extensive percussion.","Ampleur maximale avec chœur, cuivres massifs et grandes percussions.","Máxima amplitud con coro, metales masivos y gran percusión.","Massima ampiezza con coro, ottoni imponenti e grandi percussioni."}},
{"Historisch",new[]{"Historical","Historique","Histórico","Storico"}},
{"Emotional",new[]{"Emotional","Émotionnel","Emocional","Emotivo"}}
};
            // Entries in historicalLabels hold four translations in the fixed order en, fr, es, it.
            // German keys found here return the key unchanged, because German is the source text.
            if (historicalLabels.TryGetValue(key, out var translations) && lang != "de")
                return lang switch { "en" => translations[0], "fr" => translations[1], "es" => translations[2], "it" => translations[3], _ => key };
            // Array.IndexOf compares whole strings exactly and case-sensitively. A text with extra
            // spaces or different casing is not found and is returned untranslated.
            int i = Array.IndexOf(de, key); if (i < 0) return key;
            // An unrecognised language code falls to de[i], which equals key itself.
            return lang switch { "en" => en[i], "fr" => fr[i], "es" => es[i], "it" => it[i], _ => de[i] };
        }

        /// <summary>
        /// Size page for the chosen direction. Titles, descriptions and tags are the ones that
        /// ConfigureAttributeViewsForMusicDirection wrote into txtSizePageTitle/Subtitle and
        /// btnSize1-4, shown through SizeUi in the selected language.
        /// </summary>
        private void BuildModernSizeView()
        {
            // ShowModernSizeView clears the field before it calls this method, so the guard only
            // blocks a second build when the method is reached while a page already exists.
            if (_modernSizeView != null) return;

            // The page is built anew on every show, but the language hook is added only once.
            if (!_modernSizeLanguageHooked)
            {
                LanguagePicker.SelectionChanged += ModernSizeLanguageChanged;
                _modernSizeLanguageHooked = true;
            }

            // Root container of the page. MaxWidth keeps the cards from stretching across very
            // wide windows.
            var body = new StackPanel { MaxWidth = 1160, Margin = new Thickness(24, 0, 24, 24) };
            // Back and forward run the handlers of the XAML size page, then this page is hidden; a
            // forward press without a size keeps it open with the handler's message.
            var header = CreateModernWizardHeader(SizeUi("←  ZURÜCK"), (sender, e) =>
            {
                BackToActionButton_Click(sender, e);
                HideModernSizeView();
            });
            AddForwardButton(header, "WEITER ZUR BEWEGUNG →", (sender, e) =>
            {
                ForwardToMotionButton_Click(sender, e);
                // HasSelection decides whether a size was actually stored. Only then did the
                // forward handler leave this step, so only then is the page hidden.
                if (HasSelection(_ausgewaehlteGroesse)) HideModernSizeView();
            }, 240);
            body.Children.Add(header);

            // Title and subtitle are read from the XAML TextBlocks at build time, so they follow
            // whatever text the music direction configured there. SizeUi translates them if they
            // appear in de or historicalLabels.
            var title = new TextBlock { Text = SizeUi(txtSizePageTitle.Text), TextWrapping = TextWrapping.Wrap };
            StyleDecisionTitle(title);
            body.Children.Add(title);
            var subtitle = new TextBlock { Text = SizeUi(txtSizePageSubtitle.Text), TextWrapping = TextWrapping.Wrap };
            StyleDecisionSubtitle(subtitle);
            body.Children.Add(subtitle);

            // Two columns, so the four size buttons form a two-by-two grid of cards.
            var cards = new System.Windows.Controls.Primitives.UniformGrid { Columns = 2 };
            foreach (var source in new[] { btnSize1, btnSize2, btnSize3, btnSize4 })
            {
                // The first TextBlock in a source button is taken as the card title and the second
                // as its description. A button without StackPanel content yields an empty list,
                // and then both texts become empty strings.
                var texts = (source.Content as StackPanel)?.Children.OfType<TextBlock>().ToList() ?? new List<TextBlock>();
                // TryFindResource returns null when "SDBackButton" is missing, which leaves the
                // card with the default button style.
                var card = new Button
                {
                    Style = TryFindResource("SDBackButton") as Style,
                    Content = new StackPanel
                    {
                        Children =
                        {
                            new TextBlock { FontSize = 16, FontWeight = FontWeights.SemiBold },
                            new TextBlock { FontSize = 12, TextWrapping = TextWrapping.Wrap }
                        }
                    }
                };
                // ConfigureChoiceButton sets the Tag that SizeButton_Click reads.
                ConfigureChoiceButton(card,
                    SizeUi(texts.Count > 0 ? texts[0].Text : string.Empty),
                    source.Tag?.ToString() ?? string.Empty,
                    SizeUi(texts.Count > 1 ? texts[1].Text : string.Empty),
                    source.Visibility == Visibility.Visible);
                // Styling is applied after ConfigureChoiceButton has filled in content and
                // visibility.
                StyleDecisionCard(card);
                // SizeButton_Click opens the motion page but leaves this page open, so it is
                // hidden here.
                card.Click += (sender, e) =>
                {
                    // The original handler runs first so that the size is stored and navigation
                    // happens before this page is collapsed.
                    SizeButton_Click(sender, e);
                    HideModernSizeView();
                };
                cards.Children.Add(card);
            }
            body.Children.Add(cards);

            // Built once from the current selections. The mood and direction values are stored in
            // German, and SizeUi translates them through de or historicalLabels.
            var status = new TextBlock
            {
                Text = SizeUi("Musikrichtung:") + " " + SizeUi(_ausgewaehlteMusikrichtung) + "   •   " + SizeUi("Wirkung:") + " " + SizeUi(_ausgewaehlteWirkung),
                TextWrapping = TextWrapping.Wrap
            };
            // Styles the status line before it is added as the last element of the page.
            StyleDecisionStatus(status);
            body.Children.Add(status);

            // CreateModernWizardPage wraps the body. The stored result is the element that Show
            // and Hide toggle and that ShowModernSizeView later removes from its parent.
            _modernSizeView = CreateModernWizardPage(body);
        }

        /// <summary>
        /// The page depends on the direction, the mood and the language, so it is built anew each
        /// time it is shown.
        /// </summary>
        private void ShowModernSizeView()
        {
            // The old page is detached from its parent panel before the reference is dropped.
            // Otherwise each show would leave a hidden copy in the tree and stack another one on
            // top.
            if (_modernSizeView?.Parent is Panel panel)
                panel.Children.Remove(_modernSizeView);
            _modernSizeView = null;
            BuildModernSizeView();
            // Checked because BuildModernSizeView can return without assigning the field.
            if (_modernSizeView != null)
                _modernSizeView.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Only collapses the page. It stays in the visual tree until the next ShowModernSizeView
        /// removes and replaces it.
        /// </summary>
        private void HideModernSizeView()
        {
            if (_modernSizeView != null)
                _modernSizeView.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Runs when the motion page exists. It translates all its TextBlocks except the selection
        /// line, then rebuilds that line from the stored selections.
        /// </summary>
        private void RefreshMotionLanguage()
        {
            if (MotionView == null) return;
            // The same fallback as in SizeUi: with no usable tag, the texts stay German.
            string lang = (LanguagePicker?.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "de";
            // Terms are replaced as substrings in array order, so a term also matches inside
            // longer words. Matching is case-sensitive, which keeps "STATISCH / BEDROHLICH" and
            // "Bedrohlich" apart. Indices 16 to 18 are the selection labels, 19 to 24 the moods
            // and 25 to 28 the sizes.
            string[] germanTerms = {
                "← ZURÜCK ZUR GRÖSSE","WEITER ZUM TEMPO →",
                "Wie soll sich die Musik bewegen?","Der Bewegungscharakter beeinflusst Rhythmik, Puls, Artikulationen, Ostinati und die musikalische Dramaturgie.",
                "TREIBEND","WUCHTIG","RHYTHMISCH","FLIESSEND","PULSIEREND","STATISCH / BEDROHLICH",
                "Kontinuierlicher Vorwärtsdrang mit Ostinati und klarer Pulsstruktur.","Schwere Akzente, große Impulse und kraftvolle orchestrale Schläge.","Deutlicher Puls und klar gegliederte rhythmische Figuren.","Lange Bögen, Legato-Bewegung und organische Entwicklung.","Wiederkehrende Impulse und stetige innere Bewegung.","Ruhende Klangflächen, Spannung und dunkle Atmosphäre.",
                "Musikrichtung:","Wirkung:","Größe:","Heroisch","Bedrohlich","Aggressiv","Spannend","Düster","Triumphierend","Intim","Mittel","Groß","Monumental"};
            string[] englishTerms = {
                "← BACK TO SCALE","CONTINUE TO TEMPO →",
                "How should the music move?","The character of movement shapes rhythm, pulse, articulation, ostinatos and musical development.",
                "DRIVING","POWERFUL","RHYTHMIC","FLOWING","PULSING","STATIC / THREATENING",
                "Continuous forward momentum with ostinatos and a clear pulse.","Heavy accents, large impulses and powerful orchestral hits.","A distinct pulse and clearly structured rhythmic figures.","Long phrases, legato motion and organic development.","Recurring impulses and steady inner motion.","Sustained textures, tension and a dark atmosphere.",
                "Music direction:","Mood:","Scale:","Heroic","Threatening","Aggressive","Suspenseful","Dark","Triumphant","Intimate","Medium","Large","Monumental"};
            string[] frenchTerms = {
                "← RETOUR À L’AMPLEUR","CONTINUER VERS LE TEMPO →",
                "Comment la musique doit-elle évoluer ?","Le mouvement influence le rythme, la pulsation, les articulations, les ostinatos et la dramaturgie musicale.",
                "ENTRAÎNANT","PUISSANT","RYTHMIQUE","FLUIDE","PULSANT","STATIQUE / MENAÇANT",
                "Élan continu avec ostinatos et pulsation claire.","Accents lourds, grandes impulsions et frappes orchestrales puissantes.","Pulsation marquée et figures rythmiques clairement structurées.","Longues phrases, mouvement legato et développement organique.","Impulsions récurrentes et mouvement intérieur constant.","Nappes sonores soutenues, tension et atmosphère sombre.",
                "Direction musicale :","Ambiance :","Ampleur :","Héroïque","Menaçante","Agressive","Captivante","Sombre","Triomphante","Intime","Moyenne","Grande","Monumentale"};
            string[] spanishTerms = {
                "← VOLVER A LA ESCALA","CONTINUAR AL TEMPO →",
                "¿Cómo debe moverse la música?","El movimiento influye en el ritmo, el pulso, las articulaciones, los ostinatos y el desarrollo musical.",
                "IMPULSORA","CONTUNDENTE","RÍTMICA","FLUIDA","PULSANTE","ESTÁTICA / AMENAZANTE",
                "Impulso continuo con ostinatos y un pulso claro.","Acentos fuertes, grandes impulsos y golpes orquestales potentes.","Pulso marcado y figuras rítmicas bien estructuradas.","Frases largas, movimiento legato y desarrollo orgánico.","Impulsos recurrentes y movimiento interno constante.","Texturas sostenidas, tensión y atmósfera oscura.",
                "Dirección musical:","Carácter:","Escala:","Heroico","Amenazante","Agresivo","Intrigante","Oscuro","Triunfal","Íntima","Media","Grande","Monumental"};
            string[] italianTerms = {
                "← TORNA ALLA DIMENSIONE","CONTINUA AL TEMPO →",
                "Come deve muoversi la musica?","Il movimento influenza ritmo, pulsazione, articolazioni, ostinati e sviluppo musicale.",
                "INCALZANTE","POTENTE","RITMICO","FLUIDO","PULSANTE","STATICO / MINACCIOSO",
                "Slancio continuo con ostinati e pulsazione chiara.","Accenti pesanti, grandi impulsi e colpi orchestrali potenti.","Pulsazione marcata e figure ritmiche ben strutturate.","Frasi lunghe, movimento legato e sviluppo organico.","Impulsi ricorrenti e movimento interno costante.","Tessiture sostenute, tensione e atmosfera cupa.",
                "Direzione musicale:","Atmosfera:","Dimensione:","Eroico","Minaccioso","Aggressivo","Avvincente","Cupo","Trionfante","Intima","Media","Grande","Monumentale"};
            // Any code other than the four listed ones selects germanTerms, which turns the text
            // back into the German original.
            string[] targetTerms = lang == "en" ? englishTerms : lang == "fr" ? frenchTerms : lang == "es" ? spanishTerms : lang == "it" ? italianTerms : germanTerms;
            // Heading texts of the historical motion variant; each translatedHeadings array must
            // keep the same order and length as this one.
            string[] germanHeadings = {
                "Welchen Bewegungscharakter soll die historische Musik haben?",
                "Wähle zwischen getragenem Fluss, Marschcharakter, Prozession und kraftvollen Impulsen.",
                "Beständiger Vorwärtsdrang für Schlacht, Reise oder Aufbruch.","Schwere Akzente und große orchestrale Impulse.","Klarer regelmäßiger Puls mit historischem Marschcharakter.","Lange Bögen, ruhige Entwicklung und feierlicher Fluss.","Wiederkehrender Puls mit zeremoniellem, schreitendem Charakter.","Ruhende Klangflächen, alte Farben und spannungsvolle Atmosphäre."};
            // The default branch maps each German heading onto itself, so German leaves the
            // headings untouched.
            string[] translatedHeadings = lang switch {
                "en" => new[]{"What kind of movement should the historical music have?","Choose between a stately flow, march-like rhythms, processions and powerful impulses.","Steady forward momentum for battle, travel or departure.","Heavy accents and sweeping orchestral impulses.","A clear, regular pulse with a historical march character.","Long phrases, gradual development and a ceremonial flow.","A recurring pulse with a ceremonial, processional character.","Sustained textures, period colours and a tense atmosphere."},
                "fr" => new[]{"Quel caractère de mouvement souhaitez-vous pour votre musique historique ?","Choisissez entre un flux solennel, un rythme de marche, une procession et des impulsions puissantes.","Un élan constant pour la bataille, le voyage ou le départ.","Des accents marqués et de grandes impulsions orchestrales.","Une pulsation régulière et claire, dans l'esprit d'une marche historique.","De longues phrases, une évolution calme et un mouvement solennel.","Une pulsation récurrente au caractère cérémoniel et processionnel.","Des nappes sonores soutenues, des couleurs d'époque et une atmosphère tendue."},
                "es" => new[]{"¿Qué carácter de movimiento debe tener la música histórica?","Elige entre un fluir solemne, ritmos de marcha, procesiones e impulsos poderosos.","Impulso constante para batallas, viajes o partidas.","Acentos intensos y grandes impulsos orquestales.","Pulso regular y claro con carácter de marcha histórica.","Frases largas, desarrollo pausado y un fluir solemne.","Pulso recurrente de carácter ceremonial y procesional.","Texturas sostenidas, colores de época y una atmósfera de tensión."},
                "it" => new[]{"Quale carattere di movimento deve avere la musica storica?","Scegli tra un andamento solenne, ritmi di marcia, processioni e impulsi potenti.","Slancio costante per battaglie, viaggi o partenze.","Accenti marcati e grandi impulsi orchestrali.","Pulsazione regolare e chiara, dal carattere di marcia storica.","Frasi lunghe, sviluppo pacato e andamento solenne.","Pulsazione ricorrente dal carattere cerimoniale e processionale.","Trame sonore sostenute, colori d'epoca e un'atmosfera tesa."},
                _ => germanHeadings};
            // Only TextBlocks that FindVisualChildren reaches under MotionView are translated.
            // Text held in other elements is left as it is.
            foreach(var tb in FindVisualChildren<TextBlock>(MotionView)){
                // The selection line is skipped because it is composed from stored values below,
                // and caching its first text would freeze an old selection.
                if(tb == txtMotionSelection) continue;
                // The first text seen for each TextBlock is kept as the German source, so every
                // later language switch translates from the original and never from an already
                // translated string. ConfigureAttributeViewsForMusicDirection drops the entries of
                // the texts it rewrites for another music direction.
                if(!_motionOriginalText.TryGetValue(tb, out var original)){ original=tb.Text; _motionOriginalText[tb]=original; }
                // Translation always starts from the cached German text, not from the current
                // tb.Text.
                string txt=original;
                for(int i=0;i<germanTerms.Length;i++) txt=txt.Replace(germanTerms[i], $"\uE000{i}\uE001");
                // The language arrays must stay index-aligned with germanTerms and equal in length; a
                // shorter array throws here once a placeholder with a higher index is found. For
                // German, targetTerms is germanTerms itself, so the text comes back unchanged.
                for(int i=0;i<germanTerms.Length;i++) txt=txt.Replace($"\uE000{i}\uE001", targetTerms[i]);
                // Headings are replaced as whole sentences after the short-term passes and are not
                // shielded by placeholders. A heading therefore only matches if none of the
                // germanTerms entries occurs inside it, otherwise the earlier pass has already altered
                // it.
                for(int i=0;i<germanHeadings.Length;i++) txt=txt.Replace(germanHeadings[i], translatedHeadings[i]);
                // Written back on every call, even when nothing matched, so German restores the
                // cached original.
                tb.Text=txt;
            }
            // The line is only rebuilt once a direction and a size are stored. Otherwise it keeps
            // whatever text it had.
            if (!string.IsNullOrWhiteSpace(_ausgewaehlteMusikrichtung) && !string.IsNullOrWhiteSpace(_ausgewaehlteGroesse)) {
                // These labels repeat germanTerms entries 16 to 18 and their translations. A
                // change to one copy has to be mirrored in the other.
                var labels = lang switch {
                    "en" => new[]{"Music direction:","Mood:","Scale:"},
                    "fr" => new[]{"Direction musicale :","Ambiance :","Ampleur :"},
                    "es" => new[]{"Dirección musical:","Carácter:","Escala:"},
                    "it" => new[]{"Direzione musicale:","Atmosfera:","Dimensione:"},
                    _ => new[]{"Musikrichtung:","Wirkung:","Größe:"}
                };
                // Starts with three no-break spaces as an indent. Each stored German value goes
                // through TranslateSel, so directions, moods and sizes all appear in the selected
                // language.
                txtMotionSelection.Text = "\u00A0\u00A0\u00A0" + labels[0] + " " + TranslateSel(_ausgewaehlteMusikrichtung, lang) + "   •   " + labels[1] + " " + TranslateSel(_ausgewaehlteWirkung, lang) + "   •   " + labels[2] + " " + TranslateSel(_ausgewaehlteGroesse, lang);
            }
        }

        /// <summary>
        /// Translates a stored German selection value. TranslateSelectionValue covers moods, sizes,
        /// motion and tempo, ResultProfileValue the music directions it lacks; a value that either
        /// one has already translated passes the other unchanged.
        /// </summary>
        private string TranslateSel(string value, string lang) => ResultProfileValue(TranslateSelectionValue(value, lang));
    }
}
