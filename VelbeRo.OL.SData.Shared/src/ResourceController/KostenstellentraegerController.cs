/*
 * Builds the column list, value list and where clause of an insert for KHKKostenstellen from
 * posted data, plus the parameter values that fill their @ placeholders. BuildQuery first adds the
 * Mandant and Tan columns when the table info supports them. It then fills defaults through
 * ValidateFixMandatoryFields, gets the KstStelle key from ResolveNewKey, and turns each matching,
 * postable, non-unique-key field into a named parameter. Values from propertyResourceKeys replace
 * container values, and each one used is removed from the caller's dictionary. Any keys left over
 * are added in a second pass before both lists are closed and returned in a
 * ResourceControllerResult.
 */
namespace VelbeRo.OL.SData.Shared.ResourceController
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Sagede.Core.Data;
    using Sagede.OfficeLine.Data;
    using Sagede.OfficeLine.Data.Entities.Main;
    using Sagede.OfficeLine.Engine;
    using Sagede.OfficeLine.Shared;
    using Sagede.Shared.SData.Schema;

    public class KostenstellentraegerController
    {
        /// <summary>
        /// Supplies the id written to the Mandant column, the Tan values, the target schema and the
        /// input masks used for key checks.
        /// </summary>
        private readonly Mandant _mandant;
        /// <summary>
        /// Both table info lookups and the free-key search use this one table name.
        /// </summary>
        private const string Table = "KHKKostenstellen";

        public KostenstellentraegerController(Mandant mandant)
        {
            _mandant = mandant;
        }

        /// <summary>
        /// Create insert and update sql statements.
        /// </summary>
        public ResourceControllerResult BuildQuery(DataContainer data, ResourceDefinition resource)
        {
            // Passing null means only values from the data container are used.
            return this.BuildQuery(data, resource, null);
        }

        /// <summary>
        /// Create insert/update sql statements.
        /// </summary>
        public ResourceControllerResult BuildQuery(DataContainer data, ResourceDefinition resource, Dictionary<string, string> propertyResourceKeys)
        {
            // The three builders grow in step: sbInsertFields as "(col, col", sbInsertFieldValues
            // as " Values(value, @col" and sbWhere as "col=value and col=value ", with each
            // condition ending in a space.
            var sbWhere = new StringBuilder();
            var sbInsertFields = new StringBuilder();
            var sbInsertFieldValues = new StringBuilder();
            var updateFieldsValues = new List<ParameterFieldValueTypeItem>();
            // A null dictionary and an empty one are both treated as having no replacement values.
            var hasPropertyResourceKeys = propertyResourceKeys != null && propertyResourceKeys.Any();
            // Makes sure only the first auto-increment column gets a NewAutoID condition; the flag
            // is also returned to the caller.
            var newAutoIncrementColumnAdded = false;

            try
            {
                // tableInfo decides whether Mandant and Tan columns exist, while tableColumns from
                // the target schema is used to match field names and read data types and max
                // lengths.
                var tableInfo = MainEntityTableInfo.Instance.GetTableInfo(Table); // main mandant or topic table
                var targetTableInfo = _mandant.MainDevice.SchemaInfoProvider.GetTableInfo(Table); // target mandant main or topic table
                var tableColumns = targetTableInfo.Columns.ToList(); // target table columns
                if (tableInfo.SupportsMandantColumn)
                {
                    // Mandant is the first column that can be added, so it opens both lists; with
                    // mandant id 5 the builders hold "(Mandant", " Values( 5" and "Mandant=5 ".
                    if (sbInsertFields.Length == 0)
                    {
                        sbInsertFields.Append("(");
                    }
                    sbInsertFields.Append("Mandant");

                    if (sbInsertFieldValues.Length == 0)
                    {
                        sbInsertFieldValues.Append(" Values(");
                    }
                    sbInsertFieldValues.AppendFormat(" {0}", _mandant.Id);

                    sbWhere.AppendFormat(
                        "Mandant={0} ",
                        _mandant.Id);
                }

                if (tableInfo.SupportsTanColumn && tableInfo.TanColumn != null)
                {
                    // Opens the list if nothing came before, otherwise adds a separator; the
                    // KstStelle step below follows the same pattern.
                    sbInsertFields.Append(sbInsertFields.Length == 0 ? "(" : ", ");
                    sbInsertFieldValues.Append(sbInsertFieldValues.Length == 0 ? " Values(" : ", ");

                    sbInsertFields.AppendFormat("{0}", tableInfo.TanColumn.Name);

                    var tanValue = _mandant.GetTan(tableInfo.Name);

                    // The same literal is used in the values list and the where clause; a Tan of 7
                    // becomes '7' for a string column and 7 otherwise.
                    var dbValue = tableInfo.TanColumn.DataType == typeof(string)
                                      ? "'" + tanValue + "'"
                                      : tanValue.ToString();
                    sbInsertFieldValues.AppendFormat("{0}", dbValue);

                    // "and " is added only when an earlier condition exists.
                    if (sbWhere.Length > 0)
                    {
                        sbWhere.Append("and ");
                    }

                    sbWhere.AppendFormat(
                        "{0}={1} ",
                        tableInfo.TanColumn.Name,
                        dbValue);
                }

                // --------------------------
                // handle mandatory fields and resolve the new key
                data = this.ValidateFixMandatoryFields(data);

                // data now refers to the container returned with defaults filled in, so a
                // defaulted Aktiv and Verdichtung also take part in the field loop below.
                var newKey = this.ResolveNewKey(data);
                // An empty key means the free-key evaluation failed; the insert cannot go ahead
                // without a key, so this is logged and thrown.
                if (string.IsNullOrWhiteSpace(newKey))
                {
                    InternalLogger.DevInternalLogger.LogError("Kostenstelle/Kostenträger Key konnte nicht validiert/generiert werden!");
                    throw new InvalidOperationException("Kostenstelle/Kostenträger Key konnte nicht validiert/generiert werden!");
                }

                sbInsertFields.Append(sbInsertFields.Length == 0 ? "(" : ", ");
                sbInsertFieldValues.Append(sbInsertFieldValues.Length == 0 ? " Values(" : ", ");

                // KstStelle is always inserted as a parameter holding the resolved key.
                sbInsertFields.Append("KstStelle");
                sbInsertFieldValues.Append("@KstStelle");
                updateFieldsValues.Add(new ParameterFieldValueTypeItem { ParameterName = "KstStelle", Value = newKey, ValueType = typeof(string) });

                if (sbWhere.Length > 0)
                {
                    sbWhere.Append("and ");
                }
                // Single quotes are doubled inside the literal, so a key O'1 is written as
                // KstStelle='O''1'.
                sbWhere.AppendFormat(
                    "{0}='{1}' ",
                    "KstStelle",
                    newKey.Replace("'", "''"));
                // --------------------------

                foreach (var fieldname in data.FieldNames)
                {
                    // Names must match exactly and case-sensitively, and container fields with no
                    // column in the target table are skipped.
                    var column = tableColumns.FirstOrDefault(c => c.Name.Equals(fieldname));
                    if (column == null)
                    {
                        continue;
                    }

                    // This check comes before the CanPost test, so an auto-increment field adds
                    // its condition even when it is not posted; no value for NewAutoID is added to
                    // updateFieldsValues here.
                    if (column.IsAutoIncrement && !newAutoIncrementColumnAdded)
                    {
                        newAutoIncrementColumnAdded = true;

                        if (sbWhere.Length > 0)
                        {
                            sbWhere.Append("and ");
                        }
                        sbWhere.AppendFormat(
                            "{0}=@{1} ",
                            column.Name,
                            "NewAutoID");
                    }

                    // Non-postable and unique-key properties get neither a column, a placeholder
                    // nor a parameter.
                    if (!resource.Properties[fieldname].CanPost)
                    {
                        continue;
                    }
                    if (resource.Properties[fieldname].IsUniqueKey)
                    {
                        continue;
                    }

                    var hasPropertyResourceKey = false;
                    // True only when the caller's dictionary has a replacement for this field.
                    hasPropertyResourceKey = hasPropertyResourceKeys && propertyResourceKeys.ContainsKey(fieldname);

                    if (resource.Properties[fieldname].Type == BasicType.BasicStringType)
                    {
                        // The column's MaxLength is set to the length of a Guid string, 36
                        // characters, so the length check below covers Guid values.
                        if (column.DataType == typeof(Guid))
                        {
                            column.MaxLength = Guid.NewGuid().ToString().Length;
                        }

                        string value;
                        if (hasPropertyResourceKeys && hasPropertyResourceKey && propertyResourceKeys.TryGetValue(fieldname, out value))
                        {
                            // With MaxLength 20, a 25-character value throws before any parameter
                            // is added.
                            if (value.Length > column.MaxLength)
                            {
                                throw new Exception(string.Format("The content of '{0}' is too long. Maxlength={1}", fieldname, column.MaxLength));
                            }
                            updateFieldsValues.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = value, ValueType = typeof(string) });
                        }
                        else 
                        {
                            // A null value skips the length check and is passed on as null.
                            if (data[fieldname] != null && data[fieldname].ToString().Length > column.MaxLength)
                            {
                                throw new Exception(string.Format("The content of '{0}' is too long. Maxlength={1}", fieldname, column.MaxLength));
                            }
                            updateFieldsValues.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname], ValueType = typeof(string) });
                        }
                    }
                    else if (resource.Properties[fieldname].Type == BasicType.BasicDateTimeType)
                    {
                        string value;
                        if (hasPropertyResourceKeys && hasPropertyResourceKey && propertyResourceKeys.TryGetValue(fieldname, out value))
                        {
                            updateFieldsValues.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = value, ValueType = typeof(DateTime) });
                        }
                        else
                        {
                            updateFieldsValues.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname], ValueType = typeof(DateTime) });
                        }
                    }
                    else if (resource.Properties[fieldname].Type == BasicType.BasicBooleanType)
                    {
                        string value;
                        if (hasPropertyResourceKeys && hasPropertyResourceKey && propertyResourceKeys.TryGetValue(fieldname, out value))
                        {
                            // Booleans are stored as a short, -1 for true and 0 for false;
                            // Convert.ToBoolean accepts text such as "true" or "False".
                            updateFieldsValues.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = Convert.ToBoolean(value) ? -1 : 0, ValueType = typeof(short) });
                        }
                        else
                        {
                            // A null container value stays null, and any other value is converted
                            // to -1 or 0.
                            updateFieldsValues.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname] == null ? data[fieldname] : Convert.ToBoolean(data[fieldname]) ? -1 : 0, ValueType = typeof(short) });
                        }
                    }
                    else if (column.DataType == typeof(byte) && resource.Properties[fieldname].Type == BasicType.BasicInt32Type)
                    {
                        string value;
                        if (hasPropertyResourceKeys && hasPropertyResourceKey && propertyResourceKeys.TryGetValue(fieldname, out value))
                        {
                            updateFieldsValues.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = value, ValueType = column.DataType });
                        }
                        else
                        {
                            updateFieldsValues.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname], ValueType = column.DataType });
                        }
                    }
                    else
                    {
                        // Any other type uses the system type of the resource property.
                        string value;
                        if (hasPropertyResourceKeys && hasPropertyResourceKey && propertyResourceKeys.TryGetValue(fieldname, out value))
                        {
                            updateFieldsValues.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = value, ValueType = ((BasicType)resource.Properties[fieldname].Type).SystemType });
                        }
                        else
                        {
                            updateFieldsValues.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname], ValueType = ((BasicType)resource.Properties[fieldname].Type).SystemType });
                        }
                    }

                    // By now both builders already hold KstStelle, so a separator is added here.
                    if (sbInsertFields.Length > 0) 
                    {
                        sbInsertFields.Append(", ");
                    }

                    if (sbInsertFieldValues.Length > 0)
                    {
                        sbInsertFieldValues.Append(", ");
                    }

                    sbInsertFields.AppendFormat(
                        "{0}",
                        column.Name);

                    // The placeholder is named after the column, which matched the field name
                    // exactly, so it matches the ParameterName added above.
                    sbInsertFieldValues.AppendFormat(
                        "@{0}",
                        column.Name);

                    if (hasPropertyResourceKeys && hasPropertyResourceKey)
                    {
                        // Removing the used key leaves only keys with no container field for the
                        // second pass.
                        propertyResourceKeys.Remove(fieldname);
                    }
                }

                // This pass adds replacement values for columns the container did not include,
                // with the same column matching, CanPost and unique-key filters.
                if (hasPropertyResourceKeys)
                {
                    foreach (var field in propertyResourceKeys)
                    {
                        var column = tableColumns.FirstOrDefault(c => c.Name.Equals(field.Key));
                        if (column == null)
                        {
                            continue; // React on unknown property name
                        }
                        if (!resource.Properties[field.Key].CanPost)
                        {
                            continue;
                        }
                        if (resource.Properties[field.Key].IsUniqueKey)
                        {
                            continue;
                        }

                        object value = null;
                        Type valueType;
                        if (resource.Properties[field.Key].Type == BasicType.BasicStringType)
                        {
                            if (column.DataType == typeof(Guid))
                            {
                                column.MaxLength = Guid.NewGuid().ToString().Length;
                            }

                            // A string that is too long throws here, as in the first pass.
                            if (field.Value.Length > column.MaxLength)
                            {
                                throw new Exception(string.Format("The content of '{0}' is too long. Maxlength={1}", field.Key, column.MaxLength));
                            }

                            value = field.Value;
                            valueType = typeof(string);
                        }
                        else if (resource.Properties[field.Key].Type == BasicType.BasicDateTimeType)
                        {
                            // The text is parsed with the current culture, and text that cannot be
                            // parsed throws a FormatException.
                            value = DateTime.Parse(field.Value);
                            valueType = typeof(DateTime);
                        }
                        else if (resource.Properties[field.Key].Type == BasicType.BasicBooleanType)
                        {
                            value = Convert.ToBoolean(field.Value) ? -1 : 0;
                            valueType = typeof(short);
                        }
                        else if (column.DataType == typeof(byte) && resource.Properties[field.Key].Type == BasicType.BasicInt32Type)
                        {
                            // Values outside 0 to 255 make Convert.ToByte throw an
                            // OverflowException.
                            value = Convert.ToByte(field.Value);
                            valueType = column.DataType;
                        }
                        else
                        {
                            value = field.Value;
                            valueType = ((BasicType)resource.Properties[field.Key].Type).SystemType;
                        }

                        updateFieldsValues.Add(new ParameterFieldValueTypeItem { ParameterName = field.Key, Value = value, ValueType = valueType });

                        if (sbInsertFields.Length > 0)
                        {
                            sbInsertFields.Append(", ");
                        }
                        if (sbInsertFieldValues.Length > 0)
                        {
                            sbInsertFieldValues.Append(", ");
                        }
                        sbInsertFields.AppendFormat(
                            "{0}",
                            column.Name);
                        sbInsertFieldValues.AppendFormat(
                            "@{0}", 
                            column.Name);
                    }
                }

                // For mandant 5 with Bezeichnung posted, the result can be "(Mandant, KstStelle,
                // Bezeichnung)" and " Values( 5, @KstStelle, @Bezeichnung)".
                sbInsertFields.Append(")");
                sbInsertFieldValues.Append(")");

                return new ResourceControllerResult(sbWhere.ToString(), sbInsertFields.ToString(), sbInsertFieldValues.ToString(), newAutoIncrementColumnAdded, updateFieldsValues);
            }
            catch (KeyNotFoundException)
            {
                // The exception is rethrown with its original stack trace.
                throw;
            }
        }

        #region key resolution and validation
        /// <summary>
        /// Checks the posted KstStelle against the input mask chosen by KstPreset, then asks
        /// FreeClassNumber for the next free key within this mandant and preset. It returns that
        /// key, or an empty string when the search fails, and BuildQuery turns an empty result into
        /// an error.
        /// </summary>
        private string ResolveNewKey(IDataContainer data)
        {
            int property;
            // A missing or null KstStelle becomes an empty number, which lets the free-key search
            // choose one.
            var nr = data.ContainsField("KstStelle") && data["KstStelle"] != null ? data["KstStelle"].ToString() : string.Empty;

            if (!data.ContainsField("KstPreset"))
            {
                // The KstPreset field must exist; only 'T' and 'R' pass the checks below.
                throw new ArgumentException("Pflichttfeld nicht vorhanden.", "KstPreset");
            }
            // A KstPreset that is present but null reaches the empty check below.
            var key = data["KstPreset"]?.ToString();

            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException("Das Pflichttfeld darf nicht leer oder NULL sein. 'T' für Kostenstelle und 'R' für Kostenträger", "KstPreset");
            }

            // Masks 104 and 105 are paired with 'T' and 'R' below; their Presets string is the
            // required prefix for a posted number.
            var cost = _mandant.GetInputMask(104);
            var carrier = _mandant.GetInputMask(105);

            // Limits the free-key search to rows of this mandant that have the same KstPreset.
            var where = string.Format("KHKKostenstellen.Mandant={0} And KstPreset='{1}'", _mandant.Id, key);
            var result = string.Empty;

            if (string.IsNullOrEmpty(nr))
            {
                nr = string.Empty;
            }

            if (key.Equals("T"))
            {
                property = 104;
                // Allows an empty number, "*" or one starting with the mask's Presets compared
                // ordinally; with Presets "K", "K42" passes and "X42" throws.
                if (!string.IsNullOrWhiteSpace(nr) && !nr.StartsWith(cost.Presets, StringComparison.Ordinal) && !nr.Equals("*"))
                {
                    throw new ArgumentException(string.Format("Nur leere Nummern, Nummern mit '*' oder Nummern mit einem Preset von '{0}' sind erlaubt. Erhalten: '{1}'", cost.Presets, nr), "KstStelle");
                }
            }
            else if (key.Equals("R"))
            {
                property = 105;
                if (!string.IsNullOrWhiteSpace(nr) && !nr.StartsWith(carrier.Presets, StringComparison.Ordinal) && !nr.Equals("*"))
                {
                    throw new ArgumentException(string.Format("Nur leere Nummern, Nummern mit '*' oder Nummern mit einem Preset von '{0}' sind erlaubt. Erhalten: '{1}'", carrier.Presets, nr), "KstStelle");
                }
            }
            else
            {
                throw new ArgumentException(string.Format("Nur 'T' für Kostenstelle und 'R' für Kostenträger sind als 'KstPreset' erlaubt. Erhalten: '{0}'", key), "KstPreset");
            }

            // property passes the same mask number that was used for the prefix check, and result
            // receives the evaluated key.
            if (OfficeLine.FreeClassNumber.EvaluateNextFreeKey(_mandant, nr, "KstStelle", Table, where, property, ref result))
            {
                if (result.Length > 0 && Math.Abs(Convert.ToDouble(result.Substring((property == 104 ? cost : carrier).Presets.Length))) < double.Epsilon)
                {
                    result = result.Substring(0, result.Length - 1) + "1";
                }
            }
            else
            {
                result = string.Empty;
            }

            return result;
        }

        /// <summary>
        /// Works on the clone returned by data.Clone(). It sets Aktiv to true and Verdichtung to
        /// (short)0 only when those fields are absent, so fields that are present keep their
        /// values, even null. It throws when the Bezeichnung field is missing, but only its
        /// presence is checked, not its value.
        /// </summary>
        private DataContainer ValidateFixMandatoryFields(DataContainer data)
        {
            var result = data.Clone();

            if (!result.ContainsField("Aktiv"))
            {
                result["Aktiv"] = true;
            }

            if (!result.ContainsField("Verdichtung"))
            {
                result["Verdichtung"] = (short)0;
            }

            if (!result.ContainsField("Bezeichnung"))
            {
                throw new ArgumentException("Bezeichnung darf nicht leer sein", "Bezeichnung");
            }

            return result;
        }
        #endregion
    }
}
