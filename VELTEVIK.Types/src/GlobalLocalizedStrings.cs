/*
 * Turns a text key into a German or English display string. Localize reads the name of the current
 * culture on every call and picks the German switch when that name begins with "de" and the
 * English switch otherwise. It returns the text of the first exact match, and a key that the
 * chosen switch does not list, null included, comes back unchanged. The class has no fields, so
 * there is no setup step, no shared state and no required call order. Many values are sentence
 * fragments or templates with {0}-style slots that the caller has to complete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Net.Mail;


namespace VELTEVIK.Types {
    /// <summary>
    /// Diese Klasse dient der Zwischenspeicherung von Texten innerhalb der Software.
    /// Sie dient der einfachen Übersetzung in verschiedene Sprachen.
    /// </summary>
    public class GlobalLocalizedStrings {


        /// <summary>
        /// Übersetzt einen Text in die aktuelle Sprache.
        /// </summary>
        /// <param name="Key">Der zu übersetzende Text.</param>
        /// <returns>Bei Nichtvorhandensein einer Übersetzung wird der zu übersetzende Text zurückgeliefert, ansonsten eben diese Übersetzung.</returns>
        public static string Localize(string Key) {
            // The test reads CultureInfo.CurrentCulture, the formatting culture of the calling
            // thread, not CurrentUICulture, so the culture that governs dates and numbers also
            // decides the language here. Any name that begins with "de" counts as German, so "de",
            // "de-DE", "de-AT" and "de-CH" all select the German switch. The invariant culture has
            // an empty name and therefore gets English, as does every other culture. The culture
            // is read afresh on each call, so two threads with different cultures can get
            // different texts for the same key at the same time.
            if (System.Globalization.CultureInfo.CurrentCulture.Name.StartsWith("de")) {
                // Each case label is compared with the key ordinally and case-sensitively, so
                // "yes" or "LIC_invalidlicence" matches nothing and falls through to the final
                // return. C# rejects the same label twice in one switch, so every key has at most
                // one German text. A matching case returns at once, and no case falls into the
                // next one.
                switch (Key) {
                    // Lizenzmeldungen
                    case "LIC_InvalidLicence":
                        // The first five license texts are complete sentences with a closing
                        // period. The labels further down in this block are openings that expect a
                        // value to be appended after them.
                        return "Die Lizenz ist ungültig.";
                    case "LIC_NoLicence":
                        return "Es ist keine Lizenz vorhanden.";
                    case "LIC_OnlineUnavailable":
                        return "Die Online-Lizenzprüfung war erfolglos.";
                    case "LIC_WrongFormat":
                        return "Das Format der Lizenz ist ungültig.";
                    case "LIC_WrongOnlineFormat":
                        return "Das Format der Online-Lizenzprüfung ist ungültig.";
                    case "LIC_MaxCountConnections":
                        // Ends in a colon and a space so that the caller can append the value
                        // directly, for example appending 10 gives "Maximale Anzahl von
                        // Verbindungen: 10". The English entry ends with the same colon and space,
                        // so the same concatenation reads correctly in both languages.
                        return "Maximale Anzahl von Verbindungen: ";
                    case "LIC_Serial":
                        // Like the connection-count label, LIC_Serial and LIC_Licence end in ": "
                        // and expect the serial number or license text to follow directly, without
                        // an extra separator from the caller.
                        return "Seriennummer: ";
                    case "LIC_Licence":
                        return "Lizenz: ";
                    case "LIC_InvalidVersion":
                        // The sentence stops after "ist " with no period, so the version number
                        // the caller appends becomes the end of the sentence. Anything appended
                        // after that number has to bring its own punctuation. The English
                        // counterpart ends the same way with "is ".
                        return "Ihre Lizenz ist ungültig. Die maximal zulässige Version des VELTEVIK ist ";
                    case "LIC_ExtendedRequired":
                        // Unlike LIC_InvalidVersion this is a finished sentence with no slot. The
                        // quoted 'Extended Version' is kept in English in both branches, so the
                        // edition name reads the same whatever the culture.
                        return "Ihre Lizenz ist ungültig. Sie benötigen eine 'Extended Version' für die Ausführung.";

                    //Mailtexte
                    case "MAIL_NewVersion":
                        // The three MAIL_ texts share the same leading word and a spaced hyphen,
                        // so every subject built from them starts identically in both languages.
                        // After the hyphen the German texts use single nouns, while the English
                        // branch uses "error message" and "warning report" for the error and
                        // warning keys.
                        return "VELTEVIK - Neue Version verfügbar";
                    case "MAIL_Error":
                        return "VELTEVIK - Fehler";
                    case "MAIL_Warnings":
                        return "VELTEVIK - Warnung";

                    // Allgemeine Texte
                    case "Yes":
                        // Yes and No give "Ja" and "Nein" here. In the English branch key and text
                        // are identical, so those two English cases return exactly what the final
                        // fallback would return anyway.
                        return "Ja";
                    case "No":
                        return "Nein";
                    case "Unlimited":
                        // Lowercase in both branches, whereas Yes, No and most other single words
                        // in this block start with a capital letter. A caller that puts it at the
                        // start of a line therefore gets a lowercase first letter.
                        return "unbegrenzt";
                    case "Error":
                        return "Fehler";
                    case "Ready":
                        return "Bereit";
                    case "Refresh":
                        return "Aktualisieren";
                    case "Database":
                        return "Datenbank";
                    case "SelectPage":
                        return "Seite auswählen";
                    case "TooltipContext":
                        // A complete sentence with a period and no slot, so it is returned ready
                        // to show. It names both ways to act on an entry, the context menu and a
                        // double-click.
                        return "Nutzen Sie die rechte Maustaste für ein Kontextmenü oder öffnen Sie den Eintrag per Doppelklick.";
                    case "Changed":
                        // The parentheses are part of the value, but there is no leading space. A
                        // caller that wants "Prozess A (geändert)" has to insert the space between
                        // the name and this text itself.
                        return "(geändert)";
                    case "Hint":
                        // German returns "Tipp" while the English branch returns "Info", so this
                        // key does not carry the same word in both languages.
                        return "Tipp";

                    //Fragmente
                    case "CopyAttach":
                        // A single noun with no spaces or punctuation, so any separator between it
                        // and the name it is joined to has to come from the caller.
                        return "Kopie";

                    // Zählwörter
                    case "Erster":
                        // These keys are the German ordinal words themselves, so each German case
                        // returns its own key. Deleting one of these cases would not change German
                        // output, because the unmatched key would come back unchanged from the
                        // final return. The English branch still needs its matching cases to turn
                        // the same keys into First, Second, Third, Fourth and Last.
                        return "Erster";
                    case "Zweiter":
                        return "Zweiter";
                    case "Dritter":
                        return "Dritter";
                    case "Vierter":
                        return "Vierter";
                    case "Letzter":
                        return "Letzter";

                    // Scheduler
                    case "SchedulerMinutes":
                        // The "(n)" and "(e)" endings cover singular and plural in one text, so a
                        // count of 1 or of 5 can stand before the same unit word. The English
                        // branch uses plain plural forms such as "Minutes" instead.
                        return "Minute(n)";
                    case "SchedulerHours":
                        return "Stunde(n)";
                    case "SchedulerDays":
                        return "Tag(e)";
                    case "SchedulerWeeks":
                        return "Woche(n)";
                    case "SchedulerMonths":
                        return "Monat(e)";

                    // Property Gridview Ausgabe
                    case "PrimaryKey":
                        // Each of these three ends with a comma and a space so that attributes can
                        // be chained into one string. Joining PrimaryKey and ReadOnly gives
                        // "Primärschlüssel, schreibgeschützt, ", which still ends with the
                        // separator. Removing that trailing part is left to whoever builds the
                        // string.
                        return "Primärschlüssel, ";
                    case "ReadOnly":
                        return "schreibgeschützt, ";
                    case "Required":
                        // Only the German switch lists "Required". Under any non-German culture
                        // the English switch has no such case, so the call returns the bare key
                        // "Required", without the comma and space that the German text carries.
                        return "erforderlich, ";

                    // Captions Pages
                    case "CAPT_Mappings":
                        // Page caption texts are single nouns or short noun phrases with no
                        // punctuation and no slots, so they are returned ready to show as titles.
                        return "Zuordnungen";
                    case "CAPT_Common":
                        return "Allgemein";
                    case "CAPT_Schedule":
                        return "Zeitsteuerung";
                    case "CAPT_Experts":
                        return "Experteneinstellungen";
                    case "CAPT_Query":
                        return "Abfrage";
                    case "CAPT_Columns":
                        return "Spalten";
                    case "CAPT_Settings":
                        return "Einstellungen";
                    case "CAPT_Data":
                        return "Daten";
                    case "CAPT_ChangedData":
                        // German uses compound nouns for the changed-data and backup stores, while
                        // English uses "Changed data" and "Backup data". The key names ChangedData
                        // and IntData are the same in both switches, so callers need no
                        // language-specific key.
                        return "Änderungsspeicher";
                    case "CAPT_DataMapping":
                        return "Datenabbildung";
                    case "CAPT_IntData":
                        return "Sicherungsspeicher";
                    case "CAPT_Files":
                        return "Dateien";
                    case "CAPT_ProcessQueue":
                        return "Warteschlange Prozesse";
                    case "CAPT_DataserviceQueue":
                        return "Warteschlange Datendienste";
                    case "CAPT_ProcessLogs":
                        return "Protokoll Prozesse";
                    case "CAPT_DataserviceLogs":
                        return "Protokoll Datendienste";
                    case "CAPT_DataserviceResult":
                        return "Datendienste Ergebnis";
                    case "CAPT_Connections":
                        return "Verbindungen";
                    case "CAPT_Processes":
                        return "Prozesse";
                    case "CAPT_Dataservices":
                        return "Datendienste";
                    case "CAPT_ConnectionPlugins":
                        return "Verbindungsplugins";
                    case "CAPT_ProcessPlugins":
                        return "Prozessplugins";
                    case "CAPT_DataservicePlugins":
                        return "Datendienstplugins";
                    case "CAPT_SetupResources":
                        return "Einrichtungsressourcen";
                    case "CAPT_LogFiles":
                        return "Protokolldateien";
                    case "CAPT_Help":
                        return "Hilfe";
                    case "CAPT_Actions":
                        return "Aktionen";
                    case "CAPT_Logs":
                        return "Protokolle";
                    case "CAPT_VeltevikUser":
                        return "VELTEVIK Benutzer";
                    case "CAPT_TransformationPosition":
                        // The Position and Receipt captions come in two pairs, one for
                        // transformations and one for mappings. Within each pair the two texts
                        // differ only in the last word, in both branches.
                        return "Transformation Position";
                    case "CAPT_TransformationReceipt":
                        return "Transformation Beleg";
                    case "CAPT_MappingPosition":
                        return "Zuordnungen Position";
                    case "CAPT_MappingReceipt":
                        return "Zuordnungen Beleg";
                    case "CAPT_ExistingMappings":
                        return "Vorhandene Zuordnungen";

                    // Spalten ListViews
                    case "COL_Process":
                        // Column header texts carry no trailing punctuation and no slots.
                        return "Prozess";
                    case "COL_Dataservice":
                        return "Datendienst";
                    case "COL_Action":
                        return "Aktion";
                    case "COL_Warning":
                        return "Warnung";
                    case "COL_Skipped":
                        return "Übersprungen";
                    case "COL_Order":
                        return "Reihenfolge";
                    case "COL_Caption":
                        return "Beschriftung";
                    case "COL_Display":
                        return "Anzeigen";
                    case "COL_Summary":
                        return "Zusammenfassung";
                    case "COL_Total":
                        return "Gesamt";
                    case "COL_Successful":
                        return "Erfolgreich";
                    case "COL_Failed":
                        return "Fehlgeschlagen";
                    case "COL_Remaining":
                        return "Verbleibend";
                    case "COL_Done":
                        return "Erledigt";
                    case "COL_Repeat":
                        return "Wiederholen";
                    case "COL_CreatedDate":
                        return "Erstellt am";
                    case "COL_RecordType":
                        return "Datensatztyp";
                    case "COL_Record":
                        return "Datensatz";
                    case "COL_Description":
                        return "Beschreibung";
                    case "COL_FileName":
                        return "Dateiname";
                    case "COL_Size":
                        return "Größe";
                    case "COL_ModifiedDate":
                        return "Letzte Änderung";
                    case "COL_Type":
                        return "Typ";
                    case "COL_ActionExecuteDate":
                        return "Geplante Ausführung";
                    case "COL_ActionFinishDate":
                        return "Abschluss";
                    case "COL_ActionStartTypeName":
                        // COL_Type, COL_ActionStartTypeName and COL_LogType all return "Typ" here
                        // and "Type" in English. Because they are separate keys, one header can be
                        // reworded without changing the other two.
                        return "Typ";
                    case "COL_MappingLastSyncDate":
                        return "Letzte Synchronisierung";
                    case "COL_MappingSourceRecordId":
                        return "Quelldatensatz";
                    case "COL_MappingTargetRecordId":
                        return "Zieldatensatz";
                    case "COL_MappingTargetIsDeleted":
                        return "Ziel wurde gelöscht";
                    case "COL_LogType":
                        return "Typ";
                    case "COL_LogMessage":
                        // COL_LogMessage and COL_MappingMessage likewise share the text "Meldung"
                        // while remaining separate keys.
                        return "Meldung";
                    case "COL_UserLogon":
                        return "Benutzername";
                    case "COL_UserIsActive":
                        return "Ist aktiviert";
                    case "COL_UserService":
                        return "Benutzerkennung";
                    case "COL_PermissionGroups":
                        return "Berechtigungsgruppen";
                    case "COL_Language":
                        return "Sprache";
                    case "COL_LastLogon":
                        return "Letzte Anmeldung";
                    case "COL_LastAddress":
                        return "Letzte Adresse";
                    case "COL_MappingSource":
                        return "Quelle";
                    case "COL_MappingSourceField":
                        return "Quelle Feld";
                    case "COL_MappingSourceType":
                        return "Quelle Typ";
                    case "COL_MappingSourceLength":
                        return "Quelle Länge";
                    case "COL_MappingTargetField":
                        return "Ziel Feld";
                    case "COL_MappingTargetType":
                        return "Ziel Typ";
                    case "COL_MappingTargetLength":
                        return "Ziel Länge";
                    case "COL_MappingMessage":
                        return "Meldung";

                    // Feldkategorien
                    case "CAT_Common":
                        // The leading "1. " puts this category ahead of "Zusätzliche
                        // Informationen" when categories are sorted by their text, because a digit
                        // sorts before letters. The English "1. Common" keeps the same prefix
                        // ahead of "Additional Information".
                        return "1. Allgemein";
                    case "CAT_Additional":
                        return "Zusätzliche Informationen";

                    // Fehler
                    case "ERR_ConflictSourceMappingVersion":
                        // Starts with a space and has no subject of its own, so the caller writes
                        // a record description in front of it. {0} takes the mapping version and
                        // {1} the source version. For a record described as "Kunde 7" and the
                        // versions 5 and 3, the result is "Kunde 7 hat eine höhere Version im
                        // Mapping (5), als in der Quelle (3)."
                        return " hat eine höhere Version im Mapping ({0}), als in der Quelle ({1}).";
                    case "ERR_EmptyTargetIdInMapping":
                        // Begins with a colon and a space, like every text in this block that
                        // starts with ":", so the record description goes directly in front of it.
                        // ERR_EmptyTargetIdInMapping and ERR_MissingTargetId differ only in tense,
                        // "war leer" against "ist leer".
                        return ": Die TargetID des Mappings war leer.";
                    case "ERR_TargetWithoutVersion":
                        // A complete sentence with no slot. It reports that a target object was
                        // read back after saving but had no version number.
                        return "Das gespeicherte Zielobjekt wurde nachgeladen, enthält aber keine Versionsnummer.";
                    case "ERR_ConflictTargetMappingVersion":
                        // Same shape as the source version conflict above, with a leading space
                        // and the description in front. Here {0} is the target version and {1} the
                        // mapping version, so passing the mapping version first would print the
                        // two numbers under the wrong labels.
                        return " hat im Ziel eine höhere Version, als im Mapping (Version Ziel: {0}, Version Mapping: {1}).";
                    case "ERR_ProcessFailed":
                        return "Der Prozess wurde mit einem Fehler abgeschlossen.";
                    case "ERR_MissingSourceSchema":
                        return "Das Quell-Schema fehlt.";
                    case "ERR_MissingTargetSchema":
                        return "Das Ziel-Schema fehlt.";
                    case "ERR_AmbiguousLinkType":
                        // Ends after "bei " with no period, so the name that has the repeated link
                        // type is appended by the caller to finish the text.
                        return "Doppelter LinkType bei ";
                    case "ERR_CreateConvertTable":
                        // Ends in a space so that the name of the table or object being converted
                        // can be appended directly.
                        return "Fehler bei Konvertierung in DataTable ";
                    case "ERR_UpdatedDate":
                        // States that the current system date is used instead of the empty update
                        // date. The text only reports this, and no date is substituted in this
                        // method.
                        return "Das Aktualisierungsdatum war leer. Es wird das aktuelle Systemdatum verwendet.";
                    case "ERR_CancelByUserDetail":
                        return " wurde wegen Abbruch durch Benutzer nicht synchronisiert.";
                    case "ERR_ConflictSourceMappingDate":
                        // {0} takes the mapping date and {1} the source date. When a caller
                        // formats DateTime values with String.Format and no explicit provider,
                        // they are rendered in the current culture, which is the same culture that
                        // selected this German text.
                        return " hat bereits ein höheres Synchronisierungsdatum, als sein Aktualisierungsdatum: Datum Mapping = {0}, Datum Quelle = {1}.";
                    case "ERR_ConflictTargetDate":
                        // The slots are in the opposite order to ERR_ConflictSourceMappingDate:
                        // here {0} is the target date and {1} the mapping date.
                        return " hat ein höheres Änderungsdatum im Ziel ({0}), als im Mapping ({1}).";
                    case "ERR_MissingTargetId":
                        return ": Die TargetID des Mappings ist leer.";
                    case "ERR_NoTargetIdInMapping":
                        // A colon-prefixed fragment with one slot, {0}, for the ID of the data
                        // mapping. The text announces that a new mapping and a new record will be
                        // created, but this method only returns the words.
                        return ": Das DataMapping mit der ID {0} enthielt keine Ziel-Id. Es wird ein neues Mapping erzeugt und ein neuer Datensatz angelegt.";
                    case "ERR_TargetNotFound":
                        // {0} sits inside apostrophes, so a target ID of 42 appears as '42'. The
                        // text says the mapping will be marked as deleted, but this method only
                        // returns the message.
                        return ": Zieldatensatz mit der ID '{0}' wurde nicht gefunden. Das Mapping wird als gelöscht markiert.";
                    case "ERR_SearchMapping":
                        return ": Fehler bei der Suche nach dem Mapping.";
                    case "ERR_ProcessGlobal":
                        return "Der Prozess wurde mit einem globalen Fehler abgeschlossen.";
                    case "ERR_ProcessError":
                        // Two slots: {0} is the error count and {1} the quoted name of the error
                        // method. With 3 and "Retry" it reads "Der Prozess wurde mit 3 Fehler(n)
                        // abgeschlossen. Es wird die Fehlermethode 'Retry' angewendet." The "(n)"
                        // lets the same text serve a count of 1.
                        return "Der Prozess wurde mit {0} Fehler(n) abgeschlossen. Es wird die Fehlermethode '{1}' angewendet.";
                    case "ERR_InvalidStartParameter":
                        return "Die Startparameter sind ungültig.";
                    case "ERR_RecordNotFound":
                        // The ID is wrapped in apostrophes in both branches, so an empty ID still
                        // prints as two apostrophes rather than disappearing from the sentence.
                        return "Der Datensatz mit der ID '{0}' wurde nicht gefunden.";
                    case "ERR_TargetObject":
                        return "Sie müssen erst ein Ziel-Objekt angeben.";
                    case "ERR_EventQuery":
                        return "Sie müssen eine Abfrage angeben.";
                    case "ERR_RestoreNotSupported":
                        return "Eine Wiederherstellung wird nicht unterstützt.";
                    case "ERR_MissingVeltevikStatus":
                        // The status-column and client-column texts describe the missing schema
                        // columns in words and have no slot, so they do not name the actual column
                        // identifier.
                        return "Die VELTEVIK Status Spalte wurde im Schema nicht gefunden.";
                    case "ERR_MissingVeltevikClientNumber":
                        return "Die VELTEVIK Client Spalte wurde im Schema nicht gefunden.";
                    case "ERR_StartWebservice":
                        return "VELTEVIK WebService konnte nicht gestartet werden.";
                    case "ERR_StartCustomWebservice":
                        // {0} is the web service name, set in apostrophes. The general web service
                        // failure just above has no slot.
                        return "Webservice '{0}' konnte nicht gestartet werden.";
                    case "ERR_StartServer":
                        // The five-minute restart delay is literal text in both branches. Nothing
                        // in this method ties it to a timer value, so changing the real delay
                        // leaves this wording as it is.
                        return "Es trat ein Fehler beim Start des Servers auf. Der automatische Neustart des VELTEVIK findet in 5 Minuten statt.";
                    case "ERR_SourceConnection":
                        return "Sie müssen eine Quellverbindung angeben.";
                    case "ERR_TargetConnection":
                        return "Sie müssen eine Zielverbindung angeben.";
                    case "ERR_MissingIdParam":
                        // {0} takes the name of the start type that needs ID values, set in
                        // apostrophes.
                        return "Für den StartTyp '{0}' müssen Sie ID-Werte angeben.";
                    case "ERR_ProcessIsRunning":
                        return "Der Prozess wird derzeit noch ausgeführt.";
                    case "ERR_LoadProcess":
                        // {0} is the process ID without quotes. ERR_LoadDataService further down
                        // quotes its ID in German but not in English.
                        return "Prozess mit ID {0} konnte nicht geladen werden.";
                    case "ERR_ClientsDisconnect":
                        return "Es konnten nicht alle Clients abgemeldet werden.";
                    case "ERR_MissingDatabase":
                        return "Die Systemdatenbank wurde nicht gefunden. Bitte führen Sie die Ersteinrichtung durch.";
                    case "ERR_LoadDataService":
                        return "Datendienst mit ID '{0}' konnte nicht geladen werden.";
                    case "ERR_GetParam":
                        // Three slots in a fixed order: {0} is the value, {1} its current type and
                        // {2} the target type. Formatting with "abc", "String" and "Int32" gives
                        // "Der Wert 'abc' vom Typ 'String' kann nicht in 'Int32' konvertiert
                        // werden."
                        return "Der Wert '{0}' vom Typ '{1}' kann nicht in '{2}' konvertiert werden.";
                    /* Scheduler */
                    case "ERR_NextScheduleDate":
                        // First of the scheduler error texts. ERR_Scheduler1 to ERR_Scheduler13
                        // are told apart only by their number, so the key alone does not say which
                        // rule failed, and only the returned text carries that meaning.
                        return "Bei der Suche nach dem nächsten Ausführungsdatum ist ein Fehler aufgetreten.";
                    case "ERR_Scheduler1":
                        return "Sie müssen einen Triggertypen angeben (einmalig, täglich, wöchentlich oder monatlich)";
                    case "ERR_Scheduler2":
                        // Quotes the property name MonthlyDayChoiceType verbatim in both
                        // languages. Several scheduler texts name properties as plain words, so
                        // renaming such a property does not change what these messages say.
                        return "Sie müssen die Eigenschaft 'MonthlyDayChoiceType' setzen, um anzugeben, mit welcher Methode Sie die Tage im Monat auswählen möchten.";
                    case "ERR_Scheduler3":
                        return "Sie müssen mindestens einen Monat auswählen.";
                    case "ERR_Scheduler4":
                        return "Sie müssen mindestens einen Tag angeben.";
                    case "ERR_Scheduler5":
                        // ERR_Scheduler5 and ERR_Scheduler7 state minimum base intervals of one
                        // week and one day. ERR_Scheduler6 and ERR_Scheduler8 state the unit that
                        // weekly and daily schedules need.
                        return "Sie müssen eine Basisintervall von mindestens einer Woche angeben.";
                    case "ERR_Scheduler6":
                        return "Die Einheit für das Grundintervall von wöchentlichen Zeitplänen muss 'Woche' sein.";
                    case "ERR_Scheduler7":
                        return "Sie müssen eine Basisintervall von mindestens einem Tag angeben.";
                    case "ERR_Scheduler8":
                        return "Die Einheit für das Grundintervall von täglichen Zeitplänen muss 'Tag' sein.";
                    case "ERR_Scheduler9":
                        // ERR_Scheduler9 to ERR_Scheduler13 all follow one pattern: a value was
                        // given, so its companion must be given too. For example, MaxDelay needs
                        // MaxDelayUnit, and Repetition needs both RepetitionUnit and
                        // RepetitionDuration.
                        return "Sie haben ein MaxDelay angegegeben, was die Angabe einer MaxDelayUnit notwendig macht.";
                    case "ERR_Scheduler10":
                        return "Sie haben eine Repetition angegegeben, was die Angabe einer RepetitionUnit notwendig macht.";
                    case "ERR_Scheduler11":
                        return "Sie haben eine Repetition angegegeben, was die Angabe einer RepetitionDuration notwendig macht.";
                    case "ERR_Scheduler12":
                        // ERR_Scheduler12 covers only the case where Repetition and
                        // RepetitionDuration are both present, and the text says so. It then asks
                        // for RepetitionDurationUnit.
                        return "Sie haben eine Repetition und eine RepetitionDuration angegegeben, was die Angabe einer RepetitionDurationUnit notwendig macht.";
                    case "ERR_Scheduler13":
                        return "Sie haben eine Runtime angegegeben, was die Angabe einer RuntimeUnit notwendig macht.";
                    /* ResourceRow und Scheduler */
                    case "ERR_Required":
                        // {0} is the column name and {1} the object name. The label above shows
                        // that resource rows and the scheduler both use this text, so both have to
                        // fill the two slots in that order.
                        return "Die Spalte '{0}' im Objekt '{1}' ist ein Pflichtfeld und muss gefüllt sein.";

                    // Login
                    case "ERR_ResolvingServer":
                        // Three login failure texts, each a complete sentence with no slot.
                        return "Der Servername konnte nicht aufgelöst werden.";
                    case "ERR_ReachServer":
                        return "Der Server ist nicht erreichbar.";
                    case "ERR_Credentials":
                        return "Falscher Benutzername oder Passwort.";

                    // Plugin Ausnahmen
                    case "ERR_Method":
                        // Ends with ": " and no period, so an error description is appended after
                        // it. {0} takes the method name.
                        return "Beim Ausführen der Methode {0} ist folgender Fehler aufgetreten: ";


                    // Persistent Benutzerverwaltung
                    case "ERR_MissingSource":
                        // {0} is the process and {1} the ID of the missing source connection.
                        // ERR_MissingTarget keeps the same order, and ERR_MissingProcess uses {0}
                        // for the data service and {1} for the ID of its base process.
                        return "Der Prozess {0} hatte als Quellverbindung die ID {1} hinterlegt, die aber nicht gefunden wurde.";
                    case "ERR_MissingTarget":
                        return "Der Prozess {0} hatte als Zielverbindung die ID {1} hinterlegt, die aber nicht gefunden wurde.";
                    case "ERR_MissingProcess":
                        return "Der Datendienst {0} hatte als Basisprozess die ID {1} hinterlegt, die aber nicht gefunden wurde.";
                    case "ERR_MissingName":
                        return "Der Name fehlt.";
                    case "ERR_MissingLogon":
                        return "Der Benutzername fehlt.";
                    case "ERR_UserExists":
                        // One message covers both a duplicate display name and a duplicate logon,
                        // so the text does not say which of the two clashed.
                        return "Der Name oder Benutzername wird bereits verwendet.";

                    /* AddUserForm */
                    case "ERR_NoProcessInfo":
                        return "Die von Ihnen gewählte Schaltfläche enthält keine Prozessinformationen.";
                    case "ERR_NoSchedule":
                        // Reports that a schedule yields no point in time at which it could run.
                        // There is no slot for the schedule.
                        return "Der angegebene Zeitplan führt zu keinem ausführbaren Zeitpunkt.";
                    case "ERR_DeactivateProcessSchedules":
                        // ERR_DeactivateProcessSchedules and ERR_DeactivateServiceSchedules report
                        // a running execution for a process or a data service. The texts speak
                        // only of that running execution, not of deactivating anything.
                        return "Für den angegebenen Prozess existiert momentan noch eine laufende Ausführung.";
                    case "ERR_NoSchema":
                        return "Das Schemaobjekt ist nicht vorhanden. Aktualisieren Sie das Schema der Quellverbindung.";
                    case "ERR_DynamicMethod":
                        // States that only methods taking string parameters alone are supported.
                        // The rule is only described here; this method does not check it.
                        return "Für diese Funktionalität werden nur Methoden unterstützt, die ausschließlich Stringparameter entgegennehmen.";
                    case "ERR_DeactivateServiceSchedules":
                        return "Für den angegebenen Datendienst existiert momentan noch eine laufende Ausführung.";
                    case "ERR_MissingSourceColumn":
                        return "Die Quellspalte ist nicht im Schema.";
                    case "ERR_MissingTargetColumn":
                        return "Die Zielspalte ist nicht im Schema.";
                    case "ERR_MappingNotLicensed":
                        return "Diese Zuordnung wird von Ihrer Lizenz nicht unterstützt.";
                    case "ERR_TypeMismatch":
                        return "Die Feldtypen passen nicht.";
                    case "ERR_TargetLength":
                        // ERR_TypeMismatch, ERR_TargetLength and ERR_TargetReadonly are short
                        // sentences with no slot. For ERR_TargetReadonly the German text speaks of
                        // the target in general, while the English one says "target field".
                        return "Das Zielfeld ist zu klein.";
                    case "ERR_TargetReadonly":
                        return "Das Ziel ist schreibgeschützt.";
                    case "ERR_DataMappingExists":
                        return "Die Datenabbildung ist bereits vorhanden.";
                    case "ERR_MissingSchema":
                        // {0} is the schema name. In German this key sits among the mapping texts
                        // and in English among the general errors, which makes no difference to
                        // the lookup.
                        return "Das Schema '{0}' fehlt.";

                    // Restart Process Form
                    case "ERR_MissingPreviousActionId":
                        // Two texts about repeating an earlier action. This one has no slot, and
                        // ERR_InvalidPreviousActionId puts the ID of the missing action into {0},
                        // quoted in German and unquoted in English.
                        return "Es wurde keine Vorgänger-Aktion angegeben, deren Fehler nachgeholt werden sollen.";
                    case "ERR_InvalidPreviousActionId":
                        return "Die zu wiederholende Aktion mit der ID '{0}' wurde nicht gefunden.";

                    // Startprocess
                    case "ERR_CancelByUser":
                        // A short phrase with no period, unlike the full sentence returned for
                        // ERR_SelectProcess next to it.
                        return "Abbruch durch Benutzer";
                    case "ERR_SelectProcess":
                        return "Sie müssen einen Prozess angeben.";

                    // Connection
                    case "ERR_ConnectionNotFound":
                        // {0} is the connection ID. It is quoted here and unquoted in English, so
                        // the same ID prints differently depending on the language.
                        return "Es wurde keine Verbindung mit der ID '{0}' in der Datenbank gefunden.";
                    case "ERR_MissingAssembly":
                        // {0} takes the name of the type whose assembly can no longer be found.
                        return "Die Assembly für den Typ '{0}' ist nicht mehr vorhanden.";
                    case "ERR_ConnectionClosed":
                        return "Die Verbindung ist nicht geöffnet.";

                    // Transformations
                    case "ERR_MissingColumns":
                        // Transformation validation texts. All are complete sentences with a
                        // period except ERR_InvalidCharacter at the end of the block.
                        return "Es sind keine Spalten ausgewählt.";
                    case "ERR_MissingScript":
                        return "Es ist kein Script vorhanden.";
                    case "ERR_MissingSourceEncoding":
                        return "Es ist keine Quellkodierung ausgewählt.";
                    case "ERR_MissingTargetEncoding":
                        return "Es ist keine Zielkodierung ausgewählt.";
                    case "ERR_InvalidNewColumn":
                        return "Der Name der neuen Spalte ist ungültig.";
                    case "ERR_InvalidFilter":
                        return "Der Filter ist ungültig.";
                    case "ERR_InvalidTable":
                        return "Die Tabelle ist ungültig.";
                    case "ERR_InvalidTemplate":
                        return "Die Vorlage ist ungültig.";
                    case "ERR_InsertSeparator":
                        // Worded as an instruction to insert a separator rather than as a
                        // statement of what is wrong, in both branches.
                        return "Fügen Sie ein beliebiges Trennzeichen ein.";
                    case "ERR_InvalidExpression":
                        return "Der Ausdruck ist ungültig.";
                    case "ERR_InvalidCharacter":
                        // Has no period and no slot, so a caller that wants to name the offending
                        // character has to append it.
                        return "Ungültiges Zeichen";



                    // Kontextmenü
                    case "MENU_StartAdhoc":
                        // Context menu texts have no trailing punctuation and no slots.
                        return "Einzelübertragung starten";
                    case "MENU_Restart":
                        return "Neu starten";
                    case "MENU_Cancel":
                        return "Abbrechen";
                    case "MENU_Delete":
                        return "Löschen";
                    case "MENU_Properties":
                        return "Eigenschaften";
                    case "MENU_SetDeleted":
                        // MENU_SetDeleted and MENU_UnsetDeleted are an on/off pair for the
                        // deletion mark. Their texts differ only in the verb, in both languages.
                        return "Löschmarkierung setzen";
                    case "MENU_UnsetDeleted":
                        return "Löschmarkierung entfernen";
                    case "MENU_Restore":
                        return "Wiederherstellen";
                    case "MENU_Open":
                        return "Öffnen";
                    case "MENU_Download":
                        return "Herunterladen";
                    case "MENU_Results":
                        return "Ergebnis anzeigen";
                    case "MENU_Disconnect":
                        return "Verbindung trennen";
                    case "MENU_StartJobRunner":
                        // The start and stop entries for process handling and for data service
                        // handling use parallel wording, so each pair differs only in its last
                        // word.
                        return "Prozessverarbeitung starten";
                    case "MENU_StopJobRunner":
                        return "Prozessverarbeitung stoppen";
                    case "MENU_StartServiceRunner":
                        return "Datendienstverarbeitung starten";
                    case "MENU_StopServiceRunner":
                        return "Datendienstverarbeitung stoppen";
                    case "MENU_SendErrorReport":
                        return "Fehlerbericht senden";
                    case "MENU_SendWarningsReport":
                        return "Warnungsbericht senden";
                    case "MENU_SendStatusReport":
                        return "Statusbericht senden";
                    case "MENU_UpdateDatabase":
                        return "Datenbank aktualisieren";
                    case "MENU_AddUser":
                        return "Benutzer hinzufügen";
                    case "MENU_ImportProcess":
                        return "Prozess importieren";
                    case "MENU_StartAllSchedules":
                        return "Alle Zeitpläne aktivieren";
                    case "MENU_StopAllSchedules":
                        return "Alle Zeitpläne deaktivieren";
                    case "MENU_StartAllManual":
                        return "Alle manuell starten";
                    case "MENU_ImportService":
                        return "Datendienst importieren";
                    case "MENU_NewConnection":
                        return "Neue Verbindung erstellen";
                    case "MENU_NewProcess":
                        return "Neuen Prozess erstellen";
                    case "MENU_NewDataservice":
                        return "Neuen Datendienst erstellen";
                    case "MENU_Copy":
                        return "Kopieren";
                    case "MENU_AddDataMapping":
                        return "Datenabbildung hinzufügen";
                    case "MENU_ResetSync":
                        return "Sync-Informationen zurücksetzen";
                    case "MENU_StartSchedule":
                        return "Zeitplan aktivieren";
                    case "MENU_StopSchedule":
                        return "Zeitplan deaktivieren";
                    case "MENU_StartManual":
                        return "Manuell starten";
                    case "MENU_StartSingle":
                        // MENU_StartSingle is the per-record form of MENU_StartManual; both are
                        // complete menu labels with no slot.
                        return "Manuell für einen Datensatz starten";
                    case "MENU_Export":
                        return "Exportieren";
                    case "MENU_StartSchedules":
                        return "Zeitpläne aktivieren";
                    case "MENU_StopSchedules":
                        return "Zeitpläne deaktivieren";
                    case "MENU_ClearResults":
                        // German calls the store being emptied "Zwischenspeicher", and the English
                        // branch returns "Empty cache" for the same key.
                        return "Zwischenspeicher leeren";
                    case "MENU_ConvertFieldType":
                        // MENU_ConvertFieldType and MENU_TruncateValue exist only in the German
                        // switch. Under a non-German culture they fall through the English switch,
                        // so the menu text is the key itself, for example "MENU_TruncateValue".
                        return "Feldtyp per Transformation anpassen";
                    case "MENU_TruncateValue":
                        return "Feld per Transformation abschneiden";
                    case "MENU_ResourceNewProcess":
                        // In German the two Resource entries return exactly the same text as
                        // MENU_NewProcess and MENU_NewDataservice. In English they leave out the
                        // article, "Create new process" against "Create a new process", so the
                        // pairs are not identical there.
                        return "Neuen Prozess erstellen";
                    case "MENU_ResourceNewDataservice":
                        return "Neuen Datendienst erstellen";


                    // Meldungen
                    case "MSG_MissingMappingVersion":
                        // The texts in this block that start with a space or with ": " are
                        // suffixes, so the caller writes a record description first. Putting
                        // "Kunde 7" in front gives "Kunde 7 hat keine Versionsnummer im Mapping.
                        // Versionsprüfung wird übersprungen."
                        return " hat keine Versionsnummer im Mapping. Versionsprüfung wird übersprungen.";
                    case "MSG_MissingVersion":
                        return " hat keine Versionsnummer im Datensatz. Versionsprüfung wird übersprungen.";
                    case "MSG_ProcessTransformationStep":
                        // {0} is the name of the transformation step, shown in apostrophes.
                        return "Transformation '{0}' wird ausgeführt.";
                    case "MSG_ErrorRepeat":
                        return "Es wird eine Fehlerwiederholung des Prozesses zur sofortigen Ausführung eingereiht.";
                    case "MSG_ProcessCompleted":
                        return "Der Prozess wurde erfolgreich abgeschlossen.";
                    case "MSG_StartSync":
                        return "Synchronisierung wird gestartet.";
                    case "MSG_ValidateCrmConnection":
                        // The three connection-check texts differ only in the system named, which
                        // is fixed text rather than a slot.
                        return "Prüfe Verbindung zu Sage CRM.";
                    case "MSG_ValidateCasConnection":
                        return "Prüfe Verbindung zu CAS.";
                    case "MSG_ValidateS100Connection":
                        return "Prüfe Verbindung zu Sage 100.";
                    case "MSG_RecordsFound":
                        // MSG_RecordsFound, MSG_RecordFound and MSG_NoRecordsFound split by count
                        // rather than handling grammar inside one template. A count of 0 fits the
                        // no-records text, 1 the singular text, and 7 in the plural template gives
                        // "Es wurden 7 Datensätze gefunden." Passing 1 to the plural template
                        // would print "Es wurden 1 Datensätze gefunden."
                        return "Es wurden {0} Datensätze gefunden.";
                    case "MSG_RecordFound":
                        return "Es wurde ein Datensatz gefunden.";
                    case "MSG_NoRecordsFound":
                        return "Es wurden keine Datensätze gefunden.";
                    case "MSG_ConvertData":
                        // MSG_ConvertData, MSG_CreateConvertTable, MSG_StartConvertData and
                        // MSG_TakeOverConvertedData are complete sentences with no slot.
                        // ERR_CreateConvertTable is the matching error text, and it ends in a
                        // space for an appended name.
                        return "Transformation wird durchgeführt.";
                    case "MSG_CreateConvertTable":
                        return "Transformationstabelle wird erstellt.";
                    case "MSG_StartConvertData":
                        return "Transformation wird gestartet.";
                    case "MSG_TakeOverConvertedData":
                        return "Resultat der Transformation wird übernommen.";
                    case "MSG_SecondFilter":
                        return "Zweiter Filter wird durchgeführt.";
                    case "MSG_LoadTargetRecord":
                        // Colon-prefixed, with one quoted slot. A description followed by this
                        // text, formatted with 42, ends in ": Zieldatensatz mit der ID '42' wird
                        // nachgeladen."
                        return ": Zieldatensatz mit der ID '{0}' wird nachgeladen.";
                    case "MSG_WasSaved":
                        return " wurde gespeichert.";
                    case "MSG_WasRestored":
                        return " wurde erfolgreich wiederhergestellt.";
                    case "MSG_MissingSourceMappingDate":
                        return " hat kein Quell-Datum im Mapping. Prüfung wird übersprungen.";
                    case "MSG_IsInSync":
                        // Uses the same slot order as ERR_ConflictSourceMappingDate, with {0} for
                        // the mapping date and {1} for the source date. MSG_IsInSyncVersion
                        // repeats the pattern with version numbers in place of dates.
                        return " ist bereits synchron: Datum Mapping = {0}, Datum Quelle = {1}.";
                    case "MSG_IsInSyncVersion":
                        return " ist bereits synchron: Version Mapping = {0}, Version Quelle = {1}.";
                    case "MSG_MissingTargetDate":
                        return " hat kein Datum im Ziel. Prüfung wird übersprungen.";
                    case "MSG_MissingTargetMappingDate":
                        return " hat kein Ziel-Datum im Mapping. Prüfung wird übersprungen.";
                    case "MSG_ConflictSkip":
                        // The four conflict-action texts quote SKIP, USE_SOURCE, USE_TARGET and
                        // IGNORE unchanged in both languages, so the action identifiers are never
                        // translated.
                        return "Es wird die Konfliktaktion 'SKIP' angewendet.";
                    case "MSG_ConflictSource":
                        return "Es wird die Konfliktaktion 'USE_SOURCE' angewendet.";
                    case "MSG_ConflictTarget":
                        return "Es wird die Konfliktaktion 'USE_TARGET' angewendet.";
                    case "MSG_ConflictIgnore":
                        return "Es wird die Konfliktaktion 'IGNORE' angewendet.";
                    case "MSG_WasSkipped":
                        return " wurde übersprungen.";
                    case "MSG_WasSynced":
                        return " wurde synchronisiert.";
                    case "MSG_NoMappingFound":
                        // This text and the target-search texts that follow all begin with ": ",
                        // so each needs a record description in front of it.
                        return ": Es wurde kein direktes Mapping gefunden.";
                    case "MSG_TargetSearch":
                        // Ends with an opening apostrophe and no closing one. The caller appends
                        // the where clause and must also supply the closing apostrophe, otherwise
                        // the quote stays open in the output.
                        return ": Suche vorhandene Datensätze mit der WhereClause '";
                    case "MSG_DupeTargetFound":
                        // Ends in "=> " so that the description of the duplicate follows the
                        // arrow.
                        return ": Es wurde eine Dublette gefunden => ";
                    case "MSG_NoTargetFoundSkip":
                        // The NoTargetFound, OneTargetFound and MultiTargetFound texts describe an
                        // outcome by the number of matches (none, one or several) and by the step
                        // taken: skip, write, repeat, map, sync or create new. Only the Multi
                        // variants have a slot, {0}, for the number of matches.
                        return ": Es wurde keine Übereinstimmung im Zielsystem gefunden und der Datensatz übersprungen.";
                    case "MSG_NoTargetFoundWrite":
                        return ": Es wurde keine Übereinstimmung gefunden. Es wird ein neues Mapping und ein neuer Datensatz angelegt.";
                    case "MSG_NoTargetFoundRepeat":
                        return ": Es wurde keine Übereinstimmung im Zielsystem gefunden. Der Datensatz wird wiederholt.";
                    case "MSG_OneTargetFoundSkip":
                        return ": Es wurde eine Übereinstimmung im Zielsystem gefunden und der Datensatz übersprungen.";
                    case "MSG_OneTargetFoundMapping":
                        return ": Es wurde ein Datensatz gefunden. Ein neues Mapping wird angelegt.";
                    case "MSG_OneTargetFoundSync":
                        return ": Es wurde ein Datensatz gefunden. Ein neues Mapping wird angelegt und der Datensatz synchronisiert.";
                    case "MSG_OneTargetFoundNew":
                        return ": Es wurde ein Datensatz gefunden. Es wird ein neues Mapping und ein neuer Datensatz angelegt.";
                    case "MSG_MultiTargetFoundSkip":
                        return ": Es wurden {0} Übereinstimmungen im Zielsystem gefunden und der Datensatz übersprungen.";
                    case "MSG_MultiTargetFoundMapping":
                        // The Mapping and Sync variants say the new mapping is tied to the first
                        // hit. The New variant instead reports both a new mapping and a new
                        // record.
                        return ": Es wurden {0} Übereinstimmungen im Zielsystem gefunden und ein neues Mapping für den ersten Treffer angelegt.";
                    case "MSG_MultiTargetFoundSync":
                        return ": Es wurden {0} Übereinstimmungen im Zielsystem gefunden, ein neues Mapping für den ersten Treffer angelegt und der Datensatz synchronisiert.";
                    case "MSG_MultiTargetFoundNew":
                        return ": Es wurden {0} Übereinstimmungen im Zielsystem gefunden, ein neues Mapping und ein neuer Datensatz angelegt.";
                    case "MSG_TargetIsDeleted":
                        return ": Mapping wurde als gelöscht markiert.";
                    case "MSG_StartCustomWebservice":
                        return "Starte Webservice '{0}'.";
                    case "MSG_StartedCustomWebservice":
                        // Ends in "unter " with no period, so the address of the started service
                        // is appended after it. {0} takes the service name.
                        return "Webservice '{0}' gestartet unter ";

                    // Systemmeldungen
                    case "MSG_Welcome":
                        return "Willkommen!";
                    case "MSG_CreateServer":
                        // The trailing space leads into the port number. Appending 8080 gives
                        // "Erzeuge GarriVio mit Port 8080".
                        return "Erzeuge GarriVio mit Port ";
                    case "MSG_StartWebservice":
                        // MSG_StartWebservice has no slot. MSG_StartedWebservice ends in "unter "
                        // for an appended address, like MSG_StartedCustomWebservice.
                        return "Starte VELTEVIK Webservice";
                    case "MSG_StartedWebservice":
                        return "VELTEVIK Webservice gestartet unter ";
                    case "MSG_DeleteProcess":
                        // From here on most messages come in pairs. A present-tense text such as
                        // "Lösche ..." or "Speichere ..." goes before an operation, and a
                        // past-tense "... wurde ..." text goes after it, both with the same slot.
                        // {0} receives whatever identifies the process in the caller's call.
                        return "Lösche Prozess {0}.";
                    case "MSG_DeletedProcess":
                        return "Prozess {0} wurde gelöscht.";
                    case "MSG_DeleteMappings":
                        return "Lösche alle Mappings für den Prozess {0}.";
                    case "MSG_DeletedMappings":
                        return "Alle Mappings für den Prozess {0} wurden gelöscht.";
                    case "MSG_DeleteMapping":
                        return "Lösche Mapping mit der ID {0}.";
                    case "MSG_DeletedMapping":
                        return "Mapping mit ID {0} wurde gelöscht.";
                    case "MSG_ResetMappings":
                        return "Setze alle Mappings für den Prozess {0} zurück.";
                    case "MSG_ResetedMappings":
                        // {0} is the process in both reset messages. The key MSG_ResetedMappings
                        // has to be passed exactly as spelled, because matching is exact.
                        return "Alle Mappings für den Prozess {0} wurden zurückgesetzt.";
                    case "MSG_MappingSaved":
                        return "Datenabbildung wurde gespeichert.";
                    case "MSG_SaveProcessDetail":
                        // {0} is the quoted name and {1} the ID. The connection, data service and
                        // process-parameter save messages use the same two-slot layout.
                        return "Speichere Prozess '{0}' mit ID {1}.";
                    case "MSG_SavedProcessDetail":
                        return "Prozess '{0}' mit ID {1} wurde gespeichert.";
                    case "MSG_SaveProcessParam":
                        return "Speichere Prozess-Parameter '{0}' mit ID {1}.";
                    case "MSG_SavedProcessParam":
                        return "Prozess-Parameter '{0}' mit ID {1} wurde gespeichert.";
                    case "MSG_SaveLog":
                        // MSG_SaveLog has a slot but MSG_SavedLog has none, so the completion
                        // message does not name the log.
                        return "Speichere Protokoll {0}.";
                    case "MSG_SavedLog":
                        return "Protokoll wurde gespeichert.";
                    case "MSG_DeletedLogs":
                        // {0} is the number of deleted logs. "Protokoll(e)" and "wurde(n)" cover
                        // both one and many, so counts of 1 and 12 both fit this template.
                        return "{0} Protokoll(e) wurde(n) gelöscht.";
                    case "MSG_ProcessStarted":
                        return "Der Prozess {0} wurde gestartet.";
                    case "MSG_ProcessCompletedDetail":
                        return "Der Prozess '{0}' wurde abgeschlossen.";
                    case "MSG_SaveAction":
                        return "Speichere Aktion mit ID {0}.";
                    case "MSG_SavedAction":
                        return "Aktion mit ID {0} wurde gespeichert.";
                    case "MSG_DeleteActions":
                        return "Lösche angeforderte Aktionen.";
                    case "MSG_DeletedActions":
                        // {0} is the number of deleted actions, and the noun stays plural whatever
                        // the count.
                        return "Es wurden {0} Aktionen gelöscht.";
                    case "MSG_DeleteChangedDataProcess":
                        return "Lösche alle Änderungsdatensätze für den Prozess {0}.";
                    case "MSG_DeletedChangedDataProcess":
                        return "Alle Änderungsdatensätze für den Prozess {0} wurden gelöscht.";
                    case "MSG_DeleteChangedData":
                        return "Lösche Änderungsdatensatz mit der ID {0}.";
                    case "MSG_DeletedChangedData":
                        return "Änderungsdatensatz mit der ID {0} wurde gelöscht.";
                    case "MSG_SaveConnectionDetail":
                        return "Speichere Verbindung '{0}' mit ID {1}.";
                    case "MSG_SavedConnectionDetail":
                        return "Verbindung '{0}' mit ID {1} wurde gespeichert.";
                    case "MSG_RefreshSchemaDetail":
                        return "Aktualisiere Schema für Verbindung '{0}'.";
                    case "MSG_RefreshedSchemaDetail":
                        return "Schema für Verbindung '{0}' wurde aktualisiert.";
                    case "MSG_DeleteConnection":
                        return "Lösche Verbindung {0}.";
                    case "MSG_DeletedConnection":
                        return "Verbindung {0} wurde gelöscht.";
                    case "MSG_SaveDataserviceDetail":
                        return "Speichere Datendienst '{0}' mit ID {1}.";
                    case "MSG_SavedDataserviceDetail":
                        return "Datendienst '{0}' mit ID {1} wurde gespeichert.";
                    case "MSG_DeleteDataservice":
                        return "Lösche Datendienst {0}.";
                    case "MSG_DeletedDataservice":
                        return "Datendienst {0} wurde gelöscht.";
                    case "MSG_ClearDataservice":
                        return "Leere Datendienst {0}.";
                    case "MSG_ClearedDataservice":
                        return "Datendienst {0} wurde geleert.";
                    case "MSG_QueuedDataservice":
                        // {0} is the data service and {1} the ActionId of the queued action. The
                        // English text keeps the same order.
                        return "Der Datendienst {0} wurde mit der ActionId {1} in die Warteschlange eingereiht.";
                    case "MSG_DeleteIntDataProcess":
                        return "Lösche alle Backups für den Prozess {0}.";
                    case "MSG_DeletedIntDataProcess":
                        return "Alle Backups für den Prozess {0} wurden gelöscht.";
                    case "MSG_DeleteIntDataMapping":
                        return "Lösche alle Backups für das Mapping {0}.";
                    case "MSG_DeletedIntDataMapping":
                        return "Alle Backups für das Mapping {0} wurden gelöscht.";
                    case "MSG_DeleteIntDataDetail":
                        return "Lösche Backup mit der ID {0}.";
                    case "MSG_DeletedIntDataDetail":
                        return "Backup mit der ID {0} wurde gelöscht.";
                    case "MSG_ProcessIsRunningDelay":
                        // {0} is the process ID. One text covers three cases, the same process, a
                        // complementary one or a parallel one already running, so the message does
                        // not say which of them caused the delay.
                        return "Der Prozess mit der ID {0}, ein Komplementärprozess oder ein Parallelprozess laufen bereits. Die Ausführung wird verzögert.";
                    case "MSG_AutoStartProcess":
                        return "Prozessverarbeitung wird automatisch gestartet.";
                    case "MSG_AutoStartDataService":
                        return "Datendienstverarbeitung wird automatisch gestartet.";
                    case "MSG_ForceServerStopped":
                        return "Der Server Stop wurde erzwungen.";
                    case "MSG_ServerStopped":
                        return "Der Server wurde gestoppt.";
                    case "MSG_JobTimerStarted":
                        return "Die Prozessverarbeitung wurde gestartet.";
                    case "MSG_JobTimerStopped":
                        // MSG_JobTimerStopped returns the same text as MSG_StopServer, and the
                        // English branch does the same, so log lines from these two keys cannot be
                        // told apart by their text.
                        return "Der Serverprozess wird beendet.";
                    case "MSG_ServiceTimerStarted":
                        return "Die Datendienstverarbeitung wurde gestartet.";
                    case "MSG_ServiceTimerStopped":
                        return "Die Datendienstverarbeitung wurde gestoppt.";
                    case "MSG_LoginSuccessfull":
                        // The four login and logout texts end with ": " so that a user name can be
                        // appended.
                        return "Anmeldung erfolgreich: ";
                    case "MSG_SilentLoginSuccessfull":
                        return "Hintergrundanmeldung erfolgreich: ";
                    case "MSG_LogoutSuccessfull":
                        return "Benutzer abgemeldet: ";
                    case "MSG_SilentLogoutSuccessfull":
                        return "Hintergrundbenutzer abgemeldet: ";
                    case "MSG_LoadProcess":
                        return "Lade Prozess ";
                    case "MSG_DataServiceInProgressReset":
                        // {0} is the action ID and {1} the service ID. MSG_ProcessInProgressReset
                        // uses the same order with a process ID as the second value.
                        return "Die Datendienst-Aktion mit der ID {0}, ServiceId {1} befand sich noch im Status 'InProgress' und wurde zurückgesetzt.";
                    case "MSG_DataServiceIsRunningDelay":
                        return "Der Datendienst mit der ID '{0}' läuft bereits. Die Ausführung wird verzögert.";
                    case "MSG_LoadDataservice":
                        return "Lade Datendienst ";
                    case "MSG_DataServiceStarted":
                        return "Der Datendienst '{0}' wurde gestartet.";
                    case "MSG_DataServiceCompletedDetail":
                        return "Der Datendienst '{0}' wurde abgeschlossen.";
                    case "MSG_StartServer":
                        return "Der Serverprozess wird gestartet.";
                    case "MSG_StopServer":
                        return "Der Serverprozess wird beendet.";
                    case "MSG_CopyPlugins":
                        return "Kopiere Plugins für Prozesse und Verbindungen für diesen Server in das Arbeitsverzeichnis.";
                    case "MSG_SearchRunningActions":
                        return "Prüfe auf nicht abgeschlossene laufende Aktionen für diesen Server.";
                    case "MSG_ProcessInProgressReset":
                        return "Die Aktion mit der ID {0}, ProzessId {1} befand sich noch im Status 'InProgress' und wurde zurückgesetzt.";
                    case "MSG_SaveCompleted":
                        return "Schreibvorgang abgeschlossen.";
                    case "MSG_ProcessedSuccessful":
                        return " wurde erfolgreich verarbeitet.";
                    case "MSG_ProcessedCancel":
                        return " wurde wegen Abbruch durch Benutzer nicht verarbeitet.";
                    case "MSG_DataServiceGlobalError":
                        return "Der Datendienst wurde mit einem globalen Fehler abgeschlossen.";
                    case "MSG_DataServiceErrors":
                        return "Der Datendienst wurde mit {0} Fehler(n) abgeschlossen. Es wird die Fehlermethode '{1}' angewendet.";
                    case "MSG_DataServiceCompleted":
                        return "Der Datendienst wurde erfolgreich abgeschlossen.";
                    case "MSG_DataServiceNoResult":
                        return "Die Abfrage hat kein Resultat geliefert. Der Versand wird nicht durchgeführt.";
                    case "MSG_NextSchedule":
                        // Ends with ": " so an appended time is separated by a space. The English
                        // text ends at the colon with no space, so a time appended there follows
                        // the colon directly.
                        return "Die nächste Ausführung findet zu folgender Uhrzeit statt: ";
                    case "MSG_ScheduleExpired":
                        return "Der Zeitplan ist abgelaufen. Es findet keine erneute Ausführung statt.";
                    case "MSG_ErrorRepeatOnce":
                        return "Die aktuelle Aktion war bereits eine Fehlerbehandlung und wird nicht wieder eingereiht.";
                    case "MSG_ProcessedOutOf":
                        // {0} is the number processed and {1} the total, so 3 and 10 give "3 von
                        // 10 Datensätzen verarbeitet". It has no period, unlike most status
                        // sentences here.
                        return "{0} von {1} Datensätzen verarbeitet";
                    case "MSG_RunQuery":
                        return "Abfrage wird ausgeführt";
                    case "MSG_GetSchema":
                        return "Schemaabfrage wird ausgeführt";
                    case "MSG_ServerConnected":
                        return "Die Verbindung zum Server wurde hergestellt.";
                    case "MSG_ServerDisconnected":
                        return "Der Server hat die Verbindung getrennt.";
                    case "MSG_LoadDataservices":
                        return "Lade Datendienste";
                    case "MSG_LoadProcesses":
                        return "Lade Prozesse";
                    case "MSG_LoadConnections":
                        return "Lade Verbindungen";
                    case "MSG_SyncConnectionPlugins":
                        return "Synchronisiere Plugins für Verbindungen";
                    case "MSG_SyncProcessPlugins":
                        return "Synchronisiere Plugins für Prozesse und Datendienste";
                    case "MSG_FirstInitRequired":
                        return "Bitte nehmen Sie die Ersteinrichtung vor.";
                    case "MSG_Validate":
                        return "Validiere Daten";
                    case "MSG_LoadQueue":
                        return "Lade Warteschlange";
                    case "MSG_LoadLogs":
                        return "Lade Protokolle";
                    case "MSG_ExportLogs":
                        return "Exportiere Protokolle";
                    case "MSG_LoadIntData":
                        return "Lade Sicherungsspeicher";
                    case "MSG_LoadChangedData":
                        return "Lade Änderungsspeicher";
                    case "MSG_LoadDataMappings":
                        return "Lade Datenabbildungen";
                    case "MSG_LoadResults":
                        return "Lade Ergebnisse";
                    case "MSG_LoadFiles":
                        return "Lade Dateien";
                    case "MSG_LoadServer":
                        return "Lade Serverinformationen";
                    case "MSG_LoadUser":
                        return "Lade Benutzer";
                    case "MSG_ScheduleIsActive":
                        return "Die Zeitsteuerung ist aktiv.";
                    case "MSG_ScheduleIsActiveNoQueue":
                        // Separates an active schedule that has no queue entry from a plain active
                        // one. The exclamation mark is part of the returned text.
                        return "Die Zeitsteuerung ist aktiv, aber es fehlt ein Warteschlangeneintrag!";
                    case "MSG_ScheduleIsInactive":
                        return "Die Zeitsteuerung ist nicht aktiv.";
                    case "MSG_StartJobRunner":
                        return "Starte Prozessverarbeitung";
                    case "MSG_StopJobRunner":
                        return "Stoppe Prozessverarbeitung";
                    case "MSG_JobRunnerStarted":
                        return "Prozessverarbeitung gestartet";
                    case "MSG_JobRunnerStopped":
                        return "Prozessverarbeitung gestoppet";
                    case "MSG_StartServiceRunner":
                        return "Starte Datendienstverarbeitung";
                    case "MSG_StopServiceRunner":
                        return "Stoppe Datendienstverarbeitung";
                    case "MSG_ServiceRunnerStarted":
                        return "Datendienstverarbeitung gestartet";
                    case "MSG_ServiceRunnerStopped":
                        return "Datendienstverarbeitung gestoppet";
                    case "MSG_ReportSending":
                        return "Berichtsemail senden";
                    case "MSG_SendMail":
                        return "Versende Email";
                    case "MSG_MappingSave":
                        return "Speichere Datenabbildung";
                    case "MSG_SaveConnection":
                        return "Speichere Verbindung";
                    case "MSG_ConnectionSaved":
                        return "Verbindung gespeichert";
                    case "MSG_RefreshSchema":
                        return "Schema wird aktualisiert";
                    case "MSG_SchemaRefreshed":
                        return "Aktualisierung abgeschlossen";
                    case "MSG_SaveProcess":
                        return "Speichere Prozess";
                    case "MSG_SaveDataservice":
                        return "Speichere Datendienst";
                    case "MSG_SaveUser":
                        return "Speichere Benutzer";
                    case "MSG_UserSaved":
                        return "Benutzer gespeichert";
                    case "MSG_DeleteQueue":
                        return "Lösche Warteschlange";
                    case "MSG_DeleteLogs":
                        return "Lösche Protokolle";
                    case "MSG_DeleteIntData":
                        return "Lösche Sicherungsspeicher";
                    case "MSG_ResetSync":
                        return "Setze Sync-Informationen zurück";
                    case "MSG_SaveDataMapping":
                        return "Speichere Datenabbildung";
                    case "MSG_DataMappingSaved":
                        return "Datenabbildung wurde gespeichert.";
                    case "MSG_GetVersion":
                        return "Ermittle Version";
                    case "MSG_ActivateSchedules":
                        return "Aktiviere Zeitpläne";
                    case "MSG_CreateAction":
                        return "Erstelle Aktion";
                    case "MSG_ActionCreated":
                        return "Aktion wurde erstellt.";
                    case "MSG_ProcessScheduled":
                        return "Der Prozess '{0}' wurde in die Warteschlange eingereiht.";
                    case "MSG_DeactivateSchedules":
                        return "Deativiere Zeitpläne";
                    case "MSG_StartProcesses":
                        return "Starte Prozesse";
                    case "MSG_ActivateProcess":
                        return "Aktiviere Prozess";
                    case "MSG_StartProcess":
                        return "Starte Prozess";
                    case "MSG_ServiceScheduled":
                        return "Der Datendienst '{0}' wurde in die Warteschlange eingereiht.";
                    case "MSG_StartService":
                        return "Starte Datendienst";
                    case "MSG_ActivateService":
                        return "Aktiviere Datendienst";
                    case "MSG_StartServices":
                        return "Starte Datendienste";
                    case "MSG_ProcessWarning":
                        return "Die Synchronisierung wurde mit {0} Warnung(en) abgeschlossen.";
                    case "MSG_NoScheduleForFailed":
                        return "Laut Ausführungsplan gibt es keine nächste Ausführungszeit, an die die fehlerhaften Datensätze übergeben werden können.";
                    case "MSG_NoFailedRepeat":
                        return "Die Aktion für die Fehlerwiederholung war NULL.";
                    case "MSG_PostProcessScheduled":
                        return "Der Nachfolgeprozess wurde eingereiht.";
                    case "MSG_ProcessLoadAll":
                        return "Lade alle Datensätze für Komplett-Synchronisierung.";
                    case "MSG_ProcessLoadSingle":
                        return "Lade Daten für AdHoc-Synchronisierung.";
                    case "MSG_ProcessLoadChanged":
                        // Ends with ": " for an appended date. The singular and plural
                        // changed-record texts below take their date through a slot instead.
                        return "Lade geänderte Datensätze seit: ";
                    case "MSG_ChangedRecordFound":
                        // The singular text uses {0} for the date. The plural
                        // MSG_ChangedRecordsFound uses {0} for the count and {1} for the date, so
                        // the date moves from {0} to {1} between the two.
                        return "Es wurde ein Datensatz gefunden, der sich seit {0} geändert hat.";
                    case "MSG_ChangedRecordsFound":
                        return "Es wurden {0} Datensätze gefunden, die sich seit {1} geändert haben.";
                    case "MSG_EventDialogInfo":
                        return "Über die Übereinstimmungsregel kann eine Aktualisierung von Zieldaten ausgelöst werden.";
                    case "MSG_StartEvent":
                        return "Abfragenverarbeitung wird gestartet.";
                    case "MSG_StartTransfer":
                        return "Übertragung wird gestartet.";
                    case "MSG_EventCurrentSyncDate":
                        // MSG_EventCurrentSyncDate and MSG_CurrentSyncVersion end with ": " for an
                        // appended date or version.
                        return "Aktuelles Datensatz-Datum lautet: ";
                    case "MSG_CurrentSyncVersion":
                        return "Aktuelle Datensatz-Version lautet: ";
                    case "MSG_ProcessCompleteRepeatRecord":
                        // Another singular and plural pair: the singular text has no slot, and the
                        // plural one puts the count into {0}.
                        return "Der Prozess wurde abgeschlossen. Ein Datensatz wurde nicht übertragen und wird mit dem nächsten geplanten Lauf wiederholt.";
                    case "MSG_ProcessCompleteRepeatRecords":
                        return "Der Prozess wurde abgeschlossen. {0} Datensätze wurden nicht übertragen und werden mit dem nächsten geplanten Lauf wiederholt.";
                    case "MSG_RunProcess":
                        return "Prozess wird gestartet.";
                    case "MSG_ReadFile":
                        // Ends with ": " so that the file name or path follows.
                        return "Lese Datei: ";

                    //Fragetexte in MessageBoxen
                    case "CONF_DeleteTransformationStep":
                        // {0} is the step, so 2 yields "Schritt 2 löschen?". CONF_DeleteStep is a
                        // short form with no slot.
                        return "Schritt {0} löschen?";
                    case "CONF_DeleteStep":
                        return "Schritt löschen";
                    case "CONF_SaveTransformationChanges":
                        return "Änderungen in der Transformation speichern?";
                    case "CONF_SaveChanges":
                        return "Änderungen speichern?";
                    case "CONF_UpdateDatabase":
                        return "Die Version wurde geändert. Sollen notwendige Anpassungen an der Integrationsdatenbank ausgeführt werden?";
                    case "CONF_ReportSending":
                        // The three-day span is written into the question text and is not a slot,
                        // so the period cannot be changed through the call.
                        return "Bericht der letzten 3 Tage per Email versenden?";
                    case "CONF_UpdateDatabaseShort":
                        return "Soll die Aktualisierung der Integrationsdatenbank ausgeführt werden?";
                    case "CONF_IntDateRestore":
                        // Contains \r\n, a carriage return and line feed, so in a control that
                        // shows line breaks the question appears on a second line of its own.
                        return "Der aktuelle Stand wird mit dieser Kopie überschrieben.\r\nSind Sie sicher, dass Sie diese Datensatzkopie wiederherstellen wollen?";
                    case "CONF_LogExport":
                        return "Protokolle exportieren";
                    case "CONF_LogConfirmExport":
                        // Also split by \r\n, so the bracketed note about the length limit forms
                        // the second line.
                        return "Soll das Protokoll von der aktuellen Position aus exportiert werden?\r\n(Ausgabe ist längenbeschränkt)";
                    case "CONF_DeleteQueue":
                        return "Sollen alle Warteschlangeneinträge gelöscht werden?";
                    case "CONF_Queue":
                        return "Warteschlange";
                    case "CONF_DeleteLogs":
                        return "Sollen alle Protokolle gelöscht werden?";
                    case "CONF_DeleteIntData":
                        return "Sollen alle Sicherungen gelöscht werden?";
                    case "CONF_ResetSync":
                        return "Sollen alle Sync-Informationen zurückgesetzt werden?";
                    case "CONF_DeleteConnection":
                        return "Hiermit löschen Sie die Verbindung. Alle zugeordneten Prozesse, Datendienste und CRM Systeme werden nicht mehr funktionstüchtig sein!";
                    case "CONF_DeleteProcess":
                        return "Hiermit löschen Sie den Prozess, sowie alle Action-, Mapping- und Log-Dateien.";
                    case "CONF_DeleteService":
                        return "Hiermit löschen Sie den Datendienst, sowie alle Aktionen und Protokolle.";
                    case "CONF_ClearService":
                        // Last German case. A key not matched above leaves the switch and reaches
                        // the shared return at the end of the method.
                        return "Hiermit leeren Sie den Zwischenspeicher im VELTEVIK für diesen Datendienst.";
                }
            }
            else {
                // The English switch runs for every culture whose name does not begin with "de".
                // It lists the keys in a different order, which has no effect because cases match
                // by value. It has no cases for Required, MENU_ConvertFieldType and
                // MENU_TruncateValue, and it adds MSG_MissingSourceDate, which the German switch
                // does not have.
                switch (Key) {
                    // Lizenzmeldungen
                    case "LIC_InvalidLicence":
                        // The English license texts mirror the German ones, including the labels
                        // ending in ": " and the version sentence that stops before the number.
                        return "The license is invalid.";
                    case "LIC_NoLicence":
                        return "There is no license.";
                    case "LIC_OnlineUnavailable":
                        return "The online license check was unsuccessful.";
                    case "LIC_WrongFormat":
                        return "The format of the license is invalid.";
                    case "LIC_WrongOnlineFormat":
                        return "The format of the online license check is invalid.";
                    case "LIC_MaxCountConnections":
                        return "Maximum number of connections: ";
                    case "LIC_Serial":
                        return "Serial: ";
                    case "LIC_Licence":
                        return "License: ";
                    case "LIC_InvalidVersion":
                        return "Your license is invalid. The maximum allowed version of the VELTEVIK is ";
                    case "LIC_ExtendedRequired":
                        return "Your license is invalid. You need an 'Extended Version' for the execution.";

                    //Mailtexte
                    case "MAIL_NewVersion":
                        return "VELTEVIK - New version available";
                    case "MAIL_Error":
                        // After the hyphen the English subjects for the error and warning keys
                        // read "error message" and "warning report", longer than the German single
                        // nouns.
                        return "VELTEVIK - error message";
                    case "MAIL_Warnings":
                        return "VELTEVIK - warning report";

                    // Allgemeine Texte
                    case "Yes":
                        return "Yes";
                    case "No":
                        return "No";
                    case "Unlimited":
                        return "unlimited";
                    case "TooltipContext":
                        return "Use the right mouse button for a context menu or open the entry by double-clicking.";
                    case "Error":
                        return "Error";
                    case "Changed":
                        return "(changed)";
                    case "SelectPage":
                        return "Select page";
                    case "Hint":
                        // Returns "Info" for the key Hint, where German returns "Tipp".
                        return "Info";
                    case "Ready":
                        return "Ready";
                    case "Refresh":
                        return "Refresh";
                    case "Database":
                        return "Database";

                    //Fragmente
                    case "CopyAttach":
                        return "Copy";

                    // Zählwörter
                    case "Erster":
                        // Translations for the German ordinal keys. Without these cases an English
                        // user would see the German word, because the fallback returns the key
                        // unchanged.
                        return "First";
                    case "Zweiter":
                        return "Second";
                    case "Dritter":
                        return "Third";
                    case "Vierter":
                        return "Fourth";
                    case "Letzter":
                        return "Last";

                    // Scheduler
                    case "SchedulerMinutes":
                        // Plain plural forms only, unlike the German texts with their "(n)" and
                        // "(e)" endings.
                        return "Minutes";
                    case "SchedulerHours":
                        return "Hours";
                    case "SchedulerDays":
                        return "Days";
                    case "SchedulerWeeks":
                        return "Weeks";
                    case "SchedulerMonths":
                        return "Months";

                    // Property Gridview Ausgabe
                    case "PrimaryKey":
                        return "Primary key, ";
                    case "ReadOnly":
                        // The English list stops at ReadOnly. Asking for "Required" under an
                        // English culture returns the bare key, without the ", " the German text
                        // ends with.
                        return "read-only, ";

                    // Captions Pages
                    case "CAPT_TransformationReceipt":
                        // The English captions start with CAPT_TransformationReceipt. The position
                        // of a case in the switch does not affect which one matches.
                        return "Transformation receipt";
                    case "CAPT_Mappings":
                        return "Mappings";
                    case "CAPT_Columns":
                        return "Columns";
                    case "CAPT_Common":
                        return "Common";
                    case "CAPT_Query":
                        return "Query";
                    case "CAPT_Schedule":
                        return "Schedule";
                    case "CAPT_Experts":
                        return "Expert settings";
                    case "CAPT_Settings":
                        return "Settings";
                    case "CAPT_Data":
                        return "Data";
                    case "CAPT_ChangedData":
                        return "Changed data";
                    case "CAPT_DataMapping":
                        return "Data mapping";
                    case "CAPT_IntData":
                        return "Backup data";
                    case "CAPT_Files":
                        return "Files";
                    case "CAPT_ProcessQueue":
                        return "Queue processes";
                    case "CAPT_DataserviceQueue":
                        return "Queue data services";
                    case "CAPT_ProcessLogs":
                        return "Protocol processes";
                    case "CAPT_DataserviceLogs":
                        return "Protocol data services";
                    case "CAPT_DataserviceResult":
                        return "Data services result";
                    case "CAPT_Connections":
                        return "Connections";
                    case "CAPT_Processes":
                        return "Processes";
                    case "CAPT_Dataservices":
                        return "Data services";
                    case "CAPT_ConnectionPlugins":
                        return "Connection plugins";
                    case "CAPT_ProcessPlugins":
                        return "Process plugins";
                    case "CAPT_DataservicePlugins":
                        return "Data service plugins";
                    case "CAPT_SetupResources":
                        // CAPT_SetupResources is the singular "Deployment resource" here, while
                        // the German caption is a plural noun.
                        return "Deployment resource";
                    case "CAPT_LogFiles":
                        return "Log files";
                    case "CAPT_Help":
                        return "Help";
                    case "CAPT_Actions":
                        return "Actions";
                    case "CAPT_VeltevikUser":
                        return "VELTEVIK user";
                    case "CAPT_Logs":
                        return "Logs";
                    case "CAPT_TransformationPosition":
                        return "Transformation position";
                    case "CAPT_MappingPosition":
                        return "Mappings position";
                    case "CAPT_MappingReceipt":
                        return "Mappings receipt";
                    case "CAPT_ExistingMappings":
                        return "Existing mappings";


                    // Spalten ListViews
                    case "COL_Process":
                        return "Process";
                    case "COL_Dataservice":
                        return "Data service";
                    case "COL_Action":
                        return "Action";
                    case "COL_Warning":
                        return "Warning";
                    case "COL_Skipped":
                        return "Skipped";
                    case "COL_Order":
                        return "Order";
                    case "COL_Caption":
                        return "Caption";
                    case "COL_Display":
                        return "Display";
                    case "COL_Summary":
                        return "Summary";
                    case "COL_Total":
                        return "Total";
                    case "COL_Successful":
                        return "Successful";
                    case "COL_Failed":
                        return "Failed";
                    case "COL_Remaining":
                        return "Remaining";
                    case "COL_Done":
                        return "Done";
                    case "COL_Repeat":
                        return "Repeat";
                    case "COL_CreatedDate":
                        return "Created date";
                    case "COL_RecordType":
                        return "Record type";
                    case "COL_Record":
                        return "Record";
                    case "COL_Description":
                        return "Description";
                    case "COL_FileName":
                        return "Filename";
                    case "COL_Size":
                        return "Size";
                    case "COL_ModifiedDate":
                        return "Modified date";
                    case "COL_Type":
                        return "Type";
                    case "COL_ActionExecuteDate":
                        return "Scheduled execution";
                    case "COL_ActionFinishDate":
                        return "Finish";
                    case "COL_ActionStartTypeName":
                        // COL_Type, COL_ActionStartTypeName and COL_LogType all return "Type"
                        // here, as they all return "Typ" in German.
                        return "Type";
                    case "COL_MappingLastSyncDate":
                        return "Last sync";
                    case "COL_MappingSourceRecordId":
                        return "Source Record";
                    case "COL_MappingTargetRecordId":
                        return "Target Record";
                    case "COL_MappingTargetIsDeleted":
                        return "Target has been deleted";
                    case "COL_LogType":
                        return "Type";
                    case "COL_LogMessage":
                        return "Message";
                    case "COL_UserLogon":
                        return "User logon";
                    case "COL_UserIsActive":
                        return "Is active";
                    case "COL_UserService":
                        return "User identification";
                    case "COL_PermissionGroups":
                        return "Permission groups";
                    case "COL_Language":
                        return "Language";
                    case "COL_LastLogon":
                        return "Last logon";
                    case "COL_LastAddress":
                        return "Last address";
                    case "COL_MappingSource":
                        return "Source";
                    case "COL_MappingSourceField":
                        return "Source Field";
                    case "COL_MappingSourceType":
                        return "Source Type";
                    case "COL_MappingSourceLength":
                        return "Source Length";
                    case "COL_MappingTargetField":
                        return "Target Field";
                    case "COL_MappingTargetType":
                        return "Target Type";
                    case "COL_MappingTargetLength":
                        return "Target Length";
                    case "COL_MappingMessage":
                        return "Message";

                    // Feldkategorien
                    case "CAT_Common":
                        // Keeps the "1. " prefix so that, sorted by text, this category still
                        // comes before "Additional Information".
                        return "1. Common";
                    case "CAT_Additional":
                        return "Additional Information";

                    // Fehler
                    case "ERR_ConflictSourceMappingVersion":
                        // The slot order matches German. Putting "Order 12" in front and
                        // formatting with 5 and 3 gives "Order 12 has a higher version in the
                        // mapping (5), than in the source (3)."
                        return " has a higher version in the mapping ({0}), than in the source ({1}).";
                    case "ERR_EmptyTargetIdInMapping":
                        return ": The targetID of the mapping was empty.";
                    case "ERR_TargetWithoutVersion":
                        return "The saved target object was reloaded, but does not contain a version number.";
                    case "ERR_ConflictTargetMappingVersion":
                        return " has a higher version in the target than in the mapping (version target: {0}, version mapping: {1}).";
                    case "ERR_ProcessFailed":
                        return "The process was completed with an error.";
                    case "ERR_MissingSourceSchema":
                        return "The source schema is missing.";
                    case "ERR_MissingTargetSchema":
                        return "The target schema is missing.";
                    case "ERR_AmbiguousLinkType":
                        return "Double LinkType at ";
                    case "ERR_CreateConvertTable":
                        return "Error converting to DataTable ";
                    case "ERR_UpdatedDate":
                        return "The update date was empty. The current system date is used.";
                    case "ERR_CancelByUserDetail":
                        return " was not synced because of user abort.";
                    case "ERR_ConflictSourceMappingDate":
                        // {0} is the mapping date and {1} the source date, as in German. The text
                        // starts with a space, so the record description goes directly in front of
                        // it.
                        return " already has a higher synchronization date than its update date: date mapping = {0}, date source = {1}.";
                    case "ERR_ConflictTargetDate":
                        return " has a higher modification date in the target ({0}) than in the mapping ({1}).";
                    case "ERR_MissingTargetId":
                        return ": The targetID of the mapping is empty.";
                    case "ERR_NoTargetIdInMapping":
                        return ": The data mapping with the ID {0} did not contain a target ID. A new mapping is created and a new data record is created.";
                    case "ERR_TargetNotFound":
                        return ": Target record with ID '{0}' was not found. The mapping is marked as deleted.";
                    case "ERR_SearchMapping":
                        return ": Error in finding the mapping.";
                    case "ERR_ProcessGlobal":
                        return "The process was completed with a global error.";
                    case "ERR_ProcessError":
                        // With 3 and "Retry" the text reads "The process was completed with 3
                        // error (s). The error method 'Retry' is used."
                        return "The process was completed with {0} error (s). The error method '{1}' is used.";
                    case "ERR_InvalidStartParameter":
                        return "The start parameters are invalid.";
                    case "ERR_RecordNotFound":
                        return "The record with ID '{0}' was not found.";
                    case "ERR_TargetObject":
                        return "You must first specify a target object.";
                    case "ERR_EventQuery":
                        return "You must specify a query.";
                    case "ERR_RestoreNotSupported":
                        return "A restore is not supported.";
                    case "ERR_MissingVeltevikStatus":
                        return "The VELTEVIK status column was not found in the schema.";
                    case "ERR_MissingVeltevikClientNumber":
                        return "The VELTEVIK client column was not found in the schema.";
                    case "ERR_StartCustomWebservice":
                        return "Web service '{0}' could not be started.";
                    case "ERR_StartServer":
                        return "An error occurred while starting the server. The automatic restart of the VELTEVIK takes place in 5 minutes.";
                    case "ERR_SourceConnection":
                        return "You must specify a source connection.";
                    case "ERR_TargetConnection":
                        return "You must specify a target connection.";
                    case "ERR_StartWebservice":
                        return "VELTEVIK web service could not be started.";
                    case "ERR_MissingIdParam":
                        return "For the start type '{0}' you have to enter ID values.";
                    case "ERR_ProcessIsRunning":
                        return "The process is still running.";
                    case "ERR_LoadProcess":
                        return "Process with ID {0} could not be loaded.";
                    case "ERR_ClientsDisconnect":
                        return "Not all clients could be logged off.";
                    case "ERR_MissingSchema":
                        return "Schema '{0}' is missing.";
                    case "ERR_MissingPreviousActionId":
                        return "No predecessor action has been specified whose errors are to be made up.";
                    case "ERR_InvalidPreviousActionId":
                        // Unlike the German text, {0} is not in apostrophes here.
                        // ERR_ConnectionNotFound and ERR_LoadDataService below differ from German
                        // in the same way.
                        return "The action to be repeated with ID {0} was not found.";
                    case "ERR_CancelByUser":
                        return "Cancel by user";
                    case "ERR_SelectProcess":
                        return "You must specify a process.";
                    case "ERR_ConnectionNotFound":
                        return "No connection with ID {0} was found in the database.";
                    case "ERR_MissingAssembly":
                        return "The assembly for type '{0}' no longer exists.";
                    case "ERR_ConnectionClosed":
                        return "The connection is not open.";
                    case "ERR_MissingColumns":
                        return "There are no columns selected.";
                    case "ERR_MissingScript":
                        return "There is no script.";
                    case "ERR_MissingSourceEncoding":
                        return "No source encoding is selected.";
                    case "ERR_MissingTargetEncoding":
                        return "No target encoding is selected.";
                    case "ERR_InvalidNewColumn":
                        return "The name of the new column is invalid.";
                    case "ERR_InvalidFilter":
                        return "The filter is invalid.";
                    case "ERR_InvalidTable":
                        return "The table is invalid.";
                    case "ERR_InvalidTemplate":
                        return "The template is invalid.";
                    case "ERR_InsertSeparator":
                        return "Insert any delimiter.";
                    case "ERR_InvalidExpression":
                        return "The expression is invalid.";
                    case "ERR_InvalidCharacter":
                        return "Invalid character";
                    case "ERR_LoadDataService":
                        return "Data service with ID {0} could not be loaded.";
                    case "ERR_MissingDatabase":
                        return "The system database was not found. Please carry out the initial setup.";
                    case "ERR_GetParam":
                        // Same three slots in the same order as German: value, source type, target
                        // type. "abc", "String" and "Int32" give "Value 'abc' of type 'String' can
                        // not be converted to 'Int32'."
                        return "Value '{0}' of type '{1}' can not be converted to '{2}'.";
                    /* Scheduler */
                    case "ERR_NextScheduleDate":
                        return "An error occurred while searching for the next execution date.";
                    case "ERR_Scheduler1":
                        return "You must specify a trigger type (once, daily, weekly or monthly)";
                    case "ERR_Scheduler2":
                        return "You must set the MonthlyDayChoiceType property to indicate which method you want to use to select the days of the month.";
                    case "ERR_Scheduler3":
                        return "You must choose at least one month.";
                    case "ERR_Scheduler4":
                        return "You must specify at least one day.";
                    case "ERR_Scheduler5":
                        return "You must specify a base interval of at least one week.";
                    case "ERR_Scheduler6":
                        return "The unit for the basic interval of weekly schedules must be 'week'.";
                    case "ERR_Scheduler7":
                        return "You must specify a base interval of at least one day.";
                    case "ERR_Scheduler8":
                        return "The unit for the basic interval of daily schedules must be 'day'.";
                    case "ERR_Scheduler9":
                        return "You have specified a MaxDelay, which makes the specification of a MaxDelayUnit necessary.";
                    case "ERR_Scheduler10":
                        return "You have specified a repetition, which makes the specification of a RepetitionUnit necessary.";
                    case "ERR_Scheduler11":
                        return "You have specified a repetition, which makes the specification of a RepetitionDuration necessary.";
                    case "ERR_Scheduler12":
                        return "You have specified a Repetition and a RepetitionDuration, which makes the specification of a RepetitionDurationUnit necessary.";
                    case "ERR_Scheduler13":
                        return "You specified a runtime, which makes it necessary to specify a runtime unit.";
                    /* ResourceRow und Scheduler */
                    case "ERR_Required":
                        // {0} is the column and {1} the object, the same order as in German.
                        return "Column '{0}' of object '{1}' is required.";

                    // Login
                    case "ERR_ResolvingServer":
                        return "The server name could not be resolved.";
                    case "ERR_ReachServer":
                        return "The server is not available.";
                    case "ERR_Credentials":
                        return "Wrong user name or password.";

                    // Plugin Ausnahmen
                    case "ERR_Method":
                        // Ends with ": " for appended error text, with {0} for the method name, as
                        // in German.
                        return "When executing method {0}, the following error occurred: ";


                    // Persistent Benutzerverwaltung
                    case "ERR_MissingSource":
                        // {0} is the process and {1} the connection ID. ERR_MissingTarget and
                        // ERR_MissingProcess below keep the same order as their German
                        // counterparts.
                        return "The process {0} had the ID {1} as the source connection, which was not found.";
                    case "ERR_MissingTarget":
                        return "The process {0} had the ID {1} as the target connection, but it was not found.";
                    case "ERR_MissingProcess":
                        return "The data service {0} had the ID {1} as the base process, which was not found.";
                    case "ERR_MissingName":
                        return "The name is missing.";
                    case "ERR_MissingLogon":
                        return "The username is missing.";
                    case "ERR_UserExists":
                        return "The name or username is already in use.";

                    /* AddUserForm */
                    case "ERR_NoProcessInfo":
                        return "The button you selected does not contain any process information.";
                    case "ERR_NoSchedule":
                        return "The specified schedule does not lead to an executable time.";
                    case "ERR_DeactivateProcessSchedules":
                        return "There is currently a running execution for the specified process.";
                    case "ERR_NoSchema":
                        return "The schema object does not exist. Update the schema of the source connection.";
                    case "ERR_DynamicMethod":
                        return "This functionality only supports methods that only accept string parameters.";
                    case "ERR_DeactivateServiceSchedules":
                        return "There is currently a running execution for the specified data service.";
                    case "ERR_MissingSourceColumn":
                        return "The source column is not in the schema.";
                    case "ERR_MissingTargetColumn":
                        return "The target column is not in the schema.";
                    case "ERR_MappingNotLicensed":
                        return "This mapping is not supported by your license.";
                    case "ERR_TypeMismatch":
                        return "The field types do not fit.";
                    case "ERR_TargetLength":
                        return "The target field is too small.";
                    case "ERR_TargetReadonly":
                        return "The target field is read-only.";
                    case "ERR_DataMappingExists":
                        return "The data mapping already exists.";


                    // Kontextmenü
                    case "MENU_StartAdhoc":
                        // English context menu labels. This block has no cases for
                        // MENU_ConvertFieldType and MENU_TruncateValue.
                        return "Start single transfer";
                    case "MENU_Restart":
                        return "Restart";
                    case "MENU_Cancel":
                        return "Cancel";
                    case "MENU_Delete":
                        return "Delete";
                    case "MENU_Properties":
                        return "Properties";
                    case "MENU_SetDeleted":
                        return "Set deleted flag";
                    case "MENU_UnsetDeleted":
                        return "Unset deleted flag";
                    case "MENU_Restore":
                        return "Restore";
                    case "MENU_Open":
                        return "Open";
                    case "MENU_Download":
                        return "Download";
                    case "MENU_Results":
                        return "Show results";
                    case "MENU_Disconnect":
                        return "Disconnect";
                    case "MENU_StartJobRunner":
                        return "Start process processing";
                    case "MENU_StopJobRunner":
                        return "Stop process processing";
                    case "MENU_StartServiceRunner":
                        return "Start data service processing";
                    case "MENU_StopServiceRunner":
                        return "Stop data service processing";
                    case "MENU_SendErrorReport":
                        return "Send error report";
                    case "MENU_SendWarningsReport":
                        return "Send warning report";
                    case "MENU_SendStatusReport":
                        return "Send status report";
                    case "MENU_UpdateDatabase":
                        return "Update database";
                    case "MENU_AddUser":
                        return "Add new user";
                    case "MENU_ImportProcess":
                        return "Import process";
                    case "MENU_StartAllSchedules":
                        return "Enable all schedules";
                    case "MENU_StopAllSchedules":
                        return "Disable all schedules";
                    case "MENU_StartAllManual":
                        return "Start all manually";
                    case "MENU_ImportService":
                        return "Import data service";
                    case "MENU_NewConnection":
                        return "Create a new connection";
                    case "MENU_NewProcess":
                        return "Create a new process";
                    case "MENU_NewDataservice":
                        return "Create a new data service";
                    case "MENU_Copy":
                        return "Copy";
                    case "MENU_AddDataMapping":
                        return "Add data mapping";
                    case "MENU_ResetSync":
                        return "Reset sync information";
                    case "MENU_StartSchedule":
                        return "Enable schedule";
                    case "MENU_StopSchedule":
                        return "Disable schedule";
                    case "MENU_StartManual":
                        return "Start manually";
                    case "MENU_StartSingle":
                        return "Manually start for a record";
                    case "MENU_Export":
                        return "Export";
                    case "MENU_StartSchedules":
                        return "Enable schedules";
                    case "MENU_StopSchedules":
                        return "Disable schedules";
                    case "MENU_ClearResults":
                        // "Empty cache" is the English text for MENU_ClearResults, matching the
                        // German "Zwischenspeicher leeren".
                        return "Empty cache";
                    case "MENU_ResourceNewProcess":
                        // The English Resource entries use "Create new ..." without the article,
                        // so they differ from MENU_NewProcess and MENU_NewDataservice here, while
                        // in German the pairs are identical.
                        return "Create new process";
                    case "MENU_ResourceNewDataservice":
                        return "Create new data service";

                    // Meldungen
                    case "MSG_MissingMappingVersion":
                        // English suffix messages. As in German, a leading space or ": " means the
                        // caller's record description comes first.
                        return " has no version number in the mapping. Version check is skipped.";
                    case "MSG_MissingVersion":
                        return " has no version number in the record. Version check is skipped.";
                    case "MSG_ProcessTransformationStep":
                        return "Transformation '{0}' is executed.";
                    case "MSG_ErrorRepeat":
                        return "An error repetition of the process for immediate execution is queued.";
                    case "MSG_ProcessCompleted":
                        return "The process was completed successfully.";
                    case "MSG_StartSync":
                        return "Synchronization starts.";
                    case "MSG_ValidateCrmConnection":
                        return "Check connection to Sage CRM.";
                    case "MSG_ValidateCasConnection":
                        return "Check connection to CAS.";
                    case "MSG_ValidateS100Connection":
                        return "Check connection to Sage 100.";
                    case "MSG_RecordsFound":
                        return "{0} records were found.";
                    case "MSG_RecordFound":
                        return "A record was found.";
                    case "MSG_NoRecordsFound":
                        return "No records were found.";
                    case "MSG_ConvertData":
                        return "Transformation is performed.";
                    case "MSG_CreateConvertTable":
                        return "Transformation table is created.";
                    case "MSG_StartConvertData":
                        return "Transformation is started.";
                    case "MSG_TakeOverConvertedData":
                        return "Result of the transformation is adopted.";
                    case "MSG_SecondFilter":
                        return "Second filter is performed.";
                    case "MSG_LoadTargetRecord":
                        return ": Target record with ID '{0}' is reloaded.";
                    case "MSG_WasSaved":
                        return " was saved.";
                    case "MSG_WasRestored":
                        return " was successfully restored.";
                    case "MSG_MissingSourceMappingDate":
                        return " has no source date in the mapping. Check is skipped.";
                    case "MSG_MissingSourceDate":
                        // MSG_MissingSourceDate exists only in the English switch. Under a German
                        // culture the call falls through and returns "MSG_MissingSourceDate"
                        // itself.
                        return " has no date in the source. Check is skipped.";
                    case "MSG_IsInSync":
                        return " is already in sync: date mapping = {0}, date source = {1}.";
                    case "MSG_IsInSyncVersion":
                        return " is already in sync: version mapping = {0}, version source = {1}.";
                    case "MSG_MissingTargetDate":
                        return " has no date in the target. Check is skipped.";
                    case "MSG_MissingTargetMappingDate":
                        return " has no target date in the mapping. Check is skipped.";
                    case "MSG_ConflictSkip":
                        return "The conflict action 'SKIP' is applied.";
                    case "MSG_ConflictSource":
                        return "The conflict action 'USE_SOURCE' is applied.";
                    case "MSG_ConflictTarget":
                        return "The conflict action 'USE_TARGET' is applied.";
                    case "MSG_ConflictIgnore":
                        return "The conflict action 'IGNORE' is applied.";
                    case "MSG_WasSkipped":
                        return " was skipped.";
                    case "MSG_WasSynced":
                        return " was synchronized.";
                    case "MSG_NoMappingFound":
                        return ": No direct mapping was found.";
                    case "MSG_TargetSearch":
                        // Ends with an opening apostrophe and no closing one, as in German, so the
                        // caller has to append both the where clause and the closing apostrophe.
                        return ": Search existing records with the WhereClause '";
                    case "MSG_DupeTargetFound":
                        return ": A duplicate was found => ";
                    case "MSG_NoTargetFoundSkip":
                        return ": No match was found in the target system and the record was skipped.";
                    case "MSG_NoTargetFoundWrite":
                        return ": No match was found. A new mapping and record will be created.";
                    case "MSG_NoTargetFoundRepeat":
                        return ": No match was found in the target system. The record is repeated.";
                    case "MSG_OneTargetFoundSkip":
                        return ": A match was found in the target system and the record was skipped.";
                    case "MSG_OneTargetFoundMapping":
                        return ": A record was found. A new mapping is created.";
                    case "MSG_OneTargetFoundSync":
                        return ": A record was found. A new mapping is created and the record is synchronized.";
                    case "MSG_OneTargetFoundNew":
                        return ": A record was found. A new mapping and record will be created.";
                    case "MSG_MultiTargetFoundSkip":
                        return ": {0} matches were found in the target system and the record was skipped.";
                    case "MSG_MultiTargetFoundMapping":
                        return ": {0} matches were found in the target system and a new mapping was created for the first hit.";
                    case "MSG_MultiTargetFoundSync":
                        return ": {0} matches were found in the target system, a new mapping was created for the first hit, and the record was synchronized.";
                    case "MSG_MultiTargetFoundNew":
                        return ": {0} matches were found in the target system, a new mapping and a new record were created.";
                    case "MSG_TargetIsDeleted":
                        return ": Mapping was marked as deleted.";

                    // {0} is the warning count, and the English text reads "warning (s)" for any
                    // count.
                    case "MSG_ProcessWarning":
                        return "Sync completed with {0} warning (s).";
                    case "MSG_NoScheduleForFailed":
                        return "According to the execution plan, there is no next execution time to which the erroneous records can be transferred.";
                    case "MSG_NoFailedRepeat":
                        return "The action for error repetition was NULL.";
                    case "MSG_PostProcessScheduled":
                        return "The successor process was queued.";
                    case "MSG_ProcessLoadAll":
                        return "Load all records for full sync.";
                    case "MSG_ProcessLoadSingle":
                        return "Loading data for AdHoc synchronization.";
                    case "MSG_ProcessLoadChanged":
                        return "Load changed records since: ";
                    case "MSG_ChangedRecordFound":
                        return "A record has been found that has changed since {0}.";
                    case "MSG_ChangedRecordsFound":
                        return "Found {0} records that have changed since {1}.";
                    case "MSG_EventDialogInfo":
                        return "The match rule can trigger an update of target data.";
                    case "MSG_StartEvent":
                        return "Query processing starts.";
                    case "MSG_StartTransfer":
                        return "Transmission is started.";
                    case "MSG_EventCurrentSyncDate":
                        return "Current record date is: ";
                    case "MSG_CurrentSyncVersion":
                        return "Current record version is: ";
                    case "MSG_ProcessCompleteRepeatRecord":
                        return "The process has been completed. A record has not been transferred and will be repeated with the next scheduled run.";
                    case "MSG_ProcessCompleteRepeatRecords":
                        return "The process has been completed. {0} records were not transferred and will be repeated with the next scheduled run.";
                    case "MSG_SaveCompleted":
                        return "Write completed.";
                    case "MSG_ProcessedSuccessful":
                        return " was successfully processed.";
                    case "MSG_ProcessedCancel":
                        return " was not processed due to user abort.";
                    case "MSG_DataServiceGlobalError":
                        return "The data service was completed with a global error.";
                    case "MSG_DataServiceErrors":
                        return "The data service completed with {0} errors. The error method '{1}' is used.";
                    case "MSG_DataServiceCompleted":
                        return "The data service was completed successfully.";
                    case "MSG_DataServiceNoResult":
                        return "The query returned no result.The shipping is not carried out.";
                    case "MSG_NextSchedule":
                        // No space after the colon, unlike the German text, so an appended time
                        // follows the colon directly.
                        return "The next execution takes place at the following time:";
                    case "MSG_ScheduleExpired":
                        return "The schedule has expired. There is no renewed execution.";
                    case "MSG_ErrorRepeatOnce":
                        return "The current action was already error handling and will not be queued again.";
                    case "MSG_ProcessedOutOf":
                        // With 3 and 10 the text reads "3 of 10 records processed".
                        return "{0} of {1} records processed";
                    case "MSG_DataServiceInProgressReset":
                        return "The data service action with ID {0}, ServiceId {1} was still in InProgress status and has been reset.";
                    case "MSG_DataServiceIsRunningDelay":
                        return "The data service with ID {0} is already running. The execution is delayed.";
                    case "MSG_LoadDataservice":
                        return "Loading data service ";
                    case "MSG_DataServiceStarted":
                        return "The data service {0} has been started.";
                    case "MSG_DataServiceCompletedDetail":
                        return "The data service '{0}' has been completed.";
                    case "MSG_StartServer":
                        return "The server process is started.";
                    case "MSG_StopServer":
                        return "The server process is ended.";
                    case "MSG_CopyPlugins":
                        return "Copy plugins for processes and connections for this server into the working directory.";
                    case "MSG_SearchRunningActions":
                        return "Check for incomplete running actions for this server.";
                    case "MSG_ProcessInProgressReset":
                        return "The action with ID {0}, ProcessId {1} was still in InProgress status and has been reset.";
                    case "MSG_ProcessIsRunningDelay":
                        return "The process with ID {0}, a complementary process or a parallel process is already running. The execution is delayed.";
                    case "MSG_AutoStartProcess":
                        return "Process processing starts automatically.";
                    case "MSG_AutoStartDataService":
                        return "Data service processing starts automatically.";
                    case "MSG_ForceServerStopped":
                        return "The server stop was forced.";
                    case "MSG_ServerStopped":
                        return "The server has been stopped.";
                    case "MSG_JobTimerStarted":
                        return "Process processing has started.";
                    case "MSG_JobTimerStopped":
                        // Same text as MSG_StopServer, so these two keys give identical English
                        // output.
                        return "The server process is ended.";
                    case "MSG_ServiceTimerStarted":
                        return "Data service processing has started.";
                    case "MSG_ServiceTimerStopped":
                        return "The data service processing was stopped.";
                    case "MSG_LoginSuccessfull":
                        // The English login and logout texts also end with ": " so that a user
                        // name can be appended.
                        return "Login Successful: ";
                    case "MSG_SilentLoginSuccessfull":
                        return "Background login successful: ";
                    case "MSG_LogoutSuccessfull":
                        return "User logged out: ";
                    case "MSG_SilentLogoutSuccessfull":
                        return "Background user logged out: ";
                    case "MSG_LoadProcess":
                        return "Loading process ";
                    case "MSG_ProcessStarted":
                        return "The process {0} has started.";
                    case "MSG_ProcessCompletedDetail":
                        return "The process '{0}' has been completed.";
                    case "MSG_SaveAction":
                        return "Save action with ID {0}.";
                    case "MSG_SavedAction":
                        return "Action with ID {0} has been saved.";
                    case "MSG_DeleteActions":
                        return "Delete requested actions.";
                    case "MSG_DeletedActions":
                        return "{0} actions have been deleted.";
                    case "MSG_DeleteChangedDataProcess":
                        return "Delete all change records for process {0}.";
                    case "MSG_DeletedChangedDataProcess":
                        return "All change records for process {0} have been deleted.";
                    case "MSG_DeleteChangedData":
                        return "Delete change record with ID {0}.";
                    case "MSG_DeletedChangedData":
                        return "Change record with ID {0} has been deleted.";
                    case "MSG_SaveConnectionDetail":
                        return "Save connection '{0}' with ID {1}.";
                    case "MSG_SavedConnectionDetail":
                        return "Connection '{0}' with ID {1} has been saved.";
                    case "MSG_RefreshSchemaDetail":
                        return "Update schema for connection '{0}'.";
                    case "MSG_RefreshedSchemaDetail":
                        return "Schema for connection '{0}' has been updated.";
                    case "MSG_DeleteConnection":
                        return "Delete connection {0}.";
                    case "MSG_DeletedConnection":
                        return "Connection {0} has been deleted.";
                    case "MSG_SaveDataserviceDetail":
                        return "Store data service '{0}' with ID {1}.";
                    case "MSG_SavedDataserviceDetail":
                        return "Data service '{0}' with ID {1} was saved.";
                    case "MSG_DeleteDataservice":
                        return "Delete data service {0}.";
                    case "MSG_DeletedDataservice":
                        return "Data Service {0} has been deleted.";
                    case "MSG_ClearDataservice":
                        return "Empty data service {0}.";
                    case "MSG_ClearedDataservice":
                        return "Data service {0} has been emptied.";
                    case "MSG_QueuedDataservice":
                        return "The data service {0} was queued with ActionId {1}.";
                    case "MSG_DeleteIntDataProcess":
                        return "Delete all backups for process {0}.";
                    case "MSG_DeletedIntDataProcess":
                        return "All backups for process {0} have been deleted.";
                    case "MSG_DeleteIntDataMapping":
                        return "Delete all backups for the mapping {0}.";
                    case "MSG_DeletedIntDataMapping":
                        return "All backups for mapping {0} have been deleted.";
                    case "MSG_DeleteIntDataDetail":
                        return "Delete backup with id {0}.";
                    case "MSG_DeletedIntDataDetail":
                        return "Backup with ID {0} has been deleted.";
                    case "MSG_SaveLog":
                        return "Save log {0}.";
                    case "MSG_SavedLog":
                        return "Log was saved.";
                    case "MSG_DeletedLogs":
                        return "{0} log (s) deleted.";
                    case "MSG_DeleteMappings":
                        return "Delete all mappings for process {0}.";
                    case "MSG_DeletedMappings":
                        return "All mappings for process {0} have been deleted.";
                    case "MSG_DeleteMapping":
                        return "Delete mapping with id {0}.";
                    case "MSG_DeletedMapping":
                        return "Mapping with ID {0} has been deleted.";
                    case "MSG_ResetMappings":
                        return "Reset all mappings for process {0}.";
                    case "MSG_ResetedMappings":
                        return "All mappings for process {0} have been reset.";
                    case "MSG_MappingSaved":
                        return "Data mapping has been saved.";
                    case "MSG_SaveProcessDetail":
                        return "Save process '{0}' with ID {1}.";
                    case "MSG_SavedProcessDetail":
                        return "Process '{0}' with ID {1} has been saved.";
                    case "MSG_SaveProcessParam":
                        return "Save process parameter '{0}' with ID {1}.";
                    case "MSG_SavedProcessParam":
                        return "Process parameter '{0}' with ID {1} has been saved.";
                    case "MSG_DeleteProcess":
                        return "Delete process {0}.";
                    case "MSG_DeletedProcess":
                        return "Process {0} has been deleted.";
                    case "MSG_Welcome":
                        return "Welcome!";
                    case "MSG_CreateServer":
                        // Like the German text it ends with a space, so the port number can be
                        // appended directly.
                        return "Create GarriVio with port ";
                    case "MSG_StartWebservice":
                        return "Start VELTEVIK web service";
                    case "MSG_StartedWebservice":
                        // Ends in "under " so the address is appended, matching the German "unter
                        // ".
                        return "VELTEVIK web service started under ";
                    case "MSG_StartCustomWebservice":
                        return "Start web service '{0}'.";
                    case "MSG_StartedCustomWebservice":
                        return "Web service '{0}' started under ";
                    case "MSG_GetSchema":
                        return "Schema query is executed";
                    case "MSG_RunQuery":
                        return "Query is running";
                    case "MSG_ServerConnected":
                        return "The connection to the server has been established.";
                    case "MSG_ServerDisconnected":
                        return "The server has disconnected.";
                    case "MSG_LoadDataservices":
                        return "Load data services";
                    case "MSG_LoadProcesses":
                        return "Load processes";
                    case "MSG_LoadConnections":
                        return "Load connections";
                    case "MSG_SyncConnectionPlugins":
                        return "Synchronize plugins for connections";
                    case "MSG_SyncProcessPlugins":
                        return "Synchronize plugins for processes and data services";
                    case "MSG_FirstInitRequired":
                        return "Please make the initial setup.";
                    case "MSG_Validate":
                        return "Validate data";
                    case "MSG_LoadQueue":
                        return "Load queue";
                    case "MSG_LoadLogs":
                        return "Load logs";
                    case "MSG_ExportLogs":
                        return "Export logs";
                    case "MSG_LoadIntData":
                        return "Load backup data";
                    case "MSG_LoadChangedData":
                        return "Load changed data";
                    case "MSG_LoadDataMappings":
                        return "Load data mappings";
                    case "MSG_LoadResults":
                        return "Load results";
                    case "MSG_LoadFiles":
                        return "Load files";
                    case "MSG_LoadServer":
                        return "Load server information";
                    case "MSG_LoadUser":
                        return "Load users";
                    case "MSG_ScheduleIsActive":
                        return "The time control is active.";
                    case "MSG_ScheduleIsActiveNoQueue":
                        return "The time control is active but a queue entry is missing!";
                    case "MSG_ScheduleIsInactive":
                        return "The timer is not active.";
                    case "MSG_StartJobRunner":
                        return "Start process processing";
                    case "MSG_StopJobRunner":
                        return "Stop process processing";
                    case "MSG_JobRunnerStarted":
                        return "Process processing started";
                    case "MSG_JobRunnerStopped":
                        return "Process processing stopped";
                    case "MSG_StartServiceRunner":
                        return "Start data service processing";
                    case "MSG_StopServiceRunner":
                        return "Stop data service processing";
                    case "MSG_ServiceRunnerStarted":
                        return "Data service processing started";
                    case "MSG_ServiceRunnerStopped":
                        return "Data service processing stopped";
                    case "MSG_ReportSending":
                        return "Send a report email";
                    case "MSG_SendMail":
                        return "Send Email";
                    case "MSG_MappingSave":
                        return "Save data mapping";
                    case "MSG_SaveConnection":
                        return "Save connection";
                    case "MSG_ConnectionSaved":
                        return "Connection saved";
                    case "MSG_RefreshSchema":
                        return "Refresh schema";
                    case "MSG_SchemaRefreshed":
                        return "Schema refreshed";
                    case "MSG_SaveProcess":
                        return "Save process";
                    case "MSG_SaveDataservice":
                        return "Save data service";
                    case "MSG_SaveUser":
                        return "Save user";
                    case "MSG_UserSaved":
                        return "User saved";
                    case "MSG_DeleteQueue":
                        return "Delete queue";
                    case "MSG_DeleteLogs":
                        return "Delete logs";
                    case "MSG_DeleteIntData":
                        return "Delete backup memory";
                    case "MSG_ResetSync":
                        return "Reset sync information";
                    case "MSG_SaveDataMapping":
                        return "Save data mapping";
                    case "MSG_DataMappingSaved":
                        return "Data mapping saved.";
                    case "MSG_GetVersion":
                        return "Get version";
                    case "MSG_ActivateSchedules":
                        return "Activate all schedules";
                    case "MSG_CreateAction":
                        return "Create action";
                    case "MSG_ActionCreated":
                        return "Action was created.";
                    case "MSG_ProcessScheduled":
                        return "The process '{0}' has been queued.";
                    case "MSG_DeactivateSchedules":
                        return "Deativate all schedules";
                    case "MSG_StartProcesses":
                        return "Start processes";
                    case "MSG_ActivateProcess":
                        return "Activate process";
                    case "MSG_StartProcess":
                        return "Start process";
                    case "MSG_ServiceScheduled":
                        return "The data service '{0}' has been queued.";
                    case "MSG_StartService":
                        return "Start data service";
                    case "MSG_ActivateService":
                        return "Activate data service";
                    case "MSG_StartServices":
                        return "Start data services";
                    case "MSG_RunProcess":
                        return "Process is started.";
                    case "MSG_ReadFile":
                        return "Read file: ";

                    //Fragetexte in MessageBoxen
                    case "CONF_DeleteTransformationStep":
                        // {0} is the step, as in German, so 2 yields "Delete step 2?".
                        return "Delete step {0}?";
                    case "CONF_DeleteStep":
                        return "Delete step";
                    case "CONF_SaveTransformationChanges":
                        return "Save changes in the transformation?";
                    case "CONF_SaveChanges":
                        return "Save Changes?";
                    case "CONF_UpdateDatabase":
                        return "The version has been changed. Do you want to make necessary adjustments to the integration database?";
                    case "CONF_ReportSending":
                        return "Send report of the last 3 days by email?";
                    case "CONF_UpdateDatabaseShort":
                        return "Do you want to upgrade the integration database?";
                    case "CONF_IntDateRestore":
                        // This text has a space before \r\n, so the first line ends with a
                        // trailing space, which the German text does not have.
                        return "The current state will be overwritten with this copy. \r\nAre you sure you want to restore this dataset copy?";
                    case "CONF_LogConfirmExport":
                        // Here \r\n is followed by a space, so the second line starts with "
                        // (output ...", one character further in than in German.
                        return "Do you want to export the log from the current location? \r\n (output is limited in length)";
                    case "CONF_LogExport":
                        return "Export logs";
                    case "CONF_DeleteQueue":
                        return "Should all queue entries be deleted?";
                    case "CONF_Queue":
                        return "Queue";
                    case "CONF_DeleteLogs":
                        return "Should all logs be deleted?";
                    case "CONF_DeleteIntData":
                        return "Should all backups be deleted?";
                    case "CONF_ResetSync":
                        return "Should all sync information be reset?";
                    case "CONF_DeleteConnection":
                        return "This will delete the connection. All assigned processes, data services and CRM systems will no longer be functional!";
                    case "CONF_DeleteProcess":
                        return "This deletes the process, as well as all action, mapping and log files.";
                    case "CONF_DeleteService":
                        return "With this you delete the data service as well as all actions and protocols.";
                    case "CONF_ClearService":
                        // Last English case. A key not matched here leaves the switch and reaches
                        // the shared return below.
                        return "This clears the cache in VELTEVIK for this data service.";
                }
            }
            // Reached when the chosen switch has no case for the key, including a null key,
            // because a null string matches no case label. An untranslated key therefore shows up
            // as its own identifier instead of an empty text or an exception. A null key returns
            // null, and passing that null as the format to String.Format throws
            // ArgumentNullException.
            return Key;
        }

    }

}
