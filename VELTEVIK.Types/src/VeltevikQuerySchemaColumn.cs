/*
 * Describes one output column of a query schema as a set of property-grid-editable settings,
 * grouped into categories for common, output, drill, summary and CRM link options. The keys passed
 * to the LocalizedDisplayName, LocalizedCategory and LocalizedDescription attributes match the
 * cases in GetLocalizedString, which picks German texts when the current culture name starts with
 * "de" and English otherwise, and falls back to GlobalLocalizedStrings for any other key.
 * Properties marked XmlIgnore and Browsable(false) are computed on each read for list display,
 * such as localized Yes/No texts, enum descriptions and the drill service name. They are neither
 * stored in XML nor shown in the grid. AvailableDataServices must be assigned from outside before
 * anything reads it, because the class never fills its backing list itself. ToVeltevikColumn
 * reduces the column to its name and type.
 */
namespace VELTEVIK.Types
{
	#region Using Directives

	using System;
	using System.Drawing.Design;
	using System.Windows.Forms.Design;
	using System.Globalization;
	using System.Xml.Serialization;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.CodeDom;
	using VELTEVIK.Types.PropertyGridEditors;
	#endregion

	#region Description Table
	#endregion

	[Serializable]
	public class VeltevikQuerySchemaColumn:VELTEVIK.Types.Interfaces.IVeltevikProvidesDataServiceChoice
	{
		/// <summary>
		/// Excluded from both XML and binary serialization, so after any round trip this is null
		/// again and the AvailableDataServices getter throws until a list is assigned anew.
		/// </summary>
		[XmlIgnore]        
		[NonSerialized]
		private List<DataServiceBase> _AvailableDataServices;
		/// <summary>
		/// Checks run in a fixed order: CAT_Common always goes to the global table, CAT_Drill is
		/// the same fixed text in every culture, then the culture-specific switch is tried, and any
		/// key it does not match falls through to GlobalLocalizedStrings.Localize at the end. The
		/// numeric prefixes keep labels in the intended order when they are sorted as text. The
		/// leading space on single-digit output labels pads them to the width of "10.", so " 9.
		/// Alignment in list" sorts before "10. Column width in list" because a space precedes '1'.
		/// </summary>
		public static string GetLocalizedString(string Key)
		{
            if (Key == "CAT_Common") return GlobalLocalizedStrings.Localize(Key);
            if (Key == "CAT_Drill") return "3. Drill";
			// Matches every German culture name such as de-DE, de-AT or de-CH; the invariant
			// culture has an empty name and so gets English.
			if (System.Globalization.CultureInfo.CurrentCulture.Name.StartsWith("de"))
			{
				// Plain keys give grid display names and DESC_ keys give grid descriptions; a
				// property with no DESC_ case here, such as ColumnType, reaches the global
				// fallback below.
				switch (Key)
				{
					case "CAT_Output": return "2. Ausgabe"; 
					case "CAT_Summary": return "4. Zusammenfassung"; 
					case "CAT_Link": return "5. CRM Verknüpfung"; 
					case "Name": return "1. Name"; 
					case "ColumnType": return "2. Typ"; 
					case "FilterBy": return "3. Filtern nach (nur 1.0)"; 
                    case "DESC_FilterBy": return "Steuert die Filterfunktion in der Ausgabe. Wird nur in ERP-Fokus 1.0 verwendet."; 
					case "DefaultSortBy": return "4. Standardsortierung"; 
					case "SortDescending": return "5. Absteigend sortieren"; 
					case "DefaultFilter": return "6. Standardfilter"; 
                    case "DESC_DefaultFilter": return "Bei erstem Aufruf wird dieser Filter angewendet. Der Wert #T wird mit dem aktuellen Datum TT.MM.JJJJ ersetzt. Der Wert #U wird mit der übertragenen Benutzerkennung ersetzt."; 
					case "DefaultFilterOperator": return "7. Standardfilter Operator"; 
					case "Display": return " 1. Anzeigen"; 
					case "DESC_Display": return "Spalte in Ergebnisanzeige ausgeben."; 
					case "DisplayHeading": return " 2. Ausgabe im Kopfbereich (nur 1.0)"; 
                    case "DESC_DisplayHeading": return "Spalte im Kopfbildschirm statt in der Liste ausgeben. Wird nur in ERP-Fokus 1.0 verwendet."; 
					case "Order": return " 3. Reihenfolge"; 
					case "DESC_Order": return "Reihenfolge in Liste, Detailbildschirm und Kopfbildschirm."; 
					case "OrderFilter": return " 4. Reihenfolge im Filterbildschirm (nur 1.0)"; 
                    case "DESC_OrderFilter": return "Wird nur in ERP-Fokus 1.0 verwendet."; 
					case "Caption": return " 5. Beschriftung"; 
					case "DESC_Caption": return "Kann im CRM mit der Beschriftungsgruppe 'VeltevikServiceColumns' übersetzt werden."; 
					case "Parameter": return " 6. Statische Ausgabe"; 
					case "DESC_Parameter": return "Diese Zeichenkette wird statt des Inhalts ausgegeben. Der originale Inhalt kann aber weiterhin für Drills verwendet werden."; 
					case "LookupFamily": return " 7. Beschriftungsgruppe"; 
					case "DESC_LookupFamily": return "Diese Beschriftungsgruppe wird im CRM für den Filterbildschirm verwendet, um ein Auswahlfeld darzustellen."; 
					case "ShowAsIcon": return " 8. Als Icon ausgeben"; 
					case "DESC_ShowAsIcon": return "Hiermit wird statt des Inhalts ein Icon in der Liste ausgegeben. Voraussetzung ist die Festlegung einer Beschriftungsgruppe."; 
					case "ListAlignment": return " 9. Ausrichtung in Liste"; 
					case "ColumnWidth": return "10. Spaltenbreite in Liste (nur 1.0)"; 
                    case "DESC_ColumnWidth": return "Wird nur in ERP-Fokus 1.0 verwendet. Beispiel: 10%."; 
					case "DrillService": return "1. Drill Datendienst"; 
					case "DESC_DrillService": return "Wählen Sie hier den Datendienst, der per Hyperlink geöffnet werden soll."; 
					case "DrillColumn": return "2. Drill Vergleichsspalte"; 
					case "DESC_DrillColumn": return "Wählen Sie hier die Spalte des Datendienstes aus, die mit dem Wert der aktuellen Spalte übereinstimmen muss."; 
					case "SummaryType": return "1. Funktion"; 
					case "ShowUnderList": return "2. Im Listen-Modus unter Liste ausgeben (nur 1.0)"; 
					case "DESC_ShowUnderList": return "Wird nur in ERP-Fokus 1.0 verwendet."; 
					case "CrmEntity": return "1. Entität oder .Net DLL"; 
                    case "DESC_CrmEntity": return "Diese Entität wird über dem folgenden Vergleich verknüpft und kann im CRM per Hyperlink geöffnet werden. Alternativ kann ein Sprungziel für eine .Net DLL angegeben werden (Name.dll-RunMethod), wobei der folgende Wert den Namen des URL-Parameters definiert."; 
					case "CrmField": return "2. Vergleichsfeld oder URL-Parameter"; 
					case "DESC_CrmField": return "Der Wert dieser Spalte muss mit dem Wert des Vergleichsfeldes im CRM übereinstimmen."; 
					case "OpenAsNewWindow": return "3. Verknüpfung in neuem Fenster öffnen"; 
				}
			}
			else
			{
				// The English table holds the same keys as the German one, so a key added to only
				// one of them would show the global fallback text in the other culture.
				switch (Key)
				{
					case "CAT_Output": return "2. Output"; 
					case "CAT_Summary": return "4. Summary"; 
					case "CAT_Link": return "5. CRM Hyperlink"; 
					case "Name": return "1. Name"; 
					case "ColumnType": return "2. Type"; 
					case "FilterBy": return "3. Filtern by (only 1.0)"; 
                    case "DESC_FilterBy": return "Controls the filter function in the output. Only used in ERP Focus 1.0.";
					case "DefaultSortBy": return "4. Default sorting"; 
					case "SortDescending": return "5. Sort in descending order"; 
					case "DefaultFilter": return "6. Standard filter"; 
                    case "DESC_DefaultFilter": return "On the first call, this filter is applied. The value #T is replaced with the current date DD.MM.YYYY. The value #U is replaced with the transmitted user ID.";
					case "DefaultFilterOperator": return "7. Standard filter operator"; 
					case "Display": return " 1. Display"; 
					case "DESC_Display": return "Output column in result display."; 
					case "DisplayHeading": return " 2. Output in the header area (only 1.0)"; 
                    case "DESC_DisplayHeading": return "Output a column in the head screen instead of in the list. Only used in ERP Focus 1.0.";
					case "Order": return " 3. Order"; 
					case "DESC_Order": return "Order in list, detail screen and header screen."; 
					case "OrderFilter": return " 4. Order in the filter screen (only 1.0)"; 
                    case "DESC_OrderFilter": return "Only used in ERP Focus 1.0.";
					case "Caption": return " 5. Caption"; 
                    case "DESC_Caption": return "Can be translated in CRM with the caption group 'VeltevikServiceColumns'.";
					case "Parameter": return " 6. Static output"; 
                    case "DESC_Parameter": return "This string is output instead of the content. The original content can still be used for drills.";
					case "LookupFamily": return " 7. Caption group"; 
					case "DESC_LookupFamily": return "This label group is used in CRM for the filter screen to display a selection box."; 
					case "ShowAsIcon": return " 8. Show as icon"; 
                    case "DESC_ShowAsIcon": return "This will display an icon in the list instead of the content. Prerequisite is the definition of a caption group.";
					case "ListAlignment": return " 9. Alignment in list"; 
					case "ColumnWidth": return "10. Column width in list (only 1.0)"; 
                    case "DESC_ColumnWidth": return "Only used in ERP Focus 1.0. Example: 10%.";
					case "DrillService": return "1. Drill data service"; 
                    case "DESC_DrillService": return "Select here the data service to be opened via hyperlink.";
					case "DrillColumn": return "2. Drill comparison column"; 
                    case "DESC_DrillColumn": return "Here, select the column of the data service that must match the value of the current column.";
					case "SummaryType": return "1. Function"; 
					case "ShowUnderList": return "2. In list mode, under List output (only 1.0)"; 
					case "DESC_ShowUnderList": return "Only used in ERP Focus 1.0."; 
					case "CrmEntity": return "1. Entity or .Net DLL"; 
                    case "DESC_CrmEntity": return "This entity is linked via the following comparison and can be opened in CRM via hyperlink. Alternatively, a jump destination can be specified for a .Net DLL (Name.dll-RunMethod), where the following value defines the name of the URL parameter.";
					case "CrmField": return "2. Comparison field or URL parameter"; 
					case "DESC_CrmField": return "The value of this column must match the value of the comparison field in CRM."; 
					case "OpenAsNewWindow": return "3. Open the link in a new window"; 
				}
			}
			// Reached for keys neither table matches, including keys that only the global table
			// knows.
			return GlobalLocalizedStrings.Localize(Key);
		}

