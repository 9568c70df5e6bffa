// Part of the stand-in for the CRM's bulk ingest REST API: reads the uploaded job data (CSV with the job's column
// delimiter and line ending, a header row first) and writes the result CSVs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BulkIngestStandIn
{
    public static class Csv
    {
        /// <summary>
        /// The rows of the data; a field may be quoted ("" for a quote inside). A line break other than the
        /// job's line ending outside quotes, an open quote at the end or a row whose width differs from the
        /// header's fails the data (FormatException with the job's error message).
        /// </summary>
        public static List<string[]> Parse(string data, char delimiter, string lineEnding, string lineEndingName)
        {
            var rows = new List<string[]>();
            var row = new List<string>();
            var field = new StringBuilder();
            bool quoted = false, inQuotes = false;
            int i = 0;
            while (i < data.Length)
            {
                char c = data[i];
                if (inQuotes)
                {
                    if (c == '"' && i + 1 < data.Length && data[i + 1] == '"') { field.Append('"'); i += 2; continue; }
                    if (c == '"') inQuotes = false; else field.Append(c);
                    i++;
                }
                else if (c == '"' && field.Length == 0 && !quoted) { inQuotes = quoted = true; i++; }
                else if (c == delimiter) { row.Add(field.ToString()); field.Clear(); quoted = false; i++; }
                else if (string.CompareOrdinal(data, i, lineEnding, 0, lineEnding.Length) == 0)
                {
                    row.Add(field.ToString()); field.Clear(); quoted = false;
                    rows.Add(row.ToArray()); row.Clear();
                    i += lineEnding.Length;
                }
                else if (c == '\r' || c == '\n')
                {
                    throw new FormatException("ClientInputError : LineEnding is invalid on user data. Current LineEnding setting is " + lineEndingName);
                }
                else { field.Append(c); i++; }
            }
            if (inQuotes) throw new FormatException("InvalidBatch : a quoted field is not closed");
            if (field.Length > 0 || row.Count > 0 || quoted) { row.Add(field.ToString()); rows.Add(row.ToArray()); }

            int width = rows.Count > 0 ? rows[0].Length : 0;
            for (int r = 1; r < rows.Count; r++)
            {
                if (rows[r].Length != width) throw new FormatException("InvalidBatch : row " + (r + 1) + " has " + rows[r].Length + " fields, the header " + width);
            }
            return rows;
        }

        /// <summary>A header line and the rows, every value quoted, LF line endings.</summary>
        public static string Write(IEnumerable<string> header, IEnumerable<IEnumerable<string>> rows)
        {
            var text = new StringBuilder();
            foreach (var line in new[] { header }.Concat(rows))
            {
                text.Append(string.Join(",", line.Select(v => "\"" + v.Replace("\"", "\"\"") + "\""))).Append('\n');
            }
            return text.ToString();
        }
    }
}
