namespace cyreLor
{
    /// <summary>
    /// Οι τύποι των Nodes στο ExploreNetForm.
    /// </summary>
    public class MsrmntTreeNodeType
    {
        /// <summary>
        /// The order matters: ClearEmptyEntries prunes by comparing these values numerically.
        /// </summary>
        public const int NodeIsFolder = 0;
        public const int NodeIsDrawing = 1;
        public const int NodeIsSheet = 2;
        public const int NodeIsMsrmnt = 3;
        public const int NodeIsElement = 4;
    }
}
