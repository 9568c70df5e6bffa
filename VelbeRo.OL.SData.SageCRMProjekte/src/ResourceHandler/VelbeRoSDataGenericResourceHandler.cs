namespace VelbeRo.OL.SData.SageCRMProjekte.ResourceHandler
{
    /// <summary>
    /// 001's 005-based generic handler serves 004's resources as it serves 001's: declared here, in 004's
    /// assembly, because the handler finds its resource catalog by the name of its own type's assembly.
    /// </summary>
    public class VelbeRoSDataGenericResourceHandler : VelbeRo.OL.SData.CustomData.ResourceHandler.VelbeRoSDataGenericResourceHandler
    {
    }

    /// <summary>
    /// 001's 005-based tracking handler for 004's tracking resources (declared here for the same reason).
    /// </summary>
    public class VelbeRoSDataGenericResourceTrackingHandler : VelbeRo.OL.SData.CustomData.ResourceHandler.VelbeRoSDataGenericResourceTrackingHandler
    {
    }
}
