using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using VelbeRo.OL.SData.Shared;
using VelbeRo.OL.SData.Shared.Extensions;
using VelbeRo.OL.SData.Shared.Factories;
using VelbeRo.OL.SData.Shared.InternalLogger;
using VelbeRo.OL.SData.Shared.OfficeLine;
using VelbeRo.OL.SData.Shared.ResourceController;
using VelbeRo.OL.SData.Shared.Validator;
using Sagede.ApplicationServer.OfficeLine;
using Sagede.Core.Data;
using Sagede.Core.Expressions;
using Sagede.Core.Tools;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Data.Entities.Main;
using Sagede.OfficeLine.Data.Schema;
using Sagede.OfficeLine.Engine;
using Sagede.Shared.Data.Expressions;
using Sagede.Shared.Data.Provider.MsSql;
using Sagede.Shared.ServiceModel;
using Sagede.Shared.SData;
using Sagede.Shared.SData.Schema;
using Sagede.Shared.SData.Serialization;
using Sagede.Shared.SData.Syndication;
using Sagede.Shared.SData.Url;

namespace VelbeRo.OL.SData.CustomData.ResourceHandler
{
	/// <summary>
	/// SDataGenericContractProvider registers this handler for collection-entry, count and
	/// entity-name URLs. The methods below read Scope, ContractDefinition, ResourceKindDefinition
	/// and Request from the SDataResourceHandler base.
	/// </summary>
	public class VelbeRoSDataGenericResourceHandler : SDataResourceHandler
	{
		/// <summary>
		/// Reads the entries of one collection that match the URL's resource selector. The
		/// statement is assembled in a fixed order: columns, source, WHERE, validation, ORDER BY,
		/// LIMIT. The WHERE must exist before SqlQueryExpressionValidator can check it. Unlike
		/// GetList, it runs no count query and sets no paging information.
		/// </summary>
		protected override SDataResponse GetItem(SDataRequest request)
		{
			try
			{
				// The Mandant of the current service context; its Id becomes the literal of the
				// Mandant condition below.
				var currentMandant = Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant;
				// The adapter runs the final SQL string on the Mandant's main device.
				GenericRowSetAdapter rowsetAdapter = new GenericRowSetAdapter(Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant.MainDevice);
				GenericRowSet rowset = new GenericRowSet();


				// Renders the statement object into SQL Server 2008 syntax once all fragments are
				// set.
				SqlStatementSqlStringBuilder sqlBuilder = new SqlStatementSqlStringBuilder(new MsSql2008Dialect());
				SqlSelectStatement q = new SqlSelectStatement();

				// With $select, the listed names become the column list; otherwise all columns are
				// selected. ValidateRequestedFields checks the names further down, which still
				// happens before any SQL runs.
				if (request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields.Count > 0)
				{
					q.Select(request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields.ToArray());
				}
				else
				{
					q.SelectAll();
				}
				// Resource definitions of the contract and dataset named in the URL. The whole
				// collection is kept because ResolveChild looks up child resources in it.
				var resources = this.Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;
				// The URL's collection segment is matched by plural name, while the data source
				// below is looked up by the definition's Name.
				var resource = resources.TryGetByPluralName(request.RequestContext.ParsedUri.ResourceCollection);
				var resourceName = resource.Name;
				// An unknown $select or $orderBy field throws ArgumentException here, and the
				// outer catch turns it into an error response.
				ValidateRequestedFields(request, resource);
				// The data source configuration is keyed by resource name and this assembly's
				// simple name.
				var dataSourceConfig = SingletonBase<GenericCustomResourceFactory>.Instance.ResourceDataSource(resourceName,  this.GetType().Assembly.GetName().Name);
				if (dataSourceConfig == null)
				{
					// A missing configuration is answered with an error response rather than an
					// exception.
					return new SDataErrorResponse(new Exception("No datasource definition found!"));
				}

				if (string.IsNullOrEmpty(dataSourceConfig.ResourceDataSourceQueryOrTable))
				{
					return new SDataErrorResponse(new Exception("Datasource definition is empty!"));
				}

				// CharOccurence is asked about the space character with 3 as its second argument.
				// A result of 3 or more makes the source text a sub-select aliased q; anything
				// else is used as a plain table name.
				if (dataSourceConfig.ResourceDataSourceQueryOrTable.CharOccurence(' ', 3) >= 3)
				{
					q.FromFragment = FromFragment.SubSelectQuery(dataSourceConfig.ResourceDataSourceQueryOrTable, "q");
				}
				else
				{
					q.FromFragment = FromFragment.Table(dataSourceConfig.ResourceDataSourceQueryOrTable);
				}
				// Collects the conditions of the WHERE. IsEmpty is tested below to decide whether
				// the client's where expression still has to be added.
				RestrictionCriteria restriction = new RestrictionCriteria(true);
				try
				{
					// Case-insensitive test for a Mandant property. When it exists, rows are
					// limited to the current Mandant's Id, and a client where expression is
					// combined with that condition by LogicalAndExpression instead of replacing
					// it.
					if (resource.Properties.Any(prop => string.Equals(prop.Name, "Mandant", StringComparison.OrdinalIgnoreCase)))
					{
						if (request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression != null)
						{
							IRestrictionExpression itemRestriction = new LogicalAndExpression(new FieldExpression("Mandant").Eq(new LiteralExpression(currentMandant.Id)), request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression);
							restriction.Add(itemRestriction);
						}
						else
						{
							restriction.Add(new FieldExpression("Mandant").Eq(new LiteralExpression(currentMandant.Id)));
						}
					}

					// The restriction is still empty only when the resource has no Mandant
					// property. So the client where expression is added here only in that case,
					// and never twice.
					if (restriction.IsEmpty && request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression != null)
					{
						restriction.Add(request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression);
					}

					// The resource selector is stripped of its surrounding single quotes and split
					// at ';'. Example: 'Nr:=5;Typ:=A' gives the two filters Nr:=5 and Typ:=A.
					foreach (var filter in request.RequestContext.ParsedUri.ResourceSelector.TrimStart(Convert.ToChar("'")).TrimEnd(Convert.ToChar("'")).Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries))
					{
						if (!string.IsNullOrEmpty(filter))
						{
							// Modified version without strconcat. Because it does not work with the typed rowset adapter ;D
							if (filter.Contains(":="))
							{
								// Splits a key filter into name and value, e.g. Nr:=5 into Nr and
								// 5. The name must match a resource property exactly,
								// case-sensitive; a filter naming no property is dropped without
								// error. The value goes in as a string literal.
								var keyvalue = filter.Split(new[] { ":=" }, StringSplitOptions.RemoveEmptyEntries);
								if (resource.Properties.FirstOrDefault(r => r.Name == keyvalue[0]) != null)
								{
									restriction.Add(new FieldExpression(keyvalue[0]).Eq(new LiteralExpression(keyvalue[1])));
								}
							}
							else
							{
								// A filter without ':=' is parsed as expression text by
								// ExpressionTreeBuilder. A parse failure throws and is answered by
								// the catch below.
								var expression = new ExpressionTreeBuilder().Build(filter);
								var itemRestriction = new LogicalAndExpression(expression);
								restriction.Add(itemRestriction);
							}
						}
					}
					// Assigned only after all filters were added, because both the validator and
					// the SQL builder read the WHERE from here.
					q.WhereFragment = restriction;
				}
				catch (Exception ex)
				{
					// Failures while building the WHERE are logged and answered as an error
					// response before any SQL is sent.
					DevInternalLogger.LogError(ex.ToString());
					return SDataResponse.CreateErrorResponse(ex);
				}

				try
				{
					// Same dialect as the builder, so the validator checks the WHERE as it will
					// actually be rendered.
					MsSql2008Dialect sqlDia = new MsSql2008Dialect();

					// Renders and validates only the WHERE expression. The result carries the
					// rendered SQL, an error message and the inner exception.
					var sqlvalidatorResult =
						SqlQueryExpressionValidator.ValidateAndGetSqlString(q.WhereFragment.Expression, sqlDia);
					if (!sqlvalidatorResult.IsValid)
					{
						// The log gets the message, the rendered SQL and the inner exception; the
						// response is built from the inner exception only.
						DevInternalLogger.LogError(sqlvalidatorResult.ErrorMessage + " \r\n The validated sql expresssion: \r\n" + sqlvalidatorResult.SqlResult +
						                                "\r\n" + sqlvalidatorResult.InternalException);
						var errorresponse = SDataResponse.CreateErrorResponse(sqlvalidatorResult.InternalException);
						// An error response without diagnoses is returned unchanged. Otherwise the
						// first diagnosis gets the rendered SQL appended, so the client sees what
						// was produced.
						if (!errorresponse.Diagnoses.Items.Any())
						{
							return errorresponse;
						}

						var diagnosis = errorresponse.Diagnoses.Items.FirstOrDefault();
						if (diagnosis != null)
						{
							diagnosis.Message += "\r\n Current result: " + sqlvalidatorResult.SqlResult;
						}
						return errorresponse;
					}
				}
				catch (Exception ex)
				{
					DevInternalLogger.LogError(ex.ToString());
					return SDataResponse.CreateErrorResponse(ex);
				}

				// $orderBy is a comma list of field names, each with an optional asc or desc.
				// Example: 'Name desc, Nr' gives Name descending and Nr ascending; Trim removes
				// the leading space of ' Nr'.
				if (!string.IsNullOrEmpty(request.RequestContext.ParsedUri.SDataQueryParameters.OrderBy))
				{
					SortCriteria sortCriteria = new SortCriteria();
					foreach (string order in request.RequestContext.ParsedUri.SDataQueryParameters.OrderBy.Split(','))
					{
						string fieldname;
						short sortOrder = 0;
						// The suffix test ignores case and needs the space. So 'Name DESC' is
						// recognised, but a field name that merely ends in 'desc' is not cut.
						if (order.EndsWith(" asc", StringComparison.InvariantCultureIgnoreCase))
						{
							fieldname = order.Substring(0, order.LastIndexOf(" asc", StringComparison.InvariantCultureIgnoreCase));
							sortOrder = 1;
						}
						else if (order.EndsWith(" desc", StringComparison.InvariantCultureIgnoreCase))
						{
							fieldname = order.Substring(0, order.LastIndexOf(" desc", StringComparison.InvariantCultureIgnoreCase));
							sortOrder = 2;
						}
						else
						{
							fieldname = order;
						}
						FieldExpression field = new FieldExpression(fieldname.Trim());

						// sortOrder 0 means no suffix was given; it sorts ascending, the same as
						// an explicit asc.
						if (sortOrder < 1 || sortOrder > 2)
						{
							sortCriteria.AddAscending(field);
						}
						else if (sortOrder == 1)
						{
							sortCriteria.AddAscending(field);
						}
						else if (sortOrder == 2)
						{
							sortCriteria.AddDescending(field);
						}
					}

					q.OrderBy(sortCriteria);
				}

				// A LIMIT is added only for a non-negative StartIndex together with a Count.
				// Without Count, every matching row is read.
				if (request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex >= 0)
				{
					if (request.RequestContext.ParsedUri.SDataQueryParameters.Count != null)
					{
						q.Limit(request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex, (int)request.RequestContext.ParsedUri.SDataQueryParameters.Count.Value);
					}
				}

				// The statement is final here; the builder renders FROM, WHERE, ORDER BY and LIMIT
				// together.
				var sqlString = sqlBuilder.GetSqlString(q);

				rowsetAdapter.Fill(rowset, sqlString);

				// Rows are mapped onto the resource definition's properties.
				var dataContainerSet = rowset.ToDataContainerSet(resource);
				// Children are loaded only for the exact include value $children.
				if (request.RequestContext.ParsedUri.SDataQueryParameters.Include == "$children")
				{
					foreach (var dc in dataContainerSet)
					{
                        // For each parent row and each child property, the configured parent field
                        // names are mapped to that row's values, and ResolveChild reads the
                        // matching child rows. Example: a property Items--list with parent fields
                        // [Nr] and a row with Nr 5 gives {Nr: 5}. It then reads the child resource
                        // Items where Nr = 5.
                        foreach (var childResource in resource.Properties.Where(p => p.Type.Name.Contains("--list")))
						{
							// The configured parent-to-child field list for this child property.
							// Its names serve both as parent columns and as child filter fields.
							var parentToChildFields = dataSourceConfig.ChildResourcesParentToChildFields[childResource.Name];
							Func<string, string> p2cKeySelector = parentKey => parentKey;
							Dictionary<string, object> parentToChildKeyValues = parentToChildFields.ToDictionary(p2cKeySelector, parentKey =>dc.GetValue<object>(parentKey)) ;
							var childResourceName = childResource.Name.Replace("--list", "");
							// One child query runs per parent row and child property, so 50 rows
							// with two child collections issue 100 extra queries.
							dc.FillChildIfNotExists(childResourceName, ResolveChild(childResourceName, parentToChildKeyValues, resources));
						}
					}
				}

				var settings = new SerializationSettings(this.ContractDefinition, this.ResourceKindDefinition, request.RequestContext.ParsedUri);
				settings.SetOption(SerializationOptions.UseInternalName, true);
				settings.SetOption(SerializationOptions.InnerContent, true);
				settings.SetOption(SerializationOptions.EnrichUnmappedMetadataProperties, true);
				// The response is built from the container set and the request's resource kind.
				return CreateContainerSetResponse(dataContainerSet, this.ResourceKindDefinition, true);
			}
			catch (Exception ex)
			{
				DevInternalLogger.LogError(ex.ToString());
				return SDataResponse.CreateErrorResponse(ex);
			}
		}

