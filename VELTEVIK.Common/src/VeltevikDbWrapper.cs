/*
 * Base type for database access that holds connection settings as public fields. It declares the
 * query, insert, update, delete and script operations as virtual methods. Each of those methods
 * throws NotImplementedException here, so a subclass must override any method it is used through,
 * starting with Connect. Log is the only working method: it appends timestamped lines to a per-day
 * file when logging is enabled.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Data;
using System.Data.Common;
using System.IO;
using VELTEVIK.Types;
using VELTEVIK.Common;

namespace VELTEVIK.Common
{
    public class VeltevikDbWrapper
    {
        public string Server = "";
        public string User = "";
        public string Password = "";
        public string Database = "";
        public string LogPath = "";

        public bool IntegratedSecurity = false;
        public bool WriteLog = false;
        /// <summary>
        /// Defaults to true. The property only stores and returns the value, so any effect comes
        /// from overriding code.
        /// </summary>
        private bool _keepAlive = true;
        public bool KeepAlive { get { return _keepAlive; } set { _keepAlive = value; } }

        public virtual bool Connect()
        {
            throw new NotImplementedException();
        }

        public virtual void Close()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The shorter GetData overloads take fewer query parts. Each overload is separately
        /// virtual, so overriding one does not make the others work.
        /// </summary>
        public virtual DataTable GetData(string SourceObject, string Fields, string WhereClause, string OrderBy)
        {
            throw new NotImplementedException();
        }
        public virtual DataTable GetData(string SourceObject, string WhereClause, string OrderBy)
        {
            throw new NotImplementedException();
        }
        public virtual DataTable GetData(string SourceObject, string WhereClause)
        {
            throw new NotImplementedException();
        }
        public virtual DataTable GetData(string SourceObject)
        {
            throw new NotImplementedException();
        }
        public virtual DataTable GetDataBySelect(string Statement, bool DatabaseConstraints = false)
        {
            throw new NotImplementedException();
        }

        public virtual void UpdateData(DataTable Data, string WhereClause)
        {
            throw new NotImplementedException();
        }
        public virtual DataTable InsertData(DataTable Data)
        {
            throw new NotImplementedException();
        }
        public virtual int DeleteData(string TableName,string WhereClause)
        {
            throw new NotImplementedException();
        }
        public virtual List<DataColumn> GetColumns(string ViewName,string IdColumn)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// SetObject defaults to null, so callers may pass only the statement.
        /// </summary>
        public virtual void ExecuteNonReader(string Statement,VeltevikObject SetObject = null)
        {
            throw new NotImplementedException();
        }
        public virtual void ExecuteScript(string Script)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Writes only when WriteLog is true and LogPath is non-empty. Any exception, such as a
        /// missing folder or a locked file, is caught and discarded so logging cannot interrupt the
        /// caller.
        /// </summary>
        public void Log(string Message)
        {
            try
            {
                if (WriteLog && !string.IsNullOrEmpty(LogPath))
                {
                    // Appends the separator to the field itself, so it is added once and later
                    // calls find it already there. For example, "C:\Logs" becomes "C:\Logs\".
                    if (!LogPath.EndsWith("\\"))
                    {
                        LogPath += "\\";
                    }
                    // One file per day, named year.month.day plus "_SQL.log". Each line starts
                    // with hours, minutes, seconds and milliseconds, where hh is the 12-hour clock
                    // hour.
                    File.AppendAllText(LogPath + DateTime.Now.ToString("yyyy.MM.dd") + "_SQL.log", DateTime.Now.ToString("hh:mm:ss.fff") + " : " + Message + "\r\n");
                }
            }
            catch { }
        }
    }
}