		///<summary>The normal c'tor with an empty name</summary>
		public VeltevikQuerySchemaColumn()
		{
			// Defaults shared by all three constructors are an empty name, no summary, String
			// type, left alignment and Display on. Other booleans start false and other strings
			// null. The constructors do not chain, so a new default must be written into each of
			// them.
			Name = "";
			SummaryType = QuerySummaryTypes.NONE;
			ColumnType = ColumnTypes.String;
			ListAlignment = ColumnAlignment.LEFT;
			Display = true;
		}

		///<summary>The c'tor with the column name</summary>
		public VeltevikQuerySchemaColumn(string _Name)
		{
			// Same defaults as the parameterless constructor, with the given name.
			Name = _Name;
			SummaryType = QuerySummaryTypes.NONE;
			ColumnType = ColumnTypes.String;
			ListAlignment = ColumnAlignment.LEFT;
			Display = true;
		}

		///<summary>The c'tor with the column name and its type</summary>
		public VeltevikQuerySchemaColumn(string _Name, ColumnTypes _ColumnType)
		{
			// Same defaults again, with both name and column type taken from the caller.
			Name = _Name;
			SummaryType = QuerySummaryTypes.NONE;
			ColumnType = _ColumnType;
			ListAlignment = ColumnAlignment.LEFT;
			Display = true;
		}
        
