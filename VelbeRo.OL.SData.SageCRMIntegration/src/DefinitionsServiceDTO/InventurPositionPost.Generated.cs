/*
 * Describes and carries the data for posting one position of an inventory count list.
 * `InventurPositionPostServiceRequest` declares every field as a `PropertyDefinition` with its
 * type, nillability and key flags, and enables POST and a template.
 * `InventurPositionPostServiceRequestDTO` holds the values in a `DataContainer` under string keys
 * that must match those definition names exactly. Its default constructor builds a complete
 * template: every scalar gets a default, `KeyValue` is built from the three key fields, and two
 * child sets (batches and serial numbers) each get one empty entry. The child element classes
 * repeat the same three key fields and `KeyValue` pattern.
 * `InventurPositionPostServiceRequestResource` only supplies fixed names through the sub-resource
 * constructor.
 */
using System;
using System.Collections.Generic;
using Sagede.Core.Data;
using Sagede.OfficeLine.Data.Entities;
using Sagede.Shared.SData.Schema;
using VelbeRo.OL.SData.SageCRMIntegration.Helper.Attributes;
using VelbeRo.OL.SData.SageCRMIntegration.Helper;

namespace VelbeRo.OL.SData.SageCRMIntegration.DefinitionsServiceDTO
{
    /// <summary>
    /// Schema side of the request. Each property getter builds a new `PropertyDefinition` on every
    /// access, so changing a returned instance has no lasting effect; the `Name` strings are the
    /// keys the DTO classes below read and write.
    /// </summary>
    public class InventurPositionPostServiceRequest : AbstractServiceResource
    {
        /// <summary>
        /// The default constructor turns on POST and the template flag, so this resource accepts
        /// posted positions and can offer a template built from its definitions.
        /// </summary>
        public InventurPositionPostServiceRequest()
        {
			this.CanPost = true;
			this.HasTemplate = true;
        }
        ///<summary>
        ///Use this constructor for sub service resource. 
        /// name = directory name of localization file - resources are found under the GetExecutingFolderPath()/resources/name path
        /// pluralName = name for the list
        /// createList = will Generate a List
        ///</summary>
        public InventurPositionPostServiceRequest(string name, string pluralName, bool createList) : base( name, pluralName, createList) 
        { 
 			// Sets the same two flags as the parameterless constructor, so both ways of building
 			// the resource expose POST and a template.
 			this.CanPost = true;
			this.HasTemplate = true;        
		}

        /// <summary>
        /// `Mandant`, `ZaehllisteID` and `Position` are the only definitions marked both mandatory
        /// and unique key, and none of them may be nil. Together they identify a position, and the
        /// DTO constructors build `KeyValue` from exactly these three.
        /// </summary>
        public PropertyDefinition Mandant { get { return new PropertyDefinition { Name = "Mandant",  Type = BasicType.BasicInt16Type , IsMandatory = true , IsUniqueKey = true , IsNillable = false }; } }
        public PropertyDefinition ZaehllisteID { get { return new PropertyDefinition { Name = "ZaehllisteID",  Type = BasicType.BasicInt32Type , IsMandatory = true , IsUniqueKey = true , IsNillable = false }; } }
        public PropertyDefinition Position { get { return new PropertyDefinition { Name = "Position",  Type = BasicType.BasicInt32Type , IsMandatory = true , IsUniqueKey = true , IsNillable = false }; } }
        /// <summary>
        /// `Artikelnummer`, `EanNummer` and `AuspraegungID` may not be nil but are not mandatory,
        /// so a request may leave them out but may not send them as nil.
        /// </summary>
        public PropertyDefinition Artikelnummer { get { return new PropertyDefinition { Name = "Artikelnummer",  Type = BasicType.BasicStringType , IsNillable = false }; } }
        public PropertyDefinition EanNummer { get { return new PropertyDefinition { Name = "EanNummer",  Type = BasicType.BasicStringType , IsNillable = false }; } }
        public PropertyDefinition AuspraegungID { get { return new PropertyDefinition { Name = "AuspraegungID",  Type = BasicType.BasicInt32Type , IsNillable = false }; } }
        /// <summary>
        /// `PlatzID` may be nil in the schema, while the DTO property is a plain `Int32` that the
        /// default constructor sets to 0.
        /// </summary>
        public PropertyDefinition PlatzID { get { return new PropertyDefinition { Name = "PlatzID",  Type = BasicType.BasicInt32Type , IsNillable = true }; } }
        public PropertyDefinition Chargenpflicht { get { return new PropertyDefinition { Name = "Chargenpflicht",  Type = BasicType.BasicBooleanType , IsNillable = true }; } }
        public PropertyDefinition Nachweispflicht { get { return new PropertyDefinition { Name = "Nachweispflicht",  Type = BasicType.BasicBooleanType , IsNillable = true }; } }

