namespace QuaveVex.Revit.XRAY.Views.Helpers
{
    /// <summary>
    /// A searchable condition field: FieldName is the Conditions column, DisplayText what the
    /// combo box shows (through ToString).
    /// </summary>
    public class SearchField
    {
        public string FieldName { get; set; }
        public string DisplayText { get; set; }

        public SearchField(string fieldName, string displayText)
        {
            FieldName = fieldName;
            DisplayText = displayText;
        }

        public override string ToString()
        {
            return DisplayText;
        }
    }
}
