/*
 * Turns one SData post for a KHKKontokorrent record into the parts of a SQL insert for the current
 * Mandant: a column list, a value list, a where clause matching the inserted row, and ADO
 * parameters. BuildQuery sets the fixed columns first: Mandant, then the TAN column when the table
 * has one, then Kto, whose value ResolveNewKey takes from the next free number. It then adds every
 * postable, non-key DataContainer field whose name matches a table column. Optional
 * propertyResourceKeys replace posted values as parameters, and keys not used that way are
 * appended afterwards as inline literals. The Mandant given to the constructor supplies the id,
 * TAN, schema and input masks for all of this.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VelbeRo.OL.SData.Shared.InternalLogger;
using VelbeRo.OL.SData.Shared.OfficeLine;
using Sagede.Core.Data;
using Sagede.OfficeLine.Data.Entities.Main;
using Sagede.OfficeLine.Engine;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.Shared.ResourceController
{
    /// <summary>
    /// Diese Klasse ist eine Middleware und ist Bindeglied zwischen SDATA und OL. Die Funktionalität kann verschoben oder entfernt werden,
    /// weil in Echt die OL - Komponenten direkt nutzbar sind ohne zwischenschaltung
    /// </summary>
    public class KontokorrentController
    {
        /// <summary>
        /// Mandant whose id, TAN, schema provider and input masks feed every query built here; the
        /// constructor sets it and nothing changes it afterwards.
        /// </summary>
        readonly Mandant _mandant;

        public KontokorrentController(Mandant mandant)
        {
            _mandant = mandant;
        }

        /// <summary>
        /// Erstellt aus dem übergebenen SDATA-Request eine Insert-Anweisung. SDATA überliefert nur die zu setzenden Felder, Reihenfolge
        /// der Verarbeitung ist im Gegensatz zum OL-Prinzip egal. Da SData derzeit noch unvollständig ist, müssen Nummern,
        /// Datums und Guid - Felder ggf per Hard - Code hier ergänzt werden.
        /// </summary>
        public ResourceControllerResult BuildQuery(DataContainer data, ResourceDefinition resource)
        {
            // Passes no override keys, so only the DataContainer values and the fixed Mandant, TAN
            // and Kto columns end up in the insert.
            return BuildQuery(data, resource, null);
        }

        /// <summary>
        /// Erstellt aus dem übergebenen SDATA-Request eine Insert-Anweisung. SDATA überliefert nur die zu setzenden Felder, Reihenfolge
        /// der Verarbeitung ist im Gegensatz zum OL-Prinzip egal. Da SData derzeit noch unvollständig ist, müssen Nummern,
        /// Datums und Guid - Felder ggf per Hard - Code hier ergänzt werden.
        /// propertyResourceKeys sind zusätzliche Felder,
        /// die nicht bzw nur indirekt über den ObjektKey angesprochen werden.
        /// </summary>
        public ResourceControllerResult BuildQuery(DataContainer data, ResourceDefinition resource, Dictionary<string, string> propertyResourceKeys)
        {
            // The where clause repeats the fixed key values, and the auto-increment condition if
            // there is one, so it matches the inserted row. The two insert builders grow in step,
            // and whichever column comes first writes the opening bracket.
            var sbWhere = new StringBuilder();
            var sbInsertFields = new StringBuilder();
            var sbInsertValues = new StringBuilder();
            var @params = new List<ParameterFieldValueTypeItem>();
            // Set once here. Removing entries later in the field loop does not change it; the
            // second loop then runs over whatever keys are left.
            var existsPropertyKeys = propertyResourceKeys != null && propertyResourceKeys.Any();
            // Becomes true when a posted field maps to an auto-increment column. It is returned in
            // the result together with a where clause that then refers to @NewAutoID.
            var updatedAutoincrementField = false;

            try
            {
                // Informationen holen
                Sagede.OfficeLine.Data.Schema.ITableInfo tableInfo = null;
                Sagede.OfficeLine.Data.Schema.ITableInfo schemaInfoKontokorrent;

                try
                {
                    // Two table descriptions are used. The entity table info decides the Mandant
                    // and TAN columns, and the device schema info gives the column list with
                    // types, lengths and auto-increment flags.
                    tableInfo = MainEntityTableInfo.Instance.GetTableInfo("KHKKontokorrent");
                    schemaInfoKontokorrent = _mandant.MainDevice.SchemaInfoProvider.GetTableInfo("KHKKontokorrent");
                }
                catch (KeyNotFoundException)
                {
                    throw;
                }

                // Built once, because it is searched by name for every posted field and for every
                // leftover override key.
                var kontokorrentColumns = schemaInfoKontokorrent.Columns.ToList();

                // Sonstige Mussfelder
                if (tableInfo.SupportsMandantColumn)
                {
                    // Mandant is always the first entry, so it opens both lists, and its id is
                    // written as a bare number. For example, Mandant 1 gives "(Mandant", " Values(
                    // 1" and "Mandant=1 ".
                    if (sbInsertFields.Length == 0) sbInsertFields.Append("(");
                    sbInsertFields.Append("Mandant");

                    if (sbInsertValues.Length == 0) sbInsertValues.Append(" Values(");
                    sbInsertValues.AppendFormat(" {0}", _mandant.Id);

                    sbWhere.AppendFormat("Mandant={0} ", _mandant.Id);
                }

                if (tableInfo.SupportsTanColumn && (tableInfo.TanColumn != null))
                {
                    sbInsertFields.Append(sbInsertFields.Length == 0 ? "(" : ", ");
                    sbInsertValues.Append(sbInsertValues.Length == 0 ? " Values(" : ", ");

                    sbInsertFields.AppendFormat("{0}", tableInfo.TanColumn.Name);
                    // The TAN the Mandant returns for this table name goes into both the insert
                    // and the where clause, so both carry the same value. A string-typed TAN
                    // column gets it in single quotes.
                    var tan = _mandant.GetTan(tableInfo.Name);
                    var sTan = (tableInfo.TanColumn.DataType == typeof(string)) ? string.Format("'{0}'", tan) : tan.ToString();
                    sbInsertValues.AppendFormat("{0}", sTan);

                    // Every where condition after the first is joined with "and ", and each
                    // condition ends in a space. For example: "Mandant=1 and <tan column>=7 ".
                    if (sbWhere.Length > 0) sbWhere.Append("and ");
                    sbWhere.AppendFormat("{0}={1} ", tableInfo.TanColumn.Name, sTan);
                }

                // Massgebliche Felder, welche nicht Teil der DataContainer waren
				var newKey = ResolveNewKey(data);
                // Kto is never taken straight from the posted fields. ResolveNewKey returns the
                // next free number or an empty string, and an empty result is logged and stops the
                // whole build with an InvalidOperationException.
                if (string.IsNullOrWhiteSpace(newKey))
                {
                    DevInternalLogger.LogError($"Neue Kto - Nummer für {data["KtoArt"]} konnte nicht generiert werden");
                    throw new InvalidOperationException($"Neue Kto - Nummer für {data["KtoArt"]} konnte nicht generiert werden");
                }

                sbInsertFields.Append(sbInsertFields.Length == 0 ? "(" : ", ");
                sbInsertValues.Append(sbInsertValues.Length == 0 ? " Values(" : ", ");

                sbInsertFields.Append("Kto");
                // The key is written as a literal, so single quotes are doubled. For example, a
                // key O'1 becomes 'O''1'.
                sbInsertValues.AppendFormat("'{0}'", newKey.Replace("'", "''"));

                if (sbWhere.Length > 0) sbWhere.Append("and ");
                sbWhere.AppendFormat("{0}='{1}' ", "Kto", newKey.Replace("'", "''"));

                foreach (var fieldname in data.FieldNames)
                {
                    // Statt SData-Prefix, einfach nur den OL-Spaltennamen nutzen
                    var schemaColumn = kontokorrentColumns.FirstOrDefault(c => c.Name.Equals(fieldname));
                    // Fields are matched to columns by exact, case-sensitive name. A field without
                    // a matching column is skipped with no error.
                    if (schemaColumn != null)
                    {
                        // Only the first auto-increment column found adds a condition. It compares
                        // against @NewAutoID, a parameter that is not part of the list built here.
                        if ((schemaColumn.IsAutoIncrement) && (!updatedAutoincrementField))
                        {
                            updatedAutoincrementField = true;
                            if (sbWhere.Length > 0) sbWhere.Append("and ");
                            sbWhere.AppendFormat("{0}=@{1} ", schemaColumn.Name, "NewAutoID");
                        }

                        //IsUniqueKey - Felder wurden von der IDENTIFIER - Routine bereits ergänzt
                        if (resource.Properties[fieldname].CanPost && !resource.Properties[fieldname].IsUniqueKey)
                        {
                            // Only fields the resource allows to post and that are not unique keys
                            // get a column. If propertyResourceKeys holds the same name, that
                            // value replaces the DataContainer value for the parameter.
                            var isPropertyResourceKey = false;
                            isPropertyResourceKey = (propertyResourceKeys != null && propertyResourceKeys.ContainsKey(fieldname));

                            if (resource.Properties[fieldname].Type == BasicType.BasicStringType)
                            {
                                // For Guid columns, MaxLength on the schema column object is set
                                // to 36, the length of Guid.NewGuid().ToString(), so the length
                                // check below accepts a Guid string.
                                if (schemaColumn.DataType == typeof(Guid))
                                {
                                    // Im Vorhinein den Wert für Guid - neu bestimmen
                                    schemaColumn.MaxLength = Guid.NewGuid().ToString().Length;
                                }

                                // Strings are checked against the column's MaxLength before
                                // binding. For example, with MaxLength 10 an 11-character value
                                // throws an exception naming the field. A null data value skips
                                // the check.
                                string propertyResourceKey;
                                if (existsPropertyKeys && isPropertyResourceKey && propertyResourceKeys.TryGetValue(fieldname, out propertyResourceKey))
                                {
                                    if (propertyResourceKey.Length > schemaColumn.MaxLength)
                                        throw new Exception($"The content of '{fieldname}' is too long. Maxlength={schemaColumn.MaxLength}");

                                    @params.Add(new ParameterFieldValueTypeItem() { ParameterName = fieldname, Value = propertyResourceKey, ValueType = typeof(string) });
                                }
                                else
                                {
                                    // Prüfe die maximale Feldlänge
                                    if ((data[fieldname] != null) && (data[fieldname].ToString().Length > schemaColumn.MaxLength))
                                        throw new Exception($"The content of '{fieldname}' is too long. Maxlength={schemaColumn.MaxLength}");

                                    @params.Add(new ParameterFieldValueTypeItem() { ParameterName = fieldname, Value = data[fieldname], ValueType = typeof(string) });
                                }
                            }
                            else if (resource.Properties[fieldname].Type == BasicType.BasicDateTimeType)
                            {
                                // Dates are bound with DateTime as the declared type. An override
                                // is passed on as its raw string.
                                if (existsPropertyKeys && isPropertyResourceKey && propertyResourceKeys.TryGetValue(fieldname, out var propertyResourceKey))
                                    @params.Add(new ParameterFieldValueTypeItem() { ParameterName = fieldname, Value = propertyResourceKey, ValueType = typeof(DateTime) });
                                else
                                    @params.Add(new ParameterFieldValueTypeItem() { ParameterName = fieldname, Value = data[fieldname], ValueType = typeof(DateTime) });
                            }
                            else if (resource.Properties[fieldname].Type == BasicType.BasicBooleanType)
                            {
                                // Booleans are stored as Int16, with true as -1 and false as 0. A
                                // null data value stays null. An override string goes through
                                // Convert.ToBoolean, which throws on text other than true or
                                // false.
                                if (existsPropertyKeys && isPropertyResourceKey && propertyResourceKeys.TryGetValue(fieldname, out var propertyResourceKey))
                                    @params.Add(new ParameterFieldValueTypeItem() { ParameterName = fieldname, Value = Convert.ToBoolean(propertyResourceKey) ? -1 : 0, ValueType = typeof(Int16) });
                                else
                                    @params.Add(new ParameterFieldValueTypeItem() { ParameterName = fieldname, Value = data[fieldname] == null ? data[fieldname] : (Convert.ToBoolean(data[fieldname]) ? -1 : 0), ValueType = typeof(Int16) });
                            }
                            else if (schemaColumn.DataType == typeof(Byte) && resource.Properties[fieldname].Type == BasicType.BasicInt32Type)
                            {
                                // An Int32 resource property backed by a Byte column is bound with
                                // the column's type instead of the resource type.
                                if (existsPropertyKeys && isPropertyResourceKey && propertyResourceKeys.TryGetValue(fieldname, out var propertyResourceKey))
                                    @params.Add(new ParameterFieldValueTypeItem() { ParameterName = fieldname, Value = propertyResourceKey, ValueType = schemaColumn.DataType });
                                else
                                    @params.Add(new ParameterFieldValueTypeItem() { ParameterName = fieldname, Value = data[fieldname], ValueType = schemaColumn.DataType });
                            }
                            else
                            {
                                // Any other type is bound with the system type taken from the
                                // resource property's BasicType.
                                if (existsPropertyKeys && isPropertyResourceKey && propertyResourceKeys.TryGetValue(fieldname, out var propertyResourceKey))
                                    @params.Add(new ParameterFieldValueTypeItem() { ParameterName = fieldname, Value = propertyResourceKey, ValueType = ((BasicType)resource.Properties[fieldname].Type).SystemType });
                                else
                                    @params.Add(new ParameterFieldValueTypeItem() { ParameterName = fieldname, Value = data[fieldname], ValueType = ((BasicType)resource.Properties[fieldname].Type).SystemType });
                            }

                            // Kto is always present by this point, so every bound field is
                            // preceded by a comma. The value placeholder is @ plus the column
                            // name, which equals the parameter name because the column was found
                            // by exact name.
                            if (sbInsertFields.Length > 0) sbInsertFields.Append(", ");
                            if (sbInsertValues.Length > 0) sbInsertValues.Append(", ");

                            sbInsertFields.AppendFormat("{0}", schemaColumn.Name);
                            sbInsertValues.AppendFormat("@{0}", schemaColumn.Name);

                            //Propertykey abschließend wieder aus der Auflistung abziehen, weil schon verarbeitet
                            if (existsPropertyKeys && isPropertyResourceKey)
                                propertyResourceKeys.Remove(fieldname);
                        }
                    }
                }


                // Und etwas hart verdrahtet abpuffern, weil nicht bekannt
                if (existsPropertyKeys)
                {
                    // Only override keys that had no posted field of the same name remain here.
                    // They must still match a column and be postable non-key properties, and they
                    // go into the value list as literals.
                    foreach (var field in propertyResourceKeys)
                    {
                        var schemaColumn = kontokorrentColumns.FirstOrDefault(c => c.Name.Equals(field.Key));
                        if (schemaColumn != null && resource.Properties[field.Key].CanPost && !resource.Properties[field.Key].IsUniqueKey)
                        {
                            // Nicht per ADO-Parameter einbinden
                            object value = null;

                            if (resource.Properties[field.Key].Type == BasicType.BasicStringType)
                            {
                                if (schemaColumn.DataType == typeof(Guid))
                                {
                                    // Im Vorhinein den Wert für Guid - neu bestimmen
                                    schemaColumn.MaxLength = Guid.NewGuid().ToString().Length;
                                }

                                // Prüfe die maximale Feldlänge
                                if ((field.Value.Length > schemaColumn.MaxLength))
                                    throw new Exception($"The content of '{field.Key}' is too long. Maxlength={schemaColumn.MaxLength}");

                                // Strings get the same length check as above and are then quoted,
                                // with single quotes doubled.
                                value = string.Format("'{0}'", field.Value.Replace("'", "''"));
                            }
                            else if (resource.Properties[field.Key].Type == BasicType.BasicDateTimeType)
                            {
                                // DateTime.Parse reads the text with the current culture and
                                // throws on text it cannot parse. The result is written as a
                                // quoted literal of the form 'yyyy-MM-ddTHH:mm:ss.fff'.
                                value = string.Format("'{0:yyyy-MM-dd}T{0:HH:mm:ss.fff}'", DateTime.Parse(field.Value));
                            }
                            else if (resource.Properties[field.Key].Type == BasicType.BasicBooleanType)
                            {
                                // Uses the same -1/0 encoding as the parameter path, written as a
                                // bare number.
                                value = Convert.ToBoolean(field.Value) ? -1 : 0;
                            }
                            else if (schemaColumn.DataType == typeof(Byte) && resource.Properties[field.Key].Type == BasicType.BasicInt32Type)
                            {
                                // Convert.ToByte throws when the text is not a whole number from 0
                                // to 255.
                                value = Convert.ToByte(field.Value);
                            }
                            else
                            {
                                // Other types go in as quoted text, and a null value becomes NULL
                                // through the fallback below.
                                value = field.Value == null ? null : string.Format("'{0}'", field.Value.Replace("'", "''"));
                            }

                            if (sbInsertFields.Length > 0) sbInsertFields.Append(", ");
                            if (sbInsertValues.Length > 0) sbInsertValues.Append(", ");

                            sbInsertFields.AppendFormat("{0}", schemaColumn.Name);
                            sbInsertValues.AppendFormat("{0}", value ?? "NULL");

                            
                        }
                    }
                }

                // Closes both lists; the where clause keeps its trailing space. For example, the
                // lists end up as "(Mandant, <tan column>, Kto, Name)" and " Values( 1, 7,
                // 'D10001', @Name)".
                sbInsertFields.Append(")");
                sbInsertValues.Append(")");

                return new ResourceControllerResult(
                    sbWhere.ToString(),
                    sbInsertFields.ToString(),
                    sbInsertValues.ToString(), updatedAutoincrementField, @params);
            }
            catch (Exception)
            {
                throw;
            }
        }

        // Tools
        private string ResolveNewKey(DataContainer data)
        {
            // A missing or null Kto becomes the empty string. A missing, null or empty KtoArt
            // falls back to "D".
            var kto = data.ContainsField("Kto") ? data["Kto"]?.ToString() : string.Empty;
            var ktoArt = data.ContainsField("KtoArt") ? data["KtoArt"]?.ToString() : "D";

            if (string.IsNullOrEmpty(ktoArt))
            {
                ktoArt = "D"; //Default Soll
            }

            // Filter that limits the number search to this Mandant and KtoArt, for example
            // "KHKKontokorrent.Mandant=1 And KHKKontokorrent.KtoArt='D'".
            var tableKeyName = $"KHKKontokorrent.Mandant={_mandant.Id} And KHKKontokorrent.KtoArt='{ktoArt.Replace("'", "''")}'";
            var ret = string.Empty;

            if (string.IsNullOrEmpty(kto))
            {
                kto = string.Empty;
            }

            int iMaskNr;
            // KtoArt "D" uses input mask 101 and any other value uses 102. The same mask number
            // later gives the preset length.
            if (ktoArt == "D")
            {
                iMaskNr = 101;
            }
            else
            {
                iMaskNr = 102;
            }

            // EvaluateNextFreeKey receives the posted Kto, possibly empty, and fills ret through
            // the ref argument. A false return gives the empty string, which BuildQuery rejects.
            if (!FreeClassNumber.EvaluateNextFreeKey(_mandant, kto, "Kto", "KHKKontokorrent", tableKeyName, iMaskNr, ref ret))
            {
                return string.Empty;
            }

            //Prüfziffer korrigieren
            // The digits after the mask's preset are checked, e.g. D00000 turns into D00001.
            var presetLength = _mandant.GetInputMask(iMaskNr).Presets.Length;
            // The last character is changed to 1 only when the part after the preset parses as
            // zero. For example, with preset length 1, "D00012" parses to 12 and stays as is. A
            // result no longer than the preset is returned unchanged.
            if (ret.Length > presetLength && double.TryParse(ret.Substring(presetLength), out var numericPart) && Math.Abs(numericPart) < double.Epsilon)
            {
                ret = ret.Substring(0, ret.Length - 1) + "1";
            }

            return ret;
		}

        private DataContainer ValidateFixMandatoryFields(DataContainer data)
        {
            return data.Clone();
        }
    }
}
