/*
 * Publishes an SData contract provider that routes all-entity, schema, resource and service
 * requests to their handler factories and builds its schema on request. GetEndpoints returns four
 * endpoints, each pairing a filter with a generic handler factory, with priority ordering turned
 * off. GetSchema derives a contract version from the application version and this assembly's file
 * version. It then has the service factory singleton build the schema definition for the current
 * Mandant and wraps it in a contract named after Name. Datasets pass through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Sagede.ApplicationServer.OfficeLine;
using Sagede.Shared.SData;
using Sagede.Shared.SData.MetaData;
using Sagede.Shared.SData.Schema;
using VelbeRo.OL.SData.SolriNix.Helper;
using VelbeRo.OL.SData.SolriNix.Helper.Factories;
using VelbeRo.OL.SData.SolriNix.InternalLogger;
using VelbeRo.OL.SData.SolriNix.ResourceHandler;
using VelbeRo.OL.SData.SolriNix.SchemaHandler;
using VelbeRo.OL.SData.SolriNix.ServiceHandler;

namespace VelbeRo.OL.SData.SolriNix.ContractProvider
{
    public class SDataServiceContractProvider : ISDataContractProvider
    {
        public string Description { get { return "VelbeRo. OL Interface für die BDE Anbindung. Services"; } }
        /// <summary>
        /// Returns the caller's dataset list exactly as given, adding or removing nothing.
        /// </summary>
        public IEnumerable<SDataDatasetDescription> GetDatasets(string application, IEnumerable<SDataDatasetDescription> availableDatasets)
        {
            return availableDatasets;
        }
        public string Name { get { return "VelbeRoOLBDEServices"; } }
        /// <summary>
        /// The namespace is composed from Name, so renaming the provider also changes the schema's
        /// target namespace.
        /// </summary>
        public string Namespace { get { return "http://schemas.velbero.example/" + Name + "/2016"; } }
        public IEnumerable<ISDataEndpoint> GetEndpoints(out bool orderbyPriority)
        {
            // Sets fault details in the shared configuration context on every call, before any
            // endpoint is built.
            SDataConfigurationContext.FaultDetails = true;

            var endpointList = new List<ISDataEndpoint>();
            // The out flag is set to false, so the endpoints are not ordered by priority.
            orderbyPriority = false;
            DevInternalLogger.LogVerbose(() => string.Format("{0}.GetEndpoints: {1}sHandler.", Name, Name));
            var serviceFactory = new SDataHandlerFactoryGeneric<VelbeRoSDataServiceHandler>();

            DevInternalLogger.LogVerbose(() => string.Format("{0}.GetEndpoints: SDataServiceResourceHandler.", Name));
            var serviceResourceFactory = new SDataHandlerFactoryGeneric<VelbeRoSDataServiceResourceHandler>();

            // All-entity requests go to the intermediate resource handler and schema requests to
            // the schema handler; resource and service requests use the factories created above.
            endpointList.Add(new SDataEndpoint(SDataFilter.AllEntitiesFilter, new SDataHandlerFactoryGeneric<SDataIntermediateResourceHandler>()));
            endpointList.Add(new SDataEndpoint(SDataFilter.SchemaFilter, new SDataHandlerFactoryGeneric<VelbeRoSchemaHandler>()));
            endpointList.Add(new SDataEndpoint(SDataFilter.ResourceFilter, serviceResourceFactory));
            endpointList.Add(new SDataEndpoint(SDataFilter.ServiceFilter, serviceFactory));
            return endpointList;
        }
        public ISchemaInfo GetSchema(string datasetName)
        {
            DevInternalLogger.LogVerbose(() => string.Format("{0}.GetSchema: {1}.", Name, datasetName));

            var versionSplitted = ServiceContext.Current.Mandant.MultiUserServiceMainMandantIndependent.Parameters.ApplicationVersion;
            versionSplitted = versionSplitted.Substring(0, versionSplitted.LastIndexOf(".", StringComparison.Ordinal));
            var orderBuildVersion = "1";

            var codeLocation = Assembly.GetExecutingAssembly().Location;
            var versionInfo = FileVersionInfo.GetVersionInfo(codeLocation);
            // With "9.0.3" and a file minor part of 4, the version is "9.0.3.1.4". The middle part
            // is always "1".
            var version = string.Format("{0}.{1}.{2}", versionSplitted, orderBuildVersion, versionInfo.FileMinorPart);

            DevInternalLogger.LogVerbose(() => string.Format("{0}.GetSchema: Berechnete Schema/Contract Version {1}.", Name, version));
            var schemaInfo = new SchemaInfo();

            // Build the schema and XSD representations.
            var schemaDefinition = new SchemaDefinition();
            var contractDefinition = new ContractDefinition(Name);

            schemaInfo.ContentType = SchemaContentType.All;  // str mit Definitionen, XML mit Definitionen
            schemaDefinition.TargetNamespace = Namespace;
            schemaDefinition.Name = Name;
            try
            {
                // The still-empty schema definition and the current Mandant are handed to the
                // singleton's build before the definition is attached to the contract.
                SingletonBase<ServiceFactory>.Instance.StartBuildAll(schemaDefinition, ServiceContext.Current.Mandant);
                contractDefinition.Version = version;
                contractDefinition.AddSchema(schemaDefinition);
                schemaInfo.Schema = contractDefinition;
                schemaInfo.Version = version;
            }
            catch (Exception ex)
            {
                DevInternalLogger.LogError(ex.ToString());
                // The new exception keeps only the text of the inner exception, or of the caught
                // one when there is none, and not the exception object itself.
                if (ex.InnerException == null)
                    throw new Exception(string.Format("{0}.GetSchema failed. \r\n", Name) + ex);
                throw new Exception(string.Format("{0}.GetSchema failed. \r\n", Name) + ex.InnerException);
            }
            DevInternalLogger.LogVerbose(() => string.Format("{0}.GetSchema: Schema aufgebaut.", Name));
            return schemaInfo;
        }

        public bool SchemaIsChanged(string datasetName, string version)
        {
            // Reports no change for any dataset or version.
            return false;
        }
    }
}
