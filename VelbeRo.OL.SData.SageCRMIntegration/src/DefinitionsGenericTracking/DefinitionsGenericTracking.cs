/*
 * Defines ten read-only query resources over SQL Server change tracking, two for each of five KHK
 * tables. Each *_Tracking resource builds a query that reads CHANGETABLE(CHANGES ...) from the
 * version in its $[LAST_SYNCHRONIZATION_VERSION] token. It left-joins the live table on its key,
 * so inserts, updates and deletes since that version come back in one result. Each
 * *_Tracking_MinValid_Version resource returns the lowest version still valid for the same table,
 * which a caller checks against its stored version before trusting the change query. All ten
 * report no child resources and false for IsMandantInDependedTan.
 */
using System;
using System.Collections.Generic;
using Sagede.Shared.SData.Schema;

using VelbeRo.OL.SData.Shared;

 

namespace VelbeRo.OL.SData.SageCRMIntegration.DefinitionsGenericTracking
{
  /// <summary>
  /// Change feed for KHKAdressenBelegartenKommunikation, whose rows are matched on Mandant, Adresse
  /// and TypBelegart.
  /// </summary>
  public class AdressenBelegartenKommunikation_TrackingResource : AbstractGenericResourceTracking, IResourceDataSource
  {
    public AdressenBelegartenKommunikation_TrackingResource ()
      : base ( "AdressenBelegartenKommunikation_Tracking" , "AdressenBelegartenKommunikation_Tracking" , true )
    {
      // Post and put are off, while search and index, next and previous paging are on; the
      // AnsprechpartnerZuordnung resources use the same flags.
      CanPost = false;
      CanPut = false;
      CanSearch = true;
      CanPageIndex = true;
      CanPageNext = true;
      CanPagePrevious = true;
    }
    /// <summary>
    /// Describes the version token as a mandatory, non-nillable, read-only 64-bit key property. Its
    /// name is the same text as the $[LAST_SYNCHRONIZATION_VERSION] token in the query, and Int64
    /// holds the bigint versions that change tracking hands out.
    /// </summary>
    public PropertyDefinition LAST_SYNCHRONIZATION_VERSION
    {
      get
      {
	// A new definition object is built on every read, so no instance is shared between callers.
	return new PropertyDefinition()
	  {
	    Name = "LAST_SYNCHRONIZATION_VERSION" ,
	    Label = "LAST_SYNCHRONIZATION_VERSION" ,
	    Type = BasicType.BasicInt64Type ,
	    IsReadOnly = true ,
	    IsMandatory = true ,
	    IsUniqueKey = true ,
	    CanGet = true ,
	    IsNillable = false ,
	    CanFilter = true ,
	    CanGroup = true ,
	    CanSort = true
	  };
      }
    }

    /// <summary>
    /// Each read returns a fresh empty dictionary because this resource has no child resources. A
    /// caller that adds entries cannot change what the next read returns.
    /// </summary>
    public Dictionary<string , ParentToChildFields > ChildResourcesParentToChildFields
    {
      get
      {
	Dictionary<string , ParentToChildFields> lInst_Result = new Dictionary<string , ParentToChildFields>() ;
	
	return lInst_Result ;
      }
    }

    /// <summary>
    /// Constant false, as in every resource in this file.
    /// </summary>
    public Boolean IsMandantInDependedTan
    {
      get
      {
	return false ;
      }
    }

