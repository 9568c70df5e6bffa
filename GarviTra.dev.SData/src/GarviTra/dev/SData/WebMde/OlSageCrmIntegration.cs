/*
 * Declares four SData contract providers that each hand the server an endpoint list and a schema.
 * Every provider has a fixed name, used for its contract and schema, and a target namespace. Its
 * endpoints send all-entities requests to the intermediate handler, schema requests to the schema
 * handler and resource requests to its own resource handler; only the first provider also routes
 * service requests. GetSchema turns the server's application version and this assembly's file
 * version into a contract version. It then lets a provider-specific factory singleton fill a new
 * schema definition and returns it wrapped in a contract, while SchemaIsChanged returns false for
 * all inputs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Reflection;
using System.ServiceModel.Syndication;
using Sagede.Core.Data;
using Sagede.Shared.SData.Atom.ServiceModel;
using Sagede.Shared.SData.MetaData;
using Sagede.Shared.SData.Schema;
using Sagede.ApplicationServer.OfficeLine;
using Sagede.Shared.ServiceModel;
using Sagede.Shared.SData;
using Sagede.Shared.SData.ServiceModel;
using garvitra.dev.SData.OLSageCRMIntegration.Helper;
using garvitra.dev.SData.OLSageCRMIntegration.Helper.Factories;
using garvitra.dev.SData.OLSageCRMIntegration.InternalLogger;
using garvitra.dev.SData.OLSageCRMIntegration.ResourceHandler;
using garvitra.dev.SData.OLSageCRMIntegration.SchemaHandler;
using garvitra.dev.SData.OLSageCRMIntegration.ServiceHandler;

#pragma warning disable 1591
namespace GarviTra.dev.SData.WebMde
{
    /// <summary>
    /// Unlike the other three providers, this one also registers a service endpoint, and its schema
    /// is filled by ServiceFactory.
    /// </summary>
    class garvitraSDataServiceContractProvider : ISDataContractProvider
    {

        public string Description
        {
            get { return "SData Interface fuer externe Clients. Services. "; }
        }

        /// <summary>
        /// The offered datasets are passed through unchanged, neither added to nor filtered.
        /// </summary>
        public IEnumerable<SDataDatasetDescription> GetDatasets(string application, IEnumerable<SDataDatasetDescription> availableDatasets)
        {
            return availableDatasets;
        }

        public string Name
        {
            // Also used as the contract name and the schema name in GetSchema.
            get { return "SymelorSOLSageCRMIntegrationServices"; }
        }

        public string Namespace
        {
            // Becomes the target namespace of the built schema.
            get { return "http://schemas.garvitra.example/SymelorSOLSageCRMIntegrationServices/2014"; }
        }

        /// <summary>
        /// Builds a new endpoint list and new handler factories on each call.
        /// </summary>
        public IEnumerable<ISDataEndpoint> GetEndpoints(out bool orderbyPriority)
        {
            // FaultDetails is a static setting on SDataConfigurationContext, so setting it here
            // affects requests of every provider, not only this one.
            SDataConfigurationContext.FaultDetails = true;
            var endpoints = new List<ISDataEndpoint>();
            // Tells the caller that the returned list is not ordered by priority.
            orderbyPriority = false;
            // The message is passed as a lambda, so whether it is formatted is left to LogVerbose.
            DevInternalLogger.LogVerbose(() =>
                String.Format("SymelorSOLSageCRMIntegrationServices.GetEndpoints: {0}.",
                    typeof(VelbeRoSDataServiceHandler).Name));
            var serviceFactory = new SDataHandlerFactoryGeneric<VelbeRoSDataServiceHandler>();

            DevInternalLogger.LogVerbose(() =>
                String.Format("SymelorSOLSageCRMIntegrationServices.GetEndpoints: {0}.",
                    typeof(VelbeRoSDataServiceResourceHandler).Name));
            var serviceResourceFactory = new SDataHandlerFactoryGeneric<VelbeRoSDataServiceResourceHandler>();

            // Each filter gets its own handler factory: all-entities requests go to
            // SDataIntermediateResourceHandler, schema requests to
            // OlSageCrmIntegrationSchemaHandler, and resources and services to the two factories
            // created above.
            endpoints.Add(new SDataEndpoint(SDataFilter.AllEntitiesFilter, new SDataHandlerFactoryGeneric<SDataIntermediateResourceHandler>()));
            endpoints.Add(new SDataEndpoint(SDataFilter.SchemaFilter, new SDataHandlerFactoryGeneric<OlSageCrmIntegrationSchemaHandler>()));
            endpoints.Add(new SDataEndpoint(SDataFilter.ResourceFilter, serviceResourceFactory));
            endpoints.Add(new SDataEndpoint(SDataFilter.ServiceFilter, serviceFactory));
            return endpoints;
        }

        public ISchemaInfo GetSchema(string datasetName)
        {
            DevInternalLogger.LogVerbose(() => String.Format("SymelorSOLSageCRMIntegrationServices.GetSchema: {0}.", datasetName));

            // Reads the application server's version through the Mandant of the current service
            // context.
            string version = ServiceContext.Current.Mandant.MultiUserServiceMainMandantIndependent.Parameters.ApplicationVersion;
            //Server.Version = 7.0.3.34237
            //Projektmappensetup Versiongen = 1.0.0.*
            version = version.Substring(0, version.LastIndexOf(".", StringComparison.Ordinal));
            // Fixed, so only the server version and the assembly's private part vary the result.
            var buildVersion = "1";
            // FilePrivatePart is the fourth part of the file version of the assembly loaded from
            // this location.
            var fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            // For a server version of 7.0.3.34237 the text is cut at its last dot to "7.0.3", and
            // with a FilePrivatePart of 12 this gives "7.0.3.1.12"; a version without any dot
            // makes LastIndexOf return -1 and Substring throw before the try block, so nothing is
            // logged.
            version = String.Format("{0}.{1}.{2}", version, buildVersion, fileVersion.FilePrivatePart);

            DevInternalLogger.LogVerbose(() =>
                    String.Format("SymelorSOLSageCRMIntegrationServices.GetSchema: Berechnete Schema/Contract Version {0}.",
                    version));

            // A fresh SchemaInfo, SchemaDefinition and ContractDefinition are built on every call,
            // and nothing is kept between requests.
            var schemaInfo = new SchemaInfo();
            var schema = new SchemaDefinition();
            var contract = new ContractDefinition(Name);

            schemaInfo.ContentType = SchemaContentType.LastIncoherentVersion;
            schema.TargetNamespace = Namespace;
            schema.Name = Name;

            //Schema aufbauen

            try
            {
                // The factory fills the empty schema for the current Mandant; version, contract
                // and schemaInfo are set only after it returns, so no half-built schema is
                // returned.
                ServiceFactory.Instance.StartBuildAll(schema, ServiceContext.Current.Mandant);

                contract.Version = version;
                contract.AddSchema(schema);
                schemaInfo.Schema = contract;
                schemaInfo.Version = version;
            }
            catch (Exception ex)
            {
                DevInternalLogger.LogError(ex.ToString());
                // The full exception is logged first; the thrown one carries only the inner
                // exception's text in its message, which stays empty after the line break when
                // there is no inner exception, and the caught exception is not attached.
                throw new Exception(String.Format("GetSchema failed. {0}{1}", Environment.NewLine, ex.InnerException));
            }

            DevInternalLogger.LogVerbose(() => "SymelorSOLSageCRMIntegrationServices.GetSchema: Schema aufgebaut.");
            return schemaInfo;
        }

        public bool SchemaIsChanged(string datasetName, string version)
        {
            // don't support caching of the schema
            return false;
        }

        /*# 2. SData Standard url's
        -----
        ## SData Standard URL's:
        http://localhost/OLWebEnvelope%202011_PC03_1/%24schema
        http://localhost/OLWebEnvelope%202011_PC03_1/%24schema?datasetName=SymelorSOLOfficeLineIntegration

        ## Dynamic WADL call
        http://localhost/OLWebEnvelope%202011_PC03_1/$contract?format=xml
        http://localhost/OLWebEnvelope%202011_PC03_1/$contract?format=json
        http://localhost/OLWebEnvelope%202011_PC03_1/$contract?format=atom

        ## Einzel resource call
        http://localhost/OLWebEnvelope%202011_PC03_1/PersonAlle
        http://localhost/OLWebEnvelope%202011_PC03_1/PersonAlle(@Key)

        (einzel wird nur von DP Provider mit einfacher Struktur (nur ein Key Feld) unterstützt)
        */

    }
}

