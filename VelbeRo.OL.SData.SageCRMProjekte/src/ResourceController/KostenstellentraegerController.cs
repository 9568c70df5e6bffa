/*
 * Builds the parts of an SQL INSERT into KHKKostenstellen for one new Kostenstelle or Kostenträger
 * and returns them as a ResourceControllerResult: a column list, a matching Values list, a
 * condition that identifies the new row, an identity flag and the parameter values. BuildQuery
 * first writes the Mandant and TAN columns when the table info calls for them. It then fills in
 * defaults through ValidateFixMandatoryFields and gets the KstStelle key from ResolveNewKey, which
 * checks KstPreset and any supplied number against input masks 104 and 105. Next, each data field
 * that names a table column, is postable and is not a unique key becomes an @-parameter, and
 * entries of propertyResourceKeys can override the data values. Override entries that match no
 * data field are appended at the end, mostly as inline literals.
 */
using Sagede.Core.Data;
using Sagede.Shared.SData.Schema;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VelbeRo.OL.SData.Shared;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Data.Entities.Main;
using Sagede.OfficeLine.Data.Schema;
using Sagede.OfficeLine.Shared;

namespace VelbeRo.OL.SData.SageCRMProjekte.ResourceController
{
    public class KostenstellentraegerController
    {
        #region private Fields

        /// <summary>
        /// Supplies the client id, the TANs, the input masks and the schema provider; every query
        /// is built for this one Mandant.
        /// </summary>
        private readonly Sagede.OfficeLine.Engine.Mandant _mandant;
        /// <summary>
        /// Used for the schema lookups, the TAN request and the free-key search.
        /// </summary>
        private const string _table = "KHKKostenstellen";

        #endregion private Fields

        #region public Constructor

        /// <summary>
        /// A null mandant is not rejected here; it first fails when BuildQuery reads its
        /// MainDevice.
        /// </summary>
        public KostenstellentraegerController(Sagede.OfficeLine.Engine.Mandant mandant)
        {
            this._mandant = mandant;
        }

        #endregion public Constructor

        #region public Methods

        /// <summary>
        /// With null overrides, allResourceKeyFields is false, so only data values are used and the
        /// trailing override loop is skipped.
        /// </summary>
        public ResourceControllerResult BuildQuery(DataContainer data, ResourceDefinition resource)
        {
            return BuildQuery(data, resource, null);
        }

