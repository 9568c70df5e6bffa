/*
 * Turns one query schema column into JavaScript text fragments for a Kendo grid, and formats its
 * raw values on the server. ToModel emits the data-source model field entry, using ModelType for
 * the data type. ToColumn emits the grid column object, taking the cell template from
 * GetColumnTemplate, which wraps drill and file-path links through GetTemplateJumpTo. When
 * Parameter is set, both ToModel and ToColumn add a companion text_<Name> field, and the template
 * shows that field instead of the raw one, so callers need the output of both methods for the
 * names to match. GetColumnValue applies the same date and number patterns on the server side.
 */
using VELTEVIK.Types;
using System;
using System.Text;
using System.Web;

namespace ElreRix.Kendo
{
    [Serializable]
    public class SchemaColumn : VeltevikQuerySchemaColumn
    {
        /// <summary>
        /// Returns a fragment with a trailing comma that ToModel places inside braces, giving for
        /// example "Qty: { type: 'number', }". Integer, Numeric and Currency map to number, and
        /// Date and Datetime map to date. Every other type, Filepath and MultiString included,
        /// falls back to string.
        /// </summary>
        public string ModelType //json
        {
            get
            {
                switch (this.ColumnType)
                {
                    case ColumnTypes.Boolean:
                        return "type: 'boolean',";
                    case ColumnTypes.Integer:
                    case ColumnTypes.Numeric:
                    case ColumnTypes.Currency:
                        return "type: 'number',";                    
                    case ColumnTypes.Datetime:
                    case ColumnTypes.Date:
                        return "type: 'date',";
                    default: return "type: 'string',";
                }
            }
        }

        /// <summary>
        /// FooterTemplate is written inside double quotes. GroupHeaderTemplate is written without
        /// quotes, so it must already be a valid JavaScript expression.
        /// </summary>
        public string FooterTemplate = "";
        public string GroupHeaderTemplate = "";
        public string CustomColumnTemplate = "";
        public bool EncodeContent = true;
        public string Aggregate = "";
        public bool PopupWin = false;
        public string AttachmentsUrl = "";
        public string CustomJumpToJS = "";
        public string CustomJumpToID = ""; //Chave para o javascript jumpto customizado
        public string CustomJumpToQueryField = "";
        public SchemaColumn()
            : base()
        {
        }

        /// <summary>
        /// Copies the listed base properties one by one. The Kendo-specific fields above keep their
        /// initializer defaults.
        /// </summary>
        public SchemaColumn(VeltevikQuerySchemaColumn BaseObject)
        {
            this.Caption = BaseObject.Caption;
            this.ColumnType = BaseObject.ColumnType;
            this.ColumnWidth = BaseObject.ColumnWidth;
            this.DefaultFilter = BaseObject.DefaultFilter;
            this.DefaultFilterOperator = BaseObject.DefaultFilterOperator;
            this.DefaultSortBy = BaseObject.DefaultSortBy;
            this.Display = BaseObject.Display;
            this.DisplayHeading = BaseObject.DisplayHeading;
            this.DrillColumn = BaseObject.DrillColumn;
            this.DrillService = BaseObject.DrillService;
            this.FilterBy = BaseObject.FilterBy;
            this.ListAlignment = BaseObject.ListAlignment;
            this.LookupFamily = BaseObject.LookupFamily;
            this.MaxLength = BaseObject.MaxLength;
            this.Name = BaseObject.Name;
            this.OpenAsNewWindow = BaseObject.OpenAsNewWindow;
            this.Order = BaseObject.Order;
            this.OrderFilter = BaseObject.OrderFilter;
            this.Parameter = BaseObject.Parameter;
            this.ShowAsIcon = BaseObject.ShowAsIcon;
            this.SortDescending = BaseObject.SortDescending;
            this.SummaryType = BaseObject.SummaryType;
        }

