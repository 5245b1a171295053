/*
 * Builds translated text for the professional sound reference step. Fixed German labels are mapped
 * to English, French, Spanish or Italian, depending on the Tag of the item selected in
 * LanguagePicker. RefUi does exact lookups for individual labels.
 * GetProfessionalReferenceIntroKicker picks a German kicker line from the chosen music direction
 * and hands it to RefKicker, which swaps the German phrase for a translated one while keeping the
 * leading genre word. Each method reads the picker at call time, so visible text changes language
 * only when these methods run again. Unknown tags or unmatched strings fall back to the German
 * input.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrimeNex
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Matching is by exact, case-sensitive string equality, including spacing, so callers must
        /// pass the German text verbatim. For example, "✦  EIGENER KLANGANSATZ" and "ÖFFNEN  ↗"
        /// each contain two spaces. Any text that matches no entry comes back unchanged as German
        /// rather than failing, so a typo in a caller silently shows German. A new label needs an
        /// entry in every language arm, or that language falls back to German for it.
        /// </summary>
        private string RefUi(string german)
        {
            // A missing picker, no selection, a selection that is not a ComboBoxItem, or a null
            // Tag all resolve to "de". The resolved tag is then compared case-sensitively, so "EN"
            // would not match "en".
            var tag = (LanguagePicker?.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "de";
            // The outer discard covers "de" and any tag with no arm here, returning the input
            // untouched. Worked example: with tag "en", "Wirkung:" becomes "Mood:". With tag "en",
            // a string absent from the English arm is returned as given.
            return tag switch
            {
                "en" => german switch
                {
                    "HÖRREFERENZEN" => "LISTENING REFERENCES",
                    "ANHÖREN" => "LISTEN",
                    "← ZUR WIRKUNG" => "← BACK TO MOOD",
                    "PROFESSIONELLE KLANGREFERENZEN" => "PROFESSIONAL SOUND REFERENCES",
                    "WEITER ZUR GRÖSSE →" => "CONTINUE TO SCALE →",
                    "Wie lösen professionelle Filmkomponisten einen ähnlichen Klangansatz?" => "How do professional film composers approach a similar sound?",
                    "Höre gezielt hinein und achte auf Orchestrierung, Rhythmik, Dynamik und Klangfarbe. Wähle anschließend den Ansatz, dessen musikalische Prinzipien dein Projekt inspirieren sollen." => "Listen closely to orchestration, rhythm, dynamics and timbre. Then choose the approach whose musical principles should inspire your project.",
                    "✦  EIGENER KLANGANSATZ" => "✦  YOUR OWN SOUND",
                    "Keine Komponistenreferenz verwenden. BrimeNex entwickelt die Orchestrierung ausschließlich aus deinem musikalischen Profil." => "Use no composer reference. BrimeNex develops the orchestration entirely from your musical profile.",
                    "EIGENEN WEG WÄHLEN" => "CHOOSE YOUR OWN PATH",
                    "BrimeNex verwendet die Referenz als musikalische Orientierung. Es werden keine Werke oder Stile kopiert – entscheidend sind die zugrunde liegenden orchestralen Prinzipien." => "BrimeNex uses references for musical guidance. No works or styles are copied; the underlying orchestral principles matter.",
                    "DARAUF SOLLTEST DU ACHTEN" => "WHAT TO LISTEN FOR",
                    "ÖFFNEN  ↗" => "OPEN  ↗",
                    "als Klangreferenz auswählen" => "select as sound reference",
                    "Eigener Weg" => "Own path",
                    "Musikrichtung:" => "Music direction:",
                    "Wirkung:" => "Mood:",
                    "Klangreferenz:" => "Sound reference:",
                    "Orientierung für Arrangement, Voicing, Rhythmik und Instrumentenrollen. Verfügbarkeit einer eigentlichen MIDI-Datei hängt vom jeweiligen Ersteller ab." => "Guidance for arrangement, voicing, rhythm and instrumental roles. Availability of an actual MIDI file depends on its creator.",
                    _ => german
                },
                "fr" => german switch
                {
                    "HÖRREFERENZEN" => "RÉFÉRENCES À ÉCOUTER",
                    "ANHÖREN" => "ÉCOUTER",
                    "← ZUR WIRKUNG" => "← RETOUR À L’AMBIANCE",
                    "PROFESSIONELLE KLANGREFERENZEN" => "RÉFÉRENCES SONORES PROFESSIONNELLES",
                    "WEITER ZUR GRÖSSE →" => "CONTINUER VERS L’AMPLEUR →",
                    "Wie lösen professionelle Filmkomponisten einen ähnlichen Klangansatz?" => "Comment les compositeurs de films professionnels abordent-ils ce type de son ?",
                    "Höre gezielt hinein und achte auf Orchestrierung, Rhythmik, Dynamik und Klangfarbe. Wähle anschließend den Ansatz, dessen musikalische Prinzipien dein Projekt inspirieren sollen." => "Écoutez attentivement l’orchestration, le rythme, la dynamique et le timbre. Choisissez ensuite l’approche qui inspirera votre projet.",
                    "✦  EIGENER KLANGANSATZ" => "✦  VOTRE PROPRE SON",
                    "Keine Komponistenreferenz verwenden. BrimeNex entwickelt die Orchestrierung ausschließlich aus deinem musikalischen Profil." => "Sans référence à un compositeur. BrimeNex crée l’orchestration à partir de votre profil musical.",
                    "EIGENEN WEG WÄHLEN" => "CHOISIR VOTRE VOIE",
                    "BrimeNex verwendet die Referenz als musikalische Orientierung. Es werden keine Werke oder Stile kopiert – entscheidend sind die zugrunde liegenden orchestralen Prinzipien." => "BrimeNex utilise les références comme guides musicaux. Aucune œuvre ni aucun style n’est copié ; seuls comptent les principes orchestraux.",
                    "DARAUF SOLLTEST DU ACHTEN" => "À ÉCOUTER ATTENTIVEMENT",
                    "ÖFFNEN  ↗" => "OUVRIR  ↗",
                    "als Klangreferenz auswählen" => "choisir comme référence sonore",
                    "Eigener Weg" => "Votre voie",
                    "Musikrichtung:" => "Direction musicale :",
                    "Wirkung:" => "Ambiance :",
                    "Klangreferenz:" => "Référence sonore :",
                    "Orientierung für Arrangement, Voicing, Rhythmik und Instrumentenrollen. Verfügbarkeit einer eigentlichen MIDI-Datei hängt vom jeweiligen Ersteller ab." => "Conseils pour l’arrangement, les voix, le rythme et les rôles instrumentaux. La disponibilité d’un fichier MIDI dépend de son créateur.",
                    _ => german
                },
                "es" => german switch
                {
                    "HÖRREFERENZEN" => "REFERENCIAS DE ESCUCHA",
                    "ANHÖREN" => "ESCUCHAR",
                    "← ZUR WIRKUNG" => "← VOLVER AL AMBIENTE",
                    "PROFESSIONELLE KLANGREFERENZEN" => "REFERENCIAS SONORAS PROFESIONALES",
                    "WEITER ZUR GRÖSSE →" => "CONTINUAR A LA ESCALA →",
                    "Wie lösen professionelle Filmkomponisten einen ähnlichen Klangansatz?" => "¿Cómo abordan los compositores profesionales una sonoridad similar?",
                    "Höre gezielt hinein und achte auf Orchestrierung, Rhythmik, Dynamik und Klangfarbe. Wähle anschließend den Ansatz, dessen musikalische Prinzipien dein Projekt inspirieren sollen." => "Escucha la orquestación, el ritmo, la dinámica y el timbre. Después elige el enfoque cuyos principios musicales inspirarán tu proyecto.",
                    "✦  EIGENER KLANGANSATZ" => "✦  SONIDO PROPIO",
                    "Keine Komponistenreferenz verwenden. BrimeNex entwickelt die Orchestrierung ausschließlich aus deinem musikalischen Profil." => "Sin referencia a compositores. BrimeNex desarrolla la orquestación a partir de tu perfil musical.",
                    "EIGENEN WEG WÄHLEN" => "ELEGIR CAMINO PROPIO",
                    "BrimeNex verwendet die Referenz als musikalische Orientierung. Es werden keine Werke oder Stile kopiert – entscheidend sind die zugrunde liegenden orchestralen Prinzipien." => "BrimeNex utiliza referencias como orientación musical. No se copian obras ni estilos; importan los principios orquestales.",
                    "DARAUF SOLLTEST DU ACHTEN" => "EN QUÉ FIJARSE",
                    "ÖFFNEN  ↗" => "ABRIR  ↗",
                    "als Klangreferenz auswählen" => "elegir como referencia sonora",
                    "Eigener Weg" => "Camino propio",
                    "Musikrichtung:" => "Dirección musical:",
                    "Wirkung:" => "Carácter:",
                    "Klangreferenz:" => "Referencia sonora:",
                    "Orientierung für Arrangement, Voicing, Rhythmik und Instrumentenrollen. Verfügbarkeit einer eigentlichen MIDI-Datei hängt vom jeweiligen Ersteller ab." => "Orientación sobre arreglos, voces, ritmo y funciones instrumentales. La disponibilidad de un archivo MIDI depende de su creador.",
                    _ => german
                },
                "it" => german switch
                {
                    "HÖRREFERENZEN" => "RIFERIMENTI D’ASCOLTO",
                    "ANHÖREN" => "ASCOLTA",
                    "← ZUR WIRKUNG" => "← TORNA ALL’ATMOSFERA",
                    "PROFESSIONELLE KLANGREFERENZEN" => "RIFERIMENTI SONORI PROFESSIONALI",
                    "WEITER ZUR GRÖSSE →" => "CONTINUA ALLA GRANDEZZA →",
                    "Wie lösen professionelle Filmkomponisten einen ähnlichen Klangansatz?" => "Come affrontano i compositori cinematografici professionisti un suono simile?",
                    "Höre gezielt hinein und achte auf Orchestrierung, Rhythmik, Dynamik und Klangfarbe. Wähle anschließend den Ansatz, dessen musikalische Prinzipien dein Projekt inspirieren sollen." => "Ascolta orchestrazione, ritmo, dinamica e timbro. Poi scegli l’approccio i cui principi musicali ispireranno il progetto.",
                    "✦  EIGENER KLANGANSATZ" => "✦  SUONO PERSONALE",
                    "Keine Komponistenreferenz verwenden. BrimeNex entwickelt die Orchestrierung ausschließlich aus deinem musikalischen Profil." => "Nessun compositore di riferimento. BrimeNex sviluppa l’orchestrazione dal tuo profilo musicale.",
                    "EIGENEN WEG WÄHLEN" => "SCEGLI IL TUO PERCORSO",
                    "BrimeNex verwendet die Referenz als musikalische Orientierung. Es werden keine Werke oder Stile kopiert – entscheidend sind die zugrunde liegenden orchestralen Prinzipien." => "BrimeNex usa i riferimenti come guida musicale. Non vengono copiate opere o stili; contano i principi orchestrali.",
                    "DARAUF SOLLTEST DU ACHTEN" => "COSA ASCOLTARE",
                    "ÖFFNEN  ↗" => "APRI  ↗",
                    "als Klangreferenz auswählen" => "scegli come riferimento sonoro",
                    "Eigener Weg" => "Percorso personale",
                    "Musikrichtung:" => "Direzione musicale:",
                    "Wirkung:" => "Atmosfera:",
                    "Klangreferenz:" => "Riferimento sonoro:",
                    "Orientierung für Arrangement, Voicing, Rhythmik und Instrumentenrollen. Verfügbarkeit einer eigentlichen MIDI-Datei hängt vom jeweiligen Ersteller ab." => "Indicazioni per arrangiamento, voci, ritmo e ruoli strumentali. La disponibilità di un file MIDI dipende dal rispettivo autore.",
                    _ => german
                },
                _ => german
            };
        }

        /// <summary>
        /// Expects a German kicker whose first space-separated word is the genre, followed by the
        /// fixed "DURCH DIE OHREN DER PROFIS" style phrase. Only the first word is kept, and the
        /// rest of the German text is discarded for non-German tags. A genre made of two words
        /// would therefore lose its second word.
        /// </summary>
        private string RefKicker(string german)
        {
            // Resolves the language exactly as RefUi does, so both methods agree on the language
            // for the same picker state.
            var tag = (LanguagePicker?.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "de";
            // German output is the caller's full string. This keeps wordings such as "HISTORISCHE
            // KLANGWELTEN DER PROFIS", which do not follow the genre-plus-phrase pattern, intact.
            if (tag == "de")
                return german;

            // Keep the musical genre name; translate the fixed professional-reference label around it.
            var parts = german.Split(' ');
            // Split always returns at least one element, so index 0 exists even for an empty
            // string, which yields an empty genre. Example: "MYSTERY DURCH DIE OHREN DER PROFIS"
            // gives genre "MYSTERY". The genre word itself is reused untranslated.
            var genre = parts[0];
            // "HISTORISCHE" is a German adjective, not a genre name that reads the same in other
            // languages. It is replaced with a full translated phrase. With tag "fr" the result
            // becomes "UNIVERS SONORES HISTORIQUES À TRAVERS L’ÉCOUTE DES PROFESSIONNELS".
            if (genre == "HISTORISCHE")
                genre = tag switch
                {
                    "en" => "HISTORICAL SOUNDSCAPES",
                    "fr" => "UNIVERS SONORES HISTORIQUES",
                    "es" => "PAISAJES SONOROS HISTÓRICOS",
                    "it" => "PAESAGGI SONORI STORICI",
                    _ => genre
                };
            // Appends the translated phrase after a space-free genre. With tag "en" and input
            // "ACTION DURCH DIE OHREN DER PROFIS", the result is "ACTION THROUGH THE EARS OF
            // PROFESSIONALS". A tag that is not "de" and has no arm here returns the whole German
            // input.
            return tag switch
            {
                "en" => genre + " THROUGH THE EARS OF PROFESSIONALS",
                "fr" => genre + " À TRAVERS L’ÉCOUTE DES PROFESSIONNELS",
                "es" => genre + " A TRAVÉS DEL OÍDO PROFESIONAL",
                "it" => genre + " ATTRAVERSO L’ASCOLTO DEI PROFESSIONISTI",
                _ => german
            };
        }

        /// <summary>
        /// The returned text depends on both the stored music direction and the current language.
        /// Callers must call this again after either one changes.
        /// </summary>
        private string GetProfessionalReferenceIntroKicker()
        {
            // A null direction becomes an empty string. Trimming and invariant lowercasing let the
            // checks below use plain lowercase substrings, whatever the casing or padding of the
            // stored value.
            var musicDirection = (_ausgewaehlteMusikrichtung ?? string.Empty).Trim().ToLowerInvariant();

            // Checks run in this order and the first substring hit wins. A direction containing
            // both "drama" and "histor" therefore gets the drama kicker.
            if (musicDirection.Contains("drama"))
                return RefKicker("DRAMA DURCH DIE OHREN DER PROFIS");

            // "histor" matches both "historical" and "historisch", so German and English direction
            // names lead to the same kicker.
            if (musicDirection.Contains("histor"))
                return RefKicker("HISTORISCHE KLANGWELTEN DER PROFIS");

            // A substring match, so any direction text containing "mystery" anywhere takes this
            // branch, unless an earlier check already matched.
            if (musicDirection.Contains("mystery"))
                return RefKicker("MYSTERY DURCH DIE OHREN DER PROFIS");

            // Only the English spelling "documentary" is tested here, so other spellings fall
            // through to the later checks or the default.
            if (musicDirection.Contains("documentary"))
                return RefKicker("DOCUMENTARY DURCH DIE OHREN DER PROFIS");

            // This is the last specific check before the default, so any direction containing
            // "fantasy" and none of the earlier substrings lands here.
            if (musicDirection.Contains("fantasy"))
                return RefKicker("FANTASY DURCH DIE OHREN DER PROFIS");

            // Empty or unrecognised directions all get the action kicker.
            return RefKicker("ACTION DURCH DIE OHREN DER PROFIS");
        }
    }
}