        /// <summary>
        /// The caller's propertyResourceKeys is changed: each entry used by a matching data field
        /// is removed from it. Errors such as a missing table, invalid KstPreset or KstStelle, or
        /// over-long strings are thrown as exceptions, and no partial result is returned.
        /// </summary>
        public ResourceControllerResult BuildQuery(DataContainer data, ResourceDefinition resource, Dictionary<string, string> propertyResourceKeys)
        {
            // Collects the row condition, with its parts joined by "and "; for Mandant 1, TAN 17
            // and key K001 it reads "Mandant=1 and X=17 and KstStelle='K001' ", where X is the TAN
            // column name.
            StringBuilder queryNamePartExtended = new StringBuilder();
            StringBuilder queryPartColumns = new StringBuilder();
            StringBuilder queryPartValues = new StringBuilder();
            List<ParameterFieldValueTypeItem> parameterValues = new List<ParameterFieldValueTypeItem>();
            // Computed only once: entries removed later do not reset it, so the trailing loop
            // still runs, possibly over an empty dictionary.
            bool allResourceKeyFields = propertyResourceKeys != null && propertyResourceKeys.Any();
            // Set by the first auto-increment column found among the data fields; later ones are
            // not added to the condition.
            bool isOwningIdentityColumn = false;

            try
            {
                // get table info
                ITableInfo tableInfoCrm = null;
                ITableInfo tableInfoMain = null;
                try
                {
                    // tableInfoMain decides whether Mandant and TAN columns are written;
                    // tableInfoCrm comes from the Mandant's main device and supplies the columns
                    // that data fields are matched against.
                    tableInfoMain = MainEntityTableInfo.Instance.GetTableInfo(_table);
                    tableInfoCrm = ((ITableInfoProvider)((GenericDevice)_mandant.MainDevice).SchemaInfoProvider).GetTableInfo(_table);
                }
                catch (KeyNotFoundException)
                {
                    throw;
                }

                // Field names are matched to these columns with string.Equals, which is
                // case-sensitive.
                List<ColumnInfo> columns = tableInfoCrm.Columns.ToList();

                if (tableInfoMain.SupportsMandantColumn)
                {
                    // Mandant is always first when present, so it opens both lists; its value is
                    // the numeric client id, unquoted.
                    if (queryPartColumns.Length == 0)
                    {
                        queryPartColumns.Append("(");
                    }
                    queryPartColumns.Append("Mandant");
                    if (queryPartValues.Length == 0)
                    {
                        queryPartValues.Append(" Values(");
                    }
                    queryPartValues.AppendFormat(" {0}", _mandant.Id);
                    queryNamePartExtended.AppendFormat("Mandant={0} ", _mandant.Id);
                }

                if (tableInfoMain.SupportsTanColumn && tableInfoMain.TanColumn != null)
                {
                    // Opens the lists, or adds a comma if Mandant was already written.
                    queryPartColumns.Append(queryPartColumns.Length == 0 ? "(" : ", ");
                    queryPartValues.Append(queryPartValues.Length == 0 ? " Values(" : ", ");
                    queryPartColumns.AppendFormat("{0}", tableInfoMain.TanColumn.Name);
                    // A new TAN is requested on every call. For a string TAN column, TAN 17
                    // becomes the literal '17', otherwise 17, and the same text goes into the
                    // condition.
                    int tan = _mandant.GetTan(tableInfoMain.Name);
                    string tanVal = tableInfoMain.TanColumn.DataType == typeof (string)
                        ? string.Format("'{0}'", tan)
                        : tan.ToString();
                    queryPartValues.AppendFormat("{0}", tanVal);

                    if (queryNamePartExtended.Length > 0)
                    {
                        queryNamePartExtended.Append("and ");
                    }
                    queryNamePartExtended.AppendFormat("{0}={1} ", tableInfoMain.TanColumn.Name, tanVal);
                }

                // Must run before ResolveNewKey and the field loop: it throws if Bezeichnung is
                // missing, and the Aktiv and Verdichtung defaults it adds become data fields that
                // the loop can insert.
                data = ValidateFixMandatoryFields(data);
                string strKey = ResolveNewKey(data);
                // Empty means EvaluateNextFreeKey returned false; the message is logged before the
                // exception is thrown.
                if (string.IsNullOrWhiteSpace(strKey))
                {
                    var ex = new InvalidOperationException("Kostenstelle/Kostenträger Key konnte nicht validiert/generiert werden!");
                    InternalLogger.DevInternalLogger.LogError(ex.Message);
                    throw ex;
                }

                // KstStelle is always written as an inline literal with single quotes doubled,
                // e.g. A'1 becomes 'A''1'.
                queryPartColumns.Append(queryPartColumns.Length == 0 ? "(" : ", ");
                queryPartValues.Append(queryPartValues.Length == 0 ? " Values(" : ", ");

                queryPartColumns.Append("KstStelle");
                queryPartValues.AppendFormat("'{0}'", strKey.Replace("'", "''"));
                if (queryNamePartExtended.Length > 0)
                {
                    queryNamePartExtended.Append("and ");
                }
                queryNamePartExtended.AppendFormat("{0}='{1}' ", "KstStelle", strKey.Replace("'", "''"));

                // Data fields that name no table column are ignored.
                foreach (string fieldname in data.FieldNames)
                {
                    ColumnInfo column = columns.FirstOrDefault(c => c.Name.Equals(fieldname));
                    if (column != null)
                    {
                        // The condition refers to this column as @NewAutoID, a parameter that is
                        // not added to parameterValues here.
                        if (column.IsAutoIncrement && !isOwningIdentityColumn)
                        {
                            isOwningIdentityColumn = true;

                            if (queryNamePartExtended.Length > 0)
                            {
                                queryNamePartExtended.Append("and ");
                            }
                            queryNamePartExtended.AppendFormat("{0}=@{1} ", column.Name, "NewAutoID");
                        }

                        // Fields whose property is not postable or is a unique key are left out of
                        // the insert.
                        if (resource.Properties[fieldname].CanPost && !resource.Properties[fieldname].IsUniqueKey)
                        {
                            bool overwriteResourceKey = false;
                            // True when the caller supplied an override for this field; the
                            // override value then replaces data[fieldname].
                            overwriteResourceKey = propertyResourceKeys != null && propertyResourceKeys.ContainsKey(fieldname);

                            string valueReplacement;

                            if (resource.Properties[fieldname].Type == BasicType.BasicStringType)
                            {
                                // A Guid column's MaxLength is set to 36, the length of the
                                // default Guid string form, so the checks below compare against
                                // 36.
                                if(column.DataType == typeof(Guid))//for guids are maxlength always 36 so use Guid.NewGuid().ToString().Length
                                {
                                    column.MaxLength = Guid.NewGuid().ToString().Length;
                                }
                                if (allResourceKeyFields && overwriteResourceKey &&
                                    propertyResourceKeys.TryGetValue(fieldname, out valueReplacement))
                                {
                                    // A string longer than the column's MaxLength throws instead
                                    // of being truncated.
                                    if (valueReplacement.Length > column.MaxLength)
                                    {
                                        throw new Exception(string.Format("The content of '{0}' is too long. Maxlength={1}", fieldname, column.MaxLength));
                                    }
                                    parameterValues.Add(new ParameterFieldValueTypeItem
                                    {
                                        ParameterName = fieldname,
                                        Value = valueReplacement,
                                        ValueType = typeof(string)
                                    });
                                }
                                else
                                {
                                    // A null value skips the length check and is passed on as
                                    // null.
                                    if (data[fieldname] != null && data[fieldname].ToString().Length > column.MaxLength)
                                    {
                                        throw new Exception(string.Format("The content of '{0}' is too long. Maxlength={1}", fieldname, column.MaxLength));
                                    }
                                    parameterValues.Add(new ParameterFieldValueTypeItem
                                    {
                                        ParameterName = fieldname,
                                        Value = data[fieldname],
                                        ValueType = typeof(string)
                                    });
                                }
                            }
                            else if (resource.Properties[fieldname].Type == BasicType.BasicDateTimeType)
                            {
                                if (allResourceKeyFields && overwriteResourceKey && propertyResourceKeys.TryGetValue(fieldname, out valueReplacement))
                                {
                                    parameterValues.Add(new ParameterFieldValueTypeItem
                                    {
                                        ParameterName = fieldname,
                                        Value = valueReplacement,
                                        ValueType = typeof(DateTime)
                                    });
                                }
                                else
                                {
                                    parameterValues.Add(new ParameterFieldValueTypeItem
                                    {
                                        ParameterName = fieldname,
                                        Value = data[fieldname],
                                        ValueType = typeof(DateTime)
                                    });
                                }
                            }
                            else if (resource.Properties[fieldname].Type == BasicType.BasicBooleanType)
                            {
                                if (allResourceKeyFields && overwriteResourceKey && propertyResourceKeys.TryGetValue(fieldname, out valueReplacement))
                                {
                                    // Booleans are stored as short, with true as -1 and false as
                                    // 0; Convert.ToBoolean throws for text other than true or
                                    // false.
                                    parameterValues.Add(new ParameterFieldValueTypeItem
                                    {
                                        ParameterName = fieldname,
                                        Value = Convert.ToBoolean(valueReplacement) ? -1 : 0,
                                        ValueType = typeof(short)
                                    });
                                }
                                else
                                {
                                    // A null data value stays null instead of being converted.
                                    parameterValues.Add(new ParameterFieldValueTypeItem
                                    {
                                        ParameterName = fieldname,
                                        Value = data[fieldname] == null
                                            ? data[fieldname]
                                            : Convert.ToBoolean(data[fieldname]) ? -1 : 0,
                                        ValueType = typeof(short)
                                    });
                                }
                            }
                            else if (column.DataType == typeof(byte) && resource.Properties[fieldname].Type == BasicType.BasicInt32Type)//tabelle erwartet tinyint
                            {
                                // For a tinyint column exposed as Int32, the parameter gets the
                                // column's type (byte) instead of the property type.
                                if (allResourceKeyFields && overwriteResourceKey && propertyResourceKeys.TryGetValue(fieldname, out valueReplacement))
                                {
                                    parameterValues.Add(new ParameterFieldValueTypeItem
                                    {
                                        ParameterName = fieldname,
                                        Value = valueReplacement,
                                        ValueType = column.DataType
                                    });
                                }
                                else
                                {
                                    parameterValues.Add(new ParameterFieldValueTypeItem
                                    {
                                        ParameterName = fieldname,
                                        Value = data[fieldname],
                                        ValueType = column.DataType
                                    });
                                }
                            }
                            else
                            {
                                // All other types use the SystemType of the property's BasicType.
                                if (allResourceKeyFields && overwriteResourceKey && propertyResourceKeys.TryGetValue(fieldname, out valueReplacement))
                                {
                                    parameterValues.Add(new ParameterFieldValueTypeItem
                                    {
                                        ParameterName = fieldname,
                                        Value = valueReplacement,
                                        ValueType = ((BasicType)resource.Properties[fieldname].Type).SystemType
                                    });
                                }
                                else
                                {
                                    parameterValues.Add(new ParameterFieldValueTypeItem
                                    {
                                        ParameterName = fieldname,
                                        Value = data[fieldname],
                                        ValueType = ((BasicType)resource.Properties[fieldname].Type).SystemType
                                    });
                                }
                            }

                            // The lists are never empty here because KstStelle is already written,
                            // so a comma always comes before the new column.
                            if (queryPartColumns.Length > 0)
                            {
                                queryPartColumns.Append(", ");
                            }

                            if (queryPartValues.Length > 0)
                            {
                                queryPartValues.Append(", ");
                            }

                            queryPartColumns.AppendFormat("{0}", column.Name);
                            // The placeholder uses column.Name, which equals fieldname because the
                            // column was matched by that name.
                            queryPartValues.AppendFormat("@{0}", column.Name);

                            // Used overrides are removed so the trailing loop only sees keys
                            // without a data field; this loop is unaffected because it enumerates
                            // data.FieldNames, not the dictionary.
                            if (allResourceKeyFields && overwriteResourceKey)
                            {
                                propertyResourceKeys.Remove(fieldname);//remove that field because its already used
                            }
                        }
                    }
                }

                //wenn es noch resource keys gibt die von den Feldern nicht abgedeckt werden, dann versuchen sie neuen Strings zu ersetzen
                if (allResourceKeyFields)
                {
                    // Remaining overrides pass the same column, CanPost and unique-key checks, but
                    // unlike in the first loop most types are written as inline literals rather
                    // than parameters.
                    foreach (KeyValuePair<string, string> field in propertyResourceKeys)
                    {
                        ColumnInfo column = columns.FirstOrDefault(c => c.Name.Equals(field.Key));
                        if (column != null && resource.Properties[field.Key].CanPost && !resource.Properties[field.Key].IsUniqueKey)
                        {
                            object value = null;
                            if (resource.Properties[field.Key].Type == BasicType.BasicStringType)
                            {
                                if (column.DataType == typeof(Guid))//for guids are maxlength always 36 so use Guid.NewGuid().ToString().Length
                                {
                                    column.MaxLength = Guid.NewGuid().ToString().Length;
                                }
                                if (field.Value.Length > column.MaxLength)
                                {
                                    throw new Exception(string.Format("The content of '{0}' is too long. Maxlength={1}", field.Key, column.MaxLength));
                                }
                                value = string.Format("'{0}'", field.Value.Replace("'", "''"));//wenn im Wert ein ' ist, dann verdoppeln dass es nicht das Ende des Strings im SQL ist
                            }
                            else if (resource.Properties[field.Key].Type == BasicType.BasicDateTimeType)
                            {
                                // Written in quotes as yyyy-MM-ddTHH:mm:ss.fff; text that
                                // DateTime.Parse can't read throws FormatException.
                                value = string.Format("'{0:yyyy-MM-dd}T{0:HH:mm:ss.fff}'", DateTime.Parse(field.Value));
                            }
                            else if (resource.Properties[field.Key].Type == BasicType.BasicBooleanType)
                            {
                                // Written as -1 or 0 without quotes.
                                value = Convert.ToBoolean(field.Value) ? -1 : 0;
                            }
                            else if (column.DataType == typeof(byte) && resource.Properties[field.Key].Type == BasicType.BasicInt32Type)//tabelle erwartet tinyint
                            {
                                // Convert.ToByte throws for values outside 0 to 255, e.g. "300".
                                value = Convert.ToByte(field.Value);
                            }
                            else
                            {
                                // Only this branch uses a parameter; its name field.Key and the
                                // placeholder column.Name are the same text.
                                parameterValues.Add(new ParameterFieldValueTypeItem
                                {
                                    ParameterName = field.Key,
                                    Value = field.Value,
                                    ValueType = ((BasicType)resource.Properties[field.Key].Type).SystemType
                                });
                                value = string.Format("@{0}", column.Name);
                            }

                            if (queryPartColumns.Length > 0)
                            {
                                queryPartColumns.Append(", ");
                            }

                            if (queryPartValues.Length > 0)
                            {
                                queryPartValues.Append(", ");
                            }

                            queryPartColumns.AppendFormat("{0}", column.Name);
                            queryPartValues.AppendFormat("{0}", value ?? "NULL");
                        }
                    }
                }

                // Both lists are closed here, e.g. "(Mandant, KstStelle, Bezeichnung)" and "
                // Values( 1, 'K001', @Bezeichnung)".
                queryPartColumns.Append(")");
                queryPartValues.Append(")");

                return new ResourceControllerResult(queryNamePartExtended.ToString(), queryPartColumns.ToString(),
                    queryPartValues.ToString(), isOwningIdentityColumn, parameterValues);
            }
            catch (Exception)
            {
                throw;
            }

        }

