namespace QuaveVex.Revit.XRAY.Business.Model
{
    /// <summary>
    /// A display name paired with the value it stands for (search operators, rounding values).
    /// </summary>
    public class EnumModel
    {
        public string Name { get; set; }
        public int Value { get; set; }

        public EnumModel() { }
        public EnumModel(string name, int value) { Name = name; Value = value; }
    }
}
