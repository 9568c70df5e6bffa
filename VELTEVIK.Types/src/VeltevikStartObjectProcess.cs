namespace VELTEVIK.Types
{
    /// <summary>
    ///this class is used in the user code (StartObjectProcess method) and should not be changed
    ///</summary>
    public class VeltevikStartObjectProcess
    {
        /// <summary>
        /// Bundles the inputs of one start call; TaskNumber defaults to 0.
        /// </summary>
        public VeltevikStartObjectProcess(VeltevikObject _SourceObject, VeltevikSchemaObject _SchemaObject, int _TaskNumber = 0)
        {
            SourceObject = _SourceObject;
            SchemaObject = _SchemaObject;
            TaskNumber = _TaskNumber;
        }
        
        public VeltevikObject SourceObject { get; set; }
        public VeltevikSchemaObject SchemaObject { get; set; }
        public int TaskNumber { get; set; }
    }
}