        #endregion public Methods

        #region private Methods

        /// <summary>
        /// Returns the KstStelle to insert, or an empty string when EvaluateNextFreeKey returns
        /// false. KstPreset must be "T" (mask 104) or "R" (mask 105); a supplied KstStelle must be
        /// empty, "*" or start with that mask's Presets, otherwise ArgumentException is thrown.
        /// </summary>
        private string ResolveNewKey(IDataContainer data)
        {
            // A missing or null KstStelle counts as empty.
            string strStelle = data.ContainsField("KstStelle")
                && data["KstStelle"] != null
                                   ? data["KstStelle"].ToString()
                                   : string.Empty;

            const string pflichtfeld = "KstPreset";
            if (!data.ContainsField(pflichtfeld))
            {
                throw new ArgumentException("Pflichttfeld nicht vorhanden.", pflichtfeld);
            }
            string preset = data[pflichtfeld].ToString();
            if (string.IsNullOrWhiteSpace(preset))
            {
                throw new ArgumentException("Das Pflichttfeld darf nicht leer oder NULL sein. 'T' für Kostenstelle und 'R' für Kostenträger", pflichtfeld);
            }

            int inputMaskId = 0;
            // Both masks are loaded whatever the preset is; the one that matches the preset
            // supplies Presets for the prefix check and for the zero handling below.
            InputMask inputMask = _mandant.GetInputMask(104);
            InputMask inputMaskRs = _mandant.GetInputMask(105);
            // The filter is only used after preset has been confirmed to be "T" or "R".
            string whereExpr = string.Format("KHKKostenstellen.Mandant={0} And KstPreset='{1}'", _mandant.Id, preset);
            string retKey = string.Empty;

            if (string.IsNullOrEmpty(strStelle))
            {
                strStelle = string.Empty;
            }

            if (preset.Equals("T"))//Kostenstelle
            {
                inputMaskId = 104;

                // StartsWith is ordinal, so the prefix must match exactly: with Presets "K", "K12"
                // and "*" pass while "k12" throws.
                if (!string.IsNullOrWhiteSpace(strStelle) && !strStelle.StartsWith(inputMask.Presets, StringComparison.Ordinal) && !strStelle.Equals("*"))
                {
                    throw new ArgumentException(string.Format("Nur leere Nummern, Nummern mit '*' oder Nummern mit einem Preset von '{0}' sind erlaubt. Erhalten: '{1}'", inputMask.Presets, strStelle), "KstStelle");
                }
            }
            else if (preset.Equals("R"))//Kostenträger
            {
                inputMaskId = 105;

                if (!string.IsNullOrWhiteSpace(strStelle) && !strStelle.StartsWith(inputMaskRs.Presets, StringComparison.Ordinal) && !strStelle.Equals("*"))
                {
                    throw new ArgumentException(string.Format("Nur leere Nummern, Nummern mit '*' oder Nummern mit einem Preset von '{0}' sind erlaubt. Erhalten: '{1}'", inputMaskRs.Presets, strStelle), "KstStelle");
                }
            }
            else
            {
                throw new ArgumentException(string.Format("Nur 'T' für Kostenstelle und 'R' für Kostenträger sind als 'KstPreset' erlaubt. Erhalten: '{0}'", preset), "KstPreset");
            }

            // strStelle, which may be empty or "*", is passed as the requested number, and retKey
            // receives the result.
            if (!VelbeRo.OL.SData.Shared.OfficeLine.FreeClassNumber.EvaluateNextFreeKey(_mandant, strStelle, "KstStelle", _table, whereExpr, inputMaskId, ref retKey))
            {
                return string.Empty;
            }
            //wenn vom ini der mandant abweichende Startwerte geliefert werden, dann gibt der gleich eine 9 zurück und der BO läuft bei 999999 in einen Überlauf
            //deshalb muss die 9 hier nochmal behandelt werden, dass sie nicht alleine übrigbleibt
            double numericPart;
            // Taken from the mask chosen above, so the numeric part is the text after that prefix.
            int presetLength = (inputMaskId == 104 ? inputMask : inputMaskRs).Presets.Length;
            // Example: with Presets "K", the key "K000" has the part "000", which parses to 0, so
            // "K001" is returned, while "K120" is returned unchanged.
            if (retKey.Length > presetLength && double.TryParse(retKey.Substring(presetLength), out numericPart) && Math.Abs(numericPart) < double.Epsilon)
            {
                retKey = retKey.Substring(0, retKey.Length - 1) + "1";
            }

            return retKey;
        }