namespace garvitra.dev.SData.OLSageCRMIntegration
{
/*
 * Generische Contract Provider
 * Bewusst in anderem Namespace und System Namen
 */
    [Export(typeof(ISDataContractProvider))]
    class SDataGenericTrackingContractProvider : ISDataContractProvider
    {
        public string Description
        {
            get { return "Generisches Tabellen und Query SData Interface fuer externe Clients."; }
        }

        public IEnumerable<SDataDatasetDescription> GetDatasets(string application, IEnumerable<SDataDatasetDescription> availableDatasets)
        {
            return availableDatasets;
        }

        /// <summary>
        /// This name becomes the contract and schema name, which tells the tracking contract apart
        /// from the generic one with the same description.
        /// </summary>
        public string Name
        {
            get { return "SISOLSageCRMIntegrationTracking"; }
        }

        public string Namespace
        {
            get { return "http://schemas.garvitra.example/SymelorSOLSageCRMIntegrationTracking/2014"; }
        }

        /// <summary>
        /// Registers the same all-entities and schema handlers as the other providers, but
        /// resources go to the tracking handler and there is no service endpoint.
        /// </summary>
        public IEnumerable<ISDataEndpoint> GetEndpoints(out bool orderbyPriority)
        {
            SDataConfigurationContext.FaultDetails = true;
            var endpoints = new List<ISDataEndpoint>();
            orderbyPriority = false;

            // Log texts here take the provider Name, so they read
            // "SISOLSageCRMIntegrationTracking.GetEndpoints: ...".
            DevInternalLogger.LogVerbose(() =>
                String.Format("{0}.GetEndpoints: {1}.",
                    Name, typeof(VelbeRoSDataGenericResourceTrackingHandler).Name));
            var resourceHandlerFactory = new SDataHandlerFactoryGeneric<VelbeRoSDataGenericResourceTrackingHandler>();

            endpoints.Add(new SDataEndpoint(SDataFilter.AllEntitiesFilter, new SDataHandlerFactoryGeneric<SDataIntermediateResourceHandler>()));
            endpoints.Add(new SDataEndpoint(SDataFilter.SchemaFilter, new SDataHandlerFactoryGeneric<OlSageCrmIntegrationSchemaHandler>()));
            endpoints.Add(new SDataEndpoint(SDataFilter.ResourceFilter, resourceHandlerFactory));
            return endpoints;
        }

