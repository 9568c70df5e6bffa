/*
 * Serves SData read requests for two sample resources. It turns the request URI into a resource
 * name and returns a newly built DTO wrapped in a one-element container set. GetItem and GetList
 * resolve the resource the same way: the contract and dataset from the parsed URI select the
 * resource definitions, the plural collection name selects one definition, and that definition's
 * Name picks the sample. GetList also builds its own SerializationSettings before responding.
 * ResolveChild is a separate public helper that runs a SELECT against a datasource registered in
 * GenericResourceFactory, filtered by equality on parent key values. Property, write and template
 * requests go to the base handler.
 */
using Sagede.ApplicationServer.OfficeLine;
using Sagede.Core.Data;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Engine;
using Sagede.Shared.Data.Expressions;
using Sagede.Core.Expressions;
using Sagede.Shared.Data.Provider.MsSql;
using Sagede.Shared.SData;
using Sagede.Shared.SData.Schema;
using Sagede.Shared.SData.Serialization;
using System;
using System.Collections.Generic;
using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper;
using VelbeRo.OL.SData.SageCRMIntegration.Helper.Factories;
using VelbeRo.OL.SData.SageCRMIntegration.Helper.Extensions;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.ResourceHandler
{              
     /// <summary>
     /// The two read overrides catch every exception, log it and return an error response instead
     /// of letting it propagate. The other overrides add no handling of their own.
     /// </summary>
     public class VelbeRoSDataServiceResourceHandler : SDataResourceHandler
     {      
          
          
          protected override SDataResponse GetItem(SDataRequest request)
          {
               try
               {                    
                    Mandant mandant = ServiceContext.Current.Mandant;
                    // The definitions come from the contract and dataset parts of the request URI,
                    // so the lookup below depends on both of them.
                    ResourceDefinitionCollection resources = this.Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;
                              // The URI carries the plural collection name, and the definition
                              // found by it supplies the Name used by the switch. If the lookup
                              // yields null, reading Name throws, and the catch block turns that
                              // into an error response.
                              string resourceName = ((ElementDefinition)resources.TryGetByPluralName(request.RequestContext.ParsedUri.ResourceCollection)).Name;

                              DataContainerSet containerSet = new DataContainerSet();
                              DataContainer item = null;

                              // Only these two names are handled. For any other resource name,
                              // item stays null, and that null is what gets added to the set
                              // below.
                              switch (resourceName)
                              { 
                                   case "CreateBasisBelegServiceRequestSample":
                                        {
                                             // The string passed here must match a case label in
                                             // GetSampleObject; any other string gives back null.
                                             item = GetSampleObject("CreateBasisBelegServiceRequestSample", resources);
                                             
                                             break;
                                        }

                                   case "CreateBasisBelegServiceResponseSample":
                                        {
                                             item = GetSampleObject("CreateBasisBelegServiceResponseSample", resources);

                                             break;
                                        }
                              }

                              containerSet.Add(item);

                    // Wraps the one-element set using the handler's own ResourceKindDefinition,
                    // not the definition looked up above.
                    return this.CreateContainerSetResponse(containerSet, this.ResourceKindDefinition, true);
               }
               catch (Exception ex)
               {
                    // The full exception text, including the stack trace, goes to the dev logger
                    // before the error response is built from the same exception.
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
                    string resourceName = ((ElementDefinition)resources.TryGetByPluralName(request.RequestContext.ParsedUri.ResourceCollection)).Name;

                    DataContainerSet containerSet = new DataContainerSet();
                              DataContainer item = null;

                              switch (resourceName)
                              { 
                                   case "CreateBasisBelegServiceRequestSample":
                                        {
                                             item = GetSampleObject("CreateBasisBelegServiceRequestSample", resources);
                                             
                                             break;
                                        }

                                   case "CreateBasisBelegServiceResponseSample":
                                        {
                                             item = GetSampleObject("CreateBasisBelegServiceResponseSample", resources);

                                             break;
                                        }
                              }

                              containerSet.Add(item);
                              // Unlike GetItem, GetList serializes through settings built from the
                              // contract, the handler's resource kind and the parsed URI, with
                              // options 1, 4 and 2 switched on.
                              SerializationSettings serializationSettings = new SerializationSettings(this.ContractDefinition, (ElementDefinition)this.ResourceKindDefinition, request.RequestContext.ParsedUri);
                              serializationSettings.SetOption((SerializationOptions)1, true);
                              serializationSettings.SetOption((SerializationOptions)4, true);
                              serializationSettings.SetOption((SerializationOptions)2, true);
                              // The response is constructed directly from the settings rather than
                              // through CreateContainerSetResponse, so the options set above apply
                              // to this list output.
                              return (SDataResponse)new SDataResourceContainerSetResponse(containerSet, serializationSettings);
               }
               catch (Exception ex)
               {
                    InternalLogger.DevInternalLogger.LogError(ex.ToString());
                    return SDataResponse.CreateErrorResponse(ex);
               }
               
          }

          /// <summary>
          /// Property, update, create, delete and template requests are handed unchanged to
          /// SDataResourceHandler.
          /// </summary>
          protected override SDataResponse GetPropertyItem(SDataRequest request, ResourceDefinition resourceDefinition)
          {                                    
               return base.GetPropertyItem(request, resourceDefinition);
          }

          protected override SDataResponse GetPropertyList(SDataRequest request, ResourceDefinition resourceDefinition)
          {
                                 
               return base.GetPropertyList(request, resourceDefinition);
          }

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
          /// Loads the rows of a child resource whose columns equal the given parent key values.
          /// The child name is used twice: to find the schema definition used to convert the rows,
          /// and to fetch the datasource from GenericResourceFactory. The exceptions thrown here
          /// are not caught in this method and reach the caller.
          /// </summary>
          public DataContainerSet ResolveChild(string ChildResourceName, Dictionary<string, object> parentToChildKeyValue, ResourceDefinitionCollection resourceDefinitions)
          {
                    Mandant mandant = ServiceContext.Current.Mandant;

                    GenericRowSet rowSet = new GenericRowSet();
                    // The adapter reads through the MainDevice of the Mandant taken from the
                    // current ServiceContext.
                    GenericRowSetAdapter adapter = new GenericRowSetAdapter(mandant.MainDevice);

                    // SQL text is generated with MsSql2005Dialect, so the string executed below is
                    // SQL Server syntax.
                    SqlStatementSqlStringBuilder sqlBuilder = new SqlStatementSqlStringBuilder(new MsSql2005Dialect());
                    SqlSelectStatement selectSQLStatement = new SqlSelectStatement();
                              selectSQLStatement.SelectAll();

                    ResourceDefinition resourceDefinition = resourceDefinitions.TryGetByPluralName(ChildResourceName);

                    

                    SimpleResourceDatasource simpleResourceDatasource = SingletonBase<GenericResourceFactory>.Instance.ResourceDataSource(ChildResourceName);

                    // Neither a missing datasource nor empty query text can be turned into a FROM
                    // clause, so both stop the method before any SQL is built.
                    if (simpleResourceDatasource == null)
                    {
                         throw new Exception("No datasource definition found!");
                    }

                    if (string.IsNullOrEmpty(simpleResourceDatasource.ResourceDataSourceQueryOrTable))
                    {
                         throw new Exception("Datasource definition is empty!");
                    }
                    
                    // Text where CharOccurence(' ') returns 3 or more is treated as a query, and
                    // anything else as a table name. For example, "SELECT * FROM T WHERE a=1" has
                    // five spaces and becomes a sub-select, while "MyTable" has none and is used
                    // as a table.
                    if (simpleResourceDatasource.ResourceDataSourceQueryOrTable.CharOccurence(' ') >= 3)
                    {
                         // The query is wrapped as a sub-select with alias q, so the WHERE field
                         // names below must be columns that the query returns.
                         selectSQLStatement.FromFragment = FromFragment.SubSelectQuery(simpleResourceDatasource.ResourceDataSourceQueryOrTable, @"q");
                    }
                    else
                    {
                         selectSQLStatement.FromFragment = FromFragment.Table(simpleResourceDatasource.ResourceDataSourceQueryOrTable);
                    }                         
                    
                    RestrictionCriteria restrictionCriteria = new RestrictionCriteria(true);

                    // Each pair becomes one equality condition. For example, {"Id": 5, "Typ": "A"}
                    // adds Id = 5 and Typ = 'A'. With an empty dictionary, no condition is added.
                    foreach (var keyValuePair in parentToChildKeyValue)
                    {
                         restrictionCriteria.Add(new FieldExpression(keyValuePair.Key).Eq(new LiteralExpression(keyValuePair.Value)));
                    }     

                    selectSQLStatement.WhereFragment = restrictionCriteria;
                    
                    string sql = sqlBuilder.GetSqlString(selectSQLStatement);               

                    adapter.Fill(rowSet, sql);                    
                    // Rows are converted using the definition found by plural name; if that lookup
                    // found nothing, its null result is what is passed here.
                    return rowSet.ToDataContainerSet(resourceDefinition);
          }

          /// <summary>
          /// Maps a sample name to a new DTO instance. Only the request DTO receives the resource
          /// definitions. Any name not listed falls through to return null.
          /// </summary>
          private DataContainer GetSampleObject(string className, ResourceDefinitionCollection ResourceDefinitions)
          {
               switch (className)
               {                    
                    case "CreateBasisBelegServiceResponseSample":
                         return new DefinitionsServiceDTO.CreateBasisBelegServiceResponseDTO();                         

                    case "CreateBasisBelegServiceRequestSample":
                         return new DefinitionsServiceDTO.CreateBasisBelegServiceRequestDTO(ResourceDefinitions);
                         
                    default:
                         break;
               }

               return null;
          }
          
     }
}
