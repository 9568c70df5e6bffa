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

namespace VelbeRo.OL.SData.SageCRMProjekte.ContractProvider
{
    /// <summary>
    ///  SDataSpecificContractProvider stellt die Service Resourcen für Sonderabfragen bereit, die nicht direkt auf den generellen
    /// tabellenbasierten Ansatz von SData passen.
    /// </summary>
    [System.ComponentModel.Composition.Export(typeof(ISDataContractProvider))]
    public class SDataSpecificContractProvider : ISDataContractProvider, ISDataEndpointCatalog, ISchemaProvider
    {
        /// <summary>
        /// Liefert die Beschreibung des Providers.
        /// </summary>
        public string Description
        {
            get
            {
                // Returned unchanged; this text is descriptive only.
                return "VelbeRo. OL Interface für die VelbeRo OL Zeiterfassung. Explicit definierte Resourcen.";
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
            // Every available dataset is passed straight through; the application argument is
            // ignored.
            return availableDatasets;
        }

        /// <summary>
        /// Liefert den Namen/ die Identifikation des Providers.
        /// </summary>
        public string Name
        {
            get
            {
                // This name is reused as the contract name and the schema name, so renaming it
                // yields a different contract for clients.
                return "VelbeRoOLZeiterfassungResourcesSpecific";
            }

        }

        /// <summary>
        /// Liefert den Namespace des Providers.
        /// </summary>
        public string Namespace
        {
            get
            {
                // Becomes the schema target namespace. SchemaIsChanged always returns false, so
                // clients are never told when this value changes.
                return "http://schemas.vendor.example/VelbeRoOLZeiterfassungResourcesSpecific/2017";
            }

        }

        /// <summary>
        /// Liefert die Endpunkte mit der Zuordnung URL/Handlerfactory.
        /// </summary>
        /// <param name="orderbyPriority">Reihenfolge der Handlerverarbeitung, bei mehreren Handlern für die gleiche URL.</param>
        /// <returns>Zuordnung URL/Handlerfactory.</returns>
        public IEnumerable<ISDataEndpoint> GetEndpoints(out bool orderbyPriority)
        {
            // Global flag: turning it on here enables fault details for every SData endpoint, not
            // just this one.
            SDataConfigurationContext.FaultDetails = true;
            var retVal = new List<ISDataEndpoint>();
            orderbyPriority = false;

            DevInternalLogger.LogVerbose(() => string.Format("{0}.GetEndpoints: {1}.", Name, typeof(VelbeRoSDataSpecificResourceHandler).Name));
            var specificResourceHandlerFactory = new SDataHandlerFactoryGeneric<VelbeRoSDataSpecificResourceHandler>();

            // All-entities and schema requests go to the shared handlers; only resource requests
            // reach the specific handler.
            retVal.Add(new SDataEndpoint(SDataFilter.AllEntitiesFilter, new SDataHandlerFactoryGeneric<SDataIntermediateResourceHandler>()));
            retVal.Add(new SDataEndpoint(SDataFilter.SchemaFilter, new SDataHandlerFactoryGeneric<VelbeRoSchemaHandler>()));
            retVal.Add(new SDataEndpoint(SDataFilter.ResourceFilter, specificResourceHandlerFactory));
            return retVal;
        }

        /// <summary>
        /// Erzeugt die Schemadefinition für explizit definierte Service Resourcen.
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
            // Example: "8.1.3.1.4" for a DLL file minor part of 4; the build and revision parts of
            // the DLL are not included.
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
                // Unlike the other two providers, this build is given no Mandant, only the schema
                // and the assembly.
                SingletonBase<SpecificResourceFactory>.Instance.StartBuildAll(schema, GetType().Assembly); 

                cdef.Version = version;
                cdef.AddSchema(schema);

                contract.Schema = cdef;
                contract.Version = version;
            }
            catch (Exception ex)
            {
                DevInternalLogger.LogError(ex.ToString());
                // The inner exception, if present, replaces the outer one in the message, as text
                // only; the new exception carries no InnerException.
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
