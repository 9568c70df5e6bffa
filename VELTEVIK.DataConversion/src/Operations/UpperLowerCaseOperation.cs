/*
 * Changes the letter case of target column values in place, following the first CaseSet whose Name
 * equals the column name. "upper" and "lower" convert the whole value with the current culture.
 * "capital" trims the value and upper-cases only its first character. Columns without a rule, or
 * with an unknown CaseType, are untouched. Row exceptions go to OnExecuteError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELTEVIK.Types;
using VELTEVIK.Types.DataConversion;
using VELTEVIK.DataConversion.Controls;

namespace VELTEVIK.DataConversion.Operations
{
    [Serializable()]
    public class UpperLowerCaseOperation : OperationBase
    {
        public UpperLowerCaseOperation()
        {
            TargetColumns = new List<VeltevikSchemaColumn>();
            NewOutputColumns = new List<VeltevikSchemaColumn>();
            CaseList = new List<CaseSet>();

            OperationType = OperationTypes.UpperLowerCase;
            Order = 1;
            Name = "";
        }

        /// <summary>
        /// CaseType is compared case-sensitively against "upper", "lower" and "capital".
        /// </summary>
        [Serializable()]
        public class CaseSet
        {
            public CaseSet() { }
            public CaseSet(String _Name, String _Type)
            {
                Name = _Name;
                CaseType = _Type;
            }
            public String Name { get; set; }
            public String CaseType { get; set; }
        }

        public List<CaseSet> CaseList { get; set; }

        public override VELTEVIK.Types.DataConversion.OperationControl GetConfigControl()
        {
            return new UpperLowerCaseControl();
        }

        public override void Execute()
        {
            foreach (System.Data.DataRow row in this.Data.Rows)
            {
                try
                {
                    foreach (VeltevikSchemaColumn TargetColumn in TargetColumns)
                    {
                        if (this.Data.Columns.Contains(TargetColumn.Name))
                        {
                            CaseSet cs = CaseList.Find(item => item.Name == TargetColumn.Name);
                            if (cs != null)
                            {
                                // ToString turns DBNull into "", so "upper" and "lower" write an
                                // empty string into null cells.
                                if (cs.CaseType == "upper")
                                    row[TargetColumn.Name] = row[TargetColumn.Name].ToString().ToUpper();
                                if (cs.CaseType == "lower")
                                    row[TargetColumn.Name] = row[TargetColumn.Name].ToString().ToLower();
                                // Empty and whitespace-only values are skipped, since First would
                                // throw on them after trimming. The rest of the text keeps its
                                // case, and surrounding whitespace is dropped. For example, "
                                // hello World " becomes "Hello World".
                                if (cs.CaseType == "capital")
                                    if (!String.IsNullOrWhiteSpace(row[TargetColumn.Name].ToString()))
                                    row[TargetColumn.Name] = row[TargetColumn.Name].ToString().Trim().First().ToString().ToUpper() + new string(row[TargetColumn.Name].ToString().Trim().Skip(1).ToArray());
                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    OnExecuteError(ex, row);
                }
            }
        }
    }
}