        /// <summary>
        /// Describes the batch child collection below as a child-to-parent relationship that can be
        /// read, posted and put. The definition `Name` must stay equal to the key passed to
        /// `SetChild` and `GetChildEx` in the DTO.
        /// </summary>
        [Relationship(Relationship.ChildToParent)]
        public PropertyDefinition InventurZaehllistePositionSeriennummern { get { return new PropertyDefinition { Name = "InventurZaehllistePositionSeriennummern",Label = "InventurZaehllistePositionSeriennummern", CanPut = true, CanPost = true, CanGet = true, Relationship = Relationship.ChildToParent, IsCollection = true }; } }

        /// <summary>
        /// Same shape as the serial-number collection above. The name matches the key the DTO uses
        /// for its batch set.
        /// </summary>
        [Relationship(Relationship.ChildToParent)]
        public PropertyDefinition InventurZaehllistePositionChargen { get { return new PropertyDefinition { Name = "InventurZaehllistePositionChargen",Label = "InventurZaehllistePositionChargen", CanPut = true, CanPost = true, CanGet = true, Relationship = Relationship.ChildToParent, IsCollection = true }; } }
        /// <summary>
        /// From here on every scalar may be nil. Each `BasicType` lines up with the DTO property
        /// type: Int16 for `Sperrstatus`, Int32 for the dimensions, Decimal for quantities and
        /// purchase prices, String for the text fields.
        /// </summary>
        public PropertyDefinition Zaehlmenge { get { return new PropertyDefinition { Name = "Zaehlmenge",  Type = BasicType.BasicDecimalType , IsNillable = true }; } }
        public PropertyDefinition AdditionalMenge { get { return new PropertyDefinition { Name = "AdditionalMenge",  Type = BasicType.BasicDecimalType , IsNillable = true }; } }
        public PropertyDefinition IstBestand { get { return new PropertyDefinition { Name = "IstBestand",  Type = BasicType.BasicDecimalType , IsNillable = true }; } }
        public PropertyDefinition Matchcode { get { return new PropertyDefinition { Name = "Matchcode",  Type = BasicType.BasicStringType , IsNillable = true }; } }
        public PropertyDefinition Buchbestand { get { return new PropertyDefinition { Name = "Buchbestand",  Type = BasicType.BasicDecimalType , IsNillable = true }; } }
        public PropertyDefinition Artikelgruppe { get { return new PropertyDefinition { Name = "Artikelgruppe",  Type = BasicType.BasicStringType , IsNillable = true }; } }
        public PropertyDefinition Hauptartikelgruppe { get { return new PropertyDefinition { Name = "Hauptartikelgruppe",  Type = BasicType.BasicStringType , IsNillable = true }; } }
        public PropertyDefinition Vaterartikelgruppe { get { return new PropertyDefinition { Name = "Vaterartikelgruppe",  Type = BasicType.BasicStringType , IsNillable = true }; } }
        public PropertyDefinition Lagermengeneinheit { get { return new PropertyDefinition { Name = "Lagermengeneinheit",  Type = BasicType.BasicStringType , IsNillable = true }; } }
        public PropertyDefinition Entnahmeverfahren { get { return new PropertyDefinition { Name = "Entnahmeverfahren",  Type = BasicType.BasicStringType , IsNillable = true }; } }
        public PropertyDefinition Lagerkennung { get { return new PropertyDefinition { Name = "Lagerkennung",  Type = BasicType.BasicStringType , IsNillable = true }; } }
        public PropertyDefinition Sperrstatus { get { return new PropertyDefinition { Name = "Sperrstatus",  Type = BasicType.BasicInt16Type , IsNillable = true }; } }
        public PropertyDefinition Dimension1 { get { return new PropertyDefinition { Name = "Dimension1",  Type = BasicType.BasicInt32Type , IsNillable = true }; } }
        public PropertyDefinition Dimension2 { get { return new PropertyDefinition { Name = "Dimension2",  Type = BasicType.BasicInt32Type , IsNillable = true }; } }
        public PropertyDefinition Dimension3 { get { return new PropertyDefinition { Name = "Dimension3",  Type = BasicType.BasicInt32Type , IsNillable = true }; } }
        public PropertyDefinition LetzterEK { get { return new PropertyDefinition { Name = "LetzterEK",  Type = BasicType.BasicDecimalType , IsNillable = true }; } }
        public PropertyDefinition MittlererEK { get { return new PropertyDefinition { Name = "MittlererEK",  Type = BasicType.BasicDecimalType , IsNillable = true }; } }
        public PropertyDefinition KalkulatorischerEK { get { return new PropertyDefinition { Name = "KalkulatorischerEK",  Type = BasicType.BasicDecimalType , IsNillable = true }; } }
    }