        public ISchemaInfo GetSchema(string datasetName)
        {
            DevInternalLogger.LogVerbose(() => String.Format("{0}.GetSchema: {1}.", Name, datasetName));

            // Same version rule as the first provider: "7.0.3.34237" with a file private part of
            // 12 gives "7.0.3.1.12".
            string version = ServiceContext.Current.Mandant.MultiUserServiceMainMandantIndependent.Parameters.ApplicationVersion;
            //Server.Version = 7.0.3.34237
            //Projektmappensetup Versiongen = 1.0.0.*
            version = version.Substring(0, version.LastIndexOf(".", StringComparison.Ordinal));
            var buildVersion = "1";
            var fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            version = String.Format("{0}.{1}.{2}", version, buildVersion, fileVersion.FilePrivatePart);

            DevInternalLogger.LogVerbose(() =>
                    String.Format("{0}.GetSchema: Berechnete Schema/Contract Version {1}.",
                    Name, version));

            var schemaInfo = new SchemaInfo();
            var schema = new SchemaDefinition();
            var contract = new ContractDefinition(Name);

            schemaInfo.ContentType = SchemaContentType.LastIncoherentVersion;
            schema.TargetNamespace = Namespace;
            schema.Name = Name;
            //Schema aufbauen
            try
            {
                // GenericResourceTrackingFactory fills the schema for the current Mandant before
                // any contract value is set.
                GenericResourceTrackingFactory.Instance.StartBuildAll(schema, ServiceContext.Current.Mandant);
                contract.Version = version;
                contract.AddSchema(schema);
                schemaInfo.Schema = contract;
                schemaInfo.Version = version;
            }
            catch (Exception ex)
            {
                DevInternalLogger.LogError(ex.ToString());
                // Prefixed with Name; like the other providers, it logs the full exception and
                // throws only the inner exception's text.
                throw new Exception(String.Format("{0}.GetSchema failed. {1}{2}", Name, Environment.NewLine, ex.InnerException));
            }
            DevInternalLogger.LogVerbose(() => String.Format("{0}.GetSchema: Schema aufgebaut.", Name));
            return schemaInfo;
        }

