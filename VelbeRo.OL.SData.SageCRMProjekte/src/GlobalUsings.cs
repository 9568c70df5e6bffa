// 004 names the markers and types that 005 takes from the plug-in interface (007): 007's are the one copy, as in 005.
global using IResourceDataSource = VelbeRo.OL.SData.CyneVo.Interface.IResourceDataSource;
global using ParentToChildFields = VelbeRo.OL.SData.CyneVo.Interface.ParentToChildFields;
global using RelationshipAttribute = VelbeRo.OL.SData.CyneVo.Interface.Attributes.RelationshipAttribute;
global using QueryComputedColumnAttribute = VelbeRo.OL.SData.CyneVo.Interface.Attributes.QueryComputedColumnAttribute;
