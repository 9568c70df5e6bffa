/*
 * Registers the document-creation service operation under its service path, with sequential
 * invocation, generic batching and a template.
 */
using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.DefinitionsServiceDTO
{
    public class CreateBasisBelegService : AbstractService
    {
        public CreateBasisBelegService() : base("CreateBasisBelegService")
        {
            this.InvocationMode = InvocationMode.Sequential;
            this.BatchingMode = BatchingMode.Generic;

            // The request DTO also sets HasTemplate and fills the defaults a template can show.
            this.HasTemplate = true;
            this.Documentation = "Service zum einfachen Erstellen von Belegen ohne Preisfindung und externe Lagerunterstützung.";

            this.Path = "$service/SageCRMCreateBasisBelegService";
        }
    }
}
