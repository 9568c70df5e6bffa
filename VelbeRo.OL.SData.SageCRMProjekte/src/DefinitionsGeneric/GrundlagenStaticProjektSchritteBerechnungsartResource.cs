/*
 * Serves a fixed, read-only list of five value and label pairs as an inline SQL derived table
 * instead of a stored table. The constructor allows search and paging but not POST or PUT, and
 * ResourceDataSourceQueryOrTable supplies the statement that the generic base reads from. The
 * resource declares an empty child-resource map.
 */
namespace VelbeRo.OL.SData.SageCRMProjekte.DefinitionsGeneric
{
    using VelbeRo.OL.SData.Shared;
    using VelbeRo.OL.SData.Shared.Attributes;
    using Sagede.Core.Data;
    using Sagede.Shared.Data;
    using Sagede.Shared.SData.Schema;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Resourcenklasse für die Resource "GrundlagenStaticProjektSchritteBerechnungsart". 
    /// </summary>
	public class GrundlagenStaticProjektSchritteBerechnungsartResource : AbstractGenericResource, IResourceDataSource
	{
        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="GrundlagenStaticProjektSchritteBerechnungsartResource"/>.
        /// </summary>
        public GrundlagenStaticProjektSchritteBerechnungsartResource()
            : base("GrundlagenStaticProjektSchritteBerechnungsart", "GrundlagenStaticProjektSchritteBerechnungsart", true)
        {
            // Only reads are allowed, because the rows come from constants in the query and there
            // is no stored data to create or update.
            this.CanPost = false;
            this.CanPut = false;
            this.CanSearch = true;
            this.CanPageIndex = true;
            this.CanPageNext = true;
            this.CanPagePrevious = true;
        }

        /// <summary>
        /// Gets the child resources schema definition.
        /// </summary>
        /// <value>
        /// Child ressources
        /// </value>
        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields => new Dictionary<string, ParentToChildFields>();

		/// <summary>
		/// Gibt sein, ob Mandantendependent.
		/// </summary>
		public bool IsMandantInDependentTan => false;

		#region IResourceDataSource Member

		/// <summary>Tabelle oder Query aus der die Reource extrahiert wird.</summary>
		/// <returns>Query oder Tabellenname</returns>
		public string ResourceDataSourceQueryOrTable
        {
            get
            {
				// Builds one parenthesised UNION of constant SELECTs so that the string can stand
				// where a table name is expected. Each row has a smallint Value from 0 to 4 and a
				// text Bezeichnung.
				var tableOrStatement = new StringBuilder();
				tableOrStatement.Append("(Select cast(0 as smallint) as Value, 'Festpreis (Planstunden)' as Bezeichnung ");
				// A plain UNION removes duplicate rows, but all five rows differ, so every one is
				// kept.
				tableOrStatement.Append("union ");
				tableOrStatement.Append("Select cast(1 as smallint) as Value, 'Festpreis (Sollstunden)' as Bezeichnung ");
				tableOrStatement.Append("union ");
				tableOrStatement.Append("Select cast(2 as smallint) as Value, 'Iststunden' as Bezeichnung ");
				tableOrStatement.Append("union ");
				tableOrStatement.Append("Select cast(3 as smallint) as Value, 'Keine Berechnung' as Bezeichnung ");
				tableOrStatement.Append("union ");
				tableOrStatement.Append("Select cast(4 as smallint) as Value, 'Garantie' as Bezeichnung ");
				// The closing parenthesis completes the derived table. Without it the string
				// cannot be used in place of a table name.
				tableOrStatement.Append(")");
				return tableOrStatement.ToString();
			}
        }

        #endregion IResourceDataSource Member
    }
}
