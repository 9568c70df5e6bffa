/*
 * Declares the create-mode SData service "CreateBasisBelegService", which accepts single or
 * batched requests, offers a template and is published under the service path set in its
 * constructor.
 */
using VelbeRo.OL.SData.Shared;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMProjekte.DefinitionsServiceDTO
{
    public class CreateBasisBelegService : AbstractService
    {
        public CreateBasisBelegService() : base("CreateBasisBelegService")
        {
            InvocationMode = InvocationMode.Create;
            BatchingMode = BatchingMode.MultipleAndSingle;
            HasTemplate = true;
            Documentation = "Service zum einfachen Erstellen von Belegen ohne Preisfindung und externe Lagerunterstützung.";
            Path = "$service/CreateBasisBelegService";
        }
    }
}
