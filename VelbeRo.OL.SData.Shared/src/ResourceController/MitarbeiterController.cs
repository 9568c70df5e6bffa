/*
 * Validates the incoming field values for a new KHKMitarbeiter row and builds the column list,
 * values list and where clause of an insert for it. BuildQuery first adds the Mandant and Tan
 * columns from table metadata and runs both validators, which return modified clones of the data
 * container. It then resolves the employee number through ResolveNewKey and turns each posted
 * field into a column plus an @parameter entry. The where clause it builds alongside matches the
 * new row by Mandant, Tan, Nummer and, when present, the @NewAutoID auto-increment value.
 * ValidExterneNummer and ValidUserName query the table so that values already held by another
 * employee are rejected.
 */
using VelbeRo.OL.SData.Shared.InternalLogger;
using VelbeRo.OL.SData.Shared.OfficeLine;
using Sagede.Core.Data;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Data.Entities.Main;
using Sagede.OfficeLine.Data.Schema;
using Sagede.OfficeLine.Engine;
using Sagede.OfficeLine.Shared;
using Sagede.Shared.SData.Schema;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VelbeRo.OL.SData.Shared.ResourceController
{ 
    /// <summary>
    /// Holds only the Mandant passed in, so one instance can build queries and run validations
    /// repeatedly for that Mandant.
    /// </summary>
    public class MitarbeiterController
    {   
        /// <summary>
        /// Used for both schema lookups, as the key search table in ResolveNewKey and by name in
        /// the inline SQL of the uniqueness checks.
        /// </summary>
        private const string Table = "KHKMitarbeiter";
        /// <summary>
        /// Supplies the Mandant id written into every condition, the TAN value, input mask 421 and
        /// the database device used for schema and lookups.
        /// </summary>
        private readonly Mandant _mandant;
        public MitarbeiterController(Mandant mandant)
        {
            _mandant = mandant;
        }

        /// <summary>
        /// Passes a null dictionary, so every field value comes from the data container alone.
        /// </summary>
        public ResourceControllerResult BuildQuery(DataContainer data, ResourceDefinition resource)
        {
            return BuildQuery(data, resource, null);
        }

        /// <summary>
        /// Returns where, column and value fragments plus parameter items; values for ordinary
        /// fields are bound through the parameter list, while Mandant, Tan and Nummer are written
        /// inline as literals.
        /// </summary>
        public ResourceControllerResult BuildQuery(DataContainer data, ResourceDefinition resource, Dictionary<string, string> propertyResourceKeys)
        {
            var whereSb = new StringBuilder();
            var columnSb = new StringBuilder();
            var valueSb = new StringBuilder();
            var parameterFieldyValueTypes = new List<ParameterFieldValueTypeItem>();
            // True only when no dictionary or an empty one is passed.
            var useMainEntityTableInfo = propertyResourceKeys == null || !propertyResourceKeys.Any();
            bool useAutoIncrement = false;

            try
            {
                ITableInfo mainTableInfo;
                ITableInfo databaseTableInfo;

                try
                {
                    // The entity metadata says whether Mandant and Tan columns exist, while the
                    // database metadata supplies the real column types, lengths and auto-increment
                    // flags used for the field loop.
                    mainTableInfo = MainEntityTableInfo.Instance.GetTableInfo(Table);
                    databaseTableInfo = _mandant.MainDevice.SchemaInfoProvider.GetTableInfo(Table);
                }
                catch (KeyNotFoundException kex)
                {
                    throw;
                }
                
                // Materialised once so that each field lookup below searches the same list; the
                // match uses string.Equals, so field names must match column names exactly,
                // including case.
                var columns = databaseTableInfo.Columns.ToList();
                
                #region Add special columns

                // Mandant
                if (mainTableInfo.SupportsMandantColumn)
                {
                    // Mandant is the first possible column, so it opens both lists; for Mandant 5
                    // the fragments become "(Mandant", " Values( 5" and "Mandant=5 ".
                    if (columnSb.Length == 0)
                        columnSb.Append("(");
                    columnSb.Append("Mandant");

                    if (valueSb.Length == 0)
                        valueSb.Append(" Values(");
                    valueSb.AppendFormat(" {0}", _mandant.Id);

                    whereSb.AppendFormat("Mandant={0} ", _mandant.Id);
                }

                // Tan
                if (mainTableInfo.SupportsTanColumn && mainTableInfo.TanColumn != null)
                {
                    // The separator depends on whether Mandant already opened the lists, so the
                    // Tan column comes out as either "(Tan" or ", Tan".
                    columnSb.Append(columnSb.Length == 0 ? "(" : ", ");
                    valueSb.Append(valueSb.Length == 0 ? " Values(" : ", ");
                    columnSb.AppendFormat("{0}", mainTableInfo.TanColumn.Name);
                    var tan = _mandant.GetTan(mainTableInfo.Name);
                    // A string TAN column gets a quoted literal, any other type its plain ToString
                    // text; the same text goes into both the values list and the where clause, so
                    // the two agree.
                    var tanAsString = mainTableInfo.TanColumn.DataType == typeof(string) ? string.Format("'{0}'", tan) : tan.ToString();
                    valueSb.AppendFormat("{0}", tanAsString);

                    if (whereSb.Length > 0)
                        whereSb.Append("and ");
                    whereSb.AppendFormat("{0}={1} ", mainTableInfo.TanColumn.Name, tanAsString);
                }
                #endregion

                
                #region Validate 
                // Both validators work on clones, so the reassignment is what carries the
                // defaulted Aktiv and ExterneNummer values into the field loop. Passing false
                // means no own Nummer is excluded from the uniqueness checks, as fits a new row.
                data = ValidateFixMandatoryFields(data);
                data = ValidateAdditionalFields(data, false);

                #endregion 

                #region NEW KEY
                // evaluate BID
                var newKey = ResolveNewKey(data);
                // ResolveNewKey returns an empty string when no free number could be found;
                // stopping here keeps an insert from being built without a Nummer.
                if (string.IsNullOrWhiteSpace(newKey))
                {
                    DevInternalLogger.LogError("Mitarbeiter Key konnte nicht validiert/generiert werden!");
                    throw new InvalidOperationException("Mitarbeiter Key konnte nicht validiert/generiert werden!");
                }

                // Without Mandant or Tan support, Nummer opens the lists; in every other case it
                // follows them.
                if (columnSb.Length == 0)
                    columnSb.Append("(");
                else
                    columnSb.Append(", ");

                if (valueSb.Length == 0)
                    valueSb.Append(" Values(");
                else
                    valueSb.Append(", ");

                columnSb.Append("Nummer");
                // The number goes in as a quoted literal with apostrophes doubled, so O'Neil
                // becomes 'O''Neil'.
                valueSb.AppendFormat("'{0}'", newKey.Replace("'", "''"));
                if (whereSb.Length > 0)
                    whereSb.Append("and ");
                whereSb.AppendFormat("{0}='{1}' ", "Nummer", newKey.Replace("'", "''"));
                #endregion

                #region Add Field Columns

                // Only field names that match a database column are handled; any other field in
                // the container is dropped without error.
                using (IEnumerator<string> fieldNameEnumerator = data.FieldNames.GetEnumerator())
                {
                    while (fieldNameEnumerator.MoveNext())
                    {
                        var fieldname = fieldNameEnumerator.Current;
                        var column = columns.FirstOrDefault(c => c.Name.Equals(fieldname));
                        if (column != null)
                        {

                            // The first auto-increment column among the fields adds an @NewAutoID
                            // condition to the where clause and sets the flag returned in the
                            // result. This happens before the CanPost check, so the condition is
                            // added even when that column itself is then skipped.
                            if (column.IsAutoIncrement && !useAutoIncrement)
                            {
                                useAutoIncrement = true;

                                if (whereSb.Length > 0)
                                    whereSb.Append("and ");
                                whereSb.AppendFormat("{0}=@{1} ", column.Name, "NewAutoID");
                            }

                            // Fields that cannot be posted or are unique keys get no column and no
                            // parameter; the lookup by name requires the resource to define a
                            // property for every field that matched a column.
                            if (!resource.Properties[fieldname].CanPost || resource.Properties[fieldname].IsUniqueKey)
                            {
                                continue;
                            }
                            var containsPropertyResourceForCustomerKey = false;
                            containsPropertyResourceForCustomerKey = propertyResourceKeys != null && propertyResourceKeys.ContainsKey(fieldname);
                            if (resource.Properties[fieldname].Type == BasicType.BasicStringType)
                            {                             
                                // A Guid column checked as a string is compared against 36, the
                                // length of a Guid in its default text form.
                                if (column.DataType == typeof(Guid))
                                    column.MaxLength = Guid.NewGuid().ToString().Length;

                                // test whether string content length is too big
                                if (useMainEntityTableInfo && containsPropertyResourceForCustomerKey && propertyResourceKeys.TryGetValue(fieldname, out var fromHolding))
                                {
                                    if (fromHolding.Length > column.MaxLength)
                                        throw new Exception(string.Format("The content of '{0}' is too long. Maxlength={1}", fieldname, column.MaxLength));
                                    parameterFieldyValueTypes.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = fromHolding, ValueType = typeof(string) });
                                }
                                else
                                {
                                    // Null values skip the length check; with MaxLength 20, a
                                    // 21-character string throws before any SQL is built.
                                    if (data[fieldname] != null && data[fieldname].ToString().Length > column.MaxLength)
                                        throw new Exception(string.Format("The content of '{0}' is too long. Maxlength={1}", fieldname, column.MaxLength));
                                    parameterFieldyValueTypes.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname], ValueType = typeof(string) });
                                }
                            }
                            else if (resource.Properties[fieldname].Type == BasicType.BasicDateTimeType)
                            {
                                if (useMainEntityTableInfo && containsPropertyResourceForCustomerKey && propertyResourceKeys.TryGetValue(fieldname, out var fromHolding))
                                    parameterFieldyValueTypes.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = fromHolding, ValueType = typeof(DateTime) });
                                else
                                    parameterFieldyValueTypes.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname], ValueType = typeof(DateTime) });
                            }
                            else if (resource.Properties[fieldname].Type == BasicType.BasicBooleanType)
                            {
                                // Booleans become short parameters, -1 for true and 0 for false,
                                // while a null value stays null.
                                if (useMainEntityTableInfo && containsPropertyResourceForCustomerKey && propertyResourceKeys.TryGetValue(fieldname, out var fromHolding))
                                    parameterFieldyValueTypes.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = Convert.ToBoolean(fromHolding) ? -1 : 0, ValueType = typeof(short) });
                                else
                                    parameterFieldyValueTypes.Add(data[fieldname] == null
                                        ? new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname], ValueType = typeof(short) }
                                        : new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = Convert.ToBoolean(data[fieldname]) ? -1 : 0, ValueType = typeof(short) });
                            }
                            else if (column.DataType == typeof(Byte) && resource.Properties[fieldname].Type == BasicType.BasicInt32Type)
                            {
                                // An Int32 property stored in a Byte column keeps the column's
                                // Byte type for its parameter, so the value is typed for the
                                // narrower column.
                                if (useMainEntityTableInfo && containsPropertyResourceForCustomerKey && propertyResourceKeys.TryGetValue(fieldname, out var fromHolding))
                                    parameterFieldyValueTypes.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = fromHolding, ValueType = column.DataType });
                                else
                                    parameterFieldyValueTypes.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname], ValueType = column.DataType });
                            }
                            else if (useMainEntityTableInfo && containsPropertyResourceForCustomerKey && propertyResourceKeys.TryGetValue(fieldname, out var fromHoldingDefault))
                            {
                                parameterFieldyValueTypes.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = fromHoldingDefault, ValueType = ((BasicType)resource.Properties[fieldname].Type).SystemType });
                            }
                            else
                            {
                                // All other fields take the system type that belongs to the
                                // property's basic type.
                                parameterFieldyValueTypes.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname], ValueType = ((BasicType)resource.Properties[fieldname].Type).SystemType });
                            }

                            // Nummer was always appended before this loop, so both lists are
                            // non-empty here and every field column is prefixed with ", ".
                            if (columnSb.Length > 0)
                                columnSb.Append(", ");

                            if (valueSb.Length > 0)
                                valueSb.Append(", ");

                            columnSb.AppendFormat("{0}", column.Name);
                            // The placeholder uses the column name while the parameter item uses
                            // the field name; they are the same text because the column was found
                            // by matching that name.
                            valueSb.AppendFormat("@{0}", column.Name);

                            if (useMainEntityTableInfo && containsPropertyResourceForCustomerKey)
                                propertyResourceKeys.Remove(fieldname);
                        }
                    }
                }

                if (useMainEntityTableInfo && propertyResourceKeys != null)
                {
                    foreach(var field in propertyResourceKeys)
                    {
                        var column = columns.FirstOrDefault(c => c.Name.Equals(field.Key));
                        if (column != null && resource.Properties[field.Key].CanPost && !resource.Properties[field.Key].IsUniqueKey)
                        {
                            object value = null;
                            if (resource.Properties[field.Key].Type == BasicType.BasicStringType)
                            {
                                if (column.DataType == typeof(Guid))
                                    column.MaxLength = Guid.NewGuid().ToString().Length;

                                if (field.Value.Length > column.MaxLength)
                                    throw new Exception(string.Format("The content of '{0}' is too long. Maxlength={1}", field.Key, column.MaxLength));
                                value = string.Format("'{0}'", field.Value.Replace("'", "''"));
                            }
                            else if (resource.Properties[field.Key].Type == BasicType.BasicDateTimeType)
                            {
                                value = string.Format("'{0:yyyy-MM-dd}T{0:HH:mm:ss.fff}'", DateTime.Parse(field.Value));
                            }
                            else if (resource.Properties[field.Key].Type == BasicType.BasicBooleanType)
                            {
                                value = (Convert.ToBoolean(field.Value)) ? -1 : 0;
                            }
                            else if (column.DataType == typeof(Byte) && resource.Properties[field.Key].Type == BasicType.BasicInt32Type)
                            {
                                value = Convert.ToByte(field.Value);
                            }
                            else
                            {
                                value = field.Value;
                            }

                            if (columnSb.Length > 0)
                                columnSb.Append(", ");

                            if (valueSb.Length > 0)
                                valueSb.Append(", ");

                            columnSb.AppendFormat("{0}", column.Name);
                            valueSb.AppendFormat("{0}", value ?? "NULL");
                        }
                    }
                }
                // Closes both lists; with Mandant 5, number '00001' and a Matchcode field the
                // fragments read "(Mandant, Nummer, Matchcode)" and " Values( 5, '00001',
                // @Matchcode)".
                columnSb.Append(")");
                valueSb.Append(")");
                #endregion
                // The where clause keeps its trailing space and joins conditions with "and ".
                return new ResourceControllerResult(whereSb.ToString(), columnSb.ToString(), 
                    valueSb.ToString(), useAutoIncrement, parameterFieldyValueTypes);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the employee number to insert, or an empty string when no free number is found,
        /// and throws ArgumentException when Nummer is missing or has a form that is not allowed.
        /// </summary>
        private string ResolveNewKey(IDataContainer data)
        {
            int keyClassId;
            // The Presets of input mask 421 give the prefix a requested number may start with.
            var mitarbeiterInputMask = _mandant.GetInputMask(421);
            // A null Nummer value becomes null here and is turned into an empty string below, so
            // null and empty are treated alike.
            var bid = data.ContainsField("Nummer") ? data["Nummer"]?.ToString() : string.Empty;
            if (!data.ContainsField("Nummer"))
                throw new ArgumentException("Pflichttfeld nicht vorhanden.", "Nummer");

            var whereClause = string.Format("KHKMitarbeiter.Mandant={0}", _mandant.Id);
            var newKey = string.Empty;
            if (string.IsNullOrEmpty(bid))
                bid = string.Empty;
            // Accepted requests are: a number starting with the Presets prefix (ordinal
            // comparison), a single "*", or a blank value; anything else throws.
            if (bid.StartsWith(mitarbeiterInputMask.Presets, StringComparison.Ordinal) || bid.Equals("*") || string.IsNullOrWhiteSpace(bid))
                keyClassId = 421;
            else
                throw new ArgumentException(string.Format("Nur leere Nummern, Nummern mit '*' oder Nummern mit einem Preset von '{0}' sind erlaubt. Erhalten: '{1}'", mitarbeiterInputMask.Presets, bid), "Nummer");

            // The free-key search is limited to rows of the current Mandant; a false result ends
            // with an empty key, which BuildQuery turns into an InvalidOperationException.
            if (!FreeClassNumber.EvaluateNextFreeKey(_mandant, bid, "Nummer", Table, whereClause, keyClassId, ref newKey))
                return string.Empty;
            
            if (newKey.Length > 0 && Math.Abs(Convert.ToDouble(newKey.Substring(mitarbeiterInputMask.Presets.Length))) < double.Epsilon)
                newKey = newKey.Substring(0, newKey.Length - 1) + "1"; //  xx001.. not 'xx'0001..
            return newKey;
        }

        /// <summary>
        /// Works on a clone: Aktiv defaults to true when it is missing or null, and Matchcode must
        /// be present, not null and not blank.
        /// </summary>
        private static DataContainer ValidateFixMandatoryFields(DataContainer data)
        {
            var newData = Sagede.Core.Data.DataContainerElementExtensions.Clone<DataContainer>(data);

            // Aktiv
            if (!newData.ContainsField("Aktiv"))
                newData["Aktiv"] = true;
            else if (newData["Aktiv"] == null)
                newData["Aktiv"] = true;

            // Keine NULL-Matchcode erlaubt und Pflicht-Matchcode-Validierung
            if (!newData.ContainsField("Matchcode") || newData["Matchcode"] == null)
                throw new ArgumentException("Matchcode wurde nicht übergeben", "Matchcode");
            // Whitespace-only text such as "   " is rejected just like an empty string.
            if (string.IsNullOrWhiteSpace(newData["Matchcode"].ToString()))
                throw new ArgumentException("Matchcode darf nicht leer sein.", "Matchcode");

            return newData;
        }

        /// <summary>
        /// Also used for updates: when isUpdateValidation is true, the container must hold Nummer,
        /// and that number is excluded from the ExterneNummer and UserName uniqueness checks so a
        /// row does not clash with itself.
        /// </summary>
        public DataContainer ValidateAdditionalFields(DataContainer data, bool isUpdateValidation)
        {
            var newData = Sagede.Core.Data.DataContainerElementExtensions.Clone<DataContainer>(data);

            // ExterneBID Validierung
            // wenn das Feld mit angegeben wurde, validieren wir den Wert
            if (newData.ContainsField("ExterneNummer"))
            {
                // A null or negative ExterneNummer is stored as 0, and 0 skips the uniqueness
                // check; a value that is not numeric makes Convert.ToInt32 throw.
                if (newData["ExterneNummer"] == null || Convert.ToInt32(newData["ExterneNummer"]) < 0)
                    newData["ExterneNummer"] = 0;

                // On insert the empty string is used, so every row of the Mandant with a non-empty
                // Nummer takes part in the comparison.
                var holdingId = isUpdateValidation ? newData["Nummer"].ToString() : string.Empty;
                if (Convert.ToInt32(newData["ExterneNummer"]) != 0 && !ValidExterneNummer(holdingId, Convert.ToInt32(newData["ExterneNummer"]), out var existingHoldingId))
                    throw new ArgumentException(string.Format("ExterneNummer '{0}' ist bereits einem anderen Mitarbeiter '{1}' zugewiesen.",
                        Convert.ToInt32(newData["ExterneNummer"]), existingHoldingId), "ExterneNummer");
            }
            // Schichtplannummer 
            if (newData.ContainsField("Schichtplannummer") && newData["Schichtplannummer"] != null)
            {
                var planNummer = newData["Schichtplannummer"].ToString();
                if (!string.IsNullOrWhiteSpace(planNummer))
                {
                    // The shift plan must exist for this Mandant in KHKPpsSchichtkalender with
                    // IstBetriebskalender=0; a blank plan number skips the check.
                    var condition = string.Format("PlanId='{0}' And Mandant={1} and IstBetriebskalender=0",
                        planNummer.Replace("'", "''"), _mandant.Id);
                    if (!_mandant.MainDevice.Lookup.RowExists("PlanId", "KHKPpsSchichtkalender", condition))
                        throw new ArgumentException(String.Format("Schichtplannummer '{0}' existiert nicht.", planNummer), "Schichtplannummer");
                }
            }

            // Geschlecht muss '1' oder '2' oder Null sein
            if (newData.ContainsField("Geschlecht") && newData["Geschlecht"] != null)
            {
                // Null was filtered out above, so only 1 and 2 pass here; 0 or 3 throws, and a
                // value that is not numeric makes Convert.ToInt32 throw.
                if (newData["Geschlecht"] == null || Convert.ToInt32(newData["Geschlecht"]) < 1 
                    || Convert.ToInt32(newData["Geschlecht"]) > 2)
                    throw new ArgumentException(String.Format("Wert von Geschlecht muss 1=männlich, 2=weiblich oder NULL sein."), "Geschlecht");
            }

            // User-Name muss eindeutig sein
            if (newData.ContainsField("UserName") && newData["UserName"] != null)
            {
                // Unlike the lookup fields, an empty UserName is not skipped; it is still checked
                // for uniqueness against the other employees.
                var userName = newData["UserName"].ToString();
                var holdingId = isUpdateValidation ? newData["Nummer"].ToString() : string.Empty;
                if (!ValidUserName(holdingId, userName, out var existingHoldingId))
                    throw new ArgumentException(string.Format("UserName '{0}' ist bereits einem anderen Mitarbeiter '{1}' zugewiesen.",
                        userName, existingHoldingId), "UserName");
            }

            // Kostenstelle test
            if (newData.ContainsField("Kostenstelle") && newData["Kostenstelle"] != null)
            {
                var kst = newData["Kostenstelle"].ToString();
                if (!string.IsNullOrWhiteSpace(kst))
                {
                    // A Kostenstelle must exist in KHKKostenstellen for this Mandant with
                    // KstPreset 'T'; blank values skip the check.
                    var condition = string.Format("KstStelle='{0}' And Mandant={1} and KstPreset='T'",
                        kst.Replace("'", "''"), _mandant.Id);
                    if (!_mandant.MainDevice.Lookup.RowExists("KstStelle", "KHKKostenstellen", condition))
                        throw new ArgumentException(String.Format("Kostenstelle '{0}' existiert nicht.", kst), "Kostenstelle");
                }
            }

            // Kostentraeger test
            if (newData.ContainsField("Kostentraeger") && newData["Kostentraeger"] != null)
            {
                var kstTraeger = newData["Kostentraeger"].ToString();
                if (!string.IsNullOrWhiteSpace(kstTraeger))
                {
                    // Kostentraeger is looked up in the same KstStelle column and table, but with
                    // KstPreset 'R' instead of 'T'.
                    var condition = string.Format("KstStelle='{0}' And Mandant={1} and KstPreset='R'",
                        kstTraeger.Replace("'", "''"), _mandant.Id);
                    if (!_mandant.MainDevice.Lookup.RowExists("KstStelle", "KHKKostenstellen", condition))
                        throw new ArgumentException(String.Format("Kostentraeger '{0}' existiert nicht.", kstTraeger), "Kostentraeger");
                }
            }

            // The returned clone holds the normalised ExterneNummer; all other fields are returned
            // as passed in.
            return newData;

        }

        /// <summary>
        /// Returns true when no other employee of the Mandant holds externeNummer; otherwise it
        /// returns false and sets holdingNummer to the first matching Nummer found.
        /// </summary>
        private bool ValidExterneNummer(string nummer, int externeNummer, out string holdingNummer)
        {
            holdingNummer = string.Empty;

            // The readUncommitted table hint also reads rows from transactions that are still
            // open; nummer excludes the row being checked, and a null is treated as an empty
            // string.
            var query = string.Format(@"SELECT Top(1) Nummer FROM KHKMitarbeiter with(readUncommitted) WHERE Mandant={0} AND ExterneNummer = {1} AND Nummer <> '{2}'",
                _mandant.Id, externeNummer, (nummer ?? string.Empty).Replace("'", "''"));

            var result = true;
            using (var reader = _mandant.MainDevice.GenericConnection.ExecuteReader(query))
            {
                // HasRows decides the result; Read is only needed to fetch the conflicting Nummer
                // for the error message.
                if (!reader.HasRows)
                {
                    result = true;
                }
                else
                {
                    if (reader.Read())
                        holdingNummer = reader.GetString("Nummer");

                    result = false;
                }
            }
            return result;
        }
        /// <summary>
        /// Same pattern as ValidExterneNummer for UserName: true means no other employee of the
        /// Mandant uses the name, false sets holdingNummer to one that does.
        /// </summary>
        private bool ValidUserName(string nummer, string userName, out string holdingNummer)
        {
            holdingNummer = string.Empty;

            // Both text values have their apostrophes doubled before being embedded, and a null
            // userName is compared as an empty string.
            var query = string.Format(@"SELECT Top(1) Nummer FROM KHKMitarbeiter with(readUncommitted) WHERE Mandant={0} AND UserName = '{1}' AND Nummer <> '{2}'",
                _mandant.Id, (userName ?? string.Empty).Replace("'", "''"), (nummer ?? string.Empty).Replace("'", "''"));

            var result = true;
            using (var reader = _mandant.MainDevice.GenericConnection.ExecuteReader(query))
            {
                // An empty result means the name is free; otherwise the first row found supplies
                // the employee number reported in the error message.
                if (!reader.HasRows)
                {
                    result = true;
                }
                else
                {
                    if (reader.Read())
                        holdingNummer = reader.GetString("Nummer");

                    result = false;
                }
            }
            return result;
        }
    }
}
