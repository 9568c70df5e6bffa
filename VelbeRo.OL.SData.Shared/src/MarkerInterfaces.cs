/*
 * Declares the interfaces shared between the SData integration assemblies. Four marker interfaces
 * describe a resource through settable flags and names, IServiceMarker describes a service, and
 * two data-source interfaces say where a resource's rows come from. The generic, tracking,
 * service-resource and specific markers carry the same twenty members, from CreateList and the Can
 * flags through BatchingMode, the sync settings, Name and Path. IServiceMarker instead holds an
 * invocation mode and the request and response property definitions. The InternalsVisibleTo
 * attributes let the two named assemblies see the internal IResourceDataSource.
 */
using Sagede.Shared.SData.Schema;

// IResourceDataSource came from 003 (Helper), internal there; 003 still implements it.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("VelbeRo.OL.SData.SageCRMIntegration")]
// 002 implements it too.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("VelbeRo.OL.SData.SageCRMBasisBelegService")]

namespace VelbeRo.OL.SData.Shared
{
   /// <summary>
   /// Every member has both a getter and a setter, so an implementer must let each capability flag
   /// and name be assigned as well as read.
   /// </summary>
   public interface IGenericResourceMarker
   {
      bool CreateList { get; set; }
      bool CanDelete { get; set; }
      bool CanGet { get; set; }
      bool CanPost { get; set; }
      bool CanPut { get; set; }
      bool CanSearch { get; set; }
      bool CanPageIndex { get; set; }
      bool CanPageNext { get; set; }
      bool CanPagePrevious { get; set; }
      BatchingMode BatchingMode { get; set; }
      bool HasTemplate { get; set; }
      bool HasUuid { get; set; }
      bool IsSyncSource { get; set; }
      bool IsSyncTarget { get; set; }
      string Name { get; set; }
      string PluralName { get; set; }
      bool SupportsETag { get; set; }
      int SyncConflictPriority { get; set; }
      string Documentation { get; set; }
      string Path { get; set; }
   }

   /// <summary>
   /// Identical member for member to IGenericResourceMarker; only the type itself tells the two
   /// apart.
   /// </summary>
   public interface IGenericResourceTrackingMarker
   {
      bool CreateList { get; set; }
      bool CanDelete { get; set; }
      bool CanGet { get; set; }
      bool CanPost { get; set; }
      bool CanPut { get; set; }
      bool CanSearch { get; set; }
      bool CanPageIndex { get; set; }
      bool CanPageNext { get; set; }
      bool CanPagePrevious { get; set; }
      BatchingMode BatchingMode { get; set; }
      bool HasTemplate { get; set; }
      bool HasUuid { get; set; }
      bool IsSyncSource { get; set; }
      bool IsSyncTarget { get; set; }
      string Name { get; set; }
      string PluralName { get; set; }
      bool SupportsETag { get; set; }
      int SyncConflictPriority { get; set; }
      string Documentation { get; set; }
      string Path { get; set; }
   }

   /// <summary>
   /// Unlike the resource markers, it has no paging, CRUD or sync flags. A service is described
   /// instead by its invocation mode and the property definitions of its request and response.
   /// </summary>
   public interface IServiceMarker
   {
      BatchingMode BatchingMode { get; set; }
      bool HasTemplate { get; set; }
      InvocationMode InvocationMode { get; set; }
      PropertyDefinitionCollection RequestPropertyDefinitions { get; set; }
      PropertyDefinitionCollection ResponsePropertyDefinitions { get; set; }
      string Name { get; set; }
      string Documentation { get; set; }
      string Path { get; set; }
   }

   /// <summary>
   /// Also identical in members to the generic marker, but declared as a type of its own.
   /// </summary>
   public interface IServiceResourceMarker
   {
      bool CreateList { get; set; }
      bool CanDelete { get; set; }
      bool CanGet { get; set; }
      bool CanPost { get; set; }
      bool CanPut { get; set; }
      bool CanSearch { get; set; }
      bool CanPageIndex { get; set; }
      bool CanPageNext { get; set; }
      bool CanPagePrevious { get; set; }
      BatchingMode BatchingMode { get; set; }
      bool HasTemplate { get; set; }
      bool HasUuid { get; set; }
      bool IsSyncSource { get; set; }
      bool IsSyncTarget { get; set; }
      string Name { get; set; }
      string PluralName { get; set; }
      bool SupportsETag { get; set; }
      int SyncConflictPriority { get; set; }
      string Documentation { get; set; }
      string Path { get; set; }
   }

   /// <summary>
   /// Same twenty members again, under its own type, for separately defined resources.
   /// </summary>
   public interface ISpecificResourceMarker
   {
      bool CreateList { get; set; }
      bool CanDelete { get; set; }
      bool CanGet { get; set; }
      bool CanPost { get; set; }
      bool CanPut { get; set; }
      bool CanSearch { get; set; }
      bool CanPageIndex { get; set; }
      bool CanPageNext { get; set; }
      bool CanPagePrevious { get; set; }
      BatchingMode BatchingMode { get; set; }
      bool HasTemplate { get; set; }
      bool HasUuid { get; set; }
      bool IsSyncSource { get; set; }
      bool IsSyncTarget { get; set; }
      string Name { get; set; }
      string PluralName { get; set; }
      bool SupportsETag { get; set; }
      int SyncConflictPriority { get; set; }
      string Documentation { get; set; }
      string Path { get; set; }
   }

   /// <summary>
   /// Internal, so only this assembly and the ones granted access by the InternalsVisibleTo
   /// attributes can implement it.
   /// </summary>
   internal interface IResourceDataSource
   {
      bool IsMandantInDependedTan { get; }
      string ResourceDataSourceQueryOrTable { get; }
      System.Collections.Generic.Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields { get; }
   }

   /// <summary>
   /// Where a generic resource's rows come from; the factories read these members by name.
   /// </summary>
   public interface IGenericResourceDeclaration : VelbeRo.OL.SData.CyneVo.Interface.IResourceDataSource
   {
      /// <summary>
      /// Extends the IResourceDataSource from the CyneVo interface namespace, not the internal one
      /// declared above, and adds this flag alongside it.
      /// </summary>
      bool IsMandantInDependentTan { get; }
   }
}
