using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VELTEVIK.Types
{
    /// <summary>
    /// The query of a data service: its statement and the columns it returns (with their display,
    /// filter and summary settings).
    /// </summary>
    [Serializable]
    public class VeltevikQuery
    {
        public VeltevikQuery()
        {
            Columns = new List<VeltevikQuerySchemaColumn>();
        }

        public VeltevikQuery(QueryTypes _QueryType) : this()
        {
            QueryType = _QueryType;
        }

        /// <summary>The column list is copied, so later changes to the caller's list do not show here.</summary>
        public VeltevikQuery(QueryTypes _QueryType, string _Statement, List<VeltevikQuerySchemaColumn> _Columns) : this(_QueryType)
        {
            Statement = _Statement;
            if (_Columns != null)
                Columns = new List<VeltevikQuerySchemaColumn>(_Columns);
        }

        public QueryTypes QueryType { get; set; }
        public string Statement { get; set; }
        public List<VeltevikQuerySchemaColumn> Columns { get; set; }

        /// <summary>The statement that counts the rows of Statement (empty: the rows are counted).</summary>
        [XmlIgnore]
        public string CountStatement { get; set; }

        /// <summary>True when at least one column has a summary type other than NONE.</summary>
        [XmlIgnore]
        public bool HasSummaryRow
        {
            get { return Columns != null && Columns.Exists(c => c.SummaryType != QuerySummaryTypes.NONE); }
        }
    }
}
