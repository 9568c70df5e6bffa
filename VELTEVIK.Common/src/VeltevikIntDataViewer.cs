/*
 * Presents one backup record to the property-grid viewer as a set of read-only, localized
 * properties. Each getter reads straight from the wrapped record or its data mapping. When the
 * mapping is missing, the getter falls back to an empty string, DateTime.MinValue or false.
 * Display names and categories come from GetLocalizedString, which picks the language from the
 * current culture. Three viewer controls (details grid, web view, XML editor) are created on first
 * request and reused after that.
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
    /// Read-only adapter that exposes one VeltevikIntData backup record to the property grid and its
    /// viewer dialogs; nothing written here goes back to the record.
    /// </summary>
    public class VeltevikIntDataViewer : IVeltevikConfigurable<VeltevikIntDataViewer>
    {
        /// <summary>
        /// The constructor replaces null with an empty record, so the getters below dereference
        /// IntData without a null check. They still check DataMapping, which may be null.
        /// </summary>
        public VeltevikIntData IntData;
        /// <summary>
        /// The three dialog fields are null until their Get*Control method runs once. After that
        /// each holds the single instance that later calls return.
        /// </summary>
        DefaultPropertyControl<VeltevikIntDataViewer> ConfigDialog;
        DefaultWebViewerControl<VeltevikIntDataViewer> WebDialog;
        DefaultIntDataXmlEditor XmlDialog;

        /// <summary>
        /// Any culture whose name starts with "de" (for example "de-DE" or "de-AT") gets the German
        /// texts; every other culture gets English. In both languages, a key missing from the
        /// switch falls through to GlobalLocalizedStrings.Localize. A key only has to be listed
        /// here if this viewer needs its own wording.
        /// </summary>
        public static string GetLocalizedString(string Key)
        {
            if (System.Globalization.CultureInfo.CurrentCulture.Name.StartsWith("de"))
            {
                switch (Key)
                {
                    case "CAT_IntData":
                        return "1. Sicherungskopie";

                    case "CAT_DataMapping":
                        return "2. Datenabbildung";

                    case "Dialog":
                        return "Unter Daten sehen Sie die Zieldaten vor dem zugehörigen Schreibprozess. Diese können aus der Liste heraus per Kontaktmenü wiederhergestellt werden. Dabei ist auch eine Mehrfachauswahl möglich.";

                    case "CreatedDate":
                        return "2. Erstellt am";

                    case "Process":
                        return "1. Prozess";

                    case "Description":
                        return "2. Beschreibung";

                    case "Source":
                        return "3. Quelle";

                    case "Target":
                        return "4. Ziel";

                    case "LastSyncDate":
                        return "5. Letzte Synchronisierung";

                    case "TargetIsDeleted":
                        return "6. Ziel wurde gelöscht";

                    case "IntData":
                        return "Sicherungskopie";
                }
            }
            else
            {
                switch (Key)
                {
                    case "CAT_IntData":
                        return "1. Backup";

                    case "CAT_DataMapping":
                        return "2. Data mapping";

                    case "Dialog":
                        return "Under Data, you see the target data before the associated write process. These can be restored from the list via the contact menu. It is also a multiple choice possible.";

                    case "CreatedDate":
                        return "2. Created date";

                    case "Process":
                        return "1. Process";

                    case "Description":
                        return "2. Description";

                    case "Source":
                        return "3. Source";

                    case "Target":
                        return "4. Target";

                    case "LastSyncDate":
                        return "5. Last sync";

                    case "TargetIsDeleted":
                        return "6. Target has been deleted";

                    case "IntData":
                        return "Backup";
                }
            }

            // Reached for unknown keys and also for known keys when the switch for the current
            // language has no match.
            return GlobalLocalizedStrings.Localize(Key);
        }

        public VeltevikIntDataViewer(VeltevikIntData _IntData)
        {
            IntData = _IntData;
            if (IntData == null)
            {
                IntData = new VeltevikIntData();
            }
            // DialogInfo is filled once, at construction time. A culture change made later does
            // not update it.
            DialogInfo = GetLocalizedString("Dialog");
        }

        /// <summary>
        /// The "1. " style prefixes on category and display names line up the entries when they are
        /// sorted as text. For example, "1. ID" sorts before "2. Created date" inside the backup
        /// category, and "1. Backup" comes before "2. Data mapping".
        /// </summary>
        [LocalizedCategoryAttribute(typeof(VeltevikIntDataViewer), "CAT_IntData")]
        [DisplayName("1. ID")]
        [ReadOnly(true)]
        public int ID
        {
            get
            {
                return IntData.ID;
            }
            // The setter discards any value, so the ID shown always comes from the wrapped record.
            // The ReadOnly attribute keeps the grid from offering it for editing.
            set
            {
            }
        }

        [LocalizedCategoryAttribute(typeof(VeltevikIntDataViewer), "CAT_IntData")]
        [LocalizedDisplayNameAttribute(typeof(VeltevikIntDataViewer), "CreatedDate")]
        [ReadOnly(true)]
        public DateTime CreatedDate
        {
            get
            {
                return IntData.CreatedDate;
            }
        }

        [LocalizedCategoryAttribute(typeof(VeltevikIntDataViewer), "CAT_DataMapping")]
        [LocalizedDisplayNameAttribute(typeof(VeltevikIntDataViewer), "Process")]
        [ReadOnly(true)]
        public string ProcessName
        {
            get
            {
                return IntData.ProcessName;
            }
        }

        [LocalizedCategoryAttribute(typeof(VeltevikIntDataViewer), "CAT_DataMapping")]
        [LocalizedDisplayNameAttribute(typeof(VeltevikIntDataViewer), "Description")]
        [ReadOnly(true)]
        public string Description
        {
            get
            {
                // Each mapping-based getter follows the same pattern. A record without a
                // DataMapping shows "" here rather than throwing.
                if (IntData.DataMapping == null)
                {
                    return "";
                }
                else
                {
                    return IntData.DataMapping.Description;
                }
            }
        }

        [LocalizedCategoryAttribute(typeof(VeltevikIntDataViewer), "CAT_DataMapping")]
        [LocalizedDisplayNameAttribute(typeof(VeltevikIntDataViewer), "Source")]
        [ReadOnly(true)]
        public string SourceRecordId
        {
            get
            {
                if (IntData.DataMapping == null)
                {
                    return "";
                }
                else
                {
                    return IntData.DataMapping.SourceRecordId;
                }
            }
        }

        [LocalizedCategoryAttribute(typeof(VeltevikIntDataViewer), "CAT_DataMapping")]
        [LocalizedDisplayNameAttribute(typeof(VeltevikIntDataViewer), "Target")]
        [ReadOnly(true)]
        public string TargetRecordId
        {
            get
            {
                if (IntData.DataMapping == null)
                {
                    return "";
                }
                else
                {
                    return IntData.DataMapping.TargetRecordId;
                }
            }
        }

        [LocalizedCategoryAttribute(typeof(VeltevikIntDataViewer), "CAT_DataMapping")]
        [LocalizedDisplayNameAttribute(typeof(VeltevikIntDataViewer), "LastSyncDate")]
        [ReadOnly(true)]
        public DateTime LastSyncDate
        {
            get
            {
                if (IntData.DataMapping == null)
                {
                    // DateTime.MinValue stands in for "no mapping". The grid will display that
                    // date instead of leaving the cell empty.
                    return DateTime.MinValue;
                }
                else
                {
                    return IntData.DataMapping.LastSyncDate;
                }
            }
        }

        [LocalizedCategoryAttribute(typeof(VeltevikIntDataViewer), "CAT_DataMapping")]
        [LocalizedDisplayNameAttribute(typeof(VeltevikIntDataViewer), "TargetIsDeleted")]
        [ReadOnly(true)]
        public bool TargetIsDeleted
        {
            get
            {
                if (IntData.DataMapping == null)
                {
                    // With no mapping, the target is reported as not deleted.
                    return false;
                }
                else
                {
                    return IntData.DataMapping.TargetIsDeleted;
                }
            }
        }

        /// <summary>
        /// The list order is details grid, then web view, then XML editor. Each entry comes from
        /// its lazy getter, so calling this repeatedly returns the same three control instances.
        /// </summary>
        public List<IVeltevikConfigControl<VeltevikIntDataViewer>> GetAllConfigControls()
        {
            return new List<IVeltevikConfigControl<VeltevikIntDataViewer>> { GetConfigControl(), GetWebControl(), GetXmlControl() };
        }

        public IVeltevikConfigControl<VeltevikIntDataViewer> GetConfigControl()
        {
            // The control is created once with this viewer as its data object and renamed
            // "Details". Later calls skip this block.
            if (ConfigDialog == null)
            {
                ConfigDialog = new DefaultPropertyControl<VeltevikIntDataViewer>(this);
                ConfigDialog.DisplayName = "Details";
            }
            return ConfigDialog;
        }

        public IVeltevikConfigControl<VeltevikIntDataViewer> GetWebControl()
        {
            if (WebDialog == null)
            {
                WebDialog = new DefaultWebViewerControl<VeltevikIntDataViewer>(this);
            }
            return WebDialog;
        }

        public IVeltevikConfigControl<VeltevikIntDataViewer> GetXmlControl()
        {
            if (XmlDialog == null)
            {
                XmlDialog = new DefaultIntDataXmlEditor(this);
            }
            return XmlDialog;
        }

        [Browsable(false)]
        public bool HasChanged { get; set; }

        [Browsable(false)]
        public string Name
        {
            // Name is always the localized "IntData" text, such as "Backup" or "Sicherungskopie".
            // The setter ignores assignments.
            get
            {
                return VeltevikIntDataViewer.GetLocalizedString("IntData");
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
                // The viewer is tied to no adapter, so AdapterName is always empty.
                return "";
            }
        }

        /// <summary>
        /// XmlIgnore keeps the help text out of any XML produced for this viewer.
        /// </summary>
        [Browsable(false)]
        [System.Xml.Serialization.XmlIgnore]
        public string DialogInfo { get; set; }

        /// <summary>
        /// Copy hands back this same instance rather than a new object. Changes made through the
        /// "copy" therefore affect the original viewer.
        /// </summary>
        public VeltevikIntDataViewer Copy()
        {
            return this;
        }
        public override string ToString()
        {
            // With an English culture and ProcessName "Import", this yields "Backup - Import". A
            // null ProcessName leaves "Backup - ", because string concatenation treats null as
            // empty.
            return VeltevikIntDataViewer.GetLocalizedString("IntData") + " - " + ProcessName;
        }
    }
}
