using System.ComponentModel.Composition;
using System.Resources;
using Sagede.Shared.SData;
using Sagede.Shared.SData.MetaData;
using Sagede.Shared.SData.Providers;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService
{
    using System;
    using System.Collections.Generic;
    using Sagede.ApplicationServer.OfficeLine;


    using Helper.Factories;



    using Sagede.Core.Versioning;

    using Sagede.Shared.SData.Attributes;
    using Sagede.Shared.SData.Schema.ServiceContract;

    /// <summary>
    /// Diese Klasse implementiert IExtensionContractProvider für Koordination aller Contract/Schema Aspekte für SData 2.0
    /// 
    /// Implementierung ist hinterlegt für Version neben Implementierung für SData1.0. Es wird die Assemblyversion
    /// für den SData 1.0 Service verwendet.
    /// 
    /// Implementiert in Version exakt für IExtensionContractProvider.
    /// </summary>
    [Export(typeof(ISDataContractProvider))]
    internal class SDataGenericContractProvider : ISDataContractProvider
    {
        public string Description
        {
            get { return "VELTEVIK SData Interface. Liefert Resourcen für die einfache Belegerstellung.";}
        }
        #region ISDataEndpointCatalog Members

        public IEnumerable<SDataDatasetDescription> GetDatasets(string application, IEnumerable<SDataDatasetDescription> availableDatasets)
        {
            return availableDatasets;
        }

        #endregion

        #region Members
        public String Name
        {
            get 
            {
                return "SISOLSageCRMBelegServicesResources";
            }
        }

        public string Namespace
        {
            get
            {
                return "http://schemas.velbero.de/SISOLSageCRMBelegServicesResources/2016";
            }
        }
        #endregion

        /// <summary>
        /// Schlanker Contract Provider (Default).
        /// Liefert die statisch vordefinierten Ressourcen inkl. Schema.
        /// Es ist kein Trigger für die Inhalte (Resourcen) der SData Datenstrukturen verfügbar.
        /// </summary>
        /// <param name="orderbyPriority"></param>
        /// <returns></returns>
        public IEnumerable<ISDataEndpoint> GetEndpoints(out bool orderbyPriority) 
        {
            // This sets a process-wide static flag, not a per-provider one.
            SDataConfigurationContext.FaultDetails = true; // Erweiterte Fehlerdiagnostik. Muss bei Devliveries true sein. 
            var endpoints = new List<ISDataEndpoint>();

            // Endpoints are not prioritised, so the three filters below must stay distinct.
            orderbyPriority = false;    // endpoints sind nicht priorisiert und unique.

            DevInternalLogger.LogVerbose(() => string.Format("{0}.GetEndpoints: SDataGenericResourceHandler.", Name));
            var resourceHandlerFactory = new SDataHandlerFactoryGeneric<VelbeRoSDataGenericResourceHandler>();

            // Standard SData Endpoints (notwendig?) 
            endpoints.Add(new SDataEndpoint(SDataFilter.AllEntitiesFilter, new SDataHandlerFactoryGeneric<SDataIntermediateResourceHandler>()));
            endpoints.Add(new SDataEndpoint(SDataFilter.SchemaFilter, new SDataHandlerFactoryGeneric<OLSageCRMIntegrationSchemaHandler>()));

            // Nutzung OL-Ressource/Schema (für die Service Basis notwendig?)
            endpoints.Add(new SDataEndpoint(SDataFilter.ResourceFilter, resourceHandlerFactory));

            // Unlike the service provider, this one exposes no service endpoint, only schema and
            // resource endpoints.
            return endpoints;
        }
 
        /// <summary>
        /// Generischer Schema Provider. Erstellt überall Schema aller verfügbaren Datencontracts.
        /// </summary>
        /// <param name="datasetName">Derzeit nicht unterstützt. Ggf. für konkrete Datentypinformation</param>
        /// <returns></returns>
        public ISchemaInfo GetSchema(string datasetName)
        {
            DevInternalLogger.LogVerbose(() => string.Format("{0}.GetSchema: {1}.", Name, datasetName));
            var version = ServiceContext.Current.Mandant.MultiUserServiceMainMandantIndependent.Parameters.ApplicationVersion;
            version = version.Substring(0, version.LastIndexOf(".", StringComparison.Ordinal));
            var release = "1";
            var buildInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // The version is built as in the service provider, for example "8.0.1" + "1" + minor 5
            // gives "8.0.1.1.5". It must match wherever clients compare contract versions.
            var version2 = string.Format("{0}.{1}.{2}", version, release, buildInfo.FileMinorPart);
            DevInternalLogger.LogVerbose(() => string.Format("{0}.GetSchema: Berechnete Schema/Contract Version {1}.", Name, version2));

            var schemaInfo = new SchemaInfo();
            var schemaDef = new SchemaDefinition();
            var contractDef = new ContractDefinition(Name);

            // Schema seitig nur Typisierungen (und XSDs) aktueller Bauart im aktuellen Client Dienst

            schemaInfo.ContentType = SchemaContentType.ExtensionContractTypes;
            schemaDef.TargetNamespace = Namespace;
            schemaDef.Name = Name;
            try
            {
                GenericResourceFactory.Instance.StartBuildAll(schemaDef, ServiceContext.Current.Mandant);
                contractDef.Version = version2;
                contractDef.AddSchema(schemaDef);

                schemaInfo.Schema = contractDef;
                schemaInfo.Version = version2;
            }
            catch (Exception e)
            {
                DevInternalLogger.LogError(e.ToString());
                // The message carries the inner exception if there is one, otherwise the caught
                // exception. The full original is only in the error log.
                throw new Exception(String.Format("{0}.GetSchema failed. \r\n", Name) + (e.InnerException ?? e));
            }
            DevInternalLogger.LogVerbose(() => string.Format("{0}.GetSchema: Schema aufgebaut.", Name));
            return schemaInfo;
        }

        /// <summary>
        /// Die Gültigkeit des gelieferen Schemas wird derzeit nicht geprüft.
        /// </summary>
        /// <param name="datasetName"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public bool SchemaIsChanged(string datasetName, string version)
        {
            // Always false, so the schema is never reported as changed.
            return false;
        }
    }
}