		/// <summary>
		/// Hidden from the grid but not XmlIgnore, so it is still written to and read from XML.
		/// </summary>
		[Browsable(false)]
		public int MaxLength { get; set; }

		/// <summary>
		/// Read-only in the grid, so the name comes only from a constructor or from code; ToString
		/// and ToVeltevikColumn both return or use it.
		/// </summary>
		[LocalizedDisplayName(typeof(VeltevikQuerySchemaColumn), "Name")]
		[LocalizedCategory(typeof(VeltevikQuerySchemaColumn), "CAT_Common")]
		[ReadOnly(true)]
		public string Name { get; set; }

		/// <summary>
		/// EnumTypeConverter shows the enum in the grid; ColumnTypeName gives the enum description
		/// for lists.
		/// </summary>
		[LocalizedDisplayName(typeof(VeltevikQuerySchemaColumn), "ColumnType")]
		[LocalizedCategory(typeof(VeltevikQuerySchemaColumn), "CAT_Common")]
		[TypeConverter(typeof(EnumTypeConverter))]
		public ColumnTypes ColumnType { get; set; }

		/// <summary>
		/// YesNoTypeConverter presents the bool as a yes/no choice in the grid; FilterByName gives
		/// the matching localized text for lists.
		/// </summary>
		[LocalizedDisplayName(typeof(VeltevikQuerySchemaColumn), "FilterBy")]
		[LocalizedCategory(typeof(VeltevikQuerySchemaColumn), "CAT_Common")]
		[LocalizedDescription(typeof(VeltevikQuerySchemaColumn), "DESC_FilterBy")]
		[TypeConverter(typeof(YesNoTypeConverter))]
		public bool FilterBy { get; set; }