    /// <summary>
    /// Value carrier for one posted position. Every property reads with `GetValue&lt;T&gt;` and
    /// writes through the indexer under a string key, so the container itself, not fields of this
    /// class, holds all the state.
    /// </summary>
    public class InventurPositionPostServiceRequestDTO : DataContainer
    {
        /// <summary>
        /// Builds a template instance with every field present. Numbers start at 0, strings at
        /// `string.Empty` and flags at false, so a fresh instance holds no null strings.
        /// </summary>
        public InventurPositionPostServiceRequestDTO()
        {
			// The key fields are assigned before the `KeyValue` lines below because those lines
			// read them.
			Mandant = 0;
			ZaehllisteID = 0;
			Position = 0;
			// With the defaults above, `KeyValue` gains "Mandant:=0;ZaehllisteID:=0;Position:=0;".
			// The key setters below only write to the indexer, so setting the keys later through
			// them does not change what is appended here.
			this.KeyValue += ("Mandant:=" + Mandant + ";");
			this.KeyValue += ("ZaehllisteID:=" + ZaehllisteID + ";");
			this.KeyValue += ("Position:=" + Position + ";");
			Artikelnummer = string.Empty;
			EanNummer = string.Empty;
			AuspraegungID = 0;
			Dimension1 = 0;
			Dimension2 = 0;
			Dimension3 = 0;
			Lagerkennung = string.Empty;
			Lagermengeneinheit = string.Empty;
			LetzterEK = 0;
			Matchcode = string.Empty;
			MittlererEK = 0;
			Nachweispflicht = false;
			Chargenpflicht = false;
			Buchbestand = 0;
			AdditionalMenge = 0;
			Artikelgruppe = string.Empty;
			Vaterartikelgruppe = string.Empty;
			Hauptartikelgruppe = string.Empty;
			IstBestand = 0;
			PlatzID = 0;
			Sperrstatus = 0;
			Zaehlmenge = 0;
			Entnahmeverfahren = string.Empty;
			KalkulatorischerEK = 0;
			// Puts one default batch entry into the batch set and stores the set under
			// "InventurZaehllistePositionChargen". The template therefore shows the child
			// element's fields, and that entry itself carries key values of 0.
			InventurZaehllistePositionChargenDTO TempInventurZaehllistePositionChargen = new InventurZaehllistePositionChargenDTO();
			TempInventurZaehllistePositionChargen.Add(new InventurZaehllistePositionChargeDTO());
			this.SetChild<InventurZaehllistePositionChargenDTO>(TempInventurZaehllistePositionChargen, "InventurZaehllistePositionChargen");
			// Same for serial numbers, stored under "InventurZaehllistePositionSeriennummern",
			// which is the key the property getter and setter use.
			InventurZaehllistePositionSeriennummernDTO TempInventurZaehllistePositionSeriennummern = new InventurZaehllistePositionSeriennummernDTO();
			TempInventurZaehllistePositionSeriennummern.Add(new InventurZaehllistePositionSeriennummerDTO());
			this.SetChild<InventurZaehllistePositionSeriennummernDTO>(TempInventurZaehllistePositionSeriennummern, "InventurZaehllistePositionSeriennummern");
		}

        /// <summary>
        /// Wraps an existing container element and sets no defaults and no `KeyValue`, so values
        /// come only from that element.
        /// </summary>
        public InventurPositionPostServiceRequestDTO(IDataContainerElement container)
            : base(container)
        {
        }

		/// <summary>
		/// Key field. The string "Mandant" must match both the schema definition and the `KeyValue`
		/// prefix used in the constructor.
		/// </summary>
		public Int16 Mandant
		{
			get { return this.GetValue<Int16>("Mandant"); }
			set { this["Mandant"] = value; }
		}

		public Int32 ZaehllisteID
		{
			get { return this.GetValue<Int32>("ZaehllisteID"); }
			set { this["ZaehllisteID"] = value; }
		}

