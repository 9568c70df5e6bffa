/*
 * Exposes a remote SCS service API for changed data, data services, service data queries and logs,
 * forwarding nearly every call to the VeltevikDatabaseWrapper singleton. Many write operations
 * send a localized feedback message through OnServerMessage before and after the database call,
 * and warning lists filled by wrapper lookups are relayed one by one as warning messages. Service
 * data is produced in one of two ways: GET_ServiceData reads stored results through generated
 * statements, while GET_ServiceDataDirect runs the data service itself against a data mapping;
 * export builds on the direct path. Running services are found in RunningDataServices, read under
 * a lock on RunningServiceActions, and starting a service only queues a pending service action
 * record.
 */
using Hik.Communication.Scs.Client;
using Hik.Communication.Scs.Communication.EndPoints.Tcp;
using Hik.Communication.ScsServices.Client;
using Hik.Communication.ScsServices.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Timers;
using VELTEVIK.Types;
using VELTEVIK.Types.Const;
using VELTEVIK.ClientServer.Classes;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Common;
using ClosedXML;
using ClosedXML.Excel;

namespace VELTEVIK.Server
{
    public partial class GarriVio : ScsService, IGarriVio
    {
        public int ServerPort;
        public IScsServiceApplication GlobalServiceApplication;

        HostInfo ServerHostInfo;
        private Timer JobControlTimer;
        private Timer MessageTimer;
        private Timer DataServiceControlTimer;

        #region VeltevikChangedData

        /// <summary>
        /// Get<br />
        /// Action for getting a list of changed data based on a where clause with an optional orderby statement
        /// </summary>
        /// <param name="WhereClause">Where clause for the select statement</param>
        /// <param name="orderBy">Orderby clause for the select statement</param>
        /// <returns>Returns a list of changed data based on the parameters</returns>
        public List<VeltevikChangedData> GET_ChangedData_List(string WhereClause, string orderBy = null, int? MaxCount = null, int? StartIndex = null)
        {
            // The where and order clauses go to the wrapper as raw strings, and the paging values
            // pass through unchanged.
            return VeltevikDatabaseWrapper.Instance.GetChangedDataList(WhereClause, orderBy, MaxCount, StartIndex);
        }

        /// <summary>
        /// Two separate wrapper calls are made. The count uses only the where clause, so TotalCount
        /// is the number of all matching rows, not the page size: with 250 matches and MaxCount 50,
        /// ChangedDataList holds at most 50 items while TotalCount is 250, which lets a client
        /// compute the page count.
        /// </summary>
        public VeltevikGetChangedDataListResult GET_ChangedDataListResult(string WhereClause, string orderBy = null, int? MaxCount = null, int? StartIndex = null)
        {
            return new VeltevikGetChangedDataListResult()
            {
                ChangedDataList = VeltevikDatabaseWrapper.Instance.GetChangedDataList(WhereClause, orderBy, MaxCount, StartIndex),
                TotalCount = VeltevikDatabaseWrapper.Instance.GetChangedDataCount(WhereClause)
            };
        }

        /// <summary>
        /// Delete<br />
        /// Action for deleting changed data according to the corresponding process
        /// </summary>
        /// <param name="processId">The id of the process</param>
        public void DELETE_ChangedData_by_ProcessId(int processId)
        {
            // The feedback messages bracket the delete. If the wrapper throws, the second message
            // is never sent, so its presence shows that the delete completed.
            OnServerMessage(new VeltevikMessageFeedback(string.Format(GlobalLocalizedStrings.Localize("MSG_DeleteChangedDataProcess"), processId)));
            VeltevikDatabaseWrapper.Instance.DeleteChangedDataByProcessId(processId);
            OnServerMessage(new VeltevikMessageFeedback(string.Format(GlobalLocalizedStrings.Localize("MSG_DeletedChangedDataProcess"), processId)));
        }