        /// <summary>
        /// Returns an empty string for null or unparsable input, so bad data never throws. Parsing
        /// and the N0 and N2 group separators follow the current culture. Under en-US, Integer
        /// "1234" gives "1,234" and Numeric "3.5" gives "3.50".
        /// </summary>
        public string GetColumnValue(string Value)
        {
            if (Value == null)
                return "";
            switch (this.ColumnType)
            {
                case ColumnTypes.Date:
                    DateTime vDate;
                    if (DateTime.TryParse(Value.ToString(), out vDate))
                        return vDate.ToString("dd.MM.yyyy");
                    else
                        return "";
                case ColumnTypes.Integer:
                    int i;
                    if (Int32.TryParse(Value.ToString(), out i))
                        return i.ToString("N0");
                    else
                        return "";
                case ColumnTypes.Numeric:
                case ColumnTypes.Currency:
                    double d;
                    if (double.TryParse(Value.ToString(), out d))
                        return d.ToString("N2");
                    else
                        return "";
                case ColumnTypes.Datetime:
                    DateTime vDateTime;
                    if (DateTime.TryParse(Value.ToString(), out vDateTime))
                        return vDateTime.ToString("dd.MM.yyyy HH:mm");
                    else
                        return "";
                // All remaining types, including Boolean, go through ToVeltevikString unchanged.
                default:
                    return Value.ToVeltevikString();
            }

        }

        /// <summary>
        /// A CustomColumnTemplate wins over everything else. Boolean columns show an image only for
        /// true values. Plain Date, Datetime, number and string columns end with an empty result
        /// and rely on the format entry that ToColumn adds.
        /// </summary>
        public string GetColumnTemplate()
        {
            if (!String.IsNullOrEmpty(this.CustomColumnTemplate))
                return "template: \"" + this.CustomColumnTemplate + "\",";

            if (this.ColumnType == ColumnTypes.Boolean)
            {
                return "template: \"# if (" + this.Name + " == true) { # <img src='Bullets/Default.gif' /> # } #\",";
            }

            string Value = "";
            string Format = "dd.MM.yyyy";
            // The C# \\\" sequences produce \" in the output, because the result sits inside the
            // double-quoted template string built below.
            if (this.ColumnType == ColumnTypes.Date)
                Value = "#= (" + this.Name + " === null) ? '-' : kendo.toString(" + this.Name + ", '" + Format + "') #";
            else if (this.ColumnType == ColumnTypes.Datetime)
                Value = "#= (" + this.Name + " === null) ? '-' : kendo.toString(" + this.Name + ", '" + Format + " HH:mm') #";
            else if (this.ColumnType == ColumnTypes.MultiString)
                Value = "#= (" + this.Name + " != null) ? ((" + this.Name + ".length > 200) ? \\\"<div style='height:100px;overflow-y:scroll'>\\\" + kendo.htmlEncode(" + this.Name + ").replace(/\\\\n/g, '<br/>') + '</div>' : kendo.htmlEncode(" + this.Name + ").replace(/\\\\n/g, '<br/>')) : '' #";
            else if (!String.IsNullOrEmpty(this.Parameter))
                Value = "#: text_" + this.Name + " #";
            else
                Value = "#: (" + this.Name + " === null) ? '-' : " + this.Name + " #";

            // The link wrapper applies when a drill service with a positive ID and a DrillColumn
            // are both set, or when the column is a Filepath. In that case the Date and Datetime
            // expressions built above become the link text.
            if ((this.DrillService != null && this.DrillService.ID > 0 && !String.IsNullOrEmpty(this.DrillColumn)) || this.ColumnType == ColumnTypes.Filepath)
                return "template: \"" + this.GetTemplateJumpTo(Value) + "\",";
            else if (!String.IsNullOrEmpty(this.Parameter) || this.ColumnType == ColumnTypes.MultiString)
                return "template: \"" + Value + "\",";

            return "";
        }

