/*
 * Registers, through its MEF export, a second contract provider that mirrors the generic one but
 * serves the change-tracking resources. Its endpoints send resource requests to the tracking
 * handler, and its schema is filled by the shared GenericResourceTrackingFactory singleton. Its
 * own Name and Namespace keep this contract apart from the non-tracking one. GetDatasets passes
 * the offered datasets through unchanged, and SchemaIsChanged always answers false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Reflection;
using VelbeRo.OL.SData.SageCRMIntegration.Helper;
using VelbeRo.OL.SData.SageCRMIntegration.Helper.Factories;
using VelbeRo.OL.SData.SageCRMIntegration.ResourceHandler;
using VelbeRo.OL.SData.SageCRMIntegration.SchemaHandler;
using Sagede.ApplicationServer.OfficeLine;
using Sagede.Shared.SData;
using Sagede.Shared.SData.MetaData;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMIntegration.ContractProvider
{
    

    /// <summary>
    /// MEF exports this class under the same contract type as the non-tracking provider, so a
    /// container composing that contract sees both.
    /// </summary>
    [Export(typeof(ISDataContractProvider))]
    class SDataGenericTrackingContractProvider : ISDataContractProvider
    {
        public string Description => "Generisches Tabellen und Query SData Interface fuer externe Clients.";
        
        public IEnumerable<SDataDatasetDescription> GetDatasets(string application,
            IEnumerable<SDataDatasetDescription> availableDatasets)
        {
            // reicht alle aber im Kp.
            return availableDatasets;
        }

        public string Name => "SISOLSageCRMIntegrationTracking";

        public string Namespace => "http://schemas.vendor.example/VelbeRoOLSageCRMIntegrationTracking/2016";
        
        /// <summary>
        /// Returns a fresh list of three endpoints on each call. It also switches on the static
        /// FaultDetails flag of SDataConfigurationContext, which is read outside this class.
        /// </summary>
        public IEnumerable<ISDataEndpoint> GetEndpoints(out bool orderbyPriority)
        {
            SDataConfigurationContext.FaultDetails = true;
            var l = new List<ISDataEndpoint>();

            orderbyPriority = false;
            DevInternalLogger.LogVerbose(() => $"{Name}.{nameof(GetEndpoints)}: {nameof(VelbeRoSDataGenericResourceTrackingHandler)}.");
            var genericTrackingHandlerFactory = new SDataHandlerFactoryGeneric<VelbeRoSDataGenericResourceTrackingHandler>();

            // The all-entities and schema filters use the same handler types as the non-tracking
            // provider. Only the resource filter differs: it goes to the tracking handler factory.
            l.Add(new SDataEndpoint(SDataFilter.AllEntitiesFilter, new SDataHandlerFactoryGeneric<SDataIntermediateResourceHandler>()));
            l.Add(new SDataEndpoint(SDataFilter.SchemaFilter, new SDataHandlerFactoryGeneric<VelbeRoSchemaHandler>()));
            l.Add(new SDataEndpoint(SDataFilter.ResourceFilter, genericTrackingHandlerFactory));

            return l;
        }

        public ISchemaInfo GetSchema(string datasetName)
        {
            DevInternalLogger.LogVerbose(() => $"{Name}.{nameof(GetSchema)}: {datasetName}.");
            var appVersion = ServiceContext.Current.Mandant.MultiUserServiceMainMandantIndependent.Parameters.ApplicationVersion;
            appVersion = appVersion.Substring(0, appVersion.LastIndexOf(".", StringComparison.Ordinal));
            var customerVersion = "1";
            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            string version = $"{appVersion}.{customerVersion}.{fvi.FileMinorPart}";
            DevInternalLogger.LogVerbose(() => $"{Name}.{nameof(GetSchema)}: Berechnete Schema/Contract Version {version}.");
            var i = new SchemaInfo();
            var sd = new SchemaDefinition();
            var cd = new ContractDefinition(Name);
            i.ContentType = SchemaContentType.JsonSchema;
            sd.TargetNamespace = Namespace;
            sd.Name = Name;
            try
            {
                // If the tracking factory fails, nothing is returned. The error is logged and
                // rethrown with the inner exception, or else the caught one, in the message text
                // only.
                SingletonBase<GenericResourceTrackingFactory>.Instance.StartBuildAll(sd, ServiceContext.Current.Mandant);
                cd.Version = version;
                cd.AddSchema(sd);
                i.Schema = cd;
                i.Version = version;
            }
            catch (Exception e)
            {
                DevInternalLogger.LogError(e.ToString());
                throw new Exception($"{Name}.{nameof(GetSchema)} failed. \r\n{e.InnerException ?? e}");
            }
            DevInternalLogger.LogVerbose(() => $"{Name}.{nameof(GetSchema)}: Schema aufgebaut.");
            return i;
        }

        /// <summary>
        /// No dataset is ever reported as changed, whatever version the caller holds.
        /// </summary>
        public bool SchemaIsChanged(string datasetName, string version)
        {
            return false;
        }
    }
}
