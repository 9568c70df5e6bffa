/*
 * Publishes an SData contract whose resources are built by GenericResourceFactory. The SData host
 * asks it for endpoints, which send entity-list, schema and resource requests to their handler
 * factories. It also asks for the schema, which is built fresh into a new SchemaDefinition on each
 * GetSchema call. Name becomes the contract and schema name and Namespace the schema's target
 * namespace, so changing either changes how clients address the contract.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Reflection;
using System.Runtime;
using Sagede.ApplicationServer.OfficeLine;
using Sagede.Shared.SData;
using Sagede.Shared.SData.MetaData;
using Sagede.Shared.SData.Schema;
using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper;
using VelbeRo.OL.SData.SageCRMIntegration.Helper.Factories;
using VelbeRo.OL.SData.SageCRMBasisBelegService.InternalLogger;
using VelbeRo.OL.SData.SageCRMIntegration.ResourceHandler;
using VelbeRo.OL.SData.SageCRMIntegration.SchemaHandler;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.ContractProvider
{
    /// <summary>
    /// Exported under ISDataContractProvider through MEF, so the composition container finds it by
    /// this attribute and no explicit registration is needed.
    /// </summary>
    [Export(typeof(ISDataContractProvider))]
    internal class SDataGenericContractProvider : ISDataContractProvider
    {
        public string Description
        {
            get { return "VELTEVIK SData Interface. Liefert Resourcen für die einfache Belegerstellung."; }
        }

        /// <summary>
        /// Passes the host's dataset list through unchanged; this contract neither adds nor hides
        /// datasets.
        /// </summary>
        public IEnumerable<SDataDatasetDescription> GetDatasets(string application, IEnumerable<SDataDatasetDescription> availableDatasets)
        {
            return availableDatasets;
        }

        public string Name
        {
            get { return "SISOLSageCRMBelegServicesResources"; }
        }

        public string Namespace
        {
            get { return "http://schemas.velbero.example/SISOLSageCRMBelegServicesResources/2016"; }
        }

        public IEnumerable<ISDataEndpoint> GetEndpoints(out bool orderbyPriority)
        {
            // Set again on every call before any endpoint is built; it is a property of
            // SDataConfigurationContext, not of this provider instance.
            SDataConfigurationContext.FaultDetails = true;

            List<ISDataEndpoint> points = new List<ISDataEndpoint>();

            orderbyPriority = false;

            DevInternalLogger.LogVerbose(() => string.Format("{0}.GetEndpoints: SDataGenericResourceHandler.", Name));

            // Only the resource endpoint uses a handler specific to this contract; the
            // all-entities and schema handlers are the same types the other providers register.
            SDataHandlerFactoryGeneric<VelbeRoSDataGenericResourceHandler> handlerFactoryGenericResource = new SDataHandlerFactoryGeneric<VelbeRoSDataGenericResourceHandler>();

            // Exactly three endpoints, one per filter: all entities, schema and resources.
            points.Add(new SDataEndpoint(SDataFilter.AllEntitiesFilter, new SDataHandlerFactoryGeneric<SDataIntermediateResourceHandler>()));
            points.Add(new SDataEndpoint(SDataFilter.SchemaFilter, new SDataHandlerFactoryGeneric<VelbeRoSchemaHandler>()));
            points.Add(new SDataEndpoint(SDataFilter.ResourceFilter, handlerFactoryGenericResource));
         
            return points;
        }


        public ISchemaInfo GetSchema(string datasetName)
        {
            DevInternalLogger.LogVerbose(() => string.Format("{0}.GetSchema: {1}.", Name, datasetName));

            string currentVersion = ServiceContext.Current.Mandant.MultiUserServiceMainMandantIndependent.Parameters.ApplicationVersion;

            currentVersion = currentVersion.Substring(0, currentVersion.LastIndexOf(".", StringComparison.Ordinal));

            string liveUpdateSchemaVersion = "1";

            // Assembly schema bauen
            FileVersionInfo assemblyFVI = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            string schemaAssemblyVersion = assemblyFVI.FileMinorPart.ToString(System.Globalization.CultureInfo.InvariantCulture);

            string version = string.Format("{0}.{1}.{2}", currentVersion, liveUpdateSchemaVersion, schemaAssemblyVersion);

            DevInternalLogger.LogVerbose(() => string.Format("{0}.GetSchema: Berechnete Schema/Contract Version {1}.", Name, version));

            SchemaInfo schemaInfo = new SchemaInfo();

            SchemaDefinition schema = new SchemaDefinition();
            ContractDefinition contract = new ContractDefinition(Name);

            schemaInfo.ContentType = SchemaContentType.SDataSchema;

            schema.TargetNamespace = Namespace;
            schema.Name = Name;

            try
            {
                // Fills schema for the current Mandant; contract and schemaInfo receive version
                // and schema only after this returns, so a failure here leaves schemaInfo without
                // a schema.
                GenericResourceFactory.Instance.StartBuildAll(schema, ServiceContext.Current.Mandant);

                contract.Version = version;
                contract.AddSchema(schema);

                schemaInfo.Schema = contract;
                schemaInfo.Version = version;
            }
            catch (Exception e)
            {
                DevInternalLogger.LogError(e.ToString());
                // The original exception is logged in full, then replaced by a plain Exception
                // whose message holds the provider name and the text of the inner exception if
                // there is one; the original object is not attached as InnerException.
                throw new Exception(string.Format("{0}.GetSchema failed. \r\n{1}", Name, (e.InnerException ?? e)));
            }

            DevInternalLogger.LogVerbose(() => string.Format("{0}.GetSchema: Schema aufgebaut.", Name));

            return schemaInfo;
        }

        /// <summary>
        /// Always false for any dataset and version passed in.
        /// </summary>
        public bool SchemaIsChanged(string datasetName, string version)
        {
            return false;
        }
    }
}
