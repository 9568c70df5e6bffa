// 005 and the plug-in interface (007) name the same markers and types: 007's are the one copy.
global using IGenericResourceMarker = VelbeRo.OL.SData.CyneVo.Interface.IGenericCustomResourceMarker;
global using IGenericResourceTrackingMarker = VelbeRo.OL.SData.CyneVo.Interface.IGenericCustomResourceTrackingMarker;
global using IResourceDataSource = VelbeRo.OL.SData.CyneVo.Interface.IResourceDataSource;
global using ParentToChildFields = VelbeRo.OL.SData.CyneVo.Interface.ParentToChildFields;
global using RelationshipAttribute = VelbeRo.OL.SData.CyneVo.Interface.Attributes.RelationshipAttribute;
global using QueryComputedColumnAttribute = VelbeRo.OL.SData.CyneVo.Interface.Attributes.QueryComputedColumnAttribute;