        /// <summary>
        /// Works on the container returned by Clone and returns it, so BuildQuery continues with
        /// that container. Aktiv defaults to true and Verdichtung to (short)0 only when the field
        /// is absent; a field that is present, even as null, is kept. For Bezeichnung only its
        /// presence is checked, not its value.
        /// </summary>
        private DataContainer ValidateFixMandatoryFields(DataContainer data)
        {
            DataContainer dateCont = data.Clone<DataContainer>();

            if (!dateCont.ContainsField("Aktiv"))
            {
                dateCont["Aktiv"] = true;
            }
            if (!dateCont.ContainsField("Verdichtung"))
            {
                dateCont["Verdichtung"] = (short)0;
            }
            if (!dateCont.ContainsField("Bezeichnung"))
            {
                throw new ArgumentException("Bezeichnung darf nicht leer sein", "Bezeichnung");
            }

            return dateCont;
        }

        #endregion private Methods
    }

    /// <summary>
    /// The results returned by the <see cref="KostenstellentraegerController"/> BuildQuery operation.
    /// These objects are used to construct a command for the data store.
    /// </summary>
    public class ResourceControllerResult
    {
        /// <summary>
        /// Gets the condition part of the query statement.
        /// </summary>
        public string QueryWhere { get; private set; }

        /// <summary>
        /// Gets the column part of the query statement.
        /// </summary>
        public string FieldPart { get; private set; }

        /// <summary>
        /// Gets the values part of the query statement.
        /// </summary>
        public string FieldPartValues { get; private set; }

        /// <summary>
        /// Gets whether the table owns an identity column.
        /// </summary>
        public bool IsOwningIdentityColumn { get; private set; }

        /// <summary>
        /// Gets the query parameters to be used in the query statement.
        /// </summary>
        public List<ParameterFieldValueTypeItem> ParameterValues { get; private set; }

        /// <summary>
        /// Constructor for a new <see cref="ResourceControllerResult"/>.
        /// </summary>
        /// <param name="parameterValues">a list of parameter names and corresponding type definitions used for insert/update operations that avoids sql injections.</param>
        public ResourceControllerResult(string queryWhere, string fieldPart, string fieldPartValues, bool isOwningIdentityColumn, List<ParameterFieldValueTypeItem> parameterValues)
        {
            // QueryWhere ends with a space and contains @NewAutoID exactly when
            // isOwningIdentityColumn is true.
            this.QueryWhere = queryWhere;
            this.FieldPart = fieldPart;
            this.FieldPartValues = fieldPartValues;
            this.ParameterValues = parameterValues;
            this.IsOwningIdentityColumn = isOwningIdentityColumn;
        }
    }
}