        /// <summary>
        /// Delete<br />
        /// Action for deleting changed data by its id
        /// </summary>
        /// <param name="ChangedDataId">Id of the changed data</param>
        public void DELETE_ChangedData(int ChangedDataId)
        {
            OnServerMessage(new VeltevikMessageFeedback(string.Format(GlobalLocalizedStrings.Localize("MSG_DeleteChangedData"), ChangedDataId)));
            VeltevikDatabaseWrapper.Instance.DeleteChangedData(ChangedDataId, "");
            OnServerMessage(new VeltevikMessageFeedback(string.Format(GlobalLocalizedStrings.Localize("MSG_DeletedChangedData"), ChangedDataId)));
        }

        #endregion

        #region Dataservice

        /// <summary>
        /// Each warning the wrapper collects while loading the services is raised as a separate
        /// server warning before the list is returned.
        /// </summary>
        public List<DataServiceBase> GET_DataService_List()
        {
            List<string> warningMessages = new List<string>();
            List<DataServiceBase> result = VeltevikDatabaseWrapper.Instance.GetDataServices(out warningMessages, false, true);
            warningMessages.ForEach(m =>
                {
                    OnServerMessage(new VeltevikMessageWarning(m));
                });
            return result;
        }

        /// <summary>
        /// The services are filtered by target connection, object, record id and permission groups.
        /// Each one is then passed to the DataServiceBase constructor, and the new instances are
        /// returned instead of the objects the wrapper loaded.
        /// </summary>
        public List<DataServiceBase> GET_DataServiceBase_List(int targetConnectionId, string targetObject, string targetId, string PermissionGroups = null)
        {
            List<string> warningMessages = new List<string>();
            List<DataServiceBase> dataServices = VeltevikDatabaseWrapper.Instance.GetDataServices(out warningMessages, targetConnectionId, targetId, targetObject, PermissionGroups);
            warningMessages.ForEach(m =>
            {
                OnServerMessage(new VeltevikMessageWarning(m));
            });
            List<DataServiceBase> result = new List<DataServiceBase>();
            foreach (DataServiceBase ds in dataServices)
            {
                DataServiceBase dsbase = new DataServiceBase(ds);
                result.Add(dsbase);
            }
            return result;
        }

        /// <summary>
        /// Uses the same filters as GET_DataServiceBase_List but returns info objects from the
        /// wrapper, with no conversion step.
        /// </summary>
        public List<VeltevikDataServiceInfo> GET_DataServiceInfo_List(int targetConnectionId, string targetObject, string targetId, string PermissionGroups = null)
        {
            List<string> warningMessages = new List<string>();
            List<VeltevikDataServiceInfo> result = VeltevikDatabaseWrapper.Instance.GetDataServiceInfos(out warningMessages, targetConnectionId, targetId, targetObject, PermissionGroups);
            warningMessages.ForEach(m =>
                {
                    OnServerMessage(new VeltevikMessageWarning(m));
                });
            return result;
        }

        public DataServiceBase GET_DataService(int serviceId)
        {
            return VeltevikDatabaseWrapper.Instance.GetDataServiceById(serviceId, true, null, true);
        }

        public DataServiceBase GET_DataServiceBase(int serviceId)
        {
            // Loaded with different flags from GET_DataService. A found service is rebuilt through
            // the DataServiceBase constructor, and null passes through unchanged for an unknown
            // id.
            DataServiceBase result = VeltevikDatabaseWrapper.Instance.GetDataServiceById(serviceId, false, null, false);
            if (result != null)
            {
                result = new DataServiceBase(result);
            }
            return result;
        }

        public VeltevikDataServiceInfo GET_DataServiceInfo(int serviceId)
        {
            return VeltevikDatabaseWrapper.Instance.GetDataServiceInfo(serviceId);
        }

        /// <summary>
        /// An unknown id yields an empty string rather than null, so callers can compare the result
        /// without a null check.
        /// </summary>
        public string GET_DataServiceVersion(int serviceId)
        {
            DataServiceBase ds = VeltevikDatabaseWrapper.Instance.GetDataServiceById(serviceId, true, null, false);
            if (ds != null)
            {
                return ds.GetVersion();
            }
            else
            {
                return "";
            }
        }

