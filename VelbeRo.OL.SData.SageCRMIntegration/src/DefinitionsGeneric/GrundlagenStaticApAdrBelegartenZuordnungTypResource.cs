/*
 * Serves a fixed list of TypBelegart codes with a Belegart label and an App column as a read-only,
 * searchable and pageable SData resource. The rows are not stored in a table.
 * ResourceDataSourceQueryOrTable builds them as a UNION of literal SELECTs wrapped in parentheses,
 * the same parenthesised shape as the table-backed resources' queries. No change-version column is
 * declared, because the rows come from literals.
 */
namespace VelbeRo.OL.SData.SageCRMIntegration.DefinitionsGeneric
{
	using System.Collections.Generic;
	using VelbeRo.OL.SData.Shared;
	using Sagede.OfficeLine.Data.Entities.Main;
	using Sagede.Shared.Data;
	using System.Text;
	using Sagede.Shared.SData.Schema;
	using System.Linq;

	public class GrundlagenStaticApAdrBelegartenZuordnungTypResource : AbstractGenericResource
	{
		/// <summary>
		/// Post, put and delete are switched off because the rows exist only as literals in the
		/// query.
		/// </summary>
		public GrundlagenStaticApAdrBelegartenZuordnungTypResource()
			: base("GrundlagenStaticApAdrBelegartenZuordnungTyp", "GrundlagenStaticApAdrBelegartenZuordnungTyp", true)
		{
			this.CanPost = false;
			this.CanPut = false;
			this.CanDelete = false;
			this.CanSearch = true;

			this.CanPageIndex = true;
			this.CanPageNext = true;
			this.CanPagePrevious = true;
		}
		
		public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
		{
			get 
			{
				return new Dictionary<string, ParentToChildFields>();
			}
		}

		public bool IsMandantInDependedTan
		{
			get 
			{
				return false;
			}
		}

		public string ResourceDataSourceQueryOrTable
		{
			get
			{
				// Each SELECT yields one row with TypBelegart, Belegart and App, and UNION stacks
				// them into 19 rows. To add a code, append another "union" and a Select with the
				// same three columns in the same order, before the closing parenthesis.
				var Template = new StringBuilder();
				// The App column is an empty string for codes 1 to 3.
				Template.Append("(Select 1 as TypBelegart, 'Serienbriefe' as Belegart, '' as App ");
				Template.Append("union ");
				Template.Append("Select 2 as TypBelegart, 'Andere Berichte/Belegarten' as Belegart, '' as App ");
				Template.Append("union ");
				Template.Append("Select 3 as TypBelegart, 'SEPA Mandate' as Belegart, '' as App ");
				Template.Append("union ");
				// Codes 1001 to 1005 carry App 'Rewe'.
				Template.Append("Select 1001 as TypBelegart, 'ab 1. Mahnung' as Belegart, 'Rewe' as App ");
				Template.Append("union ");
				Template.Append("Select 1002 as TypBelegart, 'ab 2. Mahnung' as Belegart, 'Rewe' as App ");
				Template.Append("union ");
				Template.Append("Select 1003 as TypBelegart, 'ab 3. Mahnung' as Belegart, 'Rewe' as App ");
				Template.Append("union ");
				Template.Append("Select 1004 as TypBelegart, 'Saldenbestätigungen' as Belegart, 'Rewe' as App ");
				Template.Append("union ");
				Template.Append("Select 1005 as TypBelegart, 'Zahlungsavis' as Belegart, 'Rewe' as App ");
				Template.Append("union ");
				// Codes 4001 to 4004 and 4101 to 4107 carry App 'Abf'.
				Template.Append("Select 4001 as TypBelegart, 'Angebotsbelege' as Belegart, 'Abf' as App ");
				Template.Append("union ");
				Template.Append("Select 4002 as TypBelegart, 'Auftragsbelege' as Belegart, 'Abf' as App ");
				Template.Append("union ");
				Template.Append("Select 4003 as TypBelegart, 'Lieferscheinbelege' as Belegart, 'Abf' as App ");
				Template.Append("union ");
				Template.Append("Select 4004 as TypBelegart, 'Rechnungsbelege' as Belegart, 'Abf' as App ");
				Template.Append("union ");
				Template.Append("Select 4101 as TypBelegart, 'Bestellungen' as Belegart, 'Abf' as App ");
				Template.Append("union ");
				Template.Append("Select 4102 as TypBelegart, 'Preisanfragen' as Belegart, 'Abf' as App ");
				Template.Append("union ");
				Template.Append("Select 4103 as TypBelegart, 'EK-Mahnungen' as Belegart, 'Abf' as App ");
				Template.Append("union ");
				Template.Append("Select 4104 as TypBelegart, 'Rechnungsbelege(EK)' as Belegart, 'Abf' as App ");
				Template.Append("union ");
				Template.Append("Select 4105 as TypBelegart, 'Wareneingangsbelege' as Belegart, 'Abf' as App ");
				Template.Append("union ");
				Template.Append("Select 4106 as TypBelegart, 'Rahmenvertrag VK' as Belegart, 'Abf' as App ");
				Template.Append("union ");
				Template.Append("Select 4107 as TypBelegart, 'Rahmenvertrag EK' as Belegart, 'Abf' as App ");

				// The closing parenthesis must stay after the last SELECT, or the string is no
				// longer a complete subquery.
				Template.Append(")");

				return Template.ToString();
			}
		}
	}
}
