using System.ComponentModel.Composition;
using System.Resources;
using Sagede.Shared.SData;
using Sagede.Shared.SData.MetaData;
using Sagede.Shared.SData.Providers;
using Sagede.Shared.SData.Schema;

namespace GarviTra.dev.SData.WebMde
{
    using System;
    using System.Collections.Generic;
    using Sagede.ApplicationServer.OfficeLine;

    using VelbeRo.OL.SData.SageCRMBasisBelegService;
    using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper.Factories;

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
    internal class SDataServiceContractProvider : ISDataContractProvider
    {
        public string Description
        {
            get { return "VELTEVIK SData Service zur Erstellung einfacher Belege. ";}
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
                return "SISOLSageCRMBelegServices";
            }
        }

        public string Namespace
        {
            get
            {
                return "http://schemas.velbero.de/SISOLSageCRMBelegServices/2016";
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
            // This sets a shared static setting on every call, so it affects every SData provider
            // in the process, not just this one.
            SDataConfigurationContext.FaultDetails = true; // Erweiterte Fehlerdiagnostik. Muss bei Devliveries true sein. 
            var endpoints = new List<ISDataEndpoint>();

            // The endpoint list is not ordered by priority, so each filter must stay unique across
            // the added endpoints.
            orderbyPriority = false;    // endpoints sind nicht priorisiert und unique.

            DevInternalLogger.LogVerbose(() => string.Format("{0}.GetEndpoints: SDataServiceHandler.", Name)); 
            var serviceHandlerFactory = new SDataHandlerFactoryGeneric<VelbeRoSDataServiceHandler>();

            DevInternalLogger.LogVerbose(() => string.Format("{0}.GetEndpoints: SDataServiceResourceHandler.", Name));
            var resourceHandlerFactory = new SDataHandlerFactoryGeneric<VelbeRoSDataServiceResourceHandler>();

            // Standard SData Endpoints (notwendig?) 
            endpoints.Add(new SDataEndpoint(SDataFilter.AllEntitiesFilter, new SDataHandlerFactoryGeneric<SDataIntermediateResourceHandler>()));
            endpoints.Add(new SDataEndpoint(SDataFilter.SchemaFilter, new SDataHandlerFactoryGeneric<OLSageCRMIntegrationSchemaHandler>()));

            // Nutzung OL-Ressource/Schema (für die Service Basis notwendig?)
            endpoints.Add(new SDataEndpoint(SDataFilter.ResourceFilter, resourceHandlerFactory));

            // Direkte Service-Implementierung ausschließlich mit ApiContracts
            endpoints.Add(new SDataEndpoint(SDataFilter.ServiceFilter, serviceHandlerFactory));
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
            // The contract version is the trimmed application version, the fixed release and this
            // assembly's file minor part. For example "8.0.1", "1" and 5 give "8.0.1.1.5". It
            // changes only when the application version or this assembly's minor file version
            // changes.
            var version2 = string.Format("{0}.{1}.{2}", version, release, buildInfo.FileMinorPart);
            DevInternalLogger.LogVerbose(() => string.Format("{0}.GetSchema: Berechnete Schema/Contract Version {1}.", Name, version2));

            var schemaInfo = new SchemaInfo();
            var schemaDef = new SchemaDefinition();
            var contractDef = new ContractDefinition(Name);

            // Schema seitig nur Typisierungen (und XSDs) aktueller Bauart im aktuellen Client Dienst (z.B. VeltevikSDataIntegrationService)

            schemaInfo.ContentType = SchemaContentType.ExtensionContractTypes;
            schemaDef.TargetNamespace = Namespace;
            schemaDef.Name = Name;
            // Version and schema are assigned only after StartBuildAll returns. A failure
            // therefore never hands out a half-filled SchemaInfo; it always ends in the rethrow
            // below.
            try
            {
                // Hinzunehmen des Schema Builders, jedoch ohnen entsprechenden Service (DLL Schnitt einfacher-SICHT?)
                ServiceFactory.Instance.StartBuildAll(schemaDef, ServiceContext.Current.Mandant);
                contractDef.Version = version2;
                contractDef.AddSchema(schemaDef);

                schemaInfo.Schema = contractDef;
                schemaInfo.Version = version2;
            }
            catch (Exception e)
            {
                DevInternalLogger.LogError(e.ToString());
                if (e.InnerException != null)
                {
                    // Only the inner exception's text goes into the new message; the outer
                    // exception is kept in the error log alone. The new exception carries no
                    // InnerException, so callers see the cause only as text.
                    throw new Exception(String.Format("{0}.GetSchema failed. \r\n", Name) + e.InnerException);
                }
                throw new Exception(String.Format("{0}.GetSchema failed. \r\n", Name) + e);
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
            // Always false, so a cached schema is never treated as stale, whatever version the
            // caller passes in.
            return false;
        }
    }
}
