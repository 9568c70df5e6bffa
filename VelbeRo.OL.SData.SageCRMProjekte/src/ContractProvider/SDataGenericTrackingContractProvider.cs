/*
 * Exported through MEF as an SData contract provider, this class gives the host a contract name, a
 * namespace, a set of endpoints and an OData schema. GetEndpoints binds three filters to handler
 * factories. GetSchema has a shared factory singleton fill a schema definition from this assembly,
 * stamps it with a computed version and wraps it in a contract. SchemaIsChanged returns false, so
 * the provider never signals a schema change. Name and Namespace feed both the schema and the log
 * messages.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Reflection;
using VelbeRo.OL.SData.Shared;
using VelbeRo.OL.SData.Shared.Factories;
using VelbeRo.OL.SData.Shared.InternalLogger;
using Sagede.ApplicationServer.OfficeLine;
using Sagede.Shared.SData;
using Sagede.Shared.SData.MetaData;
using Sagede.Shared.SData.Schema;
using VelbeRo.OL.SData.SageCRMProjekte.ResourceHandler;
using VelbeRo.OL.SData.SageCRMProjekte;

namespace VelbeRo.OL.SData.SageCRMProjekte.ContractProvider
{
    // contract based on the definitions of GenericResourceTrackingBase
    [Export(typeof(ISDataContractProvider))]
    internal class SDataGenericTrackingContractProvider : ISDataContractProvider
    {
        public string Description
        {
            get
            {
                return "VELTEVIK. OL Tracking Interface für projektrelevante Resourcen.";
            }
        }

        /// <summary>
        /// Passes the host's datasets through unchanged, with no filtering or additions.
        /// </summary>
        public System.Collections.Generic.IEnumerable<SDataDatasetDescription> GetDatasets(string application, System.Collections.Generic.IEnumerable<SDataDatasetDescription> availableDatasets)
        {
            return availableDatasets;
        }

        public string Name
        {
            get
            {
                return "SISOLSageCRMProjektTrackingResources";
            }
        }

        public string Namespace
        {
            get
            {
                return "http://schemas.vendor.example/SISOLSageCRMProjektTrackingResources/2017";
            }
        }

        public System.Collections.Generic.IEnumerable<ISDataEndpoint> GetEndpoints(out bool orderbyPriority)
        {
            // Sets a static configuration flag, so it applies beyond this provider and is set
            // again on every call.
            SDataConfigurationContext.FaultDetails = true;

            var list = new System.Collections.Generic.List<ISDataEndpoint>();

            orderbyPriority = false;            // no ordering needed because of distinguished resource endpoints and metadata access (= schema provider), which is independent of the registered handle factory at the endpoint

            DevInternalLogger.LogVerbose(() => string.Format("{0}.GetEndpoints: {1}.", Name, "VelbeRoSDataGenericResourceTrackingHandler"));
            // The tracking handler factory is built here and used only for the resource endpoint
            // below.
            var handlerFactory = new SDataHandlerFactoryGeneric<VelbeRoSDataGenericResourceTrackingHandler>();

            list.Add(new SDataEndpoint(SDataFilter.AllEntitiesFilter, new SDataHandlerFactoryGeneric<SDataIntermediateResourceHandler>()));                                    // endpoint that only aborts an OData request that uses the OData metadata resource: $metadata
            list.Add(new SDataEndpoint(SDataFilter.SchemaFilter, new SDataHandlerFactoryGeneric<VelbeRo.OL.SData.Shared.SchemaHandler.VelbeRoSchemaHandler>()));                // endpoint for the standard SData metadata resource
            list.Add(new SDataEndpoint(SDataFilter.ResourceFilter, handlerFactory));                                                                                       // endpoint for the defined resources
            return list;
        }

        /// <summary>
        /// The version is computed on every call from the application version and this assembly's
        /// file version.
        /// </summary>
        public ISchemaInfo GetSchema(string datasetName)
        {
            DevInternalLogger.LogVerbose(() => string.Format("{0}.GetSchema: {1}.", Name, datasetName));

            string applicationVersion = ServiceContext.Current.Mandant.MultiUserServiceMainMandantIndependent.Parameters.ApplicationVersion; 
            applicationVersion = applicationVersion.Substring(0, applicationVersion.LastIndexOf(".", System.StringComparison.Ordinal));
            string counter = "1";
            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(GetType().Assembly.Location);
            // With "9.0.2", counter "1" and file minor part 3, the version is "9.0.2.1.3".
            string version = string.Format("{0}.{1}.{2}", applicationVersion, counter, fileVersionInfo.FileMinorPart);
            DevInternalLogger.LogVerbose(() => string.Format("{0}.GetSchema: Berechnete Schema/Contract Version {1}.", Name, version));

            var schemaInfo = new SchemaInfo();
            var schemaDefinition = new SchemaDefinition();
            var contractDefinition = new ContractDefinition(Name);

            schemaInfo.ContentType = SchemaContentType.Odata;
            schemaDefinition.TargetNamespace = Namespace;
            schemaDefinition.Name = Name;

            try
            {
                // The factory fills schemaDefinition in place; the version and schema are attached
                // only after this build succeeds, so a failed build never returns a half-built
                // schemaInfo.
                GenericCustomResourceTrackingFactory.Instance.StartBuildAll(schemaDefinition, ServiceContext.Current.Mandant, GetType().Assembly);

                contractDefinition.Version = version;
                contractDefinition.AddSchema(schemaDefinition);
                schemaInfo.Schema = contractDefinition;
                schemaInfo.Version = version;
            }
            catch (Exception e)
            {
                DevInternalLogger.LogError(e.ToString());
                // The full exception is logged first; the new message carries the inner
                // exception's text when there is one, else the caught exception's.
                throw new Exception(string.Format("{0}.GetSchema failed. \r\n{1}", Name, (e.InnerException ?? e)));
            }

            DevInternalLogger.LogVerbose(() => string.Format("{0}.GetSchema: Schema aufgebaut.", Name));
            return schemaInfo;
        }

        public bool SchemaIsChanged(string datasetName, string version)
        {
            return false;       // OfficeLine contract reset after metadata change caching problem: minFileMinorPart set manually
        }
    }
}