		[LocalizedDisplayName(typeof(VeltevikQuerySchemaColumn), "DefaultSortBy")]
		[LocalizedCategory(typeof(VeltevikQuerySchemaColumn), "CAT_Common")]
		[TypeConverter(typeof(YesNoTypeConverter))]
		public bool DefaultSortBy { get; set; }
		
		[LocalizedDisplayName(typeof(VeltevikQuerySchemaColumn), "SortDescending")]
		[LocalizedCategory(typeof(VeltevikQuerySchemaColumn), "CAT_Common")]
		[TypeConverter(typeof(YesNoTypeConverter))]
		public bool SortDescending { get; set; }

		/// <summary>
		/// Stored exactly as entered, including the #T and #U placeholders named in its
		/// description.
		/// </summary>
		[LocalizedDisplayName(typeof(VeltevikQuerySchemaColumn), "DefaultFilter")]
		[LocalizedCategory(typeof(VeltevikQuerySchemaColumn), "CAT_Common")]
		[LocalizedDescription(typeof(VeltevikQuerySchemaColumn), "DESC_DefaultFilter")]
		public string DefaultFilter { get; set; }

		/// <summary>
		/// No constructor sets this, so a new column has the enum member with value zero.
		/// </summary>
		[LocalizedDisplayName(typeof(VeltevikQuerySchemaColumn), "DefaultFilterOperator")]
		[LocalizedCategory(typeof(VeltevikQuerySchemaColumn), "CAT_Common")]
		[TypeConverter(typeof(EnumTypeConverter))]
		public QueryFilterOperatorTypes DefaultFilterOperator { get; set; }

		/// <summary>
		/// True from every constructor; DisplayName turns it into localized Yes/No text.
		/// </summary>
		[LocalizedDisplayName(typeof(VeltevikQuerySchemaColumn), "Display")]
		[LocalizedCategory(typeof(VeltevikQuerySchemaColumn), "CAT_Output")]
		[LocalizedDescription(typeof(VeltevikQuerySchemaColumn), "DESC_Display")]
		[TypeConverter(typeof(YesNoTypeConverter))]
		public bool Display { get; set; }

		[LocalizedDisplayName(typeof(VeltevikQuerySchemaColumn), "DisplayHeading")]
		[LocalizedCategory(typeof(VeltevikQuerySchemaColumn), "CAT_Output")]
		[LocalizedDescription(typeof(VeltevikQuerySchemaColumn), "DESC_DisplayHeading")]
		[TypeConverter(typeof(YesNoTypeConverter))]
		public bool DisplayHeading { get; set; }

		/// <summary>
		/// Not set by the constructors, so new columns all share order 0 until one is assigned.
		/// </summary>
		[LocalizedDisplayName(typeof(VeltevikQuerySchemaColumn), "Order")]
		[LocalizedCategory(typeof(VeltevikQuerySchemaColumn), "CAT_Output")]
		[LocalizedDescription(typeof(VeltevikQuerySchemaColumn), "DESC_Order")]
		public int Order { get; set; }

		[LocalizedDisplayName(typeof(VeltevikQuerySchemaColumn), "OrderFilter")]
		[LocalizedCategory(typeof(VeltevikQuerySchemaColumn), "CAT_Output")]
		[LocalizedDescription(typeof(VeltevikQuerySchemaColumn), "DESC_OrderFilter")]
		public int OrderFilter { get; set; }

