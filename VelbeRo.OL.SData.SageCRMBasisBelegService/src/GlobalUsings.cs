// 002 uses 003's Helper; 002's own copies of its classes are left out of the build.
global using VelbeRo.OL.SData.SageCRMIntegration.Helper;
// As in 003: the resource markers and IResourceDataSource are 005's, ParentToChildFields is 007's.
global using ParentToChildFields = VelbeRo.OL.SData.CyneVo.Interface.ParentToChildFields;
global using IResourceDataSource = VelbeRo.OL.SData.Shared.IResourceDataSource;