    public String ResourceDataSourceQueryOrTable
    {
      get
      {
	// The query is assembled from fixed fragments only, with no caller data appended.
	System.Text.StringBuilder lInst_SB = new System.Text.StringBuilder() ;
	// SYS_CHANGE_OPERATION tells insert, update and delete apart. SYS_CHANGE_CONTEXT is varbinary
	// in SQL Server, so it is cast to VARCHAR(128) and renamed Context to be read as text.
	lInst_SB.Append(
	"Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, cast(C.SYS_CHANGE_CONTEXT as VARCHAR(128)) as Context, ");
	// Key columns from the change table get a SYS_CHANGE_ prefix because TTable.* brings columns
	// of the same names. For a deleted row those TTable columns are null, so these aliases are the
	// only place its key survives.
	lInst_SB.Append(		       
		       " C.Mandant as SYS_CHANGE_Mandant, C.Adresse as SYS_CHANGE_Adresse, C.TypBelegart as SYS_CHANGE_TypBelegart, TTable.* ");
	// The token must be replaced by a version number before this text is valid SQL. CHANGETABLE
	// then yields one row per key changed after that version; from 100, only rows with
	// SYS_CHANGE_VERSION above 100 come back.
	lInst_SB.Append(
			"from CHANGETABLE(CHANGES dbo.KHKAdressenBelegartenKommunikation, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
	// A left join keeps change rows whose record no longer exists, for example a row with
	// operation D, where every TTable column comes back null; an inner join would drop deletes.
	lInst_SB.Append(
	      "Left JOIN KHKAdressenBelegartenKommunikation TTable " );
	// The join covers all three key columns the change table returns, so each change row meets at
	// most its own current record.
	lInst_SB.Append(
	  "ON C.Mandant = TTable.Mandant and C.TypBelegart = TTable.TypBelegart and C.Adresse = TTable.Adresse " );
		       
		       
	return lInst_SB.ToString() ;
      }
    }
  }

  /// <summary>
  /// Holds one value, Tracking_MinValid_Version, for KHKAnsprechpartnerZuordnung. A caller whose
  /// stored version is 100 while the minimum is 120 has lost changes and must reload the table
  /// instead of using the change feed.
  /// </summary>
  public class AnsprechpartnerZuordnung_Tracking_MinValid_VersionResource : AbstractGenericResourceTracking, IResourceDataSource
  {
    public AnsprechpartnerZuordnung_Tracking_MinValid_VersionResource ()
      : base ( "AnsprechpartnerZuordnung_Tracking_MinValid_Version" , "AnsprechpartnerZuordnung_Tracking_MinValid_Version" , true )
    {
      CanPost = false;
      CanPut = false;
      CanSearch = true;
      CanPageIndex = true;
      CanPageNext = true;
      CanPagePrevious = true;
      
    }
    public Dictionary<string , ParentToChildFields > ChildResourcesParentToChildFields
    {
      get
      {
	Dictionary<string , ParentToChildFields> lInst_Result = new Dictionary<string , ParentToChildFields>() ;
	
	return lInst_Result ;
      }
    }

    public Boolean IsMandantInDependedTan
    {
      get
      {
	return false ;
      }
    }

    public String ResourceDataSourceQueryOrTable
    {
      get
      {
	System.Text.StringBuilder lInst_SB = new System.Text.StringBuilder() ;
	// No token appears in this query, which is why this resource declares no
	// LAST_SYNCHRONIZATION_VERSION property. CHANGE_TRACKING_MIN_VALID_VERSION returns null when
	// change tracking is not enabled for the table named through OBJECT_ID.
	lInst_SB.Append(
	"SELECT CHANGE_TRACKING_MIN_VALID_VERSION(OBJECT_ID('dbo.KHKAnsprechpartnerZuordnung')) as Tracking_MinValid_Version");
	return lInst_SB.ToString() ;
      }
    }
  }

  /// <summary>
  /// Change feed for KHKAnsprechpartnerZuordnung, whose rows are matched on Mandant, Typ and
  /// Adresse, with the same flags and column layout as the address feed above.
  /// </summary>
  public class AnsprechpartnerZuordnung_TrackingResource : AbstractGenericResourceTracking, IResourceDataSource
  {
    public AnsprechpartnerZuordnung_TrackingResource ()
      : base ( "AnsprechpartnerZuordnung_Tracking" , "AnsprechpartnerZuordnung_Tracking" , true )
    {
      CanPost = false;
      CanPut = false;
      CanSearch = true;
      CanPageIndex = true;
      CanPageNext = true;
      CanPagePrevious = true;
      
    }
    public PropertyDefinition LAST_SYNCHRONIZATION_VERSION
    {
      get
      {
	return new PropertyDefinition()
	  {
	    Name = "LAST_SYNCHRONIZATION_VERSION" ,
	    Label = "LAST_SYNCHRONIZATION_VERSION" ,
	    Type = BasicType.BasicInt64Type ,
	    IsReadOnly = true ,
	    IsMandatory = true ,
	    IsUniqueKey = true ,
	    CanGet = true ,
	    IsNillable = false ,
	    CanFilter = true ,
	    CanGroup = true ,
	    CanSort = true
	  };
      }
    }

