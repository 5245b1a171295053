/*
 * Translates fixed German interface texts of the result view into the language chosen in
 * `LanguagePicker`, which can be German, English, French, Spanish or Italian. Callers pass the
 * German literal they would otherwise display. `ResultUiText` reads the current picker selection
 * on every call and looks the literal up in a two-level switch, first by the German text and then
 * by the language code. Any text or language the table does not cover comes back as the German
 * input unchanged. Text already shown on screen is not refreshed when the picker changes, so a
 * caller must call the method again and reassign the text.
 */
using System.Data.Odbc;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Win32;

namespace BrimeNex;

public partial class MainWindow : Window
{
    /// <summary>
    /// The German string is both the display text for German and the lookup key, so a caller's
    /// literal must match a key character for character. Matching is ordinal and case-sensitive,
    /// and leading or trailing spaces, the two spaces after "★", the "●" and "⚙" symbols, the
    /// arrows and the embedded "\n" all count. Because the method reads a WPF control, it has to
    /// run on the dispatcher thread that owns `LanguagePicker`. A null argument matches no key and
    /// is returned as null.
    /// </summary>
    private string ResultUiText(string german)
    {
        // The language code is the `Tag` of the selected `ComboBoxItem`, turned into a string. If
        // the picker is null, nothing is selected, the selected item is not a `ComboBoxItem`, or
        // its `Tag` is null, the code falls back to "de". Codes are compared exactly, so a tag
        // such as "EN" or "en-US" reaches no translation arm and yields German.
        var languageCode = (LanguagePicker?.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "de";
        // German needs no lookup, so the input is returned at once, whether or not it appears in
        // the table below.
        if (languageCode == "de") return german;

        // Each outer arm matches one German literal, and its inner switch picks the "en", "fr",
        // "es" or "it" version. Any other code hits the inner discard and returns the German text.
        // For example, "ANALYSE" with tag "en" gives "ANALYSIS", with "fr" gives "ANALYSE", and
        // with "nl" gives "ANALYSE" from the inner fallback. Keys with a leading space, such as "
        // / DEIN ERGEBNIS" and " · Arbeitsweise & Arrangement", keep that space in every
        // translation, so a caller can append the result to other text without spacing changing
        // between languages. Two keys differ only by prefix and case ("EIGENER WEG" and "Eigener
        // Weg", "PROFI-ORIENTIERUNG" and "02 / PROFI-ORIENTIERUNG"), and each is a separate entry.
        // To add a text, add one outer arm whose key equals the caller's literal and give all four
        // codes, since any code left out silently shows German. Unknown input falls through to the
        // final discard and is returned unchanged, so a typo in a caller's literal shows German
        // rather than raising an error.
        return german switch
        {
            "← ZURÜCK ZUR AUSWAHL" => languageCode switch { "en" => "← BACK TO SELECTION", "fr" => "← RETOUR À LA SÉLECTION", "es" => "← VOLVER A LA SELECCIÓN", "it" => "← TORNA ALLA SELEZIONE", _ => german },
            " / DEIN ERGEBNIS" => languageCode switch { "en" => " / YOUR RESULTS", "fr" => " / VOS RÉSULTATS", "es" => " / TUS RESULTADOS", "it" => " / I TUOI RISULTATI", _ => german },
            "NEUES MUSIKPROFIL" => languageCode switch { "en" => "NEW MUSIC PROFILE", "fr" => "NOUVEAU PROFIL MUSICAL", "es" => "NUEVO PERFIL MUSICAL", "it" => "NUOVO PROFILO MUSICALE", _ => german },
            "ANALYSE" => languageCode switch { "en" => "ANALYSIS", "fr" => "ANALYSE", "es" => "ANÁLISIS", "it" => "ANALISI", _ => german },
            "TECHNIKDATEN" => languageCode switch { "en" => "TECHNICAL DATA", "fr" => "DONNÉES TECHNIQUES", "es" => "DATOS TÉCNICOS", "it" => "DATI TECNICI", _ => german },
            "KI-BERATUNG" => languageCode switch { "en" => "AI GUIDANCE", "fr" => "CONSEIL IA", "es" => "ASESORAMIENTO IA", "it" => "CONSULENZA IA", _ => german },
            "Aus deinem Profil abgeleitet" => languageCode switch { "en" => "Derived from your profile", "fr" => "Déduit de votre profil", "es" => "Derivado de tu perfil", "it" => "Derivato dal tuo profilo", _ => german },
            "GESAMTPLAN-PLAUSIBILITÄT" => languageCode switch { "en" => "OVERALL PLAN PLAUSIBILITY", "fr" => "COHÉRENCE DU PLAN GLOBAL", "es" => "COHERENCIA DEL PLAN GENERAL", "it" => "COERENZA DEL PIANO GENERALE", _ => german },
            "ORCHESTEREMPFEHLUNG" => languageCode switch { "en" => "ORCHESTRATION RECOMMENDATION", "fr" => "RECOMMANDATION ORCHESTRALE", "es" => "RECOMENDACIÓN ORQUESTAL", "it" => "RACCOMANDAZIONE ORCHESTRALE", _ => german },
            "KI-ANALYSE" => languageCode switch { "en" => "AI ANALYSIS", "fr" => "ANALYSE IA", "es" => "ANÁLISIS IA", "it" => "ANALISI IA", _ => german },
            "Hier siehst du, wie die Empfehlung entsteht." => languageCode switch { "en" => "Here is how your recommendation is created.", "fr" => "Voici comment votre recommandation est élaborée.", "es" => "Así se elabora tu recomendación.", "it" => "Ecco come nasce il tuo consiglio.", _ => german },
            "Vom musikalischen Profil über CORTEX bis zur konkreten Auswahl aus deinen eigenen Libraries." => languageCode switch { "en" => "From your musical profile through CORTEX to the selection of your own libraries.", "fr" => "De votre profil musical à la sélection de vos bibliothèques via CORTEX.", "es" => "Desde tu perfil musical hasta la selección de tus bibliotecas mediante CORTEX.", "it" => "Dal tuo profilo musicale alla selezione delle tue librerie tramite CORTEX.", _ => german },
            "● AKTUELLE ANALYSE" => languageCode switch { "en" => "● CURRENT ANALYSIS", "fr" => "● ANALYSE ACTUELLE", "es" => "● ANÁLISIS ACTUAL", "it" => "● ANALISI ATTUALE", _ => german },
            "★  KLANGREFERENZ: " => languageCode switch { "en" => "★  SOUND REFERENCE: ", "fr" => "★  RÉFÉRENCE SONORE : ", "es" => "★  REFERENCIA SONORA: ", "it" => "★  RIFERIMENTO SONORO: ", _ => german },
            "EIGENER WEG" => languageCode switch { "en" => "OWN PATH", "fr" => "VOIE PERSONNELLE", "es" => "CAMINO PROPIO", "it" => "PERCORSO PERSONALE", _ => german },
            "DEIN PROFIL" => languageCode switch { "en" => "YOUR PROFILE", "fr" => "VOTRE PROFIL", "es" => "TU PERFIL", "it" => "IL TUO PROFILO", _ => german },
            "Genre, Wirkung, Größe, Bewegung, Tempo und Dichte" => languageCode switch { "en" => "Genre, mood, scale, movement, tempo and density", "fr" => "Genre, ambiance, ampleur, mouvement, tempo et densité", "es" => "Género, carácter, escala, movimiento, tempo y densidad", "it" => "Genere, atmosfera, ampiezza, movimento, tempo e densità", _ => german },
            "KI-Bewertung, Gewichtungen und musikalische Plausibilität" => languageCode switch { "en" => "AI evaluation, weighting and musical plausibility", "fr" => "Évaluation IA, pondérations et cohérence musicale", "es" => "Evaluación IA, ponderaciones y coherencia musical", "it" => "Valutazione IA, pesi e coerenza musicale", _ => german },
            "PROFI-ORIENTIERUNG" => languageCode switch { "en" => "PROFESSIONAL GUIDANCE", "fr" => "ORIENTATION PROFESSIONNELLE", "es" => "ORIENTACIÓN PROFESIONAL", "it" => "ORIENTAMENTO PROFESSIONALE", _ => german },
            "Eigener Weg – keine externe Referenz" => languageCode switch { "en" => "Own path – no external reference", "fr" => "Voie personnelle – sans référence externe", "es" => "Camino propio – sin referencia externa", "it" => "Percorso personale – nessun riferimento esterno", _ => german },
            " · Arbeitsweise & Arrangement" => languageCode switch { "en" => " · Approach & arrangement", "fr" => " · Approche et arrangement", "es" => " · Enfoque y arreglo", "it" => " · Approccio e arrangiamento", _ => german },
            "ORCHESTRIERUNG" => languageCode switch { "en" => "ORCHESTRATION", "fr" => "ORCHESTRATION", "es" => "ORQUESTACIÓN", "it" => "ORCHESTRAZIONE", _ => german },
            "Instrumentengruppen, Funktionen und Artikulationen" => languageCode switch { "en" => "Instrument families, roles and articulations", "fr" => "Familles instrumentales, rôles et articulations", "es" => "Familias instrumentales, funciones y articulaciones", "it" => "Famiglie strumentali, ruoli e articolazioni", _ => german },
            "Abgleich mit deiner eigenen Datenbank" => languageCode switch { "en" => "Matching against your own database", "fr" => "Correspondance avec votre base de données", "es" => "Comparación con tu propia base de datos", "it" => "Confronto con il tuo database", _ => german },
            "PATCH-AUSWAHL" => languageCode switch { "en" => "PATCH SELECTION", "fr" => "SÉLECTION DES PATCHS", "es" => "SELECCIÓN DE PARCHES", "it" => "SELEZIONE PATCH", _ => german },
            "Konkrete Patches nach Score und Passung" => languageCode switch { "en" => "Specific patches ranked by score and suitability", "fr" => "Patchs classés par score et pertinence", "es" => "Parches ordenados por puntuación e idoneidad", "it" => "Patch ordinati per punteggio e pertinenza", _ => german },
            "01 / KI-ENTSCHEIDUNG" => languageCode switch { "en" => "01 / AI DECISION", "fr" => "01 / DÉCISION IA", "es" => "01 / DECISIÓN IA", "it" => "01 / DECISIONE IA", _ => german },
            "Was hält CORTEX für sinnvoll?" => languageCode switch { "en" => "What does CORTEX recommend?", "fr" => "Que recommande CORTEX ?", "es" => "¿Qué recomienda CORTEX?", "it" => "Cosa consiglia CORTEX?", _ => german },
            "Die KI bewertet dein aktuelles musikalisches Profil unabhängig von einer Stilkopie." => languageCode switch { "en" => "The AI evaluates your musical profile without imitating an existing style.", "fr" => "L’IA évalue votre profil musical sans imiter un style existant.", "es" => "La IA evalúa tu perfil musical sin imitar un estilo existente.", "it" => "L’IA valuta il tuo profilo musicale senza imitare uno stile esistente.", _ => german },
            "Musikalische Bewertung" => languageCode switch { "en" => "Musical assessment", "fr" => "Évaluation musicale", "es" => "Evaluación musical", "it" => "Valutazione musicale", _ => german },
            "02 / PROFI-ORIENTIERUNG" => languageCode switch { "en" => "02 / PROFESSIONAL GUIDANCE", "fr" => "02 / ORIENTATION PROFESSIONNELLE", "es" => "02 / ORIENTACIÓN PROFESIONAL", "it" => "02 / ORIENTAMENTO PROFESSIONALE", _ => german },
            "Eigener Weg" => languageCode switch { "en" => "Own path", "fr" => "Voie personnelle", "es" => "Camino propio", "it" => "Percorso personale", _ => german },
            "Arbeitsweise und Arrangement als bewusste Orientierung neben der KI – nicht als Stilvorlage." => languageCode switch { "en" => "Approach and arrangement as guidance alongside AI – not a style template.", "fr" => "Approche et arrangement comme repères en complément de l’IA, sans copier un style.", "es" => "Enfoque y arreglo como orientación junto a la IA, no como modelo de estilo.", "it" => "Approccio e arrangiamento come guida accanto all’IA, non come modello stilistico.", _ => german },
            "03 / DEIN WERKZEUGKASTEN" => languageCode switch { "en" => "03 / YOUR TOOLKIT", "fr" => "03 / VOTRE BOÎTE À OUTILS", "es" => "03 / TUS HERRAMIENTAS", "it" => "03 / I TUOI STRUMENTI", _ => german },
            "Welche deiner Libraries setzen die Idee um?" => languageCode switch { "en" => "Which of your libraries can bring the idea to life?", "fr" => "Quelles bibliothèques peuvent concrétiser cette idée ?", "es" => "¿Qué bibliotecas pueden materializar esta idea?", "it" => "Quali librerie possono realizzare questa idea?", _ => german },
            "CORTEX und deine gewählte Orientierung treffen hier auf tatsächlich vorhandene Libraries und Patches." => languageCode switch { "en" => "CORTEX and your chosen direction are matched with your available libraries and patches.", "fr" => "CORTEX et votre orientation sont associés à vos bibliothèques et patchs disponibles.", "es" => "CORTEX y tu orientación se combinan con las bibliotecas y parches disponibles.", "it" => "CORTEX e il tuo orientamento vengono abbinati alle librerie e ai patch disponibili.", _ => german },
            "Eigene Datenbank aktiv im Spiel" => languageCode switch { "en" => "Your own database in use", "fr" => "Votre base de données en action", "es" => "Tu base de datos en acción", "it" => "Il tuo database in azione", _ => german },
            "TOP-PATCHES / AKTUELLER LAUF" => languageCode switch { "en" => "TOP PATCHES / CURRENT RUN", "fr" => "MEILLEURS PATCHS / ANALYSE ACTUELLE", "es" => "MEJORES PARCHES / ANÁLISIS ACTUAL", "it" => "PATCH MIGLIORI / ANALISI ATTUALE", _ => german },
            "Für diesen Lauf konnten noch keine Top-Patches ausgelesen werden." => languageCode switch { "en" => "No top patches could be retrieved for this run.", "fr" => "Aucun patch principal trouvé pour cette analyse.", "es" => "No se han encontrado parches destacados para este análisis.", "it" => "Nessun patch principale trovato per questa analisi.", _ => german },
            "⚙  ENGINE-DIAGNOSE" => languageCode switch { "en" => "⚙  ENGINE DIAGNOSTICS", "fr" => "⚙  DIAGNOSTIC MOTEUR", "es" => "⚙  DIAGNÓSTICO DEL MOTOR", "it" => "⚙  DIAGNOSTICA MOTORE", _ => german },
            "Vollständige Rohdaten, Scores, Libraries und Patch-Entscheidungen" => languageCode switch { "en" => "Complete raw data, scores, libraries and patch decisions", "fr" => "Données brutes, scores, bibliothèques et choix des patchs", "es" => "Datos brutos, puntuaciones, bibliotecas y selección de parches", "it" => "Dati grezzi, punteggi, librerie e scelte dei patch", _ => german },
            "ÖFFNEN  →" => languageCode switch { "en" => "OPEN  →", "fr" => "OUVRIR  →", "es" => "ABRIR  →", "it" => "APRI  →", _ => german },
            "★  KOMPONISTEN-ORIENTIERUNG" => languageCode switch { "en" => "★  COMPOSER GUIDANCE", "fr" => "★  ORIENTATION COMPOSITEUR", "es" => "★  ORIENTACIÓN DEL COMPOSITOR", "it" => "★  ORIENTAMENTO DEL COMPOSITORE", _ => german },
            "EIGENER KLANGANSATZ" => languageCode switch { "en" => "YOUR OWN SOUND", "fr" => "VOTRE PROPRE SON", "es" => "TU PROPIO SONIDO", "it" => "IL TUO SUONO", _ => german },
            "Du hast bewusst keine Profi-Referenz gewählt. CORTEX entwickelt die Empfehlung ausschließlich aus deinem musikalischen Profil." => languageCode switch { "en" => "You chose no professional reference. CORTEX builds its recommendation solely from your musical profile.", "fr" => "Vous avez choisi de ne pas utiliser de référence professionnelle. CORTEX s’appuie uniquement sur votre profil musical.", "es" => "No has elegido una referencia profesional. CORTEX basa su recomendación únicamente en tu perfil musical.", "it" => "Non hai scelto riferimenti professionali. CORTEX basa il consiglio esclusivamente sul tuo profilo musicale.", _ => german },
            "ARBEITSWEISE / ARRANGEMENT" => languageCode switch { "en" => "APPROACH / ARRANGEMENT", "fr" => "APPROCHE / ARRANGEMENT", "es" => "ENFOQUE / ARREGLO", "it" => "APPROCCIO / ARRANGIAMENTO", _ => german },
            "ORIENTIERUNG – KEINE STILKOPIE\nCORTEX trifft weiterhin die Entscheidung. Die Profi-Referenz zeigt dir parallel, welche musikalischen Prinzipien du bewusst übernehmen, abwandeln oder verwerfen kannst." => languageCode switch { "en" => "GUIDANCE – NOT STYLE IMITATION\nCORTEX still makes the decision. The professional reference helps you decide which musical principles to adopt, adapt or reject.", "fr" => "REPÈRE – PAS UNE COPIE DE STYLE\nCORTEX prend toujours la décision. La référence vous aide à choisir les principes musicaux à adopter, adapter ou écarter.", "es" => "ORIENTACIÓN – NO IMITACIÓN DE ESTILO\nCORTEX sigue tomando la decisión. La referencia te ayuda a elegir qué principios musicales adoptar, adaptar o descartar.", "it" => "GUIDA – NON IMITAZIONE DELLO STILE\nCORTEX prende sempre la decisione. Il riferimento ti aiuta a scegliere quali principi musicali adottare, adattare o scartare.", _ => german },
            "HÖRREFERENZEN ZUM VERGLEICH" => languageCode switch { "en" => "LISTENING REFERENCES", "fr" => "RÉFÉRENCES À ÉCOUTER", "es" => "REFERENCIAS PARA ESCUCHAR", "it" => "RIFERIMENTI DA ASCOLTARE", _ => german },
            "CORTEX liefert die belastbare Vorauswahl. Hier entscheidest du, welche Richtung und welche konkreten Klangfarben du wirklich übernehmen möchtest." => languageCode switch { "en" => "CORTEX provides a reliable shortlist. Here you choose the direction and specific timbres you want to use.", "fr" => "CORTEX fournit une présélection fiable. Choisissez ici la direction et les couleurs sonores que vous souhaitez utiliser.", "es" => "CORTEX ofrece una preselección fiable. Aquí decides qué dirección y qué colores sonoros quieres utilizar.", "it" => "CORTEX fornisce una selezione affidabile. Qui decidi la direzione e i timbri da utilizzare.", _ => german },
            "Wähle eine Richtung. Die CORTEX-Auswahl bleibt deine Ausgangsbasis – die Beratung interpretiert sie musikalisch neu." => languageCode switch { "en" => "Choose a direction. The CORTEX selection remains your starting point; the guidance reinterprets it musically.", "fr" => "Choisissez une direction. La sélection CORTEX reste votre point de départ ; le conseil la réinterprète musicalement.", "es" => "Elige una dirección. La selección CORTEX sigue siendo tu punto de partida; el asesoramiento la reinterpreta musicalmente.", "it" => "Scegli una direzione. La selezione CORTEX resta il punto di partenza; la consulenza la reinterpreta musicalmente.", _ => german },
            "Wähle eine Richtung – der BrimeNex zeigt dir sofort, wie der bestehende Plan musikalisch weitergeführt werden könnte." => languageCode switch { "en" => "Choose a direction – BrimeNex immediately shows how the plan could develop musically.", "fr" => "Choisissez une direction : BrimeNex montre aussitôt comment faire évoluer le plan musicalement.", "es" => "Elige una dirección: BrimeNex muestra enseguida cómo desarrollar el plan musicalmente.", "it" => "Scegli una direzione: BrimeNex mostra subito come sviluppare musicalmente il piano.", _ => german },
            "Für jede musikalische Rolle zeigt dir CORTEX seine stärkste Empfehlung – mit einer passenden Alternative aus deinem Bestand." => languageCode switch { "en" => "For each musical role, CORTEX shows its strongest recommendation and a suitable alternative from your libraries.", "fr" => "Pour chaque rôle musical, CORTEX présente sa meilleure recommandation et une alternative adaptée de vos bibliothèques.", "es" => "Para cada función musical, CORTEX muestra su mejor recomendación y una alternativa adecuada de tus bibliotecas.", "it" => "Per ogni ruolo musicale, CORTEX mostra il consiglio migliore e un’alternativa adatta dalle tue librerie.", _ => german },
            "Du kannst einzelne Rollen entscheiden oder alle CORTEX-Erstwahlen auf einmal übernehmen." => languageCode switch { "en" => "Choose individual roles or accept all CORTEX first choices at once.", "fr" => "Choisissez les rôles individuellement ou adoptez tous les premiers choix de CORTEX.", "es" => "Elige las funciones individualmente o acepta todas las primeras opciones de CORTEX.", "it" => "Scegli i singoli ruoli oppure accetta tutte le prime scelte di CORTEX.", _ => german },
            _ => german
        };
    }
}