		[LocalizedDisplayName(typeof(VeltevikQuerySchemaColumn), "Caption")]
		[LocalizedCategory(typeof(VeltevikQuerySchemaColumn), "CAT_Output")]
		[LocalizedDescription(typeof(VeltevikQuerySchemaColumn), "DESC_Caption")]
		public string Caption { get; set; }

		/// <summary>
		/// Text shown in place of the cell content; DrillColumn still compares against the real
		/// value.
		/// </summary>
		[LocalizedDisplayName(typeof(VeltevikQuerySchemaColumn), "Parameter")]
		[LocalizedCategory(typeof(VeltevikQuerySchemaColumn), "CAT_Output")]
		[LocalizedDescription(typeof(VeltevikQuerySchemaColumn), "DESC_Parameter")]
		public string Parameter { get; set; }

		[LocalizedDisplayName(typeof(VeltevikQuerySchemaColumn), "LookupFamily")]
		[LocalizedCategory(typeof(VeltevikQuerySchemaColumn), "CAT_Output")]
		[LocalizedDescription(typeof(VeltevikQuerySchemaColumn), "DESC_LookupFamily")]
		public string LookupFamily { get; set; }

		[LocalizedDisplayName(typeof(VeltevikQuerySchemaColumn), "ShowAsIcon")]
		[LocalizedCategory(typeof(VeltevikQuerySchemaColumn), "CAT_Output")]
		[LocalizedDescription(typeof(VeltevikQuerySchemaColumn), "DESC_ShowAsIcon")]
		[TypeConverter(typeof(YesNoTypeConverter))]
		public bool ShowAsIcon { get; set; }

		/// <summary>
		/// Set to LEFT by every constructor.
		/// </summary>
		[LocalizedDisplayName(typeof(VeltevikQuerySchemaColumn), "ListAlignment")]
		[LocalizedCategory(typeof(VeltevikQuerySchemaColumn), "CAT_Output")]
		[TypeConverter(typeof(EnumTypeConverter))]
		public ColumnAlignment ListAlignment { get; set; }

		/// <summary>
		/// Kept as a string, so a value such as "10%" from its description is stored verbatim.
		/// </summary>
		[LocalizedDisplayName(typeof(VeltevikQuerySchemaColumn), "ColumnWidth")]
		[LocalizedCategory(typeof(VeltevikQuerySchemaColumn), "CAT_Output")]
		[LocalizedDescription(typeof(VeltevikQuerySchemaColumn), "DESC_ColumnWidth")]
		public string ColumnWidth { get; set; }

		/// <summary>
		/// The DataServiceDropDown editor supplies the grid's drop-down for picking a service;
		/// DrillServiceName exposes the chosen service's Name.
		/// </summary>
		[LocalizedDisplayName(typeof(VeltevikQuerySchemaColumn), "DrillService")]
		[LocalizedCategory(typeof(VeltevikQuerySchemaColumn), "CAT_Drill")]
		[LocalizedDescription(typeof(VeltevikQuerySchemaColumn), "DESC_DrillService")]
		[Editor(typeof(DataServiceDropDown), typeof(UITypeEditor))]
		public DataServiceChoice DrillService { get; set; }

		/// <summary>
		/// Holds only a column name as text and is edited through
		/// VeltevikQuerySchemaColumnDropDown; it pairs with DrillService as the column to compare
		/// against.
		/// </summary>
		[LocalizedDisplayName(typeof(VeltevikQuerySchemaColumn), "DrillColumn")]
		[LocalizedCategory(typeof(VeltevikQuerySchemaColumn), "CAT_Drill")]
		[LocalizedDescription(typeof(VeltevikQuerySchemaColumn), "DESC_DrillColumn")]
		[Editor(typeof(VeltevikQuerySchemaColumnDropDown), typeof(UITypeEditor))]
		public string DrillColumn { get; set; }

		/// <summary>
		/// NONE from every constructor; SummaryTypeName returns an empty string for that value.
		/// </summary>
		[LocalizedDisplayName(typeof(VeltevikQuerySchemaColumn), "SummaryType")]
		[LocalizedCategory(typeof(VeltevikQuerySchemaColumn), "CAT_Summary")]
		[TypeConverter(typeof(EnumTypeConverter))]
		public QuerySummaryTypes SummaryType { get; set; }