		/// <summary>
		/// Reads a filtered, sorted and paged collection. Unlike GetItem, it ignores the resource
		/// selector and URL-decodes $where. It also counts all matching rows with a second query
		/// and attaches SData paging information to the result.
		/// </summary>
		protected override SDataResponse GetList(SDataRequest request)
		{
			try
			{
				var currentMandant = Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant;
				GenericRowSet rowset = new GenericRowSet();

				GenericRowSetAdapter rowsetAdapter = new GenericRowSetAdapter(currentMandant.MainDevice);
				SqlStatementSqlStringBuilder sqlBuilder = new SqlStatementSqlStringBuilder(new MsSql2008Dialect());
				SqlSelectStatement q = new SqlSelectStatement();
				long recordCount = 0;

				// The decoded where text is written back into the request's query parameters
				// before the restriction below reads the where expression.
				request.RequestContext.ParsedUri.SDataQueryParameters.Where = HttpUtility.UrlDecode(request.RequestContext.ParsedUri.SDataQueryParameters.Where);

				if (request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields.Count > 0)
				{
					q.Select(request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields.ToArray());
				}
				else
				{
					q.SelectAll();
				}
				// Resolved as in GetItem; the collection is reused for child resolution.
				var resources = this.Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;
				var resource = resources.TryGetByPluralName(request.RequestContext.ParsedUri.ResourceCollection);
				var resourceName = resource.Name;
				ValidateRequestedFields(request, resource);
				var dataSourceConfig = SingletonBase<GenericCustomResourceFactory>.Instance.ResourceDataSource(resourceName, this.GetType().Assembly.GetName().Name);
				if (dataSourceConfig == null)
				{
					return new SDataErrorResponse(new Exception("No datasource definition found!"));
				}

				if (string.IsNullOrEmpty(dataSourceConfig.ResourceDataSourceQueryOrTable))
				{
					return new SDataErrorResponse(new Exception("Datasource definition is empty!"));
				}

				if (dataSourceConfig.ResourceDataSourceQueryOrTable.CharOccurence(' ', 3) >= 3)
				{
					q.FromFragment = FromFragment.SubSelectQuery(dataSourceConfig.ResourceDataSourceQueryOrTable, "q");
				}
				else
				{
					q.FromFragment = FromFragment.Table(dataSourceConfig.ResourceDataSourceQueryOrTable);
				}

				// Only the Mandant condition is built inside this try. The fallback for the where
				// expression follows outside it, so an exception there reaches the outer catch
				// instead.
				RestrictionCriteria restriction = new RestrictionCriteria(true);
				try
				{
					if (resource.Properties.Any(prop => string.Equals(prop.Name, "Mandant", StringComparison.OrdinalIgnoreCase)))
					{
						if (request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression != null)
						{
							IRestrictionExpression itemRestriction = new LogicalAndExpression(new FieldExpression("Mandant").Eq(new LiteralExpression(currentMandant.Id)), request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression);
							restriction.Add(itemRestriction);
						}
						else
						{
							restriction.Add(new FieldExpression("Mandant").Eq(new LiteralExpression(currentMandant.Id)));
						}
					}
				}
				catch (Exception ex)
				{
					DevInternalLogger.LogError(ex.ToString());
					return SDataResponse.CreateErrorResponse(ex);
				}

				// As in GetItem, the client where expression is added here only when no Mandant
				// condition already carries it.
				if (restriction.IsEmpty && request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression != null)
				{
					restriction.Add(request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression);
				}
				q.WhereFragment = restriction;

				try
				{
					MsSql2008Dialect sqlDia = new MsSql2008Dialect();

					// Validates the rendered WHERE. An invalid result is returned as an error
					// response, with the SQL appended to the first diagnosis.
					var sqlvalidatorResult =SqlQueryExpressionValidator.ValidateAndGetSqlString(q.WhereFragment.Expression, sqlDia);
					if (!sqlvalidatorResult.IsValid)
					{
						DevInternalLogger.LogError(sqlvalidatorResult.ErrorMessage + " \r\n The validated sql expresssion: \r\n" + sqlvalidatorResult.SqlResult +"\r\n" + sqlvalidatorResult.InternalException);
						var errorresponse = SDataResponse.CreateErrorResponse(sqlvalidatorResult.InternalException);
						if (!errorresponse.Diagnoses.Items.Any())
						{
							return errorresponse;
						}

						var diagnosis = errorresponse.Diagnoses.Items.FirstOrDefault();
						if (diagnosis != null)
						{
							diagnosis.Message += "\r\n Current result: " + sqlvalidatorResult.SqlResult;
						}
						return errorresponse;
					}
				}
				catch (Exception ex)
				{
					DevInternalLogger.LogError(ex.ToString());
					return SDataResponse.CreateErrorResponse(ex);
				}

				// Rendered before ORDER BY and LIMIT are added. So the count covers every matching
				// row rather than one page, and the sub-select contains no ORDER BY.
				var sqlStringSelect = sqlBuilder.GetSqlString(q);
				// Example: a rendered statement S becomes 'Select Count(*) as Counter from (S )
				// t'; SQL Server requires the alias on a derived table.
				var sqlStringCount = "Select Count(*) as Counter from (" + sqlStringSelect + " ) t";

				if (!string.IsNullOrEmpty(request.RequestContext.ParsedUri.SDataQueryParameters.OrderBy))
				{
					SortCriteria sortCriteria = new SortCriteria();
					foreach (string order in request.RequestContext.ParsedUri.SDataQueryParameters.OrderBy.Split(','))
					{
						string fieldname;
						short sortOrder = 0;
						if (order.EndsWith(" asc", StringComparison.InvariantCultureIgnoreCase))
						{
							fieldname = order.Substring(0, order.LastIndexOf(" asc", StringComparison.InvariantCultureIgnoreCase));
							sortOrder = 1;
						}
						else if (order.EndsWith(" desc", StringComparison.InvariantCultureIgnoreCase))
						{
							fieldname = order.Substring(0, order.LastIndexOf(" desc", StringComparison.InvariantCultureIgnoreCase));
							sortOrder = 2;
						}
						else
						{
							fieldname = order;
						}
						FieldExpression field = new FieldExpression(fieldname.Trim());

						if (sortOrder < 1 || sortOrder > 2)
						{
							sortCriteria.AddAscending(field);
						}
						else if (sortOrder == 1)
						{
							sortCriteria.AddAscending(field);
						}
						else if (sortOrder == 2)
						{
							sortCriteria.AddDescending(field);
						}
					}
					q.OrderBy(sortCriteria);
				}

				if (request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex >= 0)
				{
					// Paging applies only with a non-negative StartIndex and a Count value.
					if (request.RequestContext.ParsedUri.SDataQueryParameters.Count.HasValue)
					{
						q.Limit(request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex, (int)request.RequestContext.ParsedUri.SDataQueryParameters.Count.Value);
					}
				}

				// Second rendering of the same statement, now including ORDER BY and LIMIT.
				var sqlString = sqlBuilder.GetSqlString(q);
				rowsetAdapter.Fill(rowset, sqlString);

				var dataContainerSet = rowset.ToDataContainerSet(resource);
				if (request.RequestContext.ParsedUri.SDataQueryParameters.Include == "$children")
				{
					foreach (var dc in dataContainerSet)
					{
                        foreach (var childResource in resource.Properties.Where(p => p.Type.Name.Contains("--list")))
						{
							var parentToChildFields = dataSourceConfig.ChildResourcesParentToChildFields[childResource.Name];
							Func<string, string> p2cKeySelector = parentKey => parentKey;
							Dictionary<string, object> parentToChildKeyValues = parentToChildFields.ToDictionary(p2cKeySelector, parentKey => dc.GetValue<object>(parentKey));
							var childResourceName = childResource.Name.Replace("--list", "");
							dc.FillChildIfNotExists(childResourceName, ResolveChild(childResourceName, parentToChildKeyValues, resources));
						}
					}
				}

				// The count runs on the Mandant's generic connection after the rows are read. If
				// no row comes back, recordCount stays 0.
				using (IGenericReader dataReader = ((GenericDevice)currentMandant.MainDevice).GenericConnection.ExecuteReader(sqlStringCount, true))
				{
					if (dataReader.Read())
					{
						// Convert.ToInt64 accepts whatever numeric type the Counter column is
						// returned as.
						recordCount = Convert.ToInt64(dataReader.GetValue("Counter"));
					}
				}

				// Paging information is set when the client asked for a page size or when rows
				// match. Example: StartIndex 1, Count 10 and 57 matching rows give
				// SetSDataPagingInfo(1, 10, 57). With no Count and 57 rows, the page size passed
				// is 0.
				if (request.RequestContext.ParsedUri.SDataQueryParameters.Count.HasValue || recordCount > 0)
				{
					dataContainerSet.SetSDataPagingInfo(request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex, request.RequestContext.ParsedUri.SDataQueryParameters.Count.HasValue ? (int)request.RequestContext.ParsedUri.SDataQueryParameters.Count.Value : 0, recordCount);
				}

				// Unlike GetItem, these settings (internal names, inner content, enriched
				// metadata) are handed to the response.
				var settings = new SerializationSettings(this.ContractDefinition, this.ResourceKindDefinition, request.RequestContext.ParsedUri);
				settings.SetOption(SerializationOptions.UseInternalName, true);
				settings.SetOption(SerializationOptions.InnerContent, true);
				settings.SetOption(SerializationOptions.EnrichUnmappedMetadataProperties, true);
				return new SDataResourceContainerSetResponse(dataContainerSet, settings);
			}
			catch (Exception ex)
			{
				DevInternalLogger.LogError(ex.ToString());
				return SDataResponse.CreateErrorResponse(ex);
			}
		}

		/// <summary>
		/// Reads the rows behind a property URL for the resource definition passed in. The WHERE
		/// gets the Mandant condition, the resource selector filters and the filters of every
		/// property segment's parameter. A client where expression enters only through the Mandant
		/// branch. It counts all matches like GetList but builds its response through
		/// CreateContainerSetResponse.
		/// </summary>
		protected override SDataResponse GetPropertyItem(SDataRequest request, ResourceDefinition resourceDefinition)
		{
			try
			{
				// Field names are checked first, against the resource passed in rather than the
				// one named by the URL's collection.
				ValidateRequestedFields(request, resourceDefinition);
				var currentMandant = Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant;
				GenericRowSetAdapter rowsetAdapter = new GenericRowSetAdapter(Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant.MainDevice);
				GenericRowSet rowset = new GenericRowSet();

				SqlStatementSqlStringBuilder sqlBuilder = new SqlStatementSqlStringBuilder(new MsSql2008Dialect());
				SqlSelectStatement q = new SqlSelectStatement();

				if (request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields.Count > 0)
				{
					q.Select(request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields.ToArray());
				}
				else
				{
					q.SelectAll();
				}

				var resources = this.Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;
				// The resource comes from the caller; the URL's collection name is not looked up
				// here.
				var resource = resourceDefinition;
				var resourceName = resource.Name;
				var dataSourceConfig = SingletonBase<GenericCustomResourceFactory>.Instance.ResourceDataSource(resourceName, this.GetType().Assembly.GetName().Name);
				if (dataSourceConfig == null)
				{
					return new SDataErrorResponse(new Exception("No datasource definition found!"));
				}

				if (string.IsNullOrEmpty(dataSourceConfig.ResourceDataSourceQueryOrTable))
				{
					return new SDataErrorResponse(new Exception("Datasource definition is empty!"));
				}

				if (dataSourceConfig.ResourceDataSourceQueryOrTable.CharOccurence(' ', 3) >= 3)
				{
					q.FromFragment = FromFragment.SubSelectQuery(dataSourceConfig.ResourceDataSourceQueryOrTable, "q");
				}
				else
				{
					q.FromFragment = FromFragment.Table(dataSourceConfig.ResourceDataSourceQueryOrTable);
				}

				RestrictionCriteria resRestriction = new RestrictionCriteria(true);
				try
				{
					if (resource.Properties.Any(prop => string.Equals(prop.Name, "Mandant", StringComparison.OrdinalIgnoreCase)))
					{
						if (request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression != null)
						{
							IRestrictionExpression itemRestriction = new LogicalAndExpression(new FieldExpression("Mandant").Eq(new LiteralExpression(currentMandant.Id)), request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression);
							resRestriction.Add(itemRestriction);
						}
						else
						{
							resRestriction.Add(new FieldExpression("Mandant").Eq(new LiteralExpression(currentMandant.Id)));
						}
					}

					foreach (var filter in request.RequestContext.ParsedUri.ResourceSelector.TrimStart(Convert.ToChar("'")).TrimEnd(Convert.ToChar("'")).Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries))
					{
						if (!string.IsNullOrEmpty(filter))
						{
							// Modified version without strconcat. Because it does not work with the typed rowset adapter ;D
							if (filter.Contains(":="))
							{
								var keyvalue = filter.Split(new[] { ":=" }, StringSplitOptions.RemoveEmptyEntries);
								if (resource.Properties.FirstOrDefault(r => r.Name == keyvalue[0]) != null)
								{
									resRestriction.Add(new FieldExpression(keyvalue[0]).Eq(new LiteralExpression(keyvalue[1])));
								}
							}
							else
							{
								var expression = new ExpressionTreeBuilder().Build(filter);
								var itemRestriction = new LogicalAndExpression(expression);
								resRestriction.Add(itemRestriction);
							}
						}
					}

					// Each property segment's parameter is parsed like the resource selector. So
					// keys from the resource part and from the property part land in the same
					// restriction. Example: selector 'Nr:=5' and segment parameter 'Pos:=2' give
					// conditions on Nr and Pos.
					foreach (SDataUriSegment sDataUriSegment in request.RequestContext.ParsedUri.PropertySegments)
					{
						foreach (var filter in sDataUriSegment.Parameter.TrimStart(Convert.ToChar("'")).TrimEnd(Convert.ToChar("'")).Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries))
						{
							if (!string.IsNullOrEmpty(filter))
							{
								// Modified version without strconcat. Because it does not work with the typed rowset adapter ;D
								if (filter.Contains(":="))
								{
									var keyvalue = filter.Split(new[] { ":=" }, StringSplitOptions.RemoveEmptyEntries);
									if (resource.Properties.FirstOrDefault(r => r.Name == keyvalue[0]) != null)
									{
										resRestriction.Add(new FieldExpression(keyvalue[0]).Eq(new LiteralExpression(keyvalue[1])));
									}
								}
								else
								{
									var expression = new ExpressionTreeBuilder().Build(filter);
									var itemRestriction = new LogicalAndExpression(expression);
									resRestriction.Add(itemRestriction);
								}
							}
						}
					}

					q.WhereFragment = resRestriction;
				}
				catch (Exception ex)
				{
					DevInternalLogger.LogError(ex.ToString());
					return SDataResponse.CreateErrorResponse(ex);
				}

				try
				{
					MsSql2008Dialect sqlDia = new MsSql2008Dialect();

					var sqlvalidatorResult =
						SqlQueryExpressionValidator.ValidateAndGetSqlString(q.WhereFragment.Expression, sqlDia);
					if (!sqlvalidatorResult.IsValid)
					{
						DevInternalLogger.LogError(sqlvalidatorResult.ErrorMessage + " \r\n The validated sql expresssion: \r\n" + sqlvalidatorResult.SqlResult +
						                                "\r\n" + sqlvalidatorResult.InternalException);
						var errorresponse = SDataResponse.CreateErrorResponse(sqlvalidatorResult.InternalException);
						if (!errorresponse.Diagnoses.Items.Any())
						{
							return errorresponse;
						}

						var diagnosis = errorresponse.Diagnoses.Items.FirstOrDefault();
						if (diagnosis != null)
						{
							diagnosis.Message += "\r\n Current result: " + sqlvalidatorResult.SqlResult;
						}
						return errorresponse;
					}
				}
				catch (Exception ex)
				{
					DevInternalLogger.LogError(ex.ToString());
					return SDataResponse.CreateErrorResponse(ex);
				}

				// Count text from the statement before ORDER BY and LIMIT, as in GetList.
				var sqlStringCount = "Select Count(*) as Counter from (" + sqlBuilder.GetSqlString(q) + " ) t";

				if (!string.IsNullOrEmpty(request.RequestContext.ParsedUri.SDataQueryParameters.OrderBy))
				{
					SortCriteria sortCriteria = new SortCriteria();
					foreach (string order in request.RequestContext.ParsedUri.SDataQueryParameters.OrderBy.Split(','))
					{
						string fieldname;
						short sortOrder = 0;
						if (order.EndsWith(" asc", StringComparison.InvariantCultureIgnoreCase))
						{
							fieldname = order.Substring(0, order.LastIndexOf(" asc", StringComparison.InvariantCultureIgnoreCase));
							sortOrder = 1;
						}
						else if (order.EndsWith(" desc", StringComparison.InvariantCultureIgnoreCase))
						{
							fieldname = order.Substring(0, order.LastIndexOf(" desc", StringComparison.InvariantCultureIgnoreCase));
							sortOrder = 2;
						}
						else
						{
							fieldname = order;
						}
						FieldExpression field = new FieldExpression(fieldname.Trim());

						if (sortOrder < 1 || sortOrder > 2)
						{
							sortCriteria.AddAscending(field);
						}
						else if (sortOrder == 1)
						{
							sortCriteria.AddAscending(field);
						}
						else if (sortOrder == 2)
						{
							sortCriteria.AddDescending(field);
						}
					}
					q.OrderBy(sortCriteria);
				}

				if (request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex >= 0)
				{
					if (request.RequestContext.ParsedUri.SDataQueryParameters.Count.HasValue)
					{
						q.Limit(request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex, (int)request.RequestContext.ParsedUri.SDataQueryParameters.Count.Value);
					}
				}

				var sqlString = sqlBuilder.GetSqlString(q);
				rowsetAdapter.Fill(rowset, sqlString);

				var dataContainerSet = rowset.ToDataContainerSet(resource);
				if (request.RequestContext.ParsedUri.SDataQueryParameters.Include == "$children")
				{
					foreach (var dc in dataContainerSet)
					{
                        foreach (var childResource in resource.Properties.Where(p => p.Type.Name.Contains("--list")))
						{
							var parentToChildFields = dataSourceConfig.ChildResourcesParentToChildFields[childResource.Name];
							Func<string, string> p2cKeySelector = parentKey => parentKey;
							Dictionary<string, object> parentToChildKeyValues = parentToChildFields.ToDictionary(p2cKeySelector, parentKey => dc.GetValue<object>(parentKey));
							var childResourceName = childResource.Name.Replace("--list", "");
							dc.FillChildIfNotExists(childResourceName, ResolveChild(childResourceName, parentToChildKeyValues, resources));
						}
					}
				}

				// Count query on the Mandant's connection; if no row comes back, the count stays
				// 0.
				long recordCount = 0;
				using (IGenericReader dataReader = ((GenericDevice)currentMandant.MainDevice).GenericConnection.ExecuteReader(sqlStringCount, true))
				{
					if (dataReader.Read())
					{
						recordCount = Convert.ToInt64(dataReader.GetValue("Counter"));
					}
				}

