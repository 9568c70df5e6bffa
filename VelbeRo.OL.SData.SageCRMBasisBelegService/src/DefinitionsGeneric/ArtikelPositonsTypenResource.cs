/*
 * Read-only generic resource listing the article position types as fixed name and number pairs,
 * built from constant rows in SQL rather than read from a table, so it has no Mandant column.
 */
using System.Collections.Generic;
using System.Text;
using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.DefinitionsGeneric
{
    public class ArtikelPositonsTypenResource : AbstractGenericResource, IResourceDataSource
    {
        public ArtikelPositonsTypenResource()
            : base("ArtikelPositonsTypen", "ArtikelPositonsTypen", true)
        {
            // Writes are switched off; the resource can only be searched and paged.
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }

        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                // A new empty dictionary on every call: no child resources, and a caller that
                // changes it does not affect later calls.
                Dictionary<string, ParentToChildFields> d = new Dictionary<string, ParentToChildFields>();
                return d;
            }
        }

        public bool IsMandantInDependedTan { get { return false; } }

        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                StringBuilder query = new StringBuilder();
                // Each constant row casts its number to smallint so every row of the union has the
                // same column type. The pairs are Titel 0, Artikel 1, Zwischensumme 2, Texte 3,
                // Alternativ 4, AnzahlungFuerLeistung 5 and AnzahlungOhneLeistung 6. UNION also
                // removes duplicate rows, and without ORDER BY the row order is not fixed.
                query.Append("(Select 'Alternativ' as Name, cast(4 as smallint) as Positionstyp ");
                query.Append("union ");
                query.Append("Select 'AnzahlungFuerLeistung' as Name, cast(5 as smallint) as Positionstyp ");
                query.Append("union ");
                query.Append("Select 'AnzahlungOhneLeistung' as Name, cast(6 as smallint) as Positionstyp ");
                query.Append("union ");
                query.Append("Select 'Artikel' as Name, cast(1 as smallint) as Positionstyp ");
                query.Append("union ");
                query.Append("Select 'Texte' as Name, cast(3 as smallint) as Positionstyp ");
                query.Append("union ");
                query.Append("Select 'Titel' as Name, cast(0 as smallint) as Positionstyp ");
                query.Append("union ");
                query.Append("Select 'Zwischensumme' as Name, cast(2 as smallint) as Positionstyp ");
                query.Append(")");
                return query.ToString();
            }
        }
    }
}
