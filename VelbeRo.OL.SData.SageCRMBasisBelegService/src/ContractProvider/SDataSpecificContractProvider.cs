using System;
using System.Collections.Generic;
using System.Diagnostics;
using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper;
using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper.Factories;
using VelbeRo.OL.SData.SageCRMBasisBelegService.InternalLogger;
using VelbeRo.OL.SData.SageCRMBasisBelegService.ResourceHandler;
using VelbeRo.OL.SData.SageCRMBasisBelegService.SchemaHandler;
using Sagede.ApplicationServer.OfficeLine;
using Sagede.Shared.SData;
using Sagede.Shared.SData.MetaData;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.ContractProvider
{
    /// <summary>
    /// Serves as contract provider, endpoint catalog and schema provider for one contract; Name and
    /// Namespace identify it to clients.
    /// </summary>
    internal class SDataSpecificContractProvider : ISDataContractProvider, ISDataEndpointCatalog, ISchemaProvider
    {
        public string Description => "SData Interface fuer externe Clients. Separiert definierte Resourcen. ";
        public IEnumerable<SDataDatasetDescription> GetDatasets(string application, IEnumerable<SDataDatasetDescription> availableDatasets)
        {
            // Der Dataset-Provider prueft die installierten Rollen, der Contract-Provider wird nur fuer die Datasets aufgerufen, fuer die der Dataset-Provider zuvor die aktuelle Session autorisiert hat.
            // Er kann hier daher die jeweilige Menge noch einschraenken, erweitern oder unveraendert zurueckgeben
            return availableDatasets;
        }

        public string Name => "VelbeRoOLSageCRMIntegrationSpecific";

        public string Namespace => "http://schemas.vendor.example/VelbeRoOLSageCRMIntegrationSpecific/2016";

        /// <summary>
        /// The filters do not overlap, so endpoint order carries no meaning and orderbyPriority
        /// stays false.
        /// </summary>
        public IEnumerable<ISDataEndpoint> GetEndpoints(out bool orderbyPriority)
        {
            // Turns on fault details in the shared SData configuration context, so it affects
            // every request after the first endpoint lookup.
            SDataConfigurationContext.FaultDetails = true;
            // Der Contract-Provider liefert standardmaessig die fuer die Brokerinfrastruktur benoetigten Endpunkte an das SData-Framework. Ueblicherweise delegiert man diese Arbeit an einen Hilfsmanager der SDataFramework-Klasse,
            // der auch benutzt wird, wenn das SData-Dataset im Dataset-Provider bekannt ist, der dann automatisch eingesetzte Instanz bildet die Endpunkte zum Dataset und delegiert dabei an die Sagede-Infrastruktur
            // Hier verlassen wir uns daher nur bedingt auf diden SDataConfigurationManager
            var endpoints = new List<ISDataEndpoint>();
            orderbyPriority = false; // not needed here, since the sequences will not overlap

            DevInternalLogger.LogVerbose(() => $"{Name}.GetEndpoints: VelbeRoSDataSpecificResourceHandler.");

            var resourceHandlerFactory = new SDataHandlerFactoryGeneric<VelbeRoSDataSpecificResourceHandler>();
            // Each endpoint pairs a filter with a handler factory: all entities, the schema
            // request and single resources each go to their own handler type.
            endpoints.Add(new SDataEndpoint(SDataFilter.AllEntitiesFilter, new SDataHandlerFactoryGeneric<SDataIntermediateResourceHandler>()));
            endpoints.Add(new SDataEndpoint(SDataFilter.SchemaFilter, new SDataHandlerFactoryGeneric<VelbeRoSchemaHandler>()));
            endpoints.Add(new SDataEndpoint(SDataFilter.ResourceFilter, resourceHandlerFactory));

            return endpoints;
        }

      
        public ISchemaInfo GetSchema(string datasetName)
        {
            DevInternalLogger.LogVerbose(() => $"{Name}.GetSchema: {datasetName}.");
            var version = ServiceContext.Current.Mandant.MultiUserServiceMainMandantIndependent.Parameters.ApplicationVersion;
            // LastIndexOf returns -1 when the version has no dot, and Substring then throws.
            version = version.Substring(0, version.LastIndexOf(".", StringComparison.Ordinal));
            var revisionnumber = "1";
            var fileVersion = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            var contractVersion = string.Format("{0}.{1}.{2}", version, revisionnumber, fileVersion.FileMinorPart);
            DevInternalLogger.LogVerbose(() => $"{Name}.GetSchema: Berechnete Schema/Contract Version {contractVersion}.");

            // Create and initialize the top-level ISchemaInfo interface
            var schemaDescription = new SchemaInfo();
            // Create the schema definition (we have only one for our purpose, but several layered schemas are possible)
            var schemaDefn = new SchemaDefinition();
            // Create the contract definition - the main part of the schema definition
            var contractDefn = new ContractDefinition(Name);
            schemaDescription.ContentType = SchemaContentType.Both;

            // Fill in values for the contract definition
            schemaDefn.TargetNamespace = this.Namespace;
            schemaDefn.Name = this.Name;
            try
            {
                // The resources must be built into the schema definition before it is added to the
                // contract, because the contract takes the finished definition.
                SpecificResourceFactory.Instance.StartBuildAll(schemaDefn);
                contractDefn.Version = contractVersion;
                contractDefn.AddSchema(schemaDefn);

                // Fill in the top-level interface
                schemaDescription.Schema = contractDefn;
                // Schema and contract carry the same version, so a client sees a single version
                // number.
                schemaDescription.Version = contractVersion;
            }
            catch (Exception ex)
            {
                DevInternalLogger.LogError(ex.ToString());
                // The rethrow keeps only the message text of the inner exception, or of the outer
                // one when there is none, so the full stack trace survives only in the error log.
                throw new Exception($"{Name}.GetSchema failed. \r\n{ex.InnerException ?? ex}");
            }
            DevInternalLogger.LogVerbose(() => $"{Name}.GetSchema: Schema aufgebaut.");

            return schemaDescription;
        }


        /// <summary>
        /// Nur fuer Dataset-Provider relevant, die ueber SetContractHash eine Hashkennung zwischenspeichern, um zu erkennen, ob sich der Contract fuer eine Datasetversion geaendert hat (und so ein Client neu syncronisieren muss)
        /// Muss hier jedoch implementiert werden, wenn ein zustandsbehafteted ContractProvider verwendet wird
        /// </summary>
        public bool SchemaIsChanged(string datasetName, string version)
        {
            // The contract is rebuilt on each request and nothing is cached here, so it never
            // reports a changed schema.
            return false;
        }
    }
}
