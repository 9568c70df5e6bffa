/*
 * Adapts a single VeltevikChangedData record to the configuration dialog framework as a read-only
 * view. The constructor stores the record, using an empty one if it is given null. The browsable
 * properties forward to the record's fields, and their category and display names are resolved
 * through GetLocalizedString. GetAllConfigControls hands out three views: a property page, a web
 * viewer and an XML editor. Each view is built lazily on first request and cached in a field.
 * Name, AdapterName, HasChanged and DialogInfo are hidden from the property grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using VELTEVIK.Types;
using VELTEVIK.Types.Interfaces;
using VELTEVIK.Common;
using VELTEVIK.Common.Controls;
using System.Globalization;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

namespace VELTEVIK.Common
{
    /// <summary>
    /// Read-only wrapper that exposes one VeltevikChangedData record to the configuration dialog
    /// framework as details, web view and XML pages.
    /// </summary>
    public class VeltevikChangedDataViewer : IVeltevikConfigurable<VeltevikChangedDataViewer>
    {
        /// <summary>
        /// The wrapped record. Every displayed property reads straight from it, so changes to the
        /// record appear on the next read.
        /// </summary>
        public VeltevikChangedData ChangedData;
        /// <summary>
        /// Created on the first GetConfigControl call and reused afterwards. The web and XML dialog
        /// fields below follow the same pattern with their own getters.
        /// </summary>
        private DefaultPropertyControl<VeltevikChangedDataViewer> ConfigDialog;
        private DefaultWebViewerControl<VeltevikChangedDataViewer> WebDialog;
        private DefaultChangedDataXmlEditor XmlDialog;

        /// <summary>
        /// Resolves the four keys used by this class's attributes and by Name. It returns German
        /// text when the current culture name starts with "de" (such as de-DE or de-AT) and English
        /// otherwise. Any other key, including null, falls through to
        /// GlobalLocalizedStrings.Localize. For example, key "Process" under de-CH returns "4.
        /// Prozess".
        /// </summary>
        public static string GetLocalizedString(string Key)
        {
            if (CultureInfo.CurrentCulture.Name.StartsWith("de"))
            {
                if (Key != null)
                {
                    if (Key != "CAT_ChangedData")
                    {
                        if (Key != "CreatedDate")
                        {
                            if (Key != "Process")
                            {
                                if (Key == "ChangedData")
                                {
                                    return "Änderungsdaten";
                                }
                            }
                            else
                            {
                                // The number prefixes keep the grid order as ID, created date,
                                // GUID and process when entries sort by name, so this label must
                                // stay after "3. GUID" in both languages.
                                return "4. Prozess";
                            }
                        }
                        else
                        {
                            return "2. Erstellt am";
                        }
                    }
                    else
                    {
                        return "1. Änderungsdaten";
                    }
                }
            }
            else
            {
                if (Key != null)
                {
                    if (Key != "CAT_ChangedData")
                    {
                        if (Key != "CreatedDate")
                        {
                            if (Key != "Process")
                            {
                                if (Key == "ChangedData")
                                {
                                    return "Change data";
                                }
                            }
                            else
                            {
                                return "4. Process";
                            }
                        }
                        else
                        {
                            return "2. Created date";
                        }
                    }
                    else
                    {
                        return "1. Change data";
                    }
                }
            }
            // Reached for unknown keys, and for a null key in either culture branch.
            return GlobalLocalizedStrings.Localize(Key);
        }

        /// <summary>
        /// A null argument is replaced by an empty record so the property getters have an object to
        /// read from.
        /// </summary>
        public VeltevikChangedDataViewer(VeltevikChangedData _ChangedData)
        {
            ChangedData = _ChangedData;
            if (ChangedData == null)
            {
                ChangedData = new VeltevikChangedData();
            }
        }

        /// <summary>
        /// Shown as read-only, and the empty setter means assignments from the grid or from code
        /// have no effect.
        /// </summary>
        [LocalizedCategory(typeof(VeltevikChangedDataViewer), "CAT_ChangedData")]
        [DisplayName("1. ID")]
        [ReadOnly(true)]
        public int ID
        {
            get
            {
                return ChangedData.ID;
            }
            set
            {
            }
        }

        [LocalizedCategory(typeof(VeltevikChangedDataViewer), "CAT_ChangedData")]
        [LocalizedDisplayName(typeof(VeltevikChangedDataViewer), "CreatedDate")]
        [ReadOnly(true)]
        public DateTime CreatedDate
        {
            get
            {
                return ChangedData.CreatedDate;
            }
        }

        [LocalizedCategory(typeof(VeltevikChangedDataViewer), "CAT_ChangedData")]
        [DisplayName("3. GUID")]
        [ReadOnly(true)]
        public string ChangedDataGuid
        {
            get
            {
                return ChangedData.ChangedDataGuid;
            }
        }

        [LocalizedCategory(typeof(VeltevikChangedDataViewer), "CAT_ChangedData")]
        [LocalizedDisplayName(typeof(VeltevikChangedDataViewer), "Process")]
        [ReadOnly(true)]
        public string ProcessName
        {
            get
            {
                return ChangedData.ProcessName;
            }
        }

        /// <summary>
        /// Calls the three getters in a fixed order, so the list always holds details, web view and
        /// XML editor in that order. Repeated calls return the same cached control instances.
        /// </summary>
        public List<IVeltevikConfigControl<VeltevikChangedDataViewer>> GetAllConfigControls()
        {
            return new List<IVeltevikConfigControl<VeltevikChangedDataViewer>>()
            {
                GetConfigControl(),
                GetWebControl(),
                GetXmlControl()
            };
        }

        public IVeltevikConfigControl<VeltevikChangedDataViewer> GetConfigControl()
        {
            if (ConfigDialog == null)
            {
                ConfigDialog = new DefaultPropertyControl<VeltevikChangedDataViewer>(this);
                // Only this control gets an explicit display name here.
                ConfigDialog.DisplayName = "Details";
            }
            return ConfigDialog;
        }

        public IVeltevikConfigControl<VeltevikChangedDataViewer> GetWebControl()
        {
            if (WebDialog == null)
            {
                WebDialog = new DefaultWebViewerControl<VeltevikChangedDataViewer>(this);
            }
            return WebDialog;
        }

        public IVeltevikConfigControl<VeltevikChangedDataViewer> GetXmlControl()
        {
            if (XmlDialog == null)
            {
                XmlDialog = new DefaultChangedDataXmlEditor(this);
            }
            return XmlDialog;
        }

        [Browsable(false)]
        public bool HasChanged { get; set; }

        /// <summary>
        /// Returns the localized caption for the "ChangedData" key, and assignments are ignored.
        /// </summary>
        [Browsable(false)]
        public string Name
        {
            get
            {
                return GetLocalizedString("ChangedData");
            }
            set
            {
            }
        }

        /// <summary>
        /// Always empty for this viewer.
        /// </summary>
        [Browsable(false)]
        public string AdapterName
        {
            get
            {
                return "";
            }
        }

        [Browsable(false)]
        [XmlIgnore]
        public string DialogInfo { get; set; }

        /// <summary>
        /// Returns this same instance rather than a new object, so callers that edit the result act
        /// on this viewer and its record.
        /// </summary>
        public VeltevikChangedDataViewer Copy()
        {
            return this;
        }

        /// <summary>
        /// A null ProcessName adds nothing after the dash, since string concatenation treats null
        /// as empty.
        /// </summary>
        public override string ToString()
        {
            return GlobalLocalizedStrings.Localize("CAPT_ChangedData") + " - " + ProcessName;
        }
    }
}