        public bool GET_DataServiceHasScheduledActions(int serviceId)
        {
            return VeltevikDatabaseWrapper.Instance.GetDataServiceHasScheduledActions(serviceId);
        }

        /// <summary>
        /// The same localized message key is sent before and after the save. The ID is read after
        /// SaveDataService returns, so any id the save sets on the object is the value the caller
        /// receives.
        /// </summary>
        public int SAVE_DataService(DataServiceBase DataService)
        {
            OnServerMessage(new VeltevikMessageFeedback(string.Format(GlobalLocalizedStrings.Localize("MSG_SaveDataserviceDetail"),
                DataService.ToString(), DataService.ID)));
            VeltevikDatabaseWrapper.Instance.SaveDataService(DataService);

            OnServerMessage(new VeltevikMessageFeedback(string.Format(GlobalLocalizedStrings.Localize("MSG_SaveDataserviceDetail"),
                DataService.ToString(), DataService.ID)));

            return DataService.ID;
        }

        /// <summary>
        /// Loads the whole service, changes only IsScheduled, and saves the full object back. An
        /// unknown id leaves DataService null, and the assignment on the next line then throws.
        /// </summary>
        public void SAVE_DataServiceScheduled(int serviceId, bool scheduled)
        {
            DataServiceBase DataService = VeltevikDatabaseWrapper.Instance.GetDataServiceById(serviceId, false, null, false);
            DataService.IsScheduled = scheduled;
            VeltevikDatabaseWrapper.Instance.SaveDataService(DataService);
        }

        /// <summary>
        /// The service actions and the logs for this service id are deleted before the service
        /// record itself.
        /// </summary>
        public void DELETE_DataService(int serviceId)
        {
            OnServerMessage(new VeltevikMessageFeedback(string.Format(GlobalLocalizedStrings.Localize("MSG_DeleteDataservice"), serviceId)));
            DELETE_ServiceActions(serviceId);
            DELETE_Logs(null, null, null, null, serviceId);
            VeltevikDatabaseWrapper.Instance.DeleteDataService(serviceId);
            OnServerMessage(new VeltevikMessageFeedback(string.Format(GlobalLocalizedStrings.Localize("MSG_DeleteDataservice"), serviceId)));
        }

        public void CLEAR_DataService(int serviceId)
        {
            OnServerMessage(new VeltevikMessageFeedback(string.Format(GlobalLocalizedStrings.Localize("MSG_ClearDataservice"), serviceId)));
            VeltevikDatabaseWrapper.Instance.ClearDataService(serviceId);
            OnServerMessage(new VeltevikMessageFeedback(string.Format(GlobalLocalizedStrings.Localize("MSG_ClearedDataservice"), serviceId)));
        }

        /// <summary>
        /// Nothing runs here. The service is only recorded as a pending action that is due now,
        /// with an empty parameter list and the caller's start type.
        /// </summary>
        public void START_DataService(int serviceId, ServiceActionStartTypes startType)
        {
            VeltevikServiceAction serviceAction = new VeltevikServiceAction();
            serviceAction.CreatedDate = DateTime.Now;
            serviceAction.ExecuteDate = DateTime.Now;
            serviceAction.Params = new List<VeltevikParam>();
            serviceAction.DataServiceId = serviceId;
            serviceAction.Status = ServiceActionStatus.Pending;
            serviceAction.StartType = startType;
            // The saved action returned by the wrapper replaces the local one, so the queued
            // message can report its ID.
            serviceAction = VeltevikDatabaseWrapper.Instance.SaveServiceAction(serviceAction);

            OnServerMessage(new VeltevikMessageFeedback(string.Format(GlobalLocalizedStrings.Localize("MSG_QueuedDataservice"), serviceId, serviceAction.ID)));
        }        

        /// <summary>
        /// Every running instance with this service id is cancelled, not just the first. If none is
        /// running, nothing happens.
        /// </summary>
        public void CANCEL_DataService(int serviceId)
        {
            List<DataServiceBase> dataServices;
            // The matches are copied into a list while the lock is held, and Cancel is called
            // after the lock is released.
            lock (RunningServiceActions) dataServices = RunningDataServices.Values.ToList().FindAll(p => p.ID == serviceId);
            if (dataServices != null && dataServices.Count > 0)
            {
                foreach (DataServiceBase ds in dataServices)
                {
                    ds.Cancel();
                }
            }
        }

