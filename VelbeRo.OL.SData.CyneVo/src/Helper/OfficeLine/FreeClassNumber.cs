using System;
using Sagede.Core.Tools;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Engine;
using Sagede.OfficeLine.Shared;

namespace VelbeRo.OL.SData.CyneVo.Helper.OfficeLine
{
    /// <summary>Class to calculate the next free record number in the table.</summary>
    internal class FreeClassNumber
    {

        /// <summary>Returns the next available number in a record range.</summary>
        /// <param name="mandant">The <see cref="Mandant"/>.</param>
        /// <param name="inputExpression">A part or the entire key.</param>
        /// <param name="keyName">The field with the class number.</param>
        /// <param name="tableName">The table from which the class number is generated.</param>
        /// <param name="tableClause">Additional option.</param>
        /// <param name="keyFormatNumber">The number from the record number format.</param>
        /// <param name="returnKey">The next full number is combined with this key.</param>
        /// <returns>True if a key has been found, otherwise False.</returns>
        public static bool EvaluateNextFreeKey(Mandant mandant, string inputExpression,
          string keyName, string tableName, string tableClause,
          int keyFormatNumber, ref string returnKey)
        {
            string where = "";
            bool ok = false;
            bool formatSuccess = false;
            string tableKey = string.Empty;
            InputMask mask = mandant.GetInputMask(keyFormatNumber);

            // An empty input after trimming falls back to the mask's preset.
            inputExpression = StringHelper.TrimChar(inputExpression, "*");
            if (inputExpression == string.Empty & mask.Presets.Length > 0)
            {
                inputExpression = Expression.Parse(mask.Presets, 1);
            }

            if (inputExpression == string.Empty)
            {
                where = keyName + " BETWEEN '0' AND " + SqlStrings.ToSqlString(returnKey + new string('9', 50));
            }
            else
            {
                if (!FormatKey(mask, inputExpression, true, ref returnKey))
                    return ok;

                where = keyName + " BETWEEN " + SqlStrings.ToSqlString(returnKey) + " AND " +
                        SqlStrings.ToSqlString(returnKey + new string('9', 50));
            }

            where = SqlStrings.ClauseAnd(where, tableClause);

            string sqlAll = "SELECT TOP 1 " + keyName + " FROM " + tableName + " Where " + where;

            // Masks made up only of '@' or only of '~' hold alphanumeric keys; sorting by length
            // first keeps "10" above "9".
            if (mask.Mask == new string('@', mask.Mask.Length) |
                mask.Mask == new string('~', mask.Mask.Length))
            {
                // mask field alpha numeric, requires special sorting for next key calc
                sqlAll = sqlAll + " ORDER BY Len(" + keyName + ") DESC, " + keyName + " DESC";
            }
            else
            {
                sqlAll = sqlAll + " ORDER BY " + keyName + " DESC";
            }

            using (IGenericReader rd =
              mandant.MainDevice.GenericConnection.CreateSqlStringCommand(sqlAll).ExecuteReader())
            {
                if (rd.Read())
                {
                    // key found, rebuild key to use
                    string newKey = rd.GetString(keyName);
                    // only the part after returnkey 
                    if (returnKey.Length == newKey.Length)
                    {
                        // The stored key equals the prefix, so no numeric suffix exists yet; formatSuccess
                        // stays false, so the method returns false.
                        tableKey = "0";
                    }
                    else
                    {
                        int pos = newKey.Length;
                        // Only digits after the prefix count. Example: prefix "K" and stored
                        // "K0041" give "0041".
                        for (int i = returnKey.Length; i < pos; i++)
                        {
                            if (char.IsDigit(newKey.Substring(i, 1), 0))
                            {
                                tableKey = tableKey + newKey.Substring(i, 1);
                            }
                        }
                        // If the suffix is all nines for the full mask length, no higher number
                        // fits and nothing is returned.
                        if (new string('9', mask.Mask.Length) != tableKey)
                        {
                            // key partial part maximum value achieved yet
                            if (mask.Mask == new string('@', mask.Mask.Length) |
                                mask.Mask == new string('~', mask.Mask.Length))
                            {
                                tableKey = (Convert.ToDouble(tableKey) + 1).ToString();
                            }
                            else
                            {
                                // Keeps the zero padding: "0041" becomes "0042", while a numeric
                                // suffix of "99" would wrap to "00".
                                tableKey =
                                  (new string('0', tableKey.Length) + string.Format("{0}", (Convert.ToDouble(tableKey) + 1))).Right(tableKey.Length);
                            }
                            tableKey = returnKey + tableKey;
                            tableKey = mask.Format(tableKey, false, out formatSuccess);
                        }
                    }
                }
                else
                {
                    // No matching record found for current record key. The current key is free and can be returned
                    // Preset minimum key length required

                    int iLength = 0;
                    // When the input is only the preset, a "0" is appended so the formatted length
                    // covers at least one counter digit.
                    if (mask.GetPresetLength(inputExpression) == inputExpression.Length)
                    {
                        bool lengthFormatSuccess = false;
                        iLength = mask.Format(inputExpression + "0", false, out lengthFormatSuccess).Length;
                    }
                    else
                    {
                        bool lengthFormatSuccess = false;
                        iLength = mask.Format(inputExpression, false, out lengthFormatSuccess).Length;
                    }
                    // No stored key in the range, so the prefix padded with zeros to the mask
                    // length becomes the first key.
                    tableKey = (returnKey + new string('0', iLength)).Left(iLength);
                    string newKey = "";
                    if (FormatKey(mask, tableKey, false, ref newKey))
                    {
                        formatSuccess = true;
                    }
                    else
                    {
                        return ok;
                    }
                }
            }

            // proceed if returnKey is valid
            if (!string.IsNullOrEmpty(tableKey) && formatSuccess & tableKey.Left(returnKey.Length) == returnKey)
            {
                // if a key is returned, make sure it is a new key
                if (mandant.MainDevice.Lookup.GetString(keyName, tableName,
                  "Mandant=" + mandant.Id.ToString() + " AND " + keyName +
                  " BETWEEN " +
                  SqlStrings.ToSqlString(tableKey) + " AND " +
                  SqlStrings.ToSqlString(tableKey), "") == "")
                {
                    returnKey = tableKey;
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>Formats a key with input mask.</summary>
        /// <param name="inputMask">Input mask to use.</param>
        /// <param name="inputExpression">The input to format.</param>
        /// <param name="isPartial">Allow partial key formating.</param>
        /// <param name="returnKey">Formated key.</param>
        /// <returns>OK is returned if formating is successful.</returns>
        private static bool FormatKey(InputMask inputMask, string inputExpression, bool isPartial,
          ref string returnKey)
        {
            // complete is true only when the mask accepts the input as a full key.
            bool complete;
            returnKey = inputMask.Format(StringHelper.TrimChar(inputExpression, "*"), isPartial,
              out complete);
            return complete;
        }
    }
}
