/*
 * Publishes an SData contract of service operations. GetEndpoints gives the SData runtime four
 * endpoints, each pairing a filter with a factory for a handler type, and GetSchema builds the
 * contract that describes them. GetSchema derives a version string from the application version
 * and this assembly's file version. It then lets the ServiceFactory singleton fill an empty schema
 * definition for the current Mandant and wraps that schema in a contract named after Name. Name
 * and Namespace set the schema's identity and prefix the log lines, so changing them changes the
 * published contract.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using VelbeRo.OL.SData.SageCRMIntegration.Helper;
using VelbeRo.OL.SData.SageCRMIntegration.Helper.Factories;
using VelbeRo.OL.SData.SageCRMIntegration.ResourceHandler;
using VelbeRo.OL.SData.SageCRMIntegration.SchemaHandler;
using VelbeRo.OL.SData.SageCRMIntegration.ServiceHandler;
using Sagede.ApplicationServer.OfficeLine;
using Sagede.Shared.SData;
using Sagede.Shared.SData.MetaData;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMIntegration.ContractProvider
{
   /// <summary>
   /// Exported through MEF as ISDataContractProvider; the same object also serves as the endpoint
   /// catalog and the schema provider.
   /// </summary>
   [System.ComponentModel.Composition.Export(typeof(ISDataContractProvider))]
   internal class SDataServiceContractProvider : ISDataContractProvider, ISDataEndpointCatalog, ISchemaProvider
   {
      #region Implementation of ISDataContractProvider

      public string Description
      {
         get { return "SData Interface fuer externe Clients. Services. "; }
      }

      public System.Collections.Generic.IEnumerable<SDataDatasetDescription> GetDatasets(string application,
        System.Collections.Generic.IEnumerable<SDataDatasetDescription> availableDatasets)
      {
         // Passes the given datasets through unchanged; this provider neither adds nor filters
         // any.
         return availableDatasets;
      }

      public string Name
      {
         get
         {
            return "VelbeRoOLSageCRMIntegrationServices";
         }
      }

      public string Namespace
      {
         get
         {
            return "http://schemas.vendor.example/VelbeRoOLSageCRMIntegrationServices/2016";
         }
      }

      #endregion

      #region Implementation of ISDataEndpointCatalog

      public IEnumerable<ISDataEndpoint> GetEndpoints(out bool orderbyPriority)
      {
         // Sets a static configuration flag on each call, before any endpoint is built.
         SDataConfigurationContext.FaultDetails = true;
         var result = new List<ISDataEndpoint>();
         // Priority ordering is switched off; the endpoints are added in the order intermediate,
         // schema, resource, service.
         orderbyPriority = false;

         DevInternalLogger.LogVerbose(() => string.Format("{0}.GetEndpoints: SDataServiceHandler.", Name));
         // Both factories are built here but added last, after the intermediate and schema
         // endpoints.
         var serviceFactory = new SDataHandlerFactoryGeneric<VelbeRoSDataServiceHandler>();

         DevInternalLogger.LogVerbose(() => string.Format("{0}.GetEndpoints: SDataServiceResourceHandler.", Name));
         var serviceResourceFactory = new SDataHandlerFactoryGeneric<VelbeRoSDataServiceResourceHandler>();

         // --- Intermediate
         result.Add(new SDataEndpoint(SDataFilter.AllEntitiesFilter, new SDataHandlerFactoryGeneric<SDataIntermediateResourceHandler>()));
         // --- Schema
         result.Add(new SDataEndpoint(SDataFilter.SchemaFilter, new SDataHandlerFactoryGeneric<VelbeRoSchemaHandler>()));
         // --- ServiceResource
         result.Add(new SDataEndpoint(SDataFilter.ResourceFilter, serviceResourceFactory));
         // --- Service
         result.Add(new SDataEndpoint(SDataFilter.ServiceFilter, serviceFactory));

         return result;
      }

      #endregion

      #region Implementation of ISchemaProvider

      public ISchemaInfo GetSchema(string datasetName)
      {
         DevInternalLogger.LogVerbose(() => string.Format("{0}.GetSchema: {1}.", Name, datasetName));

         var assemblyVersion = ServiceContext.Current.Mandant.MultiUserServiceMainMandantIndependent.Parameters.ApplicationVersion;
         assemblyVersion = assemblyVersion.Substring(0, assemblyVersion.LastIndexOf(".", StringComparison.Ordinal));
         var minorVersion = "1";
         var fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
         // With a file minor part of 3, the example gives "9.0.5.1.3"; the same string becomes
         // both the contract version and the schema-info version.
         string version = string.Format("{0}.{1}.{2}", assemblyVersion, minorVersion, fileVersionInfo.FileMinorPart);
         DevInternalLogger.LogVerbose(() => string.Format("{0}.GetSchema: Berechnete Schema/Contract Version {1}.", Name, version));

         var schemaInfo = new SchemaInfo();
         var schemaDefinition = new SchemaDefinition();
         var contractDefinition = new ContractDefinition(Name);

         schemaInfo.ContentType = SchemaContentType.Native;
         schemaDefinition.TargetNamespace = Namespace;
         schemaDefinition.Name = Name;

         try
         {

            var serviceFactory = ServiceFactory.Instance;
            // Fills schemaDefinition in place for the current Mandant; the contract and schema
            // info below are set only once this succeeds.
            serviceFactory.StartBuildAll(schemaDefinition, ServiceContext.Current.Mandant);

            contractDefinition.Version = version;
            contractDefinition.AddSchema(schemaDefinition);

            schemaInfo.Schema = contractDefinition;
            schemaInfo.Version = version;
         }
         catch (Exception exp)
         {
            DevInternalLogger.LogError(exp.ToString());
            // Logs the full exception, then throws a new one whose message holds Name and the text
            // of the inner exception if there is one, otherwise the text of the caught one.
            throw new Exception(string.Format("{0}.GetSchema failed. \r\n{1}", Name, exp.InnerException ?? exp));
         }

         DevInternalLogger.LogVerbose(() => string.Format("{0}.GetSchema: Schema aufgebaut.", Name));

         return schemaInfo;
      }

      public bool SchemaIsChanged(string datasetName, string version)
      {
         // Reports no change for every dataset and version.
         return false;
      }

      #endregion

   }
}
