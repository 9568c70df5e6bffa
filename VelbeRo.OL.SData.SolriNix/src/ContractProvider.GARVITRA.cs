using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.ComponentModel.Composition;
using VelbeRo.OL.SData.SolriNix.Helper;
using VelbeRo.OL.SData.SolriNix.Helper.Factories;
using Sagede.ApplicationServer.OfficeLine;
using Sagede.Core.Logging;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Data.Devices.Main;
using Sagede.Shared.SData;
using Sagede.Shared.SData.MetaData;
using Sagede.Shared.SData.Schema;


namespace VelbeRo.OL.SData.SolriNix
{
    /// <summary>
    /// Contract Provider für VELTEVIK.Garvitra. generic Trackingview 
    /// </summary>
    [Export(typeof(ISDataContractProvider))]
    internal class garvitraSDataGenericTrackingContractProvider : ISDataContractProvider, ISDataEndpointCatalog, Sagede.Shared.SData.Schema.ISchemaProvider
    {

        #region ISDataContractProvider Members

        public string Description
        {
            get { return "VELTEVIK. OL Tracking Interface für projektrelevante Resourcen."; }
        }

        public IEnumerable<SDataDatasetDescription> GetDatasets(string application, IEnumerable<SDataDatasetDescription> availableDatasets)
        {
            // Passes the offered datasets through unchanged and adds none.
            return availableDatasets;
        }

        #endregion

        #region ISDataEndpointCatalog Members

        public string Name
        {
            get { return "SISOLSageCRMProjektTrackingResources"; }
        }

        #endregion

        #region ISDataEndpointCatalog Members

        // Specify the location of the endpoint.  Make sure this is 
        // unique, a clear but permanent url location, and relevant 
        // to where the service is exposed.  It is somewhat arbitrary, 
        // but some random urls or random guids are common as well.
        public string Namespace
        {
            get { return "http://schemas.vendor.example/SISOLSageCRMProjektTrackingResources/2016"; }
        }

        public IEnumerable<ISDataEndpoint> GetEndpoints(out bool orderbyPriority)
        {
            // Turns on fault details in the global configuration context each time the endpoints
            // are requested.
            SDataConfigurationContext.FaultDetails = true;

            List<ISDataEndpoint> endpoints = new List<ISDataEndpoint>();

            // Do not order by priority.  Each endpoint should handle a different
            // url, so the order they are evaluated in does not matter.
            orderbyPriority = false;

            DevInternalLogger.LogVerbose(() => string.Format("SISOLSageCRMProjektTrackingResources.GetEndpoints: VelbeRoSDataGenericResourceTrackingHandler."));

            // The resource filter is served by the tracking handler. The base provider below uses
            // the non-tracking handler instead.
            SDataHandlerFactoryGeneric<VelbeRoSDataGenericResourceTrackingHandler> resourceHandlerFactory = new SDataHandlerFactoryGeneric<VelbeRoSDataGenericResourceTrackingHandler>();

            // Handler to allow us to work with the intermediate Resource handling.
            endpoints.Add(new SDataEndpoint(SDataFilter.AllEntitiesFilter, new SDataHandlerFactoryGeneric<SDataIntermediateResourceHandler>()));

            // Handler to allow us to work with the intermediate schema handling.
            // Da die Schemas hier dynamisch erzeugt werden (je nach aktuellem Kunden), muss als SchemaHandler dieser verwendet werden!
            endpoints.Add(new SDataEndpoint(SDataFilter.SchemaFilter, new SDataHandlerFactoryGeneric<OLSageCRMIntegrationSchemaHandler>()));

            // Handler for working with the project resources
            endpoints.Add(new SDataEndpoint(SDataFilter.ResourceFilter, resourceHandlerFactory));

            return endpoints;
        }

        #endregion

        #region ISchemaProvider Members

