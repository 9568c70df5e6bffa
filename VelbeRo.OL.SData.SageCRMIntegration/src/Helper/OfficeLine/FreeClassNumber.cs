using System;
using System.Globalization;
using Sagede.Core.Tools;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Engine;
using Sagede.OfficeLine.Shared;

namespace VelbeRo.OL.SData.SageCRMIntegration.Helper.OfficeLine
{
    /// <summary>
    /// Provides functionality to determine free numbers for instances of a class
    /// (records of a table). A unique key for a specific database table (or for a specific
    /// condition within a table) is used to identify free numbers.
    /// </summary>
    /// <remarks>
    /// OfficeLine uses unique keys to identify the keys of database records.
    /// An example of a unique key for the address key within a class
    /// (ort_adresse records) is:
    /// <code>Mandant=1 And Adressnummer Between '1' and '9999999999'</code>
    /// </remarks>
    internal static class FreeClassNumber
    {
        //---------------------------------------------------------------------

        #region GetNextFreeKey

        //---------------------------------------------------------------------

        /// <summary>
        /// Checks whether the specified number is still free.  
        /// If the number is not free, the next free number is returned.
        /// </summary>
        /// <param name="mandant">
        /// Mandant for which the numbers should be computed.
        /// </param>
        /// <param name="inputExpression">
        /// Number for which is checked whether it is still free.
        /// This string only contains a prefix to identify which numbers should be analyzed;
        /// it does not specify the entire number.
        /// </param>
        /// <param name="keyName">
        /// Name of the database key.
        /// </param>
        /// <param name="tableName">
        /// Database table (class) which should be used to identify the numbers
        /// which are already taken.
        /// </param>
        /// <param name="tableClause">
        /// Unique key for the table.
        /// </param>
        /// <param name="keyFormatNumber">
        /// The format number of the key.
        /// </param>
        /// <param name="returnKey">
        /// First free number.
        /// </param>
        /// <remarks>
        /// <para>
        /// This method assumes that only numbers of the same format as the
        /// assigned formatting mask are used in the specified class.
        /// </para>
        /// <para>
        /// If for example the class contains the numbers '0000', '0001' and AA00,
        /// the method will not find free numbers in the '[A-Z]{2}[0-9]{2}' area.
        /// To exclude the free number analysis from these cases, a system generator mask
        /// should be used.
        /// </para>
        /// </remarks>
        /// <returns>
        /// True when a free number was found.  
        /// </returns>
        public static bool EvaluateNextFreeKey(Mandant mandant, string inputExpression, string keyName, string tableName,
            string tableClause, int keyFormatNumber, ref string returnKey)
        {
            string whereClause;
            var result = false;
            var occupiedKey = string.Empty;

            //---------------------------------------------------------------------

            #region Prepare where clause

            //---------------------------------------------------------------------

            var mask = mandant.GetInputMask(keyFormatNumber);

            // Surrounding '*' wildcards are removed, so "*" alone turns into an empty prefix.
            inputExpression = StringHelper.TrimChar(inputExpression, "*");

            // An empty input falls back to the first preset of the mask, when the mask has one.
            if (inputExpression == string.Empty & mask.Presets.Length > 0)
            {
                inputExpression = Expression.Parse(mask.Presets, 1);
            }

            if (inputExpression == string.Empty)
            {
                // With no prefix the range runs from '0' to the current returnKey followed by
                // fifty '9' characters, so any key starting with returnKey stays inside it.
                whereClause = keyName + " BETWEEN '0' AND " +
                              SqlStrings.ToSqlString(returnKey + new string('9', 50));
            }
            else
            {
                // The prefix is formatted by the mask in partial mode; a prefix the mask rejects
                // ends the search with false.
                if (!FormatKey(mask, inputExpression, true, ref returnKey))
                {
                    return false;
                }

                whereClause = keyName + " BETWEEN " + SqlStrings.ToSqlString(returnKey) + " AND " +
                              SqlStrings.ToSqlString(returnKey + new string('9', 50));
            }

            // The table clause narrows the search to its unique key, such as one Mandant and a
            // number range.
            whereClause = SqlStrings.ClauseAnd(whereClause, tableClause);

            #endregion

            var command = "SELECT TOP 1 " + keyName + " FROM " + tableName + " Where " + whereClause;

            // For masks made up only of '@' or only of '~', sorting on length first stops "9" from
            // sorting after "10" as a string.
            if (mask.Mask == new string('@', mask.Mask.Length) |
                mask.Mask == new string('~', mask.Mask.Length))
            {
                command = command + " ORDER BY Len(" + keyName + ") DESC, " + keyName + " DESC";
            }
            else
            {
                command = command + " ORDER BY " + keyName + " DESC";
            }

            using (var reader = mandant.MainDevice.GenericConnection.CreateSqlStringCommand(command).ExecuteReader())
            {
                if (reader.Read())
                {
                    var tmpKey = reader.GetString(keyName);
                    // A key found with exactly the prefix's length leaves no room for a counter
                    // and is replaced by "0".
                    if (returnKey.Length != tmpKey.Length)
                    {
                        // Only the digits after the prefix are gathered; letters in that part are
                        // skipped.
                        int foundKeyLength = tmpKey.Length, i = returnKey.Length;
                        while (i < foundKeyLength)
                        {
                            if (char.IsDigit(tmpKey.Substring(i, 1), 0))
                            {
                                occupiedKey += tmpKey.Substring(i, 1);
                            }
                            i++;
                        }
                        // When the digits are all '9' for the mask length, no higher number exists
                        // and the key stays unchanged.
                        if (new string('9', mask.Mask.Length) != occupiedKey)
                        {
                            if (mask.Mask == new string('@', mask.Mask.Length) |
                                mask.Mask == new string('~', mask.Mask.Length))
                            {
                                // For variable-length masks the number just grows: "99" becomes
                                // "100".
                                var numTmp = Convert.ToDouble(occupiedKey) + 1.0;
                                occupiedKey = numTmp.ToString(CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                // Fixed masks keep their width by left-padding with zeros: "0041"
                                // becomes "0042".
                                occupiedKey =
                                    StringExtensions.Right(
                                        (new string('0', occupiedKey.Length) +
                                         string.Format("{0}", Convert.ToDouble(occupiedKey) + 1.0)),
                                        occupiedKey.Length);
                            }
                            occupiedKey = returnKey + occupiedKey;
                            // The mask must accept the new key; its success flag becomes the
                            // result checked below.
                            occupiedKey = mask.Format(occupiedKey, false, out result);
                        }
                    }
                    else
                    {
                        occupiedKey = "0";
                    }
                }
                else
                {
                    int keyLength;
                    // When the input is only the preset, a "0" is appended so the mask gives the
                    // length of a complete key.
                    if (mask.GetPresetLength(inputExpression) == inputExpression.Length)
                    {
                        var notApplicable = false;
                        keyLength = mask.Format(inputExpression + "0", false, out notApplicable).Length;
                    }
                    else
                    {
                        var notApplicable = false;
                        keyLength = mask.Format(inputExpression, false, out notApplicable).Length;
                    }
                    // With no existing key, the first candidate is the prefix filled with zeros to
                    // the full formatted length.
                    occupiedKey = StringExtensions.Left(returnKey + new string('0', keyLength), keyLength);
                    var strTmp = "";
                    if (FormatKey(mask, occupiedKey, false, ref strTmp))
                    {
                        result = true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            // The candidate has to begin with the requested prefix, so a counter that spills into
            // the prefix is rejected.
            if (!string.IsNullOrEmpty(occupiedKey) && result & StringExtensions.Left(occupiedKey, returnKey.Length) == returnKey)
            {
                // A final lookup for the exact key in the current Mandant guards against a key the
                // ordered query did not return; an empty lookup result means the key is free.
                if (mandant.MainDevice.Lookup.GetString(keyName, tableName,
                        "Mandant=" + mandant.Id + " AND " + keyName + " BETWEEN " + SqlStrings.ToSqlString(occupiedKey) +
                        " AND " + SqlStrings.ToSqlString(occupiedKey), "") == "")
                {
                    returnKey = occupiedKey;
                    return true;
                }
                return false;
            }
            return false;
        }

        #endregion

        //---------------------------------------------------------------------

        #region FormatKey

        //---------------------------------------------------------------------

        /// <summary>
        /// Formats the passed input string as a key.
        /// </summary>
        private static bool FormatKey(InputMask inputMask, string inputExpression, bool isPartial, ref string returnKey)
        {
            var addionalInfo = false;
            // The boolean output of Format decides success; returnKey receives the formatted text
            // even when that output is false.
            returnKey = inputMask.Format(StringHelper.TrimChar(inputExpression, "*"), isPartial, out addionalInfo);
            if (addionalInfo)
            {
                return true;
            }

            return false;
        }

        #endregion

        //---------------------------------------------------------------------
    }
}
