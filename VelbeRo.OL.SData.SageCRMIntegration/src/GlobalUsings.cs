// 003's Helper/ParentToChildFields.cs repeats 007's class, which 005's IResourceDataSource (moved from 003) names: 007's is the one copy.
global using ParentToChildFields = VelbeRo.OL.SData.CyneVo.Interface.ParentToChildFields;
// The resource markers and IResourceDataSource moved from 003's Helper to 005.
global using IGenericResourceMarker = VelbeRo.OL.SData.Shared.IGenericResourceMarker;
global using IGenericResourceTrackingMarker = VelbeRo.OL.SData.Shared.IGenericResourceTrackingMarker;
global using IServiceMarker = VelbeRo.OL.SData.Shared.IServiceMarker;
global using IServiceResourceMarker = VelbeRo.OL.SData.Shared.IServiceResourceMarker;
global using ISpecificResourceMarker = VelbeRo.OL.SData.Shared.ISpecificResourceMarker;
global using IResourceDataSource = VelbeRo.OL.SData.Shared.IResourceDataSource;
