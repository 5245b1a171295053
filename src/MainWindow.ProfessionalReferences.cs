/*
 * Supplies the professional reference entries for the chosen music direction and, for drama and
 * action, also for the chosen effect. GetProfessionalReferences dispatches on
 * _ausgewaehlteMusikrichtung to one provider per direction. The drama and action providers also
 * read _ausgewaehlteWirkung and pick one of four fixed lists by ordered substring tests, while the
 * other four providers ignore the effect. Every entry is a freshly built ProfessionalReference
 * filled from literals: track links come from search texts passed to BuildYouTubeSearchUrl, and
 * some entries also carry a fixed mockup address. The methods only read the two selection fields
 * and change no state, so calling them again after either selection changes yields the matching
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BrimeNex
{
    public partial class MainWindow
    {
        /// <summary>
        /// Chooses among four drama lists by the current effect. Tests for "emotional", then a dark
        /// stem, then "aggress" decide the list, and anything else gets the default list. Each list
        /// holds exactly three entries.
        /// </summary>
        private IEnumerable<ProfessionalReference> GetDramaProfessionalReferences()
        {
            // Null becomes an empty string, which is then trimmed and lowercased with the
            // invariant culture. So " Emotional " and "EMOTIONAL" both become "emotional", and
            // every test below is case-insensitive. A null, empty or blank effect passes none of
            // the tests and reaches the default list at the end.
            var wirkung = (_ausgewaehlteWirkung ?? string.Empty).Trim().ToLowerInvariant();

            // The tests run in order and the first hit returns, and each one is a substring test
            // rather than equality. "sehr emotional" matches here, and an effect text containing
            // both "emotional" and "aggress" gets this list, never the aggressive one.
            if (wirkung.Contains("emotional"))
            {
                // Each call constructs new ProfessionalReference objects from literals, so a
                // caller that changes a returned entry does not affect what the next call returns.
                // All three entries in this list set MidiMockupTitle and MidiMockupUrl.
                return
                [
                    new ProfessionalReference
                    {
                        // Character holds three German terms joined by " · ", and Learn holds a
                        // German listening hint of one or two sentences. Track1 and Track2 combine
                        // a work title and a piece with " – ", or give just a piece title.
                        Composer = "THOMAS NEWMAN",
                        Character = "Intim · Transparent · Menschlich",
                        Learn = "Achte auf kleine Motive, viel Luft zwischen den Stimmen und eine Instrumentierung, die Emotion nicht erzwingt. Einzelne Farben dürfen wichtiger sein als ein großes Tutti.",
                        Track1 = "American Beauty – Any Other Name",
                        Track1Url = BuildYouTubeSearchUrl("Thomas Newman Any Other Name official soundtrack"),
                        Track2 = "Road to Perdition – Road to Chicago",
                        Track2Url = BuildYouTubeSearchUrl("Thomas Newman Road to Chicago official soundtrack"),
                        MidiMockupTitle = "Six Feet Under · MIDI Mockup",
                        MidiMockupUrl = "https://www.youtube.com/watch?v=bpA2nDi325s"
                    },
                    new ProfessionalReference
                    {
                        Composer = "ALEXANDRE DESPLAT",
                        Character = "Fein · Beweglich · Elegant",
                        Learn = "Achte auf klare Stimmführung, kammermusikalische Transparenz und kleine rhythmische Bewegungen. Die emotionale Wirkung entsteht häufig durch Farbe und Harmonie statt durch Lautstärke.",
                        Track1 = "The Danish Girl – The Danish Girl",
                        Track1Url = BuildYouTubeSearchUrl("Alexandre Desplat The Danish Girl official soundtrack"),
                        Track2 = "The Shape of Water – Elisa's Theme",
                        Track2Url = BuildYouTubeSearchUrl("Alexandre Desplat Elisa's Theme official soundtrack"),
                        MidiMockupTitle = "The Imitation Game · MIDI Mockup",
                        MidiMockupUrl = "https://www.youtube.com/watch?v=k28Fz5fW_Mc"
                    },
                    new ProfessionalReference
                    {
                        Composer = "MAX RICHTER",
                        Character = "Minimal · Wiederholend · Tief emotional",
                        Learn = "Achte darauf, wie wenige harmonische Bausteine über Wiederholung und langsame Veränderung eine enorme emotionale Sogwirkung entwickeln. Dynamik entsteht aus Entwicklung, nicht aus Dichte.",
                        Track1 = "On the Nature of Daylight",
                        Track1Url = BuildYouTubeSearchUrl("Max Richter On the Nature of Daylight official"),
                        Track2 = "The Leftovers – The Departure",
                        Track2Url = BuildYouTubeSearchUrl("Max Richter The Departure official soundtrack"),
                        MidiMockupTitle = "On the Nature of Daylight · MIDI + Mockup",
                        MidiMockupUrl = "https://vi-control.net/community/threads/max-richter-on-the-nature-of-daylight-mockup.128956/"
                    }
                ];
            }

            // Both "düst" and "duest" are tested, so the effect matches whether it is spelled with
            // the umlaut or with "ue". ToLowerInvariant has already turned "DÜSTER" into "düster",
            // so "Düster" and "DÜSTERE" land here as well, unless "emotional" matched first.
            if (wirkung.Contains("düst") || wirkung.Contains("duest"))
            {
                // Only the last entry of this list sets MidiMockupTitle and MidiMockupUrl; the
                // first two leave them at whatever defaults ProfessionalReference gives them. Any
                // code reading these lists therefore meets entries both with and without a mockup.
                return
                [
                    new ProfessionalReference
                    {
                        // Track1Url and Track2Url are built by BuildYouTubeSearchUrl from a search
                        // text that names the composer and the piece. MidiMockupUrl, where it is
                        // set, is a fixed address literal instead. The track title and its search
                        // text are written separately, so renaming a track does not change its
                        // link; edit both together.
                        Composer = "JÓHANN JÓHANNSSON",
                        Character = "Reduziert · Schwer · Unausweichlich",
                        Learn = "Achte auf tiefe Register, lange Liegetöne und sehr langsame harmonische Bewegung. Düsternis entsteht durch Gewicht, Raum und kontrollierte Reibung.",
                        Track1 = "Sicario – The Beast",
                        Track1Url = BuildYouTubeSearchUrl("Jóhann Jóhannsson The Beast Sicario official soundtrack"),
                        Track2 = "Prisoners – The Lord's Prayer",
                        Track2Url = BuildYouTubeSearchUrl("Jóhann Jóhannsson The Lord's Prayer Prisoners soundtrack")
                    },
                    new ProfessionalReference
                    {
                        Composer = "MAX RICHTER",
                        Character = "Melancholisch · Minimal · Innerlich",
                        Learn = "Achte auf Wiederholung mit kleinsten Veränderungen. Streicher und Klavier tragen die Emotion, während Zurückhaltung und lange Bögen den dramatischen Druck erhöhen.",
                        Track1 = "On the Nature of Daylight",
                        Track1Url = BuildYouTubeSearchUrl("Max Richter On the Nature of Daylight official"),
                        Track2 = "The Leftovers – Dona Nobis Pacem 1",
                        Track2Url = BuildYouTubeSearchUrl("Max Richter Dona Nobis Pacem 1 official soundtrack")
                    },
                    new ProfessionalReference
                    {
                        Composer = "THOMAS NEWMAN",
                        Character = "Fragil · Psychologisch · Textural",
                        Learn = "Achte auf ungewöhnliche Klangfarben und kleine gestische Elemente. Die Spannung sitzt oft in den Zwischenräumen und in bewusst unvollständigen musikalischen Aussagen.",
                        Track1 = "The Little Things – The Little Things",
                        Track1Url = BuildYouTubeSearchUrl("Thomas Newman The Little Things soundtrack"),
                        Track2 = "1917 – The Night Window",
                        Track2Url = BuildYouTubeSearchUrl("Thomas Newman The Night Window 1917 official soundtrack"),
                        MidiMockupTitle = "1917 – The Night Window · MIDI Mockup",
                        MidiMockupUrl = "https://www.youtube.com/watch?v=Lui43HjZsME"
                    }
                ];
            }

            // Reached only when neither the emotional test nor the dark tests matched. For
            // example, "Aggressiv" becomes "aggressiv", contains "aggress", and returns this list.
            if (wirkung.Contains("aggress"))
            {
                // None of the three entries here set the mockup fields. The first composer also
                // leads the dark list above, but with different Character and Learn texts and a
                // different second track.
                return
                [
                    new ProfessionalReference
                    {
                        // The same Composer value can appear in several lists in this file, each
                        // time with its own Character, Learn and tracks. A composer name alone
                        // therefore does not identify an entry, and editing one occurrence leaves
                        // the others unchanged.
                        Composer = "JÓHANN JÓHANNSSON",
                        Character = "Druckvoll · Minimal · Bedrohlich",
                        Learn = "Achte darauf, wie repetitive Figuren und tiefe Klangmassen Druck erzeugen, ohne in klassische Action-Musik zu kippen. Wenige Elemente können durch Register und Dynamik enorm aggressiv wirken.",
                        Track1 = "Sicario – The Beast",
                        Track1Url = BuildYouTubeSearchUrl("Jóhann Jóhannsson The Beast Sicario official soundtrack"),
                        Track2 = "Sicario – Convoy",
                        Track2Url = BuildYouTubeSearchUrl("Jóhann Jóhannsson Convoy Sicario soundtrack")
                    },
                    new ProfessionalReference
                    {
                        Composer = "HILDUR GUÐNADÓTTIR",
                        Character = "Roh · Körperlich · Psychologisch",
                        Learn = "Achte auf tiefe, körperlich spürbare Texturen und eine Dramaturgie, die Spannung aus Klangmasse entwickelt. Nicht jede aggressive Wirkung braucht schnelle Rhythmik.",
                        Track1 = "Joker – Bathroom Dance",
                        Track1Url = BuildYouTubeSearchUrl("Hildur Guðnadóttir Bathroom Dance Joker official soundtrack"),
                        Track2 = "Joker – Call Me Joker",
                        Track2Url = BuildYouTubeSearchUrl("Hildur Guðnadóttir Call Me Joker official soundtrack")
                    },
                    new ProfessionalReference
                    {
                        Composer = "TRENT REZNOR & ATTICUS ROSS",
                        Character = "Elektronisch · Nervös · Direkt",
                        Learn = "Achte auf repetitive elektronische Zellen, verzerrte Texturen und bewusst begrenzte Tonräume. Aggression entsteht hier aus Beharrlichkeit, Puls und Klangcharakter.",
                        Track1 = "The Social Network – In Motion",
                        Track1Url = BuildYouTubeSearchUrl("Trent Reznor Atticus Ross In Motion official soundtrack"),
                        Track2 = "Gone Girl – Technically, Missing",
                        Track2Url = BuildYouTubeSearchUrl("Trent Reznor Atticus Ross Technically Missing official soundtrack")
                    }
                ];
            }

            // Fallback for every other effect, including null, empty or whitespace-only values.
            // For example, "episch" contains none of "emotional", "düst", "duest" or "aggress", so
            // it ends here.
            return
            [
                new ProfessionalReference
                {
                    // In this default list the first and third entries carry a mockup title and
                    // address, and the second does not. The third entry's mockup title and address
                    // are the same literals as the second entry of the emotional list.
                    Composer = "JAMES HORNER",
                    Character = "Emotional · Weit · Erhebend",
                    Learn = "Achte auf lange melodische Bögen und darauf, wie persönliche Emotion schrittweise orchestrale Größe bekommt. Die Steigerung bleibt melodisch begründet und wirkt deshalb menschlich statt martialisch.",
                    Track1 = "Braveheart – For the Love of a Princess",
                    Track1Url = BuildYouTubeSearchUrl("James Horner For the Love of a Princess official soundtrack"),
                    Track2 = "A Beautiful Mind – A Kaleidoscope of Mathematics",
                    Track2Url = BuildYouTubeSearchUrl("James Horner A Kaleidoscope of Mathematics official soundtrack"),
                    MidiMockupTitle = "A Beautiful Mind · MIDI Mockup",
                    MidiMockupUrl = "https://www.youtube.com/watch?v=zDcIQGj8fnw"
                },
                new ProfessionalReference
                {
                    Composer = "JOE HISAISHI",
                    Character = "Lyrisch · Würdevoll · Orchestral",
                    Learn = "Achte auf klare Themen, transparente Orchestrierung und den Weg von einer einfachen melodischen Aussage zu großer emotionaler Weite. Größe bleibt immer mit der Melodie verbunden.",
                    Track1 = "Saka No Ue No Kumo – Stand Alone for Orchestra",
                    Track1Url = BuildYouTubeSearchUrl("Joe Hisaishi Stand Alone For Orchestra Saka No Ue No Kumo"),
                    Track2 = "The Wind Rises – A Journey",
                    Track2Url = BuildYouTubeSearchUrl("Joe Hisaishi The Wind Rises A Journey official soundtrack")
                },
                new ProfessionalReference
                {
                    Composer = "ALEXANDRE DESPLAT",
                    Character = "Kontrolliert · Edel · Dramatisch",
                    Learn = "Achte darauf, wie orchestrale Größe aus sauberer Stimmführung und wachsender Instrumentation entsteht. Die Musik darf sich öffnen, ohne ihre Transparenz zu verlieren.",
                    Track1 = "The Imitation Game – The Imitation Game",
                    Track1Url = BuildYouTubeSearchUrl("Alexandre Desplat The Imitation Game official soundtrack"),
                    Track2 = "Little Women – Jo Writes",
                    Track2Url = BuildYouTubeSearchUrl("Alexandre Desplat Jo Writes official soundtrack"),
                    MidiMockupTitle = "The Imitation Game · MIDI Mockup",
                    MidiMockupUrl = "https://www.youtube.com/watch?v=k28Fz5fW_Mc"
                }
            ];
        }

        /// <summary>
        /// The reference list of the chosen music direction, one list for each of the six
        /// directions. A direction without a list gets none, and its reference page offers only
        /// the own path.
        /// </summary>
        private IEnumerable<ProfessionalReference> GetProfessionalReferences()
        {
            // The direction is lowercased but not trimmed, and the switch compares whole strings.
            // "Drama" and "DRAMA" reach the drama provider, while " drama" with a space, or any
            // unlisted value, falls to the empty default. The historical direction is matched only
            // by the exact spelling "historisch". Array.Empty returns a shared empty array, so
            // unknown directions allocate nothing.
            return _ausgewaehlteMusikrichtung.ToLowerInvariant() switch
            {
                "drama" => GetDramaProfessionalReferences(),
                "action" => GetActionProfessionalReferences(),
                "historisch" => GetHistoricalProfessionalReferences(),
                "mystery" => GetMysteryProfessionalReferences(),
                "documentary" => GetDocumentaryProfessionalReferences(),
                "fantasy" => GetFantasyProfessionalReferences(),
                _ => Array.Empty<ProfessionalReference>()
            };
        }

        /// <summary>
        /// The three references of the historical direction, whatever the effect.
        /// </summary>
        private IEnumerable<ProfessionalReference> GetHistoricalProfessionalReferences()
        {
            // Unlike the drama and action providers, this one never reads _ausgewaehlteWirkung, so
            // changing only the effect returns equal entries, built as new objects. None of its
            // three entries set the mockup fields.
            return
            [
                new ProfessionalReference
                {
                    // The third entry repeats the Character and Learn text of the first entry in
                    // the drama default list, but names other tracks. The two are separate
                    // literals, so editing one leaves the other unchanged.
                    Composer = "PATRICK DOYLE",
                    Character = "Edel · Dramatisch · Melodisch",
                    Learn = "Achte auf ausdrucksstarke Themen, einen reichen Streichersatz und darauf, wie orchestrale Farben das historische Drama tragen, ohne die Melodie zu überdecken.",
                    Track1 = "Henry V – Non Nobis, Domine",
                    Track1Url = BuildYouTubeSearchUrl("Patrick Doyle Non Nobis Domine Henry V official soundtrack"),
                    Track2 = "Sense and Sensibility – My Father's Favourite",
                    Track2Url = BuildYouTubeSearchUrl("Patrick Doyle My Father's Favourite Sense and Sensibility soundtrack")
                },
                new ProfessionalReference
                {
                    Composer = "JOHN DEBNEY",
                    Character = "Episch · Kraftvoll · Orchestral",
                    Learn = "Achte darauf, wie Blechbläser, Percussion und breite Streicher eine monumentale Wirkung aufbauen und dabei eine klare musikalische Richtung behalten.",
                    Track1 = "The Passion of the Christ – Resurrection",
                    Track1Url = BuildYouTubeSearchUrl("John Debney Resurrection The Passion of the Christ official soundtrack"),
                    Track2 = "Cutthroat Island – Main Title",
                    Track2Url = BuildYouTubeSearchUrl("John Debney Cutthroat Island Main Title soundtrack")
                },
                new ProfessionalReference
                {
                    Composer = "JAMES HORNER",
                    Character = "Emotional · Weit · Erhebend",
                    Learn = "Achte auf lange melodische Bögen und darauf, wie persönliche Emotion schrittweise orchestrale Größe bekommt. Die Steigerung bleibt melodisch begründet und wirkt deshalb menschlich statt martialisch.",
                    Track1 = "Legends of the Fall – The Ludlows",
                    Track1Url = BuildYouTubeSearchUrl("James Horner The Ludlows Legends of the Fall official soundtrack"),
                    Track2 = "Glory – Charging Fort Wagner",
                    Track2Url = BuildYouTubeSearchUrl("James Horner Charging Fort Wagner Glory soundtrack")
                }
            ];
        }

        /// <summary>
        /// The three references of the mystery direction, whatever the effect.
        /// </summary>
        private IEnumerable<ProfessionalReference> GetMysteryProfessionalReferences()
        {
            // Ignores the effect and builds new objects on each call. None of the entries set
            // MidiMockupTitle or MidiMockupUrl, so all three offer only the two searched tracks.
            return
            [
                new ProfessionalReference
                {
                    // As elsewhere, each Track title is paired with its own hand-written search
                    // text for BuildYouTubeSearchUrl. The title shown and the query searched can
                    // drift apart if only one of them is edited.
                    Composer = "JAMES NEWTON HOWARD",
                    Character = "Atmosphärisch · Psychologisch · Dunkel",
                    Learn = "Achte auf feine Streichertexturen, zarte Holzbläser und harmonische Verschiebungen, die die Ungewissheit aufrechterhalten.",
                    Track1 = "The Sixth Sense – Malcolm Is Dead",
                    Track1Url = BuildYouTubeSearchUrl("James Newton Howard Malcolm Is Dead The Sixth Sense soundtrack"),
                    Track2 = "The Village – The Gravel Road",
                    Track2Url = BuildYouTubeSearchUrl("James Newton Howard The Gravel Road The Village official soundtrack")
                },
                new ProfessionalReference
                {
                    Composer = "JÓHANN JÓHANNSSON",
                    Character = "Minimalistisch · Angespannt · Textural",
                    Learn = "Achte auf langsam sich verändernde Texturen, zurückhaltende Motive und die dramatische Kraft der Wiederholung.",
                    Track1 = "Prisoners – The Lord's Prayer",
                    Track1Url = BuildYouTubeSearchUrl("Jóhann Jóhannsson The Lord's Prayer Prisoners soundtrack"),
                    Track2 = "Arrival – Heptapod B",
                    Track2Url = BuildYouTubeSearchUrl("Jóhann Jóhannsson Heptapod B Arrival official soundtrack")
                },
                new ProfessionalReference
                {
                    Composer = "HILDUR GUÐNADÓTTIR",
                    Character = "Dunkel · Intim · Experimentell",
                    Learn = "Achte darauf, wie rohe Instrumentalfarben, Stille und allmähliche Veränderungen psychologische Spannung erzeugen.",
                    Track1 = "Chernobyl – Bridge of Death",
                    Track1Url = BuildYouTubeSearchUrl("Hildur Guðnadóttir Bridge of Death Chernobyl official soundtrack"),
                    Track2 = "Chernobyl – Vichnaya Pamyat",
                    Track2Url = BuildYouTubeSearchUrl("Hildur Guðnadóttir Vichnaya Pamyat Chernobyl soundtrack")
                }
            ];
        }

        /// <summary>
        /// The three references of the documentary direction, whatever the effect.
        /// </summary>
        private IEnumerable<ProfessionalReference> GetDocumentaryProfessionalReferences()
        {
            // Ignores the effect; the same three entries are returned for every value of
            // _ausgewaehlteWirkung, each call as fresh objects. No entry sets the mockup fields.
            return
            [
                new ProfessionalReference
                {
                    // Track1 of the second entry and both tracks of the first use a short title
                    // with no " – " separator or a "Main Title" name. The search texts still name
                    // the composer so the query is specific.
                    Composer = "GEORGE FENTON",
                    Character = "Natürlich · Lyrisch · Beobachtend",
                    Learn = "Achte auf die transparente Orchestrierung und darauf, wie instrumentale Farben die Bilder tragen, ohne sie zu dominieren.",
                    Track1 = "Planet Earth – Main Title",
                    Track1Url = BuildYouTubeSearchUrl("George Fenton Planet Earth Main Title official soundtrack"),
                    Track2 = "Frozen Planet – Main Title",
                    Track2Url = BuildYouTubeSearchUrl("George Fenton Frozen Planet Main Title soundtrack")
                },
                new ProfessionalReference
                {
                    Composer = "ALEX HEFFES",
                    Character = "Cinematic · Warm · Weit",
                    Learn = "Achte auf die Balance zwischen intimen melodischen Ideen, orchestraler Farbe und einer allmählichen dramatischen Steigerung.",
                    Track1 = "Touching the Void",
                    Track1Url = BuildYouTubeSearchUrl("Alex Heffes Touching the Void soundtrack"),
                    Track2 = "One Day in September",
                    Track2Url = BuildYouTubeSearchUrl("Alex Heffes One Day in September soundtrack")
                },
                new ProfessionalReference
                {
                    Composer = "STEVEN PRICE",
                    Character = "Rhythmisch · Immersiv · Modern",
                    Learn = "Achte auf das Zusammenspiel orchestraler Ebenen, elektronischer Texturen und einer sorgfältig kontrollierten Vorwärtsbewegung.",
                    Track1 = "Our Planet – Our Planet",
                    Track1Url = BuildYouTubeSearchUrl("Steven Price Our Planet official soundtrack"),
                    Track2 = "Gravity – Shenzhou",
                    Track2Url = BuildYouTubeSearchUrl("Steven Price Shenzhou Gravity official soundtrack")
                }
            ];
        }

        /// <summary>
        /// The three references of the fantasy direction, whatever the effect. HOWARD SHORE is the
        /// reference that CalculateComposerInfluenceScore rewards for this direction.
        /// </summary>
        private IEnumerable<ProfessionalReference> GetFantasyProfessionalReferences()
        {
            // Ignores the effect and returns three new entries on every call. None of them set
            // MidiMockupTitle or MidiMockupUrl.
            return
            [
                new ProfessionalReference
                {
                    // Composer is written in capitals here and throughout the file, with accented
                    // letters kept. Any code that compares against a Composer value has to use
                    // that exact spelling.
                    Composer = "HOWARD SHORE",
                    Character = "Mythisch · Thematisch · Orchestral",
                    Learn = "Achte darauf, wie wiederkehrende Themen, Instrumentenfamilien und harmonische Farben eine geschlossene musikalische Welt erschaffen.",
                    Track1 = "The Fellowship of the Ring – Concerning Hobbits",
                    Track1Url = BuildYouTubeSearchUrl("Howard Shore Concerning Hobbits official soundtrack"),
                    Track2 = "The Fellowship of the Ring – The Breaking of the Fellowship",
                    Track2Url = BuildYouTubeSearchUrl("Howard Shore The Breaking of the Fellowship official soundtrack")
                },
                new ProfessionalReference
                {
                    Composer = "JOHN WILLIAMS",
                    Character = "Sinfonisch · Thematisch · Abenteuerlich",
                    Learn = "Achte auf einprägsame Themen, präzise verteilte Rollen im Orchester und den dramatischen Kontrast zwischen den Instrumentengruppen.",
                    Track1 = "Harry Potter and the Philosopher's Stone – Hedwig's Theme",
                    Track1Url = BuildYouTubeSearchUrl("John Williams Hedwig's Theme official soundtrack"),
                    Track2 = "Hook – Flight to Neverland",
                    Track2Url = BuildYouTubeSearchUrl("John Williams Flight to Neverland Hook soundtrack")
                },
                new ProfessionalReference
                {
                    Composer = "DANNY ELFMAN",
                    Character = "Fantastisch · Verspielt · Dunkel",
                    Learn = "Achte auf den Kontrast zwischen verspielten Motiven, ungewöhnlichen Orchesterfarben und dunkleren harmonischen Wendungen.",
                    Track1 = "Edward Scissorhands – Ice Dance",
                    Track1Url = BuildYouTubeSearchUrl("Danny Elfman Ice Dance Edward Scissorhands official soundtrack"),
                    Track2 = "Alice in Wonderland – Alice's Theme",
                    Track2Url = BuildYouTubeSearchUrl("Danny Elfman Alice's Theme Alice in Wonderland official soundtrack")
                }
            ];
        }

        /// <summary>
        /// Chooses among four action lists by the current effect. The tests run in order: "hero" or
        /// "triumph", then "aggress", then "bedroh" or "düster", and anything else gets the default
        /// list. This method builds its lists with new[] arrays where the others use collection
        /// expressions; callers still see only IEnumerable&lt;ProfessionalReference&gt;.
        /// </summary>
        private IEnumerable<ProfessionalReference> GetActionProfessionalReferences()
        {
            // Same normalization as in the drama provider: null becomes empty, and the value is
            // trimmed and lowercased invariantly. An unset effect therefore reaches the default
            // list rather than failing.
            var wirkung = (_ausgewaehlteWirkung ?? string.Empty).Trim().ToLowerInvariant();

            // This test runs first, so an effect containing both "hero" and "aggress" gets this
            // list. For example, "Heroisch" becomes "heroisch" and contains "hero", and
            // "triumphal" contains "triumph".
            if (wirkung.Contains("hero") || wirkung.Contains("triumph"))
            {
                // This is the only action list whose entries carry mockup titles and addresses;
                // all three set MidiMockupTitle and MidiMockupUrl. The aggressive, threatening and
                // default action lists set none.
                return new[]
                {
                    new ProfessionalReference
                    {
                        // The two tracks of this entry reappear, sometimes swapped, in the later
                        // action lists. Each occurrence has its own literal title and search text,
                        // so changing one does not change the others.
                        Composer = "HANS ZIMMER",
                        Character = "Monumental · Heroisch · Hybrid",
                        Learn = "Achte auf den langen Spannungsbogen: Ostinati und tiefe Ebenen bauen Energie auf, während Brass und breite Harmonien erst später die eigentliche Größe öffnen.",
                        Track1 = "Man of Steel – Arcade",
                        Track1Url = BuildYouTubeSearchUrl("Hans Zimmer Man of Steel Arcade official soundtrack"),
                        Track2 = "The Dark Knight Rises – Imagine the Fire",
                        Track2Url = BuildYouTubeSearchUrl("Hans Zimmer Imagine the Fire official soundtrack"),
                        MidiMockupTitle = "Man of Steel – Arcade · MIDI Mockup",
                        MidiMockupUrl = "https://www.youtube.com/watch?v=ERb2_mQm1p0"
                    },
                    new ProfessionalReference
                    {
                        Composer = "JOHN POWELL",
                        Character = "Orchestral · Beweglich · Heroisch",
                        Learn = "Achte auf aktive Streicher, klar geführte Themen und präzise orchestrale Gegenbewegungen. Die Energie entsteht nicht nur durch Lautstärke, sondern durch Bewegung im ganzen Orchester.",
                        Track1 = "How to Train Your Dragon – Test Drive",
                        Track1Url = BuildYouTubeSearchUrl("John Powell Test Drive How to Train Your Dragon official soundtrack"),
                        Track2 = "How to Train Your Dragon – Coming Back Around",
                        Track2Url = BuildYouTubeSearchUrl("John Powell Coming Back Around official soundtrack"),
                        MidiMockupTitle = "Test Drive · All MIDI Mock-Up",
                        MidiMockupUrl = "https://www.youtube.com/watch?v=bwogq4aIExU"
                    },
                    new ProfessionalReference
                    {
                        Composer = "STEVE JABLONSKY",
                        Character = "Breit · Mechanisch · Cinematic",
                        Learn = "Achte auf einfache starke Motive, breite Harmonieflächen und die Verbindung aus orchestraler Größe, Percussion und elektronischem Fundament.",
                        Track1 = "Transformers – Arrival to Earth",
                        Track1Url = BuildYouTubeSearchUrl("Steve Jablonsky Arrival to Earth official soundtrack"),
                        Track2 = "Transformers – Autobots",
                        Track2Url = BuildYouTubeSearchUrl("Steve Jablonsky Autobots official soundtrack"),
                        MidiMockupTitle = "Arrival to Earth · MIDI Mockup",
                        MidiMockupUrl = "https://www.youtube.com/watch?v=Iwes0YULrfs"
                    }
                };
            }

            // Second test, reached only if neither "hero" nor "triumph" occurred. For example,
            // "aggressiv" contains "aggress" and returns this list.
            if (wirkung.Contains("aggress"))
            {
                // A new array of three new entries is built on each call, none with mockup fields.
                return new[]
                {
                    new ProfessionalReference
                    {
                        // The first and third entries here share their Composer values with the
                        // threatening list below. Their Character, Learn and track order differ,
                        // so they are separate entries, not shared objects.
                        Composer = "TOM HOLKENBORG",
                        Character = "Aggressiv · Elektronisch · Massiv",
                        Learn = "Achte auf extreme Percussion-Energie, tiefes Brass, Verzerrung und Sounddesign. Die akustischen und elektronischen Ebenen werden zu einem einzigen Druckkörper.",
                        Track1 = "Mad Max: Fury Road – Brothers in Arms",
                        Track1Url = BuildYouTubeSearchUrl("Tom Holkenborg Brothers in Arms Mad Max official soundtrack"),
                        Track2 = "Mad Max: Fury Road – Blood Bag",
                        Track2Url = BuildYouTubeSearchUrl("Tom Holkenborg Blood Bag Mad Max official soundtrack")
                    },
                    new ProfessionalReference
                    {
                        Composer = "LORNE BALFE",
                        Character = "Modern · Druckvoll · Rhythmisch",
                        Learn = "Achte auf klaren Puls, kurze Streicherfiguren und eng verzahnte Percussion. Die Steigerung bleibt kontrolliert, obwohl die Oberfläche permanent Energie liefert.",
                        Track1 = "Mission: Impossible – Fallout – Stairs and Rooftops",
                        Track1Url = BuildYouTubeSearchUrl("Lorne Balfe Stairs and Rooftops official soundtrack"),
                        Track2 = "Mission: Impossible – Fallout – The Exchange",
                        Track2Url = BuildYouTubeSearchUrl("Lorne Balfe The Exchange official soundtrack")
                    },
                    new ProfessionalReference
                    {
                        Composer = "HANS ZIMMER",
                        Character = "Hybrid · Rhythmisch · Schwer",
                        Learn = "Achte darauf, wie wenige Grundelemente durch Layering immer größer werden. Tiefe Streicher, Brass, Percussion und elektronische Texturen übernehmen klar getrennte Funktionen.",
                        Track1 = "The Dark Knight Rises – Imagine the Fire",
                        Track1Url = BuildYouTubeSearchUrl("Hans Zimmer Imagine the Fire official soundtrack"),
                        Track2 = "Man of Steel – Arcade",
                        Track2Url = BuildYouTubeSearchUrl("Hans Zimmer Man of Steel Arcade official soundtrack")
                    }
                };
            }

            // Third test, reached only when no earlier action test matched. For example,
            // "Bedrohlich" becomes "bedrohlich" and contains "bedroh", and "düstere Stimmung"
            // contains "düster". Unlike the drama provider, only the umlaut spelling "düster" is
            // tested here.
            if (wirkung.Contains("bedroh") || wirkung.Contains("düster"))
            {
                // Holds the same three Composer values as the aggressive list, in a different
                // order and with other Character and Learn texts. None of them set the mockup
                // fields.
                return new[]
                {
                    new ProfessionalReference
                    {
                        // The two tracks match those of the same composer in the aggressive and
                        // default lists, and only the Character and Learn texts differ. The search
                        // texts are duplicated literals, so an edit has to be repeated in each
                        // list.
                        Composer = "HANS ZIMMER",
                        Character = "Dunkel · Hybrid · Spannungsorientiert",
                        Learn = "Achte weniger auf Melodie und stärker auf Register, Wiederholung und Klangmasse. Bedrohung entsteht durch tiefe Ebenen, kontrollierte Verdichtung und spät einsetzende Spitzen.",
                        Track1 = "The Dark Knight Rises – Imagine the Fire",
                        Track1Url = BuildYouTubeSearchUrl("Hans Zimmer Imagine the Fire official soundtrack"),
                        Track2 = "Man of Steel – Arcade",
                        Track2Url = BuildYouTubeSearchUrl("Hans Zimmer Man of Steel Arcade official soundtrack")
                    },
                    new ProfessionalReference
                    {
                        Composer = "TOM HOLKENBORG",
                        Character = "Roh · Dunkel · Sounddesign",
                        Learn = "Achte auf Texturen, Verzerrung und tieffrequente Impulse. Nicht jede Ebene muss harmonisch sein – Geräusch und Rhythmus können dramaturgische Funktionen übernehmen.",
                        Track1 = "Mad Max: Fury Road – Blood Bag",
                        Track1Url = BuildYouTubeSearchUrl("Tom Holkenborg Blood Bag Mad Max official soundtrack"),
                        Track2 = "Mad Max: Fury Road – Brothers in Arms",
                        Track2Url = BuildYouTubeSearchUrl("Tom Holkenborg Brothers in Arms Mad Max official soundtrack")
                    },
                    new ProfessionalReference
                    {
                        Composer = "LORNE BALFE",
                        Character = "Kontrolliert · Modern · Bedrohlich",
                        Learn = "Achte auf zurückgehaltene rhythmische Energie und die schrittweise Erweiterung des Spektrums. Spannung darf lange unterhalb des eigentlichen Höhepunkts bleiben.",
                        Track1 = "Mission: Impossible – Fallout – The Exchange",
                        Track1Url = BuildYouTubeSearchUrl("Lorne Balfe The Exchange official soundtrack"),
                        Track2 = "Mission: Impossible – Fallout – Stairs and Rooftops",
                        Track2Url = BuildYouTubeSearchUrl("Lorne Balfe Stairs and Rooftops official soundtrack")
                    }
                };
            }

            // Fallback for every other effect, including null, empty or whitespace-only values.
            // For example, "spannend" contains none of the tested substrings and returns this
            // list.
            return new[]
            {
                new ProfessionalReference
                {
                    // None of the default action entries set MidiMockupTitle or MidiMockupUrl;
                    // only the heroic list provides mockups for this direction.
                    Composer = "LORNE BALFE",
                    Character = "Pulsierend · Modern · Cinematic",
                    Learn = "Achte auf Puls, kontrollierte Steigerung und kleine Veränderungen innerhalb wiederholter Figuren. Die Spannung wächst, ohne dass permanent neue musikalische Ideen nötig sind.",
                    Track1 = "Mission: Impossible – Fallout – Stairs and Rooftops",
                    Track1Url = BuildYouTubeSearchUrl("Lorne Balfe Stairs and Rooftops official soundtrack"),
                    Track2 = "Mission: Impossible – Fallout – The Exchange",
                    Track2Url = BuildYouTubeSearchUrl("Lorne Balfe The Exchange official soundtrack")
                },
                new ProfessionalReference
                {
                    Composer = "HANS ZIMMER",
                    Character = "Layered · Hybrid · Dramaturgisch",
                    Learn = "Achte auf Layering und Registerdramaturgie: Ein zunächst kleiner Kern wird durch zusätzliche rhythmische, orchestrale und elektronische Ebenen zunehmend unausweichlich.",
                    Track1 = "The Dark Knight Rises – Imagine the Fire",
                    Track1Url = BuildYouTubeSearchUrl("Hans Zimmer Imagine the Fire official soundtrack"),
                    Track2 = "Man of Steel – Arcade",
                    Track2Url = BuildYouTubeSearchUrl("Hans Zimmer Man of Steel Arcade official soundtrack")
                },
                new ProfessionalReference
                {
                    Composer = "STEVE JABLONSKY",
                    Character = "Cinematic · Breit · Spannungsstark",
                    Learn = "Achte auf klare Motive über großen Flächen und darauf, wie Percussion und tiefe Register den harmonischen Verlauf stabilisieren und gleichzeitig Spannung erzeugen.",
                    Track1 = "Transformers – Arrival to Earth",
                    Track1Url = BuildYouTubeSearchUrl("Steve Jablonsky Arrival to Earth official soundtrack"),
                    Track2 = "Transformers – Autobots",
                    Track2Url = BuildYouTubeSearchUrl("Steve Jablonsky Autobots official soundtrack")
                }
            };
        }
    }
}
