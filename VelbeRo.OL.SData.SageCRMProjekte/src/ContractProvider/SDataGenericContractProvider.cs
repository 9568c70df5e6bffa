using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;

using Sagede.ApplicationServer.OfficeLine;
using Sagede.Shared.SData;
using Sagede.Shared.SData.MetaData;
using Sagede.Shared.SData.Schema;
using Sagede.Shared.SData.Url;
using VelbeRo.OL.SData.Shared;
using VelbeRo.OL.SData.Shared.Factories;
using VelbeRo.OL.SData.Shared.InternalLogger;
using VelbeRo.OL.SData.Shared.SchemaHandler;
using VelbeRo.OL.SData.SageCRMProjekte.ResourceHandler;

namespace VelbeRo.OL.SData.SageCRMProjekte.ContractProvider
{
    /// <summary>
    /// SDataGenericContractProvider stellt die generischen Resourcen für projektrelevante Daten bereit.
    /// </summary>
    [Export(typeof(ISDataContractProvider))]
    class SDataGenericContractProvider : ISDataContractProvider, ISDataEndpointCatalog, ISchemaProvider
    {
        /// <summary>
        /// Liefert die Beschreibung des Providers.
        /// </summary>
        public string Description
        {
            get
            {
                // Returned unchanged; this text is only descriptive and is not used to match or
                // route requests.
                return "VELTEVIK. OL Interface für projektrelevante Resourcen.";
            }

        }

        /// <summary>
        /// Liefert die unterstützten Datasets.
        /// </summary>
        /// <param name="application">Anwendungsidentifier des InSite Proxys.</param>
        /// <param name="availableDatasets">Die generell verfügbaren Datasets auf dem ApplicationServer.</param>
        /// <returns>Für den InSite Proxy nutzbare/erlaubte Datasets.</returns>
        public IEnumerable<SDataDatasetDescription> GetDatasets(string application, IEnumerable<SDataDatasetDescription> availableDatasets)
        {
            // Passes every dataset the application server offers straight through, so this
            // provider restricts nothing; the application argument is not consulted.
            return availableDatasets;
        }

        /// <summary>
        /// Liefert den Namen/ die Identifikation des Providers.
        /// </summary>
        public string Name
        {
            get
            {
                // This name also serves as the contract name and the schema name in GetSchema, so
                // changing it changes the contract the CRM proxy looks up.
                return "SISOLSageCRMProjektResources";
            }

        }

        /// <summary>
        /// Liefert den Namespace des Providers.
        /// </summary>
        public string Namespace
        {
            get
            {
                // Set as the schema target namespace in GetSchema; clients that cached the old
                // schema keep the old namespace, because SchemaIsChanged never reports a change.
                return "http://schemas.vendor.example/SISOLSageCRMProjektResources/2017";
            }

        }

        /// <summary>
        /// Liefert die Endpunkte für den Aufruf von generischen Resourcen.
        /// </summary>
        /// <param name="orderbyPriority">Reihenfolge der Handlerverarbeitung, bei mehreren Handlern für die gleiche URL.</param>
        /// <returns>Zuordnung URL/Handlerfactory.</returns>
        public IEnumerable<ISDataEndpoint> GetEndpoints(out bool orderbyPriority)
        {
          // Sets a global configuration flag, so fault details are switched on for every SData
          // endpoint, not only for this provider's.
          SDataConfigurationContext.FaultDetails = true;
          List<ISDataEndpoint> retVal = new List<ISDataEndpoint>();
          // With ordering by priority off, the priority set on the entity filter below is not used
          // to pick between handlers.
          orderbyPriority = false;

          DevInternalLogger.LogVerbose(() => string.Format("{0}.GetEndpoints: {1}.", Name, typeof(VelbeRoSDataGenericResourceHandler).Name));
          var handlerFactory = new SDataHandlerFactoryGeneric<VelbeRoSDataGenericResourceHandler>();
          // Intermediate handler for all-entities requests, so a client can list what this
          // contract offers before asking for a resource.
          retVal.Add(new SDataEndpoint(SDataFilter.AllEntitiesFilter, new SDataHandlerFactoryGeneric<SDataIntermediateResourceHandler>()));
          retVal.Add(new SDataEndpoint(SDataFilter.SchemaFilter, new SDataHandlerFactoryGeneric<VelbeRoSchemaHandler>()));
          int priority = 1000;
          // One filter covers entity lists, filtered lists, named resources and single entries, so
          // all four URL kinds reach the same generic resource handler.
          var filter = new SDataOrAggregatingFilter(new SDataUriTypeFilter(SDataUrlType.Entities),
              new SDataUriTypeFilter(SDataUrlType.FilteredEntities), new SDataUriTypeFilter(SDataUrlType.NamedResource),
              new SDataUriTypeFilter(SDataUrlType.Entry)).SetPriority(priority);
          retVal.Add(new SDataEndpoint(filter, handlerFactory));

          return retVal;
        }