				// Paging information follows the same rule as in GetList.
				if (request.RequestContext.ParsedUri.SDataQueryParameters.Count.HasValue || recordCount > 0)
				{
					dataContainerSet.SetSDataPagingInfo(request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex, request.RequestContext.ParsedUri.SDataQueryParameters.Count.HasValue ? (int)request.RequestContext.ParsedUri.SDataQueryParameters.Count.Value : 0, recordCount);
				}
				var settings = new SerializationSettings(this.ContractDefinition, resource, request.RequestContext.ParsedUri);
				settings.SetOption(SerializationOptions.UseInternalName, true);
				settings.SetOption(SerializationOptions.InnerContent, true);
				settings.SetOption(SerializationOptions.EnrichUnmappedMetadataProperties, true);
				// The response uses the passed resource definition.
				return CreateContainerSetResponse(dataContainerSet, resource, true);
			}
			catch (Exception ex)
			{
				DevInternalLogger.LogError(ex.ToString());
				return SDataResponse.CreateErrorResponse(ex);
			}
		}

		 /// <summary>
		 /// Reads a property collection for the resource definition passed in. Mandant condition,
		 /// selector filters, validation, count, sorting and paging work as in the other readers.
		 /// There are no property segment filters, and no fallback for the where expression when
		 /// the resource has no Mandant property.
		 /// </summary>
		 protected override SDataResponse GetPropertyList(SDataRequest request, ResourceDefinition resourceDefinition)
		{
			try
			{
				ValidateRequestedFields(request, resourceDefinition);
				var currentMandant = Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant;
				GenericRowSetAdapter rowsetAdapter = new GenericRowSetAdapter(Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant.MainDevice);
				GenericRowSet rowset = new GenericRowSet();

				SqlStatementSqlStringBuilder sqlBuilder = new SqlStatementSqlStringBuilder(new MsSql2008Dialect());
				SqlSelectStatement q = new SqlSelectStatement();

				if (request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields.Count > 0)
				{
					q.Select(request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields.ToArray());
				}
				else
				{
					q.SelectAll();
				}

				var resources = this.Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;
				var resource = resourceDefinition;
				var resourceName = resource.Name;
				var dataSourceConfig = SingletonBase<GenericCustomResourceFactory>.Instance.ResourceDataSource(resourceName, this.GetType().Assembly.GetName().Name);
				if (dataSourceConfig == null)
				{
					return new SDataErrorResponse(new Exception("No datasource definition found!"));
				}

				if (string.IsNullOrEmpty(dataSourceConfig.ResourceDataSourceQueryOrTable))
				{
					return new SDataErrorResponse(new Exception("Datasource definition is empty!"));
				}

				if (dataSourceConfig.ResourceDataSourceQueryOrTable.CharOccurence(' ', 3) >= 3)
				{
					q.FromFragment = FromFragment.SubSelectQuery(dataSourceConfig.ResourceDataSourceQueryOrTable, "q");
				}
				else
				{
					q.FromFragment = FromFragment.Table(dataSourceConfig.ResourceDataSourceQueryOrTable);
				}

				RestrictionCriteria restriction = new RestrictionCriteria(true);
				try
				{
					if (resource.Properties.Any(prop => string.Equals(prop.Name, "Mandant", StringComparison.OrdinalIgnoreCase)))
					{
						if (request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression != null)
						{
							IRestrictionExpression itemRestriction = new LogicalAndExpression(new FieldExpression("Mandant").Eq(new LiteralExpression(currentMandant.Id)), request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression);
							restriction.Add(itemRestriction);
						}
						else
						{
							restriction.Add(new FieldExpression("Mandant").Eq(new LiteralExpression(currentMandant.Id)));
						}
					}

					// Only the resource selector supplies key filters here; the property segments
					// are not parsed.
					foreach (var filter in request.RequestContext.ParsedUri.ResourceSelector.TrimStart(Convert.ToChar("'")).TrimEnd(Convert.ToChar("'")).Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries))
					{
						if (!string.IsNullOrEmpty(filter))
						{
							// Modified version without strconcat. Because it does not work with the typed rowset adapter ;D
							if (filter.Contains(":="))
							{
								var keyvalue = filter.Split(new[] { ":=" }, StringSplitOptions.RemoveEmptyEntries);
								if (resource.Properties.FirstOrDefault(r => r.Name == keyvalue[0]) != null)
								{
									restriction.Add(new FieldExpression(keyvalue[0]).Eq(new LiteralExpression(keyvalue[1])));
								}
							}
							else
							{
								var expression = new ExpressionTreeBuilder().Build(filter);
								var itemRestriction = new LogicalAndExpression(expression);
								restriction.Add(itemRestriction);
							}
						}
					}

					q.WhereFragment = restriction;
				}
				catch (Exception ex)
				{
					DevInternalLogger.LogError(ex.ToString());
					return SDataResponse.CreateErrorResponse(ex);
				}

				try
				{
					MsSql2008Dialect sqlDia = new MsSql2008Dialect();

					var sqlvalidatorResult =SqlQueryExpressionValidator.ValidateAndGetSqlString(q.WhereFragment.Expression, sqlDia);
					if (!sqlvalidatorResult.IsValid)
					{
						DevInternalLogger.LogError(sqlvalidatorResult.ErrorMessage + " \r\n The validated sql expresssion: \r\n" + sqlvalidatorResult.SqlResult + "\r\n" + sqlvalidatorResult.InternalException);
						var errorresponse = SDataResponse.CreateErrorResponse(sqlvalidatorResult.InternalException);
						if (!errorresponse.Diagnoses.Items.Any())
						{
							return errorresponse;
						}
                        
						var diagnosis = errorresponse.Diagnoses.Items.FirstOrDefault();
						if (diagnosis != null)
						{
							diagnosis.Message += "\r\n Current result: " + sqlvalidatorResult.SqlResult;
						}
						return errorresponse;
					}
				}
				catch (Exception ex)
				{
					DevInternalLogger.LogError(ex.ToString());
					return SDataResponse.CreateErrorResponse(ex);
				}

				// Counted before ORDER BY and LIMIT are added.
				var sqlStringCount = "Select Count(*) as Counter from (" + sqlBuilder.GetSqlString(q) + " ) t";

				if (!string.IsNullOrEmpty(request.RequestContext.ParsedUri.SDataQueryParameters.OrderBy))
				{
					SortCriteria sortCriteria = new SortCriteria();
					foreach (string order in request.RequestContext.ParsedUri.SDataQueryParameters.OrderBy.Split(','))
					{
						string fieldname;
						short sortOrder = 0;
						if (order.EndsWith(" asc", StringComparison.InvariantCultureIgnoreCase))
						{
							fieldname = order.Substring(0, order.LastIndexOf(" asc", StringComparison.InvariantCultureIgnoreCase));
							sortOrder = 1;
						}
						else if (order.EndsWith(" desc", StringComparison.InvariantCultureIgnoreCase))
						{
							fieldname = order.Substring(0, order.LastIndexOf(" desc", StringComparison.InvariantCultureIgnoreCase));
							sortOrder = 2;
						}
						else
						{
							fieldname = order;
						}
						FieldExpression field = new FieldExpression(fieldname.Trim());

						if (sortOrder < 1 || sortOrder > 2)
						{
							sortCriteria.AddAscending(field);
						}
						else if (sortOrder == 1)
						{
							sortCriteria.AddAscending(field);
						}
						else if (sortOrder == 2)
						{
							sortCriteria.AddDescending(field);
						}
					}
					q.OrderBy(sortCriteria);
				}

				if (request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex >= 0)
				{
					// Count != null is the same test as Count.HasValue in the other readers.
					if (request.RequestContext.ParsedUri.SDataQueryParameters.Count != null)
					{
						q.Limit(request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex, (int)request.RequestContext.ParsedUri.SDataQueryParameters.Count.Value);
					}
				}

				var sqlString = sqlBuilder.GetSqlString(q);
				rowsetAdapter.Fill(rowset, sqlString);

				var dataContainerSet = rowset.ToDataContainerSet(resource);
				if (request.RequestContext.ParsedUri.SDataQueryParameters.Include == "$children")
				{
					foreach (var dc in dataContainerSet)
					{
						foreach (var childResource in resource.Properties.Where(p=>p.Type.Name.Contains("--list")))
						{
							var parentToChildFields = dataSourceConfig.ChildResourcesParentToChildFields[childResource.Name];
							Func<string, string> p2cKeySelector = parentKey => parentKey;
							Dictionary<string, object> parentToChildKeyValues = parentToChildFields.ToDictionary(p2cKeySelector, parentKey => dc.GetValue<object>(parentKey));
							var childResourceName = childResource.Name.Replace("--list", "");
							dc.FillChildIfNotExists(childResourceName, ResolveChild(childResourceName, parentToChildKeyValues, resources));
						}
					}
				}

				long recordCount = 0;
				// The record count only feeds the paging information.
				using (IGenericReader dataReader = ((GenericDevice)currentMandant.MainDevice).GenericConnection.ExecuteReader(sqlStringCount, true))
				{
					if (dataReader.Read())
					{
						recordCount = Convert.ToInt64(dataReader.GetValue("Counter"));
					}
				}

				if (request.RequestContext.ParsedUri.SDataQueryParameters.Count.HasValue || recordCount > 0)
				{
					dataContainerSet.SetSDataPagingInfo(request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex, request.RequestContext.ParsedUri.SDataQueryParameters.Count.HasValue ? (int)request.RequestContext.ParsedUri.SDataQueryParameters.Count.Value : 0, recordCount);
				}

				var settings = new SerializationSettings(this.ContractDefinition, resource, request.RequestContext.ParsedUri);
				settings.SetOption(SerializationOptions.UseInternalName, true);
				settings.SetOption(SerializationOptions.InnerContent, true);
				settings.SetOption(SerializationOptions.EnrichUnmappedMetadataProperties, true);
				return CreateContainerSetResponse(dataContainerSet, resource, true);
			}
			catch (Exception ex)
			{
				DevInternalLogger.LogError(ex.ToString());
				return SDataResponse.CreateErrorResponse(ex);
			}
		}

		/// <summary>
		/// Handles PUT for a property, a single resource, a collection or a $batch. It collects key
		/// values from the URL, then updates each payload container through UpdateSingleResource.
		/// Each container commits on its own, so when a later container fails, the earlier ones
		/// stay written and the request ends in an error response.
		/// </summary>
		protected override SDataResponse Update(SDataRequest request)
		{
#pragma warning disable 219
			// Read before the try, because the key loops substitute its Id for any Mandant key in
			// the URL.
			var currentMandant = Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant;
#pragma warning restore
			try
			{
				// A resource kind named InvalidateSchema, in any case, is answered with a schema
				// invalidation response, and nothing is written.
				if (StringHelper.EqualsIgnCase(ResourceKindDefinition.Name, "InvalidateSchema"))
				{
					return SDataHelpers.CreateSchemaInvalidateResponse();
				}

				var contract = ContractDefinition;
				SDataUri uri = request.RequestContext.ParsedUri;
				// Accepted URL types; any other is refused before the payload is read.
				if (!(uri.UrlType == SDataUrlType.Property || uri.UrlType == SDataUrlType.Resource || uri.UrlType == SDataUrlType.ResourceCollection || uri.UrlType == SDataUrlType.Batch))
				{
					return new SDataErrorResponse(new Exception("Wrong SData url type. Currently only supporting: property, resource, resourcecollection, batch($batch) "));
				}

				bool propertyRequest = uri.UrlType == SDataUrlType.Property;
				// For a property URL, the first property segment names the resource to update,
				// looked up by plural name. Otherwise the request's resource kind is used.
				string propertyName = propertyRequest ? Request.RequestContext.ParsedUri.PropertySegments[0].Text : string.Empty;
				ResourceDefinition resource = propertyRequest ? ContractDefinition.ResourceDefinitions.TryGetByPluralName(propertyName) : ResourceKindDefinition;
				// The resource's CanPut decides whether the request may proceed.
				if (!resource.CanPut)
				{
					return propertyRequest ? new SDataErrorResponse(new Exception("Property is not updateable!")) : new SDataErrorResponse(new Exception("Resource is not updateable!"));
				}

				DataContainerSet dataSet;
				// A single payload becomes a one-element set, read as a property or as a resource
				// container; a $batch payload arrives as a set. GetSettings picks the resource
				// used for deserialisation.
				if (!(uri.UrlType == SDataUrlType.Batch))
				{
					dataSet = new DataContainerSet();
					dataSet.Add(propertyRequest ? request.GetContentAsDataContainerProperty(GetSettings()) : request.GetContentAsDataContainer<DataContainer>(GetSettings()));
				}
				else
				{
					dataSet = request.GetContentAsDataContainerSetBatch(GetSettings());
				}

				DataContainerSet data = dataSet;

				// The write paths look the data source up by PluralName, while the readers pass
				// Name.
				var dataSourceConfig = SingletonBase<GenericCustomResourceFactory>.Instance.ResourceDataSource(resource.PluralName, this.GetType().Assembly.GetName().Name);
                                            if (dataSourceConfig == null)
                                            {
                                            	return new SDataErrorResponse(new Exception("No datasource definition found!"));
                                            }
                                            
                                            if (string.IsNullOrEmpty(dataSourceConfig.ResourceDataSourceQueryOrTable))
                                            {
                                            	return new SDataErrorResponse(new Exception("Datasource definition is empty!"));
                                            }

				DataContainerSet dataContainerSetResult = new DataContainerSet();
				// Key values from the URL. A Mandant key, compared case-insensitively, takes the
				// current Mandant's Id whatever the URL says. Example: selector 'Nr:=5;Mandant:=9'
				// with current Mandant 1 gives {Nr: 5, Mandant: 1}.
				Dictionary<string, string> uriKeys = new Dictionary<string, string>();
				foreach (string filter in request.RequestContext.ParsedUri.ResourceSelector.TrimStart(Convert.ToChar("'")).TrimEnd(Convert.ToChar("'")).Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries))
				{
					if (!string.IsNullOrEmpty(filter))
					{
						// A filter without ':=' yields a single element. If it names a property,
						// reading the value throws and the request ends in an error response.
						var keyvalue = filter.Split(new[] { ":=" }, StringSplitOptions.RemoveEmptyEntries);
						if (resource.Properties.FirstOrDefault(r => r.Name == keyvalue[0]) != null)
						{
							// Dictionary.Add throws on a repeated key name, so a key given twice
							// ends the request with an error response.
							uriKeys.Add(keyvalue[0], keyvalue[0].ToLower() == "mandant" ? currentMandant.Id.ToString() : keyvalue[1]);
						}
					}
				}

                // For property URLs, the first segment's parameter adds more keys under the same
                // rules. A name already taken from the selector throws on Add.
                if (propertyRequest && request.RequestContext.ParsedUri.PropertySegments[0].HasParameter)
				{
					foreach (string filter in request.RequestContext.ParsedUri.PropertySegments[0].Parameter.TrimStart(Convert.ToChar("'")).TrimEnd(Convert.ToChar("'")).Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries))
					{
						if (!string.IsNullOrEmpty(filter))
						{
							var keyvalue = filter.Split(new[] { ":=" }, StringSplitOptions.RemoveEmptyEntries);
							if (resource.Properties.FirstOrDefault(r => r.Name == keyvalue[0]) != null)
							{
								uriKeys.Add(keyvalue[0], keyvalue[0].ToLower() == "mandant" ? currentMandant.Id.ToString() : keyvalue[1]);
							}
						}
					}
				}

				try
				{
					// Foreach resource in dataSet
					for (int i = 0; i < data.Count; i++)
					{
						// Containers are handled one after another with the same URL keys.
						// UpdateSingleResource copies them, so keys added for one container do not
						// carry over to the next.
						var dataContainer = data[i];
						dataContainerSetResult.Add(UpdateSingleResource(currentMandant, dataSourceConfig, dataContainer, resource, uriKeys, propertyRequest, contract));
					}
				}
				catch (Exception ex)
				{
					// Logged here and rethrown; the outer catch logs again and builds the error
					// response.
					DevInternalLogger.LogError($"{nameof(Update)} failed: {ex}");
					throw;
				}
				
				// Property requests answer with the property's resource definition, the others
				// with the default resource kind.
				var response = propertyRequest ? CreateContainerSetResponse(dataContainerSetResult, resource, true) : CreateContainerSetResponse(dataContainerSetResult, true);
				// Status 200, with the reread containers as body.
				response.ResponseContext.StatusCode = HttpStatusCode.OK;
				return response;
			}
			catch (Exception ex)
			{
				DevInternalLogger.LogError(ex.ToString());
				return SDataResponse.CreateErrorResponse(ex);
			}
		}

		/// <summary>
		/// Updates one container and returns it as reread from the data source. It first completes
		/// the keys and uses a metadata-only select to find the base tables of the source's
		/// columns. It then runs one UPDATE per base table with writable fields, inside a single
		/// transaction. After the commit, it selects the row again and updates its child
		/// collections through UpdateChild.
		/// </summary>
		private DataContainer UpdateSingleResource(Mandant mandant, SimpleResourceDatasource dataSourceConfig, DataContainer data, ResourceDefinition resource, IDictionary<string, string> uriKeys, bool isPropertySDataUrlType, ContractDefinition contract)
		{
			DataContainer dataContainerResult;
			// True only between BeginTransaction and the commit or rollback, so the outer catch
			// rolls back only an open transaction.
			bool transactionOpen = false;
			try
			{
				GenericRowSet rowset = new GenericRowSet();
				GenericRowSetAdapter rowsetAdapter = new GenericRowSetAdapter(mandant.MainDevice);
				bool result = true;
				// Copy of the URL keys, so keys added for this container stay local.
				Dictionary<string, string> keys = new Dictionary<string, string>(uriKeys);

				// Handles unique-key properties not given in the URL. Mandant is filled from the
				// current Mandant; any other must come from the payload with a non-blank value,
				// else DataMissingPrimaryKeyException. Example: unique keys Mandant and Nr, no URL
				// keys, payload Nr 7 and Mandant 1 give {Mandant: 1, Nr: 7}.
				foreach (var missingKey in resource.Properties.Where(p => p.IsUniqueKey).Select(p => p.Name).ToList().Except(keys.Keys))
				{
					if (missingKey.ToLower() == "mandant")
					{
						keys.Add("Mandant", mandant.Id.ToString());
					}
					else
					{
						if (!data.ContainsField(missingKey))
						{
							throw new DataMissingPrimaryKeyException($"Mandatory unique field '{missingKey}' not found in payload!");
						}

						string unique = data.GetValue<object>(missingKey).ToString();
						if (string.IsNullOrWhiteSpace(unique))
						{
							throw new DataMissingPrimaryKeyException($"Mandatory unique field '{missingKey}' not found!");
						}
						keys.Add(missingKey, unique);
					}
				}

				// wherePart holds the keys as inline literals for the two selects against the data
				// source. keyUpdatePartValues holds @Key placeholders for the UPDATE, and
				// parameters carries their values.
				StringBuilder wherePart = new StringBuilder();
				List<ParameterFieldValueTypeItem> parameters = new List<ParameterFieldValueTypeItem>(); // parametrisiert
				StringBuilder keyUpdatePartValues = new StringBuilder();
				// Keys are joined with 'And '. Example: a string key Nr with value A'1 gives "Nr =
				// 'A''1' " inline, "Nr = @KeyNr " as placeholder, and parameter KeyNr = A'1. A
				// boolean key true gives -1, as a short parameter.
				foreach (KeyValuePair<string, string> key in keys)
				{
					if (wherePart.Length > 0) wherePart.Append("And ");
					if (keyUpdatePartValues.Length > 0) keyUpdatePartValues.Append("And ");

					object value = null;
					// The key property's type chooses both the inline form and the parameter type.
					if (resource.Properties[key.Key].Type == BasicType.BasicStringType)
					{
						value = string.Format("'{0}'", key.Value.Replace("'", "''"));
						parameters.Add(new ParameterFieldValueTypeItem { ParameterName = "Key" + key.Key, Value = key.Value, ValueType = typeof(string) }); // parametrisiert
					}

					else if (resource.Properties[key.Key].Type == BasicType.BasicBooleanType)
					{
						value = Convert.ToBoolean(key.Value) ? -1 : 0;
						parameters.Add(new ParameterFieldValueTypeItem { ParameterName = "Key" + key.Key, Value = value, ValueType = typeof(short) }); // parametrisiert
					}
					else
					{
						// Other types are quoted inline as well, while the parameter is typed with
						// the property's SystemType.
						value = string.Format("'{0}'", key.Value.Replace("'", "''"));
						parameters.Add(new ParameterFieldValueTypeItem { ParameterName = "Key" + key.Key, Value = key.Value, ValueType = ((BasicType)resource.Properties[key.Key].Type).SystemType }); // parametrisiert
					}
					wherePart.AppendFormat("{0} = {1} ", key.Key, value);
					keyUpdatePartValues.AppendFormat("{0} = @Key{1} ", key.Key, key.Key); // parametrisiert
				}

				// Top(0) returns no rows; the fill only supplies column metadata, including each
				// column's base table.
				string query = $"Select Top(0) * from ({dataSourceConfig.ResourceDataSourceQueryOrTable}) as Datasource Where {wherePart}";

				// The metadata fill runs before the transaction starts.
				rowsetAdapter.Fill(rowset, query);

				((GenericDevice)mandant.MainDevice).GenericConnection.BeginTransaction();
				transactionOpen = true;
				// Columns without a base table name are left out. The rest are grouped, so each
				// base table gets its own UPDATE within the one transaction.
				foreach (var tableGroup in rowset.Columns.Where(tablefilter => !String.IsNullOrWhiteSpace(tablefilter.BaseTableName)).GroupBy(col => col.BaseTableName))
				{
					switch (tableGroup.Key)
					{
						// For KHKProjekte, Aenderung is set to the current local time when the
						// payload contains it or when its value reads as null.
						case "KHKProjekte":
							if (data.ContainsField("Aenderung") || data["Aenderung"] == null)
							{
								data["Aenderung"] = DateTime.Now;
							}
							break;
						case "KHKMitarbeiter":
							// For KHKMitarbeiter, the payload is replaced by the controller's
							// validated container before fields are collected. A null result
							// throws, and the outer catch rolls back the open transaction.
							data = new MitarbeiterController(mandant).ValidateAdditionalFields(data, true);
							if (data == null)
							{
								throw new InvalidOperationException("Kein ValidierungsDataContainer aus Mitarbeiter Controller erhalten.");
							}

							break;
					}
					List<ColumnInfo> columns = tableGroup.ToList();

					var sqlScript = new StringBuilder();
					var setPart = new StringBuilder();

					// A payload field becomes a SET entry only when it is a column of this base
					// table (exact, case-sensitive name), writable by the resource, and not a
					// unique key. Keys stay in the WHERE.
					foreach (string fieldname in data.FieldNames)
					{
						ColumnInfo column = columns.FirstOrDefault(c => c.Name.Equals(fieldname));

						if (column != null && resource.Properties[fieldname].CanPut && !resource.Properties[fieldname].IsUniqueKey)
						{
							if (resource.Properties[fieldname].Type == BasicType.BasicStringType)
							{
								if (column.DataType == typeof(Guid))
								{
									// A Guid column read as a string is limited to 36 characters,
									// the length of a Guid in its default text form.
									column.MaxLength = Guid.NewGuid().ToString().Length;
								}

								// A value that is too long throws before this table's UPDATE runs;
								// the outer catch rolls back the whole transaction.
								if (data[fieldname] != null && data[fieldname].ToString().Length > column.MaxLength)
								{
									throw new Exception(string.Format("The content of '{0}' is too long. Maxlength={1}", fieldname, column.MaxLength));
								}
								parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname], ValueType = typeof(string) }); // parametrisiert
							}
							else if (resource.Properties[fieldname].Type == BasicType.BasicDateTimeType)
							{
								parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname], ValueType = typeof(DateTime) }); // parametrisiert
							}
							else if (resource.Properties[fieldname].Type == BasicType.BasicBooleanType)
							{
								if (data[fieldname] != null)
								{
									// Booleans are stored as -1 or 0 in a short parameter; a null
									// value is passed on as null.
									parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = (Convert.ToBoolean(data[fieldname]) ? -1 : 0), ValueType = typeof(short) }); // parametrisiert
								}
								else
								{
									parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname], ValueType = typeof(short) }); // parametrisiert
								}
							}
							else if (column.DataType == typeof(byte) && resource.Properties[fieldname].Type == BasicType.BasicInt32Type)
							{
								// Byte columns behind Int32 properties are typed by the column, as
								// in the general case below.
								parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname], ValueType = column.DataType }); // parametrisiert
							}
							else
							{
								parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname], ValueType = column.DataType }); // parametrisiert
							}

							// Builds 'A = @A , B = @B ' from the column names. The parameters list
							// keeps growing across base tables, so a later UPDATE also receives
							// the parameters added for earlier ones.
							if (setPart.Length > 0) setPart.Append(", ");
							setPart.AppendFormat("{0} = @{1} ", column.Name, column.Name); // parametrisiert
						}
					}

					// A base table without writable payload fields gets no statement.
					if (setPart.Length == 0)
					{
						continue;
					}

					// The change tracking context is the UTF-8 bytes of a fixed tag, written as
					// hex. SQL Server change tracking records these changes with that context.
					sqlScript.AppendFormat("WITH CHANGE_TRACKING_CONTEXT(0x{0})", BitConverter.ToString(Encoding.UTF8.GetBytes("VelbeRo_sdata")).Replace("-", ""));
					sqlScript.AppendLine();
					sqlScript.AppendFormat("UPDATE {0} set {1} ", tableGroup.Key, setPart);
					// The WHERE uses only @Key placeholders, so the key values are bound as
					// parameters.
					sqlScript.AppendFormat("Where {0} ;", keyUpdatePartValues);

					try
					{
						var cmdUpdate = ((GenericDevice)mandant.MainDevice).GenericConnection.CreateSqlStringCommand();
						cmdUpdate.Behaviour = GenericCommandBehaviour.VersionLess;
						cmdUpdate.UseEnhancedTimeout = true;
						cmdUpdate.CommandText = sqlScript.ToString();
						// Binds the key parameters and every SET parameter collected so far.
						cmdUpdate.AppendInParameterWithParameterValues(parameters);
						var result1 = cmdUpdate.ExecuteNonQuery();
						// Logs the affected row count and the statement as executed.
						DevInternalLogger.LogVerbose(()=>$"{nameof(UpdateSingleResource)}: record delete result: {result1}. Executed Query: {cmdUpdate.DynamicSql}");
					}
					catch (Exception ex)
					{
						((GenericDevice)mandant.MainDevice).GenericConnection.RollbackTransaction();
						// After its own rollback, the flag is cleared so the outer catch does not
						// roll back again; then the exception goes up.
						transactionOpen = false;
						DevInternalLogger.LogError($"{nameof(UpdateSingleResource)}: {ex}");
						result = false;
						throw;
					}
				}

				((GenericDevice)mandant.MainDevice).GenericConnection.CommitTransaction();
				// All base tables of this container are committed together.
				transactionOpen = false;

				// Rereads the updated row through the data source with the inline key literals, so
				// the response shows values as the source presents them.
				string sqlStringDevCloud = $"Select * from ({dataSourceConfig.ResourceDataSourceQueryOrTable}) as Datasource Where {wherePart};";
				GenericRowSet sqlResult = new GenericRowSet();
				if (result)
				{
					rowsetAdapter.Fill(sqlResult, sqlStringDevCloud);
					dataContainerResult = sqlResult.ToDataContainer(resource);
				}
				else
				{
					dataContainerResult = new DataContainer();
				}

				// Children are written only for non-property requests, after the parent's commit
				// and in transactions of their own.
				if (!isPropertySDataUrlType && result)
				{
					var childResources = resource.Properties.Where(p => p.Type.Name.Contains("--list")).ToArray();

					// Only child collections whose property allows PUT are written.
					foreach (var childResource in childResources.Where(o => o.CanPut))
					{
						var parentToChildFields = dataSourceConfig.ChildResourcesParentToChildFields[childResource.Name];
						Func<string, string> p2cKeySelector = parentKey => parentKey;
						// Parent key values come from the reread row, not from the payload.
						// Example: parent fields [Nr] and a reread Nr of 5 give {Nr: "5"}.
						Dictionary<string, string> parentToChildKeyValues = parentToChildFields.ToDictionary(p2cKeySelector, parentKey => dataContainerResult.GetValue<object>(parentKey).ToString());
						var childResourceName = childResource.Name.Replace("--list", "");
						// The payload's child set uses the property name without '--list'; a child
						// set absent from the payload is left alone.
						var dataChildSet = data.GetChild<DataContainerSet>(childResourceName);
						if (dataChildSet != null)
						{
							dataContainerResult.FillChildIfNotExists(childResourceName, UpdateChild(childResourceName, parentToChildKeyValues, contract.ResourceDefinitions, dataChildSet));
						}
					}
				}
			}
			catch (Exception)
			{
				// Only an open transaction is rolled back; the exception then goes on to Update.
				if (transactionOpen)
				{
					((GenericDevice)mandant.MainDevice).GenericConnection.RollbackTransaction();
				}
				throw;
			}
			return dataContainerResult;
		}

		/// <summary>
		/// Updates each container of a child set and returns the reread rows. The dictionary of
		/// parent key values is shared by all rows and changed in place. Child unique keys that the
		/// parent does not supply are filled per row from that row's payload, overwriting the
		/// previous row's value.
		/// </summary>
		private DataContainerSet UpdateChild(string childResourceName, Dictionary<string, string> parentToChildKeyValues, ResourceDefinitionCollection resourceDefinitions, DataContainerSet dataChildSet)
		{
			bool result = true;
			var currentMandant = Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant;
			GenericRowSet rowset = new GenericRowSet();
			GenericRowSetAdapter rowsetAdapter = new GenericRowSetAdapter(currentMandant.MainDevice);
			var resultDcs = new DataContainerSet();

			var resource = resourceDefinitions.TryGetByPluralName(childResourceName);

			var dataSourceConfig = SingletonBase<GenericCustomResourceFactory>.Instance.ResourceDataSource(childResourceName, this.GetType().Assembly.GetName().Name);
			if (dataSourceConfig == null)
			{
				throw new Exception("No datasource definition found!");
			}

			if (string.IsNullOrEmpty(dataSourceConfig.ResourceDataSourceQueryOrTable))
			{
				throw new Exception("Datasource definition is empty!");
			}

			// Child unique keys not covered by the parent's fields, computed once for all rows.
			List<string> missingKeys = resource.Properties.Where(p => p.IsUniqueKey).Select(p => p.Name).ToList().Except(parentToChildKeyValues.Keys).ToList();

			for (int i = 0; i < dataChildSet.Count; i++)
			{
				// Iterates a copy, because removing Mandant from missingKeys inside the loop would
				// otherwise change the list being enumerated.
				List<string> keysToProcess = missingKeys.ToList();
				var data = dataChildSet.TryGetItem(i);
				if (keysToProcess.Any())
				{
					foreach (var missingKey in keysToProcess) // gemerkte Missing Keys innerhalb des Datensatzes von data ergänzen
					{
						if (missingKey.ToLower() == "mandant")
						{
							// Mandant is added once and then dropped from missingKeys, so the next
							// row does not Add it again and throw on the duplicate key.
							parentToChildKeyValues.Add("Mandant", currentMandant.Id.ToString());
							missingKeys.Remove(missingKey);
						}
						else
						{
							if (!data.ContainsField(missingKey))
							{
								throw new DataMissingPrimaryKeyException($"Childrenpayload: Mandatory unique field '{missingKey}' not found in payload!");
							}

							string unique = data.GetValue<object>(missingKey).ToString();
							if (string.IsNullOrWhiteSpace(unique))
							{
								throw new DataMissingPrimaryKeyException($"Mandatory unique field '{missingKey}' not found!");
							}
							// Example: parent values {Projekt: 7} and child key Pos. Row one sets
							// Pos to 1 and row two replaces it with 2, so each UPDATE targets its
							// own row.
							if (parentToChildKeyValues.ContainsKey(missingKey))
							{
								parentToChildKeyValues[missingKey] = unique;
							}
							else
							{
								parentToChildKeyValues.Add(missingKey, unique);
							}
						}
					}
				}

				// Each child row runs in its own transaction.
				bool transactionOpen = false;
				try
				{
					StringBuilder wherePart = new StringBuilder();
					List<ParameterFieldValueTypeItem> parameters = new List<ParameterFieldValueTypeItem>(); // parametrisiert
					StringBuilder keyUpdatePartValues = new StringBuilder();
					// Builds the inline and placeholder forms from every entry, so parent fields,
					// Mandant and the row's own keys all restrict the UPDATE.
					foreach (KeyValuePair<string, string> key in parentToChildKeyValues)
					{
						if (wherePart.Length > 0) wherePart.Append("And ");
						if (keyUpdatePartValues.Length > 0) keyUpdatePartValues.Append("And ");

						object value = null;
						if (resource.Properties[key.Key].Type == BasicType.BasicStringType)
						{
							value = string.Format("'{0}'", key.Value.Replace("'", "''"));
							parameters.Add(new ParameterFieldValueTypeItem { ParameterName = "Key" + key.Key, Value = key.Value, ValueType = typeof(string) }); // parametrisiert
						}

						else if (resource.Properties[key.Key].Type == BasicType.BasicBooleanType)
						{
							value = Convert.ToBoolean(key.Value) ? -1 : 0;
							parameters.Add(new ParameterFieldValueTypeItem { ParameterName = "Key" + key.Key, Value = value, ValueType = typeof(short) }); // parametrisiert
						}
						else
						{
							value = string.Format("'{0}'", key.Value.Replace("'", "''"));
							parameters.Add(new ParameterFieldValueTypeItem { ParameterName = "Key" + key.Key, Value = key.Value, ValueType = ((BasicType)resource.Properties[key.Key].Type).SystemType }); // parametrisiert
						}
						wherePart.AppendFormat("{0} = {1} ", key.Key, value);
						keyUpdatePartValues.AppendFormat("{0} = @Key{1} ", key.Key, key.Key); // parametrisiert
					}

					// Metadata-only select as for the parent, repeated for each row.
					string query = $"Select Top(0) * from ({dataSourceConfig.ResourceDataSourceQueryOrTable}) as Datasource Where {wherePart}";
                    
					rowsetAdapter.Fill(rowset, query);

					((GenericDevice)currentMandant.MainDevice).GenericConnection.BeginTransaction();
					transactionOpen = true;

					// One UPDATE per base table of the child source, with the same table special
					// cases as UpdateSingleResource.
					foreach (var tableGroup in rowset.Columns.Where(tablefilter => !String.IsNullOrWhiteSpace(tablefilter.BaseTableName)).GroupBy(col=>col.BaseTableName))
					{
						switch (tableGroup.Key)
						{
							case "KHKProjekte":
								if (data.ContainsField("Aenderung") || data["Aenderung"]==null)
								{
									data["Aenderung"] = DateTime.Now;
								}
								break;
							case "KHKMitarbeiter":
								data = new MitarbeiterController(currentMandant).ValidateAdditionalFields(data, true);
								if (data == null)
								{
									throw new InvalidOperationException("Kein ValidierungsDataContainer aus Mitarbeiter Controller erhalten.");
								}

								break;
						}
						List<ColumnInfo> columns = tableGroup.ToList();

						var sqlScript = new StringBuilder();
						var setPart = new StringBuilder();

						foreach (string fieldname in data.FieldNames)
						{
							ColumnInfo column = columns.FirstOrDefault(c => c.Name.Equals(fieldname));

							// Only writable, non-key child fields that match this table's columns
							// by exact name are set.
							if (column != null && resource.Properties[fieldname].CanPut && !resource.Properties[fieldname].IsUniqueKey)
							{
								if (resource.Properties[fieldname].Type == BasicType.BasicStringType)
								{
									if (column.DataType == typeof(Guid))
									{
										column.MaxLength = Guid.NewGuid().ToString().Length;
									}

									if (data[fieldname] != null && data[fieldname].ToString().Length > column.MaxLength)
									{
										throw new Exception(string.Format("The content of '{0}' is too long. Maxlength={1}", fieldname, column.MaxLength));
									}
									parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname], ValueType = typeof(string) }); // parametrisiert
								}
								else if (resource.Properties[fieldname].Type == BasicType.BasicDateTimeType)
								{
									parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname], ValueType = typeof(DateTime) }); // parametrisiert
								}
								else if (resource.Properties[fieldname].Type == BasicType.BasicBooleanType)
								{
									if (data[fieldname] != null)
									{
										parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = (Convert.ToBoolean(data[fieldname]) ? -1 : 0), ValueType = typeof(short) }); // parametrisiert
									}
									else
									{
										parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname], ValueType = typeof(short) }); // parametrisiert
									}
								}
								else if (column.DataType == typeof(byte) && resource.Properties[fieldname].Type == BasicType.BasicInt32Type)
								{
									parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname], ValueType = column.DataType }); // parametrisiert
								}
								else
								{
									parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname,Value = data[fieldname], ValueType = column.DataType }); // parametrisiert
								}

								if (setPart.Length > 0) setPart.Append(", ");
								setPart.AppendFormat("{0} = @{1} ", column.Name, column.Name); // parametrisiert
							}
						}
                        
						if (setPart.Length == 0)
						{
							continue;
						}

						// Same change tracking context as the parent update.
						sqlScript.AppendFormat("WITH CHANGE_TRACKING_CONTEXT(0x{0})", BitConverter.ToString(Encoding.UTF8.GetBytes("VelbeRo_sdata")).Replace("-", ""));
						sqlScript.AppendLine();
						sqlScript.AppendFormat("UPDATE {0} set {1} ", tableGroup.Key, setPart);
						sqlScript.AppendFormat("Where {0} ;", keyUpdatePartValues);

						try
						{
							var cmdUpdate = ((GenericDevice)currentMandant.MainDevice).GenericConnection.CreateSqlStringCommand();
							cmdUpdate.Behaviour = GenericCommandBehaviour.VersionLess;
							cmdUpdate.UseEnhancedTimeout = true;
							cmdUpdate.CommandText = sqlScript.ToString();
							cmdUpdate.AppendInParameterWithParameterValues(parameters);
							var result1 = cmdUpdate.ExecuteNonQuery();
							DevInternalLogger.LogVerbose(()=>$"{nameof(UpdateChild)}: record delete result: {result1}. Executed Query: {cmdUpdate.DynamicSql}");
						}
						catch (Exception ex)
						{
							((GenericDevice)Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant.MainDevice).GenericConnection.RollbackTransaction();
							// Cleared after the rollback so the catch below does not roll back a
							// second time.
							transactionOpen = false;
							DevInternalLogger.LogError($"{nameof(UpdateChild)} failed: {ex}");
							result = false;
							throw;
						}
					}

					((GenericDevice)currentMandant.MainDevice).GenericConnection.CommitTransaction();
					// Committed per child row, so rows before a failing one stay written.
					transactionOpen = false;

					// Rereads the child row with the inline key literals.
					string sqlStringDevCloud = $"Select * from ({dataSourceConfig.ResourceDataSourceQueryOrTable}) as Datasource Where {wherePart}";
					GenericRowSet sqlResult = new GenericRowSet();
					if (result)
					{
						rowsetAdapter.Fill(sqlResult, sqlStringDevCloud);

						resultDcs.Add(sqlResult.ToDataContainer(resource));
					}
				}
				catch (Exception)
				{
					// Rolls back only the current row's open transaction, then rethrows to
					// UpdateSingleResource.
					if (transactionOpen)
					{
						((GenericDevice)currentMandant.MainDevice).GenericConnection.RollbackTransaction();
					}
					throw;
				}
			}

			return resultDcs;
		}

		/// <summary>
		/// Handles POST for a property, a resource, a collection or a $batch. CreateSingleResource
		/// inserts each payload container and answers with the row reread after the insert.
		/// Containers commit independently.
		/// </summary>
		protected override SDataResponse Create(SDataRequest request)
		{
            var currentMandant = Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant;
            try
			{
                // Same schema invalidation short-cut as in Update.
                if (StringHelper.EqualsIgnCase(ResourceKindDefinition.Name, "InvalidateSchema"))
				{
					return SDataHelpers.CreateSchemaInvalidateResponse();
				}

				SDataUri uri = request.RequestContext.ParsedUri;
				if (!(uri.UrlType == SDataUrlType.Property || uri.UrlType == SDataUrlType.Resource || uri.UrlType == SDataUrlType.ResourceCollection || uri.UrlType == SDataUrlType.Batch))
				{
					return new SDataErrorResponse(new Exception("Wrong SData url type. Currently only supporting: property, resource, resourcecollection, batch($batch) "));
				}

				bool propertyRequest = uri.UrlType == SDataUrlType.Property;
				string propertyName = propertyRequest ? Request.RequestContext.ParsedUri.PropertySegments[0].Text : string.Empty;
				ResourceDefinition resource = propertyRequest ? ContractDefinition.ResourceDefinitions.TryGetByPluralName(propertyName) : ResourceKindDefinition;
				// The resource's CanPost decides whether the request may proceed.
				if (!resource.CanPost)
				{
					return propertyRequest ? new SDataErrorResponse(new Exception("Property is not createable!")) : new SDataErrorResponse(new Exception("Resource is not createable!"));
				}

				DataContainerSet dataSet;
				if (!(uri.UrlType == SDataUrlType.Batch))
				{
					dataSet = new DataContainerSet();
					// Single payloads become a one-element set; batches arrive as a set.
					dataSet.Add(propertyRequest ? request.GetContentAsDataContainerProperty(GetSettings()) : request.GetContentAsDataContainer<DataContainer>(GetSettings()));
				}
				else
				{
					dataSet = request.GetContentAsDataContainerSetBatch(GetSettings());
				}
				DataContainerSet data = dataSet;

                var dataSourceConfig = SingletonBase<GenericCustomResourceFactory>.Instance.ResourceDataSource(resource.PluralName, this.GetType().Assembly.GetName().Name);
                                            if (dataSourceConfig == null)
                                            {
                                            	return new SDataErrorResponse(new Exception("No datasource definition found!"));
                                            }
                                            
                                            if (string.IsNullOrEmpty(dataSourceConfig.ResourceDataSourceQueryOrTable))
                                            {
                                            	return new SDataErrorResponse(new Exception("Datasource definition is empty!"));
                                            }
                                          
                                            DataContainerSet dataContainerSetResult = new DataContainerSet();
                                            Dictionary<string, string> keys = new Dictionary<string, string>();
                                            // Key values from the selector are gathered only for
                                            // property requests. Unlike Update and Delete, the
                                            // Mandant value is not replaced here; the INSERT
                                            // building takes care of Mandant.
                                            if (propertyRequest)
                                            {
                                            	foreach (string filter in request.RequestContext.ParsedUri.ResourceSelector.TrimStart(Convert.ToChar("'")).TrimEnd(Convert.ToChar("'")).Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries))
                                            	{
                                            		if (!string.IsNullOrEmpty(filter))
                                            		{
                                            			var keyvalue = filter.Split(new[] { ":=" }, StringSplitOptions.RemoveEmptyEntries);
                                            			if (resource.Properties.FirstOrDefault(r => r.Name == keyvalue[0]) != null)
                                            			{
                                            				// A repeated key name throws on Add and ends in an
                                            				// error response.
                                            				keys.Add(keyvalue[0], keyvalue[1]);
                                            			}
                                            		}
                                            	}
                                            }

                                            try
				{
					// Foreach resource in dataSet
					for (int i = 0; i < data.Count; i++)
					{
						var dataContainer = data[i];
                        // The same keys dictionary is passed for every container, and
                        // CreateSingleResource removes the URL keys it has used from it.
                        dataContainerSetResult.Add(CreateSingleResource(currentMandant, dataSourceConfig, dataContainer, resource, keys, propertyRequest));
					}
				}
				catch (Exception)
				{
					// Rethrown unchanged, so the outer catch logs it and answers with an error
					// response.
					throw;
				}
                                              
                                              var response = propertyRequest ? CreateContainerSetResponse(dataContainerSetResult, resource, true) : CreateContainerSetResponse(dataContainerSetResult, true);
                                              // Status 201 for the created rows.
                                              response.ResponseContext.StatusCode = HttpStatusCode.Created;
                                              return response;
			}
			catch (Exception ex)
			{
				DevInternalLogger.LogError(ex.ToString());
				return SDataResponse.CreateErrorResponse(ex);
			}
		}

		private DataContainer CreateSingleResource(Mandant mandant, SimpleResourceDatasource dataSourceConfig, DataContainer data, ResourceDefinition resource, Dictionary<string, string> keys, bool isPropertySDataUrlType)
		{
            DataContainer dataContainerResult;
			try
			{
				bool result = true;
				GenericRowSet rowset = new GenericRowSet();
				GenericRowSetAdapter rowsetAdapter = new GenericRowSetAdapter(mandant.MainDevice);
				List<ParameterFieldValueTypeItem> parameters = new List<ParameterFieldValueTypeItem>(); // parametrisiert
				// Identity value from the last INSERT that selected SCOPE_IDENTITY; 0 when there
				// was none.
				int newId = 0;
				// Set from a controller's identity flag, which may also clear it, or by the first
				// auto-increment column found in the payload. It carries over between base tables,
				// so a later table's INSERT also reads SCOPE_IDENTITY unless a controller clears
				// the flag.
				bool autoIdentIsSet = false;

				// Erstmal nur die Meta Spaltendaten holen.
				StringBuilder whereClauseUniqueKeysToRetrieveNewDataset = new StringBuilder();
				// Where 1=0 returns no rows; only the column metadata is used.
				string query = $"Select Top(0) * from ({dataSourceConfig.ResourceDataSourceQueryOrTable}) as Datasource Where 1=0";

				rowsetAdapter.Fill(rowset, query);


				foreach (var tableGroup in rowset.Columns.Where(tablefilter => !String.IsNullOrWhiteSpace(tablefilter.BaseTableName)).GroupBy(col => col.BaseTableName))
				{
					// Refers to the same StringBuilder as the outer clause, so conditions from all
					// base tables accumulate in the one WHERE used by the final select.
					StringBuilder queryWherePart = whereClauseUniqueKeysToRetrieveNewDataset;
					StringBuilder queryFieldPart = new StringBuilder();
					StringBuilder queryFieldPartValues = new StringBuilder();
					ITableInfo tableinfo = null;
					ITableInfo tableinfoSdataCache = null;
					// paras binds this table's INSERT; the outer parameters list binds only the
					// final select.
					List<ParameterFieldValueTypeItem> paras = new List<ParameterFieldValueTypeItem>();
					// Primary-key columns from the cached table info; a payload field found in
					// this list also becomes a condition of the final select.
					List<ColumnInfo> uniqueKeysStr = new List<ColumnInfo>();
					List<ColumnInfo> autoCols = new List<ColumnInfo>();
					// When a controller built the parts, the generic field loop and the closing
					// parentheses are skipped, so the controller supplies complete column and
					// value lists.
					bool builtByController = false;
					switch (tableGroup.Key)
					{
						case "KHKKontokorrent":
							{
								var controller = new KontokorrentController(mandant);
								// The controller returns the WHERE text, column list, value list,
								// identity flag and parameters for this table; all are taken over
								// as they are.
								var r = controller.BuildQuery(data, resource, keys);
								if (r == null)
								{
									throw new InvalidOperationException("Kein Result aus Kostenstellen/-träger Controller erhalten.");
								}

								queryWherePart.Append(r.QueryWhere);
								queryFieldPart.Append(r.FieldPart);
								queryFieldPartValues.Append(r.FieldPartValues);
								autoIdentIsSet = r.IsOwningIdentityColumn;
								// The controller's parameter list replaces paras for the INSERT.
								paras = r.ParameterValues;
								builtByController = true;
								break;
							}
						case "KHKKostenstellen":
							{
								var controller = new KostenstellentraegerController(mandant);
								var r = controller.BuildQuery(data, resource, keys);
								if (r == null)
								{
									throw new InvalidOperationException("Kein Result aus Kostenstellen/-träger Controller erhalten.");
								}

								queryWherePart.Append(r.QueryWhere);
								queryFieldPart.Append(r.FieldPart);
								queryFieldPartValues.Append(r.FieldPartValues);
								autoIdentIsSet = r.IsOwningIdentityColumn;
								paras = r.ParameterValues;
								builtByController = true;
								break;
							}

						case "KHKProjekte":
							{
								var controller = new ProjekteController(mandant);
								var r = controller.BuildQuery(data, resource, keys);
								if (r == null)
								{
									throw new InvalidOperationException("Kein Result aus Projekt Controller erhalten.");
								}

								queryWherePart.Append(r.QueryWhere);
								queryFieldPart.Append(r.FieldPart);
								queryFieldPartValues.Append(r.FieldPartValues);
								autoIdentIsSet = r.IsOwningIdentityColumn;
								paras = r.ParameterValues;
								builtByController = true;
								break;
							}
						case "KHKMitarbeiter":
							{
								var controller = new MitarbeiterController(mandant);
								var r = controller.BuildQuery(data, resource, keys);
								if (r == null)
								{
									throw new InvalidOperationException("Kein Result aus Mitarbeiter Controller erhalten.");
								}

								queryWherePart.Append(r.QueryWhere);
								queryFieldPart.Append(r.FieldPart);
								queryFieldPartValues.Append(r.FieldPartValues);
								autoIdentIsSet = r.IsOwningIdentityColumn;
								paras = r.ParameterValues;
								builtByController = true;
								break;
							}
                        default:
                            try
                            {
								// Both table infos are needed. A KeyNotFoundException from either
								// lookup leaves them null and selects the fallback below; any
								// other exception propagates.
								tableinfoSdataCache = MainEntityTableInfo.Instance.GetTableInfo(tableGroup.Key);
                                tableinfo = ((GenericDevice)Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant.MainDevice).SchemaInfoProvider.GetTableInfo(tableGroup.Key);
                            }
                            catch (KeyNotFoundException)
                            {
                            }

                            // Fallback when either table info is missing. Here only primary-key
                            // columns without auto-increment, taken from the select's metadata, go
                            // into the INSERT; the payload loop below can add more.
                            if (tableinfo == null  || tableinfoSdataCache== null)
                            {
                                autoCols = tableGroup.ToList();

                                foreach (ColumnInfo column in autoCols.ToList())
                                {
                                    if (column.IsPrimaryKey && !column.IsAutoIncrement)
                                    {
                                        // Opens each list on first use. Example: Mandant then Nr
                                        // give '(Mandant, Nr' and ' Values(@Mandant, @Nr', which
                                        // are closed after the payload loop.
                                        queryFieldPart.Append(queryFieldPart.Length == 0 ? "(" : ", ");
                                        queryFieldPartValues.Append(queryFieldPartValues.Length == 0 ? " Values(" : ", ");

                                        if (queryWherePart.Length > 0)
                                        {
                                            queryWherePart.Append("and ");
                                        }

                                        // The Mandant key takes the current Mandant's Id, in the
                                        // INSERT, in the final WHERE and in both parameter lists.
                                        if (column.Name.ToLower().Equals("mandant"))
                                        {
                                            parameters.Add(new ParameterFieldValueTypeItem { ParameterName = column.Name, Value = mandant.Id, ValueType = ((BasicType)resource.Properties[column.Name].Type).SystemType }); // parametrisiert
                                            queryFieldPart.AppendFormat("{0}", column.Name);
                                            queryFieldPartValues.AppendFormat("@{0}", column.Name); // parametrisiert
                                            queryWherePart.AppendFormat("{0}=@{0} ", "Mandant"); // parametrisiert
                                            paras.Add(new ParameterFieldValueTypeItem { ParameterName = column.Name, Value = mandant.Id, ValueType = ((BasicType)resource.Properties[column.Name].Type).SystemType }); // parametrisiert
                                        }
                                        else
                                        {
                                            object fieldValueObject = null;
                                            // For property requests, a URL key supplies the value.
                                            if (isPropertySDataUrlType && keys.ContainsKey(column.Name))
                                            {
                                                string value;
                                                if (!keys.TryGetValue(column.Name, out value))
                                                {
                                                    throw new Exception("Getting property key value failed.");
                                                }
                                                fieldValueObject = value;
                                            }
                                            else if (column.IsUserTableColumnTanDependent(resource, this.GetType().Assembly.GetName().Name, SingletonBase<GenericCustomResourceFactory>.Instance.IsUserTableColumnTanDependent))
                                            {
                                                // A column that the factory's check marks as
                                                // Tan-dependent gets a fresh Tan as text. It comes
                                                // from the main device when the configuration marks
                                                // it Mandant-independent, and otherwise from the
                                                // Mandant, for this base table.
                                                int olTan = dataSourceConfig.IsMandantInDependentTan ? mandant.MainDevice.GetTan(tableGroup.Key) : mandant.GetTan(tableGroup.Key);
                                                fieldValueObject = olTan.ToString();
                                            }
                                            else
                                            {
                                                // Any other key column takes its payload value.
                                                fieldValueObject = data[column.Name];
                                            }

                                            parameters.Add(new ParameterFieldValueTypeItem { ParameterName = column.Name, Value = fieldValueObject, ValueType = ((BasicType)resource.Properties[column.Name].Type).SystemType }); // parametrisiert
                                            queryFieldPart.AppendFormat("{0}", column.Name);
                                            queryFieldPartValues.AppendFormat("@{0}", column.Name); // parametrisiert
                                            queryWherePart.AppendFormat("{0}=@{0} ", column.Name); // parametrisiert
                                            paras.Add(new ParameterFieldValueTypeItem { ParameterName = column.Name, Value = fieldValueObject, ValueType = ((BasicType)resource.Properties[column.Name].Type).SystemType }); // parametrisiert
                                        }

                                    }
                                }
                            }
                            else
                            {
                                // With both table infos present, the payload loop may use every
                                // column of the database table, and the cached primary keys decide
                                // which fields join the final WHERE.
                                autoCols = tableinfo.Columns.ToList();
                                uniqueKeysStr.AddRange(tableinfoSdataCache.PrimaryKeyColumns.ToList());

                                // The Mandant value is written into the value list as an inline
                                // number, while the final WHERE binds @Mandant from the parameters
                                // list. Mandant is taken out of the key list, so the payload loop
                                // adds no second condition for it.
                                if (tableinfoSdataCache.SupportsMandantColumn)
                                {
                                    string fieldname = "Mandant";
                                    if (queryFieldPart.Length == 0) queryFieldPart.Append("(");
                                    queryFieldPart.Append(fieldname);
                                    if (queryFieldPartValues.Length == 0) queryFieldPartValues.Append(" Values(");
                                    queryFieldPartValues.AppendFormat(" {0}", mandant.Id);
                                    queryWherePart.AppendFormat("{0}=@{0} ", "Mandant");
                                    parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = mandant.Id, ValueType = ((BasicType)resource.Properties[fieldname].Type).SystemType }); // parametrisiert
                                    ColumnInfo ci = uniqueKeysStr.FirstOrDefault(c => c.Name.ToLower() == "mandant");
                                    if (ci != null)
                                    {
                                        uniqueKeysStr.Remove(ci);
                                    }
                                }

                                // A Tan column gets a new Tan inline, quoted when the column holds
                                // text. Example: Tan 42 gives '42' for a string column and 42
                                // otherwise. The final WHERE binds it under @ plus the column
                                // name.
                                if (tableinfoSdataCache.SupportsTanColumn && tableinfoSdataCache.TanColumn != null)
                                {
                                    queryFieldPart.Append(queryFieldPart.Length == 0 ? "(" : ", ");
                                    queryFieldPartValues.Append(queryFieldPartValues.Length == 0 ? " Values(" : ", ");
                                    queryFieldPart.AppendFormat("{0}", tableinfoSdataCache.TanColumn.Name);
                                    int olTan = dataSourceConfig.IsMandantInDependentTan ? mandant.MainDevice.GetTan(tableinfoSdataCache.Name) : mandant.GetTan(tableinfoSdataCache.Name);
                                    var fieldValueObject = tableinfoSdataCache.TanColumn.DataType == typeof(string) ? $"'{olTan}'" : olTan.ToString();
                                    queryFieldPartValues.AppendFormat("{0}", fieldValueObject);
                                    if (queryWherePart.Length > 0)
                                    {
                                        queryWherePart.Append("and ");
                                    }
                                    queryWherePart.AppendFormat("{0}=@{0} ", tableinfoSdataCache.TanColumn.Name);
                                    parameters.Add(new ParameterFieldValueTypeItem { ParameterName = tableinfoSdataCache.TanColumn.Name, Value = olTan, ValueType = ((BasicType)resource.Properties[tableinfoSdataCache.TanColumn.Name].Type).SystemType }); // parametrisiert
                                    // Removed from the key list, so the payload loop adds no
                                    // second condition for it.
                                    uniqueKeysStr.Remove(tableinfoSdataCache.TanColumn);
                                }
                            }

                            break;
					}

					if (!builtByController)
					{
						// Walks the payload fields that are columns of this table, matched by
						// exact name.
						foreach (string fieldname in data.FieldNames)
						{
							ColumnInfo column = autoCols.FirstOrDefault(c => c.Name.Equals(fieldname));
							if (column != null)
							{

								// The first auto-increment column present in the payload adds
								// 'Column=@NewAutoID' to the final WHERE and turns on
								// SCOPE_IDENTITY. The column's own value is never inserted.
								if (column.IsAutoIncrement && !autoIdentIsSet)
								{
									autoIdentIsSet = true;
									if (queryWherePart.Length > 0)
									{
										queryWherePart.Append("and ");
									}
									queryWherePart.AppendFormat("{0}=@{1} ", column.Name, "NewAutoID");
								}

								// Only fields the resource allows on POST are inserted. Unique
								// keys are skipped for property requests, whose key values come
								// from the URL.
								if (resource.Properties[fieldname].CanPost && !(resource.Properties[fieldname].IsUniqueKey && isPropertySDataUrlType))
								{
									// For other requests, a unique-key field is skipped when the
									// parameters list already holds a value of that name, such as
									// Mandant, so it is not inserted twice.
									if (isPropertySDataUrlType || !resource.Properties[fieldname].IsUniqueKey || !parameters.Any(p => p.ParameterName == fieldname))
									{
										if (!column.IsAutoIncrement)
										{
											bool isTheUriKey = false;
											// Marks a field that is also given as a URL key; for
											// property requests, the URL value wins over the
											// payload.
											if (keys.ContainsKey(fieldname))
											{
												isTheUriKey = true;
											}


											string value;
											if (resource.Properties[fieldname].Type == BasicType.BasicStringType)
											{
												if (column.DataType == typeof(Guid))
												{
													// Guid columns read as strings are limited to 36
													// characters.
													column.MaxLength = Guid.NewGuid().ToString().Length;
												}

												// URL value for a property request; its length is
												// checked before binding.
												if (isPropertySDataUrlType && isTheUriKey && keys.TryGetValue(fieldname, out value))
												{
													if (value.Length > column.MaxLength)
													{
														throw new Exception(string.Format("The content of '{0}' is too long. Maxlength={1}", fieldname, column.MaxLength));
													}
													paras.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = value, ValueType = typeof(string) }); // parametrisiert
													// A primary-key field also becomes a condition of
													// the final select, bound from the parameters list.
													if (uniqueKeysStr.Any(c => c.Name == fieldname))
													{
														if (queryWherePart.Length > 0)
														{
															queryWherePart.Append("and ");
														}
														queryWherePart.AppendFormat("{0}=@{0} ", fieldname);
														parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = value, ValueType = typeof(string) }); // parametrisiert
													}
												}
												else
												{
													// Payload value: a string that is too long throws
													// before anything is inserted for this table.
													if (data[fieldname] != null && data[fieldname].ToString().Length > column.MaxLength)
													{
														throw new Exception(string.Format("The content of '{0}' is too long. Maxlength={1}", fieldname, column.MaxLength));
													}

													paras.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname], ValueType = typeof(string) }); // parametrisiert
													if (uniqueKeysStr.Any(c => c.Name == fieldname))
													{
														if (queryWherePart.Length > 0)
														{
															queryWherePart.Append("and ");
														}
														queryWherePart.AppendFormat("{0}=@{0} ", fieldname);
														parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname], ValueType = typeof(string) }); // parametrisiert
													}
												}
											}
											else if (resource.Properties[fieldname].Type == BasicType.BasicDateTimeType)
											{
												// DateTime values are bound as typed parameters,
												// from the URL key or from the payload.
												if (isPropertySDataUrlType && isTheUriKey && keys.TryGetValue(fieldname, out value))
												{
													paras.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = value, ValueType = typeof(DateTime) }); // parametrisiert
													if (uniqueKeysStr.Any(c => c.Name == fieldname))
													{
														if (queryWherePart.Length > 0)
														{
															queryWherePart.Append("and ");
														}
														queryWherePart.AppendFormat("{0}=@{0} ", fieldname);
														parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = value, ValueType = typeof(DateTime) }); // parametrisiert
													}
												}
												else
												{
													paras.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname], ValueType = typeof(DateTime) }); // parametrisiert
													if (uniqueKeysStr.Any(c => c.Name == fieldname))
													{
														if (queryWherePart.Length > 0)
														{
															queryWherePart.Append("and ");
														}
														queryWherePart.AppendFormat("{0}=@{0} ", fieldname);
														parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname], ValueType = typeof(DateTime) }); // parametrisiert
													}
												}
											}
											else if (resource.Properties[fieldname].Type == BasicType.BasicBooleanType)
											{
												if (isPropertySDataUrlType && isTheUriKey && keys.TryGetValue(fieldname, out value))
												{
													// Booleans become -1 or 0 in a short parameter.
													paras.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = (Convert.ToBoolean(value) ? -1 : 0), ValueType = typeof(short) }); // parametrisiert
													if (uniqueKeysStr.Any(c => c.Name == fieldname))
													{
														if (queryWherePart.Length > 0)
														{
															queryWherePart.Append("and ");
														}
														queryWherePart.AppendFormat("{0}=@{0} ", fieldname);
														// In the WHERE parameter, the raw URL text is kept
														// when the payload value is null; otherwise it
														// becomes -1 or 0.
														parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = (data[fieldname] == null ? (object)value : (Convert.ToBoolean(value) ? -1 : 0)), ValueType = typeof(short) }); // parametrisiert
													}
												}
												else
												{
													// A null payload boolean stays null; others become
													// -1 or 0.
													paras.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = (data[fieldname] == null ? data[fieldname] : (Convert.ToBoolean(data[fieldname]) ? -1 : 0)), ValueType = typeof(short) }); // parametrisiert
													if (uniqueKeysStr.Any(c => c.Name == fieldname))
													{
														if (queryWherePart.Length > 0)
														{
															queryWherePart.Append("and ");
														}
														queryWherePart.AppendFormat("{0}=@{0} ", fieldname);
														parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = (data[fieldname] == null ? data[fieldname] : (Convert.ToBoolean(data[fieldname]) ? -1 : 0)), ValueType = typeof(short) }); // parametrisiert
													}
												}
											}
											else if (column.DataType == typeof(byte) && resource.Properties[fieldname].Type == BasicType.BasicInt32Type)
											{
												if (isPropertySDataUrlType && isTheUriKey && keys.TryGetValue(fieldname, out value))
												{
													// Byte columns behind Int32 properties are bound
													// with the column's type.
													paras.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = value, ValueType = column.DataType }); // parametrisiert
													if (uniqueKeysStr.Any(c => c.Name == fieldname))
													{
														if (queryWherePart.Length > 0)
														{
															queryWherePart.Append("and ");
														}
														queryWherePart.AppendFormat("{0}=@{0} ", fieldname);
														parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = value, ValueType = column.DataType }); // parametrisiert
													}
												}
												else
												{
													paras.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname], ValueType = column.DataType }); // parametrisiert
													if (uniqueKeysStr.Any(c => c.Name == fieldname))
													{
														if (queryWherePart.Length > 0)
														{
															queryWherePart.Append("and ");
														}
														queryWherePart.AppendFormat("{0}=@{0} ", fieldname);
														parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname], ValueType = column.DataType }); // parametrisiert
													}
												}
											}
											else if (isPropertySDataUrlType && isTheUriKey && keys.TryGetValue(fieldname, out value))
											{
												// Other types bind with the property's SystemType,
												// from the URL key or from the payload.
												paras.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = value, ValueType = ((BasicType)resource.Properties[fieldname].Type).SystemType }); // parametrisiert
												if (uniqueKeysStr.Any(c => c.Name == fieldname))
												{
													if (queryWherePart.Length > 0)
													{
														queryWherePart.Append("and ");
													}
													queryWherePart.AppendFormat("{0}=@{0} ", fieldname);
													parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = value, ValueType = ((BasicType)resource.Properties[fieldname].Type).SystemType }); // parametrisiert
												}
											}
											else
											{
												paras.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname], ValueType = ((BasicType)resource.Properties[fieldname].Type).SystemType }); // parametrisiert
												if (uniqueKeysStr.Any(c => c.Name == fieldname))
												{
													if (queryWherePart.Length > 0)
													{
														queryWherePart.Append("and ");
													}
													queryWherePart.AppendFormat("{0}=@{0} ", fieldname);
													parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = data[fieldname], ValueType = ((BasicType)resource.Properties[fieldname].Type).SystemType }); // parametrisiert
												}
											}
											// Each bound field joins the INSERT as its column name
											// plus an @ placeholder of the same name.
											queryFieldPart.Append(queryFieldPart.Length == 0 ? "(" : ", ");
											queryFieldPartValues.Append(queryFieldPartValues.Length == 0 ? " Values(" : ", ");
											queryFieldPart.AppendFormat("{0}", column.Name);
											queryFieldPartValues.AppendFormat("@{0}", column.Name); // parametrisiert


											// A used URL key is removed from keys, so the loop
											// below only sees URL keys without a payload field.
											// This also changes the dictionary that Create passes
											// to the next container.
											if (isPropertySDataUrlType && isTheUriKey)
											{
												keys.Remove(fieldname);
											}
										}
									}
								}
							}
						}

						// For property requests, the remaining URL keys that are writable non-key
						// columns are appended as inline literals.
						if (isPropertySDataUrlType)
						{
							foreach (KeyValuePair<string, string> field in keys)
							{
								ColumnInfo column = autoCols.FirstOrDefault(c => c.Name.Equals(field.Key));

								if (column != null && resource.Properties[field.Key].CanPost && !resource.Properties[field.Key].IsUniqueKey)
								{
									object value = null;

									// Literal forms: text is quoted with doubled single quotes
									// after a length check, and DateTime is parsed and written as
									// 'yyyy-MM-ddTHH:mm:ss.fff'. Booleans become -1 or 0, byte
									// columns go through Convert.ToByte, and anything else is
									// quoted. Example: A'1 gives 'A''1' and true gives -1.
									if (resource.Properties[field.Key].Type == BasicType.BasicStringType)
									{
										if (column.DataType == typeof(Guid))
										{
											column.MaxLength = Guid.NewGuid().ToString().Length;
										}

										if (field.Value.Length > column.MaxLength)
										{
											throw new Exception(string.Format("The content of '{0}' is too long. Maxlength={1}", field.Key, column.MaxLength));
										}
										value = string.Format("'{0}'", field.Value.Replace("'", "''"));
									}
									else if (resource.Properties[field.Key].Type == BasicType.BasicDateTimeType)
									{
										value = string.Format("'{0:yyyy-MM-dd}T{0:HH:mm:ss.fff}'", DateTime.Parse(field.Value));
									}
									else if (resource.Properties[field.Key].Type == BasicType.BasicBooleanType)
									{
										value = Convert.ToBoolean(field.Value) ? -1 : 0;
									}
									else if (column.DataType == typeof(byte) && resource.Properties[field.Key].Type == BasicType.BasicInt32Type)
									{
										value = Convert.ToByte(field.Value);
									}
									else
									{
										value = string.Format("'{0}'", field.Value.Replace("'", "''"));
									}

									// Separators are added only after existing entries.
									if (queryFieldPart.Length > 0) queryFieldPart.Append(", ");
									if (queryFieldPartValues.Length > 0) queryFieldPartValues.Append(", ");
									queryFieldPart.AppendFormat("{0}", column.Name);
									queryFieldPartValues.AppendFormat("{0}", value ?? "NULL");
								}
							}
						}

						// Closes the column and value lists opened above.
						queryFieldPart.Append(")");
						queryFieldPartValues.Append(")");
					}

					// Insert auf SQL
					string sqlScript = $"WITH CHANGE_TRACKING_CONTEXT(0x{BitConverter.ToString(Encoding.UTF8.GetBytes("VelbeRo_sdata")).Replace("-", "")})";
					sqlScript += Environment.NewLine;
					// Example: table T with Nr and Name gives 'INSERT INTO T (Nr, Name)
					// Values(@Nr, @Name)'.
					sqlScript += $"INSERT INTO {tableGroup.Key} {queryFieldPart} {queryFieldPartValues}";
					// SCOPE_IDENTITY must run in the same batch as the INSERT to return its
					// identity, so it is appended to this command and read through an output
					// parameter.
					if (autoIdentIsSet)
					{
						sqlScript += Environment.NewLine;
						sqlScript += " SELECT @NewAutoID = SCOPE_IDENTITY() ";
					}
					try
					{
						var cmdInsert = ((GenericDevice) mandant.MainDevice).GenericConnection.CreateSqlStringCommand();
						cmdInsert.Behaviour = GenericCommandBehaviour.VersionLess;
						cmdInsert.UseEnhancedTimeout = true;
						cmdInsert.CommandText = sqlScript;
						// Only paras is bound to the INSERT.
						cmdInsert.AppendInParameterWithParameterValues(paras);
						if (autoIdentIsSet)
						{
							cmdInsert.AppendOutParameter("NewAutoID", typeof(int));
						}

						((GenericDevice) mandant.MainDevice).GenericConnection.BeginTransaction();
						// Each base table's INSERT runs in its own transaction, committed right
						// after it, so an earlier table's row stays inserted when a later one
						// fails.
						var result1 = cmdInsert.ExecuteNonQuery();
						((GenericDevice) mandant.MainDevice).GenericConnection.CommitTransaction();
						DevInternalLogger.LogVerbose(()=>$"{nameof(CreateSingleResource)}: record delete result: {result1}. Executed Query: {cmdInsert.DynamicSql}");
						if (autoIdentIsSet)
						{
							// Read after the commit; a later table that also selects
							// SCOPE_IDENTITY overwrites it.
							newId = Convert.ToInt32(cmdInsert.GetParameterValue("NewAutoID"));
						}
					}
					catch (Exception)
					{
						((GenericDevice)mandant.MainDevice).GenericConnection.RollbackTransaction();
						// Logs the failing script after the rollback, then rethrows.
						DevInternalLogger.LogError($"{nameof(CreateSingleResource)}: Insert statement failed: {sqlScript}");
						result = false;
						throw;
					}
				}

				// @NewAutoID is replaced in the text by the number; the other placeholders bind
				// from the parameters list. Example: 'Nr=@Nr and ID=@NewAutoID ' with newId 815
				// becomes 'Nr=@Nr and ID=815 '.
				var selectQuery = $"Select Top(1) * from ({dataSourceConfig.ResourceDataSourceQueryOrTable}) as Datasource Where {whereClauseUniqueKeysToRetrieveNewDataset.ToString().Replace("@NewAutoID", newId.ToString())}";
                var cmdSelect = ((GenericDevice)mandant.MainDevice).GenericConnection.CreateSqlStringCommand();
                cmdSelect.CommandText = selectQuery;
                cmdSelect.AppendInParameterWithParameterValues(parameters);
                var sqlResult = new GenericRowSet();
				if (result)
				{
					// The select runs as a command so its parameters are bound.
					rowsetAdapter.Fill(sqlResult, cmdSelect);
					dataContainerResult = sqlResult.ToDataContainer(resource);
				}
				else
				{
					dataContainerResult = new DataContainer();
				}
			}
			catch (Exception)
			{
				throw;
			}
			return dataContainerResult;
		}

		 /// <summary>
		 /// Handles DELETE for a property, a resource or a collection, without $batch. Keys come
		 /// from the selector and, for property URLs, from the first segment's parameter, with
		 /// Mandant replaced by the current Id. DeleteSingleResource then deletes from the source's
		 /// base tables and, for non-property requests, the child rows.
		 /// </summary>
		 protected override SDataResponse Delete(SDataRequest request)
		{
			var mandant = Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant;
			try
			{
				if (StringHelper.EqualsIgnCase(ResourceKindDefinition.Name, "InvalidateSchema"))
				{
					return SDataHelpers.CreateSchemaInvalidateResponse();
				}

				var contract = ContractDefinition;
				SDataUri uri = request.RequestContext.ParsedUri;
				// No $batch here, unlike Create and Update.
				if (!(uri.UrlType == SDataUrlType.Property || uri.UrlType == SDataUrlType.Resource || uri.UrlType == SDataUrlType.ResourceCollection))
				{
					return new SDataErrorResponse(new Exception("Wrong SData url type. Currently only supporting: property, resource, resourcecollection "));
				}

				bool propertyRequest = uri.UrlType == SDataUrlType.Property;
				string propertyName = propertyRequest ? Request.RequestContext.ParsedUri.PropertySegments[0].Text : string.Empty;
				ResourceDefinition resource = propertyRequest ? ContractDefinition.ResourceDefinitions.TryGetByPluralName(propertyName) : ResourceKindDefinition;
				// The resource's CanDelete decides whether the request may proceed.
				if (!resource.CanDelete)
				{
					return propertyRequest ? new SDataErrorResponse(new Exception("Property is not deleteable!")) : new SDataErrorResponse(new Exception("Resource is not deleteable!"));
				}


                var dataSourceConfig = SingletonBase<GenericCustomResourceFactory>.Instance.ResourceDataSource(resource.PluralName, this.GetType().Assembly.GetName().Name);
                                            if (dataSourceConfig == null)
                                            {
                                            	return new SDataErrorResponse(new Exception("No datasource definition found!"));
                                            }
                                            
                                            if (string.IsNullOrEmpty(dataSourceConfig.ResourceDataSourceQueryOrTable))
                                            {
                                            	return new SDataErrorResponse(new Exception("Datasource definition is empty!"));
                                            }

                                        
                                            Dictionary<string, string> keys = new Dictionary<string, string>();
                                            foreach (string filter in request.RequestContext.ParsedUri.ResourceSelector.TrimStart(Convert.ToChar("'")).TrimEnd(Convert.ToChar("'")).Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries))
                                            {
                                            	if (!string.IsNullOrEmpty(filter))
                                            	{
                                            		var keyvalue = filter.Split(new[] { ":=" }, StringSplitOptions.RemoveEmptyEntries);
                                            		if (resource.Properties.FirstOrDefault(r => r.Name == keyvalue[0]) != null)
                                            		{
                                            			// Example: selector 'Nr:=5;Mandant:=9' with current
                                            			// Mandant 1 gives {Nr: 5, Mandant: 1}. A repeated
                                            			// name throws on Add.
                                            			keys.Add(keyvalue[0], keyvalue[0].ToLower() == "mandant" ? mandant.Id.ToString() : keyvalue[1]);
                                            		}
                                            	}
                                            }
                                            
                                            // Property URLs add the first segment's parameter keys
                                            // under the same rules.
                                            if (propertyRequest && request.RequestContext.ParsedUri.PropertySegments[0].HasParameter)
                                            {
                                            	foreach (string filter in request.RequestContext.ParsedUri.PropertySegments[0].Parameter.TrimStart(Convert.ToChar("'")).TrimEnd(Convert.ToChar("'")).Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries))
                                            	{
                                            		if (!string.IsNullOrEmpty(filter))
                                            		{
                                            			var keyvalue = filter.Split(new[] { ":=" }, StringSplitOptions.RemoveEmptyEntries);
                                            			if (resource.Properties.FirstOrDefault(r => r.Name == keyvalue[0]) != null)
                                            			{
                                            				keys.Add(keyvalue[0], keyvalue[0].ToLower() == "mandant" ? mandant.Id.ToString() : keyvalue[1]);
                                            			}
                                            		}
                                            	}
                                            }

                                            SDataResponse response;
				try
				{
					// The response comes straight from DeleteSingleResource. Its exceptions are
					// logged here and again by the outer catch, which builds the error response.
					response = DeleteSingleResource(mandant, dataSourceConfig, resource, keys, propertyRequest, contract);
				}
				catch (Exception ex)
				{
					DevInternalLogger.LogError($"{nameof(Delete)} failed: {ex}");
					throw;
				}
				
				return response;
			}
			catch (Exception ex)
			{
				DevInternalLogger.LogError(ex.ToString());
				return SDataResponse.CreateErrorResponse(ex);
			}
		}

		/// <summary>
		/// Deletes the row identified by the keys from each base table behind the data source, then
		/// the child rows for non-property requests. Returns an empty response.
		/// </summary>
		private SDataResponse DeleteSingleResource(Mandant mandant, SimpleResourceDatasource dataSourceConfig, ResourceDefinition resource, IDictionary<string,string> uriKeys, bool isPropertySDataUrlType, ContractDefinition contract)
		{
            SDataResponse
				sdataResponse;
			try
			{
				GenericRowSet rowset = new GenericRowSet();
				GenericRowSetAdapter rowsetAdapter = new GenericRowSetAdapter(mandant.MainDevice);
				bool result = true;
				// Local copy of the URL keys.
				Dictionary<string, string> keys = new Dictionary<string, string>(uriKeys);

				// Missing unique keys cannot come from a payload here. Mandant is filled from the
				// current Mandant; any other missing key throws before anything is deleted.
				foreach (var missingKey in resource.Properties.Where(p => p.IsUniqueKey).Select(p => p.Name).ToList().Except(keys.Keys))
				{
					if (missingKey.ToLower() == "mandant")
					{
						keys.Add("Mandant", mandant.Id.ToString());
					}
					else
					{
						throw new DataMissingPrimaryKeyException($"Mandatory unique field '{missingKey}' not found!");
					}
				}

				StringBuilder wherePart = new StringBuilder();
				List<ParameterFieldValueTypeItem> parameters = new List<ParameterFieldValueTypeItem>(); // parametrisiert
				StringBuilder keyUpdatePartValues = new StringBuilder();

				// Same inline and placeholder forms as in UpdateSingleResource; only the
				// placeholder form reaches the DELETE.
				foreach (KeyValuePair<string, string> key in keys)
				{
					if (wherePart.Length > 0) wherePart.Append("And ");
					if (keyUpdatePartValues.Length > 0) keyUpdatePartValues.Append("And ");

					object value = null;
					if (resource.Properties[key.Key].Type == BasicType.BasicStringType)
					{
						value = string.Format("'{0}'", key.Value.Replace("'", "''"));
						parameters.Add(new ParameterFieldValueTypeItem { ParameterName = "Key" + key.Key, Value = key.Value, ValueType = typeof(string) }); // parametrisiert
					}

					else if (resource.Properties[key.Key].Type == BasicType.BasicBooleanType)
					{
						value = Convert.ToBoolean(key.Value) ? -1 : 0;
						parameters.Add(new ParameterFieldValueTypeItem { ParameterName = "Key" + key.Key, Value = value, ValueType = typeof(short) }); // parametrisiert
					}
					else
					{
						value = string.Format("'{0}'", key.Value.Replace("'", "''"));
						parameters.Add(new ParameterFieldValueTypeItem { ParameterName = "Key" + key.Key, Value = key.Value, ValueType = ((BasicType)resource.Properties[key.Key].Type).SystemType }); // parametrisiert
					}
					wherePart.AppendFormat("{0} = {1} ", key.Key, value);
					keyUpdatePartValues.AppendFormat("{0} = @Key{1} ", key.Key, key.Key); // parametrisiert
				}

				// Metadata-only select to find the base tables.
				string query = $"Select Top(0) * from ({dataSourceConfig.ResourceDataSourceQueryOrTable}) as Datasource Where {wherePart}";

				rowsetAdapter.Fill(rowset, query);


				// One DELETE per base table, each in its own transaction committed at once. When a
				// later table fails, the tables already done stay deleted.
				foreach (var tableGroup in rowset.Columns.Where(tablefilter => !String.IsNullOrWhiteSpace(tablefilter.BaseTableName)).GroupBy(col=>col.BaseTableName))
				{
					StringBuilder queryWherePart = new StringBuilder();
					queryWherePart.AppendFormat("WITH CHANGE_TRACKING_CONTEXT(0x{0})", BitConverter.ToString(Encoding.UTF8.GetBytes("VelbeRo_sdata")).Replace("-", ""));
					queryWherePart.AppendLine();
					queryWherePart.AppendFormat("Delete from {0} ", tableGroup.Key);
					// Example: keys Mandant and Nr give a WHERE of 'Mandant = @KeyMandant And Nr =
					// @KeyNr', bound from the parameters list.
					queryWherePart.AppendFormat("Where {0} ;", keyUpdatePartValues);
					try
					{
						var cmdDelete = ((GenericDevice)mandant.MainDevice).GenericConnection.CreateSqlStringCommand();
						cmdDelete.Behaviour = GenericCommandBehaviour.VersionLess;
						cmdDelete.UseEnhancedTimeout = true;
						cmdDelete.CommandText = queryWherePart.ToString();
						cmdDelete.AppendInParameterWithParameterValues(parameters);
						((GenericDevice)mandant.MainDevice).GenericConnection.BeginTransaction();
						var result1 = cmdDelete.ExecuteNonQuery();
						DevInternalLogger.LogVerbose(()=>$"{nameof(DeleteSingleResource)}: record delete result: {result1}. Executed Query: {cmdDelete.DynamicSql}");
						((GenericDevice)mandant.MainDevice).GenericConnection.CommitTransaction();
					}
					catch (Exception ex)
					{
						((GenericDevice)mandant.MainDevice).GenericConnection.RollbackTransaction();
						DevInternalLogger.LogError($"{nameof(DeleteSingleResource)}: {ex}");
						result = false;
						throw;
					}
				}

				if (result)
				{
					// Status 200 with an empty body once all base tables were handled.
					sdataResponse = new SDataEmptyResponse(HttpStatusCode.OK);
				}
				else
				{
					sdataResponse = new SDataEmptyResponse(HttpStatusCode.InternalServerError);
				}

				// Children are deleted after the parent, only for non-property requests, and only
				// for child properties that allow DELETE.
				if (!isPropertySDataUrlType && result)
				{
					var childResources = resource.Properties.Where(p => p.Type.Name.Contains("--list")).ToArray();

					foreach (var childResource in childResources.Where(o=>o.CanDelete))
					{
						var parentToChildFields = dataSourceConfig.ChildResourcesParentToChildFields[childResource.Name];
						Func<string, string> p2cKeySelector = parentKey => parentKey;
						// Parent key values are taken from keys, so each configured parent field
						// has to be one of the parent's key names, or the dictionary lookup
						// throws. Example: parent fields [Nr] with keys {Nr: 5, Mandant: 1} give
						// {Nr: 5}.
						Dictionary<string, string> parentToChildKeyValues = parentToChildFields.ToDictionary(p2cKeySelector, parentKey => keys[parentKey]);
						var childResourceName = childResource.Name.Replace("--list", "");
						// Each child's response replaces the previous one, so the last child's
						// response is returned.
						sdataResponse = DeleteChild(childResourceName, parentToChildKeyValues, contract.ResourceDefinitions);
					}
				}
			}
			catch (Exception)
			{
				throw;
			}
			return sdataResponse;
		}

		/// <summary>
		/// Deletes the child rows that match the parent key values from each base table behind the
		/// child's data source.
		/// </summary>
		private SDataResponse DeleteChild(string childResourceName, Dictionary<string, string> parentToChildKeyValues, ResourceDefinitionCollection resourceDefinitions)
		{
			bool result = true;
			var currentMandant = Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant;
			GenericRowSet rowset = new GenericRowSet();
			GenericRowSetAdapter rowsetAdapter = new GenericRowSetAdapter(currentMandant.MainDevice);

			var resource = resourceDefinitions.TryGetByPluralName(childResourceName);

			var dataSourceConfig = SingletonBase<GenericCustomResourceFactory>.Instance.ResourceDataSource(childResourceName, this.GetType().Assembly.GetName().Name);
			if (dataSourceConfig == null)
			{
				throw new Exception("No datasource definition found!");
			}

			if (string.IsNullOrEmpty(dataSourceConfig.ResourceDataSourceQueryOrTable))
			{
				throw new Exception("Datasource definition is empty!");
			}

			// Child unique keys the parent does not supply: Mandant is added from the current
			// Mandant, and any other makes the call throw before deleting.
			List<string> missingKeys = resource.Properties.Where(p => p.IsUniqueKey).Select(p => p.Name).ToList().Except(parentToChildKeyValues.Keys).ToList();

			// Iterates a copy, because the loop removes entries from missingKeys.
			foreach (var missingKey in missingKeys.ToList())
			{
				if (missingKey.ToLower() == "mandant")
				{
					parentToChildKeyValues.Add("Mandant", currentMandant.Id.ToString());
					missingKeys.Remove(missingKey);
				}
				else
				{
					throw new DataMissingPrimaryKeyException($"Childrenpayload: Mandatory unique field '{missingKey}' not found in payload!");
				}
			}

			try
			{
				StringBuilder wherePart = new StringBuilder();
				List<ParameterFieldValueTypeItem> parameters = new List<ParameterFieldValueTypeItem>(); // parametrisiert
				StringBuilder keyUpdatePartValues = new StringBuilder();
				// Builds the placeholder conditions from all parent values plus Mandant, so the
				// DELETE removes the child rows that share them.
				foreach (KeyValuePair<string, string> key in parentToChildKeyValues)
				{
					if (wherePart.Length > 0) wherePart.Append("And ");
					if (keyUpdatePartValues.Length > 0) keyUpdatePartValues.Append("And ");

					object value = null;
					if (resource.Properties[key.Key].Type == BasicType.BasicStringType)
					{
						value = string.Format("'{0}'", key.Value.Replace("'", "''"));
						parameters.Add(new ParameterFieldValueTypeItem { ParameterName = "Key" + key.Key, Value = key.Value, ValueType = typeof(string) }); // parametrisiert
					}

					else if (resource.Properties[key.Key].Type == BasicType.BasicBooleanType)
					{
						value = Convert.ToBoolean(key.Value) ? -1 : 0;
						parameters.Add(new ParameterFieldValueTypeItem { ParameterName = "Key" + key.Key, Value = value, ValueType = typeof(short) }); // parametrisiert
					}
					else
					{
						value = string.Format("'{0}'", key.Value.Replace("'", "''"));
						parameters.Add(new ParameterFieldValueTypeItem { ParameterName = "Key" + key.Key, Value = key.Value, ValueType = ((BasicType)resource.Properties[key.Key].Type).SystemType }); // parametrisiert
					}
					wherePart.AppendFormat("{0} = {1} ", key.Key, value);
					keyUpdatePartValues.AppendFormat("{0} = @Key{1} ", key.Key, key.Key); // parametrisiert
				}

				string query = $"Select Top(0) * from ({dataSourceConfig.ResourceDataSourceQueryOrTable}) as Datasource Where {wherePart}";

				rowsetAdapter.Fill(rowset, query);

				foreach (var tableGroup in rowset.Columns.Where(tablefilter => !String.IsNullOrWhiteSpace(tablefilter.BaseTableName)).GroupBy(col => col.BaseTableName))
				{
					StringBuilder queryWherePart = new StringBuilder();
					queryWherePart.AppendFormat("WITH CHANGE_TRACKING_CONTEXT(0x{0})", BitConverter.ToString(Encoding.UTF8.GetBytes("VelbeRo_sdata")).Replace("-", ""));
					queryWherePart.AppendLine();
					// One DELETE per base table, each with its own transaction.
					queryWherePart.AppendFormat("Delete from  {0} ", tableGroup.Key);
					queryWherePart.AppendFormat("Where {0} ;", keyUpdatePartValues);
					try
					{
						var cmdDelete = ((GenericDevice)currentMandant.MainDevice).GenericConnection.CreateSqlStringCommand();
						cmdDelete.Behaviour = GenericCommandBehaviour.VersionLess;
						cmdDelete.UseEnhancedTimeout = true;
						cmdDelete.CommandText = queryWherePart.ToString();
						cmdDelete.AppendInParameterWithParameterValues(parameters);
						((GenericDevice)currentMandant.MainDevice).GenericConnection.BeginTransaction();
						var result1 = cmdDelete.ExecuteNonQuery();
						((GenericDevice)currentMandant.MainDevice).GenericConnection.CommitTransaction();
						DevInternalLogger.LogVerbose(()=>$"{nameof(DeleteChild)}: record delete result: {result1}. Executed Query: {cmdDelete.DynamicSql}");
					}
					catch (Exception ex)
					{
						((GenericDevice)Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant.MainDevice).GenericConnection.RollbackTransaction();
						DevInternalLogger.LogError($"{nameof(DeleteChild)} failed: {ex}");
						result = false;
						throw;
					}
				}

				if (result)
				{
					// Status 200 with an empty body after all base tables were processed.
					return new SDataEmptyResponse(HttpStatusCode.OK);
				}
			}
			catch (Exception)
			{
				throw;
			}
			return new SDataEmptyResponse(HttpStatusCode.InternalServerError);
		}

		/// <summary>
		/// Returns a template entry for a new resource. It is one container with a default for each
		/// writable column, a KeyValue built from the unique-key defaults and a fresh VersionStamp,
		/// plus child templates when $children is requested.
		/// </summary>
		protected override SDataResponse GetTemplate(SDataRequest request)
		{
			var currentMandant = Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant;
			GenericRowSet rowset = new GenericRowSet();
			GenericRowSetAdapter rowsetAdapter = new GenericRowSetAdapter(currentMandant.MainDevice);

			// These lookups run before the try, so an exception from them is not turned into an
			// error response here.
			var resources = this.Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;
			var resource = resources.TryGetByPluralName(request.RequestContext.ParsedUri.ResourceCollection);
			var resourceName = resource.Name;
			var dataSourceConfig = SingletonBase<GenericCustomResourceFactory>.Instance.ResourceDataSource(resourceName, this.GetType().Assembly.GetName().Name);
			if (dataSourceConfig == null)
			{
				return new SDataErrorResponse(new Exception("No datasource definition found!"));
			}

			if (string.IsNullOrEmpty(dataSourceConfig.ResourceDataSourceQueryOrTable))
			{
				return new SDataErrorResponse(new Exception("Datasource definition is empty!"));
			}
			try
			{
				// Metadata-only select; its column list decides which fields the template
				// contains.
				string query = $"Select Top(0) * from ({dataSourceConfig.ResourceDataSourceQueryOrTable}) as Datasource";

				rowsetAdapter.Fill(rowset, query);

				DataContainer dataContainer = new DataContainer();
				for (int i = 0; i < rowset.Columns.Count; i++)
				{
					ColumnInfo column = rowset.Columns[i];

					var resourceProp = resource.Properties.FirstOrDefault(r => r.Name == column.Name);
					// Only columns that are properties of the resource and not read-only appear in
					// the template.
					if (resourceProp != null && !resourceProp.IsReadOnly)
					{
					
							// Unique-key columns add 'Name:=value;' to KeyValue. Example: Mandant
							// 1 and a key Nr with database default 0 give 'Mandant:=1;Nr:=0;'.
							if (resource.Properties.FirstOrDefault(r => r.Name == column.Name&&r.IsUniqueKey) != null)
							{
								object defaultValue = null;
								// Mandant takes the current Id; other keys take the column's SQL
								// default as parsed by OlDataTableHelper.
								defaultValue = column.Name.ToLower() == "mandant" ? currentMandant.Id : OlDataTableHelper.GetSqlDefaultValueParsed(currentMandant, column.BaseTableName, column.Name, column.DataType);
								dataContainer.KeyValue += column.Name + ":=" + Convert.ToString(defaultValue) + ";";
							}

                        if (column.Name.ToLower() == "mandant")
						{
							dataContainer[column.Name] = currentMandant.Id;
						}
						else
						{
							// A property default wins over the column's SQL default.
							dataContainer[column.Name] = resourceProp.DefaultValue ?? OlDataTableHelper.GetSqlDefaultValueParsed(currentMandant, column.BaseTableName, column.Name, column.DataType);
						}
					}
				}

				if (request.RequestContext.ParsedUri.SDataQueryParameters.Include == "$children")
				{
                    foreach (var childResource in resource.Properties.Where(p => p.Type.Name.Contains("--list")))
					{
						var parentToChildFields = dataSourceConfig.ChildResourcesParentToChildFields[childResource.Name];
						Func<string, string> p2cKeySelector = parentKey => parentKey;
						Dictionary<string, object> parentToChildKeyValues = parentToChildFields.ToDictionary(p2cKeySelector, parentKey => dataContainer.GetValue<object>(parentKey));
						var childResourceName = childResource.Name.Replace("--list", "");
						// Each child collection gets a one-entry template from
						// ResolveChildTemplate, named by the property name without '--list'.
						dataContainer.FillChildIfNotExists(childResourceName, ResolveChildTemplate(childResourceName, resources));
					}
				}

				// A new Guid per call gives every template its own version stamp.
				dataContainer.VersionStamp = Guid.NewGuid().ToString();

				var response = CreateContainerResponse(dataContainer, true);
				response.ResponseContext.StatusCode = HttpStatusCode.OK;
				return response;
			}
			catch (Exception ex)
			{
				DevInternalLogger.LogError(ex.ToString());
				return SDataResponse.CreateErrorResponse(ex);
			}
		}

		/// <summary>
		/// Serialization settings for reading a PUT or POST payload. Property URLs use the resource
		/// named by the first property segment, all others the request's resource kind; both use
		/// ConvertForLastChangedByUser.
		/// </summary>
		private SerializationSettings GetSettings()
		{
			switch (Request.RequestContext.ParsedUri.UrlType)
			{
				case SDataUrlType.Property:
					string propertyName = Request.RequestContext.ParsedUri.PropertySegments[0].Text;
					ResourceDefinition propertyResource = ContractDefinition.ResourceDefinitions.TryGetByPluralName(propertyName);
					return new SerializationSettings(ContractDefinition, propertyResource, Request.RequestContext.ParsedUri, SerializationOptions.ConvertForLastChangedByUser);
				default:
					return new SerializationSettings(ContractDefinition, ResourceKindDefinition, Request.RequestContext.ParsedUri, SerializationOptions.ConvertForLastChangedByUser);
			}
		}

		/// <summary>
		/// Checks the field names of $select and $orderBy against the resource's properties before
		/// any SQL is built. The first unknown name throws ArgumentException, which the calling
		/// reader turns into an error response. The where expression is not checked here.
		/// </summary>
		private static void ValidateRequestedFields(SDataRequest request, ResourceDefinition resource)
		{
			var queryParameters = request.RequestContext.ParsedUri.SDataQueryParameters;
			var fieldNames = new List<string>();
			foreach (string selectedField in queryParameters.SelectedFields)
			{
				// '*' asks for all columns and is not a field name, so it is left out.
				if (selectedField != null && selectedField.Trim() != "*")
				{
					fieldNames.Add(selectedField);
				}
			}

			if (!string.IsNullOrEmpty(queryParameters.OrderBy))
			{
				// Sort suffixes are stripped as in the readers. Example: 'Name DESC, Foo' checks
				// Name and Foo, and Foo throws "Unknown field 'Foo'." when the resource has no
				// such property.
				foreach (string order in queryParameters.OrderBy.Split(','))
				{
					string fieldname = order;
					if (order.EndsWith(" asc", StringComparison.InvariantCultureIgnoreCase))
					{
						fieldname = order.Substring(0, order.LastIndexOf(" asc", StringComparison.InvariantCultureIgnoreCase));
					}
					else if (order.EndsWith(" desc", StringComparison.InvariantCultureIgnoreCase))
					{
						fieldname = order.Substring(0, order.LastIndexOf(" desc", StringComparison.InvariantCultureIgnoreCase));
					}
					fieldNames.Add(fieldname);
				}
			}

			foreach (string fieldName in fieldNames)
			{
				string name = fieldName.Trim();
				// Names are trimmed and compared ignoring case, so the space left after a comma
				// does not fail the check.
				if (!resource.Properties.Any(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)))
				{
					throw new ArgumentException($"Unknown field '{name}'.");
				}
			}
		}

		#region Child Handling

		/// <summary>
		/// Builds one template container for a child resource by the same rules as GetTemplate,
		/// without children or version stamp, and returns it as a one-element set. Configuration
		/// problems throw rather than return an error response; GetTemplate's catch answers them.
		/// </summary>
		public DataContainerSet ResolveChildTemplate(string childResourceName, ResourceDefinitionCollection resourceDefinitions)
		{
			var currentMandant = Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant;
			GenericRowSet rowset = new GenericRowSet();
			GenericRowSetAdapter rowsetAdapter = new GenericRowSetAdapter(currentMandant.MainDevice);

			var resource = resourceDefinitions.TryGetByPluralName(childResourceName);

			var dataSourceConfig = SingletonBase<GenericCustomResourceFactory>.Instance.ResourceDataSource(childResourceName, this.GetType().Assembly.GetName().Name);
			if (dataSourceConfig == null)
			{
				throw new Exception("No datasource definition found!");
			}

			if (string.IsNullOrEmpty(dataSourceConfig.ResourceDataSourceQueryOrTable))
			{
				throw new Exception("Datasource definition is empty!");
			}

			string query = $"Select Top(0) * from ({dataSourceConfig.ResourceDataSourceQueryOrTable}) as Datasource";

			rowsetAdapter.Fill(rowset, query);

			DataContainer dataContainer = new DataContainer();
			for (int i = 0; i < rowset.Columns.Count; i++)
			{
				ColumnInfo column = rowset.Columns[i];

				var resourceProp = resource.Properties.FirstOrDefault(r => r.Name == column.Name);
				if (resourceProp != null && !resourceProp.IsReadOnly)
				{
					if (resource.Properties.FirstOrDefault(r => r.Name == column.Name && r.IsUniqueKey) != null)
					{
						object defaultValue = null;
						defaultValue = column.Name.ToLower() == "mandant" ? currentMandant.Id : OlDataTableHelper.GetSqlDefaultValueParsed(currentMandant, column.BaseTableName, column.Name, column.DataType);
						dataContainer.KeyValue += column.Name + ":=" + Convert.ToString(defaultValue) + ";";
					}

					if (column.Name.ToLower() == "mandant")
					{
						dataContainer[column.Name] = currentMandant.Id;
					}
					else
					{
						dataContainer[column.Name] = resourceProp.DefaultValue ?? OlDataTableHelper.GetSqlDefaultValueParsed(currentMandant, column.BaseTableName, column.Name, column.DataType);
					}
				}
			}

			return new DataContainerSet { dataContainer };
		}

		/// <summary>
		/// Reads the child rows whose mapped fields equal the parent's values. Only these
		/// equalities restrict the rows; no Mandant condition is added unless the mapping contains
		/// it. The source text is used as a table or as a sub-select by the same rule as in the
		/// readers.
		/// </summary>
		public DataContainerSet ResolveChild(string childResourceName, Dictionary<string, object> parentToChildKeyValue, ResourceDefinitionCollection resourceDefinitions)
		{
			var currentMandant = Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant;
			GenericRowSet rowset = new GenericRowSet();
			GenericRowSetAdapter rowsetAdapter = new GenericRowSetAdapter(currentMandant.MainDevice);
			SqlStatementSqlStringBuilder sqlBuilder = new SqlStatementSqlStringBuilder(new MsSql2008Dialect());
			SqlSelectStatement q = new SqlSelectStatement();
			q.SelectAll();

			var resource = resourceDefinitions.TryGetByPluralName(childResourceName);
			var dataSourceConfig = SingletonBase<GenericCustomResourceFactory>.Instance.ResourceDataSource(childResourceName, this.GetType().Assembly.GetName().Name);
			if (dataSourceConfig == null)
			{
				throw new Exception("No datasource definition found!");
			}

			if (string.IsNullOrEmpty(dataSourceConfig.ResourceDataSourceQueryOrTable))
			{
				throw new Exception("Datasource definition is empty!");
			}

			if (dataSourceConfig.ResourceDataSourceQueryOrTable.CharOccurence(' ', 3) >= 3)
			{
				q.FromFragment = FromFragment.SubSelectQuery(dataSourceConfig.ResourceDataSourceQueryOrTable, "q");
			}
			else
			{
				q.FromFragment = FromFragment.Table(dataSourceConfig.ResourceDataSourceQueryOrTable);
			}
			var restriction = new RestrictionCriteria(true);
			foreach (var filter in parentToChildKeyValue)
			{
				// Each mapped field becomes Field = literal of the parent's value. Example: {Nr:
				// 5} gives a WHERE on Nr = 5.
				restriction.Add(new FieldExpression(filter.Key).Eq(new LiteralExpression(filter.Value)));
			}

			q.WhereFragment = restriction;
			var sqlString = sqlBuilder.GetSqlString(q);
			rowsetAdapter.Fill(rowset, sqlString);

			// Rows are mapped onto the child resource definition.
			var dataContainerSet = rowset.ToDataContainerSet(resource);
			return dataContainerSet;
		}

		#endregion
	}
}
