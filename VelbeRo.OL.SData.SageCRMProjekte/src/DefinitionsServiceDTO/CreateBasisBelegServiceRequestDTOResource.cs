namespace VelbeRo.OL.SData.SageCRMProjekte.DefinitionsServiceDTO
{
    /// <summary>
    /// Beispielresource für die Servicedefinition "CreateBasisBelegServiceRequest".
    /// </summary>
    public class CreateBasisBelegServiceRequestDTOResource : CreateBasisBelegServiceRequestDTO
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="CreateBasisBelegServiceRequestDTOResource"/>.
        /// </summary>
        public CreateBasisBelegServiceRequestDTOResource()
            : base(nameof(CreateBasisBelegServiceRequestDTOResource).Replace("DTOResource", "Sample"), nameof(CreateBasisBelegServiceRequestDTOResource).Replace("DTOResource", "Sample"), false)
        {
        }
    }
}
