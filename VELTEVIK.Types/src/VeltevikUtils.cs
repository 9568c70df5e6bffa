/*
 * Shared static helpers for the library's name handling, object copying, serialization and SQL
 * text building. Nested schema and data objects are flattened into dot-joined column names; those
 * names size DataTables, fill rows and are read back into objects by FillObjectByDataRow.
 * FillObjectByMapping moves values from a source object into a target by mapping rules and then
 * checks that required columns are filled. The query builders wrap either a stored SELECT or XML
 * rows in ServiceData, then add filters, ordering and paging per database dialect. They share
 * private helpers that pick a comparison symbol, finish each condition and keep only order-by
 * parts that name a known column. The only shared state is the two public format strings, which
 * any caller can reassign.
 */
#region Using Directives

using VELTEVIK.Types.Exceptions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

#endregion

namespace VELTEVIK.Types 
{
    public static class VeltevikUtils
    {
        /// <summary>
        /// Custom DateTime pattern: four-digit year, month and day with no separators, a space,
        /// then 24-hour time with colons.
        /// </summary>
        public static string SqlDateTimeFormat = "yyyyMMdd HH:mm:ss";

        /// <summary>
        /// Date-only pattern. GetQueryFilterStatement uses it both to format the .NET value and as
        /// the Oracle to_date mask, so changing it changes both sides of that comparison together.
        /// </summary>
        public static string SqlDateFormat = "yyyyMMdd";
        
        /// <summary>
        /// Returns the text before the first underscore, or "" when the name is null, empty or has
        /// no underscore. Example: "ab_cd_ef" gives "ab"; "_x" gives "".
        /// </summary>
        public static string GetColumnPrefix(string Name)
        {
            if (string.IsNullOrEmpty(Name))
                return "";
            if (Name.Contains("_"))
                return Name.Substring(0, Name.IndexOf("_"));
            return "";
        }

        /// <summary>
        /// Complement of GetColumnPrefix: returns everything after the first underscore. Example:
        /// "ab_cd_ef" gives "cd_ef". Unlike GetColumnPrefix, a null or empty input is returned
        /// unchanged rather than turned into "", and a name with no underscore is returned whole.
        /// </summary>
        public static string GetWebServiceName(string Name)
        {
            if (string.IsNullOrEmpty(Name))
                return Name;
            if (Name.Contains("_"))
                return Name.Substring(Name.IndexOf("_") + 1);
            return Name;
        }

        /// <summary>
        /// Yields the enum member's name. A value with no named member yields its number as text.
        /// </summary>
        public static string GetParamName(DefaultParamNames ParamName)
        {
            return ParamName.ToString();
        }

        /// <summary>
        /// Reflects on the enum field named by Value.ToString() and returns the first
        /// DescriptionAttribute text, falling back to that name. A value with no single named
        /// member, such as combined flags, has no matching field, so GetField returns null and the
        /// chained call throws NullReferenceException.
        /// </summary>
        public static string GetEnumDescription(Enum Value)
        {
            DescriptionAttribute[] attributes = (DescriptionAttribute[])Value.GetType().GetField(Value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes != null && attributes.Length > 0)
                return attributes[0].Description;
            return Value.ToString();
        }

        public static string DateTimeToString(DateTime DT) 
        {
            // Uses the same day-first pattern as VeltevikColumnValue for Datetime columns, so both
            // produce matching display text.
            return DT.ToString("dd.MM.yyyy HH:mm:ss");
        }

        /// <summary>
        /// Copies values from sourceObject into targetObject by matching member names
        /// case-insensitively, first properties and then fields. The objects need not share a type.
        /// Target members marked XmlIgnore or NonSerialized are left alone, and static members are
        /// not looked at.
        /// </summary>
        public static void SynchObjects(object sourceObject, object targetObject)
        {
            // NonPublic is included so private properties are matched as well as public ones.
            BindingFlags propertyFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.SetProperty;
            PropertyInfo[] targetProperties = targetObject.GetType().GetProperties(propertyFlags);
            PropertyInfo[] sourceProperties = sourceObject.GetType().GetProperties(propertyFlags);

            foreach (PropertyInfo prop in targetProperties)
            {
                // The attribute check is done on the target member only; an attribute on the
                // source member has no effect.
                if (prop.GetCustomAttributes(typeof(XmlIgnoreAttribute), true).Count() > 0 || prop.GetCustomAttributes(typeof(NonSerializedAttribute), true).Count() > 0)
                    continue;
                // First throws InvalidOperationException when the source has no member of that
                // name. The empty catch turns that, and any getter, setter or type-mismatch
                // failure, into "leave this target member unchanged".
                try
                {
                    // CanWrite skips target properties without a setter. The lookup runs twice
                    // because the value is fetched in a second First call.
                    if (sourceProperties.First(p => p.Name.ToLower() == prop.Name.ToLower()) != null && prop.CanWrite)
                        prop.SetValue(targetObject, sourceProperties.First(p => p.Name.ToLower() == prop.Name.ToLower()).GetValue(sourceObject, null), null);
                }
                catch
                {
                }
            }

            BindingFlags fieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.SetField;
            FieldInfo[] targetFields = targetObject.GetType().GetFields(fieldFlags);
            FieldInfo[] sourceFields = sourceObject.GetType().GetFields(fieldFlags);

            // Fields follow the same rules as properties, but there is no writability check before
            // SetValue.
            foreach (FieldInfo field in targetFields)
            {
                if (field.GetCustomAttributes(typeof(XmlIgnoreAttribute), true).Count() > 0 || field.GetCustomAttributes(typeof(NonSerializedAttribute), true).Count() > 0)
                    continue;
                try
                {
                    if (sourceFields.First(p => p.Name.ToLower() == field.Name.ToLower()) != null)
                        field.SetValue(targetObject, sourceFields.First(p => p.Name.ToLower() == field.Name.ToLower()).GetValue(sourceObject));
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Rewrites a SQL-like condition into word operators and percent-encoded symbols. Example:
        /// "Age&gt;18 AND City=Oslo" becomes "Age gt 18 and City eq Oslo". Each symbol is replaced
        /// on its own, so "&lt;=" turns into " lt " followed by " eq ".
        /// </summary>
        public static string MakeJsonWhereClause(string instr) 
        {
            if (string.IsNullOrEmpty(instr))
                return "";

            instr = instr.Replace("<", " lt ");
            instr = instr.Replace(">", " gt ");
            instr = instr.Replace("=", " eq ");
            // "#" is encoded once. "&" and "?" get an extra "%25" so they survive one more round
            // of URL decoding: "%2526" decodes once to "%26".
            instr = instr.Replace("#", "%23");
            instr = instr.Replace("&", "%2526");
            instr = instr.Replace("?", "%253F");
            // Only " AND " and " OR " with a single space on each side are lowercased, in any
            // input casing; "AND(" or a tab-bordered "and" are left as they are.
            instr = Regex.Replace(instr, " AND ", " and ", RegexOptions.IgnoreCase);
            instr = Regex.Replace(instr, " OR ", " or ", RegexOptions.IgnoreCase);
            return instr;
        }

        // Returns true if ThisObject is a Type equal to TargetType
        public static bool IsTypeOf(Object ThisObject, Type TargetType) 
        { 
            // The "is Type" test also makes a null argument return false rather than throw.
            return ThisObject is Type && (Type)ThisObject == TargetType;
        } 

        // Returns true if ThisObject is an instance of TargetType or instance of subclasses of TargetType
        // Returns true if ThisObject is a Type equal to TargetType
        public static bool IsTypeOrSubclassOf(Object ThisObject, Type TargetType) 
        { 
            // GetType on a null ThisObject throws NullReferenceException before either check runs.
            Type objectType = ThisObject.GetType();
            // A Type argument counts only when it equals TargetType. The loop below walks the base
            // classes of the argument's own runtime class, not of the Type it describes, so a
            // derived Type object does not match its base type here.
            if (ThisObject is Type && (Type)ThisObject == TargetType)
                return true;
            if (objectType == TargetType)
                return true;
            // Only classes are walked, not interfaces. The loop stops before System.Object, so
            // object as TargetType matches only through the direct equality check above.
            for (Type baseType = objectType.BaseType; baseType != null && baseType != typeof(object); baseType = baseType.BaseType)
            {
                if (baseType == TargetType)
                    return true;
            }
            return false;
        } 

        /// <summary>
        /// Joins the messages from the outermost exception to the innermost. Example: "Load failed"
        /// wrapping "Timeout" gives "Load failed -&gt; Timeout". The parameter itself is reused as
        /// the loop cursor, and an AggregateException contributes only its first inner exception.
        /// </summary>
        public static string FormatException(Exception Exp)
        {
            StringBuilder message = new StringBuilder();
            message.Append(Exp.Message);
            for (Exp = Exp.InnerException; Exp != null; Exp = Exp.InnerException)
            {
                message.Append(" -> ");
                message.Append(Exp.Message);
            }
            return message.ToString();
        }

#region Binary Serialization 

        /// <summary>
        /// Reads one object graph from the bytes and casts it to T. A graph of another type throws
        /// InvalidCastException.
        /// </summary>
        public static T DeserializeFromBinary<T>(byte[] bytes) 
        {
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                // A new MemoryStream over a byte array already starts at position 0; the reset
                // only makes the starting point explicit.
                stream.Position = 0;
                IFormatter formatter = new BinaryFormatter();
                return (T)formatter.Deserialize(stream);
            }
        }

        /// <summary>
        /// The runtime type of Obj decides what BinaryFormatter writes, and every type in the graph
        /// must be marked serializable. ToArray returns only the written bytes, not the spare
        /// buffer capacity.
        /// </summary>
        public static byte[] SerializeIntoBinary<T>(object Obj) 
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, Obj);
                return stream.ToArray();
            }
        }

#endregion
        
#region VELTEVIKXml Serialization