        /// <summary>
        /// Each call rebuilds the schema and recomputes its version. Nothing here caches the
        /// result.
        /// </summary>
        public ISchemaInfo GetSchema(string datasetName)
        {
            DevInternalLogger.LogVerbose(() => string.Format("SISOLSageCRMProjektTrackingResources.GetSchema: {0}.", datasetName));

            // Version-Berechnung:
            string versionafterDot = ServiceContext.Current.Mandant.MultiUserServiceMainMandantIndependent.Parameters.ApplicationVersion; 
            versionafterDot = versionafterDot.Substring(0,versionafterDot.LastIndexOf(".", StringComparison.Ordinal));
            string versionVELTEVIK = "1";
            FileVersionInfo fi = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            // The version is the shortened ERP version, the fixed add-on part and the minor part
            // of this assembly's file version. For example "8.0.1" with file version 2.3.x.x gives
            // "8.0.1.1.3".
            string version = string.Format("{0}.{1}.{2}", versionafterDot, versionVELTEVIK, fi.FileMinorPart);

            DevInternalLogger.LogVerbose(() => string.Format("SISOLSageCRMProjektTrackingResources.GetSchema: Berechnete Schema/Contract Version {0}.", version));

            SchemaInfo schemaInfo = new SchemaInfo();
            SchemaDefinition schema = new SchemaDefinition();
            ContractDefinition contract = new ContractDefinition(Name);

            schemaInfo.ContentType = SchemaContentType.Contract;

            schema.TargetNamespace = Namespace;
            schema.Name = Name;

            try
            {
                // Schema aufbauen
                GenericResourceTrackingFactory.Instance.StartBuildAll(schema, ServiceContext.Current.Mandant);

                // The contract and the schema info are only filled after a successful build, so a
                // failed build never returns a half-filled schema.
                contract.Version = version;
                contract.AddSchema(schema);
                schemaInfo.Schema = contract;
                schemaInfo.Version = version;
            }
            catch (Exception ex)
            {
                DevInternalLogger.LogError(ex.ToString());
                // Rethrows with only the inner exception appended. The full exception text reaches
                // the log on the line above, but not the caller.
                throw new Exception("GetSchema failed. \r\n" + ex.InnerException);
            }

            DevInternalLogger.LogVerbose(() => "SISOLSageCRMProjektTrackingResources.GetSchema: Schema aufgebaut.");

            return schemaInfo;
        }

        public bool SchemaIsChanged(string datasetName, string version)
        {
            // Always reports the schema as unchanged, whatever version is passed in.
            return false;
        }

        #endregion
    }


    /// <summary>
    /// Contract Provider für VELTEVIK.Garvitra. generic Grundview 
    /// </summary>
    [Export(typeof(ISDataContractProvider))]
    internal class garvitraSDataGenericContractProvider : ISDataContractProvider, ISDataEndpointCatalog, Sagede.Shared.SData.Schema.ISchemaProvider
    {

        #region ISDataContractProvider Members

        public string Description
        {
            get { return "VELTEVIK. OL Interface für projektrelevante Resourcen."; }
        }

        public IEnumerable<SDataDatasetDescription> GetDatasets(string application, IEnumerable<SDataDatasetDescription> availableDatasets)
        {
            return availableDatasets;
        }

        #endregion

        #region ISDataEndpointCatalog Members

        public string Name
        {
            get { return "SISOLSageCRMProjektResources"; }
        }

        #endregion

        #region ISDataEndpointCatalog Members

        // Specify the location of the endpoint.  Make sure this is 
        // unique, a clear but permanent url location, and relevant 
        // to where the service is exposed.  It is somewhat arbitrary, 
        // but some random urls or random guids are common as well.
        public string Namespace
        {
            get { return "http://schemas.vendor.example/SISOLSageCRMProjektResources/2016"; }
        }

