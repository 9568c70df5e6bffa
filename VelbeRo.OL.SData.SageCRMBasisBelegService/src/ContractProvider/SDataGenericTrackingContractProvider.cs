/*
 * Publishes a second SData contract, for tracking, built the same way as the generic one but with
 * VelbeRoSDataGenericResourceTrackingHandler on the resource endpoint and
 * GenericResourceTrackingFactory as the schema builder. GetEndpoints routes entity-list, schema
 * and resource requests to their handler factories. GetSchema derives a version string, builds a
 * fresh schema for the current Mandant and wraps it in a contract named after Name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Reflection;
using Sagede.ApplicationServer.OfficeLine;
using Sagede.Shared.SData;
using Sagede.Shared.SData.MetaData;
using Sagede.Shared.SData.Schema;
using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper;
using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper.Factories;
using VelbeRo.OL.SData.SageCRMBasisBelegService.InternalLogger;
using VelbeRo.OL.SData.SageCRMBasisBelegService.ResourceHandler;
using VelbeRo.OL.SData.SageCRMBasisBelegService.SchemaHandler;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.ContractProvider
{
    /// <summary>
    /// Has no Export attribute, so MEF attribute discovery does not pick it up the way it picks up
    /// the two exported providers.
    /// </summary>
    internal class SDataGenericTrackingContractProvider : ISDataContractProvider
    {
        public string Description
        {
            get { return "Generisches Tabellen und Query SData Interface fuer externe Clients."; }
        }

        public IEnumerable<SDataDatasetDescription> GetDatasets(string application, IEnumerable<SDataDatasetDescription> availableDatasets)
        {
            // Returns the host's datasets unchanged.
            return availableDatasets;
        }

        // Mit diesen Bezeichnern wird ein SData Contract angefragt
        public string Name
        {
            get { return "SISOLSageCRMIntegrationTracking"; }
        }

        public string Namespace
        {
            get { return "http://schemas.garvitra.example/SymelorSOLSageCRMIntegrationTracking/2014"; }
        }

        public IEnumerable<ISDataEndpoint> GetEndpoints(out bool orderbyPriority)
        {
            // Changes SDataConfigurationContext, not this instance, and is repeated on every call.
            SDataConfigurationContext.FaultDetails = true;

            List<ISDataEndpoint> points = new List<ISDataEndpoint>();

            // Endpoints are returned without asking for priority ordering.
            orderbyPriority = false;

            DevInternalLogger.LogVerbose(() => string.Format("{0}.GetEndpoints: {1}.", Name, "VelbeRoSDataGenericResourceTrackingHandler"));

            // The tracking resource handler is the only handler here that differs from the
            // exported generic provider.
            SDataHandlerFactoryGeneric<VelbeRoSDataGenericResourceTrackingHandler> handlerFactoryGenericResource = new SDataHandlerFactoryGeneric<VelbeRoSDataGenericResourceTrackingHandler>();

            points.Add(new SDataEndpoint(SDataFilter.AllEntitiesFilter, new SDataHandlerFactoryGeneric<SDataIntermediateResourceHandler>()));
            points.Add(new SDataEndpoint(SDataFilter.SchemaFilter, new SDataHandlerFactoryGeneric<VelbeRoSchemaHandler>()));
            // Resource requests go to the tracking handler; entity lists and schema requests use
            // the same handler types as the other providers.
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
            FileVersionInfo assemblyFVI =  FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            // FileMinorPart of the executing assembly's file version, formatted invariantly so the
            // version string does not depend on the server culture.
            string schemaAssemblyVersion = assemblyFVI.FileMinorPart.ToString(System.Globalization.CultureInfo.InvariantCulture);

            // Three parts joined by dots: trimmed application version, the fixed 1, and the
            // assembly minor part, e.g. 9.0.3 + 1 + 4 gives 9.0.3.1.4.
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
                // The tracking factory fills the schema; the version and schema are set on
                // contract and schemaInfo only if this call succeeds.
                GenericResourceTrackingFactory.Instance.StartBuildAll(schema, ServiceContext.Current.Mandant);

                contract.Version = version;
                contract.AddSchema(schema);

                schemaInfo.Schema = contract;
                schemaInfo.Version = version;
            }
            catch (Exception e)
            {
                DevInternalLogger.LogError(e.ToString());
                // Logs the full exception, then throws a new plain Exception carrying only text:
                // the provider name and the inner exception, or the exception itself when it has
                // none.
                throw new Exception(string.Format("{0}.GetSchema failed. \r\n{1}", Name, (e.InnerException ?? e)));
            }

            DevInternalLogger.LogVerbose(() => string.Format("{0}.GetSchema: Schema aufgebaut.", Name));
            return schemaInfo;
        }

        public bool SchemaIsChanged(string datasetName, string version)
        {
            // Always reports the schema as unchanged for every dataset and version.
            return false;
        }
    }
}