    public Dictionary<string , ParentToChildFields > ChildResourcesParentToChildFields
    {
      get
      {
	Dictionary<string , ParentToChildFields> lInst_Result = new Dictionary<string , ParentToChildFields>() ;
	
	return lInst_Result ;
      }
    }

    public Boolean IsMandantInDependedTan
    {
      get
      {
	return false ;
      }
    }

    public String ResourceDataSourceQueryOrTable
    {
      get
      {
	System.Text.StringBuilder lInst_SB = new System.Text.StringBuilder() ;
	lInst_SB.Append(
	"Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, cast(C.SYS_CHANGE_CONTEXT as VARCHAR(128)) as Context, ");
	// Here the key is exposed as SYS_CHANGE_Mandant, SYS_CHANGE_Typ and SYS_CHANGE_Adresse, in
	// that order.
	lInst_SB.Append(		       
		       "C.Mandant as SYS_CHANGE_Mandant, C.Typ as SYS_CHANGE_Typ, C.Adresse as SYS_CHANGE_Adresse, TTable.* ");
	lInst_SB.Append(
			"from CHANGETABLE(CHANGES dbo.KHKAnsprechpartnerZuordnung, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
	lInst_SB.Append(
	      "Left JOIN KHKAnsprechpartnerZuordnung TTable " );
	// The join must name all three key columns; leaving one out could match a change row to
	// several current records.
	lInst_SB.Append(
	  "ON C.Mandant = TTable.Mandant and C.Typ = TTable.Typ and C.Adresse = TTable.Adresse " );
		       
		       
	return lInst_SB.ToString() ;
      }
    }
  }

  /// <summary>
  /// Minimum valid version for KHKAdressenBelegartenKommunikation, to be compared with the version
  /// passed to AdressenBelegartenKommunikation_TrackingResource.
  /// </summary>
  public class AdressenBelegartenKommunikation_Tracking_MinValid_VersionResource : AbstractGenericResourceTracking, IResourceDataSource
  {
    public AdressenBelegartenKommunikation_Tracking_MinValid_VersionResource ()
      : base ( "AdressenBelegartenKommunikation_Tracking_MinValid_Version" , "AdressenBelegartenKommunikation_Tracking_MinValid_Version" , true )
    {
      CanPost = false;
      CanPut = false;
      CanSearch = true;
      CanPageIndex = true;
      CanPageNext = true;
      CanPagePrevious = true;
      
       
    }

    public Dictionary<string , ParentToChildFields > ChildResourcesParentToChildFields
    {
      get
      {
	Dictionary<string , ParentToChildFields> lInst_Result = new Dictionary<string , ParentToChildFields>() ;
	
	return lInst_Result ;
      }
    }

    public Boolean IsMandantInDependedTan
    {
      get
      {
	return false ;
      }
    }

    public String ResourceDataSourceQueryOrTable
    {
      get
      {
	System.Text.StringBuilder lInst_SB = new System.Text.StringBuilder() ;
	// Returns a single row and column, so paging has at most one row to work with.
	lInst_SB.Append(
	"SELECT CHANGE_TRACKING_MIN_VALID_VERSION(OBJECT_ID('dbo.KHKAdressenBelegartenKommunikation')) as Tracking_MinValid_Version");
	return lInst_SB.ToString() ;
      }
    }
  }

