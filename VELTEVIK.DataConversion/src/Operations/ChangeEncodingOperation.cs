/*
 * Re-encodes the text of each target column in every row. The cell's string is turned into bytes
 * with SourceEncoding, those bytes are converted to TargetEncoding, and the result is decoded with
 * TargetEncoding and written back. Target columns missing from Data are skipped. A failure on a
 * cell, such as an encoding name GetEncoding does not know, is reported per row through
 * OnExecuteError.
 */
using System;
using System.Collections.Generic;
using System.Text;
using VELTEVIK.Types;
using VELTEVIK.Types.DataConversion;
using System.Data;

namespace VELTEVIK.DataConversion.Operations
{
    [Serializable]
    public class ChangeEncodingOperation : OperationBase
    {
        #region Constructors
        public ChangeEncodingOperation() : base()
        {
            TargetColumns = new List<VeltevikSchemaColumn>();
            NewOutputColumns = new List<VeltevikSchemaColumn>();

            OperationType = VELTEVIK.Types.DataConversion.OperationTypes.ChangeEncoding;
            Order = 1;
            Name = "";
        }
        #endregion

        #region Properties
        /// <summary>
        /// Names passed to Encoding.GetEncoding; if either is empty, cells are written back as
        /// their plain string form without conversion.
        /// </summary>
        public string SourceEncoding { get; set; }

        public string TargetEncoding { get; set; }

        #endregion

        #region Methods
        public override VELTEVIK.Types.DataConversion.OperationControl GetConfigControl()
        {
            return new VELTEVIK.DataConversion.Controls.EncodingControl();
        }

        public override void Execute()
        {
            foreach (VeltevikSchemaColumn TargetColumn in TargetColumns)
            {
                if (Data.Columns.Contains(TargetColumn.Name))
                {
                    foreach (DataRow r in Data.Rows)
                    {
                        try
                        {
                            // A DBNull cell yields an empty string here, so it is skipped by the
                            // check below but still written back as "".
                            string SourceText = r[TargetColumn.Name].ToString();
                            if (!string.IsNullOrEmpty(SourceEncoding) && !string.IsNullOrEmpty(TargetEncoding) && !string.IsNullOrEmpty(SourceText))
                            {
                                // Both encodings are looked up again for every cell, so a bad name
                                // fails on each row separately.
                                Encoding SourceEncode = Encoding.GetEncoding(SourceEncoding);
                                Encoding TargetEncode = Encoding.GetEncoding(TargetEncoding);

                                // Characters the source encoding cannot represent are handled by
                                // that encoding's fallback before any conversion takes place.
                                byte[] sourceBytes = SourceEncode.GetBytes(SourceText);
                                byte[] targetBytes = Encoding.Convert(SourceEncode, TargetEncode, sourceBytes);
                                SourceText = TargetEncode.GetString(targetBytes);
                            }

                            r[TargetColumn.Name] = SourceText;
                        }
                        catch (Exception ex)
                        {
                            OnExecuteError(ex, r);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