        /// <summary>
        /// Builds a fresh XmlSerializer for T on every call and hands off to the private
        /// stream-based overload.
        /// </summary>
        public static T DeserializeFromXml<T>(string Xml) 
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            return DeserializeFromXml<T>(serializer, Xml);
        }

        /// <summary>
        /// Takes its serializer from VeltevikXmlSerializerHelper for typeof(T) together with
        /// AllTypes.
        /// </summary>
        public static T DeserializeFromXml<T>(string Xml, Type[] AllTypes) 
        {
            XmlSerializer serializer = VeltevikXmlSerializerHelper.GetSerializer(typeof(T), AllTypes);
            return DeserializeFromXml<T>(serializer, Xml);
        }

        public static String SerializeIntoXml<T>(object Obj)
        {
            // The empty string is passed as the default namespace for the serializer.
            XmlSerializer serializer = new XmlSerializer(typeof(T), "");
            return SerializeIntoXml(serializer, Obj);
        }

        public static String SerializeIntoXml<T>(object Obj, Type[] AllTypes)
        {
            XmlSerializer serializer = VeltevikXmlSerializerHelper.GetSerializer(typeof(T), AllTypes);
            return SerializeIntoXml(serializer, Obj);
        }

        /// <summary>
        /// Encodes the text into a UTF-16 MemoryStream and deserializes from that stream, so the
        /// XmlSerializer reads bytes whose byte-order mark gives their encoding.
        /// </summary>
        private static T DeserializeFromXml<T>(XmlSerializer serializer, string xml)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (StreamWriter writer = new StreamWriter(stream, Encoding.GetEncoding("UTF-16")))
                {
                    writer.Write(xml);
                    writer.Flush();
                    // The writer leaves the stream positioned at its end. Without rewinding,
                    // Deserialize would find no content and fail.
                    stream.Seek(0, SeekOrigin.Begin);
                    // Deserialize finishes before the using blocks dispose the writer and stream,
                    // so returning from inside them is fine.
                    return (T)serializer.Deserialize(stream);
                }
            }
        }

        /// <summary>
        /// Serializing through a UTF-16 StreamWriter makes the XML declaration name utf-16. The
        /// StreamReader then detects the byte-order mark and decodes the bytes back into a .NET
        /// string.
        /// </summary>
        private static string SerializeIntoXml(XmlSerializer serializer, object obj)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (StreamWriter writer = new StreamWriter(stream, Encoding.GetEncoding("UTF-16")))
                {
                    serializer.Serialize(writer, obj);
                    writer.Flush();
                    // The rewind is required because the reader shares the same stream the writer
                    // just filled.
                    stream.Seek(0, SeekOrigin.Begin);
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
        }
