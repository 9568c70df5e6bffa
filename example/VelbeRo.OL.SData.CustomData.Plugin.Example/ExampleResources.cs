using System.Collections.Generic;
using Sagede.Shared.SData.Schema;
using VelbeRo.OL.SData.CyneVo.Interface;
using VelbeRo.OL.SData.CyneVo.Interface.Attributes;
using VelbeRo.OL.SData.Shared;

namespace VelbeRo.OL.SData.CustomData.Plugin.Example
{
    /// <summary>
    /// Articles of the example's ERP-like table KHKArtikel (made by the example's setup); the
    /// properties come from the query's columns. Name and plural name are the same, because the
    /// handlers find this class by either of them.
    /// </summary>
    public class ArtikelResource : AbstractGenericResource, IResourceDataSource
    {
        public ArtikelResource() : base("Artikel", "Artikel", true)
        {
            CanPost = true;
            CanPut = true;
            CanDelete = true;
            CanSearch = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }

        /// <summary>The article's notes, a child resource joined on Mandant and Artikelnummer (?include=$children).</summary>
        [Relationship(Relationship.Kind)]
        public PropertyDefinition ArtikelNotizen => new PropertyDefinition { Name = "ArtikelNotizen" };

        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields => new Dictionary<string, ParentToChildFields>
        {
            { "ArtikelNotizen", new ParentToChildFields { "Mandant", "Artikelnummer" } }
        };

        public bool IsMandantInDependentTan => false;

        public string ResourceDataSourceQueryOrTable => "SELECT Mandant, Artikelnummer, Bezeichnung1, Preis, Aktiv, Geaendert FROM KHKArtikel";
    }

    /// <summary>Notes on articles (table KHKArtikelNotizen), keyed by an identity column.</summary>
    public class ArtikelNotizenResource : AbstractGenericResource, IResourceDataSource
    {
        public ArtikelNotizenResource() : base("ArtikelNotizen", "ArtikelNotizen", true)
        {
            CanPost = true;
        }

        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields => new Dictionary<string, ParentToChildFields>();

        public bool IsMandantInDependentTan => false;

        public string ResourceDataSourceQueryOrTable => "SELECT ID, Mandant, Artikelnummer, Notiz FROM KHKArtikelNotizen";
    }

    /// <summary>
    /// The changes of KHKArtikel since a version (SQL Server change tracking), one row per changed
    /// key with the row's current data where it still exists.
    /// </summary>
    public class Artikel_TrackingResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        public Artikel_TrackingResource() : base("Artikel_Tracking", "Artikel_Tracking", true)
        {
            CanPageIndex = true;
        }

        public PropertyDefinition LAST_SYNCHRONIZATION_VERSION => new PropertyDefinition
        {
            Name = "LAST_SYNCHRONIZATION_VERSION",
            Type = BasicType.BasicInt64Type,
            IsReadOnly = true,
            IsUniqueKey = true,
            CanFilter = true
        };

        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields => new Dictionary<string, ParentToChildFields>();

        public bool IsMandantInDependentTan => false;

        public string ResourceDataSourceQueryOrTable =>
            "SELECT C.SYS_CHANGE_VERSION, C.SYS_CHANGE_OPERATION, C.Artikelnummer AS SYS_CHANGE_Artikelnummer, TTable.* "
            + "FROM CHANGETABLE(CHANGES dbo.KHKArtikel, $[LAST_SYNCHRONIZATION_VERSION]) AS C "
            + "LEFT JOIN KHKArtikel TTable ON C.Mandant = TTable.Mandant AND C.Artikelnummer = TTable.Artikelnummer";
    }

    /// <summary>A resource that clients post to, to have their cached schema dropped.</summary>
    public class InvalidateSchemaResource : AbstractGenericResource, IResourceDataSource
    {
        public InvalidateSchemaResource() : base("InvalidateSchema", "InvalidateSchema", true)
        {
            CanPost = true;
            CanPut = true;
        }

        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields => new Dictionary<string, ParentToChildFields>();

        public bool IsMandantInDependentTan => false;

        public string ResourceDataSourceQueryOrTable => "SELECT CAST(1 AS int) AS Invalidated";
    }
}
