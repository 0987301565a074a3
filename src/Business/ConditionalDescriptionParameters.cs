namespace QuaveVex.Revit.XRAY.Business
{
    /// <summary>
    /// Where a condition's description comes from (Conditions_DescSrc).
    /// </summary>
    public enum ConditionalDescriptionParameters
    {
        KeyMap = 0,
        TypeParameter = 1,
        TypeComment = 2
    }
}
