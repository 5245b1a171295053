/*
 * Rewrites the size, motion, tempo and density choice pages for whichever music direction is
 * stored in _ausgewaehlteMusikrichtung. Every choice button gets a fixed German tag, a visible
 * title prefixed with a page-specific symbol, and a description. The Action and Drama click
 * handlers store the direction first, clear all earlier selections, rebuild the pages, and then
 * switch the window to the mood view. The branch method reads that shared direction field, so it
 * has to be assigned before the configure calls run.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BrimeNex
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Picks one of five text sets. Each direction string is compared case-insensitively
        /// against four fixed values, the first match wins, and its branch returns early. Any other
        /// value, including "Action" and "Drama", falls through to the general texts at the end.
        /// The direction field must be non-null when this runs; both click handlers below assign it
        /// first. Every branch sets 4 size, 6 motion, 4 tempo and 4 density buttons. This means
        /// switching direction overwrites every button, and no text is carried over from the
        /// previous direction.
        /// </summary>
        private void ConfigureAttributeViewsForMusicDirection()
        {
            bool isFantasy = _ausgewaehlteMusikrichtung.Equals("Fantasy", StringComparison.OrdinalIgnoreCase);
            bool isDocumentary = _ausgewaehlteMusikrichtung.Equals("Documentary", StringComparison.OrdinalIgnoreCase);
            bool isMystery = _ausgewaehlteMusikrichtung.Equals("Mystery", StringComparison.OrdinalIgnoreCase);
            // This branch matches only the German literal "Historisch" (case aside), while the
            // other three special directions are matched by English names. Callers must store
            // exactly these spellings for a branch to be taken.
            bool isHistorical = _ausgewaehlteMusikrichtung.Equals("Historisch", StringComparison.OrdinalIgnoreCase);

            // The texts set below are the German source of the language refresh, so its cached
            // originals of these TextBlocks are dropped and read again on the next refresh.
            var rewritten = new[] { txtMotionPageTitle, txtMotionPageSubtitle, txtTempoPageTitle, txtTempoPageSubtitle, txtDensityPageTitle, txtDensityPageSubtitle }
                .Concat(new[] { btnMotion1, btnMotion2, btnMotion3, btnMotion4, btnMotion5, btnMotion6, btnTempo1, btnTempo2, btnTempo3, btnTempo4, btnDensity1, btnDensity2, btnDensity3, btnDensity4 }
                    .SelectMany(button => (button.Content as StackPanel)?.Children.OfType<TextBlock>() ?? Enumerable.Empty<TextBlock>()));
            // Only the motion, tempo and density page titles and subtitles, plus the TextBlocks
            // inside the listed buttons, are dropped from the caches. A button whose Content is
            // not a StackPanel adds nothing, because the null-coalescing fallback yields an empty
            // sequence. Each block is removed from all three caches, so there is no need to know
            // which page it belongs to.
            foreach (var textBlock in rewritten)
            {
                _motionOriginalText.Remove(textBlock);
                _tempoOriginalText.Remove(textBlock);
                _densityOriginalText.Remove(textBlock);
            }

            // The Fantasy texts keep the same tags as the other directions but attach them to
            // different slots. For example, btnMotion1 carries the tag "Fließend" here, while in
            // the general set that slot carries "Treibend". Code that reads a choice should
            // therefore go by the button's Tag, not by its position or name.
            if (isFantasy)
            {
                txtSizePageTitle.Text = "Wie groß soll deine Fantasy-Welt klingen?";
                txtSizePageSubtitle.Text = "Von intimer Magie bis zur monumentalen Welt voller Armeen, Drachen und großer Mythen.";
                // The second argument is the stable key stored in Tag, and it also selects the
                // title symbol. The first and third arguments are only the displayed title and
                // description, and they change from direction to direction.
                ConfigureChoiceButton(btnSize1, "INTIM / VERZAUBERT", "Intim", "Kleine Besetzung, feine Farben und viel Raum für magische Details.", true);
                ConfigureChoiceButton(btnSize2, "MÄRCHENHAFT", "Mittel", "Ausgewogene Orchestrierung für Abenteuer, Charaktere und fantastische Orte.", true);
                ConfigureChoiceButton(btnSize3, "EPISCH", "Groß", "Breite Orchesterwirkung für große Reisen, Schlachten und bedeutende Enthüllungen.", true);
                ConfigureChoiceButton(btnSize4, "MONUMENTAL", "Monumental", "Maximale Größe für Welten, Armeen, Drachen, Götter und finale Höhepunkte.", true);

                txtMotionPageTitle.Text = "Wie soll sich die Fantasy-Musik bewegen?";
                txtMotionPageSubtitle.Text = "Die Bewegung steuert Reisegefühl, Magie, Kampf, Spannung und große dramaturgische Bögen.";
                // In this ordering, slots 1 to 6 map to Fließend, Pulsierend, Treibend,
                // Rhythmisch, Wuchtig, Statisch / bedrohlich. Documentary and Mystery use the same
                // ordering. The general and historical sets use Treibend, Wuchtig, Rhythmisch,
                // Fließend, Pulsierend, Statisch / bedrohlich.
                ConfigureChoiceButton(btnMotion1, "SCHWEBEND", "Fließend", "Lange Bögen, weiche Texturen und organische Bewegung für Magie und Wunder.", true);
                ConfigureChoiceButton(btnMotion2, "PULSIEREND", "Pulsierend", "Subtile Impulse für Zauber, Erwartung und geheimnisvolle Energie.", true);
                ConfigureChoiceButton(btnMotion3, "ABENTEUERLICH", "Treibend", "Klarer Vorwärtsdrang für Reise, Suche und große Entdeckungen.", true);
                ConfigureChoiceButton(btnMotion4, "TÄNZERISCH / RHYTHMISCH", "Rhythmisch", "Deutlichere Muster für Völker, Rituale, Märkte und lebendige Fantasiewelten.", true);
                ConfigureChoiceButton(btnMotion5, "WUCHTIG / EPISCH", "Wuchtig", "Große Impulse für Schlacht, Magieausbruch und heroische Höhepunkte.", true);
                // The title differs from the tag here. The symbol still follows the tag, so this
                // button shows "▬" in front of "DUNKEL / SCHWEBEND".
                ConfigureChoiceButton(btnMotion6, "DUNKEL / SCHWEBEND", "Statisch / bedrohlich", "Drones, Flächen und langsame Bewegung für uralte Mächte und bedrohliche Orte.", true);

                txtTempoPageTitle.Text = "Welches Tempo trägt deine Fantasy-Szene?";
                txtTempoPageSubtitle.Text = "Das Tempo bestimmt Staunen, Reise, Kampf und dramatische Zuspitzung.";
                ConfigureChoiceButton(btnTempo1, "GETRAGEN", "Langsam", "Viel Raum für Magie, Landschaft, Mythos und große emotionale Bögen.", true);
                ConfigureChoiceButton(btnTempo2, "ERZÄHLEND", "Moderat", "Ausgewogener Fluss für klassische Fantasy-Abenteuer und Charakterentwicklung.", true);
                ConfigureChoiceButton(btnTempo3, "ABENTEUERLICH", "Schnell", "Mehr Energie für Reise, Kampf und dynamische Entwicklung.", true);
                ConfigureChoiceButton(btnTempo4, "RASANT", "Sehr schnell", "Maximale Bewegung für Schlacht, Flucht und explosive Fantasy-Höhepunkte.", true);

                txtDensityPageTitle.Text = "Wie dicht soll deine Fantasy-Orchestrierung sein?";
                txtDensityPageSubtitle.Text = "Bestimme, wie transparent, farbig oder überwältigend die fantastische Klangwelt wirkt.";
                ConfigureChoiceButton(btnDensity1, "LUFTIG / MAGISCH", "Offen", "Wenige Elemente, viel Raum und klare Einzelstimmen.", true);
                ConfigureChoiceButton(btnDensity2, "FARBIG", "Klar", "Mehrere Ebenen mit klarer Trennung und orchestraler Farbigkeit.", true);
                ConfigureChoiceButton(btnDensity3, "EPISCH DICHT", "Dicht", "Breite Orchestertexturen mit kräftiger Unterstützung und großer Wirkung.", true);
                ConfigureChoiceButton(btnDensity4, "ÜBERWÄLTIGEND", "Extrem dicht", "Maximale Klangfülle für finale Schlachten, Weltenbruch und monumentale Höhepunkte.", true);
                // Returning here keeps the general texts from overwriting the Fantasy texts. It
                // also skips the density-button height and wrapping settings applied at the end of
                // the method.
                return;
            }


            // Documentary follows the Fantasy slot-to-tag order on every page, and only the
            // wording differs. Like each special branch, it ends with a return before the general
            // block.
            if (isDocumentary)
            {
                txtSizePageTitle.Text = "Wie groß soll die musikalische Documentary-Erzählung wirken?";
                txtSizePageSubtitle.Text = "Von intimer Beobachtung bis zur großen dokumentarischen Panorama-Wirkung.";
                ConfigureChoiceButton(btnSize1, "INTIM / BEOBACHTEND", "Intim", "Kleine, transparente Besetzung mit viel Raum für Sprache, Bild und Detail.", true);
                ConfigureChoiceButton(btnSize2, "AUSGEWOGEN", "Mittel", "Klare musikalische Begleitung mit ausgewogener Instrumentierung.", true);
                ConfigureChoiceButton(btnSize3, "CINEMATISCH", "Groß", "Breitere Orchestrierung für große Bilder, Landschaften und bedeutende Entwicklungen.", true);
                ConfigureChoiceButton(btnSize4, "PANORAMISCH", "Monumental", "Maximale Größe für Naturereignisse, historische Dimensionen und große dokumentarische Höhepunkte.", true);

                txtMotionPageTitle.Text = "Wie soll sich die Documentary-Musik entwickeln?";
                txtMotionPageSubtitle.Text = "Die Bewegung bestimmt Erzählfluss, Reisegefühl, Beobachtung und dramaturgische Entwicklung.";
                ConfigureChoiceButton(btnMotion1, "FLIESSEND", "Fließend", "Lange Bögen und organische Entwicklung für ruhige Erzählpassagen.", true);
                ConfigureChoiceButton(btnMotion2, "PULSIEREND", "Pulsierend", "Subtile wiederkehrende Impulse halten die Erzählung in Bewegung.", true);
                ConfigureChoiceButton(btnMotion3, "VORWÄRTS", "Treibend", "Klarer Vorwärtsfluss für Reise, Forschung, Wandel und Entwicklung.", true);
                ConfigureChoiceButton(btnMotion4, "RHYTHMISCH", "Rhythmisch", "Deutlichere Muster für Technik, Prozesse, Städte oder strukturierte Abläufe.", true);
                ConfigureChoiceButton(btnMotion5, "AKZENTUIERT", "Wuchtig", "Gezielte große Impulse für Wendepunkte, Enthüllungen und starke Bilder.", true);
                ConfigureChoiceButton(btnMotion6, "RUHEND / ATMOSPHÄRISCH", "Statisch / bedrohlich", "Flächen und lange Töne für Raum, Landschaft, Nachdenklichkeit oder latente Spannung.", true);

                txtTempoPageTitle.Text = "Welches Tempo soll die Documentary-Erzählung tragen?";
                txtTempoPageSubtitle.Text = "Das Tempo steuert Ruhe, Informationsfluss, Bewegung und dramaturgische Energie.";
                ConfigureChoiceButton(btnTempo1, "RUHIG", "Langsam", "Viel Raum für Sprache, Beobachtung und lange Bilder.", true);
                ConfigureChoiceButton(btnTempo2, "ERZÄHLEND", "Moderat", "Ausgewogener Fluss für klassische dokumentarische Erzählung.", true);
                ConfigureChoiceButton(btnTempo3, "BEWEGT", "Schnell", "Mehr Energie für Reise, Technik, Natur oder dynamische Entwicklung.", true);
                ConfigureChoiceButton(btnTempo4, "DRÄNGEND", "Sehr schnell", "Hohe Aktivität für Gefahr, Katastrophe, Konflikt oder rasante Abläufe.", true);

                txtDensityPageTitle.Text = "Wie dicht soll die Documentary-Orchestrierung sein?";
                txtDensityPageSubtitle.Text = "Bestimme das Verhältnis zwischen musikalischer Information, Transparenz und Raum für Bild und Sprache.";
                ConfigureChoiceButton(btnDensity1, "TRANSPARENT", "Offen", "Wenige Elemente, viel Raum und maximale Verständlichkeit.", true);
                ConfigureChoiceButton(btnDensity2, "KLAR", "Klar", "Mehrere Ebenen bleiben sauber getrennt und erzählerisch nachvollziehbar.", true);
                ConfigureChoiceButton(btnDensity3, "VOLL", "Dicht", "Breitere musikalische Unterstützung für große Bilder und emotionale Entwicklung.", true);
                ConfigureChoiceButton(btnDensity4, "MAXIMAL", "Extrem dicht", "Große Klangfülle für dramatische Höhepunkte und monumentale Bildwelten.", true);
                return;
            }

            // Mystery also uses the Fantasy slot order. For example, btnMotion1 shows
            // "SCHLEICHEND" but is tagged "Fließend", so it gets the "∿" symbol.
            if (isMystery)
            {
                txtSizePageTitle.Text = "Wie groß soll die Mystery-Klangwelt wirken?";
                txtSizePageSubtitle.Text = "Von intimer psychologischer Spannung bis zur monumentalen geheimnisvollen Klangkulisse.";
                ConfigureChoiceButton(btnSize1, "INTIM / NAH", "Intim", "Wenig Raum, feine Details und unmittelbare psychologische Nähe.", true);
                ConfigureChoiceButton(btnSize2, "ATMOSPHÄRISCH", "Mittel", "Ausgewogene Besetzung mit Raum für Texturen und subtile Bewegung.", true);
                ConfigureChoiceButton(btnSize3, "CINEMATISCH", "Groß", "Breite Klangflächen, kräftige Akzente und große räumliche Wirkung.", true);
                ConfigureChoiceButton(btnSize4, "MONUMENTAL / DUNKEL", "Monumental", "Maximale Größe für übernatürliche, bedrohliche oder epische Mystery-Momente.", true);

                txtMotionPageTitle.Text = "Wie soll sich die Spannung bewegen?";
                txtMotionPageSubtitle.Text = "Der Bewegungscharakter steuert Puls, Suspense, Texturentwicklung und dramatische Zuspitzung.";
                ConfigureChoiceButton(btnMotion1, "SCHLEICHEND", "Fließend", "Langsame organische Entwicklung mit langen Bögen und subtilen Veränderungen.", true);
                ConfigureChoiceButton(btnMotion2, "PULSIEREND", "Pulsierend", "Wiederkehrende Impulse erzeugen unterschwellige Spannung.", true);
                ConfigureChoiceButton(btnMotion3, "TREIBEND", "Treibend", "Kontinuierlicher Vorwärtsdrang für Verfolgung, Suche und steigende Gefahr.", true);
                ConfigureChoiceButton(btnMotion4, "RHYTHMISCH / CODIERT", "Rhythmisch", "Klar gegliederte Muster und wiederkehrende Motive erzeugen Rätselcharakter.", true);
                ConfigureChoiceButton(btnMotion5, "WUCHTIG", "Wuchtig", "Große Impulse für Enthüllung, Schock und dramatische Wendepunkte.", true);
                ConfigureChoiceButton(btnMotion6, "STATISCH / BEDROHLICH", "Statisch / bedrohlich", "Ruhende Flächen, Drones und kaum wahrnehmbare Bewegung für maximale Unsicherheit.", true);

                txtTempoPageTitle.Text = "Welches Tempo soll die Mystery-Spannung tragen?";
                txtTempoPageSubtitle.Text = "Das Tempo bestimmt, ob die Szene schleichend, kontrolliert, nervös oder gehetzt wirkt.";
                ConfigureChoiceButton(btnTempo1, "SCHLEICHEND", "Langsam", "Viel Raum für Drones, lange Spannungsbögen und subtile Veränderungen.", true);
                ConfigureChoiceButton(btnTempo2, "KONTROLLIERT", "Moderat", "Gleichmäßige Entwicklung mit klarer, aber zurückhaltender Bewegung.", true);
                ConfigureChoiceButton(btnTempo3, "NERVÖS", "Schnell", "Erhöhte Aktivität für wachsende Gefahr und hektischere Rätselauflösung.", true);
                ConfigureChoiceButton(btnTempo4, "GEHETZT", "Sehr schnell", "Maximale Unruhe für Flucht, Panik oder unmittelbare Bedrohung.", true);

                txtDensityPageTitle.Text = "Wie dicht soll die Mystery-Textur sein?";
                txtDensityPageSubtitle.Text = "Bestimme, wie viel Raum zwischen einzelnen Klangereignissen bleibt und wie stark sich Texturen überlagern.";
                ConfigureChoiceButton(btnDensity1, "LUFTIG / OFFEN", "Offen", "Wenige Elemente, große Zwischenräume und viel Platz für einzelne Details.", true);
                ConfigureChoiceButton(btnDensity2, "KLAR GESCHICHTET", "Klar", "Mehrere Ebenen bleiben deutlich voneinander getrennt.", true);
                ConfigureChoiceButton(btnDensity3, "VERDICHTET", "Dicht", "Mehrere Texturen und Impulse überlagern sich und steigern die Spannung.", true);
                ConfigureChoiceButton(btnDensity4, "KLAUSTROPHOBISCH", "Extrem dicht", "Maximale Überlagerung für intensive, bedrängende Mystery-Höhepunkte.", true);
                return;
            }

            // Historical uses the same slot-to-tag order as the general set below, not the order
            // of the other three special directions. Here btnMotion1 is tagged "Treibend" and
            // btnMotion4 "Fließend".
            if (isHistorical)
            {
                txtSizePageTitle.Text = "Welche Besetzungsgröße soll deine historische Musik haben?";
                txtSizePageSubtitle.Text = "Von kammermusikalischer Nähe bis zur monumentalen historischen Klangkulisse.";
                ConfigureChoiceButton(btnSize1, "KAMMERENSEMBLE", "Intim", "Kleine Besetzung, solistische Farben und viel Nähe.", true);
                ConfigureChoiceButton(btnSize2, "ENSEMBLE", "Mittel", "Ausgewogene historische Besetzung mit klaren Instrumentengruppen.", true);
                ConfigureChoiceButton(btnSize3, "GROSSES ORCHESTER", "Groß", "Breite Streicher, kräftiges Blech und tragende Holzbläser.", true);
                ConfigureChoiceButton(btnSize4, "MONUMENTAL", "Monumental", "Maximale Größe mit Chor, massivem Blech und großer Percussion.", true);

                txtMotionPageTitle.Text = "Welchen Bewegungscharakter soll die historische Musik haben?";
                txtMotionPageSubtitle.Text = "Wähle zwischen getragenem Fluss, Marschcharakter, Prozession und kraftvollen Impulsen.";
                // Tag "Treibend" gives this title a "▶" prefix, even though the same slot shows
                // "∿" under Fantasy, Documentary and Mystery.
                ConfigureChoiceButton(btnMotion1, "VORWÄRTS", "Treibend", "Beständiger Vorwärtsdrang für Schlacht, Reise oder Aufbruch.", true);
                ConfigureChoiceButton(btnMotion2, "WUCHTIG", "Wuchtig", "Schwere Akzente und große orchestrale Impulse.", true);
                ConfigureChoiceButton(btnMotion3, "MARSCHARTIG", "Rhythmisch", "Klarer regelmäßiger Puls mit historischem Marschcharakter.", true);
                ConfigureChoiceButton(btnMotion4, "GETRAGEN", "Fließend", "Lange Bögen, ruhige Entwicklung und feierlicher Fluss.", true);
                ConfigureChoiceButton(btnMotion5, "PROZESSIONAL", "Pulsierend", "Wiederkehrender Puls mit zeremoniellem, schreitendem Charakter.", true);
                ConfigureChoiceButton(btnMotion6, "STATISCH / ARCHAISCH", "Statisch / bedrohlich", "Ruhende Klangflächen, alte Farben und spannungsvolle Atmosphäre.", true);

                txtTempoPageTitle.Text = "Welches Tempo soll die historische Szene tragen?";
                txtTempoPageSubtitle.Text = "Das Tempo bestimmt Würde, Bewegung, Dramatik und rhythmische Energie der historischen Szene.";
                ConfigureChoiceButton(btnTempo1, "LANGSAM", "Langsam", "Getragen, feierlich und mit viel Raum für lange Linien.", true);
                ConfigureChoiceButton(btnTempo2, "GEMESSEN", "Moderat", "Ruhiger Vorwärtsfluss mit klarer erzählerischer Bewegung.", true);
                ConfigureChoiceButton(btnTempo3, "BEWEGT", "Schnell", "Deutlich mehr Energie für Reise, Konflikt oder Bewegung.", true);
                ConfigureChoiceButton(btnTempo4, "DRÄNGEND", "Sehr schnell", "Hohe Energie für Schlacht, Flucht oder dramatische Zuspitzung.", true);

                txtDensityPageTitle.Text = "Wie dicht soll die historische Orchestrierung sein?";
                txtDensityPageSubtitle.Text = "Bestimme, wie transparent oder massiv sich Instrumentengruppen und rhythmische Ebenen überlagern.";
                ConfigureChoiceButton(btnDensity1, "TRANSPARENT", "Offen", "Wenige Stimmen, viel Raum und deutlich erkennbare Instrumentalfarben.", true);
                ConfigureChoiceButton(btnDensity2, "KLAR GESCHICHTET", "Klar", "Mehrere Ebenen, aber sauber getrennt und gut nachvollziehbar.", true);
                ConfigureChoiceButton(btnDensity3, "VOLL", "Dicht", "Breite Orchestrierung mit mehreren gleichzeitig tragenden Ebenen.", true);
                ConfigureChoiceButton(btnDensity4, "MASSIV", "Extrem dicht", "Maximale Klangfülle für monumentale Höhepunkte und große Szenen.", true);
                return;
            }
            // This is the fallback for every direction that matched none of the four comparisons
            // above, which includes both Action and Drama from the click handlers.
            txtSizePageTitle.Text = "Wie groß und intensiv soll die Musik wirken?";
            txtSizePageSubtitle.Text = "Die Größe beeinflusst Besetzung, Dynamik, Layering und die Auswahl geeigneter Instrumente und Spielarten.";
            ConfigureChoiceButton(btnSize1, "INTIM", "Intim", "Solistisch, nah, transparent und emotional.", true);
            ConfigureChoiceButton(btnSize2, "MITTEL", "Mittel", "Ausgewogene Besetzung mit klarer orchestraler Wirkung.", true);
            ConfigureChoiceButton(btnSize3, "GROSS", "Groß", "Volles Orchester, kräftige Dynamik und breite Klangwirkung.", true);
            ConfigureChoiceButton(btnSize4, "MONUMENTAL", "Monumental", "Maximale Größe, Layering, Chor, massives Blech und Percussion.", true);

            txtMotionPageTitle.Text = "Wie soll sich die Musik bewegen?";
            txtMotionPageSubtitle.Text = "Der Bewegungscharakter beeinflusst Rhythmik, Puls, Artikulationen, Ostinati und die musikalische Dramaturgie.";
            ConfigureChoiceButton(btnMotion1, "TREIBEND", "Treibend", "Kontinuierlicher Vorwärtsdrang mit Ostinati und klarer Pulsstruktur.", true);
            ConfigureChoiceButton(btnMotion2, "WUCHTIG", "Wuchtig", "Schwere Akzente, große Impulse und kraftvolle orchestrale Schläge.", true);
            ConfigureChoiceButton(btnMotion3, "RHYTHMISCH", "Rhythmisch", "Deutlicher Puls und klar gegliederte rhythmische Figuren.", true);
            ConfigureChoiceButton(btnMotion4, "FLIESSEND", "Fließend", "Lange Bögen, Legato-Bewegung und organische Entwicklung.", true);
            ConfigureChoiceButton(btnMotion5, "PULSIEREND", "Pulsierend", "Wiederkehrende Impulse und stetige innere Bewegung.", true);
            ConfigureChoiceButton(btnMotion6, "STATISCH / BEDROHLICH", "Statisch / bedrohlich", "Ruhende Klangflächen, Spannung und dunkle Atmosphäre.", true);

            txtTempoPageTitle.Text = "Welches Tempo soll die Musik haben?";
            txtTempoPageSubtitle.Text = "Das Tempo beeinflusst Energie, Artikulation, rhythmische Figuren und die Auswahl geeigneter Spielarten.";
            ConfigureChoiceButton(btnTempo1, "LANGSAM", "Langsam", "Viel Raum, lange Bögen und kontrollierte Entwicklung.", true);
            ConfigureChoiceButton(btnTempo2, "MODERAT", "Moderat", "Ausgewogene Bewegung mit klarer musikalischer Entwicklung.", true);
            ConfigureChoiceButton(btnTempo3, "SCHNELL", "Schnell", "Hohe Energie, kurze Artikulationen und deutlicher Vorwärtsdrang.", true);
            ConfigureChoiceButton(btnTempo4, "SEHR SCHNELL", "Sehr schnell", "Maximale Bewegung und hohe rhythmische Aktivität.", true);

            txtDensityPageTitle.Text = "Wie dicht soll die rhythmische Struktur sein?";
            txtDensityPageSubtitle.Text = "Die Dichte beeinflusst Layering, Anzahl paralleler Figuren, Percussion, Ostinati und die Transparenz des Arrangements.";
            ConfigureChoiceButton(btnDensity1, "OFFEN", "Offen", "Wenige Elemente, viel Raum und eine transparente orchestrale Struktur.", true);
            ConfigureChoiceButton(btnDensity2, "KLAR", "Klar", "Mehrere Elemente mit sauberer Trennung und deutlichen musikalischen Rollen.", true);
            ConfigureChoiceButton(btnDensity3, "DICHT", "Dicht", "Viele gleichzeitig aktive Ebenen und ein voller orchestraler Satz.", true);
            ConfigureChoiceButton(btnDensity4, "EXTREM DICHT", "Extrem dicht", "Maximales Layering und sehr hohe orchestrale Aktivität.", true);

            // These height and wrapping settings are applied only on the general path, since the
            // four special branches return earlier. The settings stay on the controls, and no
            // branch resets them. So once a general direction has been shown, a later special
            // direction keeps the 96-pixel density buttons and the wrapped descriptions.
            foreach (var button in new[] { btnDensity1, btnDensity2, btnDensity3, btnDensity4 })
            {
                // Setting both MinHeight and Height to 96 fixes the button height, so longer
                // descriptions cannot grow it.
                button.MinHeight = 96;
                button.Height = 96;

                if (button.Content is StackPanel stack)
                {
                    // The button's second TextBlock is treated as the description, which matches
                    // how ConfigureChoiceButton writes it. The Count check leaves a button with
                    // only a title block untouched.
                    var textBlocks = stack.Children.OfType<TextBlock>().ToList();
                    if (textBlocks.Count > 1)
                    {
                        // With no trimming and a 16-pixel line height, a MaxHeight of 38 leaves
                        // room for two full lines of description. The MinHeight of 32 keeps two
                        // lines of space reserved even for a one-line description, so the four
                        // density buttons stay level.
                        textBlocks[1].TextWrapping = TextWrapping.Wrap;
                        textBlocks[1].TextTrimming = TextTrimming.None;
                        textBlocks[1].MinHeight = 32;
                        textBlocks[1].MaxHeight = 38;
                        textBlocks[1].LineHeight = 16;
                    }
                }
            }
        }
        /// <summary>
        /// Writes one choice into a button. The tag goes into Tag, and the visibility flag picks
        /// Visible or Collapsed; every call in this file passes true. If Content is a StackPanel,
        /// its first TextBlock becomes the symbol-prefixed title and its second gets the
        /// description, while any further blocks are left alone. With any other Content, only Tag
        /// and Visibility change.
        /// </summary>
        private static void ConfigureChoiceButton(Button button, string title, string tag, string description, bool visible)
        {
            button.Tag = tag;
            button.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            if (button.Content is StackPanel stack)
            {
                var textBlocks = stack.Children.OfType<TextBlock>().ToList();
                if (textBlocks.Count > 0)
                {
                    // The title is built from Runs instead of being assigned to Text, so that the
                    // symbol and the title can have separate colours and weights.
                    ApplyChoiceTitleSymbol(button, textBlocks[0], title, tag);
                }

                if (textBlocks.Count > 1)
                {
                    textBlocks[1].Text = description;
                }
            }
        }

        /// <summary>
        /// Chooses the symbol by the button's Name prefix, compared ordinally and case-sensitively,
        /// and then by its tag. A button named btnSize matches none of the three prefixes, so size
        /// buttons keep an empty symbol and show only the title Run. Example: btnTempo3 tagged
        /// "Schnell" gets a "»›" Run followed by three spaces, then the title Run.
        /// </summary>
        private static void ApplyChoiceTitleSymbol(Button button, TextBlock titleBlock, string title, string tag)
        {
            string symbol = string.Empty;

            // Name is the button's element name, so renaming a button changes which symbol table
            // applies, or whether one applies at all.
            if (button.Name.StartsWith("btnMotion", StringComparison.Ordinal))
            {
                // An unknown motion tag falls back to "•". This is the only fallback that differs
                // from every listed symbol on its page.
                symbol = tag switch
                {
                    "Treibend" => "▶",
                    "Wuchtig" => "◆",
                    "Rhythmisch" => "≋",
                    "Fließend" => "∿",
                    "Pulsierend" => "◉",
                    "Statisch / bedrohlich" => "▬",
                    _ => "•"
                };
            }
            else if (button.Name.StartsWith("btnTempo", StringComparison.Ordinal))
            {
                // An unknown tempo tag falls back to "›", the same symbol as "Langsam", so a
                // mistyped tag looks like the slow choice.
                symbol = tag switch
                {
                    "Langsam" => "›",
                    "Moderat" => "»",
                    "Schnell" => "»›",
                    "Sehr schnell" => "»»",
                    _ => "›"
                };
            }
            else if (button.Name.StartsWith("btnDensity", StringComparison.Ordinal))
            {
                // An unknown density tag falls back to "○", which is indistinguishable from
                // "Offen".
                symbol = tag switch
                {
                    "Offen" => "○",
                    "Klar" => "◌",
                    "Dicht" => "◎",
                    "Extrem dicht" => "●",
                    _ => "○"
                };
            }

            // This method runs again for every button on each direction change. Clearing first
            // replaces the earlier Runs instead of appending a second symbol and title, and it
            // also discards any plain Text the block held.
            titleBlock.Inlines.Clear();

            // The symbol is empty only when the Name matched no prefix. Skipping the Run keeps
            // size titles from starting with the three padding spaces.
            if (!string.IsNullOrWhiteSpace(symbol))
            {
                // The symbol is drawn one step larger than the title but at least 17 points. With
                // a title FontSize of 12 it becomes max(14, 17) = 17; with 16 it becomes max(18,
                // 17) = 18.
                titleBlock.Inlines.Add(new System.Windows.Documents.Run(symbol + "   ")
                {
                    Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 188, 255)),
                    FontSize = Math.Max(titleBlock.FontSize + 2, 17),
                    FontWeight = System.Windows.FontWeights.Bold
                });
            }

            // The title Run always follows the symbol Run, if there is one, in white semi-bold.
            // This colour is set on the Run, so it overrides the TextBlock's own Foreground.
            titleBlock.Inlines.Add(new System.Windows.Documents.Run(title)
            {
                Foreground = System.Windows.Media.Brushes.White,
                FontWeight = System.Windows.FontWeights.SemiBold
            });
        }

        /// <summary>
        /// Starts the Action flow. It stores the direction, clears all seven dependent selections
        /// so choices made under another direction do not carry over, rebuilds the mood and
        /// attribute pages, and leaves only the modern mood view visible. "Action" matches none of
        /// the four special comparisons, so the attribute pages get the general texts.
        /// </summary>
        private void ActionButton_Click(object sender, RoutedEventArgs e)
        {
            _ausgewaehlteMusikrichtung = "Action";
            // Clearing every later selection means the wizard always restarts from the mood step
            // after a direction is picked. Leftover size, tempo or density values from a previous
            // run cannot reach the result.
            _ausgewaehlteWirkung = string.Empty;
            _ausgewaehlteProfiReferenz = string.Empty;
            _ausgewaehlteGroesse = string.Empty;
            _ausgewaehlteBewegung = string.Empty;
            _ausgewaehltesTempo = string.Empty;
            _ausgewaehlterBpmBereich = string.Empty;
            _ausgewaehlteDichte = string.Empty;

            // These calls must come after the assignment above, because
            // ConfigureAttributeViewsForMusicDirection chooses its branch by reading
            // _ausgewaehlteMusikrichtung.
            ConfigureMoodViewForMusicDirection();
            ConfigureAttributeViewsForMusicDirection();

            // Every other view is collapsed explicitly, so the mood view ends up as the only
            // visible page, whichever page the user came from.
            StartView.Visibility = Visibility.Collapsed;
            HideModernStartView();
            ActionView.Visibility = Visibility.Collapsed;
            ShowModernMoodView();
            SizeView.Visibility = Visibility.Collapsed;
            MotionView.Visibility = Visibility.Collapsed;
            TempoView.Visibility = Visibility.Collapsed;
            DensityView.Visibility = Visibility.Collapsed;
            ResultView.Visibility = Visibility.Collapsed;

            // The status label shows the direction just chosen. The four selection labels are
            // emptied to match the cleared selection fields above.
            txtActionStatus.Text = "Musikrichtung: Action";
            txtSizeSelection.Text = string.Empty;
            txtMotionSelection.Text = string.Empty;
            txtTempoSelection.Text = string.Empty;
            txtDensitySelection.Text = string.Empty;
        }
        /// <summary>
        /// Same flow as the Action handler, with only the stored direction and status text changed.
        /// "Drama" also falls through to the general attribute texts, so the size, motion, tempo
        /// and density pages look the same as for Action.
        /// </summary>
        private void DramaButton_Click(object sender, RoutedEventArgs e)
        {
            _ausgewaehlteMusikrichtung = "Drama";
            _ausgewaehlteWirkung = string.Empty;
            _ausgewaehlteProfiReferenz = string.Empty;
            _ausgewaehlteGroesse = string.Empty;
            _ausgewaehlteBewegung = string.Empty;
            _ausgewaehltesTempo = string.Empty;
            _ausgewaehlterBpmBereich = string.Empty;
            _ausgewaehlteDichte = string.Empty;

            // As in the Action handler, the direction is assigned before these calls so the
            // attribute pages are built for Drama, not for the previously selected direction.
            ConfigureMoodViewForMusicDirection();
            ConfigureAttributeViewsForMusicDirection();

            StartView.Visibility = Visibility.Collapsed;
            HideModernStartView();
            ActionView.Visibility = Visibility.Collapsed;
            ShowModernMoodView();
            SizeView.Visibility = Visibility.Collapsed;
            MotionView.Visibility = Visibility.Collapsed;
            TempoView.Visibility = Visibility.Collapsed;
            DensityView.Visibility = Visibility.Collapsed;
            ResultView.Visibility = Visibility.Collapsed;

            txtActionStatus.Text = "Musikrichtung: Drama";
            txtSizeSelection.Text = string.Empty;
            txtMotionSelection.Text = string.Empty;
            txtTempoSelection.Text = string.Empty;
            txtDensitySelection.Text = string.Empty;
        }
    }
}
