/*
 * Publishes a second SData contract for separately defined resources. It mirrors the service
 * contract but has a single resource endpoint and no service endpoint. GetEndpoints returns three
 * filter-and-factory pairs: intermediate, schema and the specific resource handler. GetSchema
 * computes the same composite version string, lets the SpecificResourceFactory singleton fill an
 * empty schema definition, and wraps it in a contract named after Name. Unlike the service
 * provider, it passes no Mandant to the factory. Name and Namespace give the schema its identity
 * and prefix every log message.
 */
using System;
using System.Collections.Generic;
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
   /// Exported through MEF under the same contract type as the service provider; the two differ by
   /// Name, Namespace and their endpoints.
   /// </summary>
   [System.ComponentModel.Composition.Export(typeof(ISDataContractProvider))]
   internal class SDataSpecificContractProvider : ISDataContractProvider, ISDataEndpointCatalog, ISchemaProvider
   {
      #region Implementation of ISDataContractProvider

      public string Description
      {
         get { return "SData Interface fuer externe Clients. Separiert definierte Resourcen. "; }
      }

      public IEnumerable<SDataDatasetDescription> GetDatasets(string application, IEnumerable<SDataDatasetDescription> availableDatasets)
      {
         // Returns the given datasets unchanged.
         return availableDatasets;
      }

      public string Name
      {
         get
         {
            return "VelbeRoOLSageCRMIntegrationSpecific";
         }
      }

      public string Namespace
      {
         get
         {
            return "http://schemas.vendor.example/VelbeRoOLSageCRMIntegrationSpecific/2016";
         }
      }

      #endregion

      #region Implementation of ISDataEndpointCatalog

      public IEnumerable<ISDataEndpoint> GetEndpoints(out bool orderbyPriority)
      {
         SDataConfigurationContext.FaultDetails = true;
         var result = new List<ISDataEndpoint>();
         // Priority ordering is off; the endpoints are added in the order intermediate, schema,
         // resource.
         orderbyPriority = false;

         DevInternalLogger.LogVerbose(() => string.Format("{0}.GetEndpoints: VelbeRoSDataSpecificResourceHandler.", Name));
         var serviceSpecificResourceFactory = new SDataHandlerFactoryGeneric<VelbeRoSDataSpecificResourceHandler>();


         // --- Intermediate
         result.Add(new SDataEndpoint(SDataFilter.AllEntitiesFilter, new SDataHandlerFactoryGeneric<SDataIntermediateResourceHandler>()));
         // --- Schema
         result.Add(new SDataEndpoint(SDataFilter.SchemaFilter, new SDataHandlerFactoryGeneric<VelbeRoSchemaHandler>()));
         // --- ServiceSpecificResource
         result.Add(new SDataEndpoint(SDataFilter.ResourceFilter, serviceSpecificResourceFactory));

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
         // Appends the fixed middle part "1" and the file minor part, for example "9.0.5.1.3".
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
            var specificResourceFactory = SpecificResourceFactory.Instance;
            // Builds only from the schema definition, which it fills in place. If it fails,
            // nothing below is set and the catch block rethrows.
            specificResourceFactory.StartBuildAll(schemaDefinition);

            contractDefinition.Version = version;
            contractDefinition.AddSchema(schemaDefinition);

            schemaInfo.Schema = contractDefinition;
            schemaInfo.Version = version;
         }
         catch (Exception exp)
         {
            DevInternalLogger.LogError(exp.ToString());
            // The new exception's message carries Name plus the inner exception's text when
            // present, otherwise the caught exception's text.
            throw new Exception(string.Format("{0}.GetSchema failed. \r\n{1}", Name, exp.InnerException ?? exp));
         }

         DevInternalLogger.LogVerbose(() => string.Format("{0}.GetSchema: Schema aufgebaut.", Name));

         return schemaInfo;
      }

      public bool SchemaIsChanged(string datasetName, string version)
      {
         // Always reports the schema as unchanged.
         return false;
      }

      #endregion

   }
}
