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
    internal class SDataSpecificContractProvider : ISDataContractProvider
    {
        /// <summary>
        /// This class has no Export attribute, so MEF attribute discovery does not pick it up,
        /// unlike the other two providers.
        /// </summary>
        public string Description
        {
            get { return "SData Interface fuer externe Clients. Separiert definierte Resourcen. ";}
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
                return "SymelorSOLSageCRMIntegrationSpecific"; 
            }
        }

        public string Namespace
        {
            get
            {
                return "http://schemas.velbero.de/SISOLSageCRMBasisBelegServices/2016";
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
            SDataConfigurationContext.FaultDetails = true; // Erweiterte Fehlerdiagnostik. Muss bei Devliveries true sein. 
            var endpoints = new List<ISDataEndpoint>();

            orderbyPriority = false;    // endpoints sind nicht priorisiert und unique.

            DevInternalLogger.LogVerbose(() => string.Format("{0}.GetEndpoints: garvitraSDataSpecificResourceHandler.", Name));
            var resourceHandlerFactory = new SDataHandlerFactoryGeneric<VelbeRoSDataSpecificResourceHandler>();

            // Standard SData Endpoints (notwendig?) 
            endpoints.Add(new SDataEndpoint(SDataFilter.AllEntitiesFilter, new SDataHandlerFactoryGeneric<SDataIntermediateResourceHandler>()));
            endpoints.Add(new SDataEndpoint(SDataFilter.SchemaFilter, new SDataHandlerFactoryGeneric<OLSageCRMIntegrationSchemaHandler>()));

            // Nutzung OL-Ressource/Schema (für die Service Basis notwendig?)
            endpoints.Add(new SDataEndpoint(SDataFilter.ResourceFilter, resourceHandlerFactory));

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
            // For example "8.0.1" + "1" + minor 5 gives "8.0.1.1.5". All three providers compute
            // this from the same sources, so they report the same version.
            var version2 = string.Format("{0}.{1}.{2}", version, release, buildInfo.FileMinorPart);
            DevInternalLogger.LogVerbose(() => string.Format("{0}.GetSchema: Berechnete Schema/Contract Version {1}.", Name, version2));

            var schemaInfo = new SchemaInfo();
            var schemaDef = new SchemaDefinition();
            var contractDef = new ContractDefinition(Name);

            // Schema seitig nur Typisierungen (und XSDs) aktueller Bauart aus dem aktiven Dienst (hier: siSdataIntegrationService)

            schemaInfo.ContentType = SchemaContentType.ExtensionContractTypes;
            schemaDef.TargetNamespace = Namespace;
            schemaDef.Name = Name;
            try
            {
                // Unlike the other two providers, this build call receives no Mandant.
                SpecificResourceFactory.Instance.StartBuildAll(schemaDef);
                contractDef.Version = version2;
                contractDef.AddSchema(schemaDef);

                schemaInfo.Schema = contractDef;
                schemaInfo.Version = version2;
            }
            catch (Exception e)
            {
                DevInternalLogger.LogError(e.ToString());
                // The inner exception's text is used if present, otherwise the caught exception's.
                // The original object is not attached.
                throw new Exception(String.Format("{0}.GetSchema failed. \r\n", Name) + (e.InnerException ?? e));
            }
            DevInternalLogger.LogVerbose(() => string.Format("{0}.GetSchema: Schema aufgebaut.", Name));
            return schemaInfo;
        }
        /// <summary>
        /// Die Gültigkeit des gelieferen Schemas wird nach derzeitigem Stand nicht geprüft.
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
