/*
 * Splits phone numbers in the target columns into country, country code, area code and number. The
 * parts are written to four string columns per source column. A single PhoneSplitter is configured
 * once with DefaultCountryCode and reused: each cell's text is assigned to Input, then its four
 * result properties are read. Missing output columns are added before the rows are processed. A
 * failing row goes to OnExecuteError.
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
    public class SplitPhoneOperation : OperationBase
    {
        public SplitPhoneOperation()
        {
            TargetColumns = new List<VeltevikSchemaColumn>();
            NewOutputColumns = new List<VeltevikSchemaColumn>();
            DefaultCountryCode = "49";

            OperationType = OperationTypes.SplitPhone;
            Order = 1;
            Name = "";
        }

        /// <summary>
        /// Copied to the splitter once at the start of Execute, so changes made during a run have
        /// no effect until the next run.
        /// </summary>
        public String DefaultCountryCode { get; set; }

        public override VELTEVIK.Types.DataConversion.OperationControl GetConfigControl()
        {
            return new SplitPhoneControl();
        }

        public override void Execute()
        {
            PhoneSplitter ps = new PhoneSplitter();
            ps.DefaultCountryCode = DefaultCountryCode;
            // Writes below use these column names, so any name left out of NewOutputColumns makes
            // that row fail.
            foreach (VeltevikSchemaColumn veltevikSchemaColumn in NewOutputColumns)
            {
                if (!this.Data.Columns.Contains(veltevikSchemaColumn.Name))
                {
                    System.Data.DataColumn ocol = new System.Data.DataColumn() { ColumnName = veltevikSchemaColumn.Name, DataType = typeof(string) };
                    this.Data.Columns.Add(ocol);
                }

            }


            foreach (System.Data.DataRow row in this.Data.Rows)
            {
                try
                {

                    foreach (VeltevikSchemaColumn TargetColumn in TargetColumns)
                    {
                        if (this.Data.Columns.Contains(TargetColumn.Name))
                        {
                         
                                // Empty and DBNull cells become "" through ToString and are still
                                // passed to the splitter.
                                ps.Input = row[TargetColumn.Name].ToString();

                               
                                // The result reads come after Input is set. For source
                                // "Contact.Phone" the targets are "Contact_Phone_country",
                                // "Contact_Phone_countrycode", "Contact_Phone_areacode" and
                                // "Contact_Phone_number".
                                row[TargetColumn.Name.Replace(".", "_") + "_country"] = ps.Country;
                                row[TargetColumn.Name.Replace(".", "_") + "_countrycode"] = ps.CountryCode;
                                row[TargetColumn.Name.Replace(".", "_") + "_areacode"] = ps.AreaCode;
                                row[TargetColumn.Name.Replace(".", "_") + "_number"] = ps.Number;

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