        /// <summary>
        /// A service that is not currently running yields a fresh, empty status object rather than
        /// null.
        /// </summary>
        public VeltevikDataServiceStatus GET_DataServiceStatus(int serviceId)
        {
            VeltevikDataServiceStatus result = new VeltevikDataServiceStatus();

            DataServiceBase ds;
            // Find takes the first running instance with the id, so when several instances run,
            // only that one's status is reported.
            lock (RunningServiceActions) ds = RunningDataServices.Values.ToList()
                .Find(s => s.ID == serviceId);
            if (ds != null)
            {
                result = ds.ServiceStatus;
            }

            return result;
        }

        #endregion

        #region ServiceQuery

        public VeltevikQueryResult GET_DataServiceSchema(int SourceConnectionId, VeltevikQuery Query)
        {
            // The schema comes from the source connection named by the caller, not from the data
            // service's own settings.
            return VeltevikDatabaseWrapper.Instance.GetConnectionById(SourceConnectionId).GetQuerySchema(Query);
        }

        public string GET_ServiceData_Xml(int serviceId, string targetId, int? MaxCount = null, int? StartIndex = null, string orderBy = null,
                    List<VeltevikQueryFilter> filterBy = null, string userService = null, string customWhereClause = null, string PermissionGroups = null)
        {
            // Always asks for the related service infos (the last argument true) before
            // serializing the result to XML.
            return VeltevikUtils.SerializeIntoXml<VeltevikQueryResult>(GET_ServiceData(serviceId, targetId, MaxCount, StartIndex, orderBy, filterBy, userService, customWhereClause, PermissionGroups, true));
        }

