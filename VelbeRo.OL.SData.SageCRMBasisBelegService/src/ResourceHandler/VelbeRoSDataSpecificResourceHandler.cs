/*
 * Handles SData read requests for specific resources and offers a helper that queries child rows.
 * All four read methods fetch the current Mandant, resolve the contract's resource definitions
 * from the URI and read a resource name. They then configure SerializationSettings with options 1,
 * 4 and 2. GetItem answers through CreateContainerSetResponse, while GetList and both property
 * methods construct an SDataResourceContainerSetResponse from the settings. Each read logs any
 * exception to the dev logger and returns an error response; write and template requests go to the
 * base handler, and ResolveChild builds and runs a filtered SELECT.
 */
using Sagede.ApplicationServer.OfficeLine;
using Sagede.Core.Data;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Engine;
using Sagede.Shared.Data.Expressions;
using Sagede.Shared.Data.Provider.MsSql;
using Sagede.Shared.SData;
using Sagede.Shared.SData.Schema;
using Sagede.Shared.SData.Serialization;
using System;
using System.Collections.Generic;
using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper;
using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper.Factories;
using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper.Extensions;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.ResourceHandler
{
     /// <summary>
     /// A resource handler with the same lookup pattern as VelbeRoSDataServiceResourceHandler. Its
     /// read methods build serialization settings around a null result set.
     /// </summary>
     public class VelbeRoSDataSpecificResourceHandler : SDataResourceHandler
     {      
          
          
          protected override SDataResponse GetItem(SDataRequest request)
          {
               try
               {                    
                    Mandant mandant = ServiceContext.Current.Mandant;
                    // The definitions depend on both the contract and the dataset in the parsed
                    // URI of this request.
                    ResourceDefinitionCollection resources = this.Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;
                    // The collection name from the URI is looked up by plural name. If no
                    // definition matches and the lookup yields null, reading Name throws, and the
                    // catch below returns an error response.
                    string pluralName = ((ElementDefinition)resources.TryGetByPluralName(request.RequestContext.ParsedUri.ResourceCollection)).Name;

                    DataContainerSet result = null;

                                        
                    SerializationSettings serializationSettings = new SerializationSettings(this.ContractDefinition, (ElementDefinition)this.ResourceKindDefinition, request.RequestContext.ParsedUri);
                    serializationSettings.SetOption((SerializationOptions)1, true);
                    serializationSettings.SetOption((SerializationOptions)4, true);
                    serializationSettings.SetOption((SerializationOptions)2, true);
                    // The response goes through CreateContainerSetResponse with the handler's
                    // ResourceKindDefinition, the same route the service handler's GetItem uses,
                    // rather than through the settings object.
                    return this.CreateContainerSetResponse(result, this.ResourceKindDefinition, true);
               }
               catch (Exception ex)
               {
                    // The exception's full text, with stack trace, is logged before the error
                    // response is built from the same exception.
                    InternalLogger.DevInternalLogger.LogError(ex.ToString());
                    return SDataResponse.CreateErrorResponse(ex);
               }

          }

          protected override SDataResponse GetList(SDataRequest request)
          {
               try
               {
                    Mandant mandant = ServiceContext.Current.Mandant;
                    ResourceDefinitionCollection resources = this.Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;
                    string pluralName = ((ElementDefinition)resources.TryGetByPluralName(request.RequestContext.ParsedUri.ResourceCollection)).Name;

                    DataContainerSet result = null;


                    SerializationSettings serializationSettings = new SerializationSettings(this.ContractDefinition, (ElementDefinition)this.ResourceKindDefinition, request.RequestContext.ParsedUri);
                              serializationSettings.SetOption((SerializationOptions)1, true);
                              serializationSettings.SetOption((SerializationOptions)4, true);
                              serializationSettings.SetOption((SerializationOptions)2, true);
                              // Unlike GetItem, the list response is built directly from the
                              // settings, so options 1, 4 and 2 apply to it.
                              return (SDataResponse)new SDataResourceContainerSetResponse(result, serializationSettings);
               }
               catch (Exception ex)
               {
                    InternalLogger.DevInternalLogger.LogError(ex.ToString());
                    return SDataResponse.CreateErrorResponse(ex);
               }

          }

          /// <summary>
          /// Handles a request for a property of a resource; the caller supplies the definition of
          /// that property's resource.
          /// </summary>
          protected override SDataResponse GetPropertyItem(SDataRequest request, ResourceDefinition resourceDefinition)
          {
               try
               {
                    Mandant mandant = ServiceContext.Current.Mandant;
                    ResourceDefinitionCollection resources = this.Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;
                    // Property requests take the name from the resourceDefinition argument instead
                    // of the URI collection. A null argument makes this line throw, and the catch
                    // returns an error response.
                    string pluralName = ((ElementDefinition)resourceDefinition).Name;

                    DataContainerSet result = null;


                    SerializationSettings serializationSettings = new SerializationSettings(this.ContractDefinition, (ElementDefinition)this.ResourceKindDefinition, request.RequestContext.ParsedUri);
                    serializationSettings.SetOption((SerializationOptions)1, true);
                    serializationSettings.SetOption((SerializationOptions)4, true);
                    serializationSettings.SetOption((SerializationOptions)2, true);
                    // Answers through a container set response built from the settings, the same
                    // way GetList does.
                    return (SDataResponse)new SDataResourceContainerSetResponse(result, serializationSettings);
               }
               catch (Exception ex)
               {
                    InternalLogger.DevInternalLogger.LogError(ex.ToString());
                    return SDataResponse.CreateErrorResponse(ex);
               }
          }

          /// <summary>
          /// Follows the same steps as GetPropertyItem for property list requests, including taking
          /// the name from the supplied definition.
          /// </summary>
          protected override SDataResponse GetPropertyList(SDataRequest request, ResourceDefinition resourceDefinition)
          {
               try
               {
                    Mandant mandant = ServiceContext.Current.Mandant;
                    ResourceDefinitionCollection resources = this.Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;
                    string pluralName = ((ElementDefinition)resourceDefinition).Name;

                    DataContainerSet result = null;


                    SerializationSettings serializationSettings = new SerializationSettings(this.ContractDefinition, (ElementDefinition)this.ResourceKindDefinition, request.RequestContext.ParsedUri);
                    serializationSettings.SetOption((SerializationOptions)1, true);
                    serializationSettings.SetOption((SerializationOptions)4, true);
                    serializationSettings.SetOption((SerializationOptions)2, true);
                    // The response is constructed from the result set and the settings, as in the
                    // other list-style reads.
                    return (SDataResponse)new SDataResourceContainerSetResponse(result, serializationSettings);
               }
               catch (Exception ex)
               {
                    InternalLogger.DevInternalLogger.LogError(ex.ToString());
                    return SDataResponse.CreateErrorResponse(ex);
               }
          }

          /// <summary>
          /// Update, create, delete and template requests are passed unchanged to
          /// SDataResourceHandler.
          /// </summary>
          protected override SDataResponse Update(SDataRequest request)
          {                           
               return base.Update(request);
          }

          protected override SDataResponse Create(SDataRequest request)
          {
                                 
               return base.Create(request);
          }

          protected override SDataResponse Delete(SDataRequest request)
          {                    
               return base.Delete(request);
          }

          protected override SDataResponse GetTemplate(SDataRequest request)
          {                             
                return base.GetTemplate(request);
          }

          /// <summary>
          /// Returns the child resource's rows whose columns equal every given parent key value,
          /// converted with the child's schema definition. The child name selects both the
          /// definition and the registered datasource. Exceptions from the checks, SQL building or
          /// the database are not caught here.
          /// </summary>
          public DataContainerSet ResolveChild(string childResourceName, Dictionary<string, object> parentToChildKeyValue, ResourceDefinitionCollection resourceDefinitions)
          {
                    Mandant mandant = ServiceContext.Current.Mandant;

                    GenericRowSet rowSet = new GenericRowSet();
                    // The adapter reads through the MainDevice of the current ServiceContext's
                    // Mandant, so results come from that Mandant's data.
                    GenericRowSetAdapter adapter = new GenericRowSetAdapter(mandant.MainDevice);

                    // MsSql2005Dialect makes the builder emit SQL Server syntax for the statement
                    // assembled below.
                    SqlStatementSqlStringBuilder sqlBuilder = new SqlStatementSqlStringBuilder(new MsSql2005Dialect());
                    SqlSelectStatement selectSQLStatement = new SqlSelectStatement();
                              selectSQLStatement.SelectAll();

                    ResourceDefinition resourceDefinition = resourceDefinitions.TryGetByPluralName(childResourceName);

                    

                    // The datasource is fetched from the GenericResourceFactory singleton by the
                    // same name that is used for the definition lookup above.
                    SimpleResourceDatasource simpleResourceDatasource = SingletonBase<GenericResourceFactory>.Instance.ResourceDataSource(childResourceName);

                    if (simpleResourceDatasource == null)
                    {
                         throw new Exception("No datasource definition found!");
                    }

                    if (string.IsNullOrEmpty(simpleResourceDatasource.ResourceDataSourceQueryOrTable))
                    {
                         throw new Exception("Datasource definition is empty!");
                    }
                    
                    // Text where CharOccurence(' ') returns 3 or more is used as a query, and
                    // anything else as a table. For example, "SELECT a FROM T WHERE b=1" has five
                    // spaces and becomes a sub-select, while "MyTable" has none.
                    if (simpleResourceDatasource.ResourceDataSourceQueryOrTable.CharOccurence(' ') >= 3)
                    {
                         // The sub-select is aliased q, so the filter field names must be columns
                         // that the inner query returns.
                         selectSQLStatement.FromFragment = FromFragment.SubSelectQuery(simpleResourceDatasource.ResourceDataSourceQueryOrTable, @"q");
                    }
                    else
                    {
                         selectSQLStatement.FromFragment = FromFragment.Table(simpleResourceDatasource.ResourceDataSourceQueryOrTable);
                    }                         
                    
                    RestrictionCriteria restrictionCriteria = new RestrictionCriteria(true);

                    // Each dictionary entry adds one equality condition to the criteria. For
                    // example, {"Nr": 7} becomes Nr = 7. An empty dictionary adds no condition.
                    foreach (var keyValuePair in parentToChildKeyValue)
                    {
                         restrictionCriteria.Add(new FieldExpression(keyValuePair.Key).Eq(new LiteralExpression(keyValuePair.Value)));
                    }     

                    selectSQLStatement.WhereFragment = restrictionCriteria;
                    
                    string sql = sqlBuilder.GetSqlString(selectSQLStatement);               

                    // The generated SQL string runs through the adapter, which fills rowSet with
                    // the matching rows before they are converted.
                    adapter.Fill(rowSet, sql);                    
                    // Conversion uses the definition found by plural name; if the lookup found
                    // nothing, its null result is passed on unchanged.
                    return rowSet.ToDataContainerSet(resourceDefinition);
          }
          
     }
}
