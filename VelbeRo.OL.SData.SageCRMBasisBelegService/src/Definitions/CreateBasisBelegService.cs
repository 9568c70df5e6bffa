/*
 * Defines the CreateBasisBelegService service, callable both synchronously and asynchronously,
 * with response batching and a request template. The name given to the base constructor matches
 * the string that VelbeRoSDataServiceHandler compares in Execute and GetTemplate.
 */
using VelbeRo.OL.SData.SageCRMBasisBelegService.DefinitionsServiceDTO;
using Sagede.Shared.Data.Sql.Expressions;
using Sagede.Shared.Data.Sql.Query;
using Sagede.Shared.SData;
using Sagede.Shared.SData.Interception;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.Definitions
{
    public class CreateBasisBelegService : VelbeRo.OL.SData.SageCRMBasisBelegService.Helper.AbstractService
    {
        public CreateBasisBelegService()
            : base("CreateBasisBelegService")
        {
            this.InvocationMode = InvocationMode.Both;
            this.BatchingMode = BatchingMode.Response;
            this.HasTemplate = true;
            this.Documentation = "Service zum einfachen Erstellen von Belegen ohne Preisfindung und externe Lagerunterstützung.";
            this.Path = "$service/SageCRMCreateBasisBelegService";
        }
    }
}
