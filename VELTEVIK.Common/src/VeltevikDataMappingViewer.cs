/*
 * Wraps a VeltevikDataMapping so a PropertyGrid can show its fields and edit some of them, with
 * category and display labels looked up by key through GetLocalizedString. The constructor
 * replaces a null mapping with a new one, so every property getter has an object to read. Through
 * IVeltevikConfigurable it supplies five tab controls, each built on first request and reused
 * afterwards. The log and int data controls copy the ShowLogProperties and ShowIntDataProperties
 * delegates only when they are built, so those fields must be set before the controls are first
 * requested.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System;
using System.Xml.Serialization;

using Hik.Communication.ScsServices.Client;
using DLTextEditor;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Types;
using VELTEVIK.Types.Interfaces;
using VELTEVIK.Types.PropertyGridEditors;
using VELTEVIK.Common.Controls;


namespace VELTEVIK.Common
{
    /// <summary>
    /// Stellt die Eigenschaften einer VeltevikDataMapping dar ( VeltevikDataMapping. cs ) für PropertyGrid .
    /// </summary>   
    public class VeltevikDataMappingViewer: IVeltevikConfigurable<VeltevikDataMappingViewer>
    {

        /// <summary>
        /// Resolves a label key to display text for the current UI culture, falling back to the
        /// shared localized strings for keys that neither switch handles.
        /// </summary>
        public static string GetLocalizedString(string Key)
        {
            // Any culture name beginning with "de" takes the German branch, e.g. "de-DE" or
            // "de-AT"; every other culture gets the English labels.
            if (System.Globalization.CultureInfo.CurrentCulture.Name.StartsWith("de")) // Deutsch
            {
                // The leading numbers keep the labels in this order when the grid sorts them by
                // name, e.g. "4. Source" sorts before "5. Target".
                switch (Key)
                {
                    case "CAT_DataMapping": return "1. Datenabbildung";
                    case "Process": return "2. Prozess";
                    case "Description": return "3. Beschreibung";

                    case "Source": return "4. Quelle";
                    case "Target": return "5. Ziel";
                    case "LastSyncDate": return "6. Letzte Synchronisierung";
                    case "TargetIsDeleted": return "7. Ziel wurde gelöscht";
                }
            }
            else // Default Englisch
            {
                switch (Key)
                {
                    case "CAT_DataMapping": return "1. Data mapping";
                    case "Process": return "2. Process";
                    case "Description": return "3. Description";

                    case "Source": return "4. Source";
                    case "Target": return "5. Target";
                    case "LastSyncDate" : return "6. Last sync";
                    case "TargetIsDeleted": return "7. Target has been deleted";
                }
            }

            // Reached for keys not matched in the active branch, such as "CAPT_DataMapping", and
            // also when a branch's switch finds no case.
            return GlobalLocalizedStrings.Localize(Key);
        }

        /// <summary>
        /// Holds the mapping that every property reads and writes directly, so edits in the grid
        /// change this object and not a copy.
        /// </summary>
        public VELTEVIK.Types.VeltevikDataMapping DataMapping;

        public IScsServiceClient<IGarriVio> ServiceClient;

        /// <summary>
        /// Passed to the log list control when GetLogControl first builds it; assigning a new value
        /// afterwards does not reach an existing control.
        /// </summary>
        public VELTEVIK.Types.Delegates.VoidDelegate<VeltevikLog> ShowLogProperties;

        /// <summary>
        /// Passed to the int data list control when GetIntDataControl first builds it; later
        /// assignments do not update an existing control.
        /// </summary>
        public VELTEVIK.Types.Delegates.VoidDelegate<VeltevikIntData> ShowIntDataProperties;

        public VeltevikDataMappingViewer(VELTEVIK.Types.VeltevikDataMapping _DataMapping)
        {
            DataMapping = _DataMapping;
            // Falls back to an empty mapping so the getters below never dereference null.
            if (DataMapping == null)
                DataMapping = new VELTEVIK.Types.VeltevikDataMapping();

            // Set here as a fixed text instead of through GetLocalizedString, so it reads the same
            // for every culture.
            DialogInfo = "Jede Abbildung repräsentiert eine Übertragungsrichtung von zusammengehörenden Datensätzen. Die Parameter dienen der Konflikt- und Synchronitätsprüfung. Unter Protokolle und Sicherungsspeicher finden Sie diese Daten für die aktuelle Abbildungsrichtung.";
        }

       
        /// <summary>
        /// Zugriff auf ID der Data Mapping Objektes für PropertyGrid .
        /// </summary>
        [LocalizedCategory(typeof(VeltevikDataMappingViewer), "CAT_DataMapping")]
        [DisplayName("1. ID")]
        [ReadOnly(true)]
        public int ID { get { return DataMapping.ID; } set { } }


        /// <summary>
        /// Zugriff auf ID des Verarbeitungsprozesses für PropertyGrid .
        /// </summary>
        [LocalizedCategory(typeof(VeltevikDataMappingViewer), "CAT_DataMapping")]
        [LocalizedDisplayName(typeof(VeltevikDataMappingViewer), "Process")]
        [ReadOnly(true)]
        public string ProcessName { get { return DataMapping.ProcessName; } }


        /// <summary>
        /// Zugriff auf Beschreibung der Abbildung für PropertyGrid .
        /// </summary>
        [LocalizedCategory(typeof(VeltevikDataMappingViewer), "CAT_DataMapping")]
        [LocalizedDisplayName(typeof(VeltevikDataMappingViewer), "Description")]
        [ReadOnly(true)]
        public string Description { get { return DataMapping.Description; } }

        /// <summary>
        /// Zugriff auf Record Id der Quelle für PropertyGrid .
        /// </summary>
        [LocalizedCategory(typeof(VeltevikDataMappingViewer), "CAT_DataMapping")]
        [LocalizedDisplayName(typeof(VeltevikDataMappingViewer), "Source")]
        public string SourceRecordId { get { return DataMapping.SourceRecordId; } set { DataMapping.SourceRecordId = value; } }


       
        /// <summary>
        /// Zugriff auf Record Id des Ziels für PropertyGrid .
        /// </summary>
        [LocalizedCategory(typeof(VeltevikDataMappingViewer), "CAT_DataMapping")]
        [LocalizedDisplayName(typeof(VeltevikDataMappingViewer), "Target")]
        public string TargetRecordId { get { return DataMapping.TargetRecordId; } set { DataMapping.TargetRecordId = value; } }


        /// <summary>
        /// Zugriff auf Datum der letzten Synchronisierung für PropertyGrid .
        /// </summary>
        [LocalizedCategory(typeof(VeltevikDataMappingViewer), "CAT_DataMapping")]
        [LocalizedDisplayName(typeof(VeltevikDataMappingViewer), "LastSyncDate")]
        [ReadOnly(true)]
        public DateTime LastSyncDate { get { return DataMapping.LastSyncDate; } }


        /// <summary>
        /// Zugriff auf Kennzeichen, ob das Ziel gelöscht wurde, für PropertyGrid .
        /// </summary>
        [LocalizedCategory(typeof(VeltevikDataMappingViewer), "CAT_DataMapping")]
        [LocalizedDisplayName(typeof(VeltevikDataMappingViewer), "TargetIsDeleted")]
        [TypeConverter(typeof(YesNoTypeConverter))]
        public bool TargetIsDeleted { get { return DataMapping.TargetIsDeleted; } set { DataMapping.TargetIsDeleted = value; } }



        // Implementierung IVeltevikConfigurable

        /// <summary>
        /// Assembliert TabControlle
        /// </summary>
        public List<IVeltevikConfigControl<VeltevikDataMappingViewer>> GetAllConfigControls()
        {
            // Tabs come in this order; because each getter returns its cached instance, repeated
            // calls return the same five control objects.
            return new List<IVeltevikConfigControl<VeltevikDataMappingViewer>>()
            {
                 GetConfigControl()
                , GetWebControl()
                , GetXmlControl()
                , GetLogControl()
                , GetIntDataControl()
            };
        } 


        /// <summary>
        /// Cached property control, created on the first GetConfigControl call and reused after
        /// that.
        /// </summary>
        DefaultPropertyControl<VeltevikDataMappingViewer> ConfigDialog;
        /// <summary> 
        /// Liefert das Eigenschaften-Control der Abbildung. 
        /// </summary> 
        public IVeltevikConfigControl<VeltevikDataMappingViewer> GetConfigControl()
        {

            if (ConfigDialog == null)
            {
                ConfigDialog = new DefaultPropertyControl<VeltevikDataMappingViewer>(this);
                // The tab caption is set once at creation.
                ConfigDialog.DisplayName = "Details";

            }
            return ConfigDialog;

        }


        /// <summary>
        /// Cached web viewer control, created lazily like the other tab controls.
        /// </summary>
        DefaultWebViewerControl<VeltevikDataMappingViewer> WebDialog;
        public IVeltevikConfigControl<VeltevikDataMappingViewer> GetWebControl()
        {
            if (WebDialog == null)
            {
                WebDialog = new DefaultWebViewerControl<VeltevikDataMappingViewer>(this);
            }

            return WebDialog;
        }


        /// <summary>
        /// Cached XML editor control, created on first request.
        /// </summary>
        DefaultDataMappingXmlEditor XmlDialog;
        public IVeltevikConfigControl<VeltevikDataMappingViewer> GetXmlControl()
        {
            if (XmlDialog == null)
            {
                XmlDialog = new DefaultDataMappingXmlEditor(this);
            }

            return XmlDialog;
        }

        /// <summary>
        /// Cached log list control; its delegates are wired only when it is created.
        /// </summary>
        DefaultLogListControl LogDialog;
        public IVeltevikConfigControl<VeltevikDataMappingViewer> GetLogControl()
        {
            if (LogDialog == null)
            {
                LogDialog = new DefaultLogListControl(this);
                // Copies the delegate's current value; if ShowLogProperties is still null at this
                // point, the control keeps null.
                LogDialog.ShowLogProperties = ShowLogProperties;
                // Hooks a handler that reloads the log list each time the tab is about to open.
                LogDialog.BeforeOpen = LogDialog_BeforeOpen;
            }

            return LogDialog;
        }
        void LogDialog_BeforeOpen()
        {
            // Refreshes so the tab shows current log entries instead of what was loaded the first
            // time it opened.
            LogDialog.Refresh();
        }


        DefaultIntDataListControl IntDataDialog;
        public IVeltevikConfigControl<VeltevikDataMappingViewer> GetIntDataControl()
        {
            if (IntDataDialog == null)
            {
                IntDataDialog = new DefaultIntDataListControl(this);
                IntDataDialog.ShowIntDataProperties = ShowIntDataProperties;
                // Wraps the handler in an explicit VoidDelegate; this has the same effect as the
                // method-group assignment used for the log control.
                IntDataDialog.BeforeOpen = new VELTEVIK.Types.Delegates.VoidDelegate(IntDataDialog_BeforeOpen);
            }

            return IntDataDialog;
        }
        void IntDataDialog_BeforeOpen()
        {
            // Reloads the int data list before each opening of the tab.
            IntDataDialog.Refresh();
        }

        /// <summary>
        /// Hidden from the PropertyGrid; nothing in this class sets it.
        /// </summary>
        [Browsable(false)]
        public bool HasChanged { get; set; }

        /// <summary>
        /// Always returns the localized caption; the setter discards any assigned value.
        /// </summary>
        [Browsable(false)]
        public string Name { get { return GlobalLocalizedStrings.Localize("CAPT_DataMapping"); } set { } }

        /// <summary>
        /// Always empty, because a data mapping viewer has no adapter.
        /// </summary>
        [Browsable(false)]
        public string AdapterName { get { return ""; } }

        /// <summary>
        /// Hidden from the grid and excluded from XML serialization, so the text set in the
        /// constructor is not saved.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public string DialogInfo { get; set; }

        public VeltevikDataMappingViewer Copy()
        {
            // Returns this same instance, so changes made through the result also change this
            // viewer and its DataMapping.
            return this;
        }

        /// <summary>
        /// Überlädt Symbolname im Menü.
        /// </summary>
        /// <returns>Symbolname des Adapters für das Rechtsklickmenü</returns>
        public override string ToString()
		{
            // Builds the menu text from the localized caption and the process name joined by " -
            // ", e.g. caption plus " - " plus ProcessName; if ProcessName is null, only the
            // caption and the separator remain.
            return GlobalLocalizedStrings.Localize("CAPT_DataMapping") +" - "+ ProcessName;
		}
    }
}
