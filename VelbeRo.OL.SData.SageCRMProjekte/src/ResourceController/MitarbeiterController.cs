/*
 * Builds the parts of an insert into the KHKMitarbeiter table for one posted record, along with a
 * match condition that finds the new row afterwards. BuildQuery first adds the Mandant column and
 * an optional TAN column. It then runs ValidateFixMandatoryFields and ValidateAdditionalFields on
 * clones of the input and resolves a fresh Nummer through ResolveNewKey. Finally it walks the
 * posted fields to add parameterised columns, followed by any leftover replacement values as SQL
 * literals. The validators query the database through the Mandant's main device. The column list,
 * value list, compare condition, auto-increment flag and parameter list come back together in one
 * ResourceControllerResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Data.Entities.Main;
using Sagede.OfficeLine.Data.Schema;
using Sagede.OfficeLine.Engine;
using Sagede.OfficeLine.Shared;
using Sagede.Core.Data;
using Sagede.Shared.SData.Schema;
using VelbeRo.OL.SData.Shared;
using VelbeRo.OL.SData.Shared.InternalLogger;
using VelbeRo.OL.SData.Shared.OfficeLine;

namespace VelbeRo.OL.SData.SageCRMProjekte.ResourceController
{
    /// <summary>
    /// Holds no state besides the Mandant and the table name, so one instance can serve several
    /// BuildQuery calls for the same Mandant.
    /// </summary>
    public class MitarbeiterController
    {
        /// <summary>
        /// Supplies the Mandant id written into every SQL filter, the TAN and input mask lookups,
        /// and the main device used for all database access.
        /// </summary>
        private readonly Mandant _mandant;
        /// <summary>
        /// Used for the schema lookups, key generation and uniqueness queries; the two uniqueness
        /// queries spell the table name out literally.
        /// </summary>
        private const string _table = "KHKMitarbeiter";

        public MitarbeiterController(Mandant mandant)
        {
            _mandant = mandant;
        }

        /// <summary>
        /// Convenience overload with no replacement values, so every column value comes from the
        /// posted data.
        /// </summary>
        public ResourceControllerResult BuildQuery(DataContainer data, ResourceDefinition resource)
        {
            return BuildQuery(data, resource, null);
        }

        public ResourceControllerResult BuildQuery(DataContainer data, ResourceDefinition resource, Dictionary<string, string> propertyResourceKeys)
        {
            StringBuilder sbCompareQuery = new StringBuilder();
            StringBuilder sbCommandColumn = new StringBuilder();
            StringBuilder sbCommandValue = new StringBuilder();

            ITableInfo tableInfoProvider = null;
            ITableInfo _tableInfo = null;

            List<ColumnInfo> columns = null;
            List<ParameterFieldValueTypeItem> databaseParameters = new List<ParameterFieldValueTypeItem>();

            // Computed once, before any keys are removed below, so later checks still treat the
            // dictionary as present even after it has been emptied.
            bool propertyResourceKeysIsNullOrEmpty = (propertyResourceKeys == null || !propertyResourceKeys.Any());
            // Set by the first auto-increment column found among the posted fields and handed back
            // in the result.
            bool hasAutoIncrement = false;
            try
            {
                try
                {
                    // The main-entity info supplies the Mandant and TAN column flags, while the
                    // device's schema provider supplies the column list; an unknown table surfaces
                    // as KeyNotFoundException.
                    _tableInfo = MainEntityTableInfo.Instance.GetTableInfo(_table);
                    tableInfoProvider = ((ITableInfoProvider)((GenericDevice)_mandant.MainDevice).SchemaInfoProvider).GetTableInfo(_table);
                }
                catch (KeyNotFoundException)
                {
                    throw;
                }

                // Posted fields are matched against these columns by exact, case-sensitive name,
                // so fields with no matching column are ignored.
                columns = tableInfoProvider.Columns.ToList();

                // The Mandant block runs first, so it opens both lists itself. Its value is
                // written with a leading space and no comma.
                if (_tableInfo.SupportsMandantColumn)
                {
                    if (sbCommandColumn.Length == 0)
                        sbCommandColumn.Append("(");
                    sbCommandColumn.Append("Mandant");
                    if (sbCommandValue.Length == 0)
                        sbCommandValue.Append(" Values(");
                    sbCommandValue.AppendFormat(" {0}", _mandant.Id);

                    sbCompareQuery.AppendFormat("Mandant={0} ", _mandant.Id);
                }

                // The TAN is fetched from the Mandant for this table and written as a literal in
                // both the value list and the compare condition.
                if (_tableInfo.SupportsTanColumn && _tableInfo.TanColumn != null)
                {
                    sbCommandColumn.Append(sbCommandColumn.Length == 0 ? "(" : ", ");
                    sbCommandValue.Append(sbCommandValue.Length == 0 ? " Values(" : ", ");
                    sbCommandColumn.AppendFormat("{0}", _tableInfo.TanColumn.Name);
                    int tan = _mandant.GetTan(_tableInfo.Name);
                    // Quoted only when the TAN column is a string column; for example, TAN 17
                    // becomes '17' for a string column and 17 otherwise.
                    string tanValue = _tableInfo.TanColumn.DataType == typeof(string) ? string.Format("'{0}'", tan) : tan.ToString();
                    sbCommandValue.AppendFormat("{0}", tanValue);

                    if (sbCompareQuery.Length > 0)
                        sbCompareQuery.Append("and ");

                    sbCompareQuery.AppendFormat("{0}={1} ", _tableInfo.TanColumn.Name, tanValue);
                }

                //Pflichtfelder müssen übergeben werden
                data = ValidateFixMandatoryFields(data);
                //Zusätzliche Felder validieren
                data = ValidateAdditionalFields(data, false);

                // ResolveNewKey throws for a missing or disallowed Nummer and returns empty only
                // when no free key could be evaluated, which is the case this check reports.
                string resolvedKey = ResolveNewKey(data);
                if (string.IsNullOrWhiteSpace(resolvedKey))
                {
                    DevInternalLogger.LogError("Mitarbeiter Key konnte nicht validiert/generiert werden!");
                    throw new InvalidOperationException("Mitarbeiter Key konnte nicht validiert/generiert werden!");
                }
                // Nummer is written as an escaped literal rather than a parameter, so the resolved
                // key also appears in the compare condition that locates the row.
                if (sbCommandColumn.Length == 0)
                    sbCommandColumn.Append("(");
                else
                    sbCommandColumn.Append(", ");
                if (sbCommandValue.Length == 0)
                    sbCommandValue.Append(" Values(");
                else
                    sbCommandValue.Append(", ");

                sbCommandColumn.Append("Nummer");
                sbCommandValue.AppendFormat("'{0}'", SqlEscape(resolvedKey));

                if (sbCompareQuery.Length > 0)
                    sbCompareQuery.Append("and ");
                sbCompareQuery.AppendFormat("{0}='{1}' ", "Nummer", SqlEscape(resolvedKey));



                // The input data here is the validated clone, so a defaulted Aktiv field is
                // included just like a posted one.
                foreach (string fieldname in data.FieldNames)
                {
                    // Each matched posted field produces one parameter whose name equals both the
                    // field name and the column name, so the placeholder "@Name" below lines up
                    // with it.
                    ColumnInfo dbField = columns.FirstOrDefault(c => c.Name.Equals(fieldname));
                    if (dbField != null)
                    {
                        if (dbField.IsAutoIncrement && !hasAutoIncrement)
                        {
                            //Wenn es in der DB Tabelle ein AutoIncrement Feld gibt setzen wir es in der Compare SQL Query
                            //dadurch Fehlen in dieser Query immer alle vorhandenen Pflichtfelder
                            //dadurch wird die Insert anweisung ausgeführt auch wenn alle Felder der Compare Query vorhanden sind
                            hasAutoIncrement = true;
                            if (sbCompareQuery.Length > 0)
                                sbCompareQuery.Append("and ");
                            sbCompareQuery.AppendFormat("{0}=@{1} ", dbField.Name, "NewAutoID");
                        }

                        // Only postable, non-unique-key properties become columns; the
                        // auto-increment check above still applies to fields skipped here.
                        if (resource.Properties[fieldname].CanPost && !resource.Properties[fieldname].IsUniqueKey)
                        {
                            bool fieldReplaced = false;
                            // A replacement value for the field overrides the posted value in
                            // every type branch below.
                            fieldReplaced = propertyResourceKeysIsNullOrEmpty == false && propertyResourceKeys.ContainsKey(fieldname);
                            if (resource.Properties[fieldname].Type == BasicType.BasicStringType)
                            {
                                if (dbField.DataType == typeof(Guid))
                                {
                                    // A Guid column is checked against the length of a formatted
                                    // Guid, which is 36 characters.
                                    dbField.MaxLength = Guid.NewGuid().ToString().Length;
                                }

                                string replaceValue;
                                if (propertyResourceKeysIsNullOrEmpty == false
                                    && fieldReplaced && propertyResourceKeys.TryGetValue(fieldname, out replaceValue))
                                {
                                    // Overlong strings fail the whole build; a null posted value
                                    // skips the length check and is passed as a null parameter.
                                    if (replaceValue.Length > dbField.MaxLength)
                                    {
                                        throw new Exception(string.Format("The content of '{0}' is too long. Maxlength={1}", fieldname, dbField.MaxLength));
                                    }

                                    databaseParameters.Add(new ParameterFieldValueTypeItem()
                                    {
                                        ParameterName = fieldname,
                                        Value = replaceValue,
                                        ValueType = typeof(string)
                                    });
                                }
                                else
                                {
                                    if (data[fieldname] != null && data[fieldname].ToString().Length > dbField.MaxLength)
                                    {
                                        throw new Exception(string.Format("The content of '{0}' is too long. Maxlength={1}", fieldname, dbField.MaxLength));
                                    }

                                    databaseParameters.Add(new ParameterFieldValueTypeItem()
                                    {
                                        ParameterName = fieldname,
                                        Value = data[fieldname],
                                        ValueType = typeof(string)
                                    });
                                }
                            }
                            else if (resource.Properties[fieldname].Type == BasicType.BasicDateTimeType)
                            {
                                string replaceValue;
                                if (propertyResourceKeysIsNullOrEmpty == false
                                   && fieldReplaced && propertyResourceKeys.TryGetValue(fieldname, out replaceValue))
                                {
                                    databaseParameters.Add(new ParameterFieldValueTypeItem()
                                    {
                                        ParameterName = fieldname,
                                        Value = replaceValue,
                                        ValueType = typeof(DateTime)
                                    });
                                }
                                else
                                {
                                    databaseParameters.Add(new ParameterFieldValueTypeItem()
                                    {
                                        ParameterName = fieldname,
                                        Value = data[fieldname],
                                        ValueType = typeof(DateTime)
                                    });
                                }
                            }
                            else if (resource.Properties[fieldname].Type == BasicType.BasicBooleanType)
                            {
                                string replaceValue;
                                if (propertyResourceKeysIsNullOrEmpty == false
                                   && fieldReplaced && propertyResourceKeys.TryGetValue(fieldname, out replaceValue))
                                {
                                    // Booleans are stored as -1 for true and 0 for false in a
                                    // short parameter; Convert.ToBoolean accepts "True" or "false"
                                    // strings here.
                                    databaseParameters.Add(new ParameterFieldValueTypeItem()
                                    {
                                        ParameterName = fieldname,
                                        Value = Convert.ToBoolean(replaceValue) ? -1 : 0,
                                        ValueType = typeof(short)
                                    });
                                }
                                else
                                {
                                    // A null posted boolean stays null instead of becoming 0.
                                    databaseParameters.Add(new ParameterFieldValueTypeItem()
                                    {
                                        ParameterName = fieldname,
                                        Value = data[fieldname] == null ? data[fieldname] : Convert.ToBoolean(data[fieldname]) ? -1 : 0,
                                        ValueType = typeof(short)
                                    });
                                }
                            }
                            else if (dbField.DataType == typeof(Byte) && resource.Properties[fieldname].Type == BasicType.BasicInt32Type)
                            {
                                // Covers a byte column exposed as Int32, where the parameter type
                                // follows the column rather than the resource type.
                                string replaceValue;
                                if (propertyResourceKeysIsNullOrEmpty == false
                                   && fieldReplaced && propertyResourceKeys.TryGetValue(fieldname, out replaceValue))
                                {
                                    databaseParameters.Add(new ParameterFieldValueTypeItem()
                                    {
                                        ParameterName = fieldname,
                                        Value = replaceValue,
                                        ValueType = dbField.DataType
                                    });
                                }
                                else
                                {
                                    databaseParameters.Add(new ParameterFieldValueTypeItem()
                                    {
                                        ParameterName = fieldname,
                                        Value = data[fieldname],
                                        ValueType = dbField.DataType
                                    });
                                }
                            }
                            else
                            {
                                // All other types take the resource property's system type as the
                                // parameter type.
                                string replaceValue;
                                if (propertyResourceKeysIsNullOrEmpty == false
                                    && fieldReplaced && propertyResourceKeys.TryGetValue(fieldname, out replaceValue))
                                {
                                    databaseParameters.Add(new ParameterFieldValueTypeItem()
                                    {
                                        ParameterName = fieldname,
                                        Value = replaceValue,
                                        ValueType = ((BasicType)resource.Properties[fieldname].Type).SystemType
                                    });
                                }
                                else
                                {
                                    databaseParameters.Add(new ParameterFieldValueTypeItem()
                                    {
                                        ParameterName = fieldname,
                                        Value = data[fieldname],
                                        ValueType = ((BasicType)resource.Properties[fieldname].Type).SystemType
                                    });
                                }
                            }

                            //Store data in proper column
                            if (sbCommandColumn.Length > 0)
                                sbCommandColumn.Append(", ");
                            // Both lists already hold at least the Nummer entry at this point, so
                            // the comma is always added.
                            if (sbCommandValue.Length > 0)
                                sbCommandValue.Append(", ");
                            sbCommandColumn.AppendFormat("{0}", dbField.Name);
                            sbCommandValue.AppendFormat("@{0}", dbField.Name);
                            if (propertyResourceKeysIsNullOrEmpty == false
                               && fieldReplaced)
                            {
                                // Removing the key ensures the literal pass below only handles
                                // replacement values for fields that were not posted.
                                propertyResourceKeys.Remove(fieldname);
                            }
                        }
                    }
                }

                // Replacement keys whose fields were not posted are written as inline literals,
                // since no parameter exists for them.
                if (propertyResourceKeysIsNullOrEmpty == false)
                {
                    foreach (KeyValuePair<string, string> field in propertyResourceKeys)
                    {
                        ColumnInfo dbField = columns.FirstOrDefault(c => c.Name.Equals(field.Key));
                        // The same column match and postable, non-unique-key rule as the parameter
                        // loop applies, so keys without a matching column are dropped silently.
                        if (dbField != null && resource.Properties[field.Key].CanPost && !resource.Properties[field.Key].IsUniqueKey)
                        {

                            object usedValue = null;
                            if (resource.Properties[field.Key].Type == BasicType.BasicStringType)
                            {
                                if (dbField.DataType == typeof(Guid))
                                {
                                    dbField.MaxLength = Guid.NewGuid().ToString().Length;
                                }

                                if (field.Value.Length > dbField.MaxLength)
                                {
                                    throw new Exception(string.Format("The content of '{0}' is too long. Maxlength={1}", field.Key, dbField.MaxLength));
                                }
                                // Quotes are doubled inline here, which has the same effect as
                                // SqlEscape.
                                usedValue = string.Format("'{0}'", field.Value.Replace("'", "''"));
                            }
                            else if (resource.Properties[field.Key].Type == BasicType.BasicDateTimeType)
                            {
                                // The value is parsed with DateTime.Parse using the current
                                // culture and written in an ISO-like form, year-month-day, then T,
                                // then hours, minutes, seconds and milliseconds, inside quotes.
                                usedValue = string.Format("'{0:yyyy-MM-dd}T{0:HH:mm:ss.fff}'", DateTime.Parse(field.Value));
                            }
                            else if (resource.Properties[field.Key].Type == BasicType.BasicBooleanType)
                            {
                                // The same -1 and 0 mapping as the boolean parameters.
                                usedValue = Convert.ToBoolean(field.Value) ? -1 : 0;
                            }
                            else if (dbField.DataType == typeof(Byte) && resource.Properties[field.Key].Type == BasicType.BasicInt32Type)
                            {
                                usedValue = Convert.ToByte(field.Value);
                            }
                            else
                            {
                                // A null value becomes the SQL keyword NULL when appended below.
                                usedValue = field.Value == null ? null : string.Format("'{0}'", SqlEscape(field.Value));
                            }

                            //Store data in proper column
                            if (sbCommandColumn.Length > 0)
                                sbCommandColumn.Append(", ");
                            if (sbCommandValue.Length > 0)
                                sbCommandValue.Append(", ");
                            sbCommandColumn.AppendFormat("{0}", dbField.Name);
                            sbCommandValue.AppendFormat("{0}", usedValue ?? "NULL");
                        }
                    }
                }

                // The returned value list therefore reads " Values(...)" with a leading space,
                // ready to follow the column list.
                sbCommandColumn.Append(")");
                sbCommandValue.Append(")");



                // The compare condition keeps a trailing space, and when an auto-increment column
                // exists it contains "@NewAutoID", which the consumer must bind.
                return new ResourceControllerResult(sbCompareQuery.ToString(),
                                                    sbCommandColumn.ToString(),
                                                    sbCommandValue.ToString(),
                                                    hasAutoIncrement,
                                                    databaseParameters
                                                   );

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Uses input mask 421 to decide which Nummer values may be auto-numbered and asks
        /// FreeClassNumber for the next free key within the Mandant. It returns an empty string
        /// when no key is found, and throws when Nummer is missing or has a disallowed form.
        /// </summary>
        private string ResolveNewKey(IDataContainer data)
        {
            int maskType;
            // The mask's Presets prefix is the only prefix under which a non-empty Nummer is
            // accepted.
            InputMask mask = _mandant.GetInputMask(421);
            string nr = data.ContainsField("Nummer") ? Convert.ToString(data["Nummer"]) : string.Empty;

            // Checked after nr is read, so a missing field never reaches the indexer.
            if (!data.ContainsField("Nummer"))
            {
                // 'Nummer' ist ein Pflichtfeld
                throw new ArgumentException("Pflichttfeld nicht vorhanden.", "Nummer");
            }

            string searchFilter = string.Format("KHKMitarbeiter.Mandant={0}", _mandant.Id);
            string nextFreeKey = string.Empty;

            nr = string.IsNullOrEmpty(nr) ? string.Empty : nr;

            // bei leerer Nummer, '*' oder vorgewähltem Preset
            if (nr.StartsWith(mask.Presets, StringComparison.Ordinal) || nr.Equals("*") || string.IsNullOrWhiteSpace(nr))
            {
                // Every accepted form uses the same mask type; any other value throws.
                maskType = 421;
            }
            else
                throw new ArgumentException(string.Format("Nur leere Nummern, Nummern mit '*' oder Nummern mit einem Preset von '{0}' sind erlaubt. Erhalten: '{1}'", mask.Presets, nr), "Nummer");


            // The filter limits the free-key search to rows of the current Mandant.
            if (FreeClassNumber.EvaluateNextFreeKey(_mandant, nr, "Nummer", _table, searchFilter, maskType, ref nextFreeKey))
            {
                double numericPart;
                // If the digits after the prefix parse to zero, the last character becomes "1";
                // for example, prefix MA and key MA000 give MA001. Only the final character
                // changes, so a zero counter never becomes the key.
                if (nextFreeKey.Length > mask.Presets.Length && double.TryParse(nextFreeKey.Substring(mask.Presets.Length), out numericPart) && Math.Abs(numericPart) < double.Epsilon)
                    nextFreeKey = string.Concat(nextFreeKey.Substring(0, nextFreeKey.Length - 1), "1");
                return nextFreeKey;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Works on a clone, so the caller's container is never changed.
        /// </summary>
        private static DataContainer ValidateFixMandatoryFields(DataContainer data)
        {
            DataContainer validatedData = data.Clone<DataContainer>();
            // A missing or null Aktiv defaults to true, which later becomes -1 if the column is
            // posted.
            if (!validatedData.ContainsField("Aktiv") || validatedData["Aktiv"] == null)
            {
                validatedData["Aktiv"] = true;
            }
            // Matchcode must be present, non-null and not whitespace; each case throws an
            // ArgumentException naming the field.
            if (!validatedData.ContainsField("Matchcode") || validatedData["Matchcode"] == null)
            {
                throw new ArgumentException("Matchcode wurde nicht übergeben", "Matchcode");
            }
            else if (string.IsNullOrWhiteSpace(validatedData["Matchcode"].ToString()))
            {
                throw new ArgumentException("Matchcode darf nicht leer sein.", "Matchcode");
            }
            return validatedData;
        }

        /// <summary>
        /// Returns a validated clone; when isUpdateValidation is true, the record's own Nummer is
        /// excluded from the uniqueness checks. BuildQuery calls it with false.
        /// </summary>
        public DataContainer ValidateAdditionalFields(DataContainer data, bool isUpdateValidation)
        {
            DataContainer validatedData = data.Clone<DataContainer>();


            if (validatedData.ContainsField("ExterneNummer"))
            {//Validate if "ExterneNummer" is not already assigned
                // Null or negative values become 0, which means no external number and is not
                // checked for uniqueness.
                if (validatedData["ExterneNummer"] == null || Convert.ToInt32(validatedData["ExterneNummer"]) < 0)
                    validatedData["ExterneNummer"] = 0;

                // During an update, the row with this Nummer is excluded from the duplicate search
                // so a record does not conflict with itself.
                string mitarbeiterNummer = isUpdateValidation ? validatedData["Nummer"].ToString() : string.Empty;

                int externalNumber = Convert.ToInt32(validatedData["ExterneNummer"]);
                string holdingNummer;
                // Zero skips the check entirely, so several records may share ExterneNummer 0.
                if (externalNumber != 0 && ValidExterneNummer(mitarbeiterNummer, externalNumber, out holdingNummer) == false)
                {
                    throw new ArgumentException(string.Format("ExterneNummer '{0}' ist bereits einem anderen Mitarbeiter '{1}' zugewiesen.", externalNumber, holdingNummer), "ExterneNummer");
                }
            }

            // A blank or null plan number is accepted without a lookup.
            if (validatedData.ContainsField("Schichtplannummer") && validatedData["Schichtplannummer"] != null)
            {//Validate if Schichtkalender exists
                string schichtPlanNummer = validatedData["Schichtplannummer"].ToString();
                if (string.IsNullOrWhiteSpace(schichtPlanNummer) == false)
                {
                    // Only plans of this Mandant with IstBetriebskalender=0 count as existing.
                    string schichtPlanFilter = string.Format("PlanId='{0}' And Mandant={1} and IstBetriebskalender=0", SqlEscape(schichtPlanNummer), _mandant.Id);
                    bool schichtkalender = ((GenericDevice)_mandant.MainDevice).Lookup.RowExists("PlanId", "KHKPpsSchichtkalender", schichtPlanFilter);
                    if (schichtkalender == false)
                    {
                        throw new ArgumentException((string.Format("Schichtplannummer '{0}' existiert nicht.", schichtPlanNummer)), "Schichtplannummer");
                    }
                }
            }

            if (validatedData.ContainsField("Geschlecht") && validatedData["Geschlecht"] != null)
            {//Validate the value range of 'Geschlecht'
                // Only integers 0 and 1 pass; any other number throws, and a value that cannot be
                // converted to Int32 throws from Convert.
                if (validatedData["Geschlecht"] == null || Convert.ToInt32(validatedData["Geschlecht"]) < 0 || Convert.ToInt32(validatedData["Geschlecht"]) > 1)
                {
                    throw new ArgumentException("Wert von Geschlecht muss 1=männlich, 2=weiblich oder NULL sein.", "Geschlecht");
                }
            }

            // Unlike the lookups below, a blank UserName is not skipped and is still checked for
            // uniqueness.
            if (validatedData.ContainsField("UserName") && validatedData["UserName"] != null)
            {//Validate if "UserName" is not already assigned
                string userName = validatedData["UserName"].ToString();

                string mitarbeiterNummer = isUpdateValidation ? validatedData["Nummer"].ToString() : string.Empty;

                string holdingNummer;
                // A conflict reports the Nummer of the record that already holds the UserName.
                if (ValidUserName(mitarbeiterNummer, userName, out holdingNummer) == false)
                {
                    throw new ArgumentException(string.Format("UserName '{0}' ist bereits einem anderen Mitarbeiter '{1}' zugewiesen.", userName, holdingNummer), "UserName");
                }
            }

            if (validatedData.ContainsField("Kostenstelle") && validatedData["Kostenstelle"] != null)
            {//Validate if Kostenstelle exists
                string kostenstelleNummer = validatedData["Kostenstelle"].ToString();
                if (string.IsNullOrWhiteSpace(kostenstelleNummer) == false)
                {
                    // Kostenstelle and Kostentraeger share KHKKostenstellen; this lookup requires
                    // KstPreset 'T'.
                    string kostenstelleFilter = string.Format("KstStelle='{0}' And Mandant={1} and KstPreset='T'", SqlEscape(kostenstelleNummer), _mandant.Id);
                    bool kostenstelle = ((GenericDevice)_mandant.MainDevice).Lookup.RowExists("KstStelle", "KHKKostenstellen", kostenstelleFilter);
                    if (kostenstelle == false)
                    {
                        throw new ArgumentException((string.Format("Kostenstelle '{0}' existiert nicht.", kostenstelleNummer)), "Kostenstelle");
                    }
                }
            }

            if (validatedData.ContainsField("Kostentraeger") && validatedData["Kostentraeger"] != null)
            {//Validate if Kostentraeger exists
                string kostentraegerNummer = validatedData["Kostentraeger"].ToString();
                if (string.IsNullOrWhiteSpace(kostentraegerNummer) == false)
                {
                    // Same table as Kostenstelle, but only rows with KstPreset 'R' count.
                    string kostentraegerFilter = string.Format("KstStelle='{0}' And Mandant={1} and KstPreset='R'", SqlEscape(kostentraegerNummer), _mandant.Id);
                    bool kostentraeger = ((GenericDevice)_mandant.MainDevice).Lookup.RowExists("KstStelle", "KHKKostenstellen", kostentraegerFilter);
                    if (kostentraeger == false)
                    {
                        throw new ArgumentException((string.Format("Kostentraeger '{0}' existiert nicht.", kostentraegerNummer)), "Kostentraeger");
                    }
                }
            }



            return validatedData;
        }

        /// <summary>
        /// Returns true when no other row of the Mandant has this ExterneNummer; otherwise it
        /// returns false and sets holdingNummer to the Nummer of one such row.
        /// </summary>
        private bool ValidExterneNummer(string nummer, int externeNummer, out string holdingNummer)
        {
            holdingNummer = string.Empty;
            bool isExterneNummerValid = false;
            // The with(readUncommitted) hint is placed after the table name through the {2} slot,
            // so the check also sees rows from transactions that have not yet committed.
            string sqlQuery = string.Format("SELECT Top(1) Nummer FROM KHKMitarbeiter {2} WHERE Mandant={0} AND ExterneNummer = {1} AND Nummer <> '{3}'", _mandant.Id, externeNummer, "with(readUncommitted)", SqlEscape(nummer));

            using (IGenericReader dbValue = ((GenericDevice)_mandant.MainDevice).GenericConnection.ExecuteReader(sqlQuery))
            {
                // No rows means the number is free; this exit returns before any row is read.
                if (dbValue.HasRows == false)
                {
                    isExterneNummerValid = true;
                    return isExterneNummerValid;
                }
                else if (dbValue.Read())
                {
                    // TOP(1) means only one conflicting Nummer is reported, even if several exist.
                    holdingNummer = dbValue.GetString("Nummer");
                }
            }
            return isExterneNummerValid;

        }

        /// <summary>
        /// Works like ValidExterneNummer, but compares UserName as an escaped string literal.
        /// </summary>
        private bool ValidUserName(string nummer, string userName, out string holdingNummer)
        {
            holdingNummer = string.Empty;
            bool isUserNameValid = false;
            // With a read-uncommitted hint, rows from uncommitted transactions also count as
            // conflicts.
            string sqlQuery = string.Format("SELECT Top(1) Nummer FROM KHKMitarbeiter {2} WHERE Mandant={0} AND UserName = '{1}' AND Nummer <> '{3}'", _mandant.Id, SqlEscape(userName), "with(readUncommitted)", SqlEscape(nummer));

            using (IGenericReader dbValue = ((GenericDevice)_mandant.MainDevice).GenericConnection.ExecuteReader(sqlQuery))
            {
                if (dbValue.HasRows == false)
                {
                    isUserNameValid = true;
                    return isUserNameValid;
                }
                else if (dbValue.Read())
                {
                    holdingNummer = dbValue.GetString("Nummer");
                }
            }
            return isUserNameValid;

        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' SQL literal; null stays null.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
