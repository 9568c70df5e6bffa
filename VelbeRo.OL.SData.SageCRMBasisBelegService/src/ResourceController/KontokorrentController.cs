/*
 * Builds the pieces of a SQL insert and lookup for an account row in the KHKKontokorrent table
 * from an incoming data container. BuildQuery reads the table metadata, then fills a parenthesised
 * column list, a matching " Values(...)" list and a where clause. Mandant, the TAN column when the
 * table has one, and a newly generated account number come first. Posted fields from the container
 * follow as @-parameters, and leftover override values are appended as inline literals. buildKtoNr
 * asks the free-number helper for the next unused number under the input mask chosen by the
 * account kind. The result object carries all pieces to the caller that runs the SQL.
 */
namespace VelbeRo.OL.SData.SageCRMBasisBelegService.ResourceController
{
  using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper;
  using VelbeRo.OL.SData.SageCRMBasisBelegService.InternalLogger;
  using Sagede.Core.Data;
  using Sagede.OfficeLine.Data;
  using Sagede.OfficeLine.Data.Entities.Main;
  using Sagede.OfficeLine.Data.Schema;
  using Sagede.OfficeLine.Engine;
  using Sagede.Shared.Data;
  using Sagede.Shared.SData.Schema;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;
  using BasicType = Sagede.Shared.SData.Schema.BasicType;

  public class KontokorrentController
  {

    /// <summary>
    /// The client whose id, TAN counter, schema provider and input masks every query is built
    /// against.
    /// </summary>
    private readonly Mandant _mandant;

    public KontokorrentController(Mandant mandant)
    {
      _mandant = mandant;
    }
    public ResourceControllerResult BuildQuery(DataContainer data, ResourceDefinition resource)
    {
      return BuildQuery(data, resource, null);
    }

