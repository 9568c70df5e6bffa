/*
 * Wraps a list of query schema columns; the second constructor copies the items into a new list,
 * so later adds or removes on the caller's list do not reach this one.
 */
using System;
using System.Collections.Generic;

namespace VELTEVIK.Types
{
    [Serializable]
    public class VeltevikQuerySchemaColumnList
    {
        public VeltevikQuerySchemaColumnList()
        {
            Columns = new List<VeltevikQuerySchemaColumn>();
        }
        public VeltevikQuerySchemaColumnList(List<VeltevikQuerySchemaColumn>   _Columns)
        {
            Columns = new List<VeltevikQuerySchemaColumn>(_Columns);
        }
        public List<VeltevikQuerySchemaColumn> Columns { get; set; }
    }
}
