/*
 * Presents one log entry to the property-grid viewer as read-only, localized properties. The log
 * message itself is handed to the details control so it is shown next to them. Getters read the
 * wrapped entry directly, and the two queue IDs are passed through ToVeltevikString. Labels come
 * from GetLocalizedString according to the current culture. The details, web and XML controls are
 * built on first request and reused afterwards.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;

using VELTEVIK.Types;
using VELTEVIK.Types.Interfaces;

using VELTEVIK.Common.Controls;

namespace VELTEVIK.Common
{
    /// <summary>
    /// Read-only adapter that exposes one VeltevikLog entry to the property grid, with the log message
    /// shown next to the properties.
    /// </summary>
    public class VeltevikLogViewer : IVeltevikConfigurable<VeltevikLogViewer>
    {
        /// <summary>
        /// Log is a public field, so a caller can swap the entry after construction. The getters
        /// always read whichever entry is current.
        /// </summary>
        public VeltevikLog Log;
        /// <summary>
        /// The details control is the variant that takes a message alongside the property object.
        /// It is created lazily in GetConfigControl.
        /// </summary>
        DefaultPropertyMessageControl<VeltevikLogViewer> ConfigDialog;
        DefaultWebViewerControl<VeltevikLogViewer> WebDialog;
        DefaultLogXmlEditor XmlDialog;

        /// <summary>
        /// Cultures whose name starts with "de" get German texts; all others get English. Keys not
        /// in the matching switch are resolved by GlobalLocalizedStrings.Localize.
        /// </summary>
        public static string GetLocalizedString(string Key)
        {
            if (System.Globalization.CultureInfo.CurrentCulture.Name.StartsWith("de"))
            {
                switch (Key)
                {
                    case "Dialog":
                        return "Unter Daten sehen Sie die transformierten Quelldaten für die aktuelle Situation. Zieldaten sind im Sicherungsspeicher abgebildet.";

                    case "CAT_Log":
                        return "Protokoll";

                    case "ProcessOrService":
                        return "2. Prozess / Datendienst";

                    case "CreatedDate":
                        return "3. Erstellt am";

                    case "Type":
                        return "4. Typ";

                    case "RecordType":
                        return "5. Datensatztyp";

                    case "Record":
                        return "6. Datensatz";

                    case "ActionId":
                        return "7. Warteschlange ID";

                    case "ServiceActionId":
                        return "8. Warteschlange Datendienst ID";
                }
            }
            else
            {
                switch (Key)
                {
                    case "Dialog":
                        return "Under Data, you can see the transformed source data for the current situation. Target data is displayed in the backup memory.";

                    case "CAT_Log":
                        return "Log";

                    case "ProcessOrService":
                        return "2. Process / Data service";

                    case "CreatedDate":
                        return "3. Created date";

                    case "Type":
                        return "4. Type";

                    case "RecordType":
                        return "5. Record type";

                    case "Record":
                        return "6. Record";

                    case "ActionId":
                        return "7. Queue ID";

                    case "ServiceActionId":
                        return "8. Data service queue ID";
                }
            }

            // The fallback also serves keys such as "Dialog" variants not listed here, so the
            // shared strings stay the single source for common labels.
            return GlobalLocalizedStrings.Localize(Key);
        }

        /// <summary>
        /// A null log is replaced by an empty VeltevikLog, so the getters can dereference Log without
        /// checks.
        /// </summary>
        public VeltevikLogViewer(VeltevikLog _Log)
        {
            Log = _Log;
            if (Log == null)
            {
                Log = new VeltevikLog();
            }
            // The help text is stored once. Switching culture afterwards does not change it.
            DialogInfo = GetLocalizedString("Dialog");
        }

        /// <summary>
        /// All properties sit in the one "CAT_Log" category. The number prefixes order them from
        /// "1. ID" to "8." for the service queue ID when sorted as text.
        /// </summary>
        [LocalizedCategoryAttribute(typeof(VeltevikLogViewer), "CAT_Log")]
        [DisplayName("1. ID")]
        [ReadOnly(true)]
        public int ID
        {
            get
            {
                return Log.ID;
            }
            // Assignments are dropped; the ID shown always comes from the log entry.
            set
            {
            }
        }

        [LocalizedCategoryAttribute(typeof(VeltevikLogViewer), "CAT_Log")]
        [LocalizedDisplayNameAttribute(typeof(VeltevikLogViewer), "ProcessOrService")]
        [ReadOnly(true)]
        public string ProcessName
        {
            get
            {
                // The grid label calls this "Process / Data service", but the value comes from the
                // entry's GroupName.
                return Log.GroupName;
            }
        }

        [LocalizedCategoryAttribute(typeof(VeltevikLogViewer), "CAT_Log")]
        [LocalizedDisplayNameAttribute(typeof(VeltevikLogViewer), "CreatedDate")]
        [ReadOnly(true)]
        public DateTime CreatedDate
        {
            get
            {
                return Log.CreatedDate;
            }
        }

        [LocalizedCategoryAttribute(typeof(VeltevikLogViewer), "CAT_Log")]
        [LocalizedDisplayNameAttribute(typeof(VeltevikLogViewer), "Type")]
        [ReadOnly(true)]
        public string LevelName
        {
            get
            {
                return Log.LevelName;
            }
        }

        [LocalizedCategoryAttribute(typeof(VeltevikLogViewer), "CAT_Log")]
        [LocalizedDisplayNameAttribute(typeof(VeltevikLogViewer), "RecordType")]
        [ReadOnly(true)]
        public string RecordType
        {
            get
            {
                return Log.RecordType;
            }
        }

        [LocalizedCategoryAttribute(typeof(VeltevikLogViewer), "CAT_Log")]
        [LocalizedDisplayNameAttribute(typeof(VeltevikLogViewer), "Record")]
        [ReadOnly(true)]
        public string RecordId
        {
            get
            {
                return Log.RecordId;
            }
        }

        /// <summary>
        /// Queue IDs are shown as strings through ToVeltevikString so the grid does not edit or format
        /// them as numbers.
        /// </summary>
        [LocalizedCategoryAttribute(typeof(VeltevikLogViewer), "CAT_Log")]
        [LocalizedDisplayNameAttribute(typeof(VeltevikLogViewer), "ActionId")]
        [ReadOnly(true)]
        public string ActionId
        {
            get
            {
                return Log.ActionId.ToVeltevikString();
            }
        }

        [LocalizedCategoryAttribute(typeof(VeltevikLogViewer), "CAT_Log")]
        [LocalizedDisplayNameAttribute(typeof(VeltevikLogViewer), "ServiceActionId")]
        [ReadOnly(true)]
        public string ServiceActionId
        {
            get
            {
                return Log.ServiceActionId.ToVeltevikString();
            }
        }

        /// <summary>
        /// Returns details, web and XML controls in that order. Each comes from its lazy getter, so
        /// repeat calls reuse the same instances.
        /// </summary>
        public List<IVeltevikConfigControl<VeltevikLogViewer>> GetAllConfigControls()
        {
            return new List<IVeltevikConfigControl<VeltevikLogViewer>> { GetConfigControl(), GetWebControl(), GetXmlControl() };
        }

        public IVeltevikConfigControl<VeltevikLogViewer> GetConfigControl()
        {
            if (ConfigDialog == null)
            {
                // The message is read from Log only when the control is first built. Later calls
                // return the cached control without passing the message again.
                ConfigDialog = new DefaultPropertyMessageControl<VeltevikLogViewer>(this, Log.LogMessage);
                ConfigDialog.DisplayName = "Details";
            }
            return ConfigDialog;
        }

        public IVeltevikConfigControl<VeltevikLogViewer> GetWebControl()
        {
            if (WebDialog == null)
            {
                WebDialog = new DefaultWebViewerControl<VeltevikLogViewer>(this);
            }
            return WebDialog;
        }

        public IVeltevikConfigControl<VeltevikLogViewer> GetXmlControl()
        {
            if (XmlDialog == null)
            {
                XmlDialog = new DefaultLogXmlEditor(this);
            }
            return XmlDialog;
        }

        [Browsable(false)]
        public bool HasChanged { get; set; }

        [Browsable(false)]
        public string Name
        {
            get
            {
                // The display name reuses the category text, for example "Log" or "Protokoll". The
                // setter ignores assignments.
                return VeltevikLogViewer.GetLocalizedString("CAT_Log");
            }
            set
            {
            }
        }

        [Browsable(false)]
        public string AdapterName
        {
            get
            {
                // No adapter is associated with a log viewer, so this is always empty.
                return "";
            }
        }

        [Browsable(false)]
        [System.Xml.Serialization.XmlIgnore]
        public string DialogInfo { get; set; }

        /// <summary>
        /// Returns this same instance, so the result is not independent of the original.
        /// </summary>
        public VeltevikLogViewer Copy()
        {
            return this;
        }
        public override string ToString()
        {
            // With an English culture and GroupName "Nightly", this gives "Log - Nightly". A null
            // group name yields "Log - ".
            return VeltevikLogViewer.GetLocalizedString("CAT_Log") + " - " + ProcessName;
        }
    }
}
