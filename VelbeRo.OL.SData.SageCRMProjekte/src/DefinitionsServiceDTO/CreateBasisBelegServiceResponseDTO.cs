namespace VelbeRo.OL.SData.SageCRMProjekte.DefinitionsServiceDTO
{
using Sagede.Core.Data;
using Sagede.Shared.Data;
using Sagede.Shared.SData.Schema;
using VelbeRo.OL.SData.Shared;
using VelbeRo.OL.SData.Shared.Attributes;

    /// <summary>
    /// Resourcenklasse für die Servicedefinition "CreateBasisBelegServiceResponse". 
    ///
    ///
    /// </summary>
    public class CreateBasisBelegServiceResponseDTO : AbstractServiceResourceDto
    {
		#region Konstruktoren
        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="CreateBasisBelegServiceResponseDTO"/>.
        /// </summary>
        public CreateBasisBelegServiceResponseDTO()
        {
            //---
            base.CanPost = true;
            base.HasTemplate = true;
            //---
            
            this.Handle = 0;
// Both key properties must hold values before KeyValue is built from them. With the defaults the
// key becomes "Handle:=0;BelegnummerFormatiert:=;".
this.BelegnummerFormatiert = string.Empty;
			// KeyValue is a snapshot taken here; values set later on Handle or
			// BelegnummerFormatiert are not reflected in it.
			base.KeyValue += "Handle:=" + this.Handle + ";";
			base.KeyValue += "BelegnummerFormatiert:=" + this.BelegnummerFormatiert + ";";
			// This assigns the same empty string again and has no effect on KeyValue.
			this.BelegnummerFormatiert = string.Empty;
this.ResultNumber = 0;
this.ResultText = string.Empty;
this.ErrorText = string.Empty;
		}

        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="CreateBasisBelegServiceResponseDTO"/>.
        /// </summary>
        /// <param name="container">Zugrunde liegende IDataContainerElement</param>
        public CreateBasisBelegServiceResponseDTO(IDataContainerElement container)
            : base(container)
        {
            //---
            base.CanPost = true;
            base.HasTemplate = true;
            //---

        }

        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="CreateBasisBelegServiceResponseDTO"/>.
        /// </summary>
        /// <param name="name">Name der Resource</param>
        /// <param name="pluralName">Name der Resource im Plural</param>
        /// <param name="createList">Soll ein internes <see cref="DataContainer"/> erstellt werden.</param>
        /// <remarks>
        /// Wird das DataContainer nicht erstellt, so muss später die Liste der Elemente erstellt und 
        /// dem DataContainer zugewiesen werden.
        /// </remarks>
        public CreateBasisBelegServiceResponseDTO(string name, string pluralName, bool createList)
            : base(name, pluralName, createList)
        {
            //---
            base.CanPost = true;
            base.HasTemplate = true;
            //---
        }
		    
		#endregion

		#region Öffentliche Properties
        #region KeyProperties

        /// <summary>
        /// Gets or sets the Handle property.
        /// </summary>       
        [PropertyDefinition(IsMandatory = true, IsNillable = false)]
        public int Handle 
        { 
            get { return base.GetValue<int>("Handle"); }
            set { this["Handle"] = value; } 
        }

        /// <summary>
        /// Gets or sets the BelegnummerFormatiert property.
        /// </summary>       
        [PropertyDefinition(IsMandatory = true, IsNillable = false)]
        public string BelegnummerFormatiert 
        { 
            get { return base.GetValue<string>("BelegnummerFormatiert"); }
            set { this["BelegnummerFormatiert"] = value; } 
        }

		#endregion KeyProperties
		#region IdProperties
			
		#endregion IdProperties
		#region NotKeyProperties

        /// <summary>
        /// Gets or sets the ResultNumber property.
        /// </summary>       
        [PropertyDefinition(IsMandatory = true, IsNillable = false)]
        public int ResultNumber 
        { 
            get { return base.GetValue<int>("ResultNumber"); }
            set { this["ResultNumber"] = value; } 
        }

        /// <summary>
        /// Gets or sets the ResultText property.
        /// </summary>       
        [PropertyDefinition(IsMandatory = true, IsNillable = true)]
        public string ResultText 
        { 
            get { return base.GetValue<string>("ResultText"); }
            set { this["ResultText"] = value; } 
        }

        /// <summary>
        /// Gets or sets the ErrorText property.
        /// </summary>       
        [PropertyDefinition(IsMandatory = true, IsNillable = true)]
        public string ErrorText 
        { 
            get { return base.GetValue<string>("ErrorText"); }
            set { this["ErrorText"] = value; } 
        }

		#endregion NotKeyProperties

		#endregion Öffentliche Properties
	}

    /// <summary>
    /// Beispielresource für die Servicedefinition "CreateBasisBelegServiceResponse".
    /// </summary>
    public class CreateBasisBelegServiceResponseDTOResource : CreateBasisBelegServiceResponseDTO
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="CreateBasisBelegServiceResponseDTOResource"/>.
        /// </summary>
        public CreateBasisBelegServiceResponseDTOResource()
            : base(nameof(CreateBasisBelegServiceResponseDTOResource).Replace("DTOResource", "Sample"), nameof(CreateBasisBelegServiceResponseDTOResource).Replace("DTOResource", "Sample"), false)
        {
        }
    }
}
