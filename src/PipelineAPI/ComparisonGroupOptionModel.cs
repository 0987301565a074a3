namespace QuaveVex.Revit.XRAY.PipelineAPI
{
    /// <summary>
    /// One option of a comparison group; ParentCGM holds the Id of the group it belongs to.
    /// </summary>
    public class ComparisonGroupOptionModel
    {
        public int Id { get; set; }
        public string ParentCGM { get; set; }
        public string Condition { get; set; }
        public string Group { get; set; }
        public string Code { get; set; }
    }
}