		[LocalizedDisplayName(typeof(VeltevikQuerySchemaColumn), "ShowUnderList")]
		[LocalizedCategory(typeof(VeltevikQuerySchemaColumn), "CAT_Summary")]
		[LocalizedDescription(typeof(VeltevikQuerySchemaColumn), "DESC_ShowUnderList")]
		[TypeConverter(typeof(YesNoTypeConverter))]
		public bool ShowUnderList { get; set; }

		/// <summary>
		/// Either an entity name or a "Name.dll-RunMethod" jump target; CrmField then names the
		/// comparison field or the URL parameter to match.
		/// </summary>
		[LocalizedDisplayName(typeof(VeltevikQuerySchemaColumn), "CrmEntity")]
		[LocalizedCategory(typeof(VeltevikQuerySchemaColumn), "CAT_Link")]
		[LocalizedDescription(typeof(VeltevikQuerySchemaColumn), "DESC_CrmEntity")]
		public string CrmEntity { get; set; }

		[LocalizedDisplayName(typeof(VeltevikQuerySchemaColumn), "CrmField")]
		[LocalizedCategory(typeof(VeltevikQuerySchemaColumn), "CAT_Link")]
		[LocalizedDescription(typeof(VeltevikQuerySchemaColumn), "DESC_CrmField")]
		public string CrmField { get; set; }

		[LocalizedDisplayName(typeof(VeltevikQuerySchemaColumn), "OpenAsNewWindow")]
		[LocalizedCategory(typeof(VeltevikQuerySchemaColumn), "CAT_Link")]
		[TypeConverter(typeof(YesNoTypeConverter))]
		public bool OpenAsNewWindow { get; set; }

		/// <summary>
		/// Runtime-only value, skipped by XML and hidden from the grid. It is not marked
		/// NonSerialized, so binary serialization still carries it. Null means no process has been
		/// assigned.
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		public int? ProcessId { get; set; }

		/// <summary>
		/// Computed on every read from ColumnType, so it always tracks the current type and is
		/// never stored.
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		public string ColumnTypeName
		{
			get
			{
				return VeltevikUtils.GetEnumDescription(ColumnType);
			}
		}

		[XmlIgnore]
		[Browsable(false)]
		public string SummaryTypeName
		{
			get
			{
				// A column without a summary yields an empty string instead of the description of
				// NONE.
				if (this.SummaryType != QuerySummaryTypes.NONE)
					return VeltevikUtils.GetEnumDescription(this.SummaryType);
				else
					return "";
			}
		}

		[XmlIgnore]
		[Browsable(false)]
		public string DisplayName
		{
			get
			{
				// Localized at read time, so the text follows whatever language
				// GlobalLocalizedStrings currently resolves.
				if (this.Display)
					return GlobalLocalizedStrings.Localize("Yes");
				else
					return GlobalLocalizedStrings.Localize("No");
			}
		}

		[XmlIgnore]
		[Browsable(false)]
		public string DisplayHeadingName
		{
			get
			{
				if (this.DisplayHeading)
					return GlobalLocalizedStrings.Localize("Yes");
				else
					return GlobalLocalizedStrings.Localize("No");
			}
		}

		[XmlIgnore]
		[Browsable(false)]
		public string DrillServiceName
		{
			get
			{
				// A column with no drill service yields an empty string instead of throwing.
				if (this.DrillService != null)
					return this.DrillService.Name;
				else
					return "";
			}
		}

		[XmlIgnore]
		[Browsable(false)]
		public string FilterByName
		{
			get
			{
				if (this.FilterBy)
					return GlobalLocalizedStrings.Localize("Yes");
				else
					return GlobalLocalizedStrings.Localize("No");
			}
		}

		/// <summary>
		/// The name is what drop-downs and lists show for this column; it is empty after the
		/// parameterless constructor.
		/// </summary>
		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// Only name and type are carried over; every display, drill, summary and link setting is
		/// dropped.
		/// </summary>
		public VeltevikColumn ToVeltevikColumn()
		{
			return new VeltevikColumn(this.Name, this.ColumnType);
		}

		#region IVeltevikProvidesDataServiceChoice Member

		/// <summary>
		/// Part of IVeltevikProvidesDataServiceChoice; the list is never created lazily.
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		public List<DataServiceBase> AvailableDataServices
		{
			get
			{
				// Throws a general Exception while unset. Assigning null through the setter brings
				// back this throw.
				if (_AvailableDataServices == null)
					throw new Exception("You must give the available services externally.");
				return _AvailableDataServices;
			}
			set
			{
				this._AvailableDataServices = value;
			}
		}

		#endregion
	}
}
