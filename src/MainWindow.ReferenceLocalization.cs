/*
 * Picks the descriptive text pair, a character line and a listening hint, to show for a
 * professional reference in the language chosen in the window's language picker. The method reads
 * the picker's selected item on each call and does not cache it. When the code is "de", or the
 * picker gives no usable value, it returns the reference's own Character and Learn values. For
 * "en", "fr", "es" or "it", it upper-cases the reference's composer and looks up a fixed
 * translated pair for that composer. Any other composer or language code falls back to the
 * reference's own text.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BrimeNex;

public partial class MainWindow
{
    /// <summary>
    /// Returns a (Character, Learn) tuple and never changes the reference. The result comes from
    /// one of two sources. The first is the reference's own fields, used for German, for unlisted
    /// language codes and for unknown composers. The second is a literal pair picked by composer
    /// name and language code. For example, with the picker's selected item tagged "it" and a
    /// composer stored in mixed case, the name is upper-cased and matches its upper-case label. The
    /// guarded arm for "it" then returns the Italian literals. The same composer under a "pt" tag
    /// reaches the unguarded arm and returns the stored text.
    /// </summary>
    private (string Character, string Learn) LocalizeProfessionalReference(ProfessionalReference reference)
    {
        // Each step here can yield null and falls through to "de". The picker may be null, as it
        // can be before the window's controls exist. Nothing may be selected. The selected item
        // may not be a ComboBoxItem, or its Tag may be null. The code comes from the Tag, not from
        // the displayed text. It is compared later as an exact, case-sensitive string, so a tag of
        // "EN" or " en" matches no translation arm and falls back to the stored text.
        string languageCode = (LanguagePicker?.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "de";
        // German returns before the composer is read. For "de", a reference whose Composer is null
        // still yields its Character and Learn values without an exception.
        if (languageCode == "de")
            return (reference.Character, reference.Learn);

        // Upper-casing with the invariant culture makes the lookup case-insensitive and keeps the
        // result the same whatever the current culture is. Accented letters are upper-cased too,
        // so the arm labels carry upper-case accented letters. The match is still exact after
        // that: extra spaces, different punctuation or a differently written name reach the
        // discard arm. When the language is not "de", Composer must not be null, because calling
        // ToUpperInvariant on null throws NullReferenceException.
        string composer = reference.Composer.ToUpperInvariant();
        // Arms are tried from top to bottom, and the first match wins. Each composer has four arms
        // guarded by the language code, followed by one unguarded arm for the same name. That
        // unguarded arm returns the stored text for any other code. The guarded arms have to come
        // before it: an unguarded constant arm placed first would match every language for that
        // name, and the compiler rejects later arms it makes unreachable. The final discard covers
        // composers with no arms here, and also the last composer's non-matching languages. Adding
        // a composer means adding its upper-case label with the same four guarded arms and a
        // fallback.
        return composer switch
        {
            "PATRICK DOYLE" when languageCode == "en" => (
                "Noble · Dramatic · Melodic",
                "Listen for expressive themes, rich string writing and how orchestral colors support historical drama without overwhelming the melody."),
            "PATRICK DOYLE" when languageCode == "fr" => (
                "Noble · Dramatique · Mélodique",
                "Écoutez les thèmes expressifs, la richesse des cordes et la manière dont les couleurs orchestrales soutiennent le drame historique sans couvrir la mélodie."),
            "PATRICK DOYLE" when languageCode == "es" => (
                "Noble · Dramático · Melódico",
                "Escucha los temas expresivos, la riqueza de las cuerdas y cómo los colores orquestales acompañan el drama histórico sin ocultar la melodía."),
            "PATRICK DOYLE" when languageCode == "it" => (
                "Nobile · Drammatico · Melodico",
                "Ascolta i temi espressivi, la ricchezza degli archi e come i colori orchestrali sostengono il dramma storico senza coprire la melodia."),
            "PATRICK DOYLE" => (reference.Character, reference.Learn),

            "JOHN DEBNEY" when languageCode == "en" => (
                "Epic · Powerful · Orchestral",
                "Notice how brass, percussion and expansive strings build monumental impact while maintaining a clear musical direction."),
            "JOHN DEBNEY" when languageCode == "fr" => (
                "Épique · Puissant · Orchestral",
                "Remarquez comment les cuivres, les percussions et les cordes amples créent un effet monumental tout en conservant une direction musicale claire."),
            "JOHN DEBNEY" when languageCode == "es" => (
                "Épico · Potente · Orquestal",
                "Observa cómo los metales, la percusión y las cuerdas amplias crean un impacto monumental sin perder una dirección musical clara."),
            "JOHN DEBNEY" when languageCode == "it" => (
                "Epico · Potente · Orchestrale",
                "Nota come ottoni, percussioni e archi ampi creano un impatto monumentale mantenendo una direzione musicale chiara."),
            "JOHN DEBNEY" => (reference.Character, reference.Learn),

            "HANS ZIMMER" when languageCode == "en" => (
                "Monumental · Heroic · Hybrid",
                "Listen for the long arc of tension: ostinatos and low layers build energy before brass and broad harmonies reveal the full scale."),
            "HANS ZIMMER" when languageCode == "fr" => (
                "Monumental · Héroïque · Hybride",
                "Écoutez la longue montée de tension : les ostinatos et les registres graves accumulent l’énergie avant que les cuivres et les harmonies amples ne déploient toute leur grandeur."),
            "HANS ZIMMER" when languageCode == "es" => (
                "Monumental · Heroico · Híbrido",
                "Escucha cómo los ostinatos y las capas graves acumulan energía antes de que los metales y las armonías amplias desplieguen toda su grandeza."),
            "HANS ZIMMER" when languageCode == "it" => (
                "Monumentale · Eroico · Ibrido",
                "Ascolta come gli ostinati e gli strati gravi accumulano energia prima che ottoni e ampie armonie rivelino tutta la grandezza orchestrale."),
            "HANS ZIMMER" => (reference.Character, reference.Learn),

            "JOHN POWELL" when languageCode == "en" => (
                "Orchestral · Agile · Heroic",
                "Listen for active strings, clearly shaped themes and precise orchestral counterpoint. Energy comes from movement across the orchestra, not just volume."),
            "JOHN POWELL" when languageCode == "fr" => (
                "Orchestral · Dynamique · Héroïque",
                "Écoutez les cordes animées, les thèmes clairement dessinés et les contre-mouvements orchestraux précis. L’énergie vient du mouvement de tout l’orchestre, pas seulement du volume."),
            "JOHN POWELL" when languageCode == "es" => (
                "Orquestal · Dinámico · Heroico",
                "Escucha las cuerdas activas, los temas definidos y los contrapuntos precisos. La energía surge del movimiento de toda la orquesta, no solo del volumen."),
            "JOHN POWELL" when languageCode == "it" => (
                "Orchestrale · Dinamico · Eroico",
                "Ascolta gli archi dinamici, i temi ben delineati e i contrappunti precisi. L’energia nasce dal movimento dell’intera orchestra, non solo dal volume."),
            "JOHN POWELL" => (reference.Character, reference.Learn),

            "STEVE JABLONSKY" when languageCode == "en" => (
                "Expansive · Mechanical · Cinematic",
                "Listen for simple, powerful motifs, broad harmonic textures and the combination of orchestral scale, percussion and electronic foundations."),
            "STEVE JABLONSKY" when languageCode == "fr" => (
                "Ample · Mécanique · Cinématographique",
                "Écoutez les motifs simples et puissants, les vastes nappes harmoniques et l’alliance de la grandeur orchestrale, des percussions et d’une base électronique."),
            "STEVE JABLONSKY" when languageCode == "es" => (
                "Amplio · Mecánico · Cinematográfico",
                "Escucha los motivos sencillos y potentes, las amplias texturas armónicas y la combinación de orquesta, percusión y bases electrónicas."),
            "STEVE JABLONSKY" when languageCode == "it" => (
                "Ampio · Meccanico · Cinematografico",
                "Ascolta i motivi semplici e incisivi, le ampie trame armoniche e la combinazione di orchestra, percussioni e basi elettroniche."),
            "STEVE JABLONSKY" => (reference.Character, reference.Learn),

            "ALEXANDRE DESPLAT" when languageCode == "en" => (
                "Controlled · Refined · Dramatic",
                "Notice how orchestral grandeur emerges from precise voice leading and gradually expanding instrumentation. The music can open up without losing its transparency."),
            "ALEXANDRE DESPLAT" when languageCode == "fr" => (
                "Maîtrisé · Raffiné · Dramatique",
                "Remarquez comment l’ampleur orchestrale naît d’une conduite des voix précise et d’une instrumentation qui s’enrichit progressivement. La musique peut s’ouvrir sans perdre sa transparence."),
            "ALEXANDRE DESPLAT" when languageCode == "es" => (
                "Controlado · Refinado · Dramático",
                "Observa cómo la grandeza orquestal surge de una conducción precisa de las voces y de una instrumentación que crece gradualmente. La música puede expandirse sin perder transparencia."),
            "ALEXANDRE DESPLAT" when languageCode == "it" => (
                "Controllato · Raffinato · Drammatico",
                "Nota come la grandezza orchestrale nasca da una conduzione precisa delle voci e da una strumentazione che cresce gradualmente. La musica può aprirsi senza perdere trasparenza."),
            "ALEXANDRE DESPLAT" => (reference.Character, reference.Learn),

            "JAMES HORNER" when languageCode == "en" => (
                "Emotional · Expansive · Uplifting",
                "Listen for long melodic arcs and how personal emotion gradually grows into orchestral grandeur. The crescendo remains rooted in melody, making it human rather than martial."),
            "JAMES HORNER" when languageCode == "fr" => (
                "Émotionnel · Ample · Élévateur",
                "Écoutez les longues phrases mélodiques et la façon dont l’émotion intime devient progressivement une ampleur orchestrale. La montée reste fondée sur la mélodie, humaine plutôt que martiale."),
            "JAMES HORNER" when languageCode == "es" => (
                "Emotivo · Amplio · Inspirador",
                "Escucha los largos arcos melódicos y cómo la emoción personal adquiere gradualmente grandeza orquestal. El crescendo nace de la melodía y resulta humano, no marcial."),
            "JAMES HORNER" when languageCode == "it" => (
                "Emotivo · Ampio · Solenne",
                "Ascolta le lunghe arcate melodiche e come l’emozione personale acquista gradualmente ampiezza orchestrale. La crescita resta legata alla melodia e suona umana, non marziale."),
            "JAMES HORNER" => (reference.Character, reference.Learn),

            "JOE HISAISHI" when languageCode == "en" => (
                "Lyrical · Dignified · Orchestral",
                "Listen for clear themes, transparent orchestration and the journey from a simple melodic statement to a wide emotional landscape. The sense of scale always remains connected to the melody."),
            "JOE HISAISHI" when languageCode == "fr" => (
                "Lyrique · Noble · Orchestral",
                "Écoutez les thèmes clairs, l’orchestration transparente et le passage d’une simple idée mélodique à une vaste émotion. L’ampleur reste toujours liée à la mélodie."),
            "JOE HISAISHI" when languageCode == "es" => (
                "Lírico · Noble · Orquestal",
                "Escucha los temas claros, la orquestación transparente y el paso de una idea melódica sencilla a una gran amplitud emocional. La grandeza siempre permanece ligada a la melodía."),
            "JOE HISAISHI" when languageCode == "it" => (
                "Lirico · Nobile · Orchestrale",
                "Ascolta i temi nitidi, l’orchestrazione trasparente e il percorso da una semplice idea melodica a una grande apertura emotiva. L’ampiezza resta sempre legata alla melodia."),
            "JOE HISAISHI" => (reference.Character, reference.Learn),

            "JAMES NEWTON HOWARD" when languageCode == "en" => (
                "Atmospheric · Psychological · Dark",
                "Listen for subtle string textures, delicate woodwinds and harmonic shifts that sustain uncertainty."),
            "JAMES NEWTON HOWARD" when languageCode == "fr" => (
                "Atmosphérique · Psychologique · Sombre",
                "Écoutez les textures de cordes discrètes, les bois délicats et les changements harmoniques qui entretiennent le doute."),
            "JAMES NEWTON HOWARD" when languageCode == "es" => (
                "Atmosférico · Psicológico · Oscuro",
                "Escucha las texturas sutiles de cuerda, las maderas delicadas y los cambios armónicos que mantienen la incertidumbre."),
            "JAMES NEWTON HOWARD" when languageCode == "it" => (
                "Atmosferico · Psicologico · Oscuro",
                "Ascolta le trame sottili degli archi, i legni delicati e i cambi armonici che mantengono il senso di incertezza."),
            "JAMES NEWTON HOWARD" => (reference.Character, reference.Learn),

            "THOMAS NEWMAN" when languageCode == "en" => (
                "Subtle · Textural · Intimate",
                "Notice how small motifs, unusual timbres and space create emotional depth without heavy orchestration."),
            "THOMAS NEWMAN" when languageCode == "fr" => (
                "Subtil · Texturé · Intimiste",
                "Remarquez comment de petits motifs, des timbres insolites et le silence créent de la profondeur émotionnelle."),
            "THOMAS NEWMAN" when languageCode == "es" => (
                "Sutil · Textural · Íntimo",
                "Observa cómo pequeños motivos, timbres inusuales y espacios crean profundidad emocional sin una orquestación densa."),
            "THOMAS NEWMAN" when languageCode == "it" => (
                "Sottile · Materico · Intimo",
                "Nota come piccoli motivi, timbri insoliti e spazi creino profondità emotiva senza un’orchestrazione pesante."),
            "THOMAS NEWMAN" => (reference.Character, reference.Learn),

            "JÓHANN JÓHANNSSON" when languageCode == "en" => (
                "Minimalist · Tense · Textural",
                "Listen for slowly changing textures, restrained motifs and the dramatic power of repetition."),
            "JÓHANN JÓHANNSSON" when languageCode == "fr" => (
                "Minimaliste · Tendu · Texturé",
                "Écoutez les textures qui évoluent lentement, les motifs retenus et la force dramatique de la répétition."),
            "JÓHANN JÓHANNSSON" when languageCode == "es" => (
                "Minimalista · Tenso · Textural",
                "Escucha las texturas que cambian lentamente, los motivos contenidos y la fuerza dramática de la repetición."),
            "JÓHANN JÓHANNSSON" when languageCode == "it" => (
                "Minimalista · Teso · Materico",
                "Ascolta le trame che cambiano lentamente, i motivi essenziali e la forza drammatica della ripetizione."),
            "JÓHANN JÓHANNSSON" => (reference.Character, reference.Learn),

            "HILDUR GUÐNADÓTTIR" when languageCode == "en" => (
                "Dark · Intimate · Experimental",
                "Notice how raw instrumental timbres, silence and gradual changes create psychological tension."),
            "HILDUR GUÐNADÓTTIR" when languageCode == "fr" => (
                "Sombre · Intime · Expérimental",
                "Observez comment les timbres bruts, le silence et les changements progressifs créent une tension psychologique."),
            "HILDUR GUÐNADÓTTIR" when languageCode == "es" => (
                "Oscuro · Íntimo · Experimental",
                "Observa cómo los timbres instrumentales crudos, el silencio y los cambios graduales crean tensión psicológica."),
            "HILDUR GUÐNADÓTTIR" when languageCode == "it" => (
                "Oscuro · Intimo · Sperimentale",
                "Nota come timbri strumentali grezzi, silenzio e cambiamenti graduali creino tensione psicologica."),
            "HILDUR GUÐNADÓTTIR" => (reference.Character, reference.Learn),

            "MAX RICHTER" when languageCode == "en" => (
                "Minimalist · Emotional · Reflective",
                "Listen for repeating patterns, restrained harmonies and the gradual growth of emotional intensity."),
            "MAX RICHTER" when languageCode == "fr" => (
                "Minimaliste · Émotionnel · Contemplatif",
                "Écoutez les motifs répétés, les harmonies sobres et la progression de l’intensité émotionnelle."),
            "MAX RICHTER" when languageCode == "es" => (
                "Minimalista · Emotivo · Reflexivo",
                "Escucha los patrones repetitivos, las armonías contenidas y el crecimiento gradual de la intensidad emocional."),
            "MAX RICHTER" when languageCode == "it" => (
                "Minimalista · Emotivo · Riflessivo",
                "Ascolta i motivi ripetuti, le armonie misurate e la crescita graduale dell’intensità emotiva."),
            "MAX RICHTER" => (reference.Character, reference.Learn),

            "GEORGE FENTON" when languageCode == "en" => (
                "Natural · Lyrical · Observational",
                "Listen for transparent orchestration and how instrumental colors support images without dominating them."),
            "GEORGE FENTON" when languageCode == "fr" => (
                "Naturel · Lyrique · Évocateur",
                "Écoutez l’orchestration transparente et la manière dont les couleurs instrumentales accompagnent les images."),
            "GEORGE FENTON" when languageCode == "es" => (
                "Natural · Lírico · Evocador",
                "Escucha la orquestación transparente y cómo los colores instrumentales acompañan las imágenes sin imponerse."),
            "GEORGE FENTON" when languageCode == "it" => (
                "Naturale · Lirico · Evocativo",
                "Ascolta l’orchestrazione trasparente e come i colori strumentali accompagnino le immagini senza dominarle."),
            "GEORGE FENTON" => (reference.Character, reference.Learn),

            "ALEX HEFFES" when languageCode == "en" => (
                "Cinematic · Warm · Expansive",
                "Notice the balance between intimate melodic ideas, orchestral color and a gradual dramatic build."),
            "ALEX HEFFES" when languageCode == "fr" => (
                "Cinématographique · Chaleureux · Ample",
                "Remarquez l’équilibre entre les mélodies intimes, les couleurs orchestrales et la progression dramatique."),
            "ALEX HEFFES" when languageCode == "es" => (
                "Cinematográfico · Cálido · Amplio",
                "Observa el equilibrio entre melodías íntimas, colores orquestales y un desarrollo dramático gradual."),
            "ALEX HEFFES" when languageCode == "it" => (
                "Cinematografico · Caldo · Ampio",
                "Nota l’equilibrio tra melodie intime, colori orchestrali e una crescita drammatica graduale."),
            "ALEX HEFFES" => (reference.Character, reference.Learn),

            "STEVEN PRICE" when languageCode == "en" => (
                "Rhythmic · Immersive · Modern",
                "Listen for the interplay of orchestral layers, electronic textures and carefully controlled momentum."),
            "STEVEN PRICE" when languageCode == "fr" => (
                "Rythmique · Immersif · Moderne",
                "Écoutez le dialogue entre les couches orchestrales, les textures électroniques et l’élan maîtrisé."),
            "STEVEN PRICE" when languageCode == "es" => (
                "Rítmico · Inmersivo · Moderno",
                "Escucha la interacción entre capas orquestales, texturas electrónicas y un impulso cuidadosamente controlado."),
            "STEVEN PRICE" when languageCode == "it" => (
                "Ritmico · Immersivo · Moderno",
                "Ascolta l’interazione tra strati orchestrali, trame elettroniche e un impulso attentamente controllato."),
            "STEVEN PRICE" => (reference.Character, reference.Learn),

            "HOWARD SHORE" when languageCode == "en" => (
                "Mythic · Thematic · Orchestral",
                "Notice how recurring themes, instrumental families and harmonic color establish a coherent musical world."),
            "HOWARD SHORE" when languageCode == "fr" => (
                "Mythique · Thématique · Orchestral",
                "Observez comment les thèmes récurrents, les familles instrumentales et l’harmonie créent un univers cohérent."),
            "HOWARD SHORE" when languageCode == "es" => (
                "Mítico · Temático · Orquestal",
                "Observa cómo los temas recurrentes, las familias instrumentales y el color armónico crean un mundo coherente."),
            "HOWARD SHORE" when languageCode == "it" => (
                "Mitico · Tematico · Orchestrale",
                "Nota come temi ricorrenti, famiglie strumentali e colori armonici creino un mondo musicale coerente."),
            "HOWARD SHORE" => (reference.Character, reference.Learn),

            "JOHN WILLIAMS" when languageCode == "en" => (
                "Symphonic · Thematic · Adventurous",
                "Listen for memorable themes, precise orchestral roles and the dramatic contrast between instrumental groups."),
            "JOHN WILLIAMS" when languageCode == "fr" => (
                "Symphonique · Thématique · Aventureux",
                "Écoutez les thèmes marquants, les rôles orchestraux précis et les contrastes entre groupes instrumentaux."),
            "JOHN WILLIAMS" when languageCode == "es" => (
                "Sinfónico · Temático · Aventurero",
                "Escucha los temas memorables, las funciones orquestales precisas y el contraste entre grupos instrumentales."),
            "JOHN WILLIAMS" when languageCode == "it" => (
                "Sinfonico · Tematico · Avventuroso",
                "Ascolta i temi memorabili, i ruoli orchestrali precisi e i contrasti tra i gruppi strumentali."),
            "JOHN WILLIAMS" => (reference.Character, reference.Learn),

            "DANNY ELFMAN" when languageCode == "en" => (
                "Fantastic · Playful · Dark",
                "Notice the contrast between whimsical motifs, unusual orchestral colors and darker harmonic turns."),
            "DANNY ELFMAN" when languageCode == "fr" => (
                "Fantastique · Ludique · Sombre",
                "Observez le contraste entre les motifs fantaisistes, les timbres insolites et les harmonies plus sombres."),
            "DANNY ELFMAN" when languageCode == "es" => (
                "Fantástico · Lúdico · Oscuro",
                "Observa el contraste entre motivos imaginativos, colores orquestales inusuales y giros armónicos oscuros."),
            "DANNY ELFMAN" when languageCode == "it" => (
                "Fantastico · Giocoso · Oscuro",
                "Nota il contrasto tra motivi fantasiosi, colori orchestrali insoliti e svolte armoniche più cupe."),
            "DANNY ELFMAN" => (reference.Character, reference.Learn),

            "LORNE BALFE" when languageCode == "en" => (
                "Modern · Driving · Rhythmic",
                "Listen for clear pulses, short string figures and tightly interlocking percussion layers."),
            "LORNE BALFE" when languageCode == "fr" => (
                "Moderne · Puissant · Rythmique",
                "Écoutez les pulsations nettes, les courtes figures de cordes et les percussions étroitement liées."),
            "LORNE BALFE" when languageCode == "es" => (
                "Moderno · Enérgico · Rítmico",
                "Escucha los pulsos claros, las figuras breves de cuerda y las capas de percusión entrelazadas."),
            "LORNE BALFE" when languageCode == "it" => (
                "Moderno · Energico · Ritmico",
                "Ascolta il pulsare netto, le brevi figure degli archi e gli strati di percussioni intrecciati."),
            "LORNE BALFE" => (reference.Character, reference.Learn),

            "TOM HOLKENBORG" when languageCode == "en" => (
                "Aggressive · Hybrid · Powerful",
                "Listen for heavy percussion, low brass, distortion and the fusion of acoustic and electronic layers."),
            "TOM HOLKENBORG" when languageCode == "fr" => (
                "Agressif · Hybride · Puissant",
                "Écoutez les percussions massives, les cuivres graves, la distorsion et la fusion de l’acoustique et de l’électronique."),
            "TOM HOLKENBORG" when languageCode == "es" => (
                "Agresivo · Híbrido · Potente",
                "Escucha la percusión intensa, los metales graves, la distorsión y la fusión de capas acústicas y electrónicas."),
            "TOM HOLKENBORG" when languageCode == "it" => (
                "Aggressivo · Ibrido · Potente",
                "Ascolta le percussioni potenti, gli ottoni gravi, la distorsione e la fusione di strati acustici ed elettronici."),
            "TOM HOLKENBORG" => (reference.Character, reference.Learn),

            "TRENT REZNOR & ATTICUS ROSS" when languageCode == "en" => (
                "Electronic · Unsettling · Minimal",
                "Notice how repetitive electronic patterns, noise and silence shape suspense and atmosphere."),
            "TRENT REZNOR & ATTICUS ROSS" when languageCode == "fr" => (
                "Électronique · Inquiétant · Minimal",
                "Observez comment les motifs électroniques répétés, le bruit et le silence façonnent le suspense."),
            "TRENT REZNOR & ATTICUS ROSS" when languageCode == "es" => (
                "Electrónico · Inquietante · Minimalista",
                "Observa cómo los patrones electrónicos repetidos, el ruido y el silencio crean suspense."),
            "TRENT REZNOR & ATTICUS ROSS" when languageCode == "it" => (
                "Elettronico · Inquietante · Minimale",
                "Nota come motivi elettronici ripetuti, rumore e silenzio creino suspense e atmosfera."),
            _ => (reference.Character, reference.Learn)
        };
    }
}
