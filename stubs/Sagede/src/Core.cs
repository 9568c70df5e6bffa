// Stand-in for the ERP SDK's core pieces (Sagede.Core.*): data containers, string tools,
// logging and the timer, with the members the plug-ins call.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Sagede.Core.Data
{
    public interface IDataContainerElement
    {
    }

    public interface IDataContainer : IDataContainerElement
    {
        object this[string name] { get; set; }
        bool ContainsField(string name);
        IEnumerable<string> FieldNames { get; }
    }

    /// <summary>One record: named fields in insertion order, named child sets, its key and version stamp.</summary>
    public class DataContainer : IDataContainer
    {
        private readonly List<KeyValuePair<string, object>> _fields = new List<KeyValuePair<string, object>>();
        private readonly Dictionary<string, IDataContainerElement> _children = new Dictionary<string, IDataContainerElement>();

        public DataContainer()
        {
        }

        /// <summary>Copies the fields and children of another container.</summary>
        public DataContainer(IDataContainerElement source)
        {
            if (source is DataContainer other)
            {
                _fields.AddRange(other._fields);
                foreach (var child in other._children)
                {
                    _children[child.Key] = child.Value;
                }

                KeyValue = other.KeyValue;
                VersionStamp = other.VersionStamp;
            }
        }

        public string KeyValue { get; set; }
        public string VersionStamp { get; set; }

        public IEnumerable<string> FieldNames => _fields.Select(f => f.Key).ToList();
        public IEnumerable<KeyValuePair<string, IDataContainerElement>> Children => _children;

        /// <summary>An unknown field reads as null; setting adds it.</summary>
        public object this[string name]
        {
            get { var i = IndexOf(name); return i < 0 ? null : _fields[i].Value; }
            set
            {
                var i = IndexOf(name);
                if (i < 0) _fields.Add(new KeyValuePair<string, object>(name, value));
                else _fields[i] = new KeyValuePair<string, object>(name, value);
            }
        }

        private int IndexOf(string name) => _fields.FindIndex(f => f.Key == name);

        public bool ContainsField(string name) => IndexOf(name) >= 0;

        public T GetValue<T>(string name)
        {
            var value = this[name];
            if (value == null || value is DBNull || value is T) return value == null || value is DBNull ? default(T) : (T)value;

            // A value read from a payload (text, a JSON number) is converted to the field's type.
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)(type == typeof(DateTime) && value is string text ? DateTime.Parse(text, System.Globalization.CultureInfo.InvariantCulture)
                : type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture));
        }

        public void FillChild(string name, IDataContainerElement child) => _children[name] = child;

        public void FillChildIfNotExists(string name, IDataContainerElement child)
        {
            if (!_children.ContainsKey(name)) _children[name] = child;
        }

        public T GetChild<T>(string name) where T : class, IDataContainerElement
        {
            return _children.TryGetValue(name, out var child) ? child as T : null;
        }

        /// <summary>The child set of that name; without one, the factory's set is stored and returned.</summary>
        public T GetChild<T>(string name, Func<T> create) where T : class, IDataContainerElement
        {
            var child = GetChild<T>(name);
            if (child == null) _children[name] = child = create();
            return child;
        }

        public void SetChild<T>(T child, string name) where T : IDataContainerElement => _children[name] = child;

        /// <summary>
        /// The child set of that name as T: a set read from a payload is taken over into the factory's T (its
        /// records wrapped in T's record type); without one, the factory's set is stored and returned.
        /// </summary>
        public T GetChildEx<T>(string name, Func<T> create) where T : class, IDataContainerElement
        {
            _children.TryGetValue(name, out var child);
            if (child is T typed) return typed;
            var result = create();
            if (child is DataContainerSet records && result is DataContainerSet set) set.AddRange(records.Select(set.Wrap).ToList());
            _children[name] = result;
            return result;
        }

        /// <summary>Takes over the fields, children and key of another container.</summary>
        public void CreateFrom(IDataContainerElement source)
        {
            if (!(source is DataContainer other)) return;
            foreach (var field in other._fields) this[field.Key] = field.Value;
            foreach (var child in other._children) _children[child.Key] = child.Value;
            KeyValue = other.KeyValue;
        }

    }

    public static class DataContainerElementExtensions
    {
        public static T Clone<T>(this T element) where T : DataContainer => (T)new DataContainer(element);
    }

    /// <summary>A list of records, with the paging figures of a feed.</summary>
    public class DataContainerSet : List<DataContainer>, IDataContainerElement
    {
        public DataContainerSet()
        {
        }

        public DataContainerSet(IDataContainerElement first)
        {
            if (first is DataContainer container) Add(container);
        }

        public int? StartIndex { get; set; }
        public int? ItemsPerPage { get; set; }
        public long? TotalResults { get; set; }

        public DataContainer TryGetItem(int index) => index >= 0 && index < Count ? this[index] : null;

        public DataContainer GetItem(int index) => this[index];

        /// <summary>The paging figures of the feed (as the Syndication extension).</summary>
        public void SetSDataPagingInfo(int startIndex, int itemsPerPage, long totalResults)
        {
            StartIndex = startIndex;
            ItemsPerPage = itemsPerPage;
            TotalResults = totalResults;
        }

        /// <summary>A record of this set's type made from a record read from a payload (typed sets wrap it).</summary>
        internal virtual DataContainer Wrap(DataContainer record) => record;
    }
}

