/*
 * Holds one serializable query condition: a column, value and operator, plus an optional second
 * column, value and operator joined by the Logic string.
 */
using System;

namespace VELTEVIK.Types
{
    [Serializable]
    public class VeltevikQueryFilter
    {
        //Declarations
        public string ColumnName { get; set; }
        public object FilterValue { get; set; }
        public QueryFilterOperatorTypes FilterOperator { get; set; }
        public string ColumnName2 { get; set; }
        public object FilterValue2 { get; set; }
        public QueryFilterOperatorTypes FilterOperator2
        { get; set; }
        public string Logic { get; set; }

      
        /// <summary>
        /// Only the first operator gets a default; FilterOperator2 keeps the enum's zero value.
        /// </summary>
        public VeltevikQueryFilter()
        {
            //Constructor
            FilterOperator = QueryFilterOperatorTypes.EQUAL;
        }
    }

}
