// Stands in for the members of the ERP host SDK (Sagede.*) that parts 003 and 010 call beyond the
// ones the other parts use: the logger's Log* methods and the reader calls of the licence check.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sagede.Core.Logging
{
    /// <summary>The logger's Log* names (010) write through the logger's level methods.</summary>
    public static class LoggerLogExtensions
    {
        public static void LogError(this ILogger logger, string message) => logger.Error(message);

        public static void LogWarning(this ILogger logger, string message) => logger.Warning(message);

        public static void LogInformation(this ILogger logger, string message) => logger.Information(message);
    }
}

namespace Sagede.OfficeLine.Data
{
    /// <summary>Reader calls of the licence check (010): reads by column name, closes the reader.</summary>
    public static class GenericReaderExtensions
    {
        public static bool IsDBNull(this IGenericReader reader, string name) => reader.GetValue(name) is DBNull;

        public static void Close(this IGenericReader reader) => reader.Dispose();

        public static IGenericReader ExecuteReader(this GenericConnection connection, string sql, GenericReaderBehaviour behaviour, bool readOnly) => connection.ExecuteReader(sql, readOnly);
    }
}

namespace Sagede.Core.Tools
{
    /// <summary>The SQL text helpers that 003's FreeClassNumber names (the same work as StringHelper's).</summary>
    public static class SqlStrings
    {
        public static string ToSqlString(string value) => StringHelper.ToSqlString(value);

        public static string ClauseAnd(string clause, string other) => StringHelper.ClauseAnd(clause, other);
    }

    /// <summary>Left and right parts of a text (003's FreeClassNumber).</summary>
    public static class StringExtensions
    {
        public static string Left(string value, int length) => StringHelper.Left(value, length);

        public static string Right(string value, int length) => StringHelper.Right(value, length);
    }
}

namespace Sagede.Core.Expressions
{
    /// <summary>The sort order of a select statement (003 names it in this namespace).</summary>
    public class SortCriteria
    {
        public List<OrderExpression> Items { get; } = new List<OrderExpression>();

        public void AddAscending(FieldExpression field) => Items.Add(new OrderExpression(field, false));

        public void AddDescending(FieldExpression field) => Items.Add(new OrderExpression(field, true));
    }
}

namespace Sagede.Shared.SData
{
    /// <summary>The request context of a web request: the requests of the host are of this kind (003 reads its content type through it).</summary>
    public class WebRequestContext : SDataRequestContext
    {
    }
}

namespace Sagede.Shared.SData.Serialization
{
    /// <summary>003 hands the settings to the serializer as an argument list.</summary>
    public static class SDataSerializerArgumentsExtension
    {
        public static object ReadFromStream(this ISDataSerializer serializer, System.IO.Stream stream, object[] arguments) => serializer.ReadFromStream(stream, arguments.OfType<SerializationSettings>().FirstOrDefault());
    }
}

namespace Sagede.OfficeLine.Engine
{
    /// <summary>
    /// The licence data of the installation. This stand-in installation has no licence: its serial
    /// number is 0 (no setting changes it), so the licence server decides every option.
    /// </summary>
    public class MandantLicense
    {
        public int SerialNumber { get; } = 0;
    }
}

namespace Sagede.OfficeLine.Data
{
    /// <summary>Device-level TAN numbers of a table for a given company number (003: 0 for company-independent tables).</summary>
    public static class GenericDeviceTanExtensions
    {
        public static int GetTan(this GenericDevice device, string table, int mandant) => device.GetTan(mandant + ":" + table);

        public static int GetInt32(this IGenericReader reader, string name) => Convert.ToInt32(reader.GetValue(name), System.Globalization.CultureInfo.InvariantCulture);
    }
}