		public Int32 Position
		{
			get { return this.GetValue<Int32>("Position"); }
			set { this["Position"] = value; }
		}

		public String Artikelnummer
		{
			get { return this.GetValue<String>("Artikelnummer"); }
			set { this["Artikelnummer"] = value; }
		}

		public String Matchcode
		{
			get { return this.GetValue<String>("Matchcode"); }
			set { this["Matchcode"] = value; }
		}

		public String EanNummer
		{
			get { return this.GetValue<String>("EanNummer"); }
			set { this["EanNummer"] = value; }
		}

		public Int32 AuspraegungID
		{
			get { return this.GetValue<Int32>("AuspraegungID"); }
			set { this["AuspraegungID"] = value; }
		}

		/// <summary>
		/// Kept as a non-nullable `Int32` even though the definition allows nil.
		/// </summary>
		public Int32 PlatzID
		{
			get { return this.GetValue<Int32>("PlatzID"); }
			set { this["PlatzID"] = value; }
		}

		public Boolean Chargenpflicht
		{
			get { return this.GetValue<Boolean>("Chargenpflicht"); }
			set { this["Chargenpflicht"] = value; }
		}

		public Boolean Nachweispflicht
		{
			get { return this.GetValue<Boolean>("Nachweispflicht"); }
			set { this["Nachweispflicht"] = value; }
		}

		public Decimal IstBestand
		{
			get { return this.GetValue<Decimal>("IstBestand"); }
			set { this["IstBestand"] = value; }
		}

		public Decimal Zaehlmenge
		{
			get { return this.GetValue<Decimal>("Zaehlmenge"); }
			set { this["Zaehlmenge"] = value; }
		}

		public Decimal AdditionalMenge
		{
			get { return this.GetValue<Decimal>("AdditionalMenge"); }
			set { this["AdditionalMenge"] = value; }
		}

		public InventurZaehllistePositionSeriennummernDTO InventurZaehllistePositionSeriennummern
		{
			get
			{
				// Reads the serial-number set under its key and hands `GetChildEx` a factory that
				// builds an empty set.
				return this.GetChildEx<InventurZaehllistePositionSeriennummernDTO>("InventurZaehllistePositionSeriennummern",
					() => new InventurZaehllistePositionSeriennummernDTO());
			}
			// Replaces the child set under the same key that the getter and the default
			// constructor use. Using a different key here would leave the getter reading the old
			// set.
			set { this.SetChild<InventurZaehllistePositionSeriennummernDTO>(value, "InventurZaehllistePositionSeriennummern"); }
		}

		public InventurZaehllistePositionChargenDTO InventurZaehllistePositionChargen
		{
			get
			{
				// Same pattern as the serial-number getter, using the batch set's key and a
				// factory for an empty `InventurZaehllistePositionChargenDTO`.
				return this.GetChildEx<InventurZaehllistePositionChargenDTO>("InventurZaehllistePositionChargen",
					() => new InventurZaehllistePositionChargenDTO());
			}
			// Stores the batch set under the key the getter reads.
			set { this.SetChild<InventurZaehllistePositionChargenDTO>(value, "InventurZaehllistePositionChargen"); }
		}

		public Decimal Buchbestand
		{
			get { return this.GetValue<Decimal>("Buchbestand"); }
			set { this["Buchbestand"] = value; }
		}

		public String Artikelgruppe
		{
			get { return this.GetValue<String>("Artikelgruppe"); }
			set { this["Artikelgruppe"] = value; }
		}

		public String Hauptartikelgruppe
		{
			get { return this.GetValue<String>("Hauptartikelgruppe"); }
			set { this["Hauptartikelgruppe"] = value; }
		}

		public String Vaterartikelgruppe
		{
			get { return this.GetValue<String>("Vaterartikelgruppe"); }
			set { this["Vaterartikelgruppe"] = value; }
		}

		public String Lagermengeneinheit
		{
			get { return this.GetValue<String>("Lagermengeneinheit"); }
			set { this["Lagermengeneinheit"] = value; }
		}

		public String Entnahmeverfahren
		{
			get { return this.GetValue<String>("Entnahmeverfahren"); }
			set { this["Entnahmeverfahren"] = value; }
		}

		/// <summary>
		/// `Int16` here matches `BasicInt16Type` in the schema; writing a wider value type would
		/// not match the definition.
		/// </summary>
		public Int16 Sperrstatus
		{
			get { return this.GetValue<Int16>("Sperrstatus"); }
			set { this["Sperrstatus"] = value; }
		}

