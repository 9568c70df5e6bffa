/*
 * Carries the outcome of a query: the rows, optional heading and summary rows, the column schema,
 * the answering service or services, a total row count and a message. HasSummaryRow and
 * HasHeadingRow look through the schema columns. They tell callers whether any column asks for a
 * summary or a heading, and so whether SummaryRow and HeadingRow are meant to be used.
 */
using System;
using System.Collections.Generic;

namespace VELTEVIK.Types
{
    [Serializable]
    public class VeltevikQueryResult
    {
        /// <summary>
        /// Rows and SchemaColumns start as empty lists so callers can add to them at once;
        /// Services, HeadingRow and SummaryRow stay null.
        /// </summary>
        public VeltevikQueryResult()
            {
                 //Constructor
                        Rows = new List<VeltevikRow>();
                        SchemaColumns = new List<VeltevikQuerySchemaColumn>();
            }
         //Declarations
        public VeltevikDataServiceInfo ServiceInfo { get; set; }
        public List<VeltevikDataServiceInfo> Services { get; set; }

        public DateTime QueryDate { get; set; }
        public List<VeltevikRow> Rows { get; set; }
        public VeltevikRow HeadingRow { get; set; }
        public VeltevikRow SummaryRow { get; set; }
        public int TotalRowCount { get; set; }
        public List<VeltevikQuerySchemaColumn> SchemaColumns { get; set; }
      
        public string Message { get; set; }


        public bool HasSummaryRow
        {
            get
            {
                // A null or empty SchemaColumns list makes both flags false.
                if (SchemaColumns != null)
                {
                    if (SchemaColumns.FindIndex((c => c.SummaryType != QuerySummaryTypes.NONE)) != -1)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        public bool HasHeadingRow
        {
            get
            {
                if (SchemaColumns != null)
                {
                    if (SchemaColumns.FindIndex((c => c.DisplayHeading == true)) != -1)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }

}
