using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using VelbeRo.OL.SData.Shared.Attributes;
using VelbeRo.OL.SData.Shared.Extensions;
using VelbeRo.OL.SData.Shared.InternalLogger;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.Shared.Factories
{
	/// <summary>
	/// Class SpecificResourceFactory.
	/// </summary>
	/// <seealso cref="VelbeRo.OL.SData.Shared.Factories.SingletonBase{VelbeRo.OL.SData.Shared.Factories.SpecificResourceFactory}" />
	public class SpecificResourceFactory : SingletonBase<SpecificResourceFactory>
	{
		/// <summary>
		/// Die l√§nger lebendigen Typen aus einer Assembly sammeln, damit wir nicht bei jeder Suche von herangezogenen DataSets neue Typen heranziehen m√ºssen.
		/// </summary>
		/// <value>The assembly types.</value>
		private IDictionary<string, IEnumerable<Type>> _assembliesTypes;

		/// <summary>
		/// The field has no initializer, so it is always null here and the dictionary is created on
		/// each construction.
		/// </summary>
		private SpecificResourceFactory()
		{
            // ResourceCatalogs aufbauen:
            if (_assembliesTypes == null)
			{
				// The concurrent dictionary allows individual reads and writes of cache entries
				// from different threads without an outside lock.
				_assembliesTypes = new ConcurrentDictionary<string, IEnumerable<Type>>();
			}
		}


		/// <summary>
		/// Baut den Ressourcenkatalog auf Basis der in der √ºbergebenen Assembly befindlichen Ressourcenklassen auf.
		/// </summary>
		/// <param name="masterSdataContractAssembly">The master sdata contract assembly.</param>
		/// <exception cref="System.ArgumentNullException"></exception>
		private void BuildResourceCatalog(Assembly masterSdataContractAssembly)
		{
			// Checked again here although StartBuildAll already rejects null, so the method also
			// holds when called on its own.
			if (masterSdataContractAssembly == null)
			{
				DevInternalLogger.LogError($"{nameof(SpecificResourceFactory)}.{nameof(BuildResourceCatalog)}: {nameof(masterSdataContractAssembly)} is null.");
				throw new ArgumentNullException(nameof(masterSdataContractAssembly), $"{nameof(masterSdataContractAssembly)} is null.");
			}

			string masterSdataContractAssemblyName = masterSdataContractAssembly.GetName().Name;
			Type resourcemarkerType = typeof(ISpecificResourceMarker);
			// Only GetTypes runs now; the Where filter is deferred and runs again every time the
			// stored sequence is enumerated, for example by Any() and by ToList() in
			// StartBuildAll.
			IEnumerable<Type> resourcetypes = masterSdataContractAssembly.GetTypes().Where(p => resourcemarkerType.IsAssignableFrom(p) && p.IsClass && !p.IsAbstract);
			// The cache is keyed by the assembly's simple name, and the indexer overwrites any
			// entry already stored under that name.
			_assembliesTypes[masterSdataContractAssemblyName] = resourcetypes;
		}

		/// <summary>
		/// Startet den Build-prozess die Resourcen aus den √ºbergebenen Daten und der damit √ºberschriebenen Ressoucrentemplates aufzubauen, dabei √ºbergibt man die derzeitige DataResourceSets des sdatafeeders.
		/// </summary>
		/// <param name="schema">Instanz of SchemaDefinition.</param>
		/// <param name="masterSdataContractAssembly">Assembly containing definitions.</param>
		/// <exception cref="System.ArgumentNullException"></exception>
		/// <exception cref="System.Exception"></exception>
		public void StartBuildAll(SchemaDefinition schema, Assembly masterSdataContractAssembly)
		{
			if (masterSdataContractAssembly == null)
			{
				DevInternalLogger.LogError($"{nameof(SpecificResourceFactory)}.{nameof(StartBuildAll)}: {nameof(masterSdataContractAssembly)} is null.");
				throw new ArgumentNullException(nameof(masterSdataContractAssembly), $"{nameof(masterSdataContractAssembly)} is null.");
			}


			// wenn noch nicht bereits geladen, dann eintragen
			string masterSdataContractAssemblyName = masterSdataContractAssembly.GetName().Name;
			// The catalog is rebuilt when the entry is missing, null or empty, so an assembly
			// without any marker classes is scanned again on every call.
			if (!_assembliesTypes.ContainsKey(masterSdataContractAssemblyName) || _assembliesTypes[masterSdataContractAssemblyName] == null || !_assembliesTypes[masterSdataContractAssemblyName].Any())
			{
				BuildResourceCatalog(masterSdataContractAssembly);
			}

			// Materialized once; the same list is handed to BuildSingleResources so child
			// templates can be found by class name.
			List<Type> resourceList = _assembliesTypes[masterSdataContractAssemblyName].ToList();
			foreach (Type r in resourceList)
			{
				// Needs a public parameterless constructor; a failure here is thrown outside the
				// try below and is not wrapped.
				var resourceInstance = Activator.CreateInstance(r);

				// A template is skipped when the schema already holds a type named after its Name
				// plus "--list", e.g. Name "Artikel" checks for "Artikel--list"; child resources
				// built earlier by recursion are therefore not built twice. A template class
				// without a Name property makes GetProperty return null and the GetValue call
				// throw.
				if (schema.Types.FirstOrDefault(t => t.Name == (resourceInstance.GetType().GetProperty(nameof(SchemaType.Name)).GetValue(resourceInstance, null) as string) + "--list") == null)
				{
					try
					{
						// The bool result is ignored; any failure is rethrown with the original
						// exception kept as the inner exception.
						this.BuildSingleResources(resourceInstance, schema, resourceList);
					}
					catch (Exception ex)
					{
						throw new Exception($"{nameof(SpecificResourceFactory)}: Building the resources failed.", ex);
					}
				}
			}
		}

		private bool BuildSingleResources(object resourceInstance, SchemaDefinition schema, IList<Type> types)
		{
			// The message is built inside a lambda so the reflective PluralName lookup runs only
			// when the logger asks for it.
			DevInternalLogger.LogVerbose(() => $"{nameof(SpecificResourceFactory)}: build resource '{resourceInstance.GetType().GetProperty(nameof(SchemaType.PluralName)).GetValue(resourceInstance, null)}'.");
			IEnumerable<PropertyInfo> pis = resourceInstance.GetType().GetProperties().Where(p => p.PropertyType != typeof(PropertyDefinition));
			// The template must expose Name, PluralName and CreateList: a null Name or PluralName
			// makes ToString throw, while a null CreateList converts to false.
			ResourceDefinition resource = schema.CreateResourceDefinition(resourceInstance.GetType().GetProperty(nameof(SchemaType.Name)).GetValue(resourceInstance, null).ToString(), resourceInstance.GetType().GetProperty(nameof(ResourceDefinition.PluralName)).GetValue(resourceInstance, null).ToString(), Convert.ToBoolean(resourceInstance.GetType().GetProperty(nameof(ResourceDefinition.CreateList)).GetValue(resourceInstance, null)));

			foreach (PropertyInfo pi in pis)
			{
				// The three values already consumed above are skipped; every other plain property
				// is copied onto a writable property of the same name on the resource, and any
				// other is only logged.
				if (pi.Name != nameof(Sagede.Shared.SData.Schema.SchemaType.Name) && pi.Name != nameof(ResourceDefinition.PluralName) && pi.Name != nameof(ResourceDefinition.CreateList))
				{
					PropertyInfo resprop = resource.GetType().GetProperty(pi.Name);
					if (resprop != null && resprop.CanWrite)
					{
						// The value is passed unconverted, so a type that does not match the
						// target property makes SetValue throw ArgumentException.
						resprop.SetValue(resource, resourceInstance.GetType().GetProperty(pi.Name).GetValue(resourceInstance, null), null);
					}
					else
					{
						DevInternalLogger.LogInformation($"{nameof(SpecificResourceFactory)}: Property '{pi.Name}' not supported by target object");
					}
				}

				// Runs after the copy for the same property, so a null or whitespace Label is
				// overwritten with the template's Name, e.g. Label "" and Name "Artikel" give
				// Label "Artikel".
				if (pi.Name.Equals(nameof(Sagede.Shared.SData.Schema.SchemaType.Label)) && string.IsNullOrWhiteSpace(Convert.ToString(resourceInstance.GetType().GetProperty(pi.Name).GetValue(resourceInstance, null))))
				{
					PropertyInfo resprop = resource.GetType().GetProperty(nameof(Sagede.Shared.SData.Schema.SchemaType.Label));
					if (resprop != null && resprop.CanWrite)
					{
						resprop.SetValue(resource, resourceInstance.GetType().GetProperty(nameof(Sagede.Shared.SData.Schema.SchemaType.Name)).GetValue(resourceInstance, null), null);
					}
				}
			}

			// Second pass: every PropertyDefinition-typed template property becomes an entry in
			// the resource's Properties.
			IEnumerable<PropertyInfo> definitionProperties = resourceInstance.GetType().GetProperties().Where(pro => pro.PropertyType == typeof(PropertyDefinition));
			foreach (PropertyInfo pro in definitionProperties)
			{
				#region set property based on templates

				/*
				 * only for properties with HasKindRelationship set
				 * AND there may be a a new ResourceDefinition for this ressource necessary
				 * PropertyDefinition Type must be set and also it must be "unsortable"
                 */
				if (((IList<object>)pro.GetCustomAttributes(typeof(RelationshipAttribute), false)).Any(a => ((RelationshipAttribute)a).HasKindRelationship))
				{
					// The child name is the PropertyDefinition's Name, not the C# property name;
					// its template class is found by the convention Name + "Resource", e.g.
					// "Position" looks for a class called "PositionResource".
					string kindName = ((PropertyDefinition)pro.GetValue(resourceInstance, null)).Name;
					if (schema.Types.FirstOrDefault(t => t.Name == kindName + "--list") == null)
					{
						Type resourceType = types.FirstOrDefault(res => res.Name.Equals($"{kindName}Resource")); // reflected type

						if (resourceType != null)
						{
							object newresourceInstance = Activator.CreateInstance(resourceType);
							// The child's plural name is read through the child's own PropertyInfo.
							DevInternalLogger.LogVerbose(() => $"{nameof(SpecificResourceFactory)}: Dive deeper to build childresource '{newresourceInstance.GetType().GetProperty(nameof(SchemaType.PluralName)).GetValue(newresourceInstance, null)}'.");
							// The child is built before this property is added so that its
							// "--list" type can be looked up just below and assigned as the
							// property type.
							this.BuildSingleResources(newresourceInstance, schema, types);
							DevInternalLogger.LogVerbose(() => $"{nameof(SpecificResourceFactory)}: building childresource '{newresourceInstance.GetType().GetProperty(nameof(SchemaType.PluralName)).GetValue(newresourceInstance, null)}' finished. Now build master resource '{resourceInstance.GetType().GetProperty(nameof(SchemaType.PluralName)).GetValue(resourceInstance, null)}' properties.");
						}
						else
						{
							// A missing child template aborts the build of the whole resource.
							throw new InvalidOperationException("Resourcenvorlagen class nicht gefunden: " + kindName);
						}
					}

					PropertyDefinition realproperty = (PropertyDefinition)pro.GetValue(resourceInstance, null);
					// If no "--list" type exists even after the child build, the property keeps
					// the Type it already had.
					SchemaType st = schema.Types.FirstOrDefault(t => t.Name == kindName + "--list");
					if (st != null)
					{
						realproperty.Type = st;
					}

					if (realproperty != null)
					{
						// Embedded properties are always made unsortable, whatever the template
						// set.
						realproperty.CanSort = false;
					}
					// The property definition object is added as-is, so any later change to the
					// template instance's definition is also seen through the resource.
					resource.Properties.Add(realproperty);
					DevInternalLogger.LogVerbose(() => $"{nameof(SpecificResourceFactory)}: property '{realproperty.Name}' added successfully.");
				}
				else
				{
					try
					{
						// Plain properties are likewise forced unsortable before any override
						// values are applied.
						PropertyDefinition realproperty = (PropertyDefinition)pro.GetValue(resourceInstance, null);

						if (realproperty != null)
						{
							realproperty.CanSort = false;

							// find correct overridden property
							PropertyInfo overrideFlaggedpropertyInfo = resourceInstance.GetType().GetProperties().FirstOrDefault(prop =>
									prop.PropertyType == typeof(PropertyDefinition)
									&& ((IList<object>)prop.GetCustomAttributes(typeof(PropertyDefinitionOverrideDataresourcePartsAttribute), false)).Any()
									&& prop.Name == realproperty.Name);

							// CanGet falls back to its current value unless the override attribute sets it.
							realproperty.CanGet = this.ResolvePropertyOverrideValue<bool>(overrideFlaggedpropertyInfo, realproperty.CanGet, nameof(realproperty.CanGet));
							// An override is found only when a PropertyDefinition property
							// carrying the override attribute has a C# name equal to
							// realproperty.Name; because Name itself is resolved later, a renamed
							// property is still matched under its old name during this call.
							realproperty.CanPut = this.ResolvePropertyOverrideValue<bool>(overrideFlaggedpropertyInfo, realproperty.CanPut, nameof(realproperty.CanPut));
							realproperty.IsReadOnly = this.ResolvePropertyOverrideValue<bool>(overrideFlaggedpropertyInfo, realproperty.IsReadOnly, nameof(realproperty.IsReadOnly));
							realproperty.IsUniqueKey = this.ResolvePropertyOverrideValue<bool>(overrideFlaggedpropertyInfo, realproperty.IsUniqueKey, nameof(realproperty.IsUniqueKey));
							realproperty.Label = this.ResolvePropertyOverrideValue<string>(overrideFlaggedpropertyInfo, realproperty.Label, nameof(realproperty.Label));
							realproperty.Name = this.ResolvePropertyOverrideValue<string>(overrideFlaggedpropertyInfo, realproperty.Name, nameof(realproperty.Name));
							realproperty.IsNillable = this.ResolvePropertyOverrideValue<bool>(overrideFlaggedpropertyInfo, realproperty.IsNillable, nameof(realproperty.IsNillable));
							realproperty.DefaultValue = this.ResolvePropertyOverrideValue<string>(overrideFlaggedpropertyInfo, realproperty.DefaultValue, nameof(realproperty.DefaultValue));
						}

						resource.Properties.Add(realproperty);
						DevInternalLogger.LogVerbose(() => $"{nameof(SpecificResourceFactory)}: property '{realproperty.Name}' added successfully.");
					}
					catch (Exception ex)
					{
						// Any failure while reading or overriding a plain property is wrapped,
						// with the original exception kept as the inner exception.
						throw new InvalidOperationException($"Error in build up propertydefinitions based on defined and maybe overridden propertydefinitions", ex);
					}
				}

				#endregion
			}

			// Always returns true; failures surface only as exceptions.
			return true;
		}

		/// <summary>
		/// Returns the original value unless the override attribute exists on the property and its
		/// AttributePropertySet marks propertyName as set; then the same-named property is read
		/// from the attribute. Example: CanPut true, with the attribute flagging CanPut and holding
		/// false, gives false; without the flag it stays true. Casting a null original works for
		/// string but would throw for bool.
		/// </summary>
		private T ResolvePropertyOverrideValue<T>(PropertyInfo overrideFlaggedpropertyInfo, object originValue, string propertyName)
		{
			if (overrideFlaggedpropertyInfo == null)
			{
				return (T)originValue;
			}

			PropertyDefinitionOverrideDataresourcePartsAttribute attrib = (PropertyDefinitionOverrideDataresourcePartsAttribute)overrideFlaggedpropertyInfo.GetCustomAttributes(typeof(PropertyDefinitionOverrideDataresourcePartsAttribute), false).FirstOrDefault();
			// The per-name flag separates a value the attribute explicitly sets from a default it
			// merely carries.
			if (attrib != null && attrib.AttributePropertySet[propertyName])
			{
				// GetPropValue returns default(T) when the attribute has no such property or its
				// value is null, e.g. a null Label override yields null.
				return attrib.GetPropValue<T>(propertyName);
			}

			DevInternalLogger.LogVerbose(() => $"{nameof(SpecificResourceFactory)}: ResolvePropertyOverrideValue > Override attribute does not exist!");

			return (T)originValue;
		}
    }
}