  /// <summary>
  /// Change feed for KHKBankverbindungenA, whose rows are matched on Mandant and ID.
  /// </summary>
  public class BankverbindungenA_TrackingResource : AbstractGenericResourceTracking, IResourceDataSource
  {
    public BankverbindungenA_TrackingResource ()
      : base ( "BankverbindungenA_Tracking" , "BankverbindungenA_Tracking" , true )
    {
      // Unlike the address and contact resources, post and put are switched on here, as on every
      // bank-account resource in this file.
      CanPost = true;
      CanPut = true;
      CanSearch = true;
      CanPageIndex = true;
      CanPageNext = true;
      CanPagePrevious = true;

    }
    public PropertyDefinition LAST_SYNCHRONIZATION_VERSION
    {
      get
      {
	return new PropertyDefinition()
	  {
	    Name = "LAST_SYNCHRONIZATION_VERSION" ,
	    Label = "LAST_SYNCHRONIZATION_VERSION" ,
	    Type = BasicType.BasicInt64Type ,
	    IsReadOnly = true ,
	    IsMandatory = true ,
	    IsUniqueKey = true ,
	    CanGet = true ,
	    IsNillable = false ,
	    CanFilter = true ,
	    CanGroup = true ,
	    CanSort = true
	  };
      }
    }

    public Dictionary<string , ParentToChildFields > ChildResourcesParentToChildFields
    {
      get
      {
	Dictionary<string , ParentToChildFields> lInst_Result = new Dictionary<string , ParentToChildFields>() ;
	
	return lInst_Result ;
      }
    }

    public Boolean IsMandantInDependedTan
    {
      get
      {
	return false ;
      }
    }

    public String ResourceDataSourceQueryOrTable
    {
      get
      {
	System.Text.StringBuilder lInst_SB = new System.Text.StringBuilder() ;
	lInst_SB.Append(
	  "Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, cast(C.SYS_CHANGE_CONTEXT as VARCHAR(128)) as Context, ");
	// Only Mandant and ID come from the change table, so a deleted bank record is identified by
	// SYS_CHANGE_Mandant and SYS_CHANGE_ID alone.
	lInst_SB.Append(
			"C.Mandant as SYS_CHANGE_Mandant, C.ID as SYS_CHANGE_ID, ");
	lInst_SB.Append(
			"TTable.* ");
	// Same token rule as the other feeds: the result holds changes made after the substituted
	// version.
	lInst_SB.Append(
			"from CHANGETABLE(CHANGES dbo.KHKBankverbindungenA, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
	lInst_SB.Append(
	      "Left JOIN KHKBankverbindungenA TTable " );
	// Both key columns are joined, so each change meets at most one current record.
	lInst_SB.Append(
			"ON C.Mandant = TTable.Mandant And C.ID = TTable.ID ");


	return lInst_SB.ToString() ;
      }
    }
  }

  /// <summary>
  /// Same query shape and flags as the BankverbindungenA feed, pointed at KHKBankverbindungenCH.
  /// </summary>
  public class BankverbindungenCH_TrackingResource : AbstractGenericResourceTracking, IResourceDataSource
  {
    public BankverbindungenCH_TrackingResource ()
      : base ( "BankverbindungenCH_Tracking" , "BankverbindungenCH_Tracking" , true )
    {
      CanPost = true;
      CanPut = true;
      CanSearch = true;
      CanPageIndex = true;
      CanPageNext = true;
      CanPagePrevious = true;
       
    }
    public PropertyDefinition LAST_SYNCHRONIZATION_VERSION
    {
      get
      {
	return new PropertyDefinition()
	  {
	    Name = "LAST_SYNCHRONIZATION_VERSION" ,
	    Label = "LAST_SYNCHRONIZATION_VERSION" ,
	    Type = BasicType.BasicInt64Type ,
	    IsReadOnly = true ,
	    IsMandatory = true ,
	    IsUniqueKey = true ,
	    CanGet = true ,
	    IsNillable = false ,
	    CanFilter = true ,
	    CanGroup = true ,
	    CanSort = true
	  };
      }
    }

    public Dictionary<string , ParentToChildFields > ChildResourcesParentToChildFields
    {
      get
      {
	Dictionary<string , ParentToChildFields> lInst_Result = new Dictionary<string , ParentToChildFields>() ;
	
	return lInst_Result ;
      }
    }

