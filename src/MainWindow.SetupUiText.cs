/*
 * Turns German setup-screen texts into the language chosen in the main window's language picker,
 * for the library-source selection and full-scan screens. The German string itself is the lookup
 * key, and it is also the fallback. The picker is read on every call, so a changed selection only
 * affects texts fetched after the change. Four tables cover English, French, Spanish and Italian.
 * Any other picker value, including "de", returns the German input as it is.
 */
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace BrimeNex;

public partial class MainWindow
{
    /// <summary>
    /// Returns the display text for the German source text passed in as de. Callers pass the
    /// literal German wording, not an id, so the argument must match a key below exactly to be
    /// translated. Text with no entry comes back unchanged in German. There is no error for it,
    /// which means a key that is missing or misspelled only shows up on screen as untranslated
    /// German.
    /// </summary>
    private string SetupUi(string de)
    {
        // Reads the language code from the Tag of the selected ComboBoxItem. The null-conditional
        // chain falls back to "de" in several cases: the picker field is null, nothing is
        // selected, the selected item is not a ComboBoxItem, or its Tag is null. Tag is converted
        // with ToString, so a non-string Tag works as long as its text is one of the codes below.
        // Example: a Tag of "fr" picks the French table, while a Tag of "FR" matches no case and
        // yields the German text.
        var lang = (LanguagePicker?.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "de";
        // The nested switches compare strings with ordinary case-sensitive equality. Every
        // character of a key must match, including the "…" ellipsis, the "·" middle dot, doubled
        // backslashes and leading or trailing spaces. Fragments such as " Patches aus " keep their
        // surrounding spaces so that callers can join them with numbers. For example, with English
        // selected, "Fertig: " gives "Complete: " and " Patches aus " gives " patches from ". To
        // add a string, put it in all four language tables, or that language will show the German
        // text.
        return lang switch
        {
            "en" => de switch
            {
                "VORHANDENE LAUFWERKE" => "AVAILABLE DRIVES",
                "Noch keine Library-Quelle ausgewählt." => "No library source selected yet.",
                "Dieser Ordner ist nicht erreichbar: " => "This folder is not accessible: ",
                "Library-Quelle" => "Library source",
                "LIBRARY-ORDNER HINZUFÜGEN …" => "ADD LIBRARY FOLDER …",
                "Library-Quellen auswählen" => "Select library sources",
                "PFAD HINZUFÜGEN" => "ADD PATH",
                "Zum Beispiel D:\\Libraries oder \\\\NAS\\Samples" => "For example D:\\Libraries or \\\\NAS\\Samples",
                "AUSGEWÄHLTE QUELLEN" => "SELECTED SOURCES",
                "ERNEUT VOLLSTÄNDIG EINLESEN" => "RUN FULL SCAN AGAIN",
                "Entfernen" => "Remove",
                "Bereit für den vollständigen Neuabruf." => "Ready for a full scan.",
                "ALLES NEU EINLESEN" => "SCAN ALL LIBRARIES",
                "ABBRECHEN" => "CANCEL",
                "SCANBERICHT ÖFFNEN" => "OPEN SCAN REPORT",
                "WEITER ZUR MUSIKAUSWAHL" => "CONTINUE TO MUSIC SELECTION",
                "Scan wird abgebrochen …" => "Cancelling scan …",
                "Scanbericht" => "Scan report",
                "Bitte mindestens ein Laufwerk oder einen Library-Ordner auswählen." => "Please select at least one drive or library folder.",
                "Vollständiger Neuabruf startet …" => "Starting full scan …",
                "Ordner ·" => "folders ·",
                "Dateien geprüft ·" => "files checked ·",
                "Patches gefunden ·" => "patches found ·",
                "zugeordnet ·" => "matched ·",
                "ohne eindeutige Zuordnung ·" => "unmatched ·",
                "Bereiche übersprungen · Laufzeit" => "areas skipped · Elapsed",
                "Fertig: " => "Complete: ",
                " Patches aus " => " patches from ",
                " Libraries sind in der Analyse verfügbar." => " libraries are available for analysis.",
                "Bitte den Scanbericht prüfen: " => "Please review the scan report: ",
                " unbekannte Patches, " => " unknown patches, ",
                " mehrdeutige Treffer, " => " ambiguous matches, ",
                " übersprungene Bereiche." => " skipped areas.",
                "Der neue Bestand wurde geprüft und aktiviert." => "The new inventory has been checked and activated.",
                "Abgebrochen. Es wurde kein neuer Analysebestand aktiviert." => "Cancelled. No new inventory was activated.",
                "Der Neuabruf konnte nicht abgeschlossen werden. Es wurde kein neuer Analysebestand aktiviert." => "The scan could not be completed. No new inventory was activated.",
                "ZERO-TEST · LIBRARIES KOMPLETT NEU EINLESEN" => "ZERO TEST · RESCAN ALL LIBRARIES",
                "DEINE LIBRARIES EINRICHTEN" => "SET UP YOUR LIBRARIES",
                "Wähle alle Laufwerke und Ordner aus, auf denen deine Libraries liegen. Externe Platten und erreichbare Netzwerkordner können dazugehören. Unterordner werden mit eingelesen; überlappende Quellen werden nur einmal durchsucht." => "Select the drives and folders containing your libraries. External drives and accessible network folders are supported. Subfolders are included; overlapping sources are scanned only once.",
                "Dieser Test hat einen eigenen Bestand und eigene Einstellungen. Deine bisherige Datenbank, Libraries und Lizenz bleiben erhalten." => "This test uses separate inventory and settings. Your existing database, libraries and license remain unchanged.",
                "Der Scan erkennt Kontakt-Patches (.nki, .nksn, .nkm, .nkb). Sample-Audiodateien werden nicht importiert. Bekannte Patches werden dem Referenzkatalog zugeordnet; unbekannte oder mehrdeutige Patches erscheinen im Bericht und erhalten keine erfundenen Analyseattribute." => "The scan detects Kontakt patches (.nki, .nksn, .nkm, .nkb). Audio samples are not imported. Known patches are matched to the reference catalog; unknown or ambiguous patches appear in the report without invented analysis attributes.",
                _ => de,
            },
            "fr" => de switch
            {
                "VORHANDENE LAUFWERKE" => "DISQUES DISPONIBLES",
                "Noch keine Library-Quelle ausgewählt." => "Aucune source de bibliothèque sélectionnée.",
                "Dieser Ordner ist nicht erreichbar: " => "Ce dossier est inaccessible : ",
                "Library-Quelle" => "Source de bibliothèque",
                "LIBRARY-ORDNER HINZUFÜGEN …" => "AJOUTER UN DOSSIER …",
                "Library-Quellen auswählen" => "Choisir les sources des bibliothèques",
                "PFAD HINZUFÜGEN" => "AJOUTER UN CHEMIN",
                "Zum Beispiel D:\\Libraries oder \\\\NAS\\Samples" => "Par exemple D:\\Libraries ou \\\\NAS\\Samples",
                "AUSGEWÄHLTE QUELLEN" => "SOURCES SÉLECTIONNÉES",
                "ERNEUT VOLLSTÄNDIG EINLESEN" => "RELANCER L’ANALYSE COMPLÈTE",
                "Entfernen" => "Supprimer",
                "Bereit für den vollständigen Neuabruf." => "Prêt pour une analyse complète.",
                "ALLES NEU EINLESEN" => "ANALYSER TOUT",
                "ABBRECHEN" => "ANNULER",
                "SCANBERICHT ÖFFNEN" => "OUVRIR LE RAPPORT",
                "WEITER ZUR MUSIKAUSWAHL" => "PASSER AU CHOIX MUSICAL",
                "Scan wird abgebrochen …" => "Annulation de l’analyse …",
                "Scanbericht" => "Rapport d’analyse",
                "Bitte mindestens ein Laufwerk oder einen Library-Ordner auswählen." => "Sélectionnez au moins un disque ou dossier de bibliothèque.",
                "Vollständiger Neuabruf startet …" => "Démarrage de l’analyse complète …",
                "Ordner ·" => "dossiers ·",
                "Dateien geprüft ·" => "fichiers vérifiés ·",
                "Patches gefunden ·" => "patches trouvés ·",
                "zugeordnet ·" => "associés ·",
                "ohne eindeutige Zuordnung ·" => "sans correspondance claire ·",
                "Bereiche übersprungen · Laufzeit" => "zones ignorées · Durée",
                "Fertig: " => "Terminé : ",
                " Patches aus " => " patches de ",
                " Libraries sind in der Analyse verfügbar." => " bibliothèques sont disponibles pour l’analyse.",
                "Bitte den Scanbericht prüfen: " => "Veuillez consulter le rapport : ",
                " unbekannte Patches, " => " patches inconnus, ",
                " mehrdeutige Treffer, " => " correspondances ambiguës, ",
                " übersprungene Bereiche." => " zones ignorées.",
                "Der neue Bestand wurde geprüft und aktiviert." => "Le nouvel inventaire a été vérifié et activé.",
                "Abgebrochen. Es wurde kein neuer Analysebestand aktiviert." => "Annulé. Aucun nouvel inventaire n’a été activé.",
                "Der Neuabruf konnte nicht abgeschlossen werden. Es wurde kein neuer Analysebestand aktiviert." => "L’analyse n’a pas pu être terminée. Aucun nouvel inventaire n’a été activé.",
                "ZERO-TEST · LIBRARIES KOMPLETT NEU EINLESEN" => "TEST ZÉRO · RÉANALYSER LES BIBLIOTHÈQUES",
                "DEINE LIBRARIES EINRICHTEN" => "CONFIGURER VOS BIBLIOTHÈQUES",
                "Wähle alle Laufwerke und Ordner aus, auf denen deine Libraries liegen. Externe Platten und erreichbare Netzwerkordner können dazugehören. Unterordner werden mit eingelesen; überlappende Quellen werden nur einmal durchsucht." => "Sélectionnez les disques et dossiers contenant vos bibliothèques. Les disques externes et dossiers réseau accessibles sont pris en charge. Les sous-dossiers sont inclus ; les sources qui se chevauchent ne sont analysées qu’une fois.",
                "Dieser Test hat einen eigenen Bestand und eigene Einstellungen. Deine bisherige Datenbank, Libraries und Lizenz bleiben erhalten." => "Ce test utilise un inventaire et des paramètres distincts. Votre base de données, vos bibliothèques et votre licence restent inchangées.",
                "Der Scan erkennt Kontakt-Patches (.nki, .nksn, .nkm, .nkb). Sample-Audiodateien werden nicht importiert. Bekannte Patches werden dem Referenzkatalog zugeordnet; unbekannte oder mehrdeutige Patches erscheinen im Bericht und erhalten keine erfundenen Analyseattribute." => "L’analyse détecte les patches Kontakt (.nki, .nksn, .nkm, .nkb). Les échantillons audio ne sont pas importés. Les patches connus sont associés au catalogue de référence ; les autres figurent dans le rapport sans attributs inventés.",
                _ => de,
            },
            "es" => de switch
            {
                "VORHANDENE LAUFWERKE" => "UNIDADES DISPONIBLES",
                "Noch keine Library-Quelle ausgewählt." => "Todavía no se ha seleccionado ninguna ubicación.",
                "Dieser Ordner ist nicht erreichbar: " => "No se puede acceder a esta carpeta: ",
                "Library-Quelle" => "Ubicación de biblioteca",
                "LIBRARY-ORDNER HINZUFÜGEN …" => "AÑADIR CARPETA …",
                "Library-Quellen auswählen" => "Seleccionar ubicaciones de bibliotecas",
                "PFAD HINZUFÜGEN" => "AÑADIR RUTA",
                "Zum Beispiel D:\\Libraries oder \\\\NAS\\Samples" => "Por ejemplo D:\\Libraries o \\\\NAS\\Samples",
                "AUSGEWÄHLTE QUELLEN" => "UBICACIONES SELECCIONADAS",
                "ERNEUT VOLLSTÄNDIG EINLESEN" => "REPETIR ANÁLISIS COMPLETO",
                "Entfernen" => "Quitar",
                "Bereit für den vollständigen Neuabruf." => "Listo para el análisis completo.",
                "ALLES NEU EINLESEN" => "EXPLORAR TODO",
                "ABBRECHEN" => "CANCELAR",
                "SCANBERICHT ÖFFNEN" => "ABRIR INFORME",
                "WEITER ZUR MUSIKAUSWAHL" => "CONTINUAR A LA SELECCIÓN MUSICAL",
                "Scan wird abgebrochen …" => "Cancelando análisis …",
                "Scanbericht" => "Informe de análisis",
                "Bitte mindestens ein Laufwerk oder einen Library-Ordner auswählen." => "Selecciona al menos una unidad o carpeta de bibliotecas.",
                "Vollständiger Neuabruf startet …" => "Iniciando análisis completo …",
                "Ordner ·" => "carpetas ·",
                "Dateien geprüft ·" => "archivos comprobados ·",
                "Patches gefunden ·" => "patches encontrados ·",
                "zugeordnet ·" => "asignados ·",
                "ohne eindeutige Zuordnung ·" => "sin correspondencia clara ·",
                "Bereiche übersprungen · Laufzeit" => "áreas omitidas · Tiempo",
                "Fertig: " => "Completado: ",
                " Patches aus " => " patches de ",
                " Libraries sind in der Analyse verfügbar." => " bibliotecas están disponibles para el análisis.",
                "Bitte den Scanbericht prüfen: " => "Revisa el informe: ",
                " unbekannte Patches, " => " patches desconocidos, ",
                " mehrdeutige Treffer, " => " coincidencias ambiguas, ",
                " übersprungene Bereiche." => " áreas omitidas.",
                "Der neue Bestand wurde geprüft und aktiviert." => "El nuevo inventario se ha comprobado y activado.",
                "Abgebrochen. Es wurde kein neuer Analysebestand aktiviert." => "Cancelado. No se ha activado ningún inventario nuevo.",
                "Der Neuabruf konnte nicht abgeschlossen werden. Es wurde kein neuer Analysebestand aktiviert." => "No se pudo completar el análisis. No se ha activado ningún inventario nuevo.",
                "ZERO-TEST · LIBRARIES KOMPLETT NEU EINLESEN" => "PRUEBA CERO · VOLVER A EXPLORAR LAS BIBLIOTECAS",
                "DEINE LIBRARIES EINRICHTEN" => "CONFIGURAR TUS BIBLIOTECAS",
                "Wähle alle Laufwerke und Ordner aus, auf denen deine Libraries liegen. Externe Platten und erreichbare Netzwerkordner können dazugehören. Unterordner werden mit eingelesen; überlappende Quellen werden nur einmal durchsucht." => "Selecciona las unidades y carpetas que contienen tus bibliotecas. Se admiten discos externos y carpetas de red accesibles. Se incluyen las subcarpetas; las ubicaciones solapadas solo se exploran una vez.",
                "Dieser Test hat einen eigenen Bestand und eigene Einstellungen. Deine bisherige Datenbank, Libraries und Lizenz bleiben erhalten." => "Esta prueba usa un inventario y una configuración independientes. Tu base de datos, bibliotecas y licencia permanecen intactas.",
                "Der Scan erkennt Kontakt-Patches (.nki, .nksn, .nkm, .nkb). Sample-Audiodateien werden nicht importiert. Bekannte Patches werden dem Referenzkatalog zugeordnet; unbekannte oder mehrdeutige Patches erscheinen im Bericht und erhalten keine erfundenen Analyseattribute." => "El análisis detecta patches de Kontakt (.nki, .nksn, .nkm, .nkb). No se importan muestras de audio. Los patches conocidos se vinculan al catálogo; los desconocidos o ambiguos aparecen en el informe sin atributos inventados.",
                _ => de,
            },
            "it" => de switch
            {
                "VORHANDENE LAUFWERKE" => "UNITÀ DISPONIBILI",
                "Noch keine Library-Quelle ausgewählt." => "Nessuna origine delle librerie selezionata.",
                "Dieser Ordner ist nicht erreichbar: " => "Questa cartella non è accessibile: ",
                "Library-Quelle" => "Origine libreria",
                "LIBRARY-ORDNER HINZUFÜGEN …" => "AGGIUNGI CARTELLA …",
                "Library-Quellen auswählen" => "Seleziona origini delle librerie",
                "PFAD HINZUFÜGEN" => "AGGIUNGI PERCORSO",
                "Zum Beispiel D:\\Libraries oder \\\\NAS\\Samples" => "Ad esempio D:\\Libraries o \\\\NAS\\Samples",
                "AUSGEWÄHLTE QUELLEN" => "ORIGINI SELEZIONATE",
                "ERNEUT VOLLSTÄNDIG EINLESEN" => "RIPETI SCANSIONE COMPLETA",
                "Entfernen" => "Rimuovi",
                "Bereit für den vollständigen Neuabruf." => "Pronto per la scansione completa.",
                "ALLES NEU EINLESEN" => "SCANSIONA TUTTO",
                "ABBRECHEN" => "ANNULLA",
                "SCANBERICHT ÖFFNEN" => "APRI RAPPORTO",
                "WEITER ZUR MUSIKAUSWAHL" => "CONTINUA ALLA SCELTA MUSICALE",
                "Scan wird abgebrochen …" => "Annullamento scansione …",
                "Scanbericht" => "Rapporto scansione",
                "Bitte mindestens ein Laufwerk oder einen Library-Ordner auswählen." => "Seleziona almeno un’unità o una cartella di librerie.",
                "Vollständiger Neuabruf startet …" => "Avvio scansione completa …",
                "Ordner ·" => "cartelle ·",
                "Dateien geprüft ·" => "file controllati ·",
                "Patches gefunden ·" => "patch trovati ·",
                "zugeordnet ·" => "associati ·",
                "ohne eindeutige Zuordnung ·" => "senza corrispondenza certa ·",
                "Bereiche übersprungen · Laufzeit" => "aree saltate · Durata",
                "Fertig: " => "Completato: ",
                " Patches aus " => " patch da ",
                " Libraries sind in der Analyse verfügbar." => " librerie sono disponibili per l’analisi.",
                "Bitte den Scanbericht prüfen: " => "Controlla il rapporto: ",
                " unbekannte Patches, " => " patch sconosciuti, ",
                " mehrdeutige Treffer, " => " corrispondenze ambigue, ",
                " übersprungene Bereiche." => " aree saltate.",
                "Der neue Bestand wurde geprüft und aktiviert." => "Il nuovo inventario è stato verificato e attivato.",
                "Abgebrochen. Es wurde kein neuer Analysebestand aktiviert." => "Annullato. Nessun nuovo inventario è stato attivato.",
                "Der Neuabruf konnte nicht abgeschlossen werden. Es wurde kein neuer Analysebestand aktiviert." => "Impossibile completare la scansione. Nessun nuovo inventario è stato attivato.",
                "ZERO-TEST · LIBRARIES KOMPLETT NEU EINLESEN" => "TEST ZERO · NUOVA SCANSIONE DELLE LIBRERIE",
                "DEINE LIBRARIES EINRICHTEN" => "CONFIGURA LE TUE LIBRERIE",
                "Wähle alle Laufwerke und Ordner aus, auf denen deine Libraries liegen. Externe Platten und erreichbare Netzwerkordner können dazugehören. Unterordner werden mit eingelesen; überlappende Quellen werden nur einmal durchsucht." => "Seleziona unità e cartelle che contengono le librerie. Sono supportate unità esterne e cartelle di rete accessibili. Le sottocartelle sono incluse; le origini sovrapposte vengono analizzate una sola volta.",
                "Dieser Test hat einen eigenen Bestand und eigene Einstellungen. Deine bisherige Datenbank, Libraries und Lizenz bleiben erhalten." => "Questo test usa un inventario e impostazioni separati. Database, librerie e licenza esistenti rimangono invariati.",
                "Der Scan erkennt Kontakt-Patches (.nki, .nksn, .nkm, .nkb). Sample-Audiodateien werden nicht importiert. Bekannte Patches werden dem Referenzkatalog zugeordnet; unbekannte oder mehrdeutige Patches erscheinen im Bericht und erhalten keine erfundenen Analyseattribute." => "La scansione rileva patch Kontakt (.nki, .nksn, .nkm, .nkb). I campioni audio non vengono importati. I patch noti sono associati al catalogo; quelli sconosciuti o ambigui compaiono nel rapporto senza attributi inventati.",
                _ => de,
            },
            _ => de,
        };
    }
}
