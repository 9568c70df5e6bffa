/*
 * Builds, on the server, the script for a Kendo UI list view in the same way as the grid, but with
 * a plainer data source: it reads JSON from ReadUrl, uses ID as the model id, and declares one
 * field per column, with no paging, sorting or filtering. ToHtmlString wraps the list view setup
 * in CreateListView{ControlName} and can call it on document ready. The SourceName, WhereClause
 * and OrderBy setters write straight into the session, and rendering stores the column field list
 * there as well. Session must therefore be assigned before any of these is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ElreRix.Kendo
{
    public class KendoListView
    {
        public System.Web.SessionState.HttpSessionState Session;

        private string _SourceName = "";
        /// <summary>
        /// The setter stores the value under {ControlName}_DataSource at the moment it runs, so
        /// changing ControlName afterwards leaves the stored value under the old key. WhereClause
        /// and OrderBy behave the same way with their own key suffixes.
        /// </summary>
        public string SourceName
        {
            get { return this._SourceName; }
            set
            {
                this._SourceName = value;
                Session[this.ControlName + "_DataSource"] = this._SourceName;
            }
        }

        private string _WhereClause = "";
        public string WhereClause
        {
            get { return this._WhereClause; }
            set
            {
                this._WhereClause = value;
                Session[this.ControlName + "_WhereClause"] = this._WhereClause;
            }
        }

        private string _OrderBy = "";
        public string OrderBy
        {
            get { return this._OrderBy; }
            set
            {
                this._OrderBy = value;
                Session[this.ControlName + "_OrderBy"] = this._OrderBy;
            }
        }

        public string ControlName = "";

        public List<SchemaColumn> Columns = new List<SchemaColumn>();

        public string Template = "";
        public string AltTemplate = "";

        public bool Navigatable = false;

        public bool Selectable = false;
        public bool AutoSelectFirst = false;

        public string ReadUrl = "";

        public string OnDataBound = "";
        public string OnChange = "";

        /// <summary>
        /// Each record is identified by its ID field. Columns are joined by commas with no comma
        /// after the last one.
        /// </summary>
        public string DataSource
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("");
                sb.AppendLine("var " + this.ControlName + "DataSource = new kendo.data.DataSource({");
                sb.AppendLine("    transport: {");
                sb.AppendLine("        read: {");
                sb.AppendLine("            url: '" + this.ReadUrl + "',");
                sb.AppendLine("            dataType: 'json'");
                sb.AppendLine("        }");
                sb.AppendLine("    },");
                sb.AppendLine("    schema: {");
                sb.AppendLine("        model: {");
                sb.AppendLine("            id: 'ID',");
                sb.AppendLine("            fields: {");

                for (int i = 0; i < this.Columns.Count; i++)
                {
                    sb.Append("                " + this.Columns[i].ToModel());
                    if (i < this.Columns.Count - 1)
                    {
                        sb.AppendLine(",");
                    }
                    else
                    {
                        sb.AppendLine("");
                    }
                }

                sb.AppendLine("            }");
                sb.AppendLine("        }");
                sb.AppendLine("    }");

                sb.AppendLine("});");

                return sb.ToString();
            }
        }

        /// <summary>
        /// Template is pasted raw as an expression and written even when empty, so it must be set
        /// before rendering. AltTemplate is added only when it is non-empty.
        /// </summary>
        public string ToHtmlString(bool AutoLoad = true)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("<script>");

            sb.AppendLine(this.DataSource);
            sb.AppendLine("");

            sb.AppendLine("function CreateListView" + this.ControlName + "() {");

            sb.AppendLine("$('#" + this.ControlName + "').kendoListView({");
            sb.AppendLine("    template: " + this.Template + ",");

            if (!String.IsNullOrEmpty(this.AltTemplate))
            {
                sb.AppendLine("    altTemplate: " + this.AltTemplate + ",");
            }

            if (this.Selectable)
            {
                sb.AppendLine("    selectable: true,");
            }

            if (this.Navigatable)
            {
                sb.AppendLine("    navigatable: true,");
            }

            if (!String.IsNullOrEmpty(this.OnChange))
            {
                sb.AppendLine("    change: " + this.OnChange + ",");
            }

            // The first-item selection code comes before the OnDataBound text, so custom code
            // already sees the first child selected.
            if (this.AutoSelectFirst || !String.IsNullOrEmpty(this.OnDataBound))
            {
                sb.AppendLine("    dataBound: function(e) {");
                
                if (this.AutoSelectFirst)
                {
                    sb.AppendLine("        var listView = e.sender;");
                    sb.AppendLine("        var firstItem = listView.element.children().first();");
                    sb.AppendLine("        listView.select(firstItem);");
                }

                if (!String.IsNullOrEmpty(this.OnDataBound))
                {
                    sb.AppendLine("        " + this.OnDataBound);
                }

                sb.AppendLine("    },");
            }

            // This option is written last and without a comma, which is why every option above it
            // ends with a comma.
            sb.AppendLine("    dataSource: " + this.ControlName + "DataSource");
            sb.AppendLine("});");
            sb.AppendLine("}");

            sb.AppendLine("");

            if (AutoLoad)
            {
                sb.AppendLine("$(document).ready(function() {");
                sb.AppendLine("    CreateListView" + this.ControlName + "();");
                sb.AppendLine("});");
            }

            sb.AppendLine("</script>");

            Session[this.ControlName + "_Fieldlist"] = Util.GetXmlFieldList(this.Columns);

            return sb.ToString();
        }

        /// <summary>
        /// The default read endpoint is ReadFocusList.aspx?prefix={name}, and ReadUrl can be
        /// overwritten before rendering.
        /// </summary>
        public KendoListView(string _ControlName)
        {
            this.ControlName = _ControlName;
            this.ReadUrl = "ReadFocusList.aspx?prefix=" + this.ControlName;
        }
    }
}
