/*
 * Publishes, through an MEF export, an SData contract whose resources are built at schema time
 * from database-defined custom data. The host asks GetEndpoints for the handlers that serve
 * requests and GetSchema for the contract description. Name and Namespace feed the contract and
 * schema identity and also prefix every log line. GetSchema derives a version from the host
 * application and this assembly, lets a shared factory singleton fill the schema definition, and
 * then wraps that definition in a contract of the same name.
 */
using VelbeRo.OL.SData.Shared;
using VelbeRo.OL.SData.Shared.Factories;
using System;
using System.Collections.Generic;
using Sagede.ApplicationServer.OfficeLine;
using VelbeRo.OL.SData.Shared.InternalLogger;
using Sagede.Shared.SData;
using Sagede.Shared.SData.Schema;
using Sagede.Shared.SData.Url;
using System.ComponentModel.Composition;
using Sagede.Shared.SData.MetaData;
using System.Reflection;
using VelbeRo.OL.SData.Shared.SchemaHandler;
using VelbeRo.OL.SData.CustomData.ResourceHandler;

namespace VelbeRo.OL.SData.CustomData.ContractProvider
{
	/// <summary>
	/// ContractProvider für allgemeine Datenbank.Custom-Daten.
	/// </summary>
	[Export(typeof(ISDataContractProvider))]
	class SDataGenericContractProvider : ISDataContractProvider
    {

		public string Description => "VELTEVIK SData Interface. Liefert benutzerdefinierte Resourcen aus Assemblies VelbeRo.OL.SData.CyneVo.Plugin.*";
		public IEnumerable<SDataDatasetDescription> GetDatasets(string application, IEnumerable<SDataDatasetDescription> availableDatasets)
        {
            // Passes the offered datasets through unchanged, so this provider neither adds nor
            // removes any.
            return availableDatasets;
        }

		/// <summary>
		/// Serves as the contract name, the schema name and the log prefix, so changing it renames
		/// both the contract and its schema.
		/// </summary>
		public string Name => "SISOLSageCRMCustomDataResources";
		public string Namespace => "http://schemas.vendor.example/SISOLSageCRMCustomDataResources/2017";

		/// <summary>
		/// Endpunkte/Handler die betrachtet werden sollen für den DataProvider.
		/// </summary>
		public IEnumerable<ISDataEndpoint> GetEndpoints(out bool orderbyPriority)
		{
			// This is a static setting on a shared configuration type, so it applies beyond the
			// endpoints built here.
			SDataConfigurationContext.FaultDetails = true;

			List<ISDataEndpoint> endpoints = new List<ISDataEndpoint>();
			orderbyPriority = false;

			DevInternalLogger.LogVerbose(() => $"{Name}.{nameof(GetEndpoints)}: {nameof(VelbeRoSDataGenericResourceHandler)}.");
			//Unterstützte Resources
			var velbeRoSDataGenericResourceHandler = new SDataHandlerFactoryGeneric<VelbeRoSDataGenericResourceHandler>();
			// Entity listings and schema requests go to fixed handlers, and only the
			// resource-level requests matched below reach the custom handler created above.
			endpoints.Add(new SDataEndpoint(SDataFilter.AllEntitiesFilter, new SDataHandlerFactoryGeneric<SDataIntermediateResourceHandler>()));
			endpoints.Add(new SDataEndpoint(SDataFilter.SchemaFilter, new SDataHandlerFactoryGeneric<VelbeRoSchemaHandler>()));

			const int anyTimeZonePriority = 1000;
			// Matches when the URL type is a collection entry, a resource count, a collection
			// entry count or an entity name, and tags this filter with priority 1000.
			var genericResources =
				new SDataOrAggregatingFilter(
					new SDataUriTypeFilter(SDataUrlType.CollectionEntry),
					new SDataUriTypeFilter(SDataUrlType.ResourceCount),
					new SDataUriTypeFilter(SDataUrlType.CollectionEntryCount),
					new SDataUriTypeFilter(SDataUrlType.EntityName))
				.SetPriority(anyTimeZonePriority);
			endpoints.Add(new SDataEndpoint(genericResources, velbeRoSDataGenericResourceHandler));

			return endpoints;
		}

		public ISchemaInfo GetSchema(string datasetName)
        {
	        DevInternalLogger.LogVerbose(() => $"{Name}.{nameof(GetSchema)}: {datasetName}.");

			//Suche die Version des Hauptprogramms
	        var versionApp = ServiceContext.Current.Mandant.MultiUserServiceMainMandantIndependent.Parameters.ApplicationVersion;

			//....ohne den letzten Packet-Teil
			versionApp = versionApp.Substring(0, versionApp.LastIndexOf(".", StringComparison.Ordinal));

			//Default für den VELTEVIK-Resourcehandler wäre: 1.11
			//siehe engine.config: <add key="OfficeLineSDataApplication.SISOLSageCRMCustomDataResources.Version" value="1.11" enabled="true"/>
			const string paketVersion = "1";
			var myVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(GetType().Assembly.Location);
			var version = $"{versionApp}.{paketVersion}.{myVersion.FileMinorPart}";
			DevInternalLogger.LogVerbose(() => $"{Name}.{nameof(GetSchema)}: Berechnete Schema/Contract Version {version}.");

			var schemaInfo = new SchemaInfo();
			var schemaDefinition = new SchemaDefinition();
			var contractDefinition = new ContractDefinition(Name);

			//Zwei Parameter sind wichtig - sie wirken auf die serverseitige Umsetzung der Daten
			schemaInfo.ContentType = SchemaContentType.Application; //Die Antwort ist <application/json>

			schemaDefinition.TargetNamespace = Namespace;
			schemaDefinition.Name = Name;

			// A failure while the factory fills the schema is logged in full and then replaced by
			// a plain Exception. Its message holds the inner exception text if there is one, and
			// the original exception is not kept as InnerException.
			try
			{
				//GenericResources aus Datenbank
				SingletonBase<GenericCustomResourceFactory>.Instance.StartBuildAll(schemaDefinition, ServiceContext.Current.Mandant, GetType().Assembly);

				// The contract and the returned schema info carry the same computed version.
				contractDefinition.Version = version;
				contractDefinition.AddSchema(schemaDefinition);

				schemaInfo.Schema = contractDefinition;

				schemaInfo.Version = version;
			}
			catch (Exception ex)
			{
		        DevInternalLogger.LogError(ex.ToString());
				throw new Exception($"{Name}.GetSchema failed. \r\n{ex.InnerException ?? ex}");
			}

			DevInternalLogger.LogVerbose(() => $"{Name}.{nameof(GetSchema)}: Schema aufgebaut.");
			return schemaInfo;
		}

		public bool SchemaIsChanged(string datasetName, string version)
		{
			// Reports the schema as unchanged for every dataset and version, so the computed
			// version is never compared here.
			return false;
		}
	}
}
