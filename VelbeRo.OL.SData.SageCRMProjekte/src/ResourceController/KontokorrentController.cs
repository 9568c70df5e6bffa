/*
 * Builds the parts of an SQL insert into KHKKontokorrent for one posted record and returns them in
 * a ResourceControllerResult. The parts are a column list, a matching value list, an and-joined
 * condition text that identifies the new row, a flag for an auto-increment column, and the
 * parameters to bind. Fixed columns come first: Mandant, then the TAN column where the table has
 * one, then Kto, whose value ResolveNewKey draws from the next free number of a number range.
 * Posted DataContainer fields follow as @-parameters, with values from the optional
 * propertyResourceKeys dictionary taking precedence. Dictionary keys left without a posted field
 * are appended last, mostly as literals.
 */
namespace VelbeRo.OL.SData.SageCRMProjekte.ResourceController
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using VelbeRo.OL.SData.Shared;
    using VelbeRo.OL.SData.Shared.OfficeLine;
    using Sagede.Core.Data;
    using Sagede.OfficeLine.Engine;
    using Sagede.OfficeLine.Data;
    using Sagede.OfficeLine.Data.Entities.Main;
    using Sagede.OfficeLine.Data.Schema;
    using Sagede.Shared.SData.Schema;
    using VelbeRo.OL.SData.Shared.InternalLogger;

    /// <summary>
    /// Holds the Mandant whose Id, TAN and input masks feed every statement this instance builds;
    /// the field is readonly, so one instance serves one Mandant.
    /// </summary>
    public class KontokorrentController
    {
        private readonly Mandant _mandant;

        public KontokorrentController(Mandant mandant)
        {
            _mandant = mandant;
        }

        public ResourceControllerResult BuildQuery(DataContainer data, ResourceDefinition resource)
        {
            // Without key overrides every value comes from the DataContainer, and the second pass
            // over leftover keys does not run.
            return BuildQuery(data, resource, null);
        }

        public ResourceControllerResult BuildQuery(DataContainer data, ResourceDefinition resource, Dictionary<string, string> propertyResourceKeys)
        {
            var cmdInsert = new StringBuilder();
            var cmdInsertValues = new StringBuilder();
            var cmdInto = new StringBuilder();
            var cmdValues = new StringBuilder();
            var prms = new List<ParameterFieldValueTypeItem>();
            // True only for a non-null, non-empty dictionary, so an empty dictionary behaves
            // exactly like null.
            var bUsePassedKeys = propertyResourceKeys?.Any() == true;

            // Set for the first auto-increment column among the posted fields only; a later
            // auto-increment column adds no further condition.
            bool receiveAutoID = false;

            try
            {
                ITableInfo ti = null;
                ITableInfo metadata = null;
                try
                {
                    // metadata decides which fixed columns are written (Mandant, TAN), while ti
                    // supplies the column names, types and lengths that the posted fields are
                    // checked against.
                    metadata = MainEntityTableInfo.Instance.GetTableInfo("KHKKontokorrent");
                    ti = _mandant.MainDevice.SchemaInfoProvider.GetTableInfo("KHKKontokorrent");
                }
                catch (KeyNotFoundException)
                {
                    throw;
                }

                // Materialized once, so each field lookup below searches the same list by exact,
                // case-sensitive name.
                var columnInfos = ti.Columns.ToList();

                // As the first column, Mandant opens both lists; for Mandant 1 the builders hold
                // '(Mandant', ' Values( 1' and the condition 'Mandant=1 '.
                if (metadata.SupportsMandantColumn)
                {
                    if (cmdInto.Length == 0)
                    {
                        cmdInto.Append("(");
                    }
                    cmdInto.Append("Mandant");
                    if (cmdValues.Length == 0)
                    {
                        cmdValues.Append(" Values(");
                    }
                    cmdValues.AppendFormat(" {0}", _mandant.Id);
                    cmdInsert.AppendFormat("Mandant={0} ", _mandant.Id);
                }

                // Later columns follow one pattern: open the list with '(' or ' Values(' if it is
                // still empty, otherwise separate with ', ', and join conditions with 'and '.
                if (metadata.SupportsTanColumn && metadata.TanColumn != null)
                {
                    cmdInto.Append(cmdInto.Length == 0 ? "(" : ", ");
                    cmdValues.Append(cmdValues.Length == 0 ? " Values(" : ", ");
                    cmdInto.AppendFormat("{0}", metadata.TanColumn.Name);
                    var tan = _mandant.GetTan(metadata.Name);

                    // The TAN is quoted only for a string column, so TAN 5 is written as '5' there
                    // and as 5 for a numeric column; the same literal goes into the condition.
                    string tanLiteral = metadata.TanColumn.DataType == typeof(string) ? $"'{tan}'" : tan.ToString();
                    cmdValues.AppendFormat("{0}", tanLiteral);
                    if (cmdInsert.Length > 0)
                    {
                        cmdInsert.Append("and ");
                    }
                    cmdInsert.AppendFormat("{0}={1} ", metadata.TanColumn.Name, tanLiteral);
                }

                // The account number is computed before any posted field is read; a null, empty or
                // blank result is logged and thrown, naming the requested KtoArt.
                string sKey = ResolveNewKey(data);
                if (string.IsNullOrWhiteSpace(sKey))
                {
                    DevInternalLogger.LogError(string.Format("Neue Kto - Nummer für {0} konnte nicht generiert werden", data["KtoArt"]));
                    throw new InvalidOperationException(string.Format("Neue Kto - Nummer für {0} konnte nicht generiert werden", data["KtoArt"]));
                }

                cmdInto.Append(cmdInto.Length == 0 ? "(" : ", ");
                cmdValues.Append(cmdValues.Length == 0 ? " Values(" : ", ");
                cmdInto.Append("Kto");
                // Kto goes in as a quoted literal in both the values and the condition, for
                // example 'D00001' and Kto='D00001'.
                cmdValues.AppendFormat("'{0}'", sKey);
                if (cmdInsert.Length > 0)
                {
                    cmdInsert.Append("and ");
                }
                cmdInsert.AppendFormat("{0}='{1}' ", "Kto", sKey);

                // A posted field is written only when a column of exactly that name exists and its
                // resource property allows posting and is not a unique key; names without a column
                // are skipped silently.
                foreach (var fieldname in data.FieldNames)
                {
                    var @field = columnInfos.FirstOrDefault(c => c.Name.Equals(fieldname));

                    if (@field != null)
                    {
                        // This check runs before the CanPost check, so an auto-increment column
                        // adds the @NewAutoID condition even when its own value is not inserted.
                        if (@field.IsAutoIncrement && receiveAutoID == false)
                        {
                            receiveAutoID = true;
                            if (cmdInsert.Length > 0)
                            {
                                cmdInsert.Append("and ");
                            }
                            cmdInsert.AppendFormat("{0}=@{1} ", @field.Name, "NewAutoID");
                        }

                        if (resource.Properties[fieldname].CanPost && !resource.Properties[fieldname].IsUniqueKey)
                        {
                            var hasPassedValue = false;
                            // Together with bUsePassedKeys this decides, in each type branch,
                            // whether the dictionary string or the DataContainer value is bound.
                            hasPassedValue = propertyResourceKeys != null && propertyResourceKeys.ContainsKey(fieldname);

                            string 
                                outputPassedValue;
                            if (resource.Properties[fieldname].Type == BasicType.BasicStringType)
                            {
                                if (@field.DataType == typeof(Guid))
                                {
                                    // For a Guid column the limit becomes the length of a Guid's
                                    // default text form, 36, so the string is checked against that
                                    // rather than the schema length.
                                    @field.MaxLength = Guid.NewGuid().ToString().Length;
                                }
                                if (bUsePassedKeys && hasPassedValue && propertyResourceKeys.TryGetValue(fieldname, out outputPassedValue))
                                {
                                    // The dictionary string is measured as is; one character over
                                    // MaxLength throws before any parameter is added.
                                    if (outputPassedValue.Length > @field.MaxLength)
                                    {
                                        throw new Exception(string.Format("The content of '{0}' is too long. Maxlength={1}", fieldname, @field.MaxLength));
                                    }
                                    prms.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = outputPassedValue, ValueType = typeof(string) });
                                }
                                else
                                {
                                    // A null DataContainer value passes the length check and is
                                    // bound as null.
                                    if (data[fieldname] != null && data[fieldname].ToString().Length > @field.MaxLength)
                                    {
                                        throw new Exception(string.Format("The content of '{0}' is too long. Maxlength={1}", fieldname, @field.MaxLength));
                                    }
                                    prms.Add(new ParameterFieldValueTypeItem
                                    {
                                        ParameterName = fieldname,
                                        Value = data[fieldname],
                                        ValueType = typeof(string)
                                    });
                                }
                            }
                            else if (resource.Properties[fieldname].Type == BasicType.BasicDateTimeType)
                            {
                                if (bUsePassedKeys && hasPassedValue && propertyResourceKeys.TryGetValue(fieldname, out outputPassedValue))
                                {
                                    // The dictionary text is bound unparsed, typed as DateTime.
                                    prms.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = outputPassedValue, ValueType = typeof(DateTime) });
                                }
                                else
                                {
                                    prms.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname], ValueType = typeof(DateTime) });
                                }
                            }
                            else if (resource.Properties[fieldname].Type == BasicType.BasicBooleanType)
                            {
                                if (bUsePassedKeys && hasPassedValue && propertyResourceKeys.TryGetValue(fieldname, out outputPassedValue))
                                {
                                    // Booleans are stored as short -1 for true and 0 for false,
                                    // e.g. 'True' gives -1; Convert.ToBoolean accepts only
                                    // true/false text in any case and throws a FormatException on
                                    // other strings.
                                    prms.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = Convert.ToBoolean(outputPassedValue) ? -1 : 0, ValueType = typeof(short) });
                                }
                                else
                                {
                                    // A null value stays null, typed as short, instead of becoming
                                    // 0.
                                    prms.Add(data[fieldname] == null
                                        ? new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname], ValueType = typeof(short) }
                                        : new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = Convert.ToBoolean(data[fieldname]) ? -1 : 0, ValueType = typeof(short) });
                                }
                            }
                            else if (@field.DataType == typeof(byte) && resource.Properties[fieldname].Type == BasicType.BasicInt32Type)
                            {
                                if (bUsePassedKeys && hasPassedValue && propertyResourceKeys.TryGetValue(fieldname, out outputPassedValue))
                                {
                                    // An Int32 resource property on a byte column is bound with
                                    // the column's byte type, not Int32.
                                    prms.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = outputPassedValue, ValueType = @field.DataType });
                                }
                                else
                                {
                                    prms.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname], ValueType = @field.DataType });
                                }
                            }
                            else
                            {
                                if (bUsePassedKeys && hasPassedValue && propertyResourceKeys.TryGetValue(fieldname, out outputPassedValue))
                                {
                                    // Every other type is bound with the CLR type of the
                                    // property's BasicType.
                                    prms.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = outputPassedValue, ValueType = ((BasicType)resource.Properties[fieldname].Type).SystemType });
                                }
                                else
                                {
                                    prms.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname], ValueType = ((BasicType)resource.Properties[fieldname].Type).SystemType });
                                }
                            }

                            // Kto has already been written, so both builders are non-empty here
                            // and each field is appended after ', '.
                            if (cmdInto.Length > 0)
                            {
                                cmdInto.Append(", ");
                            }
                            if (cmdValues.Length > 0)
                            {
                                cmdValues.Append(", ");
                            }
                            cmdInto.AppendFormat("{0}", @field.Name);
                            // The placeholder uses the column name, which equals the parameter
                            // name because the lookup matched the field name exactly.
                            cmdValues.AppendFormat("@{0}", @field.Name);

                            if (bUsePassedKeys && hasPassedValue)
                            {
                                // Removing consumed keys changes the caller's dictionary and
                                // leaves only keys without a posted field for the pass below.
                                propertyResourceKeys.Remove(fieldname);
                            }
                        }
                    }
                }

                // Second pass over leftover keys: strings, dates, booleans and byte values go in
                // as literals, and only the remaining types become @-parameters.
                if (bUsePassedKeys)
                {
                    foreach (var field in propertyResourceKeys)
                    {
                        var columnInfo = columnInfos.FirstOrDefault(c => c.Name.Equals(field.Key));

                        if (columnInfo != null && resource.Properties[field.Key].CanPost && !resource.Properties[field.Key].IsUniqueKey)
                        {
                            object value = null;
                            if (resource.Properties[field.Key].Type == BasicType.BasicStringType)
                            {
                                if (columnInfo.DataType == typeof(Guid))
                                {
                                    columnInfo.MaxLength = Guid.NewGuid().ToString().Length;
                                }
                                if (field.Value.Length > columnInfo.MaxLength)
                                {
                                    throw new Exception(string.Format("The content of '{0}' is too long. Maxlength={1}", field.Key, columnInfo.MaxLength));
                                }
                                // Single quotes are doubled, so it's becomes 'it''s'.
                                value = string.Format("'{0}'", field.Value.Replace("'", "''"));
                            }
                            else if (resource.Properties[field.Key].Type == BasicType.BasicDateTimeType)
                            {
                                // DateTime.Parse uses the current culture; the result is written
                                // in the form 'yyyy-MM-ddTHH:mm:ss.fff'.
                                value = string.Format("'{0:yyyy-MM-dd}T{0:HH:mm:ss.fff}'", DateTime.Parse(field.Value));
                            }
                            else if (resource.Properties[field.Key].Type == BasicType.BasicBooleanType)
                            {
                                value = Convert.ToBoolean(field.Value) ? -1 : 0;
                            }
                            else if (columnInfo.DataType == typeof(byte) && resource.Properties[field.Key].Type == BasicType.BasicInt32Type)
                            {
                                // Convert.ToByte throws for numbers outside 0 to 255 and for
                                // non-numeric text.
                                value = Convert.ToByte(field.Value);
                            }
                            else
                            {
                                prms.Add(new ParameterFieldValueTypeItem { ParameterName = columnInfo.Name, Value = field.Value, ValueType = ((BasicType)resource.Properties[field.Key].Type).SystemType });
                                value = string.Format("@{0}", columnInfo.Name);
                            }

                            if (cmdInto.Length > 0)
                            {
                                cmdInto.Append(", ");
                            }
                            if (cmdValues.Length > 0)
                            {
                                cmdValues.Append(", ");
                            }
                            cmdInto.AppendFormat("{0}", columnInfo.Name);
                            cmdValues.AppendFormat("{0}", value ?? "NULL");
                        }
                    }
                }

                // Both lists are closed here; the condition text gets no bracket and keeps its
                // trailing space.
                cmdInto.Append(")");
                cmdValues.Append(")");

                // When receiveAutoID is true the condition refers to @NewAutoID, which is not
                // among the parameters in prms.
                return new ResourceControllerResult(cmdInsert.ToString(), cmdInto.ToString(), cmdValues.ToString(), receiveAutoID, prms);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Finds the next free Kto for the requested KtoArt within the current Mandant through
        /// FreeClassNumber, and returns an empty string when no key is found.
        /// </summary>
        private string ResolveNewKey(DataContainer data)
        {
            // Kontokorrent - CreateNewKey Methode such die passende Kto Maske; Default für Debitoren
            int iMask;
            // sKto holds the Kto value from the request and is passed to the
            // key search as the starting number.
            string sKto = data.ContainsField("Kto") ? Convert.ToString(data["Kto"]) : string.Empty;
            // KtoArt is read when present; without KtoArt the type falls back to D.
            string sKundenArt = data.ContainsField("KtoArt") ? Convert.ToString(data["KtoArt"]) : "D";
            if (string.IsNullOrEmpty(sKundenArt))
                sKundenArt = "D"; // Wird ein leerer Kontoart Parameter im Sdata Request mitgegeben, so wird KtoArt=D als default gesetzt

            _mandant.GetInputMask(101);
            _mandant.GetInputMask(102);

            // The filter limits the number search to rows of this Mandant and KtoArt, with quotes
            // in KtoArt doubled; for KtoArt D it ends in KtoArt='D'.
            string sFilter = $"KHKKontokorrent.Mandant={_mandant.Id} And KHKKontokorrent.KtoArt='{sKundenArt.Replace("'", "''")}'";
            string sKey = string.Empty;
            if (string.IsNullOrEmpty(sKto))
            {
                sKto = string.Empty;
            }
            // Only an exact, case-sensitive 'D' picks mask 101; any other KtoArt, lowercase 'd'
            // included, uses 102.
            if (sKundenArt == "D")
            {
                iMask = 101;
            }
            else
            {
                iMask = 102;
            }

            // Die Basis Methode zum Berechnen der nächsten freien Nr = CreateNewKeyFunction( SKONr, KtoArt )'
            // ist aber immer noch falsch und führt zu Fehlern. Ich habe ein vorhandenes Nummernkreis Tool verwendet!
            if (!FreeClassNumber.EvaluateNextFreeKey(_mandant, sKto, "Kto", "KHKKontokorrent", sFilter, iMask, ref sKey))
            {
                // A failed search yields an empty key, which BuildQuery turns into an exception.
                return string.Empty;
            }
            // When the digits after the mask's preset come to zero, the last character
            // becomes 1, e.g. D00000 turns into D00001.
            double numericPart;
            // The preset length of the chosen mask marks where the numeric part of the key starts.
            int presetLength = _mandant.GetInputMask(iMask).Presets.Length;
            // Keys no longer than the preset, or whose remainder is not numeric, are returned
            // unchanged; the zero test against double.Epsilon matches only an exact zero.
            if (sKey.Length > presetLength && double.TryParse(sKey.Substring(presetLength), out numericPart) && Math.Abs(numericPart) < double.Epsilon)
            {
                sKey = sKey.Substring(0, sKey.Length - 1) + "1";
            }
            return sKey;
        }

        /// <summary>
        /// Returns a copy made by Clone with no field changed.
        /// </summary>
        private DataContainer ValidateFixMandatoryFields(DataContainer data)
        {
            var newData = data.Clone<DataContainer>();

            return newData;
        }

    }
}