    public Boolean IsMandantInDependedTan
    {
      get
      {
	return false ;
      }
    }

    public String ResourceDataSourceQueryOrTable
    {
      get
      {
	System.Text.StringBuilder lInst_SB = new System.Text.StringBuilder() ;
	lInst_SB.Append(
	  "Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, cast(C.SYS_CHANGE_CONTEXT as VARCHAR(128)) as Context, ");
	lInst_SB.Append(
			"C.Mandant as SYS_CHANGE_Mandant, C.ID as SYS_CHANGE_ID, ");
	lInst_SB.Append(
			"TTable.* ");
	// The table name appears twice, in CHANGETABLE and in the join, and both must name the same
	// table.
	lInst_SB.Append(
			"from CHANGETABLE(CHANGES dbo.KHKBankverbindungenCH, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
	lInst_SB.Append(
	      "Left JOIN KHKBankverbindungenCH TTable " );
	lInst_SB.Append(
			"ON C.Mandant = TTable.Mandant And C.ID = TTable.ID ");


	return lInst_SB.ToString() ;


      }
    }
  }

  /// <summary>
  /// Same query shape and flags again, for KHKBankverbindungenL.
  /// </summary>
  public class BankverbindungenL_TrackingResource : AbstractGenericResourceTracking, IResourceDataSource
  {
    public BankverbindungenL_TrackingResource ()
      : base ( "BankverbindungenL_Tracking" , "BankverbindungenL_Tracking" , true )
    {
      CanPost = true;
      CanPut = true;
      CanSearch = true;
      CanPageIndex = true;
      CanPageNext = true;
      CanPagePrevious = true;
    }

    public PropertyDefinition LAST_SYNCHRONIZATION_VERSION
    {
      get
      {
	return new PropertyDefinition()
	  {
	    Name = "LAST_SYNCHRONIZATION_VERSION" ,
	    Label = "LAST_SYNCHRONIZATION_VERSION" ,
	    Type = BasicType.BasicInt64Type ,
	    IsReadOnly = true ,
	    IsMandatory = true ,
	    IsUniqueKey = true ,
	    CanGet = true ,
	    IsNillable = false ,
	    CanFilter = true ,
	    CanGroup = true ,
	    CanSort = true
	  };
      }
    }

    public Dictionary<string , ParentToChildFields > ChildResourcesParentToChildFields
    {
      get
      {
	Dictionary<string , ParentToChildFields> lInst_Result = new Dictionary<string , ParentToChildFields>() ;
	
	return lInst_Result ;
      }
    }

    public Boolean IsMandantInDependedTan
    {
      get
      {
	return false ;
      }
    }

    public String ResourceDataSourceQueryOrTable
    {
      get
      {
	System.Text.StringBuilder lInst_SB = new System.Text.StringBuilder() ;
	lInst_SB.Append(
	  "Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, cast(C.SYS_CHANGE_CONTEXT as VARCHAR(128)) as Context, ");
	lInst_SB.Append(
			"C.Mandant as SYS_CHANGE_Mandant, C.ID as SYS_CHANGE_ID, ");
	lInst_SB.Append(
			"TTable.* ");
	lInst_SB.Append(
			"from CHANGETABLE(CHANGES dbo.KHKBankverbindungenL, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
	lInst_SB.Append(
	      "Left JOIN KHKBankverbindungenL TTable " );
	lInst_SB.Append(
			"ON C.Mandant = TTable.Mandant And C.ID = TTable.ID ");
	return lInst_SB.ToString() ;


	


      }
    }
  }

  /// <summary>
  /// Minimum valid version for KHKBankverbindungenL; its flags mirror those of its change feed.
  /// </summary>
  public class BankverbindungenL_Tracking_MinValid_VersionResource : AbstractGenericResourceTracking, IResourceDataSource
  {
    public BankverbindungenL_Tracking_MinValid_VersionResource ()
      : base ( "BankverbindungenL_Tracking_MinValid_Version" , "BankverbindungenL_Tracking_MinValid_Version" , true )
    {
      CanPost = true;
      CanPut = true;
      CanSearch = true;
      CanPageIndex = true;
      CanPageNext = true;
      CanPagePrevious = true;
      
       
    }