        public bool SchemaIsChanged(string datasetName, string version)
        {
            // don't support caching of the schema
            return false;
        }

        /*# 2. SData Standard url's
        -----
        ## SData Standard URL's:
        http://localhost/OLWebEnvelope%202011_PC03_1/%24schema
        http://localhost/OLWebEnvelope%202011_PC03_1/%24schema?datasetName=SymelorSOLOfficeLineIntegration

        ## Dynamic WADL call
        http://localhost/OLWebEnvelope%202011_PC03_1/$contract?format=xml
        http://localhost/OLWebEnvelope%202011_PC03_1/$contract?format=json
        http://localhost/OLWebEnvelope%202011_PC03_1/$contract?format=atom

        ## Einzel resource call
        http://localhost/OLWebEnvelope%202011_PC03_1/PersonAlle
        http://localhost/OLWebEnvelope%202011_PC03_1/PersonAlle(@Key)

        (einzel wird nur von DP Provider mit einfacher Struktur (nur ein Key Feld) unterstützt)
        */
    }

    /// <summary>
    /// The Export attribute lets MEF discover this class as an ISDataContractProvider; it shares
    /// its description with the tracking provider but differs in name, namespace, resource handler
    /// and schema factory.
    /// </summary>
    [Export(typeof(ISDataContractProvider))]
    class SDataGenericContractProvider : ISDataContractProvider
    {
        public string Description
        {
            get { return "Generisches Tabellen und Query SData Interface fuer externe Clients."; }
        }

        public IEnumerable<SDataDatasetDescription> GetDatasets(string application, IEnumerable<SDataDatasetDescription> availableDatasets)
        {
            return availableDatasets;
        }

        public string Name
        {
            get { return "SISOLSageCRMIntegration"; }
        }

        public string Namespace
        {
            get { return "http://schemas.garvitra.example/SymelorSOLSageCRMIntegration/2014"; }
        }

        /// <summary>
        /// Has no service endpoint; resources go to VelbeRoSDataGenericResourceHandler.
        /// </summary>
        public IEnumerable<ISDataEndpoint> GetEndpoints(out bool orderbyPriority)
        {
            SDataConfigurationContext.FaultDetails = true;
            var endpoints = new List<ISDataEndpoint>();
            orderbyPriority = false;
            DevInternalLogger.LogVerbose(() =>
                String.Format("{0}.GetEndpoints: {1}.",
                    Name, typeof(VelbeRoSDataGenericResourceHandler).Name));
            var resourceHandlerFactory = new SDataHandlerFactoryGeneric<VelbeRoSDataGenericResourceHandler>();

            endpoints.Add(new SDataEndpoint(SDataFilter.AllEntitiesFilter, new SDataHandlerFactoryGeneric<SDataIntermediateResourceHandler>()));
            endpoints.Add(new SDataEndpoint(SDataFilter.SchemaFilter, new SDataHandlerFactoryGeneric<OlSageCrmIntegrationSchemaHandler>()));
            endpoints.Add(new SDataEndpoint(SDataFilter.ResourceFilter, resourceHandlerFactory));

            return endpoints;
        }