#endregion

        /// <summary>
        /// Flattens a schema object into one column list. Columns of nested objects come first,
        /// renamed with a path prefix; the object's own columns are copied last under their plain
        /// names. Each nested group repeats its object's columns once per link type. Example:
        /// object "Person" with link types "Owner" and "Buyer" and column "Name" gives
        /// "Person.Owner.Name" and "Person.Buyer.Name".
        /// </summary>
        public static List<VeltevikSchemaColumn> GetAllObjectColumns(VeltevikSchemaObject SchemaObject)
        {
            List<VeltevikSchemaColumn> columns = new List<VeltevikSchemaColumn>();
            if (SchemaObject != null)
            {
                foreach (VeltevikSchemaObjectGroup group in SchemaObject.ObjectGroups)
                {
                    VeltevikSchemaObject groupObject = group.SchemaObject;
                    // When LinkTypes is an existing empty list, the "" added next goes into the
                    // schema's own list, so later calls already find one entry there. A group
                    // without link types yields names with an empty middle part, such as
                    // "Person..Name".
                    List<string> linkTypes = group.LinkTypes ?? new List<string>();
                    if (linkTypes.Count == 0)
                        linkTypes.Add("");
                    foreach (string linkType in linkTypes)
                    {
                        // The top level uses the nested object's Name, while GetObjectColumns uses
                        // the group's Name for deeper levels.
                        string prefix = groupObject.Name + "." + linkType;
                        columns.AddRange(GetObjectColumns(groupObject, prefix));
                    }
                }
                foreach (VeltevikSchemaColumn column in SchemaObject.Columns)
                    columns.Add(column.Copy());
            }
            return columns;
        }

        /// <summary>
        /// Data counterpart of GetAllObjectColumns. Link types are gathered from the items
        /// themselves, and within each group only the first item for each distinct, non-empty link
        /// type contributes columns. An item whose link type is null or empty adds nothing, unlike
        /// the schema side, which uses "" as a link type.
        /// </summary>
        public static List<VeltevikColumn> GetAllObjectDataColumns(VeltevikObject DataObject)
        {
            List<VeltevikColumn> columns = new List<VeltevikColumn>();
            if (DataObject != null)
            {
                foreach (VeltevikObjectGroup group in DataObject.ObjectGroups)
                {
                    List<string> linkTypes = new List<string>();
                    foreach (VeltevikObject item in group.Objects)
                    {
                        string linkType = item.LinkType.ToVeltevikString();
                        // The linkTypes list is rebuilt for each group, so the same link type can
                        // appear again under another group.
                        if (!linkTypes.Contains(linkType) && !string.IsNullOrEmpty(linkType))
                        {
                            linkTypes.Add(linkType);
                            string prefix = item.Name + "." + linkType;
                            columns.AddRange(GetObjectDataColumns(item, prefix));
                        }
                    }
                }
                foreach (VeltevikColumn column in DataObject.Columns)
                    columns.Add(column.Copy());
            }
            return columns;
        }

        /// <summary>
        /// Recursive step for GetAllObjectColumns. Every column is prefixed with the full path, and
        /// each deeper group adds its group name and link type. Example: Prefix "Person.Owner",
        /// group "Address", link type "Home" and column "City" give
        /// "Person.Owner.Address.Home.City".
        /// </summary>
        private static List<VeltevikSchemaColumn> GetObjectColumns(VeltevikSchemaObject SchemaObject, string Prefix)
        {
            List<VeltevikSchemaColumn> columns = new List<VeltevikSchemaColumn>();
            if (SchemaObject != null)
            {
                foreach (VeltevikSchemaObjectGroup group in SchemaObject.ObjectGroups)
                {
                    VeltevikSchemaObject groupObject = group.SchemaObject;
                    List<string> linkTypes = group.LinkTypes ?? new List<string>();
                    if (linkTypes.Count == 0)
                        linkTypes.Add("");
                    foreach (string linkType in linkTypes)
                    {
                        string prefix = Prefix + "." + group.Name + "." + linkType;
                        columns.AddRange(GetObjectColumns(groupObject, prefix));
                    }
                }
                foreach (VeltevikSchemaColumn column in SchemaObject.Columns)
                {
                    // Copy is renamed rather than the schema column itself, so the schema keeps
                    // its original names.
                    VeltevikSchemaColumn copy = column.Copy();
                    copy.Name = Prefix + "." + column.Name;
                    columns.Add(copy);
                }
            }
            return columns;
        }

        /// <summary>
        /// Recursive step for GetAllObjectDataColumns, using the same path rules and
        /// first-item-per-link-type rule. Columns are rebuilt from name, type and value instead of
        /// copied.
        /// </summary>
        private static List<VeltevikColumn> GetObjectDataColumns(VeltevikObject DataObject, string Prefix)
        {
            List<VeltevikColumn> columns = new List<VeltevikColumn>();
            if (DataObject != null)
            {
                foreach (VeltevikObjectGroup group in DataObject.ObjectGroups)
                {
                    List<string> linkTypes = new List<string>();
                    foreach (VeltevikObject item in group.Objects)
                    {
                        string linkType = item.LinkType.ToVeltevikString();
                        if (!linkTypes.Contains(linkType) && !string.IsNullOrEmpty(linkType))
                        {
                            linkTypes.Add(linkType);
                            string prefix = Prefix + "." + group.Name + "." + linkType;
                            columns.AddRange(GetObjectDataColumns(item, prefix));
                        }
                    }
                }
                foreach (VeltevikColumn column in DataObject.Columns)
                {
                    string name = Prefix + "." + column.Name;
                    columns.Add(new VeltevikColumn(name, column.ColumnType, column.Value));
                }
            }
            return columns;
        }

        /// <summary>
        /// Builds an empty table with one column per schema column. Date and Datetime become
        /// DateTime columns and everything else becomes string, through ConvertColumnType. Two
        /// columns with the same name make DataColumnCollection.Add throw DuplicateNameException.
        /// </summary>
        public static DataTable CreateDataTableFromColumnList(string Name, List<VeltevikSchemaColumn> ColumnList)
        {
            DataTable table = new DataTable(Name);
            foreach (VeltevikSchemaColumn column in ColumnList)
            {
                DataColumn dataColumn = new DataColumn { ColumnName = column.Name, DataType = ConvertColumnType(column.ColumnType) };
                table.Columns.Add(dataColumn);
            }
            return table;
        }

        /// <summary>
        /// Appends exactly one row to Data and returns the same table. Every column name must exist
        /// in Data, or the row indexer throws ArgumentException. A name that is not in ColumnList
        /// keeps the new row's default, which is DBNull unless the DataColumn sets a DefaultValue.
        /// </summary>
        public static DataTable AddColumnListToDataTable(DataTable Data, List<VeltevikColumn> ColumnList)
        {
            DataRow row = Data.NewRow();
            foreach (VeltevikColumn column in ColumnList)
            {
                if (column.Value == null)
                {
                    row[column.Name] = DBNull.Value;
                    continue;
                }
                // Date values go through their string form and ToNullabeDateTime. When that yields
                // no value, the cell is not assigned and keeps its default.
                if (column.ColumnType == ColumnTypes.Datetime || column.ColumnType == ColumnTypes.Date)
                {
                    DateTime? dateValue = column.Value.ToVeltevikString().ToNullabeDateTime();
                    if (dateValue.HasValue)
                        row[column.Name] = dateValue.Value;
                }
                else
                {
                    row[column.Name] = column.Value;
                }
            }
            Data.Rows.Add(row);
            return Data;
        }

        /// <summary>
        /// Decides the DataTable column type used by CreateDataTableFromColumnList: only Date and
        /// Datetime keep a DateTime type. Integer, Numeric, Boolean and the rest are stored as
        /// string.
        /// </summary>
        public static Type ConvertColumnType(ColumnTypes ColumnType)
        {
            switch (ColumnType)
            {
                case ColumnTypes.Datetime:
                case ColumnTypes.Date:
                    return typeof(DateTime);
                default:
                    return typeof(string);
            }
        }

        /// <summary>
        /// Maps a .NET TypeCode to a column type. Byte, SByte, Char and other codes not listed fall
        /// to String, so TypeCode.Byte gives String, not Integer. Currency is never produced here.
        /// </summary>
        public static ColumnTypes GetColumnType(TypeCode ColumnType)
        {
            switch (ColumnType)
            {
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    return ColumnTypes.Integer;
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return ColumnTypes.Numeric;
                case TypeCode.Boolean:
                    return ColumnTypes.Boolean;
                case TypeCode.DateTime:
                    return ColumnTypes.Datetime;
                default:
                    return ColumnTypes.String;
            }
        }

        /// <summary>
        /// Copies values from a flattened row back into the object. Top-level columns are read by
        /// plain name and first-level nested columns by "ItemName.LinkType.Column", matching
        /// GetAllObjectDataColumns at one level of nesting. Columns missing from the table are left
        /// unchanged, and DBNull becomes null.
        /// </summary>
        public static VeltevikObject FillObjectByDataRow(VeltevikObject DataObject, DataRow Row)
        {
            foreach (VeltevikColumn column in DataObject.Columns)
            {
                if (Row.Table.Columns.Contains(column.Name))
                    column.SetValue(Row[column.Name] == DBNull.Value ? null : Row[column.Name]);
            }
            foreach (VeltevikObjectGroup group in DataObject.ObjectGroups)
            {
                // Every item is filled, including items that share a link type. Items with the
                // same name and link type all receive the same row value, whereas
                // GetAllObjectDataColumns emits only the first.
                foreach (VeltevikObject item in group.Objects)
                {
                    foreach (VeltevikColumn column in item.Columns)
                    {
                        string name = item.Name + "." + item.LinkType.ToVeltevikString() + "." + column.Name;
                        if (Row.Table.Columns.Contains(name))
                            column.SetValue(Row[name] == DBNull.Value ? null : Row[name]);
                    }
                }
            }
            return DataObject;
        }

        /// <summary>
        /// Applies each mapping in turn, then validates. A mapping with a TargetGroup writes into
        /// the single item of that group with the mapping's link type, creating the group, item and
        /// column from the schema when they are missing. A mapping without one writes a top-level
        /// column. Finally every non-nillable, writable, non-unique-key schema column at the top
        /// level and in mapped groups must hold a value, or a localized ERR_Required exception is
        /// thrown.
        /// </summary>
        public static VeltevikObject FillObjectByMapping(VeltevikSchemaObject SchemaObject, VeltevikObject TargetObject, VeltevikObject SourceObject, List<VeltevikMapping> MappingList)
        {
            foreach (VeltevikMapping mapping in MappingList)
            {
                bool groupCreated = false;
                bool objectCreated = false;
                bool columnCreated = false;

                // A mapping whose source cannot be found still writes to the target, using the
                // value of a new, empty VeltevikColumn.
                VeltevikColumn sourceColumn = GetSourceColumnByMapping(SourceObject, mapping) ?? new VeltevikColumn();
                string targetGroupName = mapping.TargetGroup;

                if (targetGroupName != null)
                {
                    VeltevikObjectGroup targetGroup = TargetObject.ObjectGroups.Find(item => item.Name.ToLower() == targetGroupName.ToLower());
                    VeltevikSchemaObjectGroup schemaGroup = SchemaObject.ObjectGroups.Find(item => item.Name.ToLower() == targetGroupName.ToLower());
                    if (targetGroup == null)
                    {
                        targetGroup = new VeltevikObjectGroup(targetGroupName);
                        groupCreated = true;
                    }

                    // Link types are compared case-insensitively. More than one match is rejected,
                    // so a mapping never has to guess which item to write.
                    List<VeltevikObject> linkedObjects = targetGroup.Objects.FindAll(item => item.LinkType != null && item.LinkType.ToLower() == mapping.TargetLinkType.ToLower());
                    if (linkedObjects.Count > 1)
                        throw new VeltevikOperationAmbiguousLinkTypeException(TargetObject.Name + " : " + targetGroup.Name + " : " + mapping.TargetLinkType);

                    VeltevikObject targetItem = linkedObjects.Count == 1 ? linkedObjects[0] : null;
                    VeltevikSchemaObject schemaItem = schemaGroup.SchemaObject;
                    // New items take their id columns and updated-date column from the schema
                    // group's object. Note that the item is named after the target group, not
                    // after the schema object.
                    if (targetItem == null)
                    {
                        targetItem = new VeltevikObject(targetGroupName);
                        foreach (VeltevikSchemaColumn idColumn in schemaItem.IdColumns)
                            targetItem.IdColumns.Add(idColumn.ToVeltevikColumn());
                        if (schemaItem.UpdatedDateColumn != null)
                            targetItem.UpdatedDateColumn = schemaItem.UpdatedDateColumn.ToVeltevikColumn();
                        targetItem.LinkType = mapping.TargetLinkType;
                        objectCreated = true;
                    }

                    VeltevikColumn targetColumn = targetItem.Columns.Find(item => item.Name.ToLower() == mapping.TargetColumn.Name.ToLower());
                    if (targetColumn == null)
                    {
                        VeltevikSchemaColumn schemaColumn = schemaItem.Columns.Find(item => item.Name.ToLower() == mapping.TargetColumn.Name.ToLower());
                        if (schemaColumn != null)
                            targetColumn = schemaColumn.ToVeltevikColumn();
                        columnCreated = true;
                    }

                    // The created flags defer attaching new columns, items and groups until a
                    // column is actually found or built. A mapping that names a column absent from
                    // both target and schema therefore leaves no empty group or item behind.
                    if (targetColumn != null)
                    {
                        targetColumn.Value = sourceColumn.Value;
                        if (columnCreated)
                            targetItem.Columns.Add(targetColumn);
                        if (objectCreated)
                            targetGroup.Objects.Add(targetItem);
                        if (groupCreated)
                            TargetObject.ObjectGroups.Add(targetGroup);
                    }
                }
                else
                {
                    VeltevikColumn targetColumn = TargetObject.Columns.Find(item => item.Name.ToLower() == mapping.TargetColumn.Name.ToLower());
                    if (targetColumn == null)
                    {
                        VeltevikSchemaColumn schemaColumn = SchemaObject.Columns.Find(item => item.Name.ToLower() == mapping.TargetColumn.Name.ToLower());
                        if (schemaColumn != null)
                            targetColumn = schemaColumn.ToVeltevikColumn();
                        columnCreated = true;
                    }

                    if (targetColumn != null)
                    {
                        targetColumn.Value = sourceColumn.Value;
                        if (columnCreated)
                            TargetObject.Columns.Add(targetColumn);
                    }
                }
            }

            // Validation runs after all mappings, so a required column can be filled by any
            // mapping in the list regardless of order. The required rule is: not Nillable, not
            // ReadOnly and not IsUniqueKey.
            foreach (VeltevikSchemaColumn schemaColumn in SchemaObject.Columns)
            {
                if (!schemaColumn.Nillable && !schemaColumn.ReadOnly && !schemaColumn.IsUniqueKey)
                {
                    if (TargetObject[schemaColumn.Name] == null || !TargetObject[schemaColumn.Name].HasValue)
                        throw new Exception(string.Format(GlobalLocalizedStrings.Localize("ERR_Required"), schemaColumn.Name, SchemaObject.Name));
                }
            }

            // Target groups with no schema counterpart, or whose schema group has no object, are
            // not validated.
            foreach (VeltevikObjectGroup targetGroup in TargetObject.ObjectGroups)
            {
                VeltevikSchemaObjectGroup schemaGroup = SchemaObject.ObjectGroups.Find(item => item.Name.ToLower() == targetGroup.Name.ToLower());
                if (schemaGroup == null || schemaGroup.SchemaObject == null)
                    continue;

                foreach (VeltevikObject targetItem in targetGroup.Objects)
                {
                    foreach (VeltevikSchemaColumn schemaColumn in schemaGroup.SchemaObject.Columns)
                    {
                        if (!schemaColumn.Nillable && !schemaColumn.ReadOnly && !schemaColumn.IsUniqueKey)
                        {
                            if (targetItem[schemaColumn.Name] == null || !targetItem[schemaColumn.Name].HasValue)
                                throw new Exception(string.Format(GlobalLocalizedStrings.Localize("ERR_Required"), schemaColumn.Name, schemaGroup.SchemaObject.Name));
                        }
                    }
                }
            }

            return TargetObject;
        }

        /// <summary>
        /// Finds the source column a mapping reads. SourceGroup null means a top-level column;
        /// otherwise it is group, then item by link type, then column, all case-insensitive. Unlike
        /// the target side, several items with the same link type are not rejected: Find takes the
        /// first. Any miss returns null.
        /// </summary>
        public static VeltevikColumn GetSourceColumnByMapping(VeltevikObject SourceObject, VeltevikMapping Mapping)
        {
            string groupName = Mapping.SourceGroup;
            if (groupName == null)
                return SourceObject.Columns.Find(item => item.Name.ToLower() == Mapping.SourceColumn.Name.ToLower());

            VeltevikObjectGroup group = SourceObject.ObjectGroups.Find(item => item.Name.ToLower() == groupName.ToLower());
            if (group != null)
            {
                VeltevikObject sourceItem = group.Objects.Find(item => item.LinkType.ToVeltevikString().ToLower() == Mapping.SourceLinkType.ToLower());
                if (sourceItem != null)
                    return sourceItem.Columns.Find(item => item.Name.ToLower() == Mapping.SourceColumn.Name.ToLower());
            }
            return null;
        }

        /// <summary>
        /// Serializes columns as "name|:|value|;|" per column, after sorting by name
        /// case-insensitively. Example: B=2 and a=1 give "a|:|1|;|B|:|2|;|". The sort reorders the
        /// caller's list in place. Names and values must not contain either separator for
        /// StringToColumnList to read them back.
        /// </summary>
        public static string ColumnListToString(List<VeltevikColumn> Columns)
        {
            if (Columns == null || Columns.Count == 0)
                return "";

            StringBuilder result = new StringBuilder();
            Columns.Sort((C1, C2) => C1.Name.ToLower().CompareTo(C2.Name.ToLower()));
            foreach (VeltevikColumn column in Columns)
            {
                result.Append(column.Name);
                result.Append("|:|");
                result.Append(column.Value.ToVeltevikString());
                result.Append("|;|");
            }
            return result.ToString();
        }

        /// <summary>
        /// Reverses ColumnListToString; every column comes back typed String and the result is
        /// sorted by name. Because empty pieces are removed, "x|:||;|" yields column x with no
        /// value assigned, and an entry without "|:|" becomes a column named by the whole entry.
        /// </summary>
        public static List<VeltevikColumn> StringToColumnList(string Input)
        {
            List<VeltevikColumn> columns = new List<VeltevikColumn>();
            if (!string.IsNullOrEmpty(Input))
            {
                foreach (string entry in Input.Split(new string[] { "|;|" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] parts = entry.Split(new string[] { "|:|" }, StringSplitOptions.RemoveEmptyEntries);
                    VeltevikColumn column = new VeltevikColumn(parts[0], ColumnTypes.String);
                    if (parts.Length > 1)
                        column.Value = parts[1];
                    columns.Add(column);
                }
                columns.Sort((C1, C2) => C1.Name.ToLower().CompareTo(C2.Name.ToLower()));
            }
            return columns;
        }

        /// <summary>
        /// Reads the number after the pipe. Example: "Order|3" gives 3, and a name without a pipe
        /// gives 0. Text must follow the pipe: "Order|" splits into a single part, so indexing [1]
        /// throws IndexOutOfRangeException.
        /// </summary>
        public static int GetRepeatCount(string Name)
        {
            if (!string.IsNullOrEmpty(Name) && Name.Contains("|"))
                return Name.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries)[1].ToInt();
            return 0;
        }

        /// <summary>
        /// Adds or increments the repeat suffix that GetRepeatCount reads. Example: "Order" gives
        /// "Order|1", and "Order|1" gives "Order|2". Parts after the second are dropped, so "a|2|x"
        /// gives "a|3". Null or empty input gives null.
        /// </summary>
        public static string SetRepeatCount(string Name)
        {
            if (string.IsNullOrEmpty(Name))
                return null;
            if (Name.Contains("|"))
            {
                string[] parts = Name.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                int count = parts[1].ToInt() + 1;
                return parts[0] + "|" + count.ToString();
            }
            return Name + "|1";
        }

        /// <summary>
        /// Returns the latest source updated-date among results that count as processed: Success,
        /// Warnings and Skipped, plus Failed when ErrorAction is IGNORE. Results without an
        /// updated-date value are ignored. Returns null for an empty list or when nothing
        /// qualifies. Each qualifying value must be a boxed DateTime for the cast in Max.
        /// </summary>
        public static DateTime? GetMaxUpdatedDate(List<VeltevikJobResult> Results, ErrorActions ErrorAction)
        {
            if (Results.Count == 0)
                return null;

            List<VeltevikJobResult> updatedResults = Results.Where(r =>
                (r.Result == VeltevikJobResultTypes.Success || r.Result == VeltevikJobResultTypes.Warnings || r.Result == VeltevikJobResultTypes.Skipped || (r.Result == VeltevikJobResultTypes.Failed && ErrorAction == ErrorActions.IGNORE))
                && r.SourceObject.UpdatedDateColumn != null
                && r.SourceObject.UpdatedDateColumn.HasValue).ToList();

            if (updatedResults.Count == 0)
                return null;

            return updatedResults.Max(r => (DateTime)r.SourceObject.UpdatedDateColumn.Value);
        }
        
        public static void RemoveFromList(List<VeltevikParam> BaseList, List<string> RemoveList)
        {
            // The HashSet uses the default ordinal, case-sensitive string comparison; duplicates
            // in RemoveList are harmless. BaseList is changed in place.
            HashSet<string> removeSet = new HashSet<string>(RemoveList);
            BaseList.RemoveAll(pb => removeSet.Contains(pb.Value.ToVeltevikString()));
        }

        /// <summary>
        /// Builds one condition on column data.&lt;Name&gt; of the wrapped query. Date, Integer and
        /// Numeric values are parsed first. A parsable value with a comparison operator becomes a
        /// literal comparison, and a value that does not parse goes to AppendMissingValueFilter.
        /// Example: Integer column Qty with EQUAL and "abc" gives "data.Qty IS NULL", and GREATER
        /// with "5" gives "data.Qty &gt; 5". Other column types go through AppendTextFilter.
        /// </summary>
        public static string GetQueryFilterStatement(VeltevikQuerySchemaColumn FilterColumn, QueryFilterOperatorTypes FilterOperator, object FilterValue, OdbcTypes OdbcType)
        {
            StringBuilder statement = new StringBuilder();
            string symbol = GetComparisonSymbol(FilterOperator);

            switch (FilterColumn.ColumnType)
            {
                case ColumnTypes.Datetime:
                case ColumnTypes.Date:
                    statement.Append("data.");
                    statement.Append(FilterColumn.Name);
                    DateTime dateValue;
                    if (DateTime.TryParse(FilterValue.ToVeltevikString(), out dateValue))
                    {
                        if (symbol != null)
                        {
                            // Only the date part is compared: SqlDateFormat drops the time of day
                            // from the parsed value. TryParse uses the current culture, so
                            // day/month order in the input depends on it.
                            string formattedDate = dateValue.ToString(SqlDateFormat);
                            if (OdbcType == OdbcTypes.ORACLE)
                            {
                                // For Oracle, NOTEQUAL is written as "<>" and the literal is
                                // converted with to_date, using SqlDateFormat as the mask.
                                string oracleSymbol = FilterOperator == QueryFilterOperatorTypes.NOTEQUAL ? "<>" : symbol;
                                statement.Append(" " + oracleSymbol + " to_date('" + formattedDate + "','" + SqlDateFormat + "')");
                            }
                            else
                            {
                                statement.Append(" " + symbol + " '" + formattedDate + "'");
                            }
                        }
                        else
                        {
                            AppendNullFilter(statement, FilterOperator);
                        }
                    }
                    else
                    {
                        AppendMissingValueFilter(statement, FilterOperator);
                    }
                    break;

                case ColumnTypes.Integer:
                    statement.Append("data.");
                    statement.Append(FilterColumn.Name);
                    int intValue;
                    if (int.TryParse(FilterValue.ToVeltevikString(), out intValue))
                    {
                        if (symbol != null)
                            statement.Append(" " + symbol + " " + intValue.ToString());
                        else
                            AppendNullFilter(statement, FilterOperator);
                    }
                    else
                    {
                        AppendMissingValueFilter(statement, FilterOperator);
                    }
                    break;

                case ColumnTypes.Numeric:
                    statement.Append("data.");
                    statement.Append(FilterColumn.Name);
                    double doubleValue;
                    if (double.TryParse(FilterValue.ToVeltevikString(), out doubleValue))
                    {
                        if (symbol != null)
                            statement.Append(" " + symbol + " " + doubleValue.ToString().Replace(",", "."));
                        else
                            AppendNullFilter(statement, FilterOperator);
                    }
                    else
                    {
                        AppendMissingValueFilter(statement, FilterOperator);
                    }
                    break;

                default:
                    // For Oracle, both the column and the literal are wrapped in UPPER so text
                    // comparisons ignore case; other dialects compare the text as it is.
                    if (OdbcType == OdbcTypes.ORACLE)
                    {
                        statement.Append("UPPER(data." + FilterColumn.Name + ")");
                        AppendTextFilter(statement, FilterOperator, FilterValue, true);
                    }
                    else
                    {
                        statement.Append("data.");
                        statement.Append(FilterColumn.Name);
                        AppendTextFilter(statement, FilterOperator, FilterValue, false);
                    }
                    break;
            }

            return statement.ToString();
        }

        /// <summary>
        /// Wraps Query.Statement as derived table "data", adds the custom clause and the filters,
        /// and orders by the normalized orderBy or by the first query column. Paging is applied
        /// only when no column has a summary type and both MaxCount and StartIndex are given.
        /// StartIndex is exclusive and StartIndex+MaxCount inclusive: StartIndex 20 with MaxCount
        /// 10 returns rows 21 to 30. An OdbcType other than the three handled falls through and
        /// returns the filtered statement with no ORDER BY.
        /// </summary>
        public static string GetServiceQueryStatement(VeltevikQuery Query, int? MaxCount, int? StartIndex, String orderBy, List<VeltevikQueryFilter> filterBy, OdbcTypes OdbcType = OdbcTypes.SQL, string customWhereClause = null)
        {
            StringBuilder statement = new StringBuilder();
            StringBuilder orderByColumns = new StringBuilder();

            // Order-by parts naming unknown columns are dropped, so an input with no valid parts
            // becomes "" and falls back to the first column. Query.Columns must therefore hold at
            // least one column.
            orderBy = NormalizeOrderBy(orderBy, Query.Columns.Select(c => c.Name));
            if (!string.IsNullOrEmpty(orderBy))
            {
                string[] orderParts = orderBy.Split(',');
                for (int i = 0; i < orderParts.Length; i++)
                {
                    orderByColumns.Append("data." + orderParts[i]);
                    if (i < orderParts.Length - 1)
                        orderByColumns.Append(",");
                }
            }
            else
            {
                orderByColumns.Append("data." + Query.Columns[0].Name);
                orderBy = Query.Columns[0].Name;
            }

            statement.Append("SELECT data.* ");
            statement.Append("FROM (");
            statement.Append(Query.Statement);
            statement.Append(") data");

            // The custom clause claims the WHERE keyword first, so the filters that follow are
            // joined to it with AND.
            bool isFirstCondition = true;
            if (!string.IsNullOrEmpty(customWhereClause))
            {
                statement.Append(" WHERE ");
                statement.Append(customWhereClause);
                isFirstCondition = false;
            }
            AppendQueryFilters(statement, Query, filterBy, OdbcType, isFirstCondition);

            bool hasSummary = Query.Columns.Find(c => c.SummaryType != QuerySummaryTypes.NONE) != null;
            if (!hasSummary && MaxCount.HasValue && StartIndex.HasValue)
            {
                if (OdbcType == OdbcTypes.SQL)
                {
                    // The SQL Server form uses the bare orderBy names because the outer query sees
                    // B's columns directly, not the alias "data".
                    return "SELECT * FROM (SELECT *, ROW_NUMBER() over(ORDER BY " + orderBy + ") AS rowranking FROM (" + statement.ToString()
                        + ") B) AS A WHERE rowranking > " + StartIndex + " and rowranking <= " + (StartIndex + MaxCount).ToString();
                }
                if (OdbcType == OdbcTypes.ORACLE)
                {
                    // Oracle applies ROWNUM only after the inner ORDER BY, which is why the
                    // ordering is placed inside the derived table before the row-number filter.
                    return "SELECT * FROM (SELECT ourOracleDerivedTable.*, ROWNUM ourOracleDerivedTableRowNum FROM (" + statement.ToString()
                        + " ORDER BY " + orderByColumns.ToString() + ") ourOracleDerivedTable) WHERE ourOracleDerivedTableRowNum <= " + (StartIndex + MaxCount).ToString()
                        + " AND ourOracleDerivedTableRowNum > " + StartIndex;
                }
                if (OdbcType == OdbcTypes.MYSQL)
                {
                    // MySQL's LIMIT takes offset then count, which are StartIndex and MaxCount.
                    return statement.ToString() + " ORDER BY " + orderByColumns.ToString() + " LIMIT " + StartIndex + ", " + MaxCount.ToString();
                }
            }
            else
            {
                statement.Append(" ORDER BY " + orderByColumns.ToString());
            }

            return statement.ToString();
        }

        /// <summary>
        /// Builds the count for the same data: same derived table, custom clause and filters as
        /// GetServiceQueryStatement. No ORDER BY or paging is added, so the count covers the whole
        /// filtered set.
        /// </summary>
        public static string GetServiceQueryCountStatement(VeltevikQuery Query, int? MaxCount, int? StartIndex, String orderBy, List<VeltevikQueryFilter> filterBy, OdbcTypes OdbcType = OdbcTypes.SQL, string customWhereClause = null)
        {
            StringBuilder statement = new StringBuilder();
            statement.Append("SELECT count(*) as c");
            statement.Append(" FROM (");
            statement.Append(Query.Statement);
            statement.Append(") data");

            bool isFirstCondition = true;
            if (!string.IsNullOrEmpty(customWhereClause))
            {
                statement.Append(" WHERE ");
                statement.Append(customWhereClause);
                isFirstCondition = false;
            }
            AppendQueryFilters(statement, Query, filterBy, OdbcType, isFirstCondition);

            return statement.ToString();
        }

        /// <summary>
        /// XML-row version of GetQueryFilterStatement. The column value is taken from position
        /// ColumnIndex of the stored XML row and cast to the column's type before comparison.
        /// Parsing, literal formatting and missing-value handling follow the same rules, except
        /// that no Oracle form exists here.
        /// </summary>
        public static string GetXmlFilterStatement(VeltevikQuerySchemaColumn FilterColumn, QueryFilterOperatorTypes FilterOperator, object FilterValue, int ColumnIndex)
        {
            StringBuilder statement = new StringBuilder();
            string symbol = GetComparisonSymbol(FilterOperator);
            string valuePath = GetXmlValuePath(ColumnIndex);

            switch (FilterColumn.ColumnType)
            {
                case ColumnTypes.Datetime:
                case ColumnTypes.Date:
                    statement.Append("CAST(" + valuePath + " as datetime)");
                    DateTime dateValue;
                    if (DateTime.TryParse(FilterValue.ToVeltevikString(), out dateValue))
                    {
                        if (symbol != null)
                            statement.Append(" " + symbol + " '" + dateValue.ToString(SqlDateFormat) + "'");
                    }
                    else
                    {
                        AppendMissingValueFilter(statement, FilterOperator);
                    }
                    break;

                case ColumnTypes.Integer:
                    statement.Append("CAST(" + valuePath + " as int)");
                    int intValue;
                    if (int.TryParse(FilterValue.ToVeltevikString(), out intValue))
                    {
                        if (symbol != null)
                            statement.Append(" " + symbol + " " + intValue.ToString());
                        else
                            AppendNullFilter(statement, FilterOperator);
                    }
                    else
                    {
                        AppendMissingValueFilter(statement, FilterOperator);
                    }
                    break;

                case ColumnTypes.Numeric:
                    // Commas in the stored text become dots before the DECIMAL cast, matching the
                    // dot used in the formatted literal.
                    statement.Append("CAST(REPLACE(" + valuePath + ", ',', '.') AS DECIMAL(24,6))");
                    double doubleValue;
                    if (double.TryParse(FilterValue.ToVeltevikString(), out doubleValue))
                    {
                        if (symbol != null)
                            statement.Append(" " + symbol + " " + doubleValue.ToString().Replace(",", "."));
                        else
                            AppendNullFilter(statement, FilterOperator);
                    }
                    else
                    {
                        AppendMissingValueFilter(statement, FilterOperator);
                    }
                    break;

                default:
                    statement.Append(valuePath);
                    AppendTextFilter(statement, FilterOperator, FilterValue, false);
                    break;
            }

            return statement.ToString();
        }

        /// <summary>
        /// Selects XML rows of one service from ServiceData, excluding heading rows, and rebuilds
        /// each row's Columns as a VeltevikRow fragment. Each order-by column is also projected as
        /// a typed value aliased by its name, so ORDER BY and ROW_NUMBER can refer to it. Column
        /// positions in the stored XML must follow the order of SchemaColumns. Paging uses the same
        /// exclusive-start, inclusive-end ROW_NUMBER window as the SQL Server path in
        /// GetServiceQueryStatement.
        /// </summary>
        public static string GetServiceXmlStatement(int serviceId, string targetId, int? MaxCount, int? StartIndex, String orderBy, List<VeltevikQueryFilter> filterBy, List<VeltevikQuerySchemaColumn> SchemaColumns)
        {
            StringBuilder statement = new StringBuilder();
            statement.Append("SELECT data.query('<VeltevikRow xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">{./Columns}</VeltevikRow>') as Row");

            orderBy = NormalizeOrderBy(orderBy, SchemaColumns.Select(c => c.Name));
            if (!string.IsNullOrEmpty(orderBy))
            {
                foreach (string orderPart in orderBy.Split(','))
                {
                    // Only the first token is the column name; any ASC or DESC stays in orderBy
                    // for the final ORDER BY and the ROW_NUMBER clause.
                    string name = orderPart.Split(' ')[0];
                    int columnIndex = SchemaColumns.FindIndex(c => c.Name.ToLower() == name.ToLower());
                    if (columnIndex < 0)
                        continue;

                    string valuePath = GetXmlValuePath(columnIndex);
                    switch (SchemaColumns[columnIndex].ColumnType)
                    {
                        case ColumnTypes.Datetime:
                        case ColumnTypes.Date:
                            statement.Append(", CAST(" + valuePath + " as datetime) as " + name + " ");
                            break;
                        case ColumnTypes.Integer:
                            statement.Append(", CAST(" + valuePath + " as int) as " + name + " ");
                            break;
                        case ColumnTypes.Numeric:
                        case ColumnTypes.Currency:
                            statement.Append(", CAST(REPLACE(" + valuePath + ", ',', '.') AS DECIMAL(24,6)) as " + name + " ");
                            break;
                        default:
                            statement.Append(", " + valuePath + " as " + name + " ");
                            break;
                    }
                }
            }
            else
            {
                // With no usable order-by part, the first schema column is projected and used for
                // ordering, so SchemaColumns must not be empty.
                statement.Append(", " + GetXmlValuePath(0) + " as " + SchemaColumns[0].Name + " ");
                orderBy = SchemaColumns[0].Name;
            }

            // CROSS APPLY over nodes gives one result row per VeltevikRow element in seda_xml, and
            // the name data is bound to that node.
            statement.Append(" FROM ServiceData CROSS APPLY seda_xml.nodes('/VeltevikRow') as t(data)");
            statement.Append(" WHERE seda_isheading IS NULL AND seda_daseid = ");
            statement.Append(serviceId.ToString());
            AppendTargetFilter(statement, serviceId, targetId);
            AppendXmlFilters(statement, filterBy, SchemaColumns);

            bool hasSummary = SchemaColumns.Find(c => c.SummaryType != QuerySummaryTypes.NONE) != null;
            if (!hasSummary && MaxCount.HasValue && StartIndex.HasValue)
            {
                return "SELECT * FROM ( select * , ROW_NUMBER() over(ORDER BY " + orderBy + ") AS rowranking FROM (" + statement.ToString()
                    + ") B) AS A WHERE rowranking > " + StartIndex + " and rowranking <= " + (StartIndex + MaxCount).ToString();
            }

            if (!string.IsNullOrEmpty(orderBy))
                statement.Append(" ORDER BY " + orderBy);

            return statement.ToString();
        }

        /// <summary>
        /// Counts the rows GetServiceXmlStatement would return before paging: same table, heading
        /// exclusion, target filter and filters. Ordering and paging inputs do not affect the text.
        /// </summary>
        public static string GetServiceXmlCountStatement(int serviceId, string targetId, int? MaxCount, int? StartIndex, String orderBy, List<VeltevikQueryFilter> filterBy, List<VeltevikQuerySchemaColumn> SchemaColumns)
        {
            StringBuilder statement = new StringBuilder();
            statement.Append("SELECT count(*) as c");
            statement.Append(" FROM ServiceData CROSS APPLY seda_xml.nodes('/VeltevikRow') as t(data)");
            statement.Append(" WHERE seda_isheading IS NULL AND seda_daseid = ");
            statement.Append(serviceId.ToString());
            AppendTargetFilter(statement, serviceId, targetId);
            AppendXmlFilters(statement, filterBy, SchemaColumns);
            return statement.ToString();
        }

        /// <summary>
        /// Returns the heading rows (seda_isheading = 'Y') of the service, optionally limited by
        /// target, without filters or ordering.
        /// </summary>
        public static string GetServiceXmlHeadingStatement(int serviceId, string targetId)
        {
            StringBuilder statement = new StringBuilder();
            statement.Append("SELECT data.query('<VeltevikRow xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">{./Columns}</VeltevikRow>') as Row");
            statement.Append(" FROM ServiceData CROSS APPLY seda_xml.nodes('/VeltevikRow') as t(data)");
            statement.Append(" WHERE seda_isheading = 'Y' AND seda_daseid = ");
            statement.Append(serviceId.ToString());
            AppendTargetFilter(statement, serviceId, targetId);
            return statement.ToString();
        }

        /// <summary>
        /// Formats a value for display by column type; null or unparsable input gives "". N0 and N2
        /// use the current culture's group and decimal separators. Example, in an English culture:
        /// Integer 1234567 gives "1,234,567", and Numeric 1234.5 gives "1,234.50". Integer text
        /// such as "12.0" does not parse and gives "".
        /// </summary>
        public static string VeltevikColumnValue(VeltevikQuerySchemaColumn Column, object Value)
        {
            if (Value == null)
                return "";

            switch (Column.ColumnType)
            {
                case ColumnTypes.Date:
                    DateTime dateValue;
                    if (DateTime.TryParse(Value.ToString(), out dateValue))
                        return dateValue.ToString("dd.MM.yyyy");
                    return "";
                case ColumnTypes.Datetime:
                    DateTime dateTimeValue;
                    if (DateTime.TryParse(Value.ToString(), out dateTimeValue))
                        return dateTimeValue.ToString("dd.MM.yyyy HH:mm:ss");
                    return "";
                case ColumnTypes.Integer:
                    int intValue;
                    if (int.TryParse(Value.ToString(), out intValue))
                        return intValue.ToString("N0");
                    return "";
                case ColumnTypes.Numeric:
                case ColumnTypes.Currency:
                    double doubleValue;
                    if (double.TryParse(Value.ToString(), out doubleValue))
                        return doubleValue.ToString("N2");
                    return "";
                default:
                    return Value.ToVeltevikString();
            }
        }

        public static string GetMD5Hash(string Value)
        {
            if (string.IsNullOrEmpty(Value))
                return "";

            // The hash of the empty string is never computed; empty input returns "" above.
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // Encoding.Default is the system ANSI code page on .NET Framework and UTF-8 on .NET
            // Core, so hashes of non-ASCII text depend on the platform. BitConverter gives
            // uppercase hex pairs joined by dashes; removing the dashes leaves 32 characters.
            byte[] bytes = Encoding.Default.GetBytes(Value);
            return BitConverter.ToString(md5.ComputeHash(bytes)).Replace("-", "");
        }

        /// <summary>
        /// Maps the six comparison operators to SQL symbols. Null signals any other operator (null
        /// checks, CONTAINS and the like), which callers route to the null or text helpers.
        /// </summary>
        private static string GetComparisonSymbol(QueryFilterOperatorTypes FilterOperator)
        {
            switch (FilterOperator)
            {
                case QueryFilterOperatorTypes.EQUAL:
                    return "=";
                case QueryFilterOperatorTypes.GREATER:
                    return ">";
                case QueryFilterOperatorTypes.GREATEROREQUAL:
                    return ">=";
                case QueryFilterOperatorTypes.LOWER:
                    return "<";
                case QueryFilterOperatorTypes.LOWEROREQUAL:
                    return "<=";
                case QueryFilterOperatorTypes.NOTEQUAL:
                    return "!=";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Operators other than ISNULL and ISNOTNULL append nothing.
        /// </summary>
        private static void AppendNullFilter(StringBuilder statement, QueryFilterOperatorTypes FilterOperator)
        {
            if (FilterOperator == QueryFilterOperatorTypes.ISNULL)
                statement.Append(" IS NULL");
            else if (FilterOperator == QueryFilterOperatorTypes.ISNOTNULL)
                statement.Append(" IS NOT NULL");
        }

        // Used when the filter value cannot be parsed: equality turns into a null check
        private static void AppendMissingValueFilter(StringBuilder statement, QueryFilterOperatorTypes FilterOperator)
        {
            // ISNULL and ISNOTNULL land here too when the value does not parse, so they behave as
            // in AppendNullFilter whatever the value.
            if (FilterOperator == QueryFilterOperatorTypes.EQUAL || FilterOperator == QueryFilterOperatorTypes.ISNULL)
                statement.Append(" IS NULL");
            else if (FilterOperator == QueryFilterOperatorTypes.NOTEQUAL || FilterOperator == QueryFilterOperatorTypes.ISNOTNULL)
                statement.Append(" IS NOT NULL");
        }

        /// <summary>
        /// Appends the operator and quoted literal for text columns. Comparison operators use the
        /// symbol directly; the four LIKE operators wrap the text in %. Example: CONTAINS with
        /// O'Neil gives " LIKE '%O''Neil%'", or " LIKE UPPER('%O''Neil%')" when upperCase is set. %
        /// and _ inside the value keep their LIKE meaning.
        /// </summary>
        private static void AppendTextFilter(StringBuilder statement, QueryFilterOperatorTypes FilterOperator, object FilterValue, bool upperCase)
        {
            string text = EscapeSqlValue(FilterValue.ToVeltevikString());
            string open = upperCase ? "UPPER('" : "'";
            string close = upperCase ? "')" : "'";

            string symbol = GetComparisonSymbol(FilterOperator);
            if (symbol != null)
            {
                statement.Append(" " + symbol + " " + open + text + close);
                return;
            }

            switch (FilterOperator)
            {
                case QueryFilterOperatorTypes.CONTAINS:
                    statement.Append(" LIKE " + open + "%" + text + "%" + close);
                    break;
                case QueryFilterOperatorTypes.NOTCONTAINS:
                    statement.Append(" NOT LIKE " + open + "%" + text + "%" + close);
                    break;
                case QueryFilterOperatorTypes.STARTSWITH:
                    statement.Append(" LIKE " + open + text + "%" + close);
                    break;
                case QueryFilterOperatorTypes.ENDSWITH:
                    statement.Append(" LIKE " + open + "%" + text + close);
                    break;
                default:
                    AppendNullFilter(statement, FilterOperator);
                    break;
            }
        }

        /// <summary>
        /// Doubles single quotes so the value stays inside one SQL string literal; null and empty
        /// are returned as they are.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Accepts only AND or OR, in any case and with surrounding spaces: " or " gives "OR".
        /// Anything else returns null, and the filter helpers then skip the whole filter.
        /// </summary>
        private static string GetLogicOperator(string logic)
        {
            string upper = logic.Trim().ToUpper();
            if (upper == "AND" || upper == "OR")
                return upper;
            return null;
        }

        /// <summary>
        /// Rebuilds an order-by list from the parts that name a known column, written in the
        /// column's own spelling, with an optional ASC or DESC in any case. Parts with an unknown
        /// column, a bad direction or extra tokens are dropped. Example: "name desc, bogus, qty up"
        /// with columns Name and Qty gives "Name DESC". Null or empty input is returned unchanged.
        /// </summary>
        private static string NormalizeOrderBy(string orderBy, IEnumerable<string> columnNames)
        {
            if (string.IsNullOrEmpty(orderBy))
                return orderBy;

            List<string> parts = new List<string>();
            foreach (string orderPart in orderBy.Split(','))
            {
                string[] tokens = orderPart.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Length == 0 || tokens.Length > 2)
                    continue;
                string name = columnNames.FirstOrDefault(n => n != null && n.ToLower() == tokens[0].ToLower());
                if (name == null)
                    continue;
                if (tokens.Length == 2)
                {
                    string direction = tokens[1].ToUpper();
                    if (direction != "ASC" && direction != "DESC")
                        continue;
                    parts.Add(name + " " + direction);
                }
                else
                {
                    parts.Add(name);
                }
            }
            return string.Join(",", parts);
        }

        private static string GetXmlValuePath(int columnIndex)
        {
            // XPath positions are 1-based, so index 0 addresses VeltevikColumn[1]. The value is
            // read as nvarchar(max) and callers cast it as needed.
            return "data.value('(Columns/VeltevikColumn)[" + (columnIndex + 1).ToString() + "]/Value[1]', 'nvarchar(max)')";
        }

        /// <summary>
        /// Appends each usable filter as one parenthesized condition. An optional second condition
        /// is joined inside the parentheses by the filter's AND or OR. A filter is skipped entirely
        /// when its column, its logic word or its second column is unknown. The first appended
        /// condition opens the WHERE unless a custom clause already did; later ones are joined with
        /// AND. Example: "(data.Qty &gt; 5 OR data.Qty IS NULL)".
        /// </summary>
        private static void AppendQueryFilters(StringBuilder statement, VeltevikQuery Query, List<VeltevikQueryFilter> filterBy, OdbcTypes OdbcType, bool isFirstCondition)
        {
            if (filterBy == null)
                return;

            foreach (VeltevikQueryFilter filter in filterBy)
            {
                VeltevikQuerySchemaColumn column = Query.Columns.Find(c => c.Name.ToLower() == filter.ColumnName.ToLower());
                if (column == null)
                    continue;

                VeltevikQuerySchemaColumn column2 = null;
                string logic = null;
                if (!string.IsNullOrEmpty(filter.Logic))
                {
                    logic = GetLogicOperator(filter.Logic);
                    if (logic == null)
                        continue;
                    column2 = Query.Columns.Find(c => c.Name.ToLower() == filter.ColumnName2.ToLower());
                    if (column2 == null)
                        continue;
                }

                if (isFirstCondition)
                {
                    statement.Append(" WHERE ");
                    isFirstCondition = false;
                }
                else
                {
                    statement.Append(" AND ");
                }

                statement.Append("(");
                statement.Append(GetQueryFilterStatement(column, filter.FilterOperator, filter.FilterValue, OdbcType));
                // Logic is checked again here; a non-empty Logic reaching this point has already
                // passed GetLogicOperator and the second-column lookup.
                if (!string.IsNullOrEmpty(filter.Logic))
                {
                    statement.Append(" " + logic + " ");
                    statement.Append(GetQueryFilterStatement(column2, filter.FilterOperator2, filter.FilterValue2, OdbcType));
                }
                statement.Append(")");
            }
        }

        /// <summary>
        /// Same skipping and grouping rules as AppendQueryFilters, but every condition starts with
        /// AND because the ServiceData statements already contain a WHERE. Each column's list index
        /// is passed on so the condition reads the matching position in the XML row.
        /// </summary>
        private static void AppendXmlFilters(StringBuilder statement, List<VeltevikQueryFilter> filterBy, List<VeltevikQuerySchemaColumn> SchemaColumns)
        {
            if (filterBy == null)
                return;

            foreach (VeltevikQueryFilter filter in filterBy)
            {
                int columnIndex = SchemaColumns.FindIndex(c => c.Name.ToLower() == filter.ColumnName.ToLower());
                if (columnIndex < 0)
                    continue;

                VeltevikQuerySchemaColumn column = SchemaColumns[columnIndex];
                int columnIndex2 = -1;
                VeltevikQuerySchemaColumn column2 = null;
                string logic = null;
                if (!string.IsNullOrEmpty(filter.Logic))
                {
                    logic = GetLogicOperator(filter.Logic);
                    if (logic == null)
                        continue;
                    columnIndex2 = SchemaColumns.FindIndex(c => c.Name.ToLower() == filter.ColumnName2.ToLower());
                    if (columnIndex2 < 0)
                        continue;
                    column2 = SchemaColumns[columnIndex2];
                }

                statement.Append(" AND ");
                statement.Append("(");
                statement.Append(GetXmlFilterStatement(column, filter.FilterOperator, filter.FilterValue, columnIndex));
                if (!string.IsNullOrEmpty(filter.Logic))
                {
                    statement.Append(" " + logic + " ");
                    statement.Append(GetXmlFilterStatement(column2, filter.FilterOperator2, filter.FilterValue2, columnIndex2));
                }
                statement.Append(")");
            }
        }

        /// <summary>
        /// An empty targetId or "0" means no target restriction. Otherwise rows are limited to
        /// mappings of the service's process whose map_targetid equals the id. It also matches a
        /// stored column list whose last "name|:|value|;|" entry has the id as its value, the
        /// format ColumnListToString writes. The id is quote-escaped in both places it is inserted.
        /// </summary>
        private static void AppendTargetFilter(StringBuilder statement, int serviceId, string targetId)
        {
            if (string.IsNullOrEmpty(targetId) || targetId == "0")
                return;

            string escapedTargetId = EscapeSqlValue(targetId);
            statement.Append(" AND seda_mappingid IN (SELECT map_id FROM DataMapping WHERE map_procid IN (SELECT dase_procid FROM DataService WHERE dase_id = ");
            statement.Append(serviceId.ToString());
            statement.Append(") AND (map_targetid = '");
            statement.Append(escapedTargetId);
            statement.Append("' OR map_targetid LIKE '%|:|");
            statement.Append(escapedTargetId);
            statement.Append("|;|'))");
        }
    }
}
