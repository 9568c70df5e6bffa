/*
 * Builds SData resource definitions into a SchemaDefinition by reflecting over concrete classes in
 * the loaded assemblies that implement IGenericResourceMarker. The singleton's constructor sets up
 * the catalog of those classes. StartBuildAll instantiates each one and passes it to
 * BuildSingleResources. BuildSingleResources copies the class's plain settings onto a new resource
 * definition, recurses into related child resources, then adds one property per column from an
 * empty query against the class's data source. Column properties take their defaults from the
 * column schema unless a same-named PropertyDefinition property carries an override attribute, and
 * ResourceDataSource looks up a resource class by naming convention to return its data source
 * settings.
 */
using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper.Attributes;
using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper.Extensions;
using VelbeRo.OL.SData.SageCRMBasisBelegService.InternalLogger;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Data.Schema;
using Sagede.OfficeLine.Engine;
using Sagede.Shared.SData.Schema;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.Helper.Factories
{
  /// <summary>
  /// Builds ressource resulted from olhandler resource info class
  /// </summary>
  public class GenericResourceFactory : SingletonBase<GenericResourceFactory>
  {

    /// <summary>
    /// Holds a deferred LINQ query, not a list, so each enumeration of _types runs the assembly
    /// scan again.
    /// </summary>
    private IEnumerable<Type> _types;

    /// <summary>
    /// Private, so instances come only through SingletonBase; the catalog query is prepared once
    /// per instance.
    /// </summary>
    private GenericResourceFactory()
    {
      BuildResourceCatalog();
    }

    /// <summary>
    /// Scans the loaded assemblies for classes implementing the IGenericResourceMarker interface
    /// </summary>
    private void BuildResourceCatalog()
    {
      Type genericResourceMarker = typeof(IGenericResourceMarker);
      // Only assemblies loaded at scan time are seen. Interfaces and abstract classes are filtered
      // out because each match is later passed to Activator.CreateInstance(Type), which also needs
      // a public parameterless constructor.
      _types = AppDomain.CurrentDomain.GetAssemblies()
                        .SelectMany(s => s.GetTypes())
                        .Where(p => genericResourceMarker.IsAssignableFrom(p)
                               && p.IsClass && !p.IsAbstract);
    }

    /// <summary>
    /// Build all properties of OlHandlerResource type
    /// </summary>
    /// <param name="schema"></param>
    /// <param name="mandant"></param>
    public void StartBuildAll(SchemaDefinition schema, Mandant mandant)
    {
      // Materialised so the loop walks a fixed list rather than re-running the scan.
      var childtypes = _types.ToList();

      foreach (var type in childtypes)
      {
        var resourceInstance = Activator.CreateInstance(type);
        // Name is read by reflection on every resource class. The resource is skipped when the
        // schema already has a type named Name plus "--list"; for Name "Order" that is
        // "Order--list".
        var isChild = schema.Types.FirstOrDefault(t => (t.Name == (resourceInstance.GetType().GetProperty("Name").GetValue(resourceInstance, null) as string) + "--list"));

        if (isChild == null)
        {
          try
          {
            // Top-level resources have no parent-to-child fields, so none of their columns get a
            // Parent relationship.
            BuildSingleResources(resourceInstance, schema, mandant, parentToChildFields: null);
          }
          catch (Exception exp)
          {
            // The first failure aborts the loop, with the original exception kept as the inner
            // exception.
            throw new Exception("Building the resources failed.", exp);
          }
        }
      }
    }

    /// <summary>
    /// Returns true on success and throws otherwise. It calls itself for child resources before
    /// finishing the parent, so children are built depth-first.
    /// </summary>
    public bool BuildSingleResources(object resourceInstance, SchemaDefinition schema, Mandant mandant, List<string> parentToChildFields)
    {
      DevInternalLogger.LogVerbose(() => string.Format("{0}: build resource '{1}'.", nameof(GenericResourceFactory), resourceInstance.GetType().GetProperty("PluralName").GetValue(resourceInstance, null)));

      // Properties that are not PropertyDefinition are treated as resource settings; the
      // PropertyDefinition ones are handled further down.
      var resourceProperties = resourceInstance.GetType().GetProperties().Where(p => p.PropertyType != typeof(PropertyDefinition));

      // Name, PluralName and CreateList are fetched by name; if a class lacks one, GetProperty
      // returns null and the GetValue call throws a NullReferenceException.
      var resourcedef = schema.CreateResourceDefinition(resourceInstance.GetType().GetProperty("Name").GetValue(resourceInstance, null).ToString(), resourceInstance.GetType().GetProperty("PluralName").GetValue(resourceInstance, null).ToString(), Convert.ToBoolean(resourceInstance.GetType().GetProperty("CreateList").GetValue(resourceInstance, null)));

      foreach (var prop in resourceProperties)
      {
        // These six names are consumed elsewhere: three by CreateResourceDefinition above, the
        // rest later or by ResourceDataSource. Copying them would not make sense.
        if ((prop.Name != "Name") && (prop.Name != "PluralName") && (prop.Name != "CreateList") && (prop.Name != "ChildResourcesParentToChildFields") && (prop.Name != "ResourceDataSourceQueryOrTable") && (prop.Name != "IsMandantInDependedTan"))
        {
          var hasPropValue = resourcedef.GetType().GetProperty(prop.Name);

          // A setting is copied only when the resource definition has a writable property of the
          // same name; otherwise it is just logged, without error.
          if (hasPropValue != null && hasPropValue.CanWrite)
          {
            resourcedef.GetType().GetProperty(prop.Name).SetValue(resourcedef, resourceInstance.GetType().GetProperty(prop.Name).GetValue(resourceInstance, null), null);
          }
          else
          {
            DevInternalLogger.LogInformation("Property '" + prop.Name + "' not supported by target object");
          }
        }
      }

      // Only relationship and query-computed PropertyDefinition properties are added here. Any
      // other PropertyDefinition property serves only as a column override in the loop below.
      var propertyDefResource = resourceInstance.GetType().GetProperties().Where(pro => (pro.PropertyType == typeof(PropertyDefinition)));
      foreach (var childResource in propertyDefResource)
      {
        if (childResource.GetCustomAttributes(typeof(RelationshipAttribute), false).Any(a => ((RelationshipAttribute)a).HasKindRelationship == true))
        {
          var kindName = ((PropertyDefinition)childResource.GetValue(resourceInstance, null)).Name;

          // If the child's list type already exists, the recursion is skipped and the existing
          // type is reused.
          var existentTypes = schema.Types.FirstOrDefault(t => (t.Name == kindName + "--list"));

          if (existentTypes == null)
          {
            // A class named "<kindName>Resource" is preferred. Otherwise the first type whose name
            // merely contains the kind name is taken, and the order of the loaded assemblies decides.
            var typeResource = _types.FirstOrDefault(res => res.Name.Equals(kindName + "Resource"))
                ?? _types.FirstOrDefault(res => res.Name.Contains(kindName));

            if (typeResource != null)
            {
              var resource = Activator.CreateInstance(typeResource);
              // The child's plural name is the key into the parent's
              // ChildResourcesParentToChildFields dictionary.
              string newResourcePluralname = resourceInstance.GetType().GetProperty("PluralName").GetValue(resource, null).ToString();
              DevInternalLogger.LogVerbose(() => string.Format("{0}: Dive deeper to build childresource '{1}'.", nameof(GenericResourceFactory), newResourcePluralname));

              // FirstOrDefault on a dictionary yields a default KeyValuePair with a null Key when
              // nothing matches, which the next line turns into null fields.
              var kvpCrmObject = HelperObjectExtensions.GetPropValue<Dictionary<string, ParentToChildFields>>(resourceInstance, "ChildResourcesParentToChildFields").FirstOrDefault(kvp => kvp.Key == newResourcePluralname);

              var dictValue = kvpCrmObject.Key == null ? null : kvpCrmObject.Value;

              // The child is fully built first, so its list type can be attached to the
              // relationship property afterwards.
              BuildSingleResources(resource, schema, mandant, dictValue);
              DevInternalLogger.LogVerbose(() => string.Format("{0}: building childresource '{1}' finished. Now build master resource '{2}' properties.", nameof(GenericResourceFactory), newResourcePluralname, resourcedef.Name));
            }
            else
            {
              // A related kind without a matching resource class aborts the build of this resource
              // and its parents.
              throw new InvalidOperationException("Resourcenvorlagen class nicht gefunden: " + kindName);
            }
          }

          var realproperty = (PropertyDefinition)childResource.GetValue(resourceInstance, null);

          // Looked up again because the recursive build may just have added the list type.
          existentTypes = schema.Types.FirstOrDefault(t => (t.Name == kindName + "--list"));

          if (existentTypes != null)
          {
            // The relationship property is typed as the child's list type; if none exists, it
            // keeps whatever Type it already had.
            realproperty.Type = existentTypes;
          }

          if (realproperty != null)
          {
            // Relationship properties are never sortable; TypeName is kept in step with Type.
            realproperty.CanSort = false;
            realproperty.TypeName = realproperty.Type?.Name;
          }

          resourcedef.Properties.Add(realproperty);

          DevInternalLogger.LogVerbose(() => string.Format("{0}: property '{1}' added successfully.", nameof(SpecificResourceFactory), realproperty?.Name));
        }
        else if (childResource.GetCustomAttributes(typeof(QueryComputedColumnAttribute), false).Any())
        {
          // Computed columns are added as declared by the resource class, with sorting switched
          // off.
          var realproperty = (PropertyDefinition)childResource.GetValue(resourceInstance, null);

          if (realproperty != null)
          {
            realproperty.CanSort = false;
            realproperty.TypeName = realproperty.Type?.Name;
          }
          resourcedef.Properties.Add(realproperty);
          DevInternalLogger.LogVerbose(() => string.Format("{0}: property (QueryComputed) '{1}' added successfully.", nameof(SpecificResourceFactory), realproperty?.Name));
        }
      }

      // This may hold a table name or a query, since it is wrapped as a derived table below.
      var resourcedatasource = resourceInstance.GetPropValue<string>("ResourceDataSourceQueryOrTable");

      if (string.IsNullOrEmpty(resourcedatasource))
      {
        DevInternalLogger.LogVerbose(() => string.Format("{0}: The datasource configuration in {1} is empty or undefined!", nameof(GenericResourceFactory), resourceInstance));
        throw new InvalidOperationException("The datasource configuration in " + resourceInstance + " is empty or undefined!");
      }

      GenericRowSet gr = new GenericRowSet();
      GenericRowSetAdapter gra = new GenericRowSetAdapter(mandant.MainDevice);

      try
      {
        // Top(0) returns no rows, only column metadata. For the source "Select * from Items" the
        // query becomes "Select Top(0) * from (Select * from Items) as Datasource".
        string query = String.Format("Select Top(0) * from ({0}) as Datasource", resourcedatasource);
        gra.Fill(gr, query);

        for (int i = 0; i < gr.Columns.Count; i++)
        {
          var column = gr.Columns[i];
          DevInternalLogger.LogVerbose(() => string.Format("{0}: Build up property '{1}' .", nameof(GenericResourceFactory), column.Name));

          // Columns whose name is already used by a property, such as a relationship or computed
          // one, are not added a second time.
          if (!resourcedef.Properties.Any(prop => prop.Name.Equals(column.Name)))
          {
            //search for Attribute in resource attended proertyinfo
            var overrideFlaggedpropertyInfo = resourceInstance.GetType().GetProperties()
              .FirstOrDefault(pro => (pro.PropertyType == typeof(PropertyDefinition))
                                     && pro.GetCustomAttributes(typeof(PropertyDefinitionOverrideDataresourcePartsAttribute), false).Any()
                                     && (pro.Name == column.Name));

            // Without an override, a primary key column gets CanPut false and IsUniqueKey true,
            // and a plain writable column gets CanPut true and IsUniqueKey false.
            var propertyDef = new PropertyDefinition
            {
              CanGet = ResolvePropertyOverrideValue<bool>(overrideFlaggedpropertyInfo, true, "CanGet"),
              CanPut = ResolvePropertyOverrideValue<bool>(overrideFlaggedpropertyInfo, (column.IsPrimaryKey == false && column.IsReadOnly == false ? true : false), "CanPut"),
              IsReadOnly = ResolvePropertyOverrideValue<bool>(overrideFlaggedpropertyInfo, column.IsReadOnly, "IsReadOnly"),
              IsUniqueKey = ResolvePropertyOverrideValue<bool>(overrideFlaggedpropertyInfo, column.IsPrimaryKey, "IsUniqueKey"),
              Label = ResolvePropertyOverrideValue<string>(overrideFlaggedpropertyInfo, column.Name, "Label"),
              Name = ResolvePropertyOverrideValue<string>(overrideFlaggedpropertyInfo, column.Name, "Name"),
              IsNillable = ResolvePropertyOverrideValue<bool>(overrideFlaggedpropertyInfo, column.AllowDBNull, "IsNillable"),
            };

            if (column.DataType == typeof(short))
            {
              // For short columns, the helper decides from the mandant, the base table and the
              // column name which CLR type BasicType.FromType receives.
              propertyDef.Type = BasicType.FromType(OlDataTableHelper.CheckColumnForKhkBooleanType(mandant, column.BaseTableName, column.Name, column.DataType));
              propertyDef.TypeName = propertyDef.Type.Name;
            }
            else if (column.DataType == typeof(Guid))
            {
              // Guids are exposed as strings.
              propertyDef.Type = BasicType.BasicStringType;
              propertyDef.TypeName = propertyDef.Type.Name;
            }
            else if (column.DataType == typeof(byte))
            {
              // Byte columns are widened to the Int32 basic type.
              propertyDef.Type = BasicType.BasicInt32Type;
              propertyDef.TypeName = propertyDef.Type.Name;
            }
            else if (column.DataType == typeof(byte[]))
            {
              propertyDef.Type = BasicType.BasicBinaryType;
              propertyDef.TypeName = propertyDef.Type.Name;
            }
            else
            {
              DevInternalLogger.LogVerbose(() => string.Format("{0}: property '{1}' and its type '{2}'.", nameof(GenericResourceFactory), column.Name, column.DataType));

              propertyDef.Type = BasicType.FromType(column.DataType);
              propertyDef.TypeName = BasicType.FromType(column.DataType).Name;
            }

            propertyDef.CanPost = ResolvePropertyOverrideValue<bool>(overrideFlaggedpropertyInfo, true, "CanPost");
            propertyDef.CanFilter = ResolvePropertyOverrideValue<bool>(overrideFlaggedpropertyInfo, true, "CanFilter");
            propertyDef.CanSort = ResolvePropertyOverrideValue<bool>(overrideFlaggedpropertyInfo, false, "CanSort");
            // A Guid's default string form has 36 characters, so Guid columns get MaxLength 36;
            // others use the column's own MaxLength.
            propertyDef.MaxLength = (column.DataType == typeof(Guid)) ? Guid.NewGuid().ToString().Length : column.MaxLength;

            if (parentToChildFields != null && parentToChildFields.Contains(column.Name))
            {
              // Columns listed by the parent as linking fields are marked as Parent in the child
              // resource.
              propertyDef.Relationship = Relationship.Parent;
            }

            // DefaultValue is set only when an override supplies a non-null value; otherwise the
            // definition keeps its own default.
            var defaultValue = ResolvePropertyOverrideValue<string>(overrideFlaggedpropertyInfo, null, "DefaultValue");

            if (defaultValue != null)
              propertyDef.DefaultValue = defaultValue;

            resourcedef.Properties.Add(propertyDef);

            DevInternalLogger.LogVerbose(() => string.Format("{0}: property '{1}' added successfully.", nameof(GenericResourceFactory), column.Name));
          }
        }
      }
      catch (Exception exp)
      {
        // Any failure in the query or in column mapping surfaces as one InvalidOperationException
        // that wraps the cause.
        throw new InvalidOperationException("Error in build up the propertydefinitions based on the datasource", exp);
      }

      return true;
    }

    /// <summary>
    /// this method ressolves the simple properties of a resource object.
    /// Through the parameter 'resourceName' you can access the generated resource object.
    /// Insert the resourcename in resource class required. This is a convention. On that way this namingsolution works.
    /// </summary>
    /// <param name="resourceName"></param>
    /// <returns></returns>
    public SimpleResourceDatasource ResourceDataSource(string resourceName)
    {
      DevInternalLogger.LogVerbose(() => string.Format("{0}: Get ResourceDataSource '{1}' .", nameof(GenericResourceFactory), resourceName));

      // The convention requires a class named resourceName plus "Resource"; for "Order" that is
      // "OrderResource".
      var resourceTypeResource = _types.FirstOrDefault(t => (t.Name.Equals(resourceName + "Resource")));

      //Test on expected resource name
      if (resourceTypeResource == null)
      {
        throw new Exception(string.Format("Resolving of a class based on the resourcename: '{0}' >> class: ' {1}", resourceName, resourceName) +
          "Resource' as its name failed. Declared resourcename has to be included in the class name!");
      }

      // A fresh instance is created on each call, so the three values below come from that class's
      // current property getters.
      var resource = Activator.CreateInstance(resourceTypeResource);
      var childResourcesParentToChildFields = resource.GetPropValue<Dictionary<string, ParentToChildFields>>("ChildResourcesParentToChildFields");
      var resourceDataSourceForResource = resource.GetPropValue<string>("ResourceDataSourceQueryOrTable");
      var isMandantDependedTan = resource.GetPropValue<bool>("IsMandantInDependedTan");

      return new SimpleResourceDatasource(
          resourceDataSourceForResource,
          childResourcesParentToChildFields,
          isMandantDependedTan
          );
    }

    /// <summary>
    /// This small help resolves the 'override' values of a override resource.propertydefinition
    /// </summary>
    /// <param name="overrideFlaggedpropertyInfo"></param>
    /// <param name="originValue"></param>
    /// <param name="propertyName"></param>
    /// <returns></returns>
    private static T ResolvePropertyOverrideValue<T>(PropertyInfo overrideFlaggedpropertyInfo, object originValue, string propertyName)
    {
      // Without an override property, the supplied default is cast to T, so its runtime type must
      // match T (a bool default for bool).
      if (overrideFlaggedpropertyInfo == null)
        return (T)originValue;

      var attr = (PropertyDefinitionOverrideDataresourcePartsAttribute)overrideFlaggedpropertyInfo.GetCustomAttributes(typeof(PropertyDefinitionOverrideDataresourcePartsAttribute), false).FirstOrDefault();

      // AttributePropertySet flags, per property name, whether the attribute explicitly sets that
      // value. Unflagged values fall back to the column-derived default.
      if (attr.AttributePropertySet[propertyName])
      {
        return attr.GetPropValue<T>(propertyName); //return the value in overwrite state
      }

      return (T)originValue; //return the origin default value
    }
  }
}