        public ISchemaInfo GetSchema(string datasetName)
        {
            // This first log line uses a fixed text, while the later ones take Name.
            DevInternalLogger.LogVerbose(() => String.Format("SymelorSOLSageCRMIntegration.GetSchema: {0}.", datasetName));

            string version = ServiceContext.Current.Mandant.MultiUserServiceMainMandantIndependent.Parameters.ApplicationVersion;
            //Server.Version = 7.0.3.34237
            //Projektmappensetup Versiongen = 1.0.0.*
            version = version.Substring(0, version.LastIndexOf(".", StringComparison.Ordinal));
            var buildVersion = "1";
            var fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            // Same composition as above: server version without its last part, then "1", then the
            // assembly's file private part.
            version = String.Format("{0}.{1}.{2}", version, buildVersion, fileVersion.FilePrivatePart);

            DevInternalLogger.LogVerbose(() =>
                    String.Format("{0}.GetSchema: Berechnete Schema/Contract Version {1}.",
                    Name, version));

            var schemaInfo = new SchemaInfo();
            var schema = new SchemaDefinition();
            var contract = new ContractDefinition(Name);

            schemaInfo.ContentType = SchemaContentType.LastIncoherentVersion;
            schema.TargetNamespace = Namespace;
            schema.Name = Name;
            //Schema aufbauen
            try
            {
                // GenericResourceFactory fills the schema for the current Mandant; a failure
                // leaves contract and schemaInfo without schema or version and ends in the rethrow
                // below.
                GenericResourceFactory.Instance.StartBuildAll(schema, ServiceContext.Current.Mandant);
                contract.Version = version;
                contract.AddSchema(schema);
                schemaInfo.Schema = contract;
                schemaInfo.Version = version;
            }
            catch (Exception ex)
            {
                DevInternalLogger.LogError(ex.ToString());
                throw new Exception(String.Format("{0}.GetSchema failed. {1}{2}", Name, Environment.NewLine, ex.InnerException));
            }
            DevInternalLogger.LogVerbose(() => String.Format("{0}.GetSchema: Schema aufgebaut.", Name));
            return schemaInfo;
        }

        public bool SchemaIsChanged(string datasetName, string version)
        {
            // don't support caching of the schema
            return false;
        }

        /*# 2. SData Standard url's
        -----
        ## SData Standard URL's:
        http://localhost/OLWebEnvelope%202011_PC03_1/%24schema
        http://localhost/OLWebEnvelope%202011_PC03_1/%24schema?datasetName=SymelorSOLOfficeLineIntegration

        ## Dynamic WADL call
        http://localhost/OLWebEnvelope%202011_PC03_1/$contract?format=xml
        http://localhost/OLWebEnvelope%202011_PC03_1/$contract?format=json
        http://localhost/OLWebEnvelope%202011_PC03_1/$contract?format=atom

        ## Einzel resource call
        http://localhost/OLWebEnvelope%202011_PC03_1/PersonAlle
        http://localhost/OLWebEnvelope%202011_PC03_1/PersonAlle(@Key)

        (einzel wird nur von DP Provider mit einfacher Struktur (nur ein Key Feld) unterstützt)
        */


    }
/*
 * Spezifisches Resource Provider
 * Derzeit unterstützt
 * Resource
 */
    class garvitraSDataSpecificContractProvider : ISDataContractProvider
    {
        public string Description
        {
            get { return "SData Interface fuer externe Clients. Separiert definierte Resourcen. "; }
        }

        /// <summary>
        /// Passes the offered datasets through unchanged, like the other providers.
        /// </summary>
        public IEnumerable<SDataDatasetDescription> GetDatasets(string application, IEnumerable<SDataDatasetDescription> availableDatasets)
        {
            return availableDatasets;
        }

