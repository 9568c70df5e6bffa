/*
 * Holds one result row as a list of columns that can be read or written by name without regard to
 * case.
 */
using System;
using System.Collections.Generic;

namespace VELTEVIK.Types
{
    [Serializable]
    public class VeltevikRow
    {
        //Constructor
        public VeltevikRow()
        {
            Columns = new List<VeltevikColumn>();
        }

        public List<VeltevikColumn> Columns { get; set; }

        public VeltevikColumn this[string Name]
        {
            get
            {
                // Returns the first column whose name matches ignoring case, or the default value
                // when none does.
                return Columns.Find(new Predicate<VeltevikColumn>(item => item.Name.ToLower() == Name.ToLower()));
            }
            set
            {
                // A match is replaced in place, keeping its position; otherwise the value is
                // appended. The lookup uses the indexer key, not the assigned column's own Name.
                int index = Columns.FindIndex(new Predicate<VeltevikColumn>(item => item.Name.ToLower() == Name.ToLower()));
                if (index > -1)
                {
                    Columns[index] = value;
                }
                else
                {
                    Columns.Add(value);
                }
            }
        }
    }

}
