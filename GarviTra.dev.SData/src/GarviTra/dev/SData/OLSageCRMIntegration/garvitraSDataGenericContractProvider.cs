/*
 * Exports, through MEF, an SData contract provider for the generic table and query resources.
 * GetEndpoints maps the all-entities, schema and resource filters to handler factories. GetSchema
 * builds an XML schema by letting the GenericResourceFactory singleton fill a SchemaDefinition for
 * the current Mandant, then wraps it in a ContractDefinition with a version derived from the
 * application and assembly versions. Datasets pass through untouched, and SchemaIsChanged reports
 * no change. garvitraSDataGenericTrackingContractProvider repeats this shape for the tracking
 * resources.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

using System.Diagnostics;
using System.Reflection;
using System.Xml.Serialization;
using System.Xml.Schema;
using Sagede.ApplicationServer.OfficeLine;
using Sagede.Shared.SData;
using Sagede.Shared.SData.MetaData;
using Sagede.Shared.SData.Schema;
using garvitra.dev.SData.OLSageCRMIntegration.Helper;
using garvitra.dev.SData.OLSageCRMIntegration.Helper.Factories;

using garvitra.dev.SData.OLSageCRMIntegration.ResourceHandler;


namespace garvitra.dev.SData.OLSageCRMIntegration
{
    #region garvitraSDataGenericContractProvider
    /// <summary>
    /// Contract Provider
    /// </summary>
    [Export(typeof(ISDataContractProvider))]
    internal class garvitraSDataGenericContractProvider
        : ISDataContractProvider
    {
        #region Public Properties

        #region Contract

        /// <summary>
		/// Isdatacontractprovider description.
		/// </summary>
		/// <returns>Description as a string.</returns>
        public string Description
        {
            get { return "Generisches Tabellen und Query SData Interface fuer externe Clients."; }
        }



        /// <summary>
		/// Get datasets method.
		/// </summary>
		/// <param name="application">Application as a string.</param>
		/// <param name="availableDatasets">Availabledatasets as a IEnumerable`1&lt;SDataDatasetDescription&gt;.</param>
		/// <returns>IEnumerable`1&lt;SDataDatasetDescription&gt;.</returns>
		public IEnumerable<SDataDatasetDescription> GetDatasets(string application, IEnumerable<SDataDatasetDescription> availableDatasets)
        {
            // Returns the list it is given; no dataset is added or removed.
            return availableDatasets;
        }

        /// <summary>
		/// Gets the name of the contract.
		/// </summary>
		/// <returns>Contract name as a string.</returns>
		public string Name
        {
            // Used as the contract name, the schema name and the ContractDefinition name in
            // GetSchema, so changing it renames all three.
            get { return "SISOLSageCRMIntegration"; }
        }

        /// <summary>
		/// Isdatacontractprovider namespace.
		/// </summary>
		/// <returns>Namespace as a string.</returns>
		public string Namespace
        {
            // Becomes the schema's TargetNamespace in GetSchema.
            get { return "http://schemas.vendor.example/OLSageCRMIntegration/2014"; }
        }

        /// <summary>
		/// Get endpoints method.
		/// </summary>
		/// <param name="orderbyPriority">Orderbypriority as a Boolean.</param>
		/// <returns>IEnumerable`1&lt;ISDataEndpoint&gt;.</returns>
		public IEnumerable<ISDataEndpoint> GetEndpoints(out bool orderbyPriority)
        {
            // FaultDetails is set through the type name, so it is a static setting, not one scoped
            // to this provider. It is reassigned on every call.
            SDataConfigurationContext.FaultDetails = true;
            List<ISDataEndpoint> result = new List<ISDataEndpoint>();
            orderbyPriority = false;
            DevInternalLogger.LogVerbose(() => string.Format("SymelorSOLSageCRMIntegration.GetEndpoints: {0}.", "garvitraSDataGenericResourceHandler"));
            // This resource-level factory is created first but added last, after the all-entities
            // and schema endpoints.
            var handlerFactory = new SDataHandlerFactoryGeneric<VelbeRoSDataGenericResourceHandler>();

            // Each endpoint pairs an SData filter with a generic factory for one handler type,
            // giving three endpoints in total.
            result.Add(new SDataEndpoint(SDataFilter.AllEntitiesFilter, new SDataHandlerFactoryGeneric<SDataIntermediateResourceHandler>()));
            result.Add(new SDataEndpoint(SDataFilter.SchemaFilter, new SDataHandlerFactoryGeneric<OLSageCRMIntegrationSchemaHandler>()));
            result.Add(new SDataEndpoint(SDataFilter.ResourceFilter, handlerFactory));

            return result;
        }

        /// <summary>
		/// Get schema method.
		/// </summary>
		/// <param name="datasetName">Datasetname as a string.</param>
		/// <returns>ISchemaInfo.</returns>
		public ISchemaInfo GetSchema(string datasetName)
        {
            DevInternalLogger.LogVerbose(() => string.Format("SymelorSOLSageCRMIntegration.GetSchema: {0}.", datasetName));

            

            //Hauptversion aus den Anwendungsparametern holen
            string sMainVersion = ServiceContext.Current.Mandant.MultiUserServiceMainMandantIndependent.Parameters.ApplicationVersion;
            sMainVersion = sMainVersion.Substring(0, sMainVersion.LastIndexOf("."));
            string sGenHtmVersion = "1";
			
			// Reads the file version of this assembly's file on disk. Only FilePrivatePart, the
			// fourth part of that file version, is used.
			FileVersionInfo assemblyfileVersionInfos = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
			

            string version = string.Format(@"{0}.{1}.{2}", sMainVersion, sGenHtmVersion,assemblyfileVersionInfos.FilePrivatePart);
            DevInternalLogger.LogVerbose(() => string.Format("SymelorSOLSageCRMIntegration.GetSchema: Berechnete Schema/Contract Version {0}.", version));
            SchemaInfo result = new SchemaInfo();
            SchemaDefinition schemaDefinition = new SchemaDefinition();
            ContractDefinition contractDefinition = new ContractDefinition(Name);

            result.ContentType = SchemaContentType.Xml;
            // Name and namespace come from this provider's own properties, so the schema and the
            // contract carry the same identity.
            schemaDefinition.TargetNamespace = Namespace;
            schemaDefinition.Name = Name;
            try
            {
                // Fills schemaDefinition for the current Mandant through the shared factory
                // instance. This runs before the version is set and the schema is added, so if it
                // throws, result is never completed or returned.
                SingletonBase<GenericResourceFactory>.Instance.StartBuildAll(schemaDefinition, Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant);
                contractDefinition.Version = version;
                contractDefinition.AddSchema(schemaDefinition);
                result.Schema = contractDefinition;
                result.Version = version;

            }
            catch (Exception ex)
            {
                // The full exception, including the stack trace, goes to the log first, because
                // the rethrown exception keeps only text.
                DevInternalLogger.LogError(ex.ToString());
                // The message uses the inner exception's text when there is one, otherwise the
                // caught exception's text. The original exception is not attached as
                // InnerException.
                throw new Exception("GetSchema failed. \r\n" + (ex.InnerException ?? ex).ToString());
            }
            DevInternalLogger.LogVerbose(() => "SymelorSOLSageCRMIntegration.GetSchema: Schema aufgebaut.");
            return (result);
        }

        /// <summary>
		/// Get schemaischanged method.
		/// </summary>
		/// <param name="datasetName">Datasetname as a string.</param>
		/// <param name="version">Version as a string.</param>
		/// <returns>Boolean.</returns>
		public bool SchemaIsChanged(string datasetName, string version)
        {
            // Returns false for every dataset and version, so a new computed version is never
            // reported through this method.
            return false;
        }

        #endregion
        #endregion
    }
    #endregion
}
