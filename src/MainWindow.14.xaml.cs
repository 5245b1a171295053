using System.Data.Odbc;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;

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
    }
}
