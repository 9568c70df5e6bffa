using System;
using System.Collections.Generic;
using System.Diagnostics;

using Sagede.ApplicationServer.OfficeLine;
using Sagede.Shared.SData;
using Sagede.Shared.SData.MetaData;
using Sagede.Shared.SData.Schema;
using VelbeRo.OL.SData.Shared;
using VelbeRo.OL.SData.Shared.Factories;
using VelbeRo.OL.SData.Shared.InternalLogger;
using VelbeRo.OL.SData.Shared.SchemaHandler;
using VelbeRo.OL.SData.SageCRMProjekte.ResourceHandler;
using VelbeRo.OL.SData.SageCRMProjekte.ServiceHandler;

namespace VelbeRo.OL.SData.SageCRMProjekte.ContractProvider
{
    /// <summary>
    /// SDataServiceContractProvider stellt die VELTEVIK Serviceanbindung OL bereit.
    /// 
    /// </summary>
    [System.ComponentModel.Composition.Export(typeof(ISDataContractProvider))]
    public class SDataServiceContractProvider : ISDataContractProvider, ISDataEndpointCatalog, ISchemaProvider
    {
        /// <summary>
        /// Liefert die Beschreibung des Providers.
        /// </summary>
        public string Description
        {
            get
            {
                // Returned unchanged; this text is only descriptive and is not used for routing.
                return "VelbeRo. OL Interface für die VelbeRo OL Zeiterfassung. Services";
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
            // Passes every available dataset straight through; the application argument is not
            // used to filter them.
            return availableDatasets;
        }

        /// <summary>
        /// Liefert den Namen/ die Identifikation des Providers.
        /// </summary>
        public string Name
        {
            get
            {
                // Used as the contract name and the schema name in GetSchema, so a rename gives
                // clients a different contract.
                return "VelbeRoOLZeiterfassungServices";
            }

        }

        /// <summary>
        /// Liefert den Namespace des Providers.
        /// </summary>
        public string Namespace
        {
            get
            {
                // Becomes the schema target namespace. Because SchemaIsChanged always returns
                // false, clients keep the old namespace after it changes.
                return "http://schemas.vendor.example/VelbeRoOLZeiterfassungServices/2017";
            }

        }

        /// <summary>
        /// Liefert die Endpunkte mit der Zuordnung URL/Handlerfactory.
        /// </summary>
        /// <param name="orderbyPriority">Reihenfolge der Handlerverarbeitung, bei mehreren Handlern für die gleiche URL.</param>
        /// <returns>Zuordnung URL/Handlerfactory.</returns>
        public IEnumerable<ISDataEndpoint> GetEndpoints(out bool orderbyPriority)
        {
            // This is a global switch: it turns on fault details for every SData endpoint in the
            // process.
            SDataConfigurationContext.FaultDetails = true;
            List<ISDataEndpoint> retVal = new List<ISDataEndpoint>();
            // No priority ordering is requested here, and none of the filters below carries a
            // priority.
            orderbyPriority = false;

            DevInternalLogger.LogVerbose(() => string.Format("{0}.GetEndpoints: {1}.", Name, typeof(VelbeRoSDataServiceHandler).Name));
            var serviceHandlerFactory = new SDataHandlerFactoryGeneric<VelbeRoSDataServiceHandler>();

            DevInternalLogger.LogVerbose(() => string.Format("{0}.GetEndpoints: {1}.", Name, typeof(VelbeRoSDataServiceResourceHandler).Name));
            var serviceResourceHandlerFactory = new SDataHandlerFactoryGeneric<VelbeRoSDataServiceResourceHandler>();

            // Both all-entities and schema requests go to shared handlers, so they behave the same
            // as in the other providers.
            retVal.Add(new SDataEndpoint(SDataFilter.AllEntitiesFilter, new SDataHandlerFactoryGeneric<SDataIntermediateResourceHandler>()));
            retVal.Add(new SDataEndpoint(SDataFilter.SchemaFilter, new SDataHandlerFactoryGeneric<VelbeRoSchemaHandler>()));
            // Resource requests and service requests are routed to separate handler factories,
            // which are registered here in pairs.
            retVal.Add(new SDataEndpoint(SDataFilter.ResourceFilter, serviceResourceHandlerFactory));
            retVal.Add(new SDataEndpoint(SDataFilter.ServiceFilter, serviceHandlerFactory));
            return retVal;
        }

        /// <summary>
        /// Erzeugt die Schemadefinition für VELTEVIK OL Services.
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
            // Example: "8.1.3", "1" and file minor part 4 give "8.1.3.1.4". Build and revision
            // changes of the DLL do not alter this version.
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
                // Unlike the specific provider, the service factory also receives the Mandant.
                // Contract version and schema are set only after the build succeeds.
                SingletonBase<ServiceFactory>.Instance.StartBuildAll(schema, ServiceContext.Current.Mandant, GetType().Assembly);

                cdef.Version = version;
                cdef.AddSchema(schema);

                contract.Schema = cdef;
                contract.Version = version;
            }
            catch (Exception ex)
            {
                DevInternalLogger.LogError(ex.ToString());
                // Only the text of the inner exception, if there is one, ends up in the message,
                // and the new exception has no InnerException. The full detail is kept only in the
                // log line above.
                if (ex.InnerException == null)
                {
                    throw new Exception(string.Format("{0}.GetSchema failed. \r\n", Name) + ex); // Vom Aufrufer wird die Exception abgebaut.
                }
                throw new Exception(string.Format("{0}.GetSchema failed. \r\n", Name) + ex.InnerException); // Vom Aufrufer wird die Exception abgebaut.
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