        public string Name
        {
            // Used as contract and schema name and as the text in this provider's log messages.
            get { return "SymelorSOLSageCRMIntegrationSpecific"; }
        }

        public string Namespace
        {
            get { return "http://schemas.garvitra.example/SymelorSOLSageCRMIntegrationSpecific/2014"; }
        }

        /// <summary>
        /// Only the resource handler differs from the generic providers, with
        /// VelbeRoSDataSpecificResourceHandler serving resources.
        /// </summary>
        public IEnumerable<ISDataEndpoint> GetEndpoints(out bool orderbyPriority)
        {
            SDataConfigurationContext.FaultDetails = true;
            var endpoints = new List<ISDataEndpoint>();
            orderbyPriority = false;
            DevInternalLogger.LogVerbose(() => String.Format("SymelorSOLSageCRMIntegrationSpecific.GetEndpoints: {0}.",
                    typeof(VelbeRoSDataSpecificResourceHandler).Name));
            var resourceHandlerFactory = new SDataHandlerFactoryGeneric<VelbeRoSDataSpecificResourceHandler>();

            endpoints.Add(new SDataEndpoint(SDataFilter.AllEntitiesFilter, new SDataHandlerFactoryGeneric<SDataIntermediateResourceHandler>()));
            endpoints.Add(new SDataEndpoint(SDataFilter.SchemaFilter, new SDataHandlerFactoryGeneric<OlSageCrmIntegrationSchemaHandler>()));
            endpoints.Add(new SDataEndpoint(SDataFilter.ResourceFilter, resourceHandlerFactory));
            return endpoints;
        }

        public ISchemaInfo GetSchema(string datasetName)
        {
            DevInternalLogger.LogVerbose(() => String.Format("SymelorSOLSageCRMIntegrationSpecific.GetSchema: {0}.", datasetName));

            // Same version rule; the current service context is needed here even though the
            // factory below does not take the Mandant.
            string version = ServiceContext.Current.Mandant.MultiUserServiceMainMandantIndependent.Parameters.ApplicationVersion;
            //Server.Version = 7.0.3.34237
            version = version.Substring(0, version.LastIndexOf(".", StringComparison.Ordinal));
            string buildVersion = "1";
            FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            version = String.Format("{0}.{1}.{2}", version, buildVersion, fileVersion.FilePrivatePart);
            DevInternalLogger.LogVerbose(() =>
                    String.Format("SymelorSOLSageCRMIntegrationSpecific.GetSchema: Berechnete Schema/Contract Version {0}.",
                    version));

            var schemaInfo = new SchemaInfo();
            var schema = new SchemaDefinition();
            var contract = new ContractDefinition(Name);
            schemaInfo.ContentType = SchemaContentType.LastIncoherentVersion;
            schema.TargetNamespace = Namespace;
            schema.Name = Name;

            try
            {
                // Unlike the other three factories, SpecificResourceFactory is called with the
                // schema alone, without a Mandant.
                SpecificResourceFactory.Instance.StartBuildAll(schema);
                contract.Version = version;
                contract.AddSchema(schema);
                schemaInfo.Schema = contract;
                schemaInfo.Version = version;
            }
            catch (Exception ex)
            {
                DevInternalLogger.LogError(ex.ToString());
                // Unlike the two generic providers, this message has no provider name in front.
                throw new Exception(String.Format("GetSchema failed. {0}{1}", Environment.NewLine, ex.InnerException));
            }
            DevInternalLogger.LogVerbose(() => "SymelorSOLSageCRMIntegrationSpecific.GetSchema: Schema aufgebaut.");
            return schemaInfo;
        }

        /// <summary>
        /// Returns false whatever dataset name and version are passed.
        /// </summary>
        public bool SchemaIsChanged(string datasetName, string version)
        {
            // don't support caching of the schema
            return false;
        }

    }
}
#pragma warning restore 1591