        /// <summary>
        /// Erzeugt die Schemadefinition für Generische Projektresourcen zur Bereitstellung.
        /// </summary>
        /// <param name="datasetName">Anfrage für den Datensatz.</param>
        /// <returns>Schemainformationen für das DataSet.</returns>
        public ISchemaInfo GetSchema(string datasetName)
        {
            DevInternalLogger.LogVerbose(() => string.Format("{0}.GetSchema: {1}.", Name, datasetName));

            //Ermittle den Version als lese die ausführende Assembly, da diese die definierten Felder enthält.
            var osAppVersion =
              ServiceContext.Current.Mandant.MultiUserServiceMainMandantIndependent.Parameters.ApplicationVersion;
            osAppVersion = osAppVersion.Substring(0, osAppVersion.LastIndexOf(".", StringComparison.Ordinal));
            const string DPSAPP_VERSION = "1";
            var dllVersion = FileVersionInfo.GetVersionInfo(GetType().Assembly.Location);
            // Example: "8.1.3" with the fixed "1" and file minor part 4 gives "8.1.3.1.4". Only
            // the minor part of the DLL file version goes in, so a build or revision change leaves
            // the version as it is.
            var version = string.Format("{0}.{1}.{2}", osAppVersion, DPSAPP_VERSION, dllVersion.FileMinorPart);
            DevInternalLogger.LogVerbose(() => string.Format("{0}.GetSchema: Berechnete Schema/Contract Version {1}.", Name, version));

            // Hier wird das Schema aufgebaut.
            var contract = new SchemaInfo();
            var schema = new SchemaDefinition();
            var cdef = new ContractDefinition(Name);

            // Enthält die übermittelten Daten bereits die für das Schema relevanten Informationen?
            contract.ContentType = SchemaContentType.ReadWriteContract; // unterstütze alle CRUD-Funktionen

            // SchemaDefinition
            schema.TargetNamespace = Namespace;
            schema.Name = Name;

            try
            {
                // Fills the schema from the resource definitions in this assembly for the current
                // Mandant. The version is assigned only after this succeeds, so a failed build
                // never leaves a half-versioned contract.
                SingletonBase<GenericCustomResourceFactory>.Instance.StartBuildAll(schema, ServiceContext.Current.Mandant,
                  GetType().Assembly);

                cdef.Version = version;
                cdef.AddSchema(schema);

                contract.Schema = cdef;
                contract.Version = version;
            }
            catch (Exception ex)
            {
                DevInternalLogger.LogError(ex.ToString());
                // Only the inner exception, if present, goes into the message, as text; the new
                // exception carries no InnerException, so the original stack is kept only in the
                // error log above.
                throw new Exception(string.Format("{0}.GetSchema failed. \r\n{1}", Name, ex.InnerException ?? ex)); // Vom Aufrufer wird die Exception abgebaut.
            }

            DevInternalLogger.LogVerbose(() => string.Format("{0}.GetSchema: Schema aufgebaut.", Name));
            return contract;
        }

        /// <summary>
        /// Prüft ob das zum datasetName gehörende Schema mit der übergebenen Version noch dem des Servers entspricht, sprich sich
        /// seitdem nichts geändert hat.
        /// </summary>
        /// <param name="datasetName">Das Dataset für das das angepasste Schema zurückgegeben werden soll.</param>
        /// <param name="version">Version des Client Schemas.</param>
        /// <returns>true: verändert, das Schema muss aktualisiert werden; false: unverändert.</returns>
        public bool SchemaIsChanged(string datasetName, string version)
        {
            // impl. damit verhindert wird, dass der InSite Proxy die Schema immer aktualisiert.
            return false;
        }
    }
}
