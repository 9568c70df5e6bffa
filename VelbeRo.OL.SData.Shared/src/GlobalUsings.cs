// 005 and the plug-in interface (007) name the same types: 007's are the one copy (the resource markers and
// IResourceDataSource are 005's own, in MarkerInterfaces.cs, moved from 003).
global using ParentToChildFields = VelbeRo.OL.SData.CyneVo.Interface.ParentToChildFields;
global using RelationshipAttribute = VelbeRo.OL.SData.CyneVo.Interface.Attributes.RelationshipAttribute;
global using QueryComputedColumnAttribute = VelbeRo.OL.SData.CyneVo.Interface.Attributes.QueryComputedColumnAttribute;
