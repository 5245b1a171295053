/*
 * Translates the fixed German labels of the technical output and engine dashboard view into
 * English, French, Spanish or Italian. Each call reads the current language from the language
 * picker. It then looks the German text up in a two-level switch, first on the exact source string
 * and then on the language code. Any text or language it does not know comes back unchanged, so
 * German is the fallback and callers can pass every label through without checking first. Nothing
 * is cached, so a change of the picker only affects later calls, not text already shown.
 */
namespace BrimeNex
{
    using System.Data.Odbc;
    using System.Security.Cryptography;
    using System.Text.Json;
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.Win32;

    public partial class MainWindow : Window
    {
        /// <summary>
        /// Returns the translation of source for the selected language. Keys match by exact,
        /// case-sensitive string equality, so punctuation and trailing spaces are part of the key.
        /// For example, "Sehr gut" and "Sehr gut: " are separate entries, and "Sehr gut " with one
        /// trailing space matches neither and comes back as is. A null source matches no constant
        /// pattern and falls through to the final discard arm, which returns null. Adding a
        /// language means adding an arm to every inner switch. If an arm is left out, that label
        /// shows in German for that language.
        /// </summary>
        private string TechnicalOutputUiText(string source)
        {
            // The language code comes from the Tag of the selected ComboBoxItem. The chain yields
            // null, and "de" is used, if the picker does not exist yet, nothing is selected, the
            // selection is not a ComboBoxItem, or its Tag is null. The code is compared as is, so
            // a Tag of "EN" matches no arm and gives German text. "de" has no arm of its own; it
            // reaches the discard in each inner switch, which returns source.
            string language = (LanguagePicker?.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "de";
            // The outer switch picks the entry by its German text and the inner switch picks the
            // language. Each inner discard returns source. For example, source "Perfekt: " with
            // Tag "fr" matches the "Perfekt: " arm and then "fr", giving "Parfaits : ". The same
            // source with Tag "de" returns "Perfekt: " unchanged. "Library" maps to "Library" for
            // "en" because the German and English text are the same; the entry still supplies the
            // French, Spanish and Italian forms.
            return source switch
            {
                "TECHNISCHE AUSGABE / ENGINE-DASHBOARD" => language switch
                {
                    "en" => "TECHNICAL OUTPUT / ENGINE DASHBOARD",
                    "fr" => "SORTIE TECHNIQUE / TABLEAU DE BORD",
                    "es" => "SALIDA TÉCNICA / PANEL DEL MOTOR",
                    "it" => "OUTPUT TECNICO / DASHBOARD MOTORE",
                    _ => source
                },
                "Vollständige Engine-Daten – strukturiert für Diagnose, Vergleich und Entwicklung." => language switch
                {
                    "en" => "Complete engine data – structured for diagnostics, comparison and development.",
                    "fr" => "Données complètes du moteur – structurées pour le diagnostic, la comparaison et le développement.",
                    "es" => "Datos completos del motor, organizados para diagnóstico, comparación y desarrollo.",
                    "it" => "Dati completi del motore, organizzati per diagnosi, confronto e sviluppo.",
                    _ => source
                },
                "Die technischen Rohdaten bleiben vollständig erhalten. Diese Ansicht stellt sie lediglich in klaren Diagnoseblöcken dar." => language switch
                {
                    "en" => "All technical raw data is preserved. This view simply organizes it into clear diagnostic sections.",
                    "fr" => "Toutes les données techniques brutes sont conservées. Cette vue les organise en sections de diagnostic claires.",
                    "es" => "Se conservan todos los datos técnicos originales. Esta vista solo los organiza en secciones de diagnóstico.",
                    "it" => "Tutti i dati tecnici grezzi vengono conservati. Questa vista li organizza in sezioni diagnostiche chiare.",
                    _ => source
                },
                "● VOLLSTÄNDIG" => language switch
                {
                    "en" => "● COMPLETE",
                    "fr" => "● COMPLET",
                    "es" => "● COMPLETO",
                    "it" => "● COMPLETO",
                    _ => source
                },
                "AKTUELLES PROFIL" => language switch
                {
                    "en" => "CURRENT PROFILE",
                    "fr" => "PROFIL ACTUEL",
                    "es" => "PERFIL ACTUAL",
                    "it" => "PROFILO ATTUALE",
                    _ => source
                },
                "KLANGREFERENZ" => language switch
                {
                    "en" => "SOUND REFERENCE",
                    "fr" => "RÉFÉRENCE SONORE",
                    "es" => "REFERENCIA SONORA",
                    "it" => "RIFERIMENTO SONORO",
                    _ => source
                },
                "Eigener Weg" => language switch
                {
                    "en" => "Own path",
                    "fr" => "Voie personnelle",
                    "es" => "Camino propio",
                    "it" => "Percorso personale",
                    _ => source
                },
                "Bester Patch" => language switch
                {
                    "en" => "Best patch",
                    "fr" => "Meilleur patch",
                    "es" => "Mejor parche",
                    "it" => "Patch migliore",
                    _ => source
                },
                "Ø Patch-Score" => language switch
                {
                    "en" => "AVG. PATCH SCORE",
                    "fr" => "SCORE MOYEN DES PATCHS",
                    "es" => "PUNTUACIÓN MEDIA DE PARCHES",
                    "it" => "PUNTEGGIO MEDIO PATCH",
                    _ => source
                },
                "Passende Patches" => language switch
                {
                    "en" => "Matching patches",
                    "fr" => "Patchs correspondants",
                    "es" => "Parches compatibles",
                    "it" => "Patch compatibili",
                    _ => source
                },
                "Sehr gut" => language switch
                {
                    "en" => "Very good",
                    "fr" => "Très bon",
                    "es" => "Muy bueno",
                    "it" => "Molto buono",
                    _ => source
                },
                "Perfekt" => language switch
                {
                    "en" => "Perfect",
                    "fr" => "Parfait",
                    "es" => "Perfecto",
                    "it" => "Perfetto",
                    _ => source
                },
                "TOP LIBRARIES / TECHNISCHE BEWERTUNG" => language switch
                {
                    "en" => "TOP LIBRARIES / TECHNICAL ASSESSMENT",
                    "fr" => "MEILLEURES BIBLIOTHÈQUES / ÉVALUATION TECHNIQUE",
                    "es" => "BIBLIOTECAS PRINCIPALES / EVALUACIÓN TÉCNICA",
                    "it" => "LIBRERIE PRINCIPALI / VALUTAZIONE TECNICA",
                    _ => source
                },
                "Keine strukturierten Library-Einträge erkannt." => language switch
                {
                    "en" => "No structured library entries found.",
                    "fr" => "Aucune entrée de bibliothèque structurée trouvée.",
                    "es" => "No se encontraron entradas estructuradas de bibliotecas.",
                    "it" => "Nessuna voce strutturata di libreria trovata.",
                    _ => source
                },
                "Empfehlung: " => language switch
                {
                    "en" => "Recommendation: ",
                    "fr" => "Recommandation : ",
                    "es" => "Recomendación: ",
                    "it" => "Consiglio: ",
                    _ => source
                },
                "Library" => language switch
                {
                    "en" => "Library",
                    "fr" => "Bibliothèque",
                    "es" => "Biblioteca",
                    "it" => "Libreria",
                    _ => source
                },
                "Ø Patch" => language switch
                {
                    "en" => "Avg. patch",
                    "fr" => "Patch moyen",
                    "es" => "Parche medio",
                    "it" => "Patch medio",
                    _ => source
                },
                "Passend: " => language switch
                {
                    "en" => "Matching: ",
                    "fr" => "Correspondants : ",
                    "es" => "Compatibles: ",
                    "it" => "Compatibili: ",
                    _ => source
                },
                "Sehr gut: " => language switch
                {
                    "en" => "Very good: ",
                    "fr" => "Très bons : ",
                    "es" => "Muy buenos: ",
                    "it" => "Molto buoni: ",
                    _ => source
                },
                "Perfekt: " => language switch
                {
                    "en" => "Perfect: ",
                    "fr" => "Parfaits : ",
                    "es" => "Perfectos: ",
                    "it" => "Perfetti: ",
                    _ => source
                },
                "VOLLSTÄNDIGE ORIGINALAUSGABE EINBLENDEN" => language switch
                {
                    "en" => "SHOW COMPLETE ORIGINAL OUTPUT",
                    "fr" => "AFFICHER LA SORTIE ORIGINALE COMPLÈTE",
                    "es" => "MOSTRAR SALIDA ORIGINAL COMPLETA",
                    "it" => "MOSTRA OUTPUT ORIGINALE COMPLETO",
                    _ => source
                },
                _ => source
            };
        }
    }
}
