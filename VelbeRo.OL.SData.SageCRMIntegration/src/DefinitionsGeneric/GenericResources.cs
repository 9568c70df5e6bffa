/*
 * Declares the read-only and writable resource definitions for item groups, item variants, items,
 * alternative delivery addresses, addresses and accounts. Each resource describes its fields as
 * PropertyDefinition objects, names the child resources it links to and the key fields that join
 * them, and supplies the SQL used to read its rows. Every query adds a SYS_CHANGE_VERSION column
 * taken from SQL Server change tracking, with 0 when no change is recorded. Parents and children
 * connect through ChildResourcesParentToChildFields: items feed variants, descriptions and parts
 * lists, addresses feed contacts, accounts and bank details, and accounts feed alternative
 * delivery addresses.
 */
using VelbeRo.OL.SData.SageCRMIntegration.Helper;
using VelbeRo.OL.SData.SageCRMIntegration.Helper.Attributes;
using Sagede.OfficeLine.Data;
using Sagede.Shared.SData.Schema;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VelbeRo.OL.SData.SageCRMIntegration.DefinitionsGeneric
{
    #region ArtikelGruppenResource

    /// <summary>
    /// Exposes item groups as a read-only resource. Its key is the four columns Mandant,
    /// Artikelgruppe, Hauptartikelgruppe and VaterArtikelgruppe, the same four that the
    /// change-tracking lookup in its query matches on.
    /// </summary>
    public class ArtikelGruppenResource : AbstractGenericResource, IResourceDataSource
    {
        public ArtikelGruppenResource()
            : base("ArtikelGruppen", "ArtikelGruppen", true)
        {
            // Clients can search and page forwards, backwards and by index, but cannot create or
            // update item groups.
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }
        /// <summary>
        /// Mandant is part of the unique key, so the same item group can exist once per Mandant.
        /// </summary>
        public PropertyDefinition Mandant
        {
            get
            {
                // A new PropertyDefinition is built on every read of this property, so changing
                // the returned object has no effect on later reads.
                return new PropertyDefinition
                {
                    Name = "Mandant",
                    Type = BasicType.BasicInt16Type,
                    IsReadOnly = true,
                    IsMandatory = true,
                    IsUniqueKey = true,
                    CanGet = true,
                    IsNillable = false,
                    CanFilter = true,
                    CanGroup = true,
                    CanSort = true,
                    Relationship = Relationship.None
                };
            }
        }

        /// <summary>
        /// The property is named Artikelnummer, but the field it publishes is named Artikelgruppe.
        /// It is one of the four unique-key fields and cannot be nil.
        /// </summary>
        public PropertyDefinition Artikelnummer
        {
            get
            {
                return new PropertyDefinition
                {
                    Name = "Artikelgruppe",
                    Type = BasicType.BasicStringType,
                    CanPost = true,
                    IsMandatory = true,
                    IsUniqueKey = true,
                    CanGet = true,
                    IsNillable = false,
                    CanFilter = true,
                    CanGroup = true,
                    CanSort = true,
                    Relationship = Relationship.None
                };
            }
        }

        /// <summary>
        /// Together with Mandant, Artikelgruppe and VaterArtikelgruppe, this forms the unique key.
        /// The same group name under a different main group is therefore a different row.
        /// </summary>
        public PropertyDefinition Hauptartikelgruppe
        {
            get
            {
                return new PropertyDefinition
                {
                    Name = "Hauptartikelgruppe",
                    Type = BasicType.BasicStringType,
                    CanPost = true,
                    IsMandatory = true,
                    IsUniqueKey = true,
                    CanGet = true,
                    IsNillable = false,
                    CanFilter = true,
                    CanGroup = true,
                    CanSort = true,
                    Relationship = Relationship.None
                };
            }
        }

        /// <summary>
        /// This is the last of the four key fields, and the change-tracking subquery matches on it
        /// as well.
        /// </summary>
        public PropertyDefinition VaterArtikelgruppe
        {
            get
            {
                return new PropertyDefinition
                {
                    Name = "VaterArtikelgruppe",
                    Type = BasicType.BasicStringType,
                    CanPost = true,
                    IsMandatory = true,
                    IsUniqueKey = true,
                    CanGet = true,
                    IsNillable = false,
                    CanFilter = true,
                    CanGroup = true,
                    CanSort = true,
                    Relationship = Relationship.None
                };
            }
        }

        /// <summary>
        /// This property matches the SYS_CHANGE_VERSION alias that ResourceDataSourceQueryOrTable
        /// computes. It is read-only and cannot be sent on post or put.
        /// </summary>
        [QueryComputedColumn]
        public PropertyDefinition SYS_CHANGE_VERSION
        {
            get
            {
                return new PropertyDefinition
                {
                    Name = "SYS_CHANGE_VERSION",
                    Label = "SYS_CHANGE_VERSION",
                    CanPut = false,
                    CanPost = false,
                    CanGet = true,
                    Type = BasicType.BasicInt32Type,
                    TypeName = BasicType.BasicInt32Type.Name,
                    IsReadOnly = true
                };
            }
        }

        /// <summary>
        /// An empty map means item groups declare no child resources to join.
        /// </summary>
        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return new Dictionary<string, ParentToChildFields>
                {
                };
            }
        }

        /// <summary>
        /// Returns the constant false. Every resource in this file that defines this property gives
        /// the same value.
        /// </summary>
        public bool IsMandantInDependedTan
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Builds a parenthesised derived table that holds all columns of KHKArtikelgruppen plus a
        /// computed SYS_CHANGE_VERSION. The result is returned as SQL text, not as a table name.
        /// </summary>
        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                var query = new StringBuilder();
                query.Append("(Select ArtGrp.*, ");
                // CHANGETABLE(CHANGES ..., 0) lists tracked changes since version 0 with their
                // SYS_CHANGE_VERSION. The correlated subquery picks the change row for the current
                // group, and ISNULL turns a missing row into 0. For example, a group never changed
                // since tracking began reports 0.
                query.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKArtikelgruppen, 0) C ");
                query.Append("where C.Mandant = ArtGrp.Mandant and C.Artikelgruppe = ArtGrp.Artikelgruppe ");
                query.Append("and C.Hauptartikelgruppe = ArtGrp.Hauptartikelgruppe ");
                query.Append("and C.VaterArtikelgruppe = ArtGrp.VaterArtikelgruppe),0) as SYS_CHANGE_VERSION ");
                // READUNCOMMITTED reads without taking shared locks, so rows from transactions
                // that are still open can appear in the result.
                query.Append("from KHKArtikelgruppen ArtGrp With(Readuncommitted))");
                return query.ToString();
            }
        }
    }

    #endregion

    #region ArtikelVariantenResource

    /// <summary>
    /// Exposes item variants as a read-only resource keyed by Mandant and Artikelnummer in its
    /// property list. Its change-tracking lookup also matches AuspraegungID.
    /// </summary>
    public class ArtikelVariantenResource : AbstractGenericResource
    {
        public ArtikelVariantenResource() : base("ArtikelVarianten", "ArtikelVarianten", true)
        {
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }

        public PropertyDefinition Mandant
        {
            get
            {
                return new PropertyDefinition
                {
                    Name = "Mandant",
                    Type = BasicType.BasicInt16Type,
                    IsReadOnly = true,
                    IsMandatory = true,
                    IsUniqueKey = true,
                    CanGet = true,
                    IsNillable = false,
                    CanFilter = true,
                    CanGroup = true,
                    CanSort = true,
                    Relationship = Relationship.None
                };
            }
        }

        /// <summary>
        /// Artikelnummer is the link field the ArtikelResource parent uses, together with Mandant,
        /// to find an item's variants.
        /// </summary>
        public PropertyDefinition Artikelnummer
        {
            get
            {
                return new PropertyDefinition
                {
                    Name = "Artikelnummer",
                    Type = BasicType.BasicStringType,
                    CanPost = true,
                    IsMandatory = true,
                    IsUniqueKey = true,
                    CanGet = true,
                    IsNillable = false,
                    CanFilter = true,
                    CanGroup = true,
                    CanSort = true,
                    Relationship = Relationship.None
                };
            }
        }

        [QueryComputedColumn]
        public PropertyDefinition SYS_CHANGE_VERSION
        {
            get
            {
                return new PropertyDefinition
                {
                    Name = "SYS_CHANGE_VERSION",
                    Label = "SYS_CHANGE_VERSION",
                    CanPut = false,
                    CanPost = false,
                    CanGet = true,
                    Type = BasicType.BasicInt32Type,
                    TypeName = BasicType.BasicInt32Type.Name,
                    IsReadOnly = true
                };
            }
        }

        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return new Dictionary<string, ParentToChildFields>
                {
                };
            }
        }

        public bool IsMandantInDependedTan
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike the other queries here, the SELECT is not wrapped in parentheses. It starts and
        /// ends with plain SELECT text and a trailing space.
        /// </summary>
        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                var query = new StringBuilder();
                query.Append("Select ArtVar.*, ");
                query.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKArtikelVarianten, 0) C ");
                query.Append("where C.Mandant = ArtVar.Mandant and C.Artikelnummer = ArtVar.Artikelnummer ");
                // The change row must match on AuspraegungID as well as Mandant and Artikelnummer.
                // Each variant of one item therefore gets its own version.
                query.Append("and C.AuspraegungID = ArtVar.AuspraegungID),0) as SYS_CHANGE_VERSION ");
                query.Append(" from KHKArtikelVarianten ArtVar With(readUncommitted) ");
                return query.ToString();
            }
        }
    }

    #endregion

    #region ArtikelResource

    /// <summary>
    /// Exposes items as a read-only resource with three child collections: variants, descriptions
    /// and parts lists. All three are joined on Artikelnummer and Mandant through
    /// ChildResourcesParentToChildFields.
    /// </summary>
    public class ArtikelResource : AbstractGenericResource, IResourceDataSource
    {
        public ArtikelResource()
            : base("Artikel", "Artikel", true)
        {
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }

        /// <summary>
        /// Declares a one-to-many collection. Its name must equal the ArtikelVarianten key in
        /// ChildResourcesParentToChildFields so that the join fields can be found.
        /// </summary>
        [Relationship(Relationship.OneToMany)]
        public PropertyDefinition ArtikelVarianten
        {
            get
            {
                return new PropertyDefinition
                {
                    Name = "ArtikelVarianten",
                    Label = "ArtikelVarianten",
                    CanPut = false,
                    CanPost = false,
                    CanGet = true,
                    Relationship = Relationship.OneToMany,
                    IsCollection = true
                };
            }
        }

        /// <summary>
        /// This is a one-to-many description collection, linked by the ArtikelBezeichnung entry in
        /// the child map.
        /// </summary>
        [Relationship(Relationship.OneToMany)]
        public PropertyDefinition ArtikelBezeichnung
        {
            get
            {
                return new PropertyDefinition
                {
                    Name = "ArtikelBezeichnung",
                    Label = "ArtikelBezeichnung",
                    CanPut = false,
                    CanPost = false,
                    CanGet = true,
                    Relationship = Relationship.OneToMany,
                    IsCollection = true
                };
            }
        }

        /// <summary>
        /// This is a one-to-many parts-list collection, linked by the ArtikelStueckliste entry in
        /// the child map.
        /// </summary>
        [Relationship(Relationship.OneToMany)]
        public PropertyDefinition ArtikelStueckliste
        {
            get
            {
                return new PropertyDefinition
                {
                    Name = "ArtikelStueckliste",
                    Label = "ArtikelStueckliste",
                    CanPut = false,
                    CanPost = false,
                    CanGet = true,
                    Relationship = Relationship.OneToMany,
                    IsCollection = true
                };
            }
        }

        [QueryComputedColumn]
        public PropertyDefinition SYS_CHANGE_VERSION
        {
            get
            {
                return new PropertyDefinition
                {
                    Name = "SYS_CHANGE_VERSION",
                    Label = "SYS_CHANGE_VERSION",
                    CanPut = false,
                    CanPost = false,
                    CanGet = true,
                    Type = BasicType.BasicInt32Type,
                    TypeName = BasicType.BasicInt32Type.Name,
                    IsReadOnly = true
                };
            }
        }

        /// <summary>
        /// Maps each child property name to the parent fields copied into the child filter. For
        /// example, item 4711 in Mandant 1 yields variants, descriptions and parts-list rows with
        /// Artikelnummer 4711 and Mandant 1.
        /// </summary>
        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return new Dictionary<string, ParentToChildFields>
                {
                    {
                        "ArtikelVarianten",
                        new ParentToChildFields
                        {
                            "Artikelnummer",
                            "Mandant"
                        }
                    },

                    {
                        "ArtikelBezeichnung",
                        new ParentToChildFields
                        {
                            "Artikelnummer",
                            "Mandant"
                        }
                    },

                    {
                        "ArtikelStueckliste",
                        new ParentToChildFields
                        {
                            "Artikelnummer",
                            "Mandant"
                        }
                    }
                };
            }
        }

        public bool IsMandantInDependedTan
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returns a derived table with all KHKArtikel columns plus two computed columns,
        /// Artikelgruppenbezeichnung and SYS_CHANGE_VERSION.
        /// </summary>
        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                var query = new StringBuilder();
                query.Append("(Select Art.*, ");
                // Looks up the description of the item's group by matching all four group key
                // columns and the Mandant. When no group row matches, the literal 'Empty' is
                // returned instead of NULL.
                query.Append("IsNULL((Select Bezeichnung from KHKArtikelgruppen With(ReadUncommitted) where Mandant = Art.Mandant and Artikelgruppe = Art.Artikelgruppe ");
                query.Append("and Hauptartikelgruppe = Art.Hauptartikelgruppe and Vaterartikelgruppe = Art.Vaterartikelgruppe),'Empty') as Artikelgruppenbezeichnung, ");
                // The item's change version is matched on Mandant and Artikelnummer only, and
                // ISNULL gives 0 when change tracking has no row for the item.
                query.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKArtikel, 0) C ");
                query.Append("where C.Mandant = Art.Mandant and C.Artikelnummer = Art.Artikelnummer),0) as SYS_CHANGE_VERSION ");
                query.Append("from KHKArtikel Art With(Readuncommitted))");
                return query.ToString();
            }
        }
    }

    #endregion

    #region KtoAbweichendeLieferanschriftenResource

    /// <summary>
    /// Exposes address references from KHKAdressenVerweise as a read-only resource. Only rows with
    /// Kategorie 41 are included, and each row carries a derived Kto value that
    /// KontokorrentResource uses to join them as its child collection.
    /// </summary>
    public class KtoAbweichendeLieferanschriftenResource : AbstractGenericResource, IResourceDataSource
    {
        public KtoAbweichendeLieferanschriftenResource()
            : base("KtoAbweichendeLieferanschriften", "KtoAbweichendeLieferanschriften", true)
        {
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }

        [QueryComputedColumn]
        public PropertyDefinition SYS_CHANGE_VERSION
        {
            get
            {
                return new PropertyDefinition
                {
                    Name = "SYS_CHANGE_VERSION",
                    Label = "SYS_CHANGE_VERSION",
                    CanPut = false,
                    CanPost = false,
                    CanGet = true,
                    Type = BasicType.BasicInt32Type,
                    TypeName = BasicType.BasicInt32Type.Name,
                    IsReadOnly = true
                };
            }
        }

        /// <summary>
        /// Kto is not a stored column here. The query cuts it out of Verweis, and the parent
        /// KontokorrentResource links children by Kto and Mandant.
        /// </summary>
        [QueryComputedColumn]
        public PropertyDefinition Kto
        {
            get
            {
                return new PropertyDefinition
                {
                    Name = "Kto",
                    Label = "Kto",
                    CanPut = false,
                    CanPost = false,
                    CanGet = true,
                    Type = BasicType.BasicStringType,
                    TypeName = BasicType.BasicStringType.Name,
                    IsReadOnly = true
                };
            }
        }

        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return new Dictionary<string, ParentToChildFields>
                {
                };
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
                var query = new StringBuilder();
                // Kto is the text of Verweis before its first dot. For example, Verweis 'D10001.2'
                // gives charindex 7, so substring(…,1,6) returns 'D10001'.
                query.Append("(Select substring(Verweis,1,charindex('.',Verweis)-1) as Kto, AbwLieferAdr.*, ");
                query.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKAdressenVerweise, 0) C ");
                query.Append("where C.Mandant = AbwLieferAdr.Mandant and C.Adresse = AbwLieferAdr.Adresse ");
                // The change row is matched on Mandant, Adresse, Verweis, Kategorie and Funktion,
                // so each reference row gets its own version.
                query.Append("and C.Verweis = AbwLieferAdr.Verweis and C.Kategorie = AbwLieferAdr.Kategorie  ");
                query.Append("and C.Funktion = AbwLieferAdr.Funktion ");
                query.Append("),0) as SYS_CHANGE_VERSION ");
                query.Append("from KHKAdressenVerweise AbwLieferAdr With(Readuncommitted) ");
                // The filter keeps only rows whose Kategorie is 41. No other reference categories
                // are returned by this resource.
                query.Append("Where AbwLieferAdr.Kategorie = 41) ");
                return query.ToString();
            }
        }
    }

    #endregion

    #region AdressenResource
    /// <summary>
    /// Exposes addresses as a resource that, unlike the item resources, allows post and put. It has
    /// three child collections, each joined on Adresse and Mandant.
    /// </summary>
    public class AdressenResource : AbstractGenericResource, IResourceDataSource
    {
        public AdressenResource()
            : base("Adressen", "Adressen", true)
        {
            // Post and put are enabled on the address and, through the child properties below, on
            // its collections as well.
            CanPost = true;
            CanPut = true;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }

        /// <summary>
        /// This is a writable one-to-many contact collection, linked by the Ansprechpartner entry
        /// of the child map.
        /// </summary>
        [Relationship(Relationship.OneToMany)]
        public PropertyDefinition Ansprechpartner
        {
            get
            {
                return new PropertyDefinition
                {
                    Name = "Ansprechpartner",
                    Label = "Ansprechpartner",
                    CanPut = true,
                    CanPost = true,
                    CanGet = true,
                    Relationship = Relationship.OneToMany,
                    IsCollection = true
                };
            }
        }

        /// <summary>
        /// This is a writable one-to-many account collection. Its rows are KontokorrentResource
        /// records joined by Adresse and Mandant.
        /// </summary>
        [Relationship(Relationship.OneToMany)]
        public PropertyDefinition Kontokorrent
        {
            get
            {
                return new PropertyDefinition
                {
                    Name = "Kontokorrent",
                    Label = "Kontokorrent",
                    CanPut = true,
                    CanPost = true,
                    CanGet = true,
                    Relationship = Relationship.OneToMany,
                    IsCollection = true
                };
            }
        }

        /// <summary>
        /// This is a writable one-to-many bank-detail collection, linked by the BankverbindungenD
        /// entry of the child map.
        /// </summary>
        [Relationship(Relationship.OneToMany)]
        public PropertyDefinition BankverbindungenD
        {
            get
            {
                return new PropertyDefinition
                {
                    Name = "BankverbindungenD",
                    Label = "BankverbindungenD",
                    CanPut = true,
                    CanPost = true,
                    CanGet = true,
                    Relationship = Relationship.OneToMany,
                    IsCollection = true
                };
            }
        }

        [QueryComputedColumn]
        public PropertyDefinition SYS_CHANGE_VERSION
        {
            get
            {
                return new PropertyDefinition
                {
                    Name = "SYS_CHANGE_VERSION",
                    Label = "SYS_CHANGE_VERSION",
                    CanPut = false,
                    CanPost = false,
                    CanGet = true,
                    Type = BasicType.BasicInt32Type,
                    TypeName = BasicType.BasicInt32Type.Name,
                    IsReadOnly = true
                };
            }
        }

        /// <summary>
        /// Each of the three children is filtered by the parent's Adresse and Mandant. The keys
        /// must equal the relationship property names declared above.
        /// </summary>
        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return new Dictionary<string, ParentToChildFields>
                {
                    {
                        "Ansprechpartner",
                        new ParentToChildFields
                        {
                            "Adresse",
                            "Mandant"
                        }
                    },
                    {
                        "Kontokorrent",
                        new ParentToChildFields
                        {
                            "Adresse",
                       "Mandant"
                        }
                    },
                    {
                        "BankverbindungenD",
                        new ParentToChildFields
                        {
                            "Adresse",
                            "Mandant"
                        }
                    }
                };
            }
        }
        
        public bool IsMandantInDependedTan
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returns all KHKAdressen columns plus SYS_CHANGE_VERSION, matched on Mandant and Adresse,
        /// with 0 when no change is tracked.
        /// </summary>
        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                var query = new StringBuilder();
                query.Append("(Select Adr.*, ");
                query.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKAdressen, 0) C ");
                query.Append("where C.Mandant = Adr.Mandant and C.Adresse = Adr.Adresse),0) as SYS_CHANGE_VERSION ");
                query.Append("from KHKAdressen Adr With(Readuncommitted))");
                return query.ToString();
            }
        }
    }
    #endregion

    #region KontokorrentResource

    /// <summary>
    /// Exposes accounts as a writable resource. Its query adds three revenue figures that come from
    /// customer or supplier statistics, depending on KtoArt, along with the change version.
    /// </summary>
    public class KontokorrentResource : AbstractGenericResource
    {
        public KontokorrentResource()
            : base("Kontokorrent", "Kontokorrent", true)
        {
            CanPost = true;
            CanPut = true;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }

        public PropertyDefinition Mandant
        {
            get
            {
                return new PropertyDefinition
                {
                    Name = "Mandant",
                    Type = BasicType.BasicInt16Type,
                    IsReadOnly = true,
                    IsMandatory = true,
                    IsUniqueKey = true,
                    CanGet = true,
                    IsNillable = false,
                    CanFilter = true,
                    CanGroup = true,
                    CanSort = true,
                    Relationship = Relationship.None
                };
            }
        }

        /// <summary>
        /// Adresse is typed as a 32-bit integer and is part of the unique key. It is the field that
        /// links an account back to its AdressenResource parent.
        /// </summary>
        public PropertyDefinition Adresse
        {
            get
            {
                return new PropertyDefinition
                {
                    Name = "Adresse",
                    Type = BasicType.BasicInt32Type,
                    CanPost = true,
                    IsMandatory = true,
                    IsUniqueKey = true,
                    CanGet = true,
                    IsNillable = false,
                    CanFilter = true,
                    CanGroup = true,
                    CanSort = true,
                    Relationship = Relationship.None
                };
            }
        }

        /// <summary>
        /// Alternative delivery addresses are joined by Kto and Mandant. On the child side, Kto is
        /// the value cut out of Verweis.
        /// </summary>
        [Relationship(Relationship.OneToMany)]
        public PropertyDefinition KtoAbweichendeLieferanschriften
        {
            get
            {
                return new PropertyDefinition
                {
                    Name = "KtoAbweichendeLieferanschriften",
                    Label = "KtoAbweichendeLieferanschriften",
                    CanPut = true,
                    CanPost = true,
                    CanGet = true,
                    Relationship = Relationship.OneToMany,
                    IsCollection = true
                };
            }
        }

        [QueryComputedColumn]
        public PropertyDefinition SYS_CHANGE_VERSION
        {
            get
            {
                return new PropertyDefinition
                {
                    Name = "SYS_CHANGE_VERSION",
                    Label = "SYS_CHANGE_VERSION",
                    CanPut = false,
                    CanPost = false,
                    CanGet = true,
                    Type = BasicType.BasicInt32Type,
                    TypeName = BasicType.BasicInt32Type.Name,
                    IsReadOnly = true
                };
            }
        }

        /// <summary>
        /// Revenue for the business year whose period contains today, or 0.0 when there is none.
        /// The value is computed in ResourceDataSourceQueryOrTable.
        /// </summary>
        [QueryComputedColumn]
        public PropertyDefinition UmsatzAktuell
        {
            get
            {
                return new PropertyDefinition
                {
                    Name = "UmsatzAktuell",
                    Label = "UmsatzAktuell",
                    CanPut = false,
                    CanPost = false,
                    CanGet = true,
                    Type = BasicType.BasicDecimalType,
                    TypeName = BasicType.BasicDecimalType.Name,
                    IsReadOnly = true
                };
            }
        }

        /// <summary>
        /// Revenue for the year before the current business year, or 0.0 when there is none.
        /// </summary>
        [QueryComputedColumn]
        public PropertyDefinition UmsatzVorjahr
        {
            get
            {
                return new PropertyDefinition
                {
                    Name = "UmsatzVorjahr",
                    Label = "UmsatzVorjahr",
                    CanPut = false,
                    CanPost = false,
                    CanGet = true,
                    Type = BasicType.BasicDecimalType,
                    TypeName = BasicType.BasicDecimalType.Name,
                    IsReadOnly = true
                };
            }
        }

        /// <summary>
        /// Revenue summed over all periods in the statistics table, regardless of year.
        /// </summary>
        [QueryComputedColumn]
        public PropertyDefinition UmsatzSumme
        {
            get
            {
                return new PropertyDefinition
                {
                    Name = "UmsatzSumme",
                    Label = "UmsatzSumme",
                    CanPut = false,
                    CanPost = false,
                    CanGet = true,
                    Type = BasicType.BasicDecimalType,
                    TypeName = BasicType.BasicDecimalType.Name,
                    IsReadOnly = true
                };
            }
        }

        /// <summary>
        /// Uses the account's Kto and Mandant as the filter for KtoAbweichendeLieferanschriften
        /// rows.
        /// </summary>
        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return new Dictionary<string, ParentToChildFields>
                {
                    {
                        "KtoAbweichendeLieferanschriften",
                        new ParentToChildFields
                        {
                            "Kto",
                            "Mandant"
                        }
                    },
                };
            }
        }

        public bool IsMandantInDependedTan
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Builds a SELECT over KHKKontokorrent, without the surrounding parentheses the other
        /// resources use. It adds SYS_CHANGE_VERSION and three CASE columns for revenue.
        /// </summary>
        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                var query = new StringBuilder();
                query.Append("Select Kto.*, ");
                query.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKKontokorrent, 0) C ");
                query.Append("where C.Mandant = Kto.Mandant and C.Kto = Kto.Kto),0) as SYS_CHANGE_VERSION, ");
                // When KtoArt is 'D', revenue comes from KHKStatVKKunden matched by Kunde. For any
                // other value, including NULL, it comes from KHKStatEKLieferanten matched by
                // Lieferant.
                query.Append("case When Kto.KtoArt = 'D' then ");
                query.Append("ISNULL((Select Sum(Umsatz) as Umsatz from KHKStatVKKunden With(ReadUncommitted) ");
                query.Append("where Kunde = Kto.Kto and Mandant = Kto.Mandant ");
                // Revenue rows are grouped by the first four characters of Periode as text. For
                // example, Periode 202403 becomes '2024', so every period of one year falls into
                // one group.
                query.Append("Group By substring(Convert(Varchar(8),Periode),1,4) ");
                query.Append("Having substring(Convert(Varchar(8),Periode),1,4)  = (Select Jahr from KHKMandantenPerioden With(readUncommitted) ");
                // DATEADD(DAY, 0, DATEDIFF(DAY, 0, GETDATE())) is today at midnight. The subquery
                // picks the Jahr of the Mandant's period spanning today, and the HAVING keeps only
                // that year's group. If no period spans today, no group matches and ISNULL yields
                // 0.0.
                query.Append("where beginn <= DATEADD(DAY, 0, DATEDIFF(DAY, 0, GETDATE())) and ende >= DATEADD(DAY, 0, DATEDIFF(DAY, 0, GETDATE())) and Mandant = Kto.Mandant)) ,0.0) ");
                query.Append("else ");
                query.Append("IsNull((Select Sum(Umsatz) as Umsatz from KHKStatEKLieferanten With(ReadUncommitted) ");
                query.Append("where Lieferant = Kto.Kto and Mandant = Kto.Mandant ");
                query.Append("Group By substring(Convert(Varchar(8),Periode),1,4) ");
                query.Append("Having substring(Convert(Varchar(8),Periode),1,4)  = (Select Jahr from KHKMandantenPerioden With(readUncommitted)  ");
                query.Append("where beginn <= DATEADD(DAY, 0, DATEDIFF(DAY, 0, GETDATE())) and ende >= DATEADD(DAY, 0, DATEDIFF(DAY, 0, GETDATE())) and Mandant = Kto.Mandant)) ,0.0) ");
                query.Append("end as UmsatzAktuell, ");
                query.Append("case When Kto.KtoArt = 'D' then ");
                query.Append("ISNULL( (Select Sum(Umsatz) as Umsatz from KHKStatVKKunden With(ReadUncommitted) ");
                query.Append("where Kunde = Kto.Kto and Mandant = Kto.Mandant ");
                query.Append("Group By substring(Convert(Varchar(8),Periode),1,4) ");
                query.Append("Having substring(Convert(Varchar(8),Periode),1,4)  = (Select Jahr from KHKMandantenPerioden With(readUncommitted) ");
                // Subtracting 1 from the current Jahr selects last year's group. For example, a
                // current Jahr of 2024 compares each group against 2023.
                query.Append("where beginn <= DATEADD(DAY, 0, DATEDIFF(DAY, 0, GETDATE())) and ende >= DATEADD(DAY, 0, DATEDIFF(DAY, 0, GETDATE())) and Mandant = Kto.Mandant) -1) , 0.0) ");
                query.Append("else ");
                query.Append("ISNULL( (Select Sum(Umsatz) as Umsatz from KHKStatEKLieferanten With(ReadUncommitted) ");
                query.Append("where Lieferant = Kto.Kto and Mandant = Kto.Mandant ");
                query.Append("Group By substring(Convert(Varchar(8),Periode),1,4) ");
                query.Append("Having substring(Convert(Varchar(8),Periode),1,4)  = (Select Jahr from KHKMandantenPerioden With(readUncommitted) ");
                query.Append("where beginn <= DATEADD(DAY, 0, DATEDIFF(DAY, 0, GETDATE())) and ende >= DATEADD(DAY, 0, DATEDIFF(DAY, 0, GETDATE())) and Mandant = Kto.Mandant) -1) , 0.0) ");
                query.Append("end as UmsatzVorjahr, ");
                query.Append("case When Kto.KtoArt = 'D' then ");
                query.Append("ISNULL( (Select Sum(Umsatz) as Umsatz from KHKStatVKKunden With(ReadUncommitted) ");
                // The total omits GROUP BY and HAVING, so it sums every statistics row for the
                // account. If there are no rows, SUM returns NULL and ISNULL turns it into 0.0.
                query.Append("where Kunde = Kto.Kto and Mandant = Kto.Mandant), 0.0) ");
                query.Append("else ");
                query.Append("ISNULL( (Select Sum(Umsatz) as Umsatz from KHKStatEKLieferanten With(ReadUncommitted) ");
                query.Append("where Lieferant = Kto.Kto and Mandant = Kto.Mandant), 0.0) ");
                query.Append("end as UmsatzSumme ");
                // The alias Kto is both the table alias and the name of a column. Kto.Kto
                // therefore refers to the account number column of the current row.
                query.Append(" from KHKKontokorrent Kto With(readUncommitted) ");
                return query.ToString();
            }
        }
    }

    #endregion 
}