        public IEnumerable<ISDataEndpoint> GetEndpoints(out bool orderbyPriority)
        {
            SDataConfigurationContext.FaultDetails = true;

            List<ISDataEndpoint> endpoints = new List<ISDataEndpoint>();

            // Do not order by priority.  Each endpoint should handle a different
            // url, so the order they are evaluated in does not matter.
            orderbyPriority = false;

            DevInternalLogger.LogVerbose(() => string.Format("SISOLSageCRMProjektResources.GetEndpoints: VelbeRoSDataGenericResourceHandler."));

            SDataHandlerFactoryGeneric<VelbeRoSDataGenericResourceHandler> resourceHandlerFactory = new SDataHandlerFactoryGeneric<VelbeRoSDataGenericResourceHandler>();

            // Handler to allow us to work with the intermediate Resource handling.
            endpoints.Add(new SDataEndpoint(SDataFilter.AllEntitiesFilter, new SDataHandlerFactoryGeneric<SDataIntermediateResourceHandler>()));

            // Handler to allow us to work with the intermediate schema handling.
            // Da die Schemas hier dynamisch erzeugt werden (je nach aktuellem Kunden), muss als SchemaHandler dieser verwendet werden!
            endpoints.Add(new SDataEndpoint(SDataFilter.SchemaFilter, new SDataHandlerFactoryGeneric<OLSageCRMIntegrationSchemaHandler>()));

            // Handler for working with the project resources
            endpoints.Add(new SDataEndpoint(SDataFilter.ResourceFilter, resourceHandlerFactory));

            return endpoints;
        }

        #endregion

        #region ISchemaProvider Members

        public ISchemaInfo GetSchema(string datasetName)
        {
            DevInternalLogger.LogVerbose(() => string.Format("SISOLSageCRMProjektResources.GetSchema: {0}.", datasetName));


            // Version-Berechnung:
            string versionafterDot = ServiceContext.Current.Mandant.MultiUserServiceMainMandantIndependent.Parameters.ApplicationVersion; //Kundenversion der COM-ERP-Battery wird als erste Kennzahl verwendet
            // This is the same version derivation as the tracking provider. Keep both in step so
            // the two contracts are versioned alike.
            versionafterDot = versionafterDot.Substring(0, versionafterDot.LastIndexOf(".", StringComparison.Ordinal));// Letztes Element der OL-Version wird abgeschnitten 
            string versionVELTEVIK = "1"; // Hard gecodete Versionsbestandteil von VELTEVIK
            FileVersionInfo fi = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location); // gesonderter Versionsbestandteil aus den VELTEVIK-Assemblies 
            string version = string.Format("{0}.{1}.{2}", versionafterDot, versionVELTEVIK, fi.FileMinorPart);

            DevInternalLogger.LogVerbose(() => string.Format("SISOLSageCRMProjektResources.GetSchema: Berechnete Schema/Contract Version {0}.", version));

            // Schema und Contract definieren
            SchemaInfo schemaInfo = new SchemaInfo();
            SchemaDefinition schema = new SchemaDefinition();
            ContractDefinition contract = new ContractDefinition(Name);

            schemaInfo.ContentType = SchemaContentType.Contract;

            schema.TargetNamespace = Namespace;
            schema.Name = Name;

            try
            {
                // Schema aufbauen
                GenericResourceFactory.Instance.StartBuildAll(schema, ServiceContext.Current.Mandant);

                contract.Version = version;
                contract.AddSchema(schema);
                schemaInfo.Schema = contract;
                schemaInfo.Version = version;
            }
            catch (Exception ex)
            {
                DevInternalLogger.LogError(ex.ToString());
                // Rethrows with only the inner exception appended. The full exception text reaches
                // the log on the line above, but not the caller.
                throw new Exception("GetSchema failed. \r\n" + ex.InnerException);
            }

            DevInternalLogger.LogVerbose(() => "SISOLSageCRMProjektResources.GetSchema: Schema aufgebaut.");

            return schemaInfo;
        }

        /// <summary>
        /// True wenn Schema in der Verion nicht vorhanden ist.
        /// </summary>
        public bool SchemaIsChanged(string datasetName, string version)
        {
            // Always reports the schema as unchanged, whatever version is passed in, regardless of
            // the summary above.
            return false;
        }

        #endregion
    }

}
