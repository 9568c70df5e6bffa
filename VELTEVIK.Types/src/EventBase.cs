/*
 * Abstract process type that adds query, error-handling, matching and duplicate settings to
 * ProcessBase. Its visible properties take labels from this class's own GetLocalizedString or from
 * ProcessBase keys, and most other settings are hidden from the property grid.
 * GetSchemaObjectFromQuery turns the columns of Query into a read-only schema object.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using VELTEVIK.Types.PropertyGridEditors;
using System.ComponentModel.Design;
using System;
using System.Globalization;
using System.Drawing.Design;

namespace VELTEVIK.Types
{
    [Serializable()]
    [DefaultProperty("Name")]
    public abstract class EventBase : ProcessBase
    {
        /// <summary>
        /// Hides the inherited GetLocalizedString for the keys of EventBase properties. It returns
        /// German text when the culture name starts with "de" and English text otherwise. Keys
        /// outside this table go straight to GlobalLocalizedStrings, not through ProcessBase's
        /// version.
        /// </summary>
        public new static string GetLocalizedString(string Key)
        {
            if (CultureInfo.CurrentCulture.Name.StartsWith("de"))
            {
                switch (Key)
                {
                    case "QueryProcess":
                        return "3. Prozess";

                    case "DESC_QueryProcess":
                        return "Wählen Sie hier den Prozess, der die Quelle und die Datengruppen durch die vorhandenen Abbildungen definiert. Die Abfrage wird dann je Abbildung ausgeführt. Dieser Parameter ist optional. Lassen Sie ihn leer, damit die Abfrage einmalig je Ausführung gestartet wird.";

                    case "ErrorAction":
                        return "2. Verhalten bei Fehlern";

                    case "DESC_ErrorAction":
                        return "Geben Sie an, wie der Prozess im Falle eines Fehlers reagieren soll.";

                    // ErrorAddress and QueryProcess both carry the prefix "3." but sit in
                    // different categories, Execution and DataAndConnection.
                    case "ErrorAddress":
                        return "3. Abweichende E-Mail Adresse für Fehlermeldung";

                    case "LastDatetimeColumn":
                        return "6. Spaltenname für LastDatetime";
                }
            }
            else
            {
                switch (Key)
                {
                    case "QueryProcess":
                        return "3. Process";

                    case "DESC_QueryProcess":
                        return "Select here the process that defines the source and the data groups through the existing mappings. The query is then executed per map. This parameter is optional. Leave it empty so that the query is started once per execution.";

                    case "ErrorAction":
                        return "2. Behavior in case of errors";

                    case "DESC_ErrorAction":
                        return "Indicate how the process should respond in the event of a failure.";

                    case "ErrorAddress":
                        return "3. Different e-mail address for error message";

                    case "LastDatetimeColumn":
                        return "6. Column name for LastDatetime";
                }
            }

            return GlobalLocalizedStrings.Localize(Key);
        }
        /// <summary>
        /// Query whose columns GetSchemaObjectFromQuery reads. It is hidden from the grid.
        /// </summary>
        [Browsable(false)]
        public VeltevikQuery Query { get; set; }

        /// <summary>
        /// Optional process choice, picked in the grid through ProcessDropDown. Its category label
        /// comes from a ProcessBase key.
        /// </summary>
        [LocalizedDisplayName(typeof(EventBase), "QueryProcess")]
        [LocalizedCategory(typeof(ProcessBase), "CAT_DataAndConnection")]
        [LocalizedDescription(typeof(EventBase), "DESC_QueryProcess")]
        [Editor(typeof(ProcessDropDown), typeof(UITypeEditor))]
        public ProcessChoice QueryProcess { get; set; }

        [LocalizedDisplayName(typeof(EventBase), "ErrorAction")]
        [LocalizedCategory(typeof(ProcessBase), "CAT_Execution")]
        [LocalizedDescription(typeof(EventBase), "DESC_ErrorAction")]
        [TypeConverter(typeof(EnumTypeConverter))]
        public EventErrorActions EventErrorAction { get; set; }

        [LocalizedDisplayName(typeof(EventBase), "ErrorAddress")]
        [LocalizedCategory(typeof(ProcessBase), "CAT_Execution")]
        public string ErrorAddress { get; set; }

        /// <summary>
        /// The three matching-rule properties take their labels and descriptions from ProcessBase
        /// keys and show their enum values through EnumTypeConverter.
        /// </summary>
        [LocalizedDisplayName(typeof(ProcessBase), "ActionNoMatch")]
        [LocalizedCategory(typeof(ProcessBase), "CAT_MatchingRules")]
        [LocalizedDescription(typeof(ProcessBase), "DESC_ActionNoMatch")]
        [TypeConverter(typeof(EnumTypeConverter))]
        public QueryActionsNoMatch QueryActionNoMatch { get; set; }

        [LocalizedDisplayName(typeof(ProcessBase), "ActionOneMatch")]
        [LocalizedCategory(typeof(ProcessBase), "CAT_MatchingRules")]
        [LocalizedDescription(typeof(ProcessBase), "DESC_ActionOneMatch")]
        [TypeConverter(typeof(EnumTypeConverter))]
        public QueryActionsOneMatch QueryActionOneMatch { get; set; }

        [LocalizedDisplayName(typeof(ProcessBase), "ActionMultipleMatch")]
        [LocalizedCategory(typeof(ProcessBase), "CAT_MatchingRules")]
        [LocalizedDescription(typeof(ProcessBase), "DESC_ActionMultipleMatch")]
        [TypeConverter(typeof(EnumTypeConverter))]
        public QueryActionsMultipleMatches QueryActionMultipleMatches { get; set; }

        /// <summary>
        /// The properties from here on cannot be edited in the property grid. Unless assigned, the
        /// numbers are 0, the bools false, the enums their zero value, and the strings and
        /// ProcessChoice values null.
        /// </summary>
        [Browsable(false)]
        public int MaxRepeatCount { get; set; }

        [Browsable(false)]
        public ProcessChoice PostProcess { get; set; }

        [Browsable(false)]
        public bool SupportAdHoc { get; set; }

        [Browsable(false)]
        public bool PostProcessOnlyOnAdhoc { get; set; }

        [Browsable(false)]
        public bool ForceQueryAll { get; set; }

        [Browsable(false)]
        public bool ForceNextRunInitial { get; set; }

        [Browsable(false)]
        public ConflictActions ConflictAction { get; set; }

        [Browsable(false)]
        public DublettActionsNoMatch DublettActionNoMatch { get; set; }

        [Browsable(false)]
        public DublettActionsOneMatch DublettActionOneMatch { get; set; }

        [Browsable(false)]
        public DublettActionsMultipleMatches DublettActionMultipleMatches { get; set; }

        [Browsable(false)]
        public string WhereClause { get; set; }

        /// <summary>
        /// Separate setting of type ErrorActions, distinct from the visible EventErrorAction of
        /// type EventErrorActions.
        /// </summary>
        [Browsable(false)]
        public ErrorActions ErrorAction { get; set; }

        [Browsable(false)]
        public bool NoComplementarySyncInfoOnInsert { get; set; }

        /// <summary>
        /// Builds a new schema object named "query" on every call, with one column per query
        /// column. Each column copies the name and type and is marked read-only and not a unique
        /// key. With Query null the result has no columns.
        /// </summary>
        public VeltevikSchemaObject GetSchemaObjectFromQuery()
        {
            VeltevikSchemaObject so = new VeltevikSchemaObject("query");
            if (Query != null)
            {
                foreach (VeltevikQuerySchemaColumn c in Query.Columns)
                {
                    VeltevikSchemaColumn col = new VeltevikSchemaColumn(c.Name, c.ColumnType);
                    col.IsUniqueKey = false;
                    col.ReadOnly = true;
                    so.Columns.Add(col);
                }
            }
            return so;
        }
    }
}