        /// <summary>
        /// Reads stored service data through statements generated from the service id, target id,
        /// paging, sort and filters. It fills in default filters and sort order when the caller
        /// gives none, and builds a summary row and a heading row when the result asks for them. A
        /// service without a Process, or one the caller's permission groups do not cover, yields
        /// null. customWhereClause is used only when the call is handed to GET_ServiceDataDirect.
        /// </summary>
        public VeltevikQueryResult GET_ServiceData(int serviceId, string targetId, int? MaxCount = null, int? StartIndex = null, string orderBy = null,
                    List<VeltevikQueryFilter> filterBy = null, string userService = null, string customWhereClause = null, string PermissionGroups = null, bool WithServiceInfos = true)
        {
            DataServiceBase DataService = VeltevikDatabaseWrapper.Instance.GetDataServiceById(serviceId, false, null, false);
            if (DataService.Process != null)
            {
                // PermissionGroups must be a comma-delimited string with commas at both ends,
                // compared case-insensitively: ",Sales,Admin," grants group "admin", but
                // "Sales,Admin" grants neither group. A service with an empty PermissionGroup is
                // open to all callers.
                if (!string.IsNullOrEmpty(DataService.PermissionGroup) && !PermissionGroups.ToVeltevikString().ToLower().Contains("," + DataService.PermissionGroup.ToLower() + ","))
                {
                    return null;
                }
                // Services flagged AlwaysAdHoc skip the stored data and are run directly with the
                // same arguments.
                if (DataService.AlwaysAdHoc)
                {
                    return GET_ServiceDataDirect(serviceId, targetId, MaxCount, StartIndex, orderBy, filterBy, userService, customWhereClause, PermissionGroups, WithServiceInfos);
                }

                DataService.RegisterLocalServer(this);
                // Default filters are built only when filterBy is null. An empty list passed by
                // the caller means no filtering at all.
                if (filterBy == null)
                {
                    filterBy = new List<VeltevikQueryFilter>();
                    List<VeltevikQuerySchemaColumn> filterColumns = DataService.Query.Columns.FindAll(item => item.FilterBy && item.DefaultFilterOperator != QueryFilterOperatorTypes.NONE);
                    if (filterColumns != null)
                    {
                        foreach (VeltevikQuerySchemaColumn filterColumn in filterColumns)
                        {
                            VeltevikQueryFilter qf = new VeltevikQueryFilter();
                            qf.ColumnName = filterColumn.Name;
                            qf.FilterOperator = filterColumn.DefaultFilterOperator;

                            // "#T" becomes today's date in dd.MM.yyyy form, and "#U" becomes the
                            // caller's userService. The resolved value is also written back into
                            // the column's DefaultFilter, and these columns are later returned as
                            // result.SchemaColumns, so the client sees the resolved value.
                            if (filterColumn.DefaultFilter == "#T")
                            {
                                qf.FilterValue = DateTime.Now.ToString("dd.MM.yyyy");
                                filterColumn.DefaultFilter = qf.FilterValue.ToString();
                            }
                            else if (filterColumn.DefaultFilter == "#U")
                            {
                                qf.FilterValue = userService.ToVeltevikString();
                                filterColumn.DefaultFilter = qf.FilterValue.ToString();
                            }
                            else
                            {
                                qf.FilterValue = filterColumn.DefaultFilter;
                            }
                            filterBy.Add(qf);
                        }
                    }
                }

                // With no caller sort, the first column marked DefaultSortBy is used. A column
                // "Created" with SortDescending gives "Created DESC".
                if (String.IsNullOrEmpty(orderBy))
                {
                    VeltevikQuerySchemaColumn sortColumn = DataService.Query.Columns.Find(c => c.DefaultSortBy);
                    if (sortColumn != null)
                    {
                        orderBy = sortColumn.Name;
                        if (sortColumn.SortDescending)
                        {
                            orderBy += " DESC";
                        }
                    }
                }

                // LIST display mode forces MaxCount to 1, overriding any page size the caller
                // sent.
                if (DataService.DisplayMode == DisplayModes.LIST)
                {
                    MaxCount = 1;
                }


                string statement = VeltevikUtils.GetServiceXmlStatement(serviceId, targetId, MaxCount, StartIndex, orderBy, filterBy, DataService.Query.Columns);
                string statementCount = null;
                // A count statement is built only when the query has no summary row. Otherwise the
                // count is left to the wrapper with a null statement.
                if (!DataService.Query.HasSummaryRow)
                {
                    statementCount = VeltevikUtils.GetServiceXmlCountStatement(serviceId, targetId, MaxCount, StartIndex, orderBy, filterBy, DataService.Query.Columns);
                }
                VeltevikQueryResult result = VeltevikDatabaseWrapper.Instance.GetServiceDataByQuery(statement, statementCount);
                // SchemaColumns is set to the query columns, including any DefaultFilter values
                // resolved above.
                result.ServiceInfo = DataService.GetServiceInfo();
                result.SchemaColumns = DataService.Query.Columns;

                if (WithServiceInfos)
                {
                    List<string> warningMessages = new List<string>();
                    result.Services = VeltevikDatabaseWrapper.Instance.GetDataServiceInfos(out warningMessages, DataService.TargetConnectionId, targetId, DataService.TargetObject, PermissionGroups);
                    warningMessages.ForEach(m =>
                    {
                        OnServerMessage(new VeltevikMessageWarning(m));
                    });
                }

                // Builds one summary column for each schema column whose SummaryType is not NONE.
                // Columns with NONE are left out of the summary row entirely. The values are
                // computed over all rows returned by the statement, before the in-memory page
                // below is cut.
                if (result.HasSummaryRow)
                {
                    VeltevikRow row = new VeltevikRow();
                    foreach (VeltevikQuerySchemaColumn SchemaColumn in result.SchemaColumns)
                    {
                        VeltevikColumn column = SchemaColumn.ToVeltevikColumn();
                        if (SchemaColumn.SummaryType == QuerySummaryTypes.NONE)
                        {
                            continue;
                        }
                        switch (SchemaColumn.SummaryType)
                        {
                            case QuerySummaryTypes.COUNT:
                                // COUNT counts rows whose value is non-empty as a string: the
                                // values "5", "" and "7" give 2.
                                column.Value = result.Rows.Count(r => !string.IsNullOrEmpty(r[SchemaColumn.Name].Value.ToVeltevikString()));
                                break;
                            case QuerySummaryTypes.AVG:
                                if (SchemaColumn.ColumnType == ColumnTypes.Datetime || SchemaColumn.ColumnType == ColumnTypes.Date)
                                {
                                    // Dates are averaged through their tick counts, with empty
                                    // values excluded first. With no non-empty dates, the nullable
                                    // average is null and becomes 0, so the column keeps no value.
                                    long avgTicks = (long)(result.Rows.FindAll(r => !string.IsNullOrEmpty(r[SchemaColumn.Name].Value.ToVeltevikString())).Average(r => (long?)((DateTime)r[SchemaColumn.Name].Value).Ticks) ?? 0);
                                    if (avgTicks > 0)
                                    {
                                        column.Value = new DateTime(avgTicks);
                                    }
                                }
                                if (SchemaColumn.ColumnType == ColumnTypes.Integer)
                                    column.Value = result.Rows.Average(r => (int?)r[SchemaColumn.Name].Value.ToVeltevikString().ToInt());
                                if (SchemaColumn.ColumnType == ColumnTypes.Numeric)
                                    column.Value = result.Rows.Average(r => (double?)r[SchemaColumn.Name].Value.ToVeltevikString().ToDouble());
                                break;
                            case QuerySummaryTypes.MAX:
                                // MAX on dates skips empty values and casts the remaining raw
                                // values to DateTime.
                                if (SchemaColumn.ColumnType == ColumnTypes.Datetime || SchemaColumn.ColumnType == ColumnTypes.Date)
                                    column.Value = result.Rows.FindAll(r => !string.IsNullOrEmpty(r[SchemaColumn.Name].Value.ToVeltevikString())).Max(r => (DateTime?)r[SchemaColumn.Name].Value);
                                if (SchemaColumn.ColumnType == ColumnTypes.Integer)
                                    column.Value = result.Rows.Max(r => (int?)r[SchemaColumn.Name].Value.ToVeltevikString().ToInt());
                                if (SchemaColumn.ColumnType == ColumnTypes.Numeric)
                                    column.Value = result.Rows.Max(r => (double?)r[SchemaColumn.Name].Value.ToVeltevikString().ToDouble());
                                break;
                            case QuerySummaryTypes.MIN:
                                if (SchemaColumn.ColumnType == ColumnTypes.Datetime || SchemaColumn.ColumnType == ColumnTypes.Date)
                                    column.Value = result.Rows.FindAll(r => !string.IsNullOrEmpty(r[SchemaColumn.Name].Value.ToVeltevikString())).Min(r => (DateTime?)r[SchemaColumn.Name].Value);
                                // MIN filters out empty values for every column type, but the
                                // integer and numeric branches convert with ToString rather than
                                // ToVeltevikString.
                                if (SchemaColumn.ColumnType == ColumnTypes.Integer)
                                    column.Value = result.Rows.FindAll(r => !string.IsNullOrEmpty(r[SchemaColumn.Name].Value.ToVeltevikString())).Min(r => (int?)r[SchemaColumn.Name].Value.ToString().ToInt());
                                if (SchemaColumn.ColumnType == ColumnTypes.Numeric)
                                    column.Value = result.Rows.FindAll(r => !string.IsNullOrEmpty(r[SchemaColumn.Name].Value.ToVeltevikString())).Min(r => (double?)r[SchemaColumn.Name].Value.ToString().ToDouble());
                                break;
                            case QuerySummaryTypes.SUM:
                                // SUM has branches only for Integer and Numeric, so a SUM on a
                                // date column adds a column that carries no computed value.
                                if (SchemaColumn.ColumnType == ColumnTypes.Integer)
                                    column.Value = result.Rows.Sum(r => r[SchemaColumn.Name].Value.ToVeltevikString().ToInt());
                                if (SchemaColumn.ColumnType == ColumnTypes.Numeric)
                                    column.Value = result.Rows.Sum(r => r[SchemaColumn.Name].Value.ToVeltevikString().ToDouble());
                                break;
                        }
                        row.Columns.Add(column);
                    }
                    result.SummaryRow = row;
                    // The page is cut in memory only when both paging values are given: StartIndex
                    // 20 and MaxCount 10 keep rows 21 to 30 of the fetched rows.
                    if (MaxCount != null && StartIndex != null)
                    {
                        result.Rows = result.Rows.Skip((int)StartIndex).Take((int)MaxCount).ToList();
                    }
                }
                // The heading row comes from a separate statement built from the service and
                // target ids only, without filters or paging.
                if (result.HasHeadingRow)
                {
                    string statementHeading = VeltevikUtils.GetServiceXmlHeadingStatement(serviceId, targetId);
                    result.HeadingRow = VeltevikDatabaseWrapper.Instance.GetServiceDataHeading(statementHeading);
                }
                return result;
            }
            return null;
        }