namespace Sagede.Core.Tools
{
    public static class StringHelper
    {
        public static bool EqualsIgnCase(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        /// <summary>Names compared without regard to case (003).</summary>
        public static bool AreEqual(this string a, string b) => EqualsIgnCase(a, b);

        /// <summary>The text without the given characters at its start and end: "*ab*" less "*" is "ab".</summary>
        public static string TrimChar(string value, string characters) => (value ?? string.Empty).Trim(characters.ToCharArray());

        /// <summary>The text as a T-SQL string literal: 'it''s'.</summary>
        public static string ToSqlString(this string value) => "'" + (value ?? string.Empty).Replace("'", "''") + "'";

        /// <summary>Joins two where-clauses with AND; an empty side is left out.</summary>
        public static string ClauseAnd(this string clause, string other)
        {
            if (string.IsNullOrWhiteSpace(other)) return clause;
            return string.IsNullOrWhiteSpace(clause) ? other : "(" + clause + ") AND (" + other + ")";
        }

        public static string Left(this string value, int length) => value.Length <= length ? value : value.Substring(0, length);

        public static string Right(this string value, int length) => value.Length <= length ? value : value.Substring(value.Length - length);
    }
}

namespace Sagede.Core.Diagnostics
{
    public static class HighResolutionTimer
    {
        public static long Now() => Stopwatch.GetTimestamp();

        public static long GetMicroseconds(long ticks) => ticks * 1000000 / Stopwatch.Frequency;
    }
}

namespace Sagede.Core.Logging
{
    public enum LoggingLevel { Verbose, Information, Warning, Error, Critical, Detail = Verbose }

    public interface ILogger
    {
        bool ShouldTrace(LoggingLevel level);
        void Critical(string message);
        void Error(string message);
        void Warning(string message);
        void Information(string message);
        void Information(string message, string context);
        void Verbose(string message);
    }

    /// <summary>Writes log lines at or above Level to standard error (level from SDATA_LOG_LEVEL, default Warning).</summary>
    public static class LogManager
    {
        public static LoggingLevel Level = Enum.TryParse(Environment.GetEnvironmentVariable("SDATA_LOG_LEVEL"), true, out LoggingLevel level) ? level : LoggingLevel.Warning;

        public static ILogger GetLogger(string name, string context) => new ConsoleLogger(name);

        private class ConsoleLogger : ILogger
        {
            private readonly string _name;

            public ConsoleLogger(string name) => _name = name;

            public bool ShouldTrace(LoggingLevel level) => level >= Level;
            public void Critical(string message) => Write(LoggingLevel.Critical, message);
            public void Error(string message) => Write(LoggingLevel.Error, message);
            public void Warning(string message) => Write(LoggingLevel.Warning, message);
            public void Information(string message) => Write(LoggingLevel.Information, message);
            public void Information(string message, string context) => Write(LoggingLevel.Information, context + ": " + message);
            public void Verbose(string message) => Write(LoggingLevel.Verbose, message);

            private void Write(LoggingLevel level, string message)
            {
                if (ShouldTrace(level)) Console.Error.WriteLine($"[{_name} {level}] {message}");
            }
        }
    }

    public static class LogMessageBuilder
    {
        public static string FormatTimeLogMessage(string measurement, long microseconds, string info) => $"{measurement}: {microseconds} us. {info}";
    }
}
