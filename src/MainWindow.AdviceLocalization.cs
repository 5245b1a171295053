/*
 * Builds user-facing orchestration advice in the language chosen in the language picker. It
 * translates the window's German profile selections, instrument names, role names and direction
 * labels into English, French, Spanish or Italian. Each localized builder first checks
 * AiAdviceLanguage and, for German, hands off to the matching German Build* method, so the text
 * composed here is only for the other four languages. AiAdvicePhrase is the one place where a
 * language code picks one of five supplied strings. The lookup helpers route known German keys
 * through it and pass unknown keys back unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BrimeNex;

public partial class MainWindow : Window
{
    /// <summary>
    /// Reads the Tag of the selected ComboBoxItem. It falls back to "de" when the picker is null,
    /// nothing is selected, the selection is not a ComboBoxItem, or its Tag is null. Later matches
    /// are exact and case-sensitive, so a tag such as "EN" ends up as German text.
    /// </summary>
    private string AiAdviceLanguage => (LanguagePicker?.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "de";

    /// <summary>
    /// The argument order is fixed as German, English, French, Spanish, Italian. Any other code,
    /// including "de" and unexpected tags, returns the German argument. All five arguments,
    /// interpolations included, are built before one is picked.
    /// </summary>
    private string AiAdvicePhrase(string de, string en, string fr, string es, string it) => AiAdviceLanguage switch
    {
        "en" => en,
        "fr" => fr,
        "es" => es,
        "it" => it,
        _ => de
    };

    /// <summary>
    /// Composes three fixed paragraphs and up to two conditional hints from the current profile
    /// fields and the plan. A call made after the user changes a selection reflects the new values.
    /// </summary>
    private string LocalizedMusicalConsultingText(Dictionary<string, List<OrchestrationPlanItem>> plan)
    {
        // German text comes entirely from the German builder, so the paragraphs below only matter
        // for the other four languages.
        if (AiAdviceLanguage == "de")
            return BuildMusicalConsultingText(plan);

        // Each selection goes through the profile lookup, so a value missing from its table
        // appears verbatim in German inside the translated sentence.
        var profile = AiAdviceProfileValue(_ausgewaehlteMusikrichtung);
        var mood = AiAdviceProfileValue(_ausgewaehlteWirkung);
        var size = AiAdviceProfileValue(_ausgewaehlteGroesse);
        var movement = AiAdviceProfileValue(_ausgewaehlteBewegung);
        var density = AiAdviceProfileValue(_ausgewaehlteDichte);
        // Counts patches across all groups, not the groups themselves: groups with 3 and 2 items
        // give 5. An empty plan gives 0, and that number is still printed as the count of roles.
        var totalPatches = plan.Values.Sum(x => x.Count);

        var interpretationParagraph = AiAdvicePhrase(
            "Ich als KI-ORCHESTRIERER…",
            $"For {profile}, with an {mood.ToLowerInvariant()} character, I would not play the entire CORTEX plan at once.",
            $"Pour {profile}, avec un caractère {mood}, je ne jouerais pas tout le plan CORTEX simultanément.",
            $"Para {profile}, con carácter {mood}, no utilizaría todo el plan CORTEX al mismo tiempo.",
            $"Per {profile}, con carattere {mood}, non userei tutto il piano CORTEX contemporaneamente.");

        // The French and Spanish sentences test the raw German values "Klar" and "Mittel" to get
        // the feminine forms "claire", "clara" and "media", which the shared lookup does not
        // return because it gives masculine forms. Any other value is lowercased instead.
        var approachParagraph = AiAdvicePhrase(
            "",
            $"With an ensemble size of {size}, movement {movement} and density {density}, I would establish the main roles clearly first, then introduce additional colors as the drama unfolds.",
            $"Avec un effectif {size}, un mouvement {movement} et une densité {(_ausgewaehlteDichte == "Klar" ? "claire" : density.ToLowerInvariant())}, je ferais d'abord entendre clairement les rôles principaux, puis j'ajouterais des couleurs au fil du récit.",
            $"Con una plantilla {(_ausgewaehlteGroesse == "Mittel" ? "media" : size.ToLowerInvariant())}, movimiento {movement.ToLowerInvariant()} y densidad {(_ausgewaehlteDichte == "Klar" ? "clara" : density.ToLowerInvariant())}, establecería primero las funciones principales y añadiría nuevos colores según evolucione la escena.",
            $"Con organico {size}, movimento {movement} e densità {density}, darei prima chiarezza ai ruoli principali, aggiungendo altri colori con lo sviluppo drammatico.");

        var patchesParagraph = AiAdvicePhrase(
            "",
            $"CORTEX has assigned concrete patches to {totalPatches} musical roles. Treat this selection as orchestral material, not as an instruction to play everything from bar one.",
            $"CORTEX a attribué des patches à {totalPatches} rôles musicaux. Considérez cette sélection comme du matériau orchestral, pas comme une consigne de tout jouer dès la première mesure.",
            $"CORTEX ha asignado patches a {totalPatches} funciones musicales. Considera esta selección como material orquestal, no como una orden de tocarlo todo desde el primer compás.",
            $"CORTEX ha assegnato patch concreti a {totalPatches} ruoli musicali. Considera questa selezione materiale orchestrale, non un invito a suonare tutto dalla prima battuta.");

        var paragraphs = new List<string> { interpretationParagraph, approachParagraph, patchesParagraph };

        // Tests the untranslated German selection with a case-insensitive substring, so
        // "Bedrohlich" and any other value containing "Bedroh" or "Düster" qualify. The field must
        // not be null, because Contains is called on it. This hint and the next one are
        // independent, so the result has three to five paragraphs.
        if (_ausgewaehlteWirkung.Contains("Bedroh", StringComparison.OrdinalIgnoreCase) ||
            _ausgewaehlteWirkung.Contains("Düster", StringComparison.OrdinalIgnoreCase))
        {
            paragraphs.Add(AiAdvicePhrase(
                "",
                "For a dark atmosphere, anchor the foundation in low registers and use brighter colors as contrast later. This leaves room for a stronger build.",
                "Pour une ambiance sombre, ancrez la base dans les registres graves et réservez les couleurs claires pour le contraste et la progression.",
                "Para una atmósfera oscura, apoya la base en registros graves y reserva los colores brillantes para crear contraste más adelante.",
                "Per un'atmosfera cupa, fonda la base sui registri gravi e usa i colori brillanti più avanti come contrasto."));
        }

        // "Wuchtig" matches through the substring "Wucht". The check uses the German field value,
        // not the translated movement.
        if (_ausgewaehlteBewegung.Contains("Wucht", StringComparison.OrdinalIgnoreCase))
        {
            paragraphs.Add(AiAdvicePhrase(
                "",
                "With powerful movement, large impacts should not be constant. Accents are stronger when there is space between them.",
                "Dans un mouvement puissant, les grands impacts ne doivent pas être permanents. Les accents gagnent en force avec de l'espace entre eux.",
                "En un movimiento contundente, los grandes impactos no deben ser constantes. Los acentos destacan más cuando hay espacio entre ellos.",
                "Con un movimento potente, i grandi impulsi non devono essere continui. Gli accenti sono più efficaci se distanziati."));
        }

        // Two line breaks put one empty line between paragraphs. No trailing separator is added.
        return string.Join(Environment.NewLine + Environment.NewLine, paragraphs);
    }

    /// <summary>
    /// Maps German profile labels for the current language. The German slot is the input itself, so
    /// in German, or for any label not listed, the value comes back unchanged. Matching is exact
    /// and case-sensitive.
    /// </summary>
    private string AiAdviceProfileValue(string value) => value switch
    {
        "Historisch" => AiAdvicePhrase(value, "Historical", "Historique", "Histórico", "Storico"),
        "Emotional" => AiAdvicePhrase(value, "Emotional", "Émotionnel", "Emocional", "Emotivo"),
        "Mittel" => AiAdvicePhrase(value, "Medium", "Moyen", "Medio", "Medio"),
        "Groß" => AiAdvicePhrase(value, "Large", "Grand", "Grande", "Grande"),
        "Wuchtig" => AiAdvicePhrase(value, "Powerful", "Puissant", "Contundente", "Potente"),
        "Moderat" => AiAdvicePhrase(value, "Moderate", "Modéré", "Moderado", "Moderato"),
        "Klar" => AiAdvicePhrase(value, "Clear", "Clair", "Claro", "Chiaro"),
        "Düster" => AiAdvicePhrase(value, "Dark", "Sombre", "Oscuro", "Cupo"),
        "Bedrohlich" => AiAdvicePhrase(value, "Threatening", "Menaçant", "Amenazante", "Minaccioso"),
        _ => value
    };

    /// <summary>
    /// Trims only for matching; German output and the fallback return the untrimmed input. For
    /// example, " Chor " becomes "Choir" in English, while " Harfe " stays " Harfe ".
    /// </summary>
    private string LocalizedAdviceInstrument(string instrument) => instrument.Trim() switch
    {
        "Streicher" => AiAdvicePhrase(instrument, "Strings", "Cordes", "Cuerdas", "Archi"),
        "Blechbläser" => AiAdvicePhrase(instrument, "Brass", "Cuivres", "Metales", "Ottoni"),
        "Holzbläser" => AiAdvicePhrase(instrument, "Woodwinds", "Bois", "Maderas", "Legni"),
        "Fagott" => AiAdvicePhrase(instrument, "Bassoon", "Basson", "Fagot", "Fagotto"),
        "Flöte" => AiAdvicePhrase(instrument, "Flute", "Flûte", "Flauta", "Flauto"),
        "Posaune" => AiAdvicePhrase(instrument, "Trombone", "Trombone", "Trombón", "Trombone"),
        "Chor" => AiAdvicePhrase(instrument, "Choir", "Choeur", "Coro", "Coro"),
        "Schlagwerk" => AiAdvicePhrase(instrument, "Percussion", "Percussions", "Percusión", "Percussioni"),
        _ => instrument
    };

    /// <summary>
    /// Produces a one-line reason for a chosen plan item: instrument, up to two articulations, a
    /// role-fit phrase and a recommendation phrase.
    /// </summary>
    private string LocalizedServiceReason(string group, OrchestrationPlanItem item)
    {
        if (AiAdviceLanguage == "de")
            return BuildServiceReason(group, item);

        var patch = item.Recommendation.Patch;
        // Uses the patch's first non-blank instrument entry, or the group name if there is none,
        // then localizes it.
        var instrument = LocalizedAdviceInstrument(patch.Instrumente.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x)) ?? group);
        // Keeps at most two non-blank articulations joined by " / ". For example, ["Legato", "",
        // "Spiccato", "Pizz"] gives "Legato / Spiccato", and an empty or all-blank list gives "".
        var art = string.Join(" / ", patch.Artikulationen.Where(x => !string.IsNullOrWhiteSpace(x)).Take(2));
        // RoleScore bands: 18 or more is excellent, from 10 up to below 18 is strong, and anything
        // lower is usable. For example, 12 reads as "strong role fit".
        var role = item.RoleScore >= 18
            ? AiAdvicePhrase("", "excellent role fit", "excellente adéquation au rôle", "excelente ajuste a la función", "ottima aderenza al ruolo")
            : item.RoleScore >= 10
                ? AiAdvicePhrase("", "strong role fit", "bonne adéquation au rôle", "buena adecuación a la función", "buona aderenza al ruolo")
                : AiAdvicePhrase("", "usable role fit", "adéquation acceptable", "adecuación aceptable", "aderenza sufficiente");
        // GetScoreRecommendation returns a German label. Two labels are mapped explicitly, and any
        // other label, including an unexpected one, reads as "a suitable choice".
        var recommendation = GetScoreRecommendation(item.Recommendation.Score.FinalScore) switch
        {
            "PERFEKTE WAHL" => AiAdvicePhrase("", "a perfect choice", "un choix parfait", "una elección perfecta", "una scelta perfetta"),
            "ERGÄNZUNG" => AiAdvicePhrase("", "a useful addition", "un complément utile", "un complemento útil", "un'aggiunta utile"),
            _ => AiAdvicePhrase("", "a suitable choice", "un choix adapté", "una elección adecuada", "una scelta adatta")
        };

        // The " · " separator is added only when articulations exist, so without them the line
        // reads like "Strings · strong role fit." with no dangling separator.
        var artPart = string.IsNullOrWhiteSpace(art) ? "" : " · " + art;
        var mood = AiAdviceProfileValue(_ausgewaehlteWirkung);
        var mov = AiAdviceProfileValue(_ausgewaehlteBewegung);
        // The profile is the translated mood and movement. Untranslated German values appear as
        // they are between "your" and "profile".
        return AiAdvicePhrase("", $"{instrument}{artPart} · {role}. For your {mood} / {mov} profile, CORTEX rates this patch as {recommendation}.",
            $"{instrument}{artPart} · {role}. Pour votre profil {mood} / {mov}, CORTEX considère ce patch comme {recommendation}.", $"{instrument}{artPart} · {role}. Para tu perfil {mood} / {mov}, CORTEX considera este patch {recommendation}.", $"{instrument}{artPart} · {role}. Per il profilo {mood} / {mov}, CORTEX valuta questa patch come {recommendation}.");
    }

    /// <summary>
    /// Explains why an alternative patch is offered, based on how far its score trails the chosen
    /// patch and whether it comes from the same library.
    /// </summary>
    private string LocalizedAlternativeReason(OrchestrationPlanItem selected, OrchestraPatchRecommendation alternative)
    {
        if (AiAdviceLanguage == "de")
            return BuildAlternativeReason(selected, alternative);

        // Positive when the chosen patch scores higher: 82 against 75 gives 7, which lands in the
        // "good alternative" band. A negative gap, where the alternative scores higher, falls into
        // the first band.
        var diff = selected.Recommendation.Score.FinalScore - alternative.Score.FinalScore;
        // Library names are compared case-insensitively, so names that differ only in letter case
        // count as the same library.
        var library = !string.Equals(selected.Recommendation.Patch.LibraryName, alternative.Patch.LibraryName, StringComparison.OrdinalIgnoreCase)
            ? AiAdvicePhrase("", "another library", "une autre bibliothèque", "otra biblioteca", "un'altra libreria")
            : AiAdvicePhrase("", "the same library", "la même bibliothèque", "la misma biblioteca", "la stessa libreria");

        // Bands by gap: 5 or less is nearly equivalent, above 5 up to 15 is good, and above 15 is
        // a backup. For example, a gap of exactly 15 still reads as "Good alternative".
        return diff switch
        {
            <= 5 => AiAdvicePhrase("", $"Nearly equivalent alternative from {library}; ideal for comparing timbres.",
                $"Alternative presque équivalente issue de {library} ; idéale pour comparer les timbres.", $"Alternativa casi equivalente de {library}; ideal para comparar timbres.", $"Alternativa quasi equivalente da {library}; ideale per confrontare i timbri."),
            <= 15 => AiAdvicePhrase("", $"Good alternative from {library}; slightly lower profile fit, but still musically viable.",
                $"Bonne alternative issue de {library} ; adéquation un peu moindre, mais musicalement valable.", $"Buena alternativa de {library}; algo menos adecuada al perfil, pero musicalmente válida.", $"Buona alternativa da {library}; aderenza leggermente inferiore, ma musicalmente valida."),
            _ => AiAdvicePhrase("", $"Backup option from {library}; useful if you want a different timbre.",
                $"Option de réserve issue de {library} ; utile pour explorer un autre timbre.", $"Opción de reserva de {library}; útil para probar otro timbre.", $"Opzione di riserva da {library}; utile per provare un timbro diverso.")
        };
    }

    /// <summary>
    /// Direction labels must match these German strings exactly. Any other label, including a
    /// differently cased one, gets the generic hint to keep the selection and adjust the balance.
    /// </summary>
    private string LocalizedDirectionAdvice(string direction)
    {
        if (AiAdviceLanguage == "de")
            return BuildDirectionAdvice(direction);

        return direction switch
        {
            "Dunkler" => AiAdvicePhrase("",
                "Focus on low strings, low brass and dark textures. Hold back the upper registers until they can provide contrast.",
                "Privilégiez les cordes et cuivres graves ainsi que les textures sombres. Réservez les aigus pour créer un contraste.",
                "Da prioridad a cuerdas y metales graves y texturas oscuras. Reserva los registros agudos para crear contraste.",
                "Dai priorità ad archi e ottoni gravi e texture scure. Riserva i registri acuti per il contrasto."),
            "Größer" => AiAdvicePhrase("",
                "Expand the orchestral range gradually rather than doubling every role: wider registers, brass support and additional percussion at the climax.",
                "Élargissez progressivement l'orchestre plutôt que de doubler chaque rôle : registres, cuivres et percussions au point culminant.",
                "Amplía la orquesta gradualmente sin duplicar cada función: más registros, apoyo de metales y percusión en el clímax.",
                "Espandi gradualmente l'orchestra senza raddoppiare ogni ruolo: più registri, ottoni e percussioni nel climax."),
            "Aggressiver" => AiAdvicePhrase("",
                "Use shorter articulations, sharper rhythmic accents and stronger impulses, while preserving clarity.",
                "Utilisez des articulations courtes, des accents rythmiques plus incisifs et davantage d'énergie, sans perdre la clarté.",
                "Utiliza articulaciones cortas, acentos rítmicos más duros y más energía sin perder claridad.",
                "Usa articolazioni brevi, accenti ritmici più decisi e più energia, mantenendo la chiarezza."),
            "Emotionaler" => AiAdvicePhrase("",
                "Make more room for long melodic lines, legato transitions and dynamic development; reduce rhythmic activity where needed.",
                "Laissez plus d'espace aux longues lignes, au legato et à l'évolution dynamique ; réduisez le rythme si nécessaire.",
                "Da más espacio a líneas largas, legato y desarrollo dinámico; reduce el ritmo cuando convenga.",
                "Lascia più spazio alle linee lunghe, al legato e allo sviluppo dinamico; riduci il ritmo dove serve."),
            "Reduzierter" => AiAdvicePhrase("",
                "Keep only the essential roles and remove secondary colors at first. This creates space for the theme, harmony and solo instruments.",
                "Conservez d'abord les rôles essentiels et retirez les couleurs secondaires. Vous gagnerez de l'espace pour le thème et l'harmonie.",
                "Mantén solo las funciones esenciales y retira los colores secundarios. Así habrá más espacio para el tema y la armonía.",
                "Mantieni solo i ruoli essenziali ed elimina inizialmente i colori secondari. Avrai più spazio per tema e armonia."),
            "Andere Klangfarbe" => AiAdvicePhrase("",
                "Keep the CORTEX roles but compare alternative libraries or patches with similar functions and different tonal character.",
                "Conservez les rôles CORTEX, mais comparez d'autres bibliothèques ou patches aux fonctions similaires et aux timbres différents.",
                "Mantén las funciones CORTEX, pero compara otras bibliotecas o patches con funciones similares y distinto timbre.",
                "Mantieni i ruoli CORTEX, ma confronta librerie o patch alternative con funzioni simili e timbri diversi."),
            _ => AiAdvicePhrase("",
                "Keep the CORTEX selection as a starting point and adjust the musical balance.",
                "Gardez la sélection CORTEX comme point de départ et ajustez l'équilibre musical.",
                "Mantén la selección CORTEX como base y ajusta el equilibrio musical.",
                "Mantieni la selezione CORTEX come base e modifica l'equilibrio musicale.")
        };
    }

    /// <summary>
    /// Maps German role labels for the current language. Labels not listed, and all labels when the
    /// language is German, come back unchanged. Matching is exact, so spacing or casing variants
    /// are not translated.
    /// </summary>
    private string AiAdviceRole(string role) => role switch
    {
        "Fundament" => AiAdvicePhrase(role, "Foundation", "Fondation", "Base", "Fondamento"),
        "Rhythmische Bewegung" => AiAdvicePhrase(role, "Rhythmic movement", "Mouvement rythmique", "Movimiento rítmico", "Movimento ritmico"),
        "Breites Layer" => AiAdvicePhrase(role, "Wide layer", "Couche large", "Capa amplia", "Strato ampio"),
        "Hauptakzente" => AiAdvicePhrase(role, "Main accents", "Accents principaux", "Acentos principales", "Accenti principali"),
        "Thematische Stütze" => AiAdvicePhrase(role, "Thematic support", "Soutien thématique", "Apoyo temático", "Sostegno tematico"),
        "Tiefe Verstärkung" => AiAdvicePhrase(role, "Low-register reinforcement", "Renfort dans le grave", "Refuerzo de graves", "Rinforzo dei bassi"),
        "Tiefe rhythmische Kontur" => AiAdvicePhrase(role, "Low rhythmic contour", "Contour rythmique grave", "Contorno rítmico grave", "Contorno ritmico grave"),
        "Mittlere Gegenstimme" => AiAdvicePhrase(role, "Middle countermelody", "Contre-chant médian", "Contramelodía media", "Contromelodia centrale"),
        "Höhenakzent" => AiAdvicePhrase(role, "High-register accent", "Accent aigu", "Acento agudo", "Accento acuto"),
        "Hauptimpulse" => AiAdvicePhrase(role, "Main impacts", "Impulsions principales", "Impulsos principales", "Impulsi principali"),
        "Rhythmischer Antrieb" => AiAdvicePhrase(role, "Rhythmic drive", "Impulsion rythmique", "Impulso rítmico", "Spinta ritmica"),
        "Zusatz-Layer" => AiAdvicePhrase(role, "Additional layer", "Couche supplémentaire", "Capa adicional", "Strato aggiuntivo"),
        "Epische Verstärkung" => AiAdvicePhrase(role, "Epic reinforcement", "Renfort épique", "Refuerzo épico", "Rinforzo epico"),
        _ => role
    };
}