    public Dictionary<string , ParentToChildFields > ChildResourcesParentToChildFields
    {
      get
      {
	Dictionary<string , ParentToChildFields> lInst_Result = new Dictionary<string , ParentToChildFields>() ;
	
	return lInst_Result ;
      }
    }

    public Boolean IsMandantInDependedTan
    {
      get
      {
	return false ;
      }
    }

    public String ResourceDataSourceQueryOrTable
    {
      get
      {
	System.Text.StringBuilder lInst_SB = new System.Text.StringBuilder() ;
	// A stored version below this value means the BankverbindungenL change query cannot be trusted
	// for that caller.
	lInst_SB.Append(
	"SELECT CHANGE_TRACKING_MIN_VALID_VERSION(OBJECT_ID('dbo.KHKBankverbindungenL')) as Tracking_MinValid_Version");
	return lInst_SB.ToString() ;

      }
    }
  }

  /// <summary>
  /// Minimum valid version for KHKBankverbindungenA, paired with
  /// BankverbindungenA_TrackingResource.
  /// </summary>
  public class BankverbindungenA_Tracking_MinValid_VersionResource : AbstractGenericResourceTracking, IResourceDataSource
  {
    public BankverbindungenA_Tracking_MinValid_VersionResource ()
      : base ( "BankverbindungenA_Tracking_MinValid_Version" , "BankverbindungenA_Tracking_MinValid_Version" , true )
    {
      CanPost = true;
      CanPut = true;
      CanSearch = true;
      CanPageIndex = true;
      CanPageNext = true;
      CanPagePrevious = true;
      
    }

    public Dictionary<string , ParentToChildFields > ChildResourcesParentToChildFields
    {
      get
      {
	Dictionary<string , ParentToChildFields> lInst_Result = new Dictionary<string , ParentToChildFields>() ;
	
	return lInst_Result ;
      }
    }

    public Boolean IsMandantInDependedTan
    {
      get
      {
	return false ;
      }
    }

    public String ResourceDataSourceQueryOrTable
    {
      get
      {
	System.Text.StringBuilder lInst_SB = new System.Text.StringBuilder() ;
	lInst_SB.Append(
	"SELECT CHANGE_TRACKING_MIN_VALID_VERSION(OBJECT_ID('dbo.KHKBankverbindungenA')) as Tracking_MinValid_Version");
	return lInst_SB.ToString() ;

      }
    }
  }

  /// <summary>
  /// Minimum valid version for KHKBankverbindungenCH, paired with
  /// BankverbindungenCH_TrackingResource.
  /// </summary>
  public class BankverbindungenCH_Tracking_MinValid_VersionResource : AbstractGenericResourceTracking, IResourceDataSource
  {
    public BankverbindungenCH_Tracking_MinValid_VersionResource ()
      : base ( "BankverbindungenCH_Tracking_MinValid_Version" , "BankverbindungenCH_Tracking_MinValid_Version" , true )
    {
      CanPost = true;
      CanPut = true;
      CanSearch = true;
      CanPageIndex = true;
      CanPageNext = true;
      CanPagePrevious = true;
      
    }

    public Dictionary<string , ParentToChildFields > ChildResourcesParentToChildFields
    {
      get
      {
	Dictionary<string , ParentToChildFields> lInst_Result = new Dictionary<string , ParentToChildFields>() ;
	
	return lInst_Result ;
      }
    }

    public Boolean IsMandantInDependedTan
    {
      get
      {
	return false ;
      }
    }

    public String ResourceDataSourceQueryOrTable
    {
      get
      {
	System.Text.StringBuilder lInst_SB = new System.Text.StringBuilder() ;
	lInst_SB.Append(
	"SELECT CHANGE_TRACKING_MIN_VALID_VERSION(OBJECT_ID('dbo.KHKBankverbindungenCH')) as Tracking_MinValid_Version");
	return lInst_SB.ToString() ;

      }
    }
  }
}