    /// <summary>
    /// Keys in propertyResourceKeys override the container's values for the same field; keys that
    /// match no field in the container are emitted afterwards as literals.
    /// </summary>
    public ResourceControllerResult BuildQuery(DataContainer data, ResourceDefinition resource, Dictionary<string, string> propertyResourceKeys)
    {
      StringBuilder queryWhere = new StringBuilder();
      StringBuilder fieldPart = new StringBuilder();
      StringBuilder fieldPartValues = new StringBuilder();
      ITableInfo resourceMetaInfo = null;
      ITableInfo tableInfo = null;
      List<ColumnInfo> columnInfos = null;
      List<ParameterFieldValueTypeItem> parameterValues = new List<ParameterFieldValueTypeItem>();
      // Override values are only used when the dictionary has at least one entry; null and empty
      // are treated alike.
      bool setPropertysByContainer = propertyResourceKeys != null && propertyResourceKeys.Count > 0;
      // Set by the first auto-increment column among the container's fields, so that column is
      // matched against @NewAutoID in the where clause.
      bool hasOwningIdentityColumn = false;
      const string TableName = "KHKKontokorrent";

      try
      {
        try
        {
          resourceMetaInfo = Sagede.OfficeLine.Data.Entities.Main.MainEntityTableInfo.Instance.GetTableInfo(TableName);
          tableInfo = ((GenericDevice)this._mandant.MainDevice).SchemaInfoProvider.GetTableInfo(TableName);
        }
        catch (KeyNotFoundException)
        {
          //nop
        }

        columnInfos = tableInfo.Columns.ToList();

        // For client 1, this starts the column list as "(Mandant", the values as " Values( 1" and
        // the where clause as "Mandant=1 ".
        if (resourceMetaInfo.SupportsMandantColumn)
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

          fieldPartValues.AppendFormat(" {0}", this._mandant.Id);

          //append mandant parameter to query (common tableinfo part)
          queryWhere.AppendFormat("Mandant={0} ", this._mandant.Id);
        }

        // The TAN comes from the client's counter for this table; later steps prefix ", " or "and
        // " depending on whether earlier parts exist, so the output is well formed with or without
        // the Mandant column.
        if (resourceMetaInfo.SupportsTanColumn && (resourceMetaInfo.TanColumn != null))
        {
          fieldPart.Append(fieldPart.Length == 0 ? "(" : ", ");
          fieldPartValues.Append(fieldPartValues.Length == 0 ? " Values(" : ", ");

          fieldPart.AppendFormat("{0}", resourceMetaInfo.TanColumn.Name);

          int tan = this._mandant.GetTan(resourceMetaInfo.Name);
          // A TAN of 42 is written as '42' when the column is text and as 42 otherwise, in both
          // the values list and the where clause.
          string tanValue = (resourceMetaInfo.TanColumn.DataType == typeof(string) ? string.Format("'{0}'", tan) : tan.ToString());

          fieldPartValues.AppendFormat("{0}", tanValue);

          if (queryWhere.Length > 0)
          {
            queryWhere.Append("and ");
          }

          queryWhere.AppendFormat("{0}={1} ", resourceMetaInfo.TanColumn.Name, tanValue);
        }

        // The account number is generated or validated before any container field is processed,
        // and it appears in both the insert and the where clause with apostrophes doubled.
        string fieldValue = buildKtoNr(data);

        // An empty number means the free-number search failed, so the error is logged and the
        // build stops.
        if (string.IsNullOrWhiteSpace(fieldValue))
        {
          DevInternalLogger.LogError(string.Format("Neue Kto - Nummer für {0} konnte nicht generiert werden", data["KtoArt"]));
          throw new InvalidOperationException(string.Format("Neue Kto - Nummer für {0} konnte nicht generiert werden", data["KtoArt"]));
        }
        else
        {

          if (fieldPart.Length == 0)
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


          fieldPart.Append("Kto");
          fieldPartValues.AppendFormat("'{0}'", fieldValue.Replace("'", "''"));
          if (queryWhere.Length > 0)
          {
            queryWhere.Append("and ");
          }

          queryWhere.AppendFormat("{0}='{1}' ", "Kto", fieldValue.Replace("'", "''"));
        }

        // Only fields that exist as table columns (exact, case-sensitive name match) and whose
        // property allows POST and is not a unique key end up in the insert.
        foreach (var fieldname in data.FieldNames)
        {
          ColumnInfo columnInfo = columnInfos.FirstOrDefault(c => c.Name.Equals(fieldname));
          if (columnInfo != null)
          {
            // This check runs before the POST check, so a non-postable identity column still adds
            // the @NewAutoID condition; only the first one found counts.
            if (columnInfo.IsAutoIncrement && !hasOwningIdentityColumn)
            {
              hasOwningIdentityColumn = true;

              if (queryWhere.Length > 0)
              {
                queryWhere.Append("and ");
              }

              queryWhere.AppendFormat("{0}=@{1} ", columnInfo.Name, "NewAutoID");
            }

            // Each branch below adds one parameter named after the field, taking the override
            // value when present and otherwise the container value, with a type chosen by the
            // property type.
            if ((resource.Properties[fieldname].CanPost) && (!resource.Properties[fieldname].IsUniqueKey))
            {
              bool hasSpecifiedFieldName = false;
              hasSpecifiedFieldName = propertyResourceKeys != null && propertyResourceKeys.ContainsKey(fieldname);
              string resourceValue;
              if (resource.Properties[fieldname].Type == BasicType.BasicStringType)
              {

                //Guid-Values: just set EditLimit
                if (columnInfo.DataType == typeof(Guid))
                {
                  // For a Guid column exposed as a string, the length limit on the column info is
                  // set to 36, the length of a Guid in its hyphenated text form, before the length
                  // check below.
                  columnInfo.MaxLength = Guid.NewGuid().ToString().Length;
                }

                // Strings longer than the column limit throw instead of being truncated.
                if (setPropertysByContainer && hasSpecifiedFieldName && propertyResourceKeys.TryGetValue(fieldname, out resourceValue))
                {
                  if (resourceValue.Length > columnInfo.MaxLength)
                  {
                    throw new Exception(string.Format("The content of '{0}' is too long. Maxlength={1}", fieldname, columnInfo.MaxLength));
                  }

                  parameterValues.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = resourceValue, ValueType = typeof(string) });
                }
                else
                {
                  if (data[fieldname] != null && data[fieldname].ToString().Length > columnInfo.MaxLength)
                  {
                    throw new Exception(string.Format("The content of '{0}' is too long. Maxlength={1}", fieldname, columnInfo.MaxLength));
                  }

                  parameterValues.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname], ValueType = typeof(string) });
                }
              }
              else if (resource.Properties[fieldname].Type == BasicType.BasicDateTimeType)
              {
                if (setPropertysByContainer && hasSpecifiedFieldName && propertyResourceKeys.TryGetValue(fieldname, out resourceValue))
                {
                  parameterValues.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = resourceValue, ValueType = typeof(DateTime) });
                }
                else
                {
                  parameterValues.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname], ValueType = typeof(DateTime) });
                }
              }
              else if (resource.Properties[fieldname].Type == BasicType.BasicBooleanType)
              {
                if (setPropertysByContainer && hasSpecifiedFieldName && propertyResourceKeys.TryGetValue(fieldname, out resourceValue))
                {
                  // Booleans are stored as short, with true as -1 and false as 0; a null container
                  // value stays null rather than becoming 0.
                  parameterValues.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = Convert.ToBoolean(resourceValue) ? -1 : 0, ValueType = typeof(short) });
                }
                else
                {
                  parameterValues.Add(data[fieldname] == null ? new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname], ValueType = typeof(short) } : new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = Convert.ToBoolean(data[fieldname]) ? -1 : 0, ValueType = typeof(short) });
                }
              }
              else if (columnInfo.DataType == typeof(byte) && resource.Properties[fieldname].Type == BasicType.BasicInt32Type)
              {
                if (setPropertysByContainer && hasSpecifiedFieldName && propertyResourceKeys.TryGetValue(fieldname, out resourceValue))
                {
                  parameterValues.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = resourceValue, ValueType = columnInfo.DataType });
                }
                else
                {
                  parameterValues.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname], ValueType = columnInfo.DataType });
                }
              }
              else if (setPropertysByContainer && hasSpecifiedFieldName && propertyResourceKeys.TryGetValue(fieldname, out resourceValue))
              {
                parameterValues.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = resourceValue, ValueType = ((BasicType)resource.Properties[fieldname].Type).SystemType });
              }
              else
              {
                parameterValues.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname], ValueType = ((BasicType)resource.Properties[fieldname].Type).SystemType });
              }

              // Separators are added only when earlier parts exist, keeping the list valid even
              // when this is the first column.
              if (fieldPart.Length > 0)
              {
                fieldPart.Append(", ");
              }

              if (fieldPartValues.Length > 0)
              {
                fieldPartValues.Append(", ");
              }

              fieldPart.AppendFormat("{0}", columnInfo.Name);
              // The placeholder uses the column name, which equals the parameter name because the
              // column was matched to the field by exact name.
              fieldPartValues.AppendFormat("@{0}", columnInfo.Name);

              // Removing the used override keeps the second pass from adding the same column
              // twice.
              if (setPropertysByContainer && hasSpecifiedFieldName)
              {
                propertyResourceKeys.Remove(fieldname);
              }
            }
          }
        }

        // Handles overrides not consumed above, for example for fields absent from the container;
        // unlike the first pass, these values are written into the SQL as literals, not as
        // parameters.
        if (setPropertysByContainer && propertyResourceKeys != null)
        {
          foreach (var field in propertyResourceKeys)
          {
            ColumnInfo columnInfo = columnInfos.FirstOrDefault(c => c.Name.Equals(field.Key));

            if (columnInfo != null &&
              resource.Properties[field.Key].CanPost &&
              !resource.Properties[field.Key].IsUniqueKey)
            {
              object columnValue = null;

              if (resource.Properties[field.Key].Type == BasicType.BasicStringType)
              {
                //Guid-Values: just set EditLimit
                if (columnInfo.DataType == typeof(Guid))
                {
                  columnInfo.MaxLength = Guid.NewGuid().ToString().Length;
                }

                if (field.Value.Length > columnInfo.MaxLength)
                {
                  throw new Exception(string.Format("The content of '{0}' is too long. Maxlength={1}", field.Key, columnInfo.MaxLength));
                }
                                // Apostrophes are doubled, so a value such as O'Neil is written as
                                // 'O''Neil'.
                                columnValue = string.Format("'{0}'", field.Value.Replace("'", "''"));
              }
              else if (resource.Properties[field.Key].Type == BasicType.BasicDateTimeType)
              {
                // Dates are parsed and rewritten as 'yyyy-MM-ddTHH:mm:ss.fff', for example
                // '2020-01-31T14:05:00.000'.
                columnValue = string.Format("'{0:yyyy-MM-dd}T{0:HH:mm:ss.fff}'", DateTime.Parse(field.Value));
              }
              else if (resource.Properties[field.Key].Type == BasicType.BasicBooleanType)
              {
                // Same -1/0 encoding for booleans as in the parameter path.
                columnValue = Convert.ToBoolean(field.Value) ? -1 : 0;
              }
              else if (columnInfo.DataType == typeof(byte) && resource.Properties[field.Key].Type == BasicType.BasicInt32Type)
              {
                columnValue = Convert.ToByte(field.Value);
              }
              else
              {
                columnValue = field.Value;
              }

              if (fieldPart.Length > 0)
              {
                fieldPart.Append(", ");
              }

              if (fieldPartValues.Length > 0)
              {
                fieldPartValues.Append(", ");
              }

              fieldPart.AppendFormat("{0}", columnInfo.Name);
              // A null value is written as the SQL keyword NULL.
              fieldPartValues.AppendFormat("{0}", columnValue ?? "NULL");
            }
          }
        }

        // Both lists are closed here; they were always opened by the account-number step, so the
        // parentheses balance.
        fieldPart.Append(")");
        fieldPartValues.Append(")");

        return new ResourceControllerResult(queryWhere.ToString(), fieldPart.ToString(),
                    fieldPartValues.ToString(), hasOwningIdentityColumn, parameterValues);
      }
      catch (Exception)
      {
        throw;
      }
    }


    /// <summary>
    /// Returns the next free account number for the container's account kind, or an empty string
    /// when none can be found.
    /// </summary>
    private string buildKtoNr(DataContainer data)
    {
      int inputMaskNumber;
      // find free number
      string stKto = data.ContainsField("Kto") ? Convert.ToString(data["Kto"]) : string.Empty;

      //Default for Kto Art ist D (Debitor)
      string stKtoArt = data.ContainsField("KtoArt") ? Convert.ToString(data["KtoArt"]) : "D";

      // Treats an empty account kind like a missing one, so both default to D.
      if(string.IsNullOrEmpty(stKtoArt))
      {
        stKtoArt = "D";
      }

      // Limits the free-number search to rows of this client with the same account kind.
      string stCondition = string.Format("KHKKontokorrent.Mandant={0} And KHKKontokorrent.KtoArt='{1}'", this._mandant.Id, stKtoArt.Replace("'", "''"));
      string stHit = string.Empty;

      if (string.IsNullOrEmpty(stKto))
      {
        stKto = string.Empty;
      }

      // D uses input mask 101; every other KtoArt uses 102.
      if (stKtoArt == "D")
        inputMaskNumber = 101;
      else
        inputMaskNumber = 102;

        // The helper writes the number it finds into stHit; a false return gives an empty string,
        // which BuildQuery treats as an error.
        if (!SageCRMBasisBelegService.Helper.OfficeLine.FreeClassNumber.EvaluateNextFreeKey(
                           this._mandant
                         , stKto
                         , "Kto"
                         , "KHKKontokorrent"
                         , stCondition
                         , inputMaskNumber
                         , ref stHit))
          return string.Empty;

        // now check if we have a zero at the end and change to 1

        double numericPart;
        // The leading preset characters of the mask are skipped so only the part after them is
        // tested for zero.
        int presetLength = this._mandant.GetInputMask(inputMaskNumber).Presets.Length;
        // If everything after the preset parses to zero, the last character becomes 1; with a
        // two-character preset, "AB000" becomes "AB001", while "AB100" stays as it is.
        if (stHit.Length > presetLength && double.TryParse(stHit.Substring(presetLength), out numericPart) && Math.Abs(numericPart) < double.Epsilon)
        {
          stHit = stHit.Substring(0, stHit.Length - 1) + "1";
        }

      return stHit;
    }
  }
}
