/*
 * Prepares the SQL pieces for inserting one project row into KHKProjekte from an SData data
 * container. BuildQuery first adds Mandant and TAN columns when the table supports them. It then
 * validates and completes the input through ValidateFixMandatoryFields and obtains the project
 * number from ResolveNewKey, which uses FreeClassNumber. Finally it appends every postable data
 * field as a typed parameter and every leftover supplied value as an inline literal. The column
 * list, the values list and a filter identifying the new row are built side by side and returned
 * together in a ResourceControllerResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Sagede.Core.Data;
using Sagede.OfficeLine;
using Sagede.OfficeLine.Data.Entities.Main;
using Sagede.OfficeLine.Data.Schema;
using Sagede.OfficeLine.Engine;
using Sagede.OfficeLine.Shared;
using Sagede.Shared.SData.Schema;
using VelbeRo.OL.SData.Shared.InternalLogger;
using VelbeRo.OL.SData.Shared.OfficeLine;

namespace VelbeRo.OL.SData.Shared.ResourceController
{
    /// <summary>
    /// Each instance serves the single Mandant given to the constructor. Every lookup and filter it
    /// builds is limited to that Mandant's Id.
    /// </summary>
    public class ProjekteController
    {
        private readonly Mandant _mandant;
        /// <summary>
        /// The metadata, TAN and key lookups all use this one table name.
        /// </summary>
        private const string Table = "KHKProjekte";

        public ProjekteController(Mandant mandant)
        {
            _mandant = mandant;
        }

        /// <summary>
        /// Building the sql part for parameterized query using the given data container and the additional default values
        /// </summary>
        /// <param name="data">Contains all properties and values (ResourceProperties)</param>
        /// <param name="resource">Resource Definition object for data validation</param>
        /// <returns></returns>
        public ResourceControllerResult BuildQuery(Sagede.Core.Data.DataContainer data, ResourceDefinition resource)
        {
            // Passes no supplied values, so only fields present in data are written.
            return BuildQuery(data, resource, null);
        }

        /// <summary>
        /// Building the sql part for parameterized query using the given data container and the additional default values
        /// </summary>
        /// <param name="data">Contains all properties and values (ResourceProperties)</param>
        /// <param name="resource">Resource Definition object for data validation</param>
        /// <param name="propertyResourceKeys">additional sql fields and their values (without resourced bindings drom datacontainer: Mandant, Tan, etc.)</param>
        /// <returns></returns>
        public ResourceControllerResult BuildQuery(Sagede.Core.Data.DataContainer data, ResourceDefinition resource, Dictionary<string, string> propertyResourceKeys)
        {
            // queryBuilder collects the row filter, fieldPart the column list "(...)" and
            // fieldPartValues the " Values(...)" list. The two lists must receive entries in the
            // same order so that each column lines up with its value.
            var queryBuilder = new StringBuilder();
            var fieldPart = new StringBuilder();
            var fieldPartValues = new StringBuilder();
            var parameters = new List<ParameterFieldValueTypeItem>();

            // True only for a non-null, non-empty dictionary. Every later read of
            // propertyResourceKeys is guarded by this flag.
            bool useSuppliedValues = (propertyResourceKeys == null || !propertyResourceKeys.Any()) ? false : true;
            bool ownIdentityColumnFound = false;

            try
            {
                ITableInfo schemaTable;
                ITableInfo crmOrIndDynamicDataTable;
                try
                {
                    // The static table description supplies the Mandant and TAN flags. The schema
                    // provider supplies the column names, types, lengths and identity flags used
                    // by the field loop.
                    crmOrIndDynamicDataTable = MainEntityTableInfo.Instance.GetTableInfo(Table);   // Static Info
                    schemaTable = _mandant.MainDevice.SchemaInfoProvider.GetTableInfo(Table);   // and from Schema Info DB
                }
                catch (KeyNotFoundException)
                {
                    throw;
                }

                var schemaTableColumns = schemaTable.Columns.ToList();

                if (crmOrIndDynamicDataTable.SupportsMandantColumn)
                {
                    if (fieldPart.Length == 0)
                    {
                        fieldPart.Append("(");
                    }
                    fieldPart.Append("Mandant");

                    if (fieldPartValues.Length == 0)
                    {
                        fieldPartValues.Append(" Values(");
                    }
                    // Mandant goes in as a literal. For Mandant 1 the values list starts " Values(
                    // 1" and the filter starts "Mandant=1 ".
                    fieldPartValues.AppendFormat(" {0}", _mandant.Id); // Value of Mandant

                    queryBuilder.AppendFormat("Mandant={0} ", _mandant.Id); //For next SQL-Command
                }


                //
                // TanColumn handling ...
                //
                if (crmOrIndDynamicDataTable.SupportsTanColumn && crmOrIndDynamicDataTable.TanColumn != null)
                {

                    fieldPart.Append(fieldPart.Length == 0 ? "(" : ", ");
                    fieldPartValues.Append(fieldPartValues.Length == 0 ? " Values(" : ", ");

                    fieldPart.AppendFormat("{0}", crmOrIndDynamicDataTable.TanColumn.Name); // Name of TAN column for CRM

                    // The TAN is fetched once, and the same literal feeds both the values list and
                    // the filter. For a string TAN column, 17 becomes '17'.
                    int num_Tan = _mandant.GetTan(crmOrIndDynamicDataTable.Name);
                    string tanValue = (crmOrIndDynamicDataTable.TanColumn.DataType == typeof(string)) ? $"'{num_Tan}'" : num_Tan.ToString();
                    fieldPartValues.AppendFormat("{0}", tanValue);

                    if (queryBuilder.Length > 0)
                    {
                        queryBuilder.Append("and ");
                    }
                    queryBuilder.AppendFormat("{0}={1} ", crmOrIndDynamicDataTable.TanColumn.Name, tanValue);
                }

                //
                // ONLY Table specified Logic (before generic logic) ...
                //
                data = ValidateFixMandatoryFields(data);
                // data is already the validated clone, so the key lookup and the field loop below
                // also see the fields it filled in, such as Aktiv, Projektbeginn,
                // Rechnungsempfaenger and Aenderung.
                string newKey = ResolveNewKey(data);

                // An empty key means no free number could be produced. The insert is stopped with
                // an exception after logging.
                if (string.IsNullOrWhiteSpace(newKey))
                {
                    DevInternalLogger.LogError("Projekt Key konnte nicht validiert/generiert werden!");
                    throw new InvalidOperationException("Projekt Key konnte nicht validiert/generiert werden!");
                }


                // After the key is appended both lists are non-empty, so every later field is
                // written after ", ".
                if (fieldPart.Length == 0) // For SQL Statement
                {
                    fieldPart.Append("(");
                }
                else
                {
                    fieldPart.Append(", ");
                }
                if (fieldPartValues.Length == 0)
                {
                    fieldPartValues.Append(" Values(");
                }
                else
                {
                    fieldPartValues.Append(", ");
                }

                fieldPart.AppendFormat("{0}", "Projektnummer");  //primary Key
                // The key is inlined as a quoted literal with apostrophes doubled, so P0001
                // becomes 'P0001'. The same literal is added to the filter below.
                fieldPartValues.AppendFormat("'{0}'",newKey.Replace("'", "''"));  //primary Key


                if (queryBuilder.Length > 0)
                {
                    queryBuilder.Append("and ");
                }

                queryBuilder.AppendFormat("{0}='{1}' ", "Projektnummer", newKey.Replace("'", "''"));


                // 
                // Generic logic for fields:
                // 
                foreach (var fieldname in data.FieldNames)
                {
                    // Container fields without a matching schema column are skipped entirely.
                    // string.Equals here compares case-sensitively.
                    var column = schemaTableColumns.FirstOrDefault(c => c.Name.Equals(fieldname)); //only proceed valid fieldnames
                    if (column != null)
                    {
                        // Only the first auto-increment column among the data fields is handled.
                        // It adds "<column>=@NewAutoID" to the filter and sets the flag returned
                        // as IsOwningIdentityColumn.
                        if (column.IsAutoIncrement && !ownIdentityColumnFound)
                        {
                            ownIdentityColumnFound = true; // only resolve the identity column once
                            if (queryBuilder.Length > 0)
                            {
                                queryBuilder.Append("and ");
                            }
                            queryBuilder.AppendFormat("{0}=@{1} ", column.Name, "NewAutoID"); //Name, ValueTypeName
                        }

                        //
                        // is this field allowed to post?
                        //
                        if (resource.Properties[fieldname].CanPost
                            && !resource.Properties[fieldname].IsUniqueKey)
                        {
                            bool resVal_Of_PropNameFound = false;
                            // A supplied value for the same field takes precedence over the value
                            // in data in every branch below.
                            resVal_Of_PropNameFound = useSuppliedValues && propertyResourceKeys.ContainsKey(fieldname);

                            // SDATA data are transferred with string representation of the value, the server must destingue
                            // with resource definition type:
                            string tmpStrVal;
                            // SData values arrive as text, so the branch follows the resource
                            // property type rather than the column type. Booleans become short
                            // values, -1 for true and 0 for false, while a null request value
                            // stays null.
                            if (resource.Properties[fieldname].Type == BasicType.BasicStringType)

                            {
                                if (column.DataType == typeof(Guid))
                                {
                                    // A string property over a Guid column gets its length limit
                                    // set to the 36 characters of a formatted Guid before the
                                    // length check.
                                    column.MaxLength = Guid.NewGuid().ToString().Length;
                                }

                                if (useSuppliedValues && resVal_Of_PropNameFound && propertyResourceKeys.TryGetValue(fieldname, out tmpStrVal))
                                {
                                    //
                                    // Wert aus Ressource
                                    //
                                    // Laenge ?
                                    if (tmpStrVal.Length > column.MaxLength)
                                    {
                                        throw new Exception($"The content of '{fieldname}' is too long. Maxlength={column.MaxLength}");
                                    }
                                    parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = tmpStrVal, ValueType = typeof(string) });
                                }
                                else
                                {
                                    //
                                    // Wert aus SDATA-Request
                                    //
                                    if ((data[fieldname] != null) && (data[fieldname].ToString().Length > column.MaxLength))
                                    {
                                        throw new Exception($"The content of '{fieldname}' is too long. Maxlength={column.MaxLength}");
                                    }
                                    parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname], ValueType = typeof(string) });
                                }
                            }
                            else if (resource.Properties[fieldname].Type == BasicType.BasicDateTimeType)
                            {
                                //
                                //
                                if (useSuppliedValues && resVal_Of_PropNameFound && propertyResourceKeys.TryGetValue(fieldname, out tmpStrVal))
                                {
                                    //
                                    // Wert aus Ressource
                                    //
                                    parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = tmpStrVal, ValueType = typeof(DateTime) });
                                }
                                else
                                {
                                    //
                                    // Wert aus SDATA-Request
                                    //
                                    parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname], ValueType = typeof(DateTime) });
                                }
                            }
                            else if (resource.Properties[fieldname].Type == BasicType.BasicBooleanType)
                            {
                                //
                                //
                                if (useSuppliedValues && resVal_Of_PropNameFound && propertyResourceKeys.TryGetValue(fieldname, out tmpStrVal))
                                {
                                    //
                                    // Wert aus Ressource
                                    //
                                    parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = Convert.ToBoolean(tmpStrVal) ? -1 : 0, ValueType = typeof(short) });
                                }
                                else
                                {
                                    //
                                    // Wert aus SDATA-Request
                                    //
                                    parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = (data[fieldname] == null) ? null : (object)(Convert.ToBoolean(data[fieldname]) ? -1 : 0), ValueType = typeof(short) });
                                }
                            }
                            else if (column.DataType == typeof(Byte)
                                     && resource.Properties[fieldname].Type == BasicType.BasicInt32Type)
                            {
                                // This branch is reached only for a Byte column behind an Int32
                                // property. The parameter takes the column's type rather than the
                                // property's.
                                if (useSuppliedValues && resVal_Of_PropNameFound && propertyResourceKeys.TryGetValue(fieldname, out tmpStrVal))
                                {
                                    //
                                    // Wert aus Ressource
                                    //
                                    parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = tmpStrVal, ValueType = column.DataType });
                                }
                                else
                                {
                                    //
                                    // Wert aus SDATA-Request
                                    //
                                    parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname], ValueType = column.DataType });
                                }
                            }
                            else
                            {
                                // All remaining property types use the .NET type that the
                                // resource's BasicType reports.
                                if (useSuppliedValues && resVal_Of_PropNameFound && propertyResourceKeys.TryGetValue(fieldname, out tmpStrVal))
                                {
                                    //
                                    // Wert aus Ressource
                                    //
                                    parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = tmpStrVal, ValueType = ((BasicType)resource.Properties[fieldname].Type).SystemType });
                                }
                                else
                                {
                                    //
                                    // Wert aus SDATA-Request
                                    //
                                    parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname], ValueType = ((BasicType)resource.Properties[fieldname].Type).SystemType });
                                }
                            }

                            if (fieldPart.Length > 0)
                            {
                                fieldPart.Append(", ");
                            }

                            if (fieldPartValues.Length > 0)
                            {
                                fieldPartValues.Append(", ");
                            }

                            fieldPart.AppendFormat("{0}", column.Name);
                            // The placeholder is named after the schema column and the parameter
                            // after the container field. They agree because the column was matched
                            // to the field name by exact equality.
                            fieldPartValues.AppendFormat("@{0}", column.Name);


                            //
                            // Remove the Resource-Field from the pure Resource-Field-List ...
                            //
                            if (useSuppliedValues && resVal_Of_PropNameFound)
                            {
                                // Used entries are removed from the caller's dictionary, so the
                                // next loop sees only supplied values whose field was absent from
                                // data. The caller's dictionary is changed by this.
                                propertyResourceKeys.Remove(fieldname);
                            }
                        }
                    }
                }

                //
                // Evaluate remaining Resource-Fields ...
                //
                if (useSuppliedValues)
                {
                    // These leftover values are written into the values list as SQL literals, not
                    // as parameters.
                    foreach (var field in propertyResourceKeys)
                    {
                        //
                        // From Schema retrieve Type to build and evaluate datavalue ...
                        //
                        var column = schemaTableColumns.FirstOrDefault(c => c.Name.Equals(field.Key));
                        // Entries that are not schema columns, are not postable, or are unique
                        // keys are dropped without error.
                        if (column != null && resource.Properties[field.Key].CanPost
                                           && !resource.Properties[field.Key].IsUniqueKey)
                        {
                            object parmValue = null;

                            // Strings are length-checked like the parameter path, then quoted with
                            // apostrophes doubled.
                            if (resource.Properties[field.Key].Type == BasicType.BasicStringType)
                            {
                                if (column.DataType == typeof(Guid))
                                {
                                    column.MaxLength = Guid.NewGuid().ToString().Length;
                                }

                                //
                                // prüfe MaxLength, daher werden Clients angewiesen immer auch die Länge zu schicken:
                                //
                                if (field.Value.Length > column.MaxLength)
                                {
                                    throw new Exception($"The content of '{field.Key}' is too long. Maxlength={column.MaxLength}");
                                }

                                //
                                // Vorsorglich '(einfache Anführungszeichen innerhalb des Values) prüfen
                                //
                                parmValue = $"'{field.Value.Replace("'", "''")}'";
                            }
                            else if (resource.Properties[field.Key].Type == BasicType.BasicDateTimeType)
                            {
                                // The text is parsed with DateTime.Parse and written as
                                // 'yyyy-MM-ddTHH:mm:ss.fff', keeping millisecond precision.
                                parmValue = $"'{ DateTime.Parse(field.Value):yyyy-MM-dd}T{ DateTime.Parse(field.Value):HH:mm:ss.fff}'";
                            }
                            else if (resource.Properties[field.Key].Type == BasicType.BasicBooleanType)
                            {
                                //
                                // Wert guckt:  0=false !0=true ( false = 0 in SQL)
                                //
                                parmValue = Convert.ToBoolean(field.Value) ? -1 : 0;
                            }
                            else if (column.DataType == typeof(Byte)
                                     && resource.Properties[field.Key].Type == BasicType.BasicInt32Type)
                            {
                                // Convert.ToByte throws OverflowException for values outside 0 to
                                // 255.
                                parmValue = Convert.ToByte(field.Value);
                            }
                            else
                            {
                                // Any other type is written as the raw supplied text, unquoted.
                                parmValue = field.Value;
                            }

                            if (fieldPart.Length > 0)
                            {
                                fieldPart.Append(", ");
                            }

                            if (fieldPartValues.Length > 0)
                            {
                                fieldPartValues.Append(", ");
                            }

                            fieldPart.AppendFormat("{0}", column.Name);
                            // A null value is written as the SQL keyword NULL.
                            fieldPartValues.AppendFormat("{0}", parmValue ?? "NULL");
                        }
                    }
                }

                // fieldPart was always opened earlier, because Projektnummer is added
                // unconditionally.
                fieldPart.Append(")");
                fieldPartValues.Append(")");

                // When the identity flag is true, the filter contains @NewAutoID, so the caller
                // has to supply that parameter when running it.
                return new ResourceControllerResult(queryBuilder.ToString(), fieldPart.ToString(), fieldPartValues.ToString(), ownIdentityColumnFound, parameters);
            }
            catch (Exception)
            {
                throw;
            }
        }




        /// <summary>
        /// Returns the key to insert, or an empty string when no free number is found. Invalid
        /// input throws ArgumentException instead.
        /// </summary>
        private string ResolveNewKey(IDataContainer data)
        {
            int preset;
            // Input mask 420 supplies both the presets checked below and the format used for key
            // generation.
            InputMask inputMask = _mandant.GetInputMask(420);
            string Projektnummer = data.ContainsField("Projektnummer") ? data["Projektnummer"]?.ToString() : string.Empty;
            // The field must exist, but it may be null. A missing field throws, while a null or
            // empty value asks for a generated number.
            if (!data.ContainsField("Projektnummer"))
                throw new ArgumentException("Pflichttfeld nicht vorhanden." , "Projektnummer");
            // Limits the highest-key search to rows of this Mandant.
            string tableClause = $"KHKProjekte.Mandant={_mandant.Id}";//set to empty string if no mandant filter should be applied if required
            string returnKey = string.Empty;
            if (string.IsNullOrEmpty(Projektnummer))
            {
                Projektnummer = string.Empty;
            }

            //
            // Verification section for valid input values on Projektnummer.
            //
            if (Projektnummer.StartsWith(inputMask.Presets, StringComparison.Ordinal) || Projektnummer.Equals("*") || string.IsNullOrWhiteSpace(Projektnummer))
            {
                // Accepted inputs are blank, "*", or a number beginning with the mask presets.
                // With empty presets, StartsWith accepts every number.
                preset = 420;
            }
            else
            {
                throw new ArgumentException($"Nur leere Nummern, Nummern mit '*' oder Nummern mit einem Preset von '{inputMask.Presets}' sind erlaubt. Erhalten: '{Projektnummer}'" , "Projektnummer");
            }
            // returnKey starts empty and receives the generated key. A false result becomes an
            // empty string, which BuildQuery rejects.
            if (!FreeClassNumber.EvaluateNextFreeKey(_mandant, Projektnummer, "Projektnummer", Table, tableClause, preset, ref returnKey))
            {
                return string.Empty;
            }
            // A freshly started sequence is all zeros after the presets. Its last character is
            // changed to 1, so "P0000" becomes "P0001" and numbering never begins at zero.
            if (returnKey.Length > 0 && Math.Abs(Convert.ToDouble(returnKey.Substring(inputMask.Presets.Length))) < Double.Epsilon)
            {
                returnKey = returnKey.Substring(0, returnKey.Length - 1) + "1";
            }

            return returnKey;
        }


        /// <summary>
        /// Works on a clone, leaving the caller's container untouched. It fills defaults, checks
        /// required fields, and verifies that referenced accounts and cost units exist for this
        /// Mandant. Each failure throws ArgumentException naming the field.
        /// </summary>
        private Sagede.Core.Data.DataContainer ValidateFixMandatoryFields(Sagede.Core.Data.DataContainer data)
        {
            Sagede.Core.Data.DataContainer dcClone = data.Clone<Sagede.Core.Data.DataContainer>();

            //
            // Servicelevel kann Field auch mit Null belegen
            //
            if (!dcClone.ContainsField("Aktiv") || dcClone["Aktiv"] == null)
            {
                // A missing or null Aktiv defaults to true.
                dcClone["Aktiv"] = true;
            }

            //
            // Check Projektbezeichnung
            //
            if (!dcClone.ContainsField("Matchcode") || dcClone["Matchcode"] == null)
            {
                // Matchcode must be present, non-null and not blank.
                throw new ArgumentException("Matchcode wurde nicht übergeben", "Matchcode");
            }
            if (string.IsNullOrWhiteSpace(dcClone["Matchcode"].ToString()))
            {
                throw new ArgumentException("Matchcode darf nicht leer sein.", "Matchcode");
            }


            //
            // Check Auftraggeber
            //
            if (!dcClone.ContainsField("Auftraggeber") || dcClone["Auftraggeber"] == null)
            {
                throw new ArgumentException("Auftraggeber wurde nicht übergeben", "Auftraggeber");
            }
            string Auftraggeber = dcClone["Auftraggeber"].ToString();
            if (string.IsNullOrWhiteSpace(Auftraggeber))
            {
                throw new ArgumentException("Auftraggeber darf nicht leer sein.", "Auftraggeber");
            }
            //
            // Prüfung der Existenz des Adressfeldes:
            //
            string adrWhere = $"Kto='{Auftraggeber.Replace("'", "''")}' And Mandant={_mandant.Id} and KtoArt='D'";
            // Auftraggeber must be an existing KHKKontokorrent account of this Mandant with KtoArt
            // 'D'.
            if (!_mandant.MainDevice.Lookup.RowExists("Kto", "KHKKontokorrent", adrWhere))
            {
                throw new ArgumentException($"Auftraggeber '{Auftraggeber}' existiert nicht.", "Auftraggeber");
            }


            //
            // Check Rechnungsempfaenger, wenn existent ansonsten aus Auftraggeber Adresse holen
            //
            string Rechnungsempfaenger = string.Empty;
            if (dcClone.ContainsField("Rechnungsempfaenger") && dcClone["Rechnungsempfaenger"] != null)
            {
                Rechnungsempfaenger = dcClone["Rechnungsempfaenger"].ToString();
            }

            // When no Rechnungsempfaenger is given, it is taken from the Auftraggeber account's
            // Rechnungsempfaenger column. If that is blank too, the Auftraggeber itself is used.
            if (string.IsNullOrWhiteSpace(Rechnungsempfaenger))
            {
                adrWhere = $"Kto='{Auftraggeber.Replace("'", "''")}' And Mandant={_mandant.Id} and KtoArt='D'";
                Rechnungsempfaenger = _mandant.MainDevice.Lookup.GetString("Rechnungsempfaenger", "KHKKontokorrent", adrWhere, string.Empty);
                if (string.IsNullOrWhiteSpace(Rechnungsempfaenger))
                {
                    Rechnungsempfaenger = Auftraggeber;
                }
                dcClone["Rechnungsempfaenger"] = Rechnungsempfaenger;
            }
            else
            {
                //
                // Prüfung der Existenz des Adressfeldes gegen vorhandene Adressen:
                //
                adrWhere = $"Kto='{Rechnungsempfaenger.Replace("'", "''")}' And Mandant={_mandant.Id} and KtoArt='D'";
                // A given Rechnungsempfaenger must pass the same account check as Auftraggeber.
                if (!_mandant.MainDevice.Lookup.RowExists("Kto", "KHKKontokorrent", adrWhere))
                {
                    throw new ArgumentException($"Rechnungsempfaenger '{Rechnungsempfaenger}' existiert nicht.", "Rechnungsempfaenger");
                }
            }


            //
            // Check auf Projektbeginn
            //
            if (!dcClone.ContainsField("Projektbeginn") || dcClone["Projektbeginn"] == null)
            {
                // A missing or null Projektbeginn becomes today's local date without time.
                dcClone["Projektbeginn"] = DateTime.Now.Date;
            }


            //
            // Änderungszeitpunkt auffrischen:
            //
            dcClone["Aenderung"] = DateTime.Now;



            //
            // Kostenstelle
            //
            if (dcClone.ContainsField("Kostenstelle") && dcClone["Kostenstelle"] != null)
            {
                // Kostenstelle and Kostentraeger are checked only when non-blank. Both are looked
                // up in KHKKostenstellen and told apart by KstPreset 'T' and 'R'.
                var val = dcClone["Kostenstelle"].ToString();
                if (!string.IsNullOrWhiteSpace(val))
                {
                    var predWhere = $"KstStelle='{val.Replace("'", "''")}' And Mandant={_mandant.Id} and KstPreset='T'";
                    if (!_mandant.MainDevice.Lookup.RowExists("KstStelle", "KHKKostenstellen", predWhere))
                    {
                        throw new ArgumentException($"Kostenstelle '{val}' existiert nicht.", "Kostenstelle");
                    }
                }
            }


            //
            // Kostentraeger
            //
            if (dcClone.ContainsField("Kostentraeger") && dcClone["Kostentraeger"] != null)
            {
                var val = dcClone["Kostentraeger"].ToString();
                if (!string.IsNullOrWhiteSpace(val))
                {
                    var predWhere = $"KstStelle='{val.Replace("'", "''")}' And Mandant={_mandant.Id} and KstPreset='R'";
                    if (!_mandant.MainDevice.Lookup.RowExists("KstStelle", "KHKKostenstellen", predWhere))
                    {
                        throw new ArgumentException($"Kostentraeger '{val}' existiert nicht.", "Kostentraeger");
                    }
                }
            }

            // The clone now always holds Aktiv, Rechnungsempfaenger, Projektbeginn and Aenderung,
            // so these fields reach the insert loop.
            return dcClone;
        }

    }  // Class END
}
