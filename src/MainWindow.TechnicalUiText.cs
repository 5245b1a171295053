/*
 * Translates fixed German interface strings and result-profile labels into English, French,
 * Spanish or Italian for the main window. Both methods read the language code from the Tag of the
 * item selected in LanguagePicker and treat a missing picker, selection or tag as German. Neither
 * method keeps state, so each call reflects the picker's current selection. Text that is not in a
 * method's table is returned unchanged.
 */
using Microsoft.Win32;
using System;
using System.Data.Odbc;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Unicode;
using System.Windows;
using System.Windows.Controls;


namespace BrimeNex;

public partial class MainWindow
{
    /// <summary>
    /// Looks up one known German caption or sentence and returns its version for the current
    /// language, or the input itself for German, any other code or an unlisted string.
    /// </summary>
    private string TechnicalUiText(string source)
    {
        // The null-conditional chain yields "de" when nothing is selected, the item is not a
        // ComboBoxItem or its Tag is null.
        var language = (LanguagePicker?.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "de";
        // Matching is exact and case-sensitive, and trailing spaces count: "Perfekt  " with "fr"
        // becomes "Parfait  ", but "Perfekt" without the two spaces comes back unchanged. Each arm
        // checks en, fr, es and it in turn and otherwise falls back to source.
        return source switch
        {
            "TECHNISCHE AUSGABE" => language == "en" ? "TECHNICAL OUTPUT" : language == "fr" ? "SORTIE TECHNIQUE" : language == "es" ? "SALIDA TÉCNICA" : language == "it" ? "OUTPUT TECNICO" : source,
            "ENGINE-DIAGNOSE" => language == "en" ? "ENGINE DIAGNOSTICS" : language == "fr" ? "DIAGNOSTIC MOTEUR" : language == "es" ? "DIAGNÓSTICO DEL MOTOR" : language == "it" ? "DIAGNOSTICA MOTORE" : source,
            " – TECHNISCHE LIBRARY-ANALYSE" => language == "en" ? " – TECHNICAL LIBRARY ANALYSIS" : language == "fr" ? " – ANALYSE TECHNIQUE DES BIBLIOTHÈQUES" : language == "es" ? " – ANÁLISIS TÉCNICO DE BIBLIOTECAS" : language == "it" ? " – ANALISI TECNICA DELLE LIBRERIE" : source,
        "Library für Library: echte Scores, Treffer, Patch-Auswahl und interne Diagnose des aktuellen Berechnungslaufs." => language == "en" ? "Library by library: actual scores, matches, patch selection and internal diagnostics for the current run." :
            language == "fr" ? "Bibliothèque par bibliothèque : scores réels, correspondances, choix des patchs et diagnostic du calcul actuel." :
            language == "es" ? "Biblioteca por biblioteca: puntuaciones reales, coincidencias, selección de parches y diagnóstico interno del cálculo actual." :
            language == "it" ? "Libreria per libreria: punteggi reali, corrispondenze, selezione patch e diagnostica interna del calcolo attuale." : source,
            "BESTER PATCH" => language == "en" ? "BEST PATCH" : language == "fr" ? "MEILLEUR PATCH" : language == "es" ? "MEJOR PARCHE" : language == "it" ? "PATCH MIGLIORE" : source,
            "Passende Patches  " => language == "en" ? "Matching patches  " : language == "fr" ? "Patchs correspondants  " : language == "es" ? "Parches compatibles  " : language == "it" ? "Patch compatibili  " : source,
            "Sehr gut  " => language == "en" ? "Very good  " : language == "fr" ? "Très bon  " : language == "es" ? "Muy bueno  " : language == "it" ? "Molto buono  " : source,
            "Perfekt  " => language == "en" ? "Perfect  " : language == "fr" ? "Parfait  " : language == "es" ? "Perfecto  " : language == "it" ? "Perfetto  " : source,
            "SEHR GUT GEEIGNET" => language == "en" ? "HIGHLY SUITABLE" : language == "fr" ? "TRÈS ADAPTÉ" : language == "es" ? "MUY ADECUADO" : language == "it" ? "MOLTO ADATTO" : source,
            "GUT GEEIGNET" => language == "en" ? "WELL SUITED" : language == "fr" ? "BIEN ADAPTÉ" : language == "es" ? "BIEN ADECUADO" : language == "it" ? "BEN ADATTO" : source,
            "PERFEKTE WAHL" => language == "en" ? "PERFECT CHOICE" : language == "fr" ? "CHOIX PARFAIT" : language == "es" ? "ELECCIÓN PERFECTA" : language == "it" ? "SCELTA PERFETTA" : source,
            "GEEIGNET" => language == "en" ? "SUITABLE" : language == "fr" ? "ADAPTÉ" : language == "es" ? "ADECUADO" : language == "it" ? "ADATTO" : source,
            "LibraryID " => language == "en" ? "Library ID " : language == "fr" ? "ID bibliothèque " : language == "es" ? "ID biblioteca " : language == "it" ? "ID libreria " : source,
            "ROHDATEN" => language == "en" ? "RAW DATA" : language == "fr" ? "DONNÉES BRUTES" : language == "es" ? "DATOS BRUTOS" : language == "it" ? "DATI GREZZI" : source,
            "Für diesen Lauf konnten keine Library-Diagnosekarten erzeugt werden." => language == "en" ? "No library diagnostic cards could be generated for this run." : language == "fr" ? "Aucune fiche de diagnostic de bibliothèque générée pour cette analyse." : language == "es" ? "No se pudieron generar tarjetas de diagnóstico de bibliotecas para este análisis." : language == "it" ? "Non è stato possibile generare schede diagnostiche delle librerie per questa analisi." : source,
            _ => source
        };
    }

    /// <summary>
    /// Translates a single profile label, such as a genre, size, tempo or density word, through
    /// parallel lookup tables.
    /// </summary>
    private string ResultProfileValue(string value)
    {
        var language = (LanguagePicker?.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "de";
        // German needs no lookup, and null, empty or whitespace-only input is returned as it was
        // given.
        if (language == "de" || string.IsNullOrWhiteSpace(value)) return value;

        // German keys with 26 entries; the position of each key must line up with the same
        // position in every row of translations.
        var source = new[]
        {
            "Historisch","Action","Drama","Fantasy","Mystery","Documentary","Emotional","Mittel","Intim","Groß",
            "Monumental","Fließend","Wuchtig","Treibend","Rhythmisch","Pulsierend","Statisch / Bedrohlich","Langsam",
            "Gemessen","Bewegt","Drängend","Moderat","Klar","Offen","Dicht","Extrem dicht"
        };
        // Rows are ordered English, French, Spanish, Italian, matching the index chosen below, and
        // each row holds 26 entries.
        var translations = new[]
        {
            new[] { "Historical","Action","Drama","Fantasy","Mystery","Documentary","Emotional","Medium","Intimate","Large","Monumental","Flowing","Powerful","Driving","Rhythmic","Pulsing","Static / Threatening","Slow","Measured","Moving","Urgent","Moderate","Clear","Open","Dense","Very dense" },
            new[] { "Historique","Action","Drame","Fantastique","Mystère","Documentaire","Émotionnel","Moyenne","Intime","Grande","Monumentale","Fluide","Puissant","Entraînant","Rythmique","Pulsant","Statique / Menaçant","Lent","Modéré","Animé","Pressant","Modéré","Clair","Ouvert","Dense","Très dense" },
            new[] { "Histórico","Acción","Drama","Fantasía","Misterio","Documental","Emocional","Media","Íntima","Grande","Monumental","Fluido","Contundente","Impulsor","Rítmico","Pulsante","Estático / Amenazante","Lento","Moderado","Rápido","Urgente","Moderado","Claro","Abierto","Denso","Muy denso" },
            new[] { "Storico","Azione","Dramma","Fantasy","Mistero","Documentario","Emotivo","Media","Intima","Grande","Monumentale","Fluido","Potente","Incalzante","Ritmico","Pulsante","Statico / Minaccioso","Lento","Moderato","Mosso","Incisivo","Moderato","Chiaro","Aperto","Denso","Molto denso" }
        };
        // Any code other than "de", "en", "fr" or "es" selects row 3, the Italian row.
        var index = language == "en" ? 0 : language == "fr" ? 1 : language == "es" ? 2 : 3;
        // The comparison ignores case, and the first matching key wins. For example, "statisch /
        // bedrohlich" with "es" matches i = 16, so row 2 gives "Estático / Amenazante", written
        // with the table's own casing.
        for (var i = 0; i < source.Length; i++)
            if (string.Equals(value, source[i], StringComparison.OrdinalIgnoreCase))
                return translations[index][i];
        // A label that matches no key is passed through unchanged, even when a language other than
        // German is selected.
        return value;
    }
}