		public String Lagerkennung
		{
			get { return this.GetValue<String>("Lagerkennung"); }
			set { this["Lagerkennung"] = value; }
		}

		public Int32 Dimension1
		{
			get { return this.GetValue<Int32>("Dimension1"); }
			set { this["Dimension1"] = value; }
		}

		public Int32 Dimension2
		{
			get { return this.GetValue<Int32>("Dimension2"); }
			set { this["Dimension2"] = value; }
		}

		public Int32 Dimension3
		{
			get { return this.GetValue<Int32>("Dimension3"); }
			set { this["Dimension3"] = value; }
		}

		public Decimal LetzterEK
		{
			get { return this.GetValue<Decimal>("LetzterEK"); }
			set { this["LetzterEK"] = value; }
		}

		public Decimal MittlererEK
		{
			get { return this.GetValue<Decimal>("MittlererEK"); }
			set { this["MittlererEK"] = value; }
		}

		public Decimal KalkulatorischerEK
		{
			get { return this.GetValue<Decimal>("KalkulatorischerEK"); }
			set { this["KalkulatorischerEK"] = value; }
		}
    }


#region InventurZaehllistePositionSeriennummernDTO

	
	/// <summary>
	/// Collection type for serial-number entries of a position. The element constructor wraps an
	/// existing container element instead of starting empty.
	/// </summary>
	public class InventurZaehllistePositionSeriennummernDTO : DataContainerSet<InventurZaehllistePositionSeriennummerDTO>
	{
		public InventurZaehllistePositionSeriennummernDTO()
		{
		}
		public InventurZaehllistePositionSeriennummernDTO(IDataContainerElement element)
			: base(element)
		{
		}
	}
#endregion

#region InventurZaehllistePositionSeriennummerDTO

	
	/// <summary>
	/// One serial-number line of a position. It carries the same three key fields as the parent
	/// plus stock IDs and counted quantities.
	/// </summary>
	public class InventurZaehllistePositionSeriennummerDTO : DataContainer
	{
		public InventurZaehllistePositionSeriennummerDTO()
		{
			// The keys are set to 0 first so that the `KeyValue` lines below append
			// "Mandant:=0;ZaehllisteID:=0;Position:=0;".
			Mandant = 0;
			ZaehllisteID = 0;
			Position = 0;
			this.KeyValue += ("Mandant:=" + Mandant + ";");
			this.KeyValue += ("ZaehllisteID:=" + ZaehllisteID + ";");
			this.KeyValue += ("Position:=" + Position + ";");
			Seriennummer = string.Empty;
			BestandsID = 0;
			IVBestandsID = 0;
			AdditionalMenge = 0;
			Gezaehlt = 0;
			Lagerbestand = 0;
		}
		/// <summary>
		/// Wraps existing data without defaults or `KeyValue`.
		/// </summary>
		public InventurZaehllistePositionSeriennummerDTO(IDataContainerElement containerelement)
			: base(containerelement)
		{
		}

		public Int16 Mandant
		{
			get { return this.GetValue<Int16>("Mandant"); }
			set { this["Mandant"] = value; }
		}

		public Int32 ZaehllisteID
		{
			get { return this.GetValue<Int32>("ZaehllisteID"); }
			set { this["ZaehllisteID"] = value; }
		}

		public Int32 Position
		{
			get { return this.GetValue<Int32>("Position"); }
			set { this["Position"] = value; }
		}

		public String Seriennummer
		{
			get { return this.GetValue<String>("Seriennummer"); }
			set { this["Seriennummer"] = value; }
		}

		public Int32 BestandsID
		{
			get { return this.GetValue<Int32>("BestandsID"); }
			set { this["BestandsID"] = value; }
		}

		public Int32 IVBestandsID
		{
			get { return this.GetValue<Int32>("IVBestandsID"); }
			set { this["IVBestandsID"] = value; }
		}

		public Decimal Gezaehlt
		{
			get { return this.GetValue<Decimal>("Gezaehlt"); }
			set { this["Gezaehlt"] = value; }
		}

		public Decimal Lagerbestand
		{
			get { return this.GetValue<Decimal>("Lagerbestand"); }
			set { this["Lagerbestand"] = value; }
		}

