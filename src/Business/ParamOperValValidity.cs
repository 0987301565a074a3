namespace QuaveVex.Revit.XRAY.Business
{
    /// <summary>
    /// One parsed test of a rule (parameter, operator, value) and whether it holds.
    /// </summary>
    public class ParamOperValValidity
    {
        public string Parameter { get; set; }
        public string Operator { get; set; }
        public string ValidValue { get; set; }
        public bool ConditionValid { get; set; }
        public bool ParamHasBeenProcessed { get; set; } = false;

        public ParamOperValValidity(string parameter, string op, string validValue, bool conditionValid)
        {
            Parameter = parameter;
            Operator = op;
            ValidValue = validValue;
            ConditionValid = conditionValid;
        }
    }
}
