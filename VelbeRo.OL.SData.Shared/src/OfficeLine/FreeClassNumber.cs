/*
 * Finds the next unused key for a table column under an input mask. EvaluateNextFreeKey formats
 * the input as a key prefix and reads the highest existing key in that prefix range. It then
 * increments that key's trailing digits, or starts from zeros when no key exists. The candidate
 * goes back through returnKey only if no row already holds it. FormatKey applies the mask and
 * reports whether formatting succeeded.
 */
using System;
using System.Globalization;
using Sagede.Core.Tools;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Engine;
using Sagede.OfficeLine.Shared;
using VelbeRo.OL.SData.Shared.InternalLogger;

namespace VelbeRo.OL.SData.Shared.OfficeLine
{
    public class FreeClassNumber
    {
        /// <summary>
        /// Returns true and overwrites returnKey only when a free key was built. On a false result
        /// returnKey may still hold the formatted prefix, or the caller's value when input and
        /// presets are both empty.
        /// </summary>
        public static bool EvaluateNextFreeKey(Mandant mandant, string inputExpression, string keyName, string tableName, string tableClause, int keyFormatNumber, ref string returnKey)
        {
            string SearchKeyWhere;
            var FormatSuccess = false;
            var returnOfLook = string.Empty;

            InputMask objMask = mandant.GetInputMask(keyFormatNumber);
            // With the trailing '*' removed, an input of "*" behaves like an empty one and falls
            // back to the mask presets.
            inputExpression = inputExpression.TrimEnd('*');
            if (inputExpression == string.Empty & objMask.Presets.Length > 0)
            {
                inputExpression = Expression.Parse(objMask.Presets, 1);
            }

            if (inputExpression == string.Empty)
            {
                // With no prefix, the range is bounded above by the incoming returnKey followed by
                // 50 nines.
                SearchKeyWhere = keyName + " BETWEEN '0' AND " + (returnKey + new string('9', 50)).ToSqlString();
            }
            else
            {
                //Key im Maski-Format aufbauen
                if (!FormatKey(objMask, inputExpression, true, ref returnKey))
                    return false;

                // The string range from the prefix up to the prefix plus 50 nines selects keys
                // that begin with the prefix, e.g. prefix "P" covers "P0001" and "P9999".
                SearchKeyWhere = keyName + " BETWEEN " + returnKey.ToSqlString() + " AND " + (returnKey + new string('9', 50)).ToSqlString();
            }

            SearchKeyWhere = SearchKeyWhere.ClauseAnd(tableClause);
            string strSql = "SELECT TOP 1 " + keyName + " FROM " + tableName + " Where " + SearchKeyWhere;
            // For masks made only of '@' or only of '~', keys are ordered by length first, so "10"
            // ranks above "9".
            if (objMask.Mask == new string('@', objMask.Mask.Length) | objMask.Mask == new string('~', objMask.Mask.Length))
            {
                strSql = strSql + " ORDER BY Len(" + keyName + ") DESC, " + keyName + " DESC";
            }
            else
            {
                strSql = strSql + " ORDER BY " + keyName + " DESC";
            }

            using (IGenericReader objReader = mandant.MainDevice.GenericConnection.CreateSqlStringCommand(strSql).ExecuteReader())
            {
                if (objReader.Read())
                {
                    string HighestKeyValue = objReader.GetString(keyName);
                    // A highest key as long as the prefix has no digits to count on. FormatSuccess
                    // stays false here, so the method ends with false.
                    if (returnKey.Length == HighestKeyValue.Length)
                    {
                        returnOfLook = "0";
                    }
                    else
                    {
                        //
                        // Build Key ...
                        //
                        for (int intCount2 = HighestKeyValue.Length, intCount = returnKey.Length; intCount < intCount2; intCount++)
                        {
                            if (Char.IsDigit(HighestKeyValue.Substring(intCount, 1), 0))
                            {
                                returnOfLook = returnOfLook + HighestKeyValue.Substring(intCount, 1);
                            }
                        }

                        // Digits that equal the mask length in nines mean the range is full.
                        // Nothing is incremented and the method returns false.
                        if (new string('9', objMask.Mask.Length) != returnOfLook)
                        {
                            if (objMask.Mask == new string('@', objMask.Mask.Length) | objMask.Mask == new string('~', objMask.Mask.Length))
                            {
                                double numberValue = Convert.ToDouble(returnOfLook) + 1.0;
                                returnOfLook = numberValue.ToString(CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                // Increments and left-pads with zeros to the original digit count,
                                // so "0041" becomes "0042".
                                returnOfLook = (new string('0', returnOfLook.Length) + $"{(Convert.ToDouble(returnOfLook) + 1.0)}").Right(returnOfLook.Length);
                            }

                            returnOfLook = returnKey + returnOfLook;
                            returnOfLook = objMask.Format(returnOfLook, false, out FormatSuccess);
                        }
                    }
                }
                else
                {
                    //
                    // No key found, we start fresh ...
                    //
                    bool FormatSuccess2;
                    int intCount_Cls;
                    if (objMask.GetPresetLength(inputExpression) == inputExpression.Length)
                    {
                        FormatSuccess2 = false;
                        intCount_Cls = objMask.Format(inputExpression + "0", false, out FormatSuccess2).Length;
                    }
                    else
                    {
                        FormatSuccess2 = false;
                        intCount_Cls = objMask.Format(inputExpression, false, out FormatSuccess2).Length;
                    }

                    // Pads the prefix with zeros to the formatted length, e.g. prefix "P" and
                    // length 5 give "P0000". FormatKey then checks it against the full mask.
                    returnOfLook = (returnKey + new string('0', intCount_Cls)).Left(intCount_Cls);
                    string tmpReturn = "";
                    if (FormatKey(objMask, returnOfLook, false, ref tmpReturn) == true)
                    {
                        FormatSuccess = true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            // The candidate must have formatted successfully, still start with the prefix, and not
            // exist yet for this mandant.
            if (!string.IsNullOrEmpty(returnOfLook) && FormatSuccess && returnOfLook.Left(returnKey.Length) == returnKey)
            {
                var keyLookupWhere = $"Mandant={mandant.Id} AND {keyName} BETWEEN {returnOfLook.ToSqlString()} AND {returnOfLook.ToSqlString()}";
                if (mandant.MainDevice.Lookup.GetString(keyName, tableName, keyLookupWhere, string.Empty) == string.Empty)
                {
                    returnKey = returnOfLook;
                    return true;
                }
                return false;
            }
            return false;
        }

        private static bool FormatKey(InputMask inputMask, string inputExpression, bool isPartial, ref string returnKey)
        {
            bool blnFormatSuccess;
            // returnKey receives the formatted text even when the success flag is false.
            returnKey = inputMask.Format(inputExpression.TrimEnd('*'), isPartial, out blnFormatSuccess);
            return blnFormatSuccess;
        }

    }
}