		public Decimal AdditionalMenge
		{
			get { return this.GetValue<Decimal>("AdditionalMenge"); }
			set { this["AdditionalMenge"] = value; }
		}
	}
#endregion

#region InventurZaehllistePositionChargenDTO

	
	/// <summary>
	/// Collection type for batch entries of a position, built empty or around an existing container
	/// element.
	/// </summary>
	public class InventurZaehllistePositionChargenDTO : DataContainerSet<InventurZaehllistePositionChargeDTO>
	{
		public InventurZaehllistePositionChargenDTO()
		{
		}
		public InventurZaehllistePositionChargenDTO(IDataContainerElement element)
			: base(element)
		{
		}
	}
#endregion

#region InventurZaehllistePositionChargeDTO

	
	/// <summary>
	/// One batch line of a position. It has the same key and quantity fields as the serial-number
	/// line, plus an expiry date and a long text.
	/// </summary>
	public class InventurZaehllistePositionChargeDTO : DataContainer
	{
		public InventurZaehllistePositionChargeDTO()
		{
			Mandant = 0;
			ZaehllisteID = 0;
			Position = 0;
			// `KeyValue` is built from the key fields set just above, giving
			// "Mandant:=0;ZaehllisteID:=0;Position:=0;" for a new instance.
			this.KeyValue += ("Mandant:=" + Mandant + ";");
			this.KeyValue += ("ZaehllisteID:=" + ZaehllisteID + ";");
			this.KeyValue += ("Position:=" + Position + ";");
			Charge = string.Empty;
			BestandsID = 0;
			IVBestandsID = 0;
			AdditionalMenge = 0;
			Gezaehlt = 0;
			Lagerbestand = 0;
			// The expiry date defaults to the current day at construction, so two templates built
			// on different days differ in this field.
			Verfallsdatum = DateTime.Today;
			Langtext = "";
		}
		/// <summary>
		/// Wraps existing data. `Verfallsdatum` and `Langtext` keep whatever the element holds.
		/// </summary>
		public InventurZaehllistePositionChargeDTO(IDataContainerElement containerelement)
			: base(containerelement)
		{
		}

		public Int16 Mandant
		{
			get { return this.GetValue<Int16>("Mandant"); }
			set { this["Mandant"] = value; }
		}

		public Int32 ZaehllisteID
		{
			get { return this.GetValue<Int32>("ZaehllisteID"); }
			set { this["ZaehllisteID"] = value; }
		}

		public Int32 Position
		{
			get { return this.GetValue<Int32>("Position"); }
			set { this["Position"] = value; }
		}

		public String Charge
		{
			get { return this.GetValue<String>("Charge"); }
			set { this["Charge"] = value; }
		}

		public Int32 BestandsID
		{
			get { return this.GetValue<Int32>("BestandsID"); }
			set { this["BestandsID"] = value; }
		}

		public Int32 IVBestandsID
		{
			get { return this.GetValue<Int32>("IVBestandsID"); }
			set { this["IVBestandsID"] = value; }
		}

		public Decimal Gezaehlt
		{
			get { return this.GetValue<Decimal>("Gezaehlt"); }
			set { this["Gezaehlt"] = value; }
		}

		public Decimal Lagerbestand
		{
			get { return this.GetValue<Decimal>("Lagerbestand"); }
			set { this["Lagerbestand"] = value; }
		}

		public Decimal AdditionalMenge
		{
			get { return this.GetValue<Decimal>("AdditionalMenge"); }
			set { this["AdditionalMenge"] = value; }
		}

		/// <summary>
		/// Stored as `DateTime` under "Verfallsdatum". The default constructor fills it with
		/// `DateTime.Today`.
		/// </summary>
		public DateTime Verfallsdatum
		{
			get { return this.GetValue<DateTime>("Verfallsdatum"); }
			set { this["Verfallsdatum"] = value; }
		}

		public String Langtext
		{
			get { return this.GetValue<String>("Langtext"); }
			set { this["Langtext"] = value; }
		}
	}
#endregion

#region InventurPositionPostServiceRequestResource

	/// <summary>
	/// Use this class to create a sample. It is not related to any code-generating functions
	/// </summary>
    public class InventurPositionPostServiceRequestResource : InventurPositionPostServiceRequest
    {
        /// <summary>
        /// Passes the same sample name as both the localization directory name and the plural name,
        /// with false for `createList`, so no list is generated for this sample resource.
        /// </summary>
        public InventurPositionPostServiceRequestResource():base("InventurPositionPostServiceRequestSample","InventurPositionPostServiceRequestSample",false)
        {
        }
    }

#endregion
}
