/*
 * Publishes a second SData contract provider for explicitly defined resources, set up like the
 * service provider but without a service endpoint. GetEndpoints returns three endpoints: all
 * entities, schema, and resources, the last backed by the specific resource handler. GetSchema
 * computes the version string the same way. It has the specific resource factory singleton build
 * the schema definition, passing no Mandant, and wraps the result in a contract named after Name.
 * Datasets pass through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Sagede.ApplicationServer.OfficeLine;
using VelbeRo.OL.SData.SolriNix.Helper;
using Sagede.Shared.SData;
using Sagede.Shared.SData.MetaData;
using Sagede.Shared.SData.Schema;
using VelbeRo.OL.SData.SolriNix.Helper.Factories;
using VelbeRo.OL.SData.SolriNix.InternalLogger;
using VelbeRo.OL.SData.SolriNix.ResourceHandler;
using VelbeRo.OL.SData.SolriNix.SchemaHandler;

namespace VelbeRo.OL.SData.SolriNix.ContractProvider
{
    public class SDataSpecificContractProvider : ISDataContractProvider
    {
        public string Description { get { return "VelbeRo. OL Interface für die BDE Anbindung. Explicit definierte Resourcen."; } }
        public IEnumerable<SDataDatasetDescription> GetDatasets(string application, IEnumerable<SDataDatasetDescription> availableDatasets)
        {
            return availableDatasets;
        }
        public string Name { get { return "VelbeRoOLBDEResourcesSpecific"; } }
        public string Namespace { get { return "http://schemas.velbero.example/" + Name + "/2016"; } }
        public IEnumerable<ISDataEndpoint> GetEndpoints(out bool orderbyPriority)
        {
            // Sets the same shared fault-detail flag as the service provider, on every call.
            SDataConfigurationContext.FaultDetails = true;

            var endpointList = new List<ISDataEndpoint>();
            orderbyPriority = false;
            DevInternalLogger.LogVerbose(() => string.Format("{0}.GetEndpoints: {1}Handler.", Name, Name));
            // Despite its name, this factory creates the specific resource handler and is bound to
            // the resource filter.
            var serviceFactory = new SDataHandlerFactoryGeneric<VelbeRoSDataSpecificResourceHandler>();

            endpointList.Add(new SDataEndpoint(SDataFilter.AllEntitiesFilter, new SDataHandlerFactoryGeneric<SDataIntermediateResourceHandler>()));
            endpointList.Add(new SDataEndpoint(SDataFilter.SchemaFilter, new SDataHandlerFactoryGeneric<VelbeRoSchemaHandler>()));
            endpointList.Add(new SDataEndpoint(SDataFilter.ResourceFilter, serviceFactory));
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
            // Joins the cut version, a fixed "1" and the assembly's file minor part, for example
            // "9.0.3.1.4".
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
                // Unlike the service provider, the build here receives only the schema definition.
                SingletonBase<SpecificResourceFactory>.Instance.StartBuildAll(schemaDefinition);
                contractDefinition.Version = version;
                contractDefinition.AddSchema(schemaDefinition);
                schemaInfo.Schema = contractDefinition;
                schemaInfo.Version = version;
            }
            catch (Exception ex)
            {
                DevInternalLogger.LogError(ex.ToString());
                // The message always appends the inner exception's text, whatever the caught
                // exception was.
                throw new Exception(string.Format("{0}.GetSchema failed. \r\n", Name) + ex.InnerException);
            }
            DevInternalLogger.LogVerbose(() => string.Format("{0}.GetSchema: Schema aufgebaut.", Name));
            return schemaInfo;
        }

        public bool SchemaIsChanged(string datasetName, string version)
        {
            // Always reports the schema as unchanged.
            return false;
        }
    }
}
