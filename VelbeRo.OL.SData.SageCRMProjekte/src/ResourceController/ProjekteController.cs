/*
 * Builds the parts of an SQL insert for one new row of KHKProjekte for a single Mandant: a column
 * list, a values list, a where clause that finds the inserted row again, and a list of parameter
 * values. BuildQuery first adds the Mandant and Tan columns when the table info supports them. It
 * then calls ValidateFixMandatoryFields to check and complete a copy of the incoming data, and
 * ResolveNewKey to get the Projektnummer. After that it walks the data fields, then any entries of
 * propertyResourceKeys that are still left. A value in propertyResourceKeys wins over the data
 * value for the same field, and each used key is removed from the dictionary, so the second pass
 * only sees keys with no matching data field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using VelbeRo.OL.SData.Shared;
using VelbeRo.OL.SData.Shared.InternalLogger;
using VelbeRo.OL.SData.Shared.OfficeLine;
using Sagede.Core.Data;
using Sagede.OfficeLine.Data.Entities;
using Sagede.OfficeLine.Data.Entities.Main;
using Sagede.OfficeLine.Data.Schema;
using Sagede.Shared.SData.Schema;
using Mandant = Sagede.OfficeLine.Engine.Mandant;

namespace VelbeRo.OL.SData.SageCRMProjekte.ResourceController
{
    public class ProjekteController
    {
        /// <summary>
        /// The Mandant supplies the Id for every where clause, plus schema info, Tans, the input
        /// mask and the row lookups.
        /// </summary>
        private readonly Mandant _mandant;
        /// <summary>
        /// Used both for the two table-info lookups and as the table name for free-key resolution.
        /// </summary>
        private const string _table = "KHKProjekte";

        public ProjekteController(Mandant mandant)
        {
            _mandant = mandant;
        }

        /// <summary>
        /// With no property values, customFieldsExists is false and every column value comes from
        /// data alone.
        /// </summary>
        public ResourceControllerResult BuildQuery(DataContainer data, ResourceDefinition resource)
        {
            return BuildQuery(data, resource, null);
        }

        /// <summary>
        /// propertyResourceKeys is changed in place: each key that matches a posted data field is
        /// removed, so the caller's dictionary is smaller afterwards.
        /// </summary>
        public ResourceControllerResult BuildQuery(DataContainer data, ResourceDefinition resource, Dictionary<string, string> propertyResourceKeys)
        {
            var whereBuilder = new StringBuilder();
            var fieldNameBuilder = new StringBuilder();
            var valueBuilder = new StringBuilder();

            ITableInfo tableInfo = null;
            ITableInfo customTableInfo = null;

            // Collects one entry for each @placeholder written into the values list, typed for the
            // later command.
            var valueList = new List<ParameterFieldValueTypeItem>();
            var customFieldsExists = propertyResourceKeys != null && propertyResourceKeys.Any();
            // Ensures that only the first auto-increment column found among the data fields adds
            // an @NewAutoID term to the where clause; the flag is passed into the result.
            var newAutoInserted = false;
            
            // A KeyNotFoundException from either table-info lookup is rethrown as is, so a missing
            // table definition reaches the caller.
            try
            {
                customTableInfo = MainEntityTableInfo.Instance.GetTableInfo(_table);
                tableInfo = _mandant.MainDevice.SchemaInfoProvider.GetTableInfo(_table);
            }
            catch (KeyNotFoundException)
            {
                throw;
            }


            // Data field names are matched against these columns by exact, case-sensitive name; a
            // field with no matching column is ignored.
            var columns = tableInfo.Columns.ToList();

            // Both builders are still empty here, so Mandant always opens the lists. For Mandant
            // Id 123 the parts become "(Mandant", " Values( 123" and "Mandant=123 ".
            if (customTableInfo.SupportsMandantColumn)
            {
                if (fieldNameBuilder.Length == 0)
                    fieldNameBuilder.Append("(");

                fieldNameBuilder.Append("Mandant");

                if (valueBuilder.Length == 0)
                    valueBuilder.Append(" Values(");

                valueBuilder.AppendFormat(" {0}", _mandant.Id);

                whereBuilder.AppendFormat("Mandant={0} ", _mandant.Id);
            }

            // The new Tan goes into both the values list and the where clause, so the inserted row
            // can be found by it.
            if (customTableInfo.SupportsTanColumn && customTableInfo.TanColumn != null)
            {
                if (fieldNameBuilder.Length == 0)
                    fieldNameBuilder.Append("(");
                else
                    fieldNameBuilder.Append(", ");

                if (valueBuilder.Length == 0)
                    valueBuilder.Append(" Values(");
                else
                    valueBuilder.Append(", ");

                fieldNameBuilder.AppendFormat("{0}", customTableInfo.TanColumn.Name);

                var newTan = _mandant.GetTan(customTableInfo.Name);

                // String Tan columns get the value quoted. Tan 57 becomes '57' for a string column
                // and 57 otherwise.
                var val = customTableInfo.TanColumn.DataType == typeof(string) ? string.Format("'{0}'", newTan) : newTan.ToString();

                valueBuilder.AppendFormat("{0}", val);

                if (whereBuilder.Length > 0)
                    whereBuilder.Append("and ");

                whereBuilder.AppendFormat("{0}={1} ", customTableInfo.TanColumn.Name, val);
            }

            //validation of mandatory fields
            data = ValidateFixMandatoryFields(data);

            //Resolve Projektnummer
            var projektnummer = ResolveNewKey(data);

            // data now points to the validated clone. An empty key means EvaluateNextFreeKey
            // reported failure or produced nothing.
            if (string.IsNullOrWhiteSpace(projektnummer))
            {
                DevInternalLogger.LogError("Projekt Key konnte nicht validiert/generiert werden!");
                throw new InvalidOperationException("Projekt Key konnte nicht validiert/generiert werden!");
            }

            // The separator check keeps the list well formed whether or not Mandant or Tan were
            // added before.
            if (fieldNameBuilder.Length == 0)
                fieldNameBuilder.Append("(");
            else
                fieldNameBuilder.Append(", ");

            if (valueBuilder.Length == 0)
                valueBuilder.Append(" Values(");
            else
                valueBuilder.Append(", ");

            fieldNameBuilder.Append("Projektnummer");
            // Single quotes are doubled inside the literal, so O'Neil becomes 'O''Neil'.
            valueBuilder.AppendFormat("'{0}'", projektnummer.Replace("'", "''"));

            if (whereBuilder.Length > 0)
                whereBuilder.Append("and ");

            // Adds the key to the where clause as well, so together with Mandant and Tan it finds
            // the new row.
            whereBuilder.AppendFormat("{0}='{1}' ", "Projektnummer", projektnummer.Replace("'", "''"));

            //Autofelder 
            foreach (var fieldname in data.FieldNames)
            {
                // From here on the lists are never empty, because Projektnummer is already in
                // them.
                var column = columns.FirstOrDefault(c => c.Name.Equals(fieldname));

                if (column != null)
                {
                    //Autofeld (zb.Nummer)
                    if (column.IsAutoIncrement && !newAutoInserted)
                    {
                        // The first auto-increment column is matched in the where clause against
                        // an @NewAutoID parameter rather than a literal, since its value only
                        // exists after the insert.
                        newAutoInserted = true;

                        if (whereBuilder.Length > 0)
                            whereBuilder.Append("and ");

                        whereBuilder.AppendFormat("{0}=@{1} ", column.Name, "NewAutoID");
                    }

                    // Only postable properties that are not unique keys get a column; unique keys
                    // such as the already handled Projektnummer are not written twice.
                    if (resource.Properties[fieldname].CanPost && !resource.Properties[fieldname].IsUniqueKey)
                    {
                        var isKeyInProperties = false;

                        if (customFieldsExists)
                        {
                            // Decides whether the value is taken from propertyResourceKeys instead
                            // of data for this field.
                            isKeyInProperties = propertyResourceKeys.ContainsKey(fieldname);
                        }

                        string value;

                        if (resource.Properties[fieldname].Type == BasicType.BasicStringType)
                        {
                            if (column.DataType == typeof(Guid))
                            {
                                // This sets MaxLength on the shared column object to the length of
                                // a default-format Guid string (36), so Guid columns are checked
                                // against that length.
                                column.MaxLength = Guid.NewGuid().ToString().Length;
                            }

                            if (customFieldsExists && isKeyInProperties && (propertyResourceKeys.TryGetValue(fieldname, out value)))
                            {
                                // A value longer than the column throws before any parameter is
                                // added.
                                if (value.Length > column.MaxLength)
                                {
                                    throw new Exception(string.Format("The content of '{0}' is too long. Maxlength={1}", fieldname, column.MaxLength));
                                }

                                valueList.Add(new ParameterFieldValueTypeItem()
                                {
                                    ParameterName = fieldname,
                                    Value = value,
                                    ValueType = typeof(string)
                                });
                            }
                            else
                            {
                                // A null data value skips the length check and is passed through
                                // as null. With MaxLength 10, an 11-character value throws.
                                if (data[fieldname] != null)
                                {
                                    if (data[fieldname].ToString().Length > column.MaxLength)
                                    {
                                        throw new Exception(string.Format("The content of '{0}' is too long. Maxlength={1}", fieldname, column.MaxLength));
                                    }
                                }

                                valueList.Add(new ParameterFieldValueTypeItem()
                                {
                                    ParameterName = fieldname,
                                    Value = data[fieldname],
                                    ValueType = typeof(string)
                                });
                            }


                        }
                        else if (resource.Properties[fieldname].Type == BasicType.BasicDateTimeType)
                        {
                            // The dictionary value is passed as its raw string, marked as
                            // DateTime; turning it into a date is up to whoever consumes the
                            // parameter list.
                            if (customFieldsExists && isKeyInProperties && (propertyResourceKeys.TryGetValue(fieldname, out value)))
                            {
                                valueList.Add(new ParameterFieldValueTypeItem()
                                {
                                    ParameterName = fieldname,
                                    Value = value,
                                    ValueType = typeof(DateTime)
                                });
                            }
                            else
                            {
                                valueList.Add(
                                    new ParameterFieldValueTypeItem()
                                    {
                                        ParameterName = fieldname,
                                        Value = data[fieldname],
                                        ValueType = typeof(DateTime)
                                    });
                            }
                        }
                        //Bool
                        else if (resource.Properties[fieldname].Type == BasicType.BasicBooleanType)
                        {
                            if (customFieldsExists && isKeyInProperties && (propertyResourceKeys.TryGetValue(fieldname, out value)))
                            {
                                // Booleans are stored as short, -1 for true and 0 for false.
                                // Convert.ToBoolean on a string only accepts "True" or "False" in
                                // any casing; "1" throws a FormatException.
                                valueList.Add(new ParameterFieldValueTypeItem()
                                {
                                    ParameterName = fieldname,
                                    Value = Convert.ToBoolean(value) ? -1 : 0,
                                    ValueType = typeof(short)
                                });
                            }
                            else
                            {
                                valueList.Add(
                                    new ParameterFieldValueTypeItem()
                                    {
                                        ParameterName = fieldname,
                                        Value = data[fieldname] == null ? data[fieldname] : (Convert.ToBoolean(data[fieldname]) ? -1 : 0),
                                        ValueType = typeof(short)
                                    });
                            }
                        }
                        else if (column.DataType == typeof(byte) && (resource.Properties[fieldname].Type == BasicType.BasicInt32Type))
                        {
                            // A byte column exposed as Int32 gets the byte type, so the parameter
                            // matches the column instead of the resource type.
                            if (customFieldsExists && isKeyInProperties && (propertyResourceKeys.TryGetValue(fieldname, out value)))
                            {
                                valueList.Add(new ParameterFieldValueTypeItem()
                                {
                                    ParameterName = fieldname,
                                    Value = value,
                                    ValueType = column.DataType
                                });
                            }
                            else
                            {
                                valueList.Add(new ParameterFieldValueTypeItem()
                                {
                                    ParameterName = fieldname,
                                    Value = data[fieldname],
                                    ValueType = column.DataType
                                });
                            }
                        }
                        else if (customFieldsExists && isKeyInProperties && (propertyResourceKeys.TryGetValue(fieldname, out value)))
                        {
                            // Any other type takes its parameter type from the resource property's
                            // BasicType.
                            valueList.Add(new ParameterFieldValueTypeItem()
                            {
                                ParameterName = fieldname,
                                Value = value,
                                ValueType = ((BasicType)resource.Properties[fieldname].Type).SystemType
                            });
                        }
                        else
                        {
                            valueList.Add(new ParameterFieldValueTypeItem()
                            {
                                ParameterName = fieldname,
                                Value = data[fieldname],
                                ValueType = ((BasicType)resource.Properties[fieldname].Type).SystemType
                            });
                        }

                        // Both lists are non-empty at this point, so a comma is always added.
                        if (fieldNameBuilder.Length > 0) fieldNameBuilder.Append(", ");
                        if (valueBuilder.Length > 0) valueBuilder.Append(", ");

                        fieldNameBuilder.AppendFormat("{0}", column.Name);
                        // The placeholder uses the column name while the parameter uses the field
                        // name; they are equal because the column was matched by exact name.
                        valueBuilder.AppendFormat("@{0}", column.Name);

                        if (customFieldsExists && isKeyInProperties)
                        {
                            // Removing the key keeps the second pass below from adding this column
                            // again.
                            propertyResourceKeys.Remove(fieldname);
                        }
                    }
                }
            }

            //!!all entity keys that are not in fields
            if (customFieldsExists)
            {
                // Covers property values whose field is missing from data. String, date, boolean
                // and byte values are written inline as literals; only other types go through
                // parameters.
                foreach (var field in propertyResourceKeys)
                {
                    var column = columns.FirstOrDefault(c => c.Name.Equals(field.Key));

                    // This pass uses the same skip rules as the data pass: no column, not
                    // postable, or unique key.
                    if (column == null || !resource.Properties[field.Key].CanPost ||
                        resource.Properties[field.Key].IsUniqueKey) continue;

                    var value = (object)null;

                    if (resource.Properties[field.Key].Type == BasicType.BasicStringType)
                    {
                        if (column.DataType == typeof(Guid))
                        {
                            column.MaxLength = Guid.NewGuid().ToString().Length;
                        }

                        // The same length rule as in the data pass applies, with Guid columns also
                        // set to 36 characters.
                        if (field.Value.Length > column.MaxLength)
                        {
                            throw new Exception(string.Format("The content of '{0}' is too long. Maxlength={1}", field.Key, column.MaxLength));
                        }

                        // The value is inlined as a quoted literal with its quotes doubled.
                        value = string.Format("'{0}'", field.Value.Replace("'", "''"));
                    }
                    else if (resource.Properties[field.Key].Type == BasicType.BasicDateTimeType)
                    {
                        // DateTime.Parse uses the current culture and throws on text it cannot
                        // read. The result is a quoted literal with date, a T separator and the
                        // time to milliseconds.
                        value = string.Format("'{0:yyyy-MM-dd}T{0:HH:mm:ss.fff}'", DateTime.Parse(field.Value));
                    }
                    //Bool
                    else if (resource.Properties[field.Key].Type == BasicType.BasicBooleanType)
                    {
                        // Inlined as -1 or 0, matching the short encoding used in the data pass.
                        value = Convert.ToBoolean(field.Value) ? -1 : 0;
                    }
                    else if (column.DataType == typeof(byte) && (resource.Properties[field.Key].Type == BasicType.BasicInt32Type))
                    {
                        // Convert.ToByte throws an OverflowException for values outside 0 to 255.
                        value = Convert.ToByte(field.Value);
                    }
                    else
                    {
                        valueList.Add(new ParameterFieldValueTypeItem()
                        {
                            ParameterName = field.Key,
                            Value = field.Value,
                            ValueType = ((BasicType)resource.Properties[field.Key].Type).SystemType
                        });

                        // The value goes to valueList, and only its placeholder goes into the
                        // values text.
                        value = "@" + column.Name;
                    }

                    if (fieldNameBuilder.Length > 0) fieldNameBuilder.Append(", ");
                    if (valueBuilder.Length > 0) valueBuilder.Append(", ");

                    fieldNameBuilder.AppendFormat("{0}", column.Name);
                    valueBuilder.AppendFormat("{0}", value ?? "NULL");
                }
            }

            // Closes both lists. A typical result is "(Mandant, Projektnummer, Matchcode)" with "
            // Values( 123, 'P0001', @Matchcode)".
            fieldNameBuilder.Append(")");
            valueBuilder.Append(")");

            // The where clause keeps a trailing space from the last term.
            return new ResourceControllerResult(whereBuilder.ToString(), fieldNameBuilder.ToString(),
                                                valueBuilder.ToString(), newAutoInserted, valueList);
        }

        /// <summary>
        /// Returns the next free Projektnummer for this Mandant, or an empty string when
        /// FreeClassNumber.EvaluateNextFreeKey returns false. The request must contain a
        /// Projektnummer field, and its value must be blank, "*", or start with the input mask
        /// presets.
        /// </summary>
        private string ResolveNewKey(IDataContainer data)
        {
            //Mask Presets
            const int presets = 420;

            // The mask's Presets are both the required prefix of a supplied number and the length
            // of the prefix that is cut off before the zero check below.
            var mask = _mandant.GetInputMask(Sagede.OfficeLine.Shared.InputMaskType.Projektnummer);

            // A missing field yields an empty string here, but the next check throws in that case
            // anyway.
            var projektnummer = data.ContainsField("Projektnummer") ? Convert.ToString(data["Projektnummer"]) : string.Empty;

            if (!data.ContainsField("Projektnummer"))
                throw new ArgumentException(@"Pflichttfeld nicht vorhanden.", "Projektnummer");

            string where = string.Format("KHKProjekte.Mandant={0}", _mandant.Id);
            var number = string.Empty;

            // A null value is turned into an empty string, so the checks below never see null.
            if (string.IsNullOrEmpty(projektnummer))
                projektnummer = string.Empty;

            // With presets "P", the values "P123", "*" and "" are accepted, while "X1" throws.
            // Empty presets accept any value, because every string starts with "".
            if (!projektnummer.StartsWith(mask.Presets, StringComparison.Ordinal) && !projektnummer.Equals("*") && !string.IsNullOrWhiteSpace(projektnummer))
                throw new ArgumentException(string.Format(@"Nur leere Nummern, Nummern mit '*' oder Nummern mit einem Preset von '{0}' sind erlaubt. Erhalten: '{1}'", mask.Presets, projektnummer), "Projektnummer");

            // The where clause limits the free-key search to rows of this Mandant; the presets
            // constant is passed on unchanged.
            if (!FreeClassNumber.EvaluateNextFreeKey(_mandant, projektnummer, "Projektnummer", _table, where, presets, ref number))
                return string.Empty;

            double numericPart;
            // If the part after the presets parses as zero, the last character becomes "1", so
            // presets "P" and result "P000" give "P001". A part that does not parse, or an empty
            // one, leaves the number as it is.
            if (number.Length > mask.Presets.Length && double.TryParse(number.Substring(mask.Presets.Length), out numericPart) && Math.Abs(numericPart) < double.Epsilon)
                number = string.Concat(number.Substring(0, number.Length - 1), "1");

            return number;
        }

        /// <summary>
        /// Works on a clone, so the caller's container is not changed. It fills in Aktiv,
        /// Rechnungsempfaenger, Projektbeginn and Aenderung, and throws an ArgumentException for
        /// missing Matchcode or Auftraggeber, or for accounts or cost centres that cannot be found
        /// for this Mandant.
        /// </summary>
        private DataContainer ValidateFixMandatoryFields(DataContainer data)
        {
            // BuildQuery continues with this clone, so the defaults set here become ordinary data
            // fields in the insert.
            var container = data.Clone<DataContainer>();

            if (!container.ContainsField("Aktiv") || container["Aktiv"] == null)
            {
                // A missing or null Aktiv defaults to true.
                container["Aktiv"] = true;
            }

            // A missing or null Matchcode throws, and the next check also rejects one that is only
            // whitespace.
            if (!container.ContainsField("Matchcode") || container["Matchcode"] == null)
            {
                throw new ArgumentException(@"Matchcode wurde nicht übergeben", "Matchcode");
            }

            if (string.IsNullOrWhiteSpace(container["Matchcode"].ToString()))
            {
                throw new ArgumentException(@"Matchcode darf nicht leer sein.", "Matchcode");
            }

            //Auftraggeber zwingend
            if (!container.ContainsField("Auftraggeber") || container["Auftraggeber"] == null)
            {
                throw new ArgumentException(@"Auftraggeber wurde nicht übergeben", "Auftraggeber");
            }

            const string aTable = "KHKKontokorrent";

            // Auftraggeber must exist in KHKKontokorrent as an account with KtoArt 'D' for this
            // Mandant.
            var auftraggeber = container["Auftraggeber"].ToString();

            if (string.IsNullOrWhiteSpace(auftraggeber))
            {
                throw new ArgumentException(@"Auftraggeber darf nicht leer sein.", "Auftraggeber");
            }

            // The account number goes into the condition as a literal with its single quotes
            // doubled.
            var where = "Kto='" + auftraggeber.Replace("'", "''") + "' And " +
                        "Mandant=" + _mandant.Id + " and KtoArt='D'";

            if (!_mandant.MainDevice.Lookup.RowExists("Kto", aTable, @where))
            {
                throw new ArgumentException(string.Format(@"Auftraggeber '{0}' existiert nicht.", auftraggeber), "Auftraggeber");
            }

            //Rechnungsempfänger optional
            //wenn eingegeben dann muss dieser auch vorhanden sein, sonst wird der Auftraggeber genommen...
            var rechnungsempfänger = string.Empty;

            if (container.ContainsField("Rechnungsempfaenger") && container["Rechnungsempfaenger"] != null)
            {
                rechnungsempfänger = container["Rechnungsempfaenger"].ToString();
            }

            // Without a Rechnungsempfaenger, the value is taken from the Auftraggeber account's
            // Rechnungsempfaenger column, or from Auftraggeber itself if that is blank.
            if (string.IsNullOrWhiteSpace(rechnungsempfänger))
            {
                where = "Kto='" + auftraggeber.Replace("'", "''") + "' And " +
                        "Mandant=" + _mandant.Id + " and KtoArt='D'";

                rechnungsempfänger = _mandant.MainDevice.Lookup.GetString("Rechnungsempfaenger", aTable, @where, string.Empty);

                if (string.IsNullOrWhiteSpace(rechnungsempfänger))
                    rechnungsempfänger = auftraggeber;

                // Written back so the data pass in BuildQuery picks it up like a supplied field.
                container["Rechnungsempfaenger"] = rechnungsempfänger;
            }
            else
            {
                //Rechnungsempfänger muss vorhanden sein...
                where = "Kto='" + rechnungsempfänger.Replace("'", "''") + "' And " +
                       "Mandant=" + _mandant.Id + " and KtoArt='D'";

                // A supplied Rechnungsempfaenger must pass the same account check as the
                // Auftraggeber.
                if (!_mandant.MainDevice.Lookup.RowExists("Kto", aTable, @where))
                {
                    throw new ArgumentException(string.Format(@"Rechnungsempfaenger '{0}' existiert nicht.", rechnungsempfänger), "Rechnungsempfaenger");
                }
            }
            
            if (!container.ContainsField("Projektbeginn") || container["Projektbeginn"] == null)
            {
                // Projektbeginn defaults to today's date with no time part.
                container["Projektbeginn"] = DateTime.Now.Date;
            }

            //Aenderung für append immer überschreiben
            container["Aenderung"] = DateTime.Now;

            const string kstTable = "KHKKostenstellen";

            // A blank or null Kostenstelle is skipped; any other value must exist in
            // KHKKostenstellen with KstPreset 'T'.
            if (container.ContainsField("Kostenstelle") && container["Kostenstelle"] != null)
            {
                var kostenstelle = container["Kostenstelle"].ToString();

                if (!string.IsNullOrWhiteSpace(kostenstelle))
                {
                    where = "KstStelle='" + kostenstelle.Replace("'", "''") + "' And " +
                           "Mandant=" + _mandant.Id + " and KstPreset='T'";

                    if (!_mandant.MainDevice.Lookup.RowExists("KstStelle", kstTable, @where))
                    {
                        throw new ArgumentException(string.Format(@"Kostenstelle '{0}' existiert nicht.", kostenstelle), "Kostenstelle");
                    }
                }
            }

            // Kostentraeger is checked in the same table, with KstPreset 'R'.
            if (container.ContainsField("Kostentraeger") && container["Kostentraeger"] != null)
            {
                var kostenstelle = container["Kostentraeger"].ToString();

                if (!string.IsNullOrWhiteSpace(kostenstelle))
                {
                    where = "KstStelle='" + kostenstelle.Replace("'", "''") + "' And " +
                           "Mandant=" + _mandant.Id + " and KstPreset='R'";

                    if (!_mandant.MainDevice.Lookup.RowExists("KstStelle", kstTable, @where))
                    {
                        throw new ArgumentException(string.Format(@"Kostentraeger '{0}' existiert nicht.", kostenstelle), "Kostentraeger");
                    }
                }
            }


            // The clone now holds every default set above.
            return container;
        }

    }
}