        /// <summary>
        /// Wraps ColumnValue in an anchor, or returns it unchanged when neither a file path nor a
        /// drill applies.
        /// </summary>
        public string GetTemplateJumpTo(string ColumnValue)
        {
            if (this.ColumnType == ColumnTypes.Filepath)
            {
                // Apostrophes become %27 after URI encoding, so the value cannot close the
                // single-quoted href.
                return "<a href= 'Download.aspx?remotepath=#= encodeURIComponent(" + this.Name + ").replace(/'/g, '%27') #' target='_blank'>" + ColumnValue + "</a>";
            }
            else if (this.DrillService != null && this.DrillService.ID > 0 && !String.IsNullOrEmpty(this.DrillColumn))
            {
                // A trailing parenthesised suffix is cut at the last '('. For example, "Orders
                // (All)" becomes "Orders " with the space kept.
                string vQuery = this.DrillService.Name;
                if (vQuery.Contains("(") && vQuery.EndsWith(")"))
                    vQuery = vQuery.Substring(0, vQuery.LastIndexOf('('));
                // Apostrophes are removed because the name is passed as a single-quoted argument.
                // The row value goes through JSON.stringify(String(...)) so it reaches OpenDrill
                // as a string literal.
                return "<a href= 'javascript: void(0);' onclick=\\\"OpenDrill('" + vQuery.Replace("'", "") + "', " + this.DrillService.ID + ", '" + this.DrillColumn + "', #: JSON.stringify(String(" + this.Name + ")) #);\\\">" + ColumnValue + "</a>";
            }
            else
                return ColumnValue;
        }

        /// <summary>
        /// For Name "Qty" with Parameter set, this yields "Qty: { type: 'number', }, text_Qty: {
        /// type: 'string', editable: false }". Callers join these entries into the model fields
        /// object.
        /// </summary>
        public string ToModel()
        {
            var sb = new StringBuilder();
            sb.Append(this.Name);
            sb.Append(": { ");
            sb.Append(this.ModelType);
            sb.Append(" }");
            if (!String.IsNullOrEmpty(this.Parameter))
            {
                sb.Append(", text_" + this.Name + ": { type: 'string', editable: false }");
            }
            return sb.ToString();
        }

        /// <summary>
        /// The object is closed only by the title entry, so every optional entry before it ends
        /// with ", ".
        /// </summary>
        public string ToColumn()
        {
            var sb = new StringBuilder();
            sb.Append("{ field: '" + this.Name + "', ");
            if (!String.IsNullOrEmpty(this.GroupHeaderTemplate))
            {
                sb.Append("groupHeaderTemplate: " + this.GroupHeaderTemplate + ", ");
            }

            sb.Append(this.GetColumnTemplate());
            if (this.ColumnType == ColumnTypes.Currency)
            {
                sb.Append("format: '{0:c}', ");
            }
            if (this.ColumnType == ColumnTypes.Numeric)
            {
                sb.Append("format: '{0:n2}', ");
            }
            if (this.ColumnType == ColumnTypes.Integer)
            {
                sb.Append("format: '{0:n0}', ");
            }
            if (this.ColumnType == ColumnTypes.Date)
            {
                sb.Append("format: '{0:dd.MM.yyyy}', ");
            }
            if (this.ColumnType == ColumnTypes.Datetime)
            {
                sb.Append("format: '{0:dd.MM.yyyy HH:mm}', ");
            }
            // ColumnWidth is inserted raw, so it must be a number or an already quoted value.
            if (!String.IsNullOrEmpty(this.ColumnWidth))
            {
                sb.Append("width: " + this.ColumnWidth + ", ");
            }
            if (!this.Display)
            {
                sb.Append("hidden: true, ");
            }
            if (!this.EncodeContent)
            {
                sb.Append("encoded: false, ");
            }
            // The ListAlignment value is lowercased to form the CSS text-align value.
            sb.Append("attributes: { style: \"text-align: " + this.ListAlignment.ToVeltevikString().ToLower() + ";\" }, ");

            if (!String.IsNullOrEmpty(this.FooterTemplate))
            {
                sb.Append("footerTemplate: \"" + this.FooterTemplate + "\", ");
            }


            // An empty caption still emits a single-space title.
            if (!String.IsNullOrEmpty(this.Caption))
            {
                sb.Append("title: '" + this.Caption.ToVeltevikString().ToEscapedSingleQuoteString() + "' }");
            }
            else
            {
                sb.Append("title: ' ' }");
            }
            // The hidden, non-editable companion column follows after a comma and a newline, so
            // the output forms two entries of the columns array.
            if (!String.IsNullOrEmpty(this.Parameter))
            {
                sb.Append("," + Environment.NewLine + "{ field: 'text_" + this.Name + "', hidden: true, editable: function (dataItem) { return false; }, title: ' ' }");
            }
            return sb.ToString();
        }
    }
}
