/*
 * Builds the column part, the Values part and a matching WHERE condition of an insert into the
 * KHKKontokorrent table from one posted data container. BuildQuery fills three string builders in
 * a fixed order: the client column, the TAN column, a newly generated Kto key, each posted field
 * that is a real table column, and finally the leftover values from propertyResourceKeys. Posted
 * fields become named parameters in a list, while the leftover values are written into the text as
 * literals. ResolveNewKey supplies the Kto key from the next free number of an input mask chosen
 * by account type. The caller receives all pieces in a ResourceControllerResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VelbeRo.OL.SData.SageCRMIntegration.Helper;
using VelbeRo.OL.SData.SageCRMIntegration.Helper.OfficeLine;
using Sagede.Core.Data;
using Sagede.OfficeLine.Data.Entities.Main;
using Sagede.OfficeLine.Data.Schema;
using Sagede.OfficeLine.Engine;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMIntegration.ResourceController
{
    public class KontokorrentController
    {
        /// <summary>
        /// Supplies the client Id for the Mandant column and for the conditions, the TAN, the input
        /// masks and the schema provider.
        /// </summary>
        private readonly Mandant _mandant;

        public KontokorrentController(Mandant mandant)
        {
            _mandant = mandant;
        }

        /// <summary>
        /// Passes null for the resource keys, so appendUniqueCondition is false and only the posted
        /// data fields are written.
        /// </summary>
        public ResourceControllerResult BuildQuery(DataContainer data, ResourceDefinition resource)
        {
            return BuildQuery(data, resource, null);
        }

        /// <summary>
        /// propertyResourceKeys is changed in place: each key that also arrives as a posted field
        /// is removed after use, so afterwards the dictionary holds only the leftovers. The method
        /// throws if no key can be generated, if a string value is longer than its column, or if a
        /// table lookup fails.
        /// </summary>
        public ResourceControllerResult BuildQuery(DataContainer data, ResourceDefinition resource, Dictionary<string, string> propertyResourceKeys)
        {
            var queryMessage = new StringBuilder();

            var queryWhere = new StringBuilder();
            var queryFieldPart = new StringBuilder();
            var queryFieldPartValues = new StringBuilder();
            var parameterValues = new List<ParameterFieldValueTypeItem>();

            // True only for a non-null, non-empty dictionary; every later read of
            // propertyResourceKeys is guarded by it.
            bool appendUniqueCondition = propertyResourceKeys != null && propertyResourceKeys.Any();
            // Set on the first auto-increment column that is met; any later identity column adds
            // no further condition.
            bool isOwningIdentityColumn = false;

            try
            {
                ITableInfo tableInfoSchema = null;
                ITableInfo tableInfoEntity = null;
                try
                {
                    // The entity metadata supplies the Mandant and TAN flags, and the schema
                    // metadata supplies the real columns with their types and lengths; both are
                    // looked up by the same table name.
                    tableInfoEntity = MainEntityTableInfo.Instance.GetTableInfo("KHKKontokorrent");
                    tableInfoSchema = _mandant.MainDevice.SchemaInfoProvider.GetTableInfo("KHKKontokorrent");
                }
                catch (KeyNotFoundException)
                {
                    throw;
                }

                // Materialized once because it is searched for every posted field and every
                // leftover key.
                var columns = tableInfoSchema.Columns.ToList();

                // This block runs first, so both builders are still empty and get their opening
                // "(" and " Values(" here; the client id is written unquoted.
                if (tableInfoEntity.SupportsMandantColumn)
                {
                    if (queryFieldPart.Length == 0)
                        queryFieldPart.Append("(");

                    queryFieldPart.Append("Mandant");

                    if (queryFieldPartValues.Length == 0)
                        queryFieldPartValues.Append(" Values(");

                    queryFieldPartValues.AppendFormat(" {0}", _mandant.Id);
                    queryWhere.AppendFormat("Mandant={0} ", _mandant.Id);
                }

                // The separator depends on the current length: ", " follows the Mandant column if
                // one was written, otherwise this column opens both lists.
                if (tableInfoEntity.SupportsTanColumn && tableInfoEntity.TanColumn != null)
                {
                    queryFieldPart.Append(queryFieldPart.Length == 0 ? "(" : ", ");
                    queryFieldPartValues.Append(queryFieldPartValues.Length == 0 ? " Values(" : ", ");

                    queryFieldPart.AppendFormat("{0}", tableInfoEntity.TanColumn.Name);

                    var tanValue = _mandant.GetTan(tableInfoEntity.Name);
                    // A string TAN column gets the value in single quotes, any other type gets its
                    // plain text. For example, TAN 7 becomes '7' for a string column and 7
                    // otherwise, and the same text goes into the condition.
                    var tanValueConverted = (tableInfoEntity.TanColumn.DataType == typeof(string)) ? (string.Format("'{0}'", tanValue)) : tanValue.ToString();
                    queryFieldPartValues.AppendFormat("{0}", tanValueConverted);

                    if (queryWhere.Length > 0)
                        queryWhere.Append("and ");

                    queryWhere.AppendFormat("{0}={1} ", tableInfoEntity.TanColumn.Name, tanValueConverted);
                }

                //KEIN freier Nummernkreis und ZuweisungsNummer verfügbar?
                string telnrBdl = ResolveNewKey(data);
                // A null or blank key stops the build before anything is returned; the KtoArt
                // value is logged and is part of the exception message.
                if (string.IsNullOrWhiteSpace(telnrBdl))
                {
                    DevInternalLogger.LogError(String.Format("Neue Kto - Nummer für {0} konnte nicht generiert werden", data["KtoArt"]));
                    throw new InvalidOperationException(String.Format("Neue Kto - Nummer für {0} konnte nicht generiert werden", data["KtoArt"]));
                }
                    
                //primary key Kto
                queryFieldPart.Append(queryFieldPart.Length == 0 ? "(" : ", ");
                // Kto always enters both lists and the condition, whatever the posted data holds.
                queryFieldPartValues.Append(queryFieldPartValues.Length == 0 ? " Values(" : ", ");

                queryFieldPart.Append("Kto");
                // The key is quoted in both places; for example, key D10005 yields the value
                // 'D10005' and the condition Kto='D10005'.
                queryFieldPartValues.AppendFormat("'{0}'", telnrBdl);

                if (queryWhere.Length > 0)
                    queryWhere.Append("and ");

                queryWhere.AppendFormat("{0}='{1}' ", "Kto", telnrBdl);

                // not every field of resource-definition is a column of table
                // if column not present in db-schema then it should not be added
                foreach (var fieldname in data.FieldNames)
                {
                    // The name match uses exact, case-sensitive string equality; a field without a
                    // matching column is skipped entirely.
                    var columnInfo = columns.FirstOrDefault(c => c.Name.Equals(fieldname));
                    if (columnInfo != null)
                    {
                        // An identity column adds a comparison with the @NewAutoID parameter to
                        // the condition, whether or not the field itself is posted below.
                        if (columnInfo.IsAutoIncrement && isOwningIdentityColumn == false)
                        {
                            isOwningIdentityColumn = true;
                            if (queryWhere.Length > 0)
                                queryWhere.Append("and ");

                            queryWhere.AppendFormat("{0}=@{1} ", columnInfo.Name, "NewAutoID");
                        }

                        // Only postable properties that are not unique keys enter the insert; each
                        // one adds one column and one @-parameter named after the field.
                        if (resource.Properties[fieldname].CanPost && !resource.Properties[fieldname].IsUniqueKey)
                        {
                            var fieldResourceKeyFlag = false;

                            //doppelt vorhandenen Wert aus propertyResourceKeys entfernen falls Wert im Post mitgeschickt wurde
                            fieldResourceKeyFlag = (propertyResourceKeys != null && propertyResourceKeys.ContainsKey(fieldname));

                            string requestParameterData;

                            // In every type branch, a value listed in propertyResourceKeys takes
                            // precedence over the posted value for the same field.
                            if (resource.Properties[fieldname].Type == BasicType.BasicStringType)
                            {

                                if (columnInfo.DataType == typeof(Guid))
                                {
                                    // Overwrite - in field columninfo.Maxlenght is 36
                                    // Reason: on first Queryows before Post UUID-field is empty
                                    columnInfo.MaxLength = Guid.NewGuid().ToString().Length;
                                }

                                if (appendUniqueCondition && fieldResourceKeyFlag && propertyResourceKeys.TryGetValue(fieldname, out requestParameterData))
                                {
                                    // The length is compared with the column's MaxLength; for
                                    // example, a 12-character value for a column of length 10
                                    // throws.
                                    if (requestParameterData.Length > columnInfo.MaxLength)
                                        throw new Exception(string.Format("The content of '{0}' is too long. Maxlength={1}", fieldname, columnInfo.MaxLength));

                                    parameterValues.Add(new ParameterFieldValueTypeItem() { ParameterName = fieldname, Value = requestParameterData, ValueType = typeof(string) });
                                }
                                else
                                {
                                    // A null posted value skips the length check and is stored as
                                    // a null parameter value.
                                    if ((data[fieldname] != null) && data[fieldname].ToString().Length > columnInfo.MaxLength)
                                        throw new Exception(string.Format("The content of '{0}' is too long. Maxlength={1}", fieldname, columnInfo.MaxLength));

                                    parameterValues.Add(new ParameterFieldValueTypeItem() { ParameterName = fieldname, Value = data[fieldname], ValueType = typeof(string) });
                                }
                            }
                            else if (resource.Properties[fieldname].Type == BasicType.BasicDateTimeType)
                            {
                                if (appendUniqueCondition && fieldResourceKeyFlag && propertyResourceKeys.TryGetValue(fieldname, out requestParameterData))
                                {
                                    parameterValues.Add(new ParameterFieldValueTypeItem() { ParameterName = fieldname, Value = requestParameterData, ValueType = typeof(System.DateTime) });
                                }
                                else
                                {
                                    parameterValues.Add(new ParameterFieldValueTypeItem() { ParameterName = fieldname, Value = data[fieldname], ValueType = typeof(System.DateTime) });
                                }
                            }
                            else if (resource.Properties[fieldname].Type == BasicType.BasicBooleanType)
                            {
                                if (appendUniqueCondition && fieldResourceKeyFlag && propertyResourceKeys.TryGetValue(fieldname, out requestParameterData))
                                {
                                    // Booleans are stored as Int16, with true as -1 and false as
                                    // 0; for example, "true" becomes -1.
                                    parameterValues.Add(new ParameterFieldValueTypeItem() { ParameterName = fieldname, Value = (Convert.ToBoolean(requestParameterData)) ? -1 : 0, ValueType = typeof(Int16) });
                                }
                                else
                                {
                                    // A null posted boolean stays null instead of being converted
                                    // to 0.
                                    parameterValues.Add(new ParameterFieldValueTypeItem() { ParameterName = fieldname, Value = (data[fieldname] == null) ? data[fieldname] : ((Convert.ToBoolean(data[fieldname])) ? -1 : 0), ValueType = typeof(Int16) });
                                }
                            }
                            else if (columnInfo.DataType == typeof(byte) && resource.Properties[fieldname].Type == BasicType.BasicInt32Type)
                            {
                                if (appendUniqueCondition && fieldResourceKeyFlag && propertyResourceKeys.TryGetValue(fieldname, out requestParameterData))
                                {
                                    parameterValues.Add(new ParameterFieldValueTypeItem() { ParameterName = fieldname, Value = requestParameterData, ValueType = columnInfo.DataType });
                                }
                                else
                                {
                                    parameterValues.Add(new ParameterFieldValueTypeItem() { ParameterName = fieldname, Value = data[fieldname], ValueType = columnInfo.DataType });
                                }
                            }
                            else
                            {
                                // All other types use the system type mapped from the property's
                                // BasicType.
                                if (appendUniqueCondition && fieldResourceKeyFlag && propertyResourceKeys.TryGetValue(fieldname, out requestParameterData))
                                {
                                    parameterValues.Add(new ParameterFieldValueTypeItem() { ParameterName = fieldname, Value = requestParameterData, ValueType = ((BasicType)resource.Properties[fieldname].Type).SystemType });
                                }
                                else
                                {
                                    parameterValues.Add(new ParameterFieldValueTypeItem() { ParameterName = fieldname, Value = data[fieldname], ValueType = ((BasicType)resource.Properties[fieldname].Type).SystemType });
                                }
                            }

                            // Kto has already been written, so both lists are non-empty here and a
                            // ", " always precedes the new column.
                            if (queryFieldPart.Length > 0)
                                queryFieldPart.Append(", ");

                            if (queryFieldPartValues.Length > 0)
                                queryFieldPartValues.Append(", ");

                            queryFieldPart.AppendFormat("{0}", columnInfo.Name);
                            // The placeholder uses the column name, which equals the parameter
                            // name because the match above is exact.
                            queryFieldPartValues.AppendFormat("@{0}", columnInfo.Name);

                            //remove used fieldresource from JSON-Request
                            if (appendUniqueCondition && fieldResourceKeyFlag)
                            {
                                // Removing the key stops the leftover loop below from writing the
                                // same column a second time.
                                propertyResourceKeys.Remove(fieldname);
                            }
                        }
                    }
                }

                //restliche im Schema erfassten Felder nachbehandeln!!
                if (appendUniqueCondition)
                {
                    // The keys left here were not sent as posted fields. They are written as
                    // literals into the Values part, not as parameters, so no entry is added to
                    // parameterValues.
                    foreach (var field in propertyResourceKeys)
                    {
                        var columnInfo = columns.FirstOrDefault(c => c.Name.Equals(field.Key));
                        // Leftover keys pass the same column and postability filter as posted
                        // fields.
                        if ((columnInfo != null) && (resource.Properties[field.Key].CanPost && !resource.Properties[field.Key].IsUniqueKey))
                        {
                            object columnValue = null;
                            if (resource.Properties[field.Key].Type == BasicType.BasicStringType)
                            {
                                if (columnInfo.DataType == typeof(Guid))
                                {
                                    // Overwrite - in field columninfo.Maxlenght is 36
                                    // Reason: on first QueryRows before Post UUID-field is empty
                                    columnInfo.MaxLength = Guid.NewGuid().ToString().Length;
                                }

                                if (field.Value.Length > columnInfo.MaxLength)
                                    throw new Exception(string.Format("The content of '{0}' is too long. Maxlength={1}", field.Key, columnInfo.MaxLength));

                                // Single quotes inside the value are doubled; for example, a'b is
                                // written as 'a''b'.
                                columnValue = string.Format("'{0}'", field.Value.Replace("'", "''"));
                            }
                            else if (resource.Properties[field.Key].Type == BasicType.BasicDateTimeType)
                            {
                                // The value is parsed with the current culture and written in
                                // quotes as year-month-day, a literal T, then hours, minutes,
                                // seconds and milliseconds.
                                columnValue = string.Format("'{0:yyyy-MM-dd}T{0:HH:mm:ss.fff}'", System.DateTime.Parse(field.Value));
                            }
                            else if (resource.Properties[field.Key].Type == BasicType.BasicBooleanType)
                            {
                                // Uses the same -1 and 0 encoding as the parameter path.
                                columnValue = (Convert.ToBoolean(field.Value) == true) ? -1 : 0;
                            }
                            else if (columnInfo.DataType == typeof(byte) && resource.Properties[field.Key].Type == BasicType.BasicInt32Type)
                            {
                                // Convert.ToByte throws for values outside 0 to 255, for example
                                // "300".
                                columnValue = Convert.ToByte(field.Value);
                            }
                            else
                            {
                                // A null value stays null here and is written as NULL below.
                                columnValue = (field.Value == null) ? null : string.Format("'{0}'", field.Value.Replace("'", "''"));
                            }

                            if (queryFieldPart.Length > 0)
                                queryFieldPart.Append(", ");

                            if (queryFieldPartValues.Length > 0)
                                queryFieldPartValues.Append(", ");

                            queryFieldPart.AppendFormat("{0}", columnInfo.Name);
                            queryFieldPartValues.AppendFormat("{0}", (columnValue == null) ? "NULL" : columnValue);
                        }
                    }
                }
                // Both lists are closed only at the end; the condition keeps its trailing space
                // and gets no closing text.
                queryFieldPart.Append(")");
                queryFieldPartValues.Append(")");

                // isOwningIdentityColumn tells the caller that the condition refers to @NewAutoID.
                return new ResourceControllerResult(queryWhere.ToString(), queryFieldPart.ToString(), queryFieldPartValues.ToString(), isOwningIdentityColumn, parameterValues);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns an empty string when no free number is found, which BuildQuery treats as fatal.
        /// </summary>
        private string ResolveNewKey(DataContainer data)
        {
            int inputMaskNumber;

            // A missing Kto becomes an empty string, and a missing or empty KtoArt falls back to
            // "D".
            string queryOldKto = data.ContainsField("Kto") ? Convert.ToString(data["Kto"]) : string.Empty;
            string queryKtoType = data.ContainsField("KtoArt") ? Convert.ToString(data["KtoArt"]) : "D";
            if (string.IsNullOrEmpty(queryKtoType))
                queryKtoType = "D";

            // Limits the number search to this client's accounts of the same type, with quotes in
            // the type doubled.
            string query = string.Format("KHKKontokorrent.Mandant={0} And KHKKontokorrent.KtoArt='{1}'", _mandant.Id, queryKtoType.Replace("'", "''"));

            string newKto = string.Empty;

            if (string.IsNullOrEmpty(queryOldKto))
                queryOldKto = string.Empty;

            // Type "D" uses input mask 101 and every other type uses 102; for example, KtoArt "K"
            // uses 102.
            if (queryKtoType == "D")
                inputMaskNumber = 101;
            else
                inputMaskNumber = 102;


            // newKto is filled by reference; a false result makes this method return an empty
            // string.
            if (!FreeClassNumber.EvaluateNextFreeKey(_mandant, queryOldKto, "Kto", "KHKKontokorrent", query, inputMaskNumber, ref newKto))
                return string.Empty;

            // If everything after the mask's preset is numerically zero, the last character is
            // replaced with "1". For example, "D00000" becomes "D00001". A remainder that is not
            // numeric is left as it is.
            var presetLength = _mandant.GetInputMask(inputMaskNumber).Presets.Length;
            // A key that is not longer than the preset is returned unchanged, because the check
            // needs a remainder after the preset.
            if ((newKto.Length > presetLength) && double.TryParse(newKto.Substring(presetLength), out var numericPart) && (Math.Abs(numericPart) < double.Epsilon))
            {
                newKto = newKto.Substring(0, newKto.Length - 1) + "1";
            }
            
            return newKto;
        }

        /// <summary>
        /// Returns the result of Clone on the container without changing any field.
        /// </summary>
        private DataContainer ValidateFixMandatoryFields(DataContainer data)
        {
            var checkData = data.Clone<DataContainer>();
            return checkData;
        }

    }
}