        /// <summary>
        /// Runs the data service itself for one target record instead of reading stored data. The
        /// same permission check, LIST limit and default filter rules as GET_ServiceData apply, but
        /// no default sort, summary row or SchemaColumns are set here. The result is null when the
        /// service has no Process, the permission check fails, or no data mapping exists for the
        /// target.
        /// </summary>
        public VeltevikQueryResult GET_ServiceDataDirect(int serviceId, string targetId, int? MaxCount = null, int? StartIndex = null, string orderBy = null, 
                    List<VeltevikQueryFilter> filterBy = null, string userService = null, string customWhereClause = null, string PermissionGroups = null, bool WithServiceInfos = true)
        {
            // This load passes true as the first flag, unlike the false passed in GET_ServiceData.
            DataServiceBase DataService = VeltevikDatabaseWrapper.Instance.GetDataServiceById(serviceId, true, null, false);
            if (DataService.Process != null)
            {
                if (!string.IsNullOrEmpty(DataService.PermissionGroup) && !PermissionGroups.ToVeltevikString().ToLower().Contains("," + DataService.PermissionGroup.ToLower() + ","))
                {
                    return null;
                }
                DataService.RegisterLocalServer(this);
                VeltevikDataMapping dataMapping = null;
                // A data mapping is chosen to tell the run which records to use. A reflecting
                // service maps the target id onto itself. Target object "opportunity", matched
                // case-insensitively, uses the target id with source "0". Any other target object
                // looks up the stored mapping for this process and target id. A service with no
                // target object uses "0" for both ids.
                if (DataService.IsReflectingService)
                {
                    dataMapping = new VeltevikDataMapping()
                    {
                        ID = 0,
                        TargetRecordId = targetId,
                        SourceRecordId = targetId
                    };
                }
                else if (!string.IsNullOrEmpty(DataService.TargetObject))
                {
                    if (DataService.TargetObject.ToLower() == "opportunity")
                    {
                        dataMapping = new VeltevikDataMapping() { ID = 0, TargetRecordId = targetId, SourceRecordId = "0" };
                    }
                    else
                    {
                        dataMapping = VeltevikDatabaseWrapper.Instance.GetDataMappingByTargetId(DataService.Process.ID, targetId);
                    }
                }
                else
                {
                    dataMapping = new VeltevikDataMapping() { ID = 0, TargetRecordId = "0", SourceRecordId = "0" };
                }
                // When the stored mapping lookup finds nothing, no data is produced and the method
                // falls through to return null.
                if (dataMapping != null)
                {
                    if (DataService.DisplayMode == DisplayModes.LIST)
                    {
                        MaxCount = 1;
                    }

                    VeltevikQueryResult result;
                    // Default filters are resolved exactly as in GET_ServiceData, including
                    // writing the "#T" and "#U" values back into the columns.
                    if (filterBy == null)
                    {
                        filterBy = new List<VeltevikQueryFilter>();
                        List<VeltevikQuerySchemaColumn> filterColumns = DataService.Query.Columns.FindAll(item => item.FilterBy && item.DefaultFilterOperator != QueryFilterOperatorTypes.NONE);
                        if (filterColumns != null)
                        {
                            foreach (VeltevikQuerySchemaColumn filterColumn in filterColumns)
                            {
                                VeltevikQueryFilter qf = new VeltevikQueryFilter();
                                qf.ColumnName = filterColumn.Name;
                                qf.FilterOperator = filterColumn.DefaultFilterOperator;

                                if (filterColumn.DefaultFilter == "#T")
                                {
                                    qf.FilterValue = DateTime.Now.ToString("dd.MM.yyyy");
                                    filterColumn.DefaultFilter = qf.FilterValue.ToString();
                                }
                                else if (filterColumn.DefaultFilter == "#U")
                                {
                                    qf.FilterValue = userService.ToVeltevikString();
                                    filterColumn.DefaultFilter = qf.FilterValue.ToString();
                                }
                                else
                                {
                                    qf.FilterValue = filterColumn.DefaultFilter;
                                }
                                filterBy.Add(qf);
                            }
                        }
                    }
                    // Only this path passes customWhereClause and userService on to the data
                    // service run.
                    result = DataService.RunServiceDirect(dataMapping, MaxCount, StartIndex, orderBy, filterBy, userService, customWhereClause);
                    result.ServiceInfo = DataService.GetServiceInfo();
                    if (WithServiceInfos)
                    {
                        List<string> warningMessages = new List<string>();
                        result.Services = VeltevikDatabaseWrapper.Instance.GetDataServiceInfos(out warningMessages, DataService.TargetConnectionId, targetId, DataService.TargetObject, PermissionGroups);
                        warningMessages.ForEach(m =>
                        {
                            OnServerMessage(new VeltevikMessageWarning(m));
                        });
                    }
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Exports the direct result with no paging values, so every row is included, except for
        /// LIST services, where the direct path still forces MaxCount to 1. The bytes come from
        /// ExportServiceData only when the service info allows export; otherwise null is returned.
        /// </summary>
        public byte[] EXPORT_ServiceData(int serviceId, string targetId, string orderBy = null, List<VeltevikQueryFilter> filterBy = null, 
            string userService = null, string customWhereClause = null, string PermissionGroups = null)
        {
            VeltevikQueryResult result = GET_ServiceDataDirect(serviceId, targetId, null, null, orderBy, filterBy, userService, customWhereClause, PermissionGroups);
            if (result != null) 
            {
                if (result.ServiceInfo.SupportExport)
                {
                    return ExportServiceData(result);
                }
            }
            return null;
        }

        #endregion

        #region VeltevikLogging

        /// <summary>
        /// Get<br />
        /// Action for getting a list of logs based on optional parameters
        /// </summary>
        /// <param name="minLevel">Minimum message level</param>
        /// <param name="maxLevel">Maximum message level</param>
        /// <param name="logId">Id of the log</param>
        /// <param name="processId">Id of the process</param>
        /// <param name="actionId">Id of the action</param>
        /// <param name="serviceActionId">Id of the service action</param>
        /// <param name="recordType">Type of the record</param>
        /// <param name="recordId">Id of the record</param>
        /// <param name="WhereClause">Where clause for the select statement</param>
        /// <param name="orderBy">Orderby clause for the select statement</param>
        /// <returns>Returns a list of logs based on the parameters</returns>
        public List<VeltevikLog> GET_Logs(MessageLevels? minLevel = null, MessageLevels? maxLevel = null, int? logId = null, int? processId = null, int? actionId = null,
            int? serviceId = null, int? serviceActionId = null, string recordType = null, string recordId = null, string WhereClause = "", 
            string orderBy = "log_createddate desc", int? MaxCount = null, int? StartIndex = null)
        {
            // All filters pass unchanged to the wrapper. The default order is newest first by
            // log_createddate, and null parameters are left for the wrapper to handle.
            return VeltevikDatabaseWrapper.Instance.GetLogs(minLevel, maxLevel, logId, processId, actionId, serviceId, serviceActionId, 
                recordType, recordId, WhereClause, orderBy, MaxCount, StartIndex);
        }        

        #endregion
    }
}
