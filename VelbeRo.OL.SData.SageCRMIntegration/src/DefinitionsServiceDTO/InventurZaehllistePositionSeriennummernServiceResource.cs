/*
 * Defines the schema of the service resource InventurZaehllistePositionSeriennummern, which
 * represents one serial number entry of a position on an inventory count list. The constructor
 * allows post, put and search. Mandant, ZaehllisteID, Position and Seriennummer are mandatory,
 * non-nillable unique key fields, so each serial number appears once per position. The other
 * fields are nillable stock references and decimal quantities. Every getter returns a new
 * PropertyDefinition.
 */
using Sagede.Shared.SData.Schema;
using VelbeRo.OL.SData.SageCRMIntegration.Helper;

namespace VelbeRo.OL.SData.SageCRMIntegration.DefinitionsServiceDTO
{

    public class InventurZaehllistePositionSeriennummernServiceResource : AbstractServiceResource
    {

        /// <summary>
        /// Post, put and search are enabled here; paging flags are not set in this constructor.
        /// </summary>
        public InventurZaehllistePositionSeriennummernServiceResource() : base("InventurZaehllistePositionSeriennummern", "InventurZaehllistePositionSeriennummern", true) { CanPost = true; CanPut = true; CanSearch = true; }


        #region designer-properties

        public PropertyDefinition Mandant
        {
            get
            {
                // Mandant is the Int16 client number and the first part of the four-field key.
                return new PropertyDefinition
                {
                    Name = "Mandant",
                    Type = BasicType.BasicInt16Type,
                    IsMandatory = true,
                    IsUniqueKey = true,
                    IsNillable = false,
                    Relationship = Relationship.ByValue

                };
            }
        }

        public PropertyDefinition ZaehllisteID
        {
            get
            {
                // ZaehllisteID selects the count list and is mandatory.
                return new PropertyDefinition
                {
                    Name = "ZaehllisteID",
                    Type = BasicType.BasicInt32Type,
                    IsMandatory = true,
                    IsUniqueKey = true,
                    IsNillable = false,
                    Relationship = Relationship.ByValue

                };
            }
        }

        public PropertyDefinition Position
        {
            get
            {
                // Position is the line number within the count list and part of the key.
                return new PropertyDefinition
                {
                    Name = "Position",
                    Type = BasicType.BasicInt32Type,
                    IsMandatory = true,
                    IsUniqueKey = true,
                    IsNillable = false,
                    Relationship = Relationship.ByValue

                };
            }
        }

        public PropertyDefinition Seriennummer
        {
            get
            {
                // Seriennummer completes the key; it is a mandatory, non-nillable string with no
                // Relationship set.
                return new PropertyDefinition
                {
                    Name = "Seriennummer",
                    Type = BasicType.BasicStringType,
                    IsMandatory = true,
                    IsUniqueKey = true,
                    IsNillable = false
                };
            }
        }

        public PropertyDefinition BestandsID
        {
            get
            {
                // BestandsID and IVBestandsID are optional Int32 references to stock records.
                return new PropertyDefinition
                {
                    Name = "BestandsID",
                    Type = BasicType.BasicInt32Type,
                    IsNillable = true
                };
            }
        }

        public PropertyDefinition IVBestandsID
        {
            get
            {
                return new PropertyDefinition
                {
                    Name = "IVBestandsID",
                    Type = BasicType.BasicInt32Type,
                    IsNillable = true
                };
            }
        }

        public PropertyDefinition Gezaehlt
        {
            get
            {
                // Gezaehlt is the counted quantity for this serial number as a nillable decimal.
                return new PropertyDefinition
                {
                    Name = "Gezaehlt",
                    Type = BasicType.BasicDecimalType,
                    IsNillable = true
                };
            }
        }

        public PropertyDefinition Lagerbestand
        {
            get
            {
                // Lagerbestand is the stock quantity as a nillable decimal.
                return new PropertyDefinition
                {
                    Name = "Lagerbestand",
                    Type = BasicType.BasicDecimalType,
                    IsNillable = true
                };
            }
        }


        /// <summary>
        /// The C# property is called AdditionalZaehlmenge, but the schema name it publishes is
        /// "AdditionalMenge", so clients use that name. Unlike the batch resource, the value here
        /// is nillable.
        /// </summary>
        public PropertyDefinition AdditionalZaehlmenge
        {
            get
            {
                return new PropertyDefinition
                {
                    Name = "AdditionalMenge",
                    Type = BasicType.BasicDecimalType,
                    IsNillable = true
                };
            }
        }
        #endregion
    }
}
