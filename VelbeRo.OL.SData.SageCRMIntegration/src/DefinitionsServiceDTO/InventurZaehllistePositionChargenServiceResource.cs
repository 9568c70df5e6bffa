/*
 * Defines the schema of the service resource InventurZaehllistePositionChargen, which represents
 * one batch entry of a position on an inventory count list. The constructor allows post, put and
 * search. The property getters declare the fields: Mandant, ZaehllisteID, Position and Charge are
 * mandatory, non-nillable unique key fields, so together they identify one batch line. The
 * remaining fields hold stock references, counted and booked quantities, an expiry date and a long
 * text. All of these are nillable except AdditionalMenge. Each getter builds a new
 * PropertyDefinition on every call, so the schema cannot be changed through a returned object.
 */
using Sagede.Shared.SData.Schema;
using VelbeRo.OL.SData.SageCRMIntegration.Helper;

namespace VelbeRo.OL.SData.SageCRMIntegration.DefinitionsServiceDTO
{

    public class InventurZaehllistePositionChargenServiceResource : AbstractServiceResource
    {
        /// <summary>
        /// Post, put and search are enabled here; paging flags are not set in this constructor.
        /// </summary>
        public InventurZaehllistePositionChargenServiceResource() : base("InventurZaehllistePositionChargen", "InventurZaehllistePositionChargen", true) { CanPost = true; CanPut = true; CanSearch = true; }

        #region designer-properties

        public PropertyDefinition Mandant
        {
            get
            {
                // Mandant is a non-nillable Int16 key field, the same setup as in the generic
                // resources.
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
                // ZaehllisteID identifies the count list; it is the second part of the key.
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
                // Position is the line within the count list and the third part of the key.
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

        public PropertyDefinition Charge
        {
            get
            {
                // Charge completes the four-part key. Unlike the other key fields it sets no
                // Relationship.
                return new PropertyDefinition
                {
                    Name = "Charge",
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
                // BestandsID and IVBestandsID are nillable Int32 values, so a batch line may exist
                // without a linked stock record.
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
                // Gezaehlt is the counted quantity as a decimal; null is allowed, for example when
                // a line has not been counted yet.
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
                // Lagerbestand is the stock quantity as a nillable decimal, kept next to the
                // counted value.
                return new PropertyDefinition
                {
                    Name = "Lagerbestand",
                    Type = BasicType.BasicDecimalType,
                    IsNillable = true
                };
            }
        }


        public PropertyDefinition AdditionalMenge
        {
            get
            {
                // AdditionalMenge is declared non-nillable, so a request must carry a decimal
                // value for it; 0 is still a valid value.
                return new PropertyDefinition
                {
                    Name = "AdditionalMenge",
                    Type = BasicType.BasicDecimalType,
                    IsNillable = false
                };
            }
        }

        public PropertyDefinition Verfallsdatum
        {
            get
            {
                // Verfallsdatum is an optional date-time, so batches without an expiry date are
                // allowed.
                return new PropertyDefinition
                {
                    Name = "Verfallsdatum",
                    Type = BasicType.BasicDateTimeType,
                    IsNillable = true
                };
            }
        }

        public PropertyDefinition Langtext
        {
            get
            {
                // Langtext is an optional free-text string for the batch line.
                return new PropertyDefinition
                {
                    Name = "Langtext",
                    Type = BasicType.BasicStringType,
                    IsNillable = true
                };
            }
        }
        #endregion

    }
}
