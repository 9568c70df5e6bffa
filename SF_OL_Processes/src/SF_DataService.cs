using System;
using System.ComponentModel;
using VELTEVIK.Common;

namespace SF_OL_Processes
{
    /// <summary>
    /// Data service of this plug-in: the SQL data service (DataServiceSql) that runs its query through the source
    /// connection and keeps the results in the CRM store of the target connection or in the server's database.
    /// </summary>
    [Serializable]
    [DefaultProperty("Name")]
    public class SF_DataService : DataServiceSql
    {
    }
}
