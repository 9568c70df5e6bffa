/*
 * Publishes a fixed lookup of item position types as a searchable, pageable resource that cannot
 * be created or updated. Each entry pairs a type name with a smallint code. The list comes from a
 * constant SQL expression rather than a table, so it exposes no Mandant column and declares no
 * child resources.
 */
using Sagede.Shared.Data.Sql.Query;
using Sagede.Shared.SData;
using Sagede.Shared.SData.Interception;
using Sagede.Shared.SData.Schema;
using System.Collections.Generic;
using System.Text;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.Definitions
{
    public class ArtikelPositonsTypenResource : VelbeRo.OL.SData.SageCRMBasisBelegService.Helper.AbstractGenericResource, VelbeRo.OL.SData.SageCRMBasisBelegService.Helper.IResourceDataSource
    {

        /// <summary>
        /// POST and PUT are switched off, so clients cannot add or change entries; search and all
        /// three paging modes are switched on.
        /// </summary>
        public ArtikelPositonsTypenResource() : base("ArtikelPositonsTypen", "ArtikelPositonsTypen", true)
        {
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }
        public Dictionary<string, VelbeRo.OL.SData.SageCRMBasisBelegService.Helper.ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return new Dictionary<string, VelbeRo.OL.SData.SageCRMBasisBelegService.Helper.ParentToChildFields>();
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
                StringBuilder sb = new StringBuilder();
                // Each branch casts its code to smallint so all seven rows share one column type;
                // for example 'Artikel' yields Positionstyp 1 and 'Titel' yields 0. UNION removes
                // duplicate rows and defines no row order, so the alphabetical order of the
                // branches does not set the order of the results.
                sb.Append("(Select 'Alternativ' as Name, cast(4 as smallint) as Positionstyp ");
                sb.Append("union ");
                sb.Append("Select 'AnzahlungFuerLeistung' as Name, cast(5 as smallint) as Positionstyp ");
                sb.Append("union ");
                sb.Append("Select 'AnzahlungOhneLeistung' as Name, cast(6 as smallint) as Positionstyp ");
                sb.Append("union ");
                sb.Append("Select 'Artikel' as Name, cast(1 as smallint) as Positionstyp ");
                sb.Append("union ");
                sb.Append("Select 'Texte' as Name, cast(3 as smallint) as Positionstyp ");
                sb.Append("union ");
                sb.Append("Select 'Titel' as Name, cast(0 as smallint) as Positionstyp ");
                sb.Append("union ");
                sb.Append("Select 'Zwischensumme' as Name, cast(2 as smallint) as Positionstyp ");
                sb.Append(")");
                return sb.ToString();
            }
        }

    }


}
