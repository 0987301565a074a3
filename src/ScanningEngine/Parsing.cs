/*
 * Decides whether a text condition holds for a Revit element, or for a material when one is
 * passed, and returns the answer as a bool. The three entry points only choose between two
 * evaluators by the NewWay flag. Both evaluators lowercase the text, split it into OR branches on
 * " or " and each branch into AND terms on " and ", and return true at the first branch whose
 * terms all hold. A term names a parameter, an operator and a value: "name", "type" and "material"
 * are tested against element or material names with * and ? wildcards, while other names are
 * looked up first among the element's instance parameters and then among its type's parameters,
 * with value text read through ParameterCollector.GetParameterInformation. Any exception raised
 * while evaluating makes the whole condition false.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System.Text.RegularExpressions;

using QuaveVex.Revit.XRAY.Business;

namespace QuaveVex.Revit.XRAY.ScanningEngine
{
    /// <summary>
    /// Has only static members and no fields, so each evaluation depends only on its arguments and
    /// on the element's current parameter values.
    /// </summary>
    class Parsing
    {
        /// <summary>
        /// Evaluates ConditionString against elem itself, with material fixed at null: "name" and
        /// "type" terms then test elem.Name, and a "material" term is never compared against any
        /// name. NewWay true picks the staged evaluator, which also knows the range operator " in
        /// "; false picks the older evaluator, which checks each term on its own.
        /// </summary>
        internal static bool parseCondition(string ConditionString, Element elem, UIDocument uiDoc, string elemType, bool NewWay)
        {
            bool ConditionMet = false;
            Element material = null;

            if (NewWay)
            {
                ConditionMet = _parseConditionNEW(ConditionString, elem, uiDoc, elemType, material);
            }
            else
            {
                ConditionMet = _parseConditionOLD(ConditionString, elem, elemType, material, uiDoc);
            }
            return ConditionMet;
        }

        /// <summary>
        /// Works like the overload above, but a non-null material changes what the name terms test:
        /// outside rooms, "name" then matches material.Name instead of elem.Name, "material" terms
        /// are compared, and "type" terms are not tested. Parameter terms still read elem's
        /// parameters and its type's parameters, never the material's.
        /// </summary>
        internal static bool parseCondition(string ConditionString, Element elem, UIDocument uiDoc, string elemType, Element material, bool NewWay)
        {
            bool ConditionMet = false;

            if (NewWay)
            {
                ConditionMet = _parseConditionNEW(ConditionString, elem, uiDoc, elemType, material);
            }
            else
            {
                ConditionMet = _parseConditionOLD(ConditionString, elem, elemType, material, uiDoc);
            }
            return ConditionMet;
        }

        /// <summary>
        /// Evaluates QtyString with the same evaluators and the same null material as the first
        /// parseCondition overload. For the same text, element and flag, the two give the same
        /// result.
        /// </summary>
        internal static bool parseQty(string QtyString, Element elem, UIDocument uiDoc, string elemType, bool NewWay)
        {
            bool QtyConditionMet = false;
            Element material = null;

            if (NewWay)
            {
                QtyConditionMet = _parseConditionNEW(QtyString, elem, uiDoc, elemType, material);
            }
            else
            {
                QtyConditionMet = _parseConditionOLD(QtyString, elem, elemType, material, uiDoc);
            }
            return QtyConditionMet;
        }

        #region OLD WAY

        /// <summary>
        /// Works through each AND term in turn and records its outcome as the string "true" or
        /// "false" in ParseANDstrValid, then requires every entry to be "true". Operators are
        /// tested in the order !=, =, &gt;, &lt;, &gt;=, &lt;=, and the first one the term contains
        /// decides. A term with none of them stays "false" and fails its branch. Example: "name =
        /// doors and windows" splits into "name = doors" and "windows"; the second term has no
        /// operator, so that branch fails.
        /// </summary>
        private static bool _parseConditionOLD(string ConditionString, Element elem, string elemType, Element material, UIDocument uiDoc)
        {
            try
            {
                bool ConditionMet = false;
                string[] ParseORstr = null;

                // Lowercasing the whole text first makes the " or " and " and " splits
                // case-insensitive. It also lets parameter texts be compared directly with
                // lowercased definition names below. A null ConditionString throws here and
                // returns false through the catch.
                ConditionString = ConditionString.ToLower().Trim();
                // An empty or blank condition skips evaluation and returns false.
                if (!string.IsNullOrEmpty(ConditionString))
                {
                    // The separator holds no regex metacharacters, so Regex.Split cuts at each
                    // literal " or ". Example: "mark = a* or width > 2" gives the branches "mark =
                    // a*" and "width > 2".
                    ParseORstr = Regex.Split(ConditionString, " or ");
                    foreach (string strOR in ParseORstr)
                    {
                        // Each branch is trimmed before the split, so spaces left around " or " do
                        // not become part of its first or last term.
                        string[] ParseANDstr = Regex.Split(strOR.Trim(), " and ");
                        bool allTrue = true;
                        if (ParseANDstr.Length != 0)
                        {
                            string[] ParseANDstrValid = new string[ParseANDstr.Length];
                            for (int x = 0; x < ParseANDstr.Length; x++)
                            {
                                // Each term starts as failing, and only a matching comparison
                                // turns it to "true". The != case is the exception: it presets
                                // "true" and a match turns it to "false".
                                ParseANDstrValid[x] = "false";
                                // Only the first operator found in this chain is used for a term.
                                // Example: "name != a = b" is handled here, with the value "a =
                                // b".
                                if (ParseANDstr[x].Contains(" != "))
                                {
                                    // niqParam[0] is the parameter text, already lowercase, and
                                    // niqParam[1] is the value; text after a second " != " is
                                    // dropped.
                                    string[] niqParam = Regex.Split(ParseANDstr[x], " != ");
                                    bool foundParameter = false;
                                    // An inequality passes unless something matches, so a
                                    // parameter found on neither the element nor its type leaves
                                    // this term true.
                                    ParseANDstrValid[x] = "true";
                                    // "name" is tested against material.Name when a material was
                                    // passed and against elem.Name otherwise. Unlike the " = "
                                    // case, rooms are not excluded here.
                                    if (niqParam[0].ToLower() == "name")
                                    {
                                        // Builds an anchored, case-insensitive pattern from the
                                        // value: Regex.Escape makes every character literal, and
                                        // then the escaped * and ? become .* and . again. Example:
                                        // "door*" becomes "^door.*$", which matches "Door 01" but
                                        // not "Glass door".
                                        Regex rgParam = new Regex("^" + Regex.Escape(niqParam[1]).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
                                        if (material == null)
                                        {
                                            if (rgParam.IsMatch(elem.Name))
                                            {
                                                ParseANDstrValid[x] = "false";
                                            }
                                        }
                                        else
                                        {
                                            if (rgParam.IsMatch(material.Name))
                                            {
                                                ParseANDstrValid[x] = "false";
                                            }
                                        }
                                    }
                                    else if (niqParam[0].ToLower() == "type")
                                    {
                                        Regex rgParam = new Regex("^" + Regex.Escape(niqParam[1]).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
                                        if (material == null)
                                        {
                                            if (rgParam.IsMatch(elem.Name))
                                            {
                                                ParseANDstrValid[x] = "false";
                                            }
                                        }
                                    }
                                    else if (niqParam[0].ToLower() == "material")
                                    {
                                        Regex rgParam = new Regex("^" + Regex.Escape(niqParam[1]).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
                                        if (material != null)
                                        {
                                            if (rgParam.IsMatch(material.Name))
                                            {
                                                ParseANDstrValid[x] = "false";
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Instance parameters are searched first. The first one
                                        // whose lowercased definition name equals the term's
                                        // parameter text is the only one used, because of the
                                        // break below.
                                        foreach (Parameter p in elem.Parameters)
                                        {
                                            if (p.Definition.Name.ToLower() == niqParam[0])
                                            {
                                                Regex rgParam = new Regex("^" + Regex.Escape(niqParam[1]).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
                                                // The value text comes from
                                                // ParameterCollector.GetParameterInformation, which
                                                // is given a Condition holding the whole lowercased
                                                // condition string, and it is lowercased before
                                                // matching.
                                                if (rgParam.IsMatch(ParameterCollector.GetParameterInformation(p, uiDoc.Document, elemType, new QuaveVex.Revit.XRAY.Business.Condition() { Value = ConditionString }).Item1.ToLower()))
                                                {
                                                    ParseANDstrValid[x] = "false";
                                                }
                                                foundParameter = true;
                                                break;
                                            }
                                        }
                                        // The element's type is consulted only if no instance
                                        // parameter had that name. An element whose type does not
                                        // resolve to an ElementType skips this search, and the
                                        // term keeps its value.
                                        if (foundParameter == false)
                                        {
                                            ElementId typeId = elem.GetTypeId();
                                            ElementType elementType = uiDoc.Document.GetElement(typeId) as ElementType;
                                            if (elementType != null) foreach (Parameter p in elementType.Parameters)
                                            {
                                                if (p.Definition.Name.ToLower() == niqParam[0])
                                                {
                                                    Regex rgParam = new Regex("^" + Regex.Escape(niqParam[1]).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
                                                    // Reads the type parameter's value text the same way
                                                    // as the instance case; the first type parameter
                                                    // with that name decides.
                                                    if (rgParam.IsMatch(ParameterCollector.GetParameterInformation(p, uiDoc.Document, elemType, new QuaveVex.Revit.XRAY.Business.Condition() { Value = ConditionString }).Item1.ToLower()))
                                                    {
                                                        ParseANDstrValid[x] = "false";
                                                    }
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (ParseANDstr[x].Contains(" = "))
                                {
                                    string[] eqParam = Regex.Split(ParseANDstr[x], " = ");
                                    // For rooms, "name" is not read from elem.Name. The test falls
                                    // past the type and material cases into the parameter search,
                                    // so it matches a parameter whose definition name is "name".
                                    // Example: elemType "Rooms" with "name = office*" reads the
                                    // room's "name" parameter.
                                    if (eqParam[0].ToLower() == "name" && elemType.ToLower() != "room" && elemType.ToLower() != "rooms")
                                    {
                                        // The pattern is built the same way as for inequalities.
                                        // Example: "w?ll" becomes "^w.ll$", which matches "Wall"
                                        // but not "Walls".
                                        Regex rgParam = new Regex("^" + Regex.Escape(eqParam[1]).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
                                        if (material == null)
                                        {
                                            if (rgParam.IsMatch(elem.Name))
                                            {
                                                ParseANDstrValid[x] = "true";
                                            }
                                        }
                                        else
                                        {
                                            if (rgParam.IsMatch(material.Name))
                                            {
                                                ParseANDstrValid[x] = "true";
                                            }
                                        }
                                    }
                                    else if (eqParam[0].ToLower() == "type")
                                    {
                                        Regex rgParam = new Regex("^" + Regex.Escape(eqParam[1]).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
                                        if (material == null)
                                        {
                                            if (rgParam.IsMatch(elem.Name))
                                            {
                                                ParseANDstrValid[x] = "true";
                                            }
                                        }
                                    }
                                    else if (eqParam[0].ToLower() == "material")
                                    {
                                        Regex rgParam = new Regex("^" + Regex.Escape(eqParam[1]).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
                                        if (material != null)
                                        {
                                            if (rgParam.IsMatch(material.Name))
                                            {
                                                ParseANDstrValid[x] = "true";
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Equality on any other parameter: the first instance
                                        // parameter with that name decides. A same-named instance
                                        // parameter that does not match still stops the search, so
                                        // the type is not consulted.
                                        bool foundParameter = false;
                                        foreach (Parameter p in elem.Parameters)
                                        {
                                            if (p.Definition.Name.ToLower() == eqParam[0])
                                            {
                                                // Example: "mark = a-1?" becomes "^a-1.$", which
                                                // matches a value "A-12" but not "A-1".
                                                Regex rgParam = new Regex("^" + Regex.Escape(eqParam[1]).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
                                                if (rgParam.IsMatch(ParameterCollector.GetParameterInformation(p, uiDoc.Document, elemType, new QuaveVex.Revit.XRAY.Business.Condition() { Value = ConditionString }).Item1.ToLower()))
                                                {
                                                    ParseANDstrValid[x] = "true";
                                                }
                                                foundParameter = true;
                                                break;
                                            }
                                        }
                                        // A parameter found on neither the element nor its type
                                        // leaves the term "false".
                                        if (foundParameter == false)
                                        {
                                            ElementId typeId = elem.GetTypeId();
                                            ElementType elementType = uiDoc.Document.GetElement(typeId) as ElementType;
                                            if (elementType != null) foreach (Parameter p in elementType.Parameters)
                                            {
                                                if (p.Definition.Name.ToLower() == eqParam[0])
                                                {
                                                    Regex rgParam = new Regex("^" + Regex.Escape(eqParam[1]).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
                                                    if (rgParam.IsMatch(ParameterCollector.GetParameterInformation(p, uiDoc.Document, elemType, new QuaveVex.Revit.XRAY.Business.Condition() { Value = ConditionString }).Item1.ToLower()))
                                                    {
                                                        ParseANDstrValid[x] = "true";
                                                    }
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (ParseANDstr[x].Contains(" > "))
                                {
                                    string[] eqParam = Regex.Split(ParseANDstr[x], " > ");
                                    bool foundParameter = false;
                                    foreach (Parameter p in elem.Parameters)
                                    {
                                        if (p.Definition.Name.ToLower() == eqParam[0])
                                        {
                                            // Only Double or Integer storage counts here. A
                                            // same-named parameter with other storage is skipped
                                            // without setting foundParameter, so the search goes
                                            // on, and the type fallback then reads its parameter
                                            // without any storage check.
                                            if ((p.StorageType == StorageType.Double) || (p.StorageType == StorageType.Integer))
                                            {
                                                if (Convert.ToDouble(ParameterCollector.GetParameterInformation(p, uiDoc.Document, elemType, new QuaveVex.Revit.XRAY.Business.Condition() { Value = ConditionString }).Item1) > Convert.ToDouble(eqParam[1]))
                                                {
                                                    ParseANDstrValid[x] = "true";
                                                }
                                                foundParameter = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (foundParameter == false)
                                    {
                                        ElementId typeId = elem.GetTypeId();
                                        ElementType elementType = uiDoc.Document.GetElement(typeId) as ElementType;
                                        if (elementType != null) foreach (Parameter p in elementType.Parameters)
                                        {
                                            if (p.Definition.Name.ToLower() == eqParam[0])
                                            {
                                                // The type fallback has no storage check, so a
                                                // same-named text parameter is parsed anyway. Unless
                                                // its text is numeric, this fails the whole
                                                // condition.
                                                if (Convert.ToDouble(ParameterCollector.GetParameterInformation(p, uiDoc.Document, elemType, new QuaveVex.Revit.XRAY.Business.Condition() { Value = ConditionString }).Item1) > Convert.ToDouble(eqParam[1]))
                                                {
                                                    ParseANDstrValid[x] = "true";
                                                }
                                                break;
                                            }
                                        }
                                    }
                                }
                                else if (ParseANDstr[x].Contains(" < "))
                                {
                                    // Unlike " > " and " >= ", this case takes the first
                                    // same-named instance parameter whatever its storage type. A
                                    // text parameter whose value is not a number therefore makes
                                    // the whole condition false.
                                    string[] isParam = Regex.Split(ParseANDstr[x], " < ");
                                    bool foundParameter = false;
                                    foreach (Parameter p in elem.Parameters)
                                    {
                                        if (p.Definition.Name.ToLower() == isParam[0])
                                        {
                                            if (Convert.ToDouble(ParameterCollector.GetParameterInformation(p, uiDoc.Document, elemType, new QuaveVex.Revit.XRAY.Business.Condition() { Value = ConditionString }).Item1) < Convert.ToDouble(isParam[1]))
                                            {
                                                ParseANDstrValid[x] = "true";
                                            }
                                            foundParameter = true;
                                            break;
                                        }
                                    }
                                    if (foundParameter == false)
                                    {
                                        ElementId typeId = elem.GetTypeId();
                                        ElementType elementType = uiDoc.Document.GetElement(typeId) as ElementType;
                                        if (elementType != null) foreach (Parameter p in elementType.Parameters)
                                        {
                                            if (p.Definition.Name.ToLower() == isParam[0])
                                            {
                                                // Type parameters are compared the same way, again
                                                // without a storage check.
                                                if (Convert.ToDouble(ParameterCollector.GetParameterInformation(p, uiDoc.Document, elemType, new QuaveVex.Revit.XRAY.Business.Condition() { Value = ConditionString }).Item1) < Convert.ToDouble(isParam[1]))
                                                {
                                                    ParseANDstrValid[x] = "true";
                                                }
                                                break;
                                            }
                                        }
                                    }
                                }
                                else if (ParseANDstr[x].Contains(" >= "))
                                {
                                    string[] eqParam = Regex.Split(ParseANDstr[x], " >= ");
                                    bool foundParameter = false;
                                    foreach (Parameter p in elem.Parameters)
                                    {
                                        if (p.Definition.Name.ToLower() == eqParam[0])
                                        {
                                            if ((p.StorageType == StorageType.Double) || (p.StorageType == StorageType.Integer))
                                            {
                                                if (Convert.ToDouble(ParameterCollector.GetParameterInformation(p, uiDoc.Document, elemType, new QuaveVex.Revit.XRAY.Business.Condition() { Value = ConditionString }).Item1) >= Convert.ToDouble(eqParam[1]))
                                                {
                                                    ParseANDstrValid[x] = "true";
                                                }
                                                foundParameter = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (foundParameter == false)
                                    {
                                        ElementId typeId = elem.GetTypeId();
                                        ElementType elementType = uiDoc.Document.GetElement(typeId) as ElementType;
                                        if (elementType != null) foreach (Parameter p in elementType.Parameters)
                                        {
                                            if (p.Definition.Name.ToLower() == eqParam[0])
                                            {
                                                if (Convert.ToDouble(ParameterCollector.GetParameterInformation(p, uiDoc.Document, elemType, new QuaveVex.Revit.XRAY.Business.Condition() { Value = ConditionString }).Item1) >= Convert.ToDouble(eqParam[1]))
                                                {
                                                    ParseANDstrValid[x] = "true";
                                                }
                                                break;
                                            }
                                        }
                                    }
                                }
                                else if (ParseANDstr[x].Contains(" <= "))
                                {
                                    string[] isParam = Regex.Split(ParseANDstr[x], " <= ");
                                    bool foundParameter = false;
                                    foreach (Parameter p in elem.Parameters)
                                    {
                                        if (p.Definition.Name.ToLower() == isParam[0])
                                        {
                                            if (Convert.ToDouble(ParameterCollector.GetParameterInformation(p, uiDoc.Document, elemType, new QuaveVex.Revit.XRAY.Business.Condition() { Value = ConditionString }).Item1) <= Convert.ToDouble(isParam[1]))
                                            {
                                                ParseANDstrValid[x] = "true";
                                            }
                                            foundParameter = true;
                                            break;
                                        }
                                    }
                                    if (foundParameter == false)
                                    {
                                        ElementId typeId = elem.GetTypeId();
                                        ElementType elementType = uiDoc.Document.GetElement(typeId) as ElementType;
                                        if (elementType != null) foreach (Parameter p in elementType.Parameters)
                                        {
                                            if (p.Definition.Name.ToLower() == isParam[0])
                                            {
                                                if (Convert.ToDouble(ParameterCollector.GetParameterInformation(p, uiDoc.Document, elemType, new QuaveVex.Revit.XRAY.Business.Condition() { Value = ConditionString }).Item1) <= Convert.ToDouble(isParam[1]))
                                                {
                                                    ParseANDstrValid[x] = "true";
                                                }
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            // Loop through valid array to make sure all validations are true
                            for (int x = 0; x < ParseANDstrValid.Length; x++)
                            {
                                // A single failing term fails the whole branch. The loop does not
                                // stop at the first failure, but the outcome is the same.
                                if (ParseANDstrValid[x] == "false")
                                {
                                    allTrue = false;
                                }
                            }
                        }
                        // The first branch whose terms all hold ends the search with true. Later
                        // branches are never evaluated, so errors in them cannot turn the result
                        // false.
                        if (allTrue == true)
                        {
                            ConditionMet = true;
                            break;
                        }
                    }
                }
                // Reaching here without a passing branch, including for a blank condition, returns
                // false.
                return ConditionMet;
            }
            catch
            {
                // Any exception, from parsing, lookup or a null argument, gives false for the
                // whole condition rather than only for the current branch.
                return false;
            }
        }

        #endregion

        #region NEW WAY

        /// <summary>
        /// Evaluates each OR branch in stages. It first parses every AND term into a
        /// ParamOperValValidity, then settles name, type and material tests, then fills the
        /// remaining terms from instance parameters and, only if some are still unsettled, from
        /// type parameters. Each term records whether it has been settled (ParamHasBeenProcessed)
        /// and whether it holds (ConditionValid), and the branch passes only if every
        /// ConditionValid is true. A matched inequality stops the parameter search at once, because
        /// the branch can no longer pass.
        /// </summary>
        private static bool _parseConditionNEW(string ConditionString, Element elem, UIDocument uiDoc, string elemType, Element material)
        {
            // As in the older evaluator, any exception in any branch makes the whole condition
            // false through the catch below.
            try
            {
                bool ConditionMet = false;
                string[] ParseORstr = null;

                // Lowercasing here makes the separator and operator checks case-insensitive. It
                // also makes each Parameter text lowercase for the name comparisons later on.
                ConditionString = ConditionString.ToLower().Trim();
                if (!string.IsNullOrEmpty(ConditionString))
                {
                    // Example: "type = w* or height in [2,4)" gives the branches "type = w*" and
                    // "height in [2,4)".
                    ParseORstr = Regex.Split(ConditionString, " or ");
                    for (int o = 0; o < ParseORstr.Length; o++)
                    {
                        string strOR = ParseORstr[o];
                        string[] ParseANDstr = Regex.Split(strOR.Trim(), " and ");
                        bool allTrue = true;
                        if (ParseANDstr.Length != 0)
                        {
                            string[] ParseANDstrValid = new string[ParseANDstr.Length];
                            // Holds one entry per AND term, in the same order. Each entry carries
                            // the parameter text, operator, expected value and both flags through
                            // every stage below.
                            ParamOperValValidity[] paramValidity = new ParamOperValValidity[ParseANDstr.Length];

                            // Get valid values
                            for (int x = 0; x < ParseANDstr.Length; x++)
                            {
                                // The first operator of this list that the test contains decides.
                                // " in " introduces a numeric range such as "[2,4)".
                                string[] operators = { " != ", " = ", " > ", " < ", " >= ", " <= ", " in " };
                                // Example: "height in [2,4)" contains none of the first six
                                // operators, so " in " is chosen. "name = built in place" picks "
                                // = " because that operator comes earlier in the list, so " in "
                                // inside a value does no harm. A term with no operator leaves its
                                // slot at the array's default.
                                for (int y = 0; y < operators.Length; y++)
                                {
                                    if (ParseANDstr[x].Contains(operators[y]))
                                    {
                                        // Only the text on either side of the first split point is
                                        // kept: "a = b = c" yields Parameter "a" and ValidValue
                                        // "b".
                                        string[] param = Regex.Split(ParseANDstr[x], operators[y]);
                                        paramValidity[x] = new ParamOperValValidity(param[0], operators[y], param[1], false);
                                        break;
                                    }
                                }
                            }

                            // Run initial not/equal rules
                            bool hasReturnFalse = false;
                            for (int x = 0; x < paramValidity.Length; x++)
                            {
                                // Only name, type and material are handled in this stage and
                                // marked as settled. Every other parameter is left for the
                                // searches below.
                                if (paramValidity[x].Operator == " = ")
                                {
                                    // For rooms, a "name" equality stays unsettled here and is
                                    // later matched against a parameter whose definition name is
                                    // "name".
                                    if (paramValidity[x].Parameter.ToLower() == "name" && elemType.ToLower() != "room" && elemType.ToLower() != "rooms")  //if name is anything but rooms, we want to use element name
                                    {
                                        paramValidity[x].ParamHasBeenProcessed = true;
                                        // Uses the same anchored wildcard pattern as the older
                                        // evaluator: * matches any run, ? matches one character,
                                        // and everything else is literal. Example: "w?ll" matches
                                        // "Wall" but not "Walls".
                                        Regex rgParam = new Regex("^" + Regex.Escape(paramValidity[x].ValidValue).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
                                        if (material == null)
                                        {
                                            if (rgParam.IsMatch(elem.Name))
                                            {
                                                paramValidity[x].ConditionValid = true;
                                            }
                                        }
                                        else
                                        {
                                            if (rgParam.IsMatch(material.Name))
                                            {
                                                paramValidity[x].ConditionValid = true;
                                            }
                                        }
                                    }
                                    else if (paramValidity[x].Parameter.ToLower() == "type")
                                    {
                                        paramValidity[x].ParamHasBeenProcessed = true;
                                        Regex rgParam = new Regex("^" + Regex.Escape(paramValidity[x].ValidValue).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
                                        if (material == null)
                                        {
                                            if (rgParam.IsMatch(elem.Name))
                                            {
                                                paramValidity[x].ConditionValid = true;
                                            }
                                        }
                                    }
                                    else if (paramValidity[x].Parameter.ToLower() == "material")
                                    {
                                        paramValidity[x].ParamHasBeenProcessed = true;
                                        Regex rgParam = new Regex("^" + Regex.Escape(paramValidity[x].ValidValue).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
                                        if (material != null)
                                        {
                                            if (rgParam.IsMatch(material.Name))
                                            {
                                                paramValidity[x].ConditionValid = true;
                                            }
                                        }
                                    }
                                }
                                else if (paramValidity[x].Operator == " != ")
                                {
                                    // The true preset applies to every inequality, including those
                                    // on ordinary parameters. An inequality whose parameter is
                                    // found on neither the element nor its type therefore still
                                    // holds.
                                    paramValidity[x].ConditionValid = true;  // Flip it around, we want to disprove validity, so set to true
                                    // Unlike the equality case, "name" here is read from elem.Name
                                    // or material.Name for rooms too.
                                    if (paramValidity[x].Parameter.ToLower() == "name")
                                    {
                                        paramValidity[x].ParamHasBeenProcessed = true;
                                        Regex rgParam = new Regex("^" + Regex.Escape(paramValidity[x].ValidValue).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
                                        if (material == null)
                                        {
                                            if (rgParam.IsMatch(elem.Name))
                                            {
                                                paramValidity[x].ConditionValid = false;
                                            }
                                        }
                                        else
                                        {
                                            if (rgParam.IsMatch(material.Name))
                                            {
                                                paramValidity[x].ConditionValid = false;
                                            }
                                        }
                                    }
                                    else if (paramValidity[x].Parameter.ToLower() == "type")
                                    {
                                        // A "type" inequality is tested only without a material;
                                        // with one, it is settled and stays true.
                                        paramValidity[x].ParamHasBeenProcessed = true;
                                        Regex rgParam = new Regex("^" + Regex.Escape(paramValidity[x].ValidValue).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
                                        if (material == null)
                                        {
                                            if (rgParam.IsMatch(elem.Name))
                                            {
                                                paramValidity[x].ConditionValid = false;
                                            }
                                        }
                                    }
                                    else if (paramValidity[x].Parameter.ToLower() == "material")
                                    {
                                        paramValidity[x].ParamHasBeenProcessed = true;
                                        Regex rgParam = new Regex("^" + Regex.Escape(paramValidity[x].ValidValue).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
                                        if (material != null)
                                        {
                                            if (rgParam.IsMatch(material.Name))
                                            {
                                                paramValidity[x].ConditionValid = false;
                                            }
                                        }
                                    }
                                    // At this point only name, type and material inequalities can
                                    // be false, because every other inequality was just preset to
                                    // true.
                                    if (paramValidity[x].ConditionValid == false)
                                    {
                                        hasReturnFalse = true;
                                    }
                                }
                            }

                            // Now get parameter values from element and run validations
                            if (hasReturnFalse == false)
                            {
                                // Shared by both parameter searches. Once set, it ends the current
                                // loop, skips the type search and leaves the matched inequality
                                // false for the final check.
                                bool setExitOut = false;
                                // First loop through Instance parameters
                                foreach (Parameter p in elem.Parameters)
                                {
                                    // Each parameter is compared against every unsettled term, so
                                    // one parameter can settle several terms that name it. A term
                                    // already settled by an earlier same-named parameter is
                                    // skipped.
                                    for (int x = 0; x < paramValidity.Length; x++)
                                    {
                                        //Has this param already been processed from above
                                        if (paramValidity[x].ParamHasBeenProcessed == false)
                                        {
                                            // Parameter is already lowercase because the whole
                                            // condition was lowercased, so only the definition
                                            // name needs ToLower.
                                            if (p.Definition.Name.ToLower() == paramValidity[x].Parameter)
                                            {
                                                // A value that does not match still marks the term
                                                // as settled without changing ConditionValid. An
                                                // equality stays as constructed, an inequality keeps
                                                // the preset true, and neither is searched again
                                                // among the type parameters.
                                                if (paramValidity[x].Operator == " = " || paramValidity[x].Operator == " != ")
                                                {
                                                    Regex rgParam = new Regex("^" + Regex.Escape(paramValidity[x].ValidValue).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
                                                    // GetParameterInformation receives the whole
                                                    // condition string on every call, not just this
                                                    // term, and the value text is lowercased before
                                                    // matching.
                                                    if (rgParam.IsMatch(ParameterCollector.GetParameterInformation(p, uiDoc.Document, elemType, new QuaveVex.Revit.XRAY.Business.Condition() { Value = ConditionString }).Item1.ToLower()))
                                                    {
                                                        if (paramValidity[x].Operator == " != ")
                                                        {
                                                            paramValidity[x].ConditionValid = false;
                                                            setExitOut = true;
                                                            // The break ends the inner loop at once.
                                                            // setExitOut then breaks the outer
                                                            // foreach, since a matched inequality already fails
                                                            // this branch.
                                                            break;  // To help force exiting the for loop
                                                        }
                                                        else
                                                        {
                                                            // An equality is only ever set true here. A later
                                                            // same-named parameter cannot undo it, because the
                                                            // term is now settled.
                                                            paramValidity[x].ConditionValid = true;
                                                        }
                                                    }
                                                    paramValidity[x].ParamHasBeenProcessed = true;
                                                }
                                                else if (paramValidity[x].Operator == " in ")
                                                {
                                                    // The range test accepts only Double or Integer
                                                    // storage. With other storage the term stays
                                                    // unsettled, and the search goes on to later
                                                    // parameters and the type.
                                                    if ((p.StorageType == StorageType.Double) || (p.StorageType == StorageType.Integer))
                                                    {
                                                        string rangeText = paramValidity[x].ValidValue;
                                                        string strip = paramValidity[x].ValidValue;
                                                        // A range without a comma is settled without being
                                                        // compared, which leaves ConditionValid as
                                                        // constructed.
                                                        if (rangeText.IndexOf(',') != -1)
                                                        {
                                                            double paramVal = Convert.ToDouble(ParameterCollector.GetParameterInformation(p, uiDoc.Document, elemType, new QuaveVex.Revit.XRAY.Business.Condition() { Value = ConditionString }).Item1);
                                                            // Brackets are stripped before the split. Example:
                                                            // "(2,4]" becomes "2,4", giving val1 = 2 and val2 =
                                                            // 4, and it passes for 2 < v <= 4. The original text
                                                            // is kept in rangeText to tell open ends "(" ")"
                                                            // from closed ends "[" "]". Mixed ends are chosen by
                                                            // the order of the checks below.
                                                            strip = strip.Replace("(", "").Replace(")", "").Replace("[", "").Replace("]", "").Trim();
                                                            string[] array = strip.Split(',');
                                                            double val1 = Convert.ToDouble(array[0]);
                                                            double val2 = Convert.ToDouble(array[1]);
                                                            // Ends are recognised by which brackets appear
                                                            // anywhere in the text, not by their position. Text
                                                            // with no brackets matches none of the four cases
                                                            // and leaves ConditionValid unchanged.
                                                            if (rangeText.Contains("(") && rangeText.Contains(")"))
                                                            {
                                                                // Open at both ends: "(2,4)" passes 3 but not 2 or
                                                                // 4.
                                                                if (val1 < paramVal && paramVal < val2)
                                                                {
                                                                    paramValidity[x].ConditionValid = true;
                                                                }
                                                            }
                                                            else if (rangeText.Contains("(") && rangeText.Contains("]"))
                                                            {
                                                                // Open below, closed above: "(2,4]" passes 4 but not
                                                                // 2.
                                                                if (val1 < paramVal && paramVal <= val2)
                                                                {
                                                                    paramValidity[x].ConditionValid = true;
                                                                }
                                                            }
                                                            else if (rangeText.Contains("[") && rangeText.Contains(")"))
                                                            {
                                                                // Closed below, open above: "[2,4)" passes 2 but not
                                                                // 4.
                                                                if (val1 <= paramVal && paramVal < val2)
                                                                {
                                                                    paramValidity[x].ConditionValid = true;
                                                                }
                                                            }
                                                            else if (rangeText.Contains("[") && rangeText.Contains("]"))
                                                            {
                                                                // Closed at both ends: "[2,4]" passes both 2 and 4.
                                                                if (val1 <= paramVal && paramVal <= val2)
                                                                {
                                                                    paramValidity[x].ConditionValid = true;
                                                                }
                                                            }
                                                        }
                                                        // Settled whatever the outcome, so a failed range
                                                        // check is not retried against a same-named type
                                                        // parameter.
                                                        paramValidity[x].ParamHasBeenProcessed = true;
                                                    }
                                                }
                                                else if ((paramValidity[x].Operator == " < ") || (paramValidity[x].Operator == " > ") || (paramValidity[x].Operator == " >= ") || (paramValidity[x].Operator == " <= "))
                                                {
                                                    // A non-numeric parameter with the term's name
                                                    // leaves the comparison unsettled, so a numeric
                                                    // parameter of the same name later on, or on the
                                                    // type, can still settle it.
                                                    if ((p.StorageType == StorageType.Double) || (p.StorageType == StorageType.Integer))
                                                    {
                                                        if (paramValidity[x].Operator == " < ")
                                                        {
                                                            if (Convert.ToDouble(ParameterCollector.GetParameterInformation(p, uiDoc.Document, elemType, new QuaveVex.Revit.XRAY.Business.Condition() { Value = ConditionString }).Item1) < Convert.ToDouble(paramValidity[x].ValidValue))
                                                            {
                                                                paramValidity[x].ConditionValid = true;
                                                            }
                                                        }
                                                        else if (paramValidity[x].Operator == " > ")
                                                        {
                                                            if (Convert.ToDouble(ParameterCollector.GetParameterInformation(p, uiDoc.Document, elemType, new QuaveVex.Revit.XRAY.Business.Condition() { Value = ConditionString }).Item1) > Convert.ToDouble(paramValidity[x].ValidValue))
                                                            {
                                                                paramValidity[x].ConditionValid = true;
                                                            }
                                                        }
                                                        else if (paramValidity[x].Operator == " <= ")
                                                        {
                                                            if (Convert.ToDouble(ParameterCollector.GetParameterInformation(p, uiDoc.Document, elemType, new QuaveVex.Revit.XRAY.Business.Condition() { Value = ConditionString }).Item1) <= Convert.ToDouble(paramValidity[x].ValidValue))
                                                            {
                                                                paramValidity[x].ConditionValid = true;
                                                            }
                                                        }
                                                        else if (paramValidity[x].Operator == " >= ")
                                                        {
                                                            if (Convert.ToDouble(ParameterCollector.GetParameterInformation(p, uiDoc.Document, elemType, new QuaveVex.Revit.XRAY.Business.Condition() { Value = ConditionString }).Item1) >= Convert.ToDouble(paramValidity[x].ValidValue))
                                                            {
                                                                paramValidity[x].ConditionValid = true;
                                                            }
                                                        }
                                                        // Settled whatever the outcome, so the type
                                                        // parameters are not searched for this term.
                                                        paramValidity[x].ParamHasBeenProcessed = true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    if (setExitOut == true)
                                    {
                                        break;
                                    }
                                }
                                // Set when nothing is left for the type search, either because an
                                // inequality matched or because every term is already settled.
                                bool exitOutEarly = false;
                                if (setExitOut == false)
                                {
                                    int processTotal = 0;
                                    int conditionValidTotal = 0;
                                    // Terms settled in the first stage count too. A branch made
                                    // only of name, type and material tests therefore never
                                    // reaches the type search.
                                    for (int x = 0; x < paramValidity.Length; x++)
                                    {
                                        if (paramValidity[x].ParamHasBeenProcessed == true)
                                        {
                                            processTotal = processTotal + 1;
                                        }
                                        if (paramValidity[x].ConditionValid == false)
                                        {
                                            conditionValidTotal = conditionValidTotal + 1;
                                        }
                                    }
                                    // Example: "name = door* and width > 3", with width found as a
                                    // numeric instance parameter, settles 2 of 2 terms.
                                    if (paramValidity.Length == processTotal)  //This means all the parameter values were found in instance parameters, do not need to check type parameters
                                    {
                                        exitOutEarly = true;
                                    }
                                }
                                else
                                {
                                    // A matched inequality already decides the branch, so the type
                                    // search is skipped.
                                    exitOutEarly = true;
                                }


                                // Now loop through Type parameters
                                if (setExitOut == false && exitOutEarly == false)
                                {
                                    // Repeats the instance rules on the element's ElementType. If
                                    // the type does not resolve to an ElementType, the search is
                                    // skipped and unsettled terms keep their current
                                    // ConditionValid.
                                    ElementId typeId = elem.GetTypeId();
                                    ElementType elementType = uiDoc.Document.GetElement(typeId) as ElementType;
                                    if (elementType != null) foreach (Parameter p in elementType.Parameters)
                                    {
                                        for (int x = 0; x < paramValidity.Length; x++)
                                        {
                                            //Has this param already been processed from above
                                            if (paramValidity[x].ParamHasBeenProcessed == false)
                                            {
                                                if (p.Definition.Name.ToLower() == paramValidity[x].Parameter)
                                                {
                                                    if (paramValidity[x].Operator == " = " || paramValidity[x].Operator == " != ")
                                                    {
                                                        Regex rgParam = new Regex("^" + Regex.Escape(paramValidity[x].ValidValue).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
                                                        // Same wildcard match as the instance search,
                                                        // applied to the type parameter's value text.
                                                        if (rgParam.IsMatch(ParameterCollector.GetParameterInformation(p, uiDoc.Document, elemType, new QuaveVex.Revit.XRAY.Business.Condition() { Value = ConditionString }).Item1.ToLower()))
                                                        {
                                                            if (paramValidity[x].Operator == " != ")
                                                            {
                                                                paramValidity[x].ConditionValid = false;
                                                                setExitOut = true;
                                                                // Ends the loop over terms; the check after the loop
                                                                // then ends the loop over type parameters.
                                                                break;  // To help force exiting the for loop
                                                            }
                                                            else
                                                            {
                                                                paramValidity[x].ConditionValid = true;
                                                            }
                                                        }
                                                        paramValidity[x].ParamHasBeenProcessed = true;
                                                    }
                                                    else if (paramValidity[x].Operator == " in ")
                                                    {
                                                        // With storage other than Double or Integer, the
                                                        // range term stays unsettled and keeps its current
                                                        // value.
                                                        if ((p.StorageType == StorageType.Double) || (p.StorageType == StorageType.Integer))
                                                        {
                                                            string rangeText = paramValidity[x].ValidValue;
                                                            string strip = paramValidity[x].ValidValue;
                                                            // Like the instance search, the range is read only
                                                            // when the text holds a comma; the bounds and the
                                                            // open or closed ends follow the same four cases.
                                                            if (rangeText.Contains(","))
                                                            {
                                                                double paramVal = Convert.ToDouble(ParameterCollector.GetParameterInformation(p, uiDoc.Document, elemType, new QuaveVex.Revit.XRAY.Business.Condition() { Value = ConditionString }).Item1);
                                                                strip = strip.Replace("(", "").Replace(")", "").Replace("[", "").Replace("]", "").Trim();
                                                                string[] array = strip.Split(',');
                                                                double val1 = Convert.ToDouble(array[0]);
                                                                double val2 = Convert.ToDouble(array[1]);
                                                                if (rangeText.Contains("(") && rangeText.Contains(")"))
                                                                {
                                                                    if (val1 < paramVal && paramVal < val2)
                                                                    {
                                                                        paramValidity[x].ConditionValid = true;
                                                                    }
                                                                }
                                                                else if (rangeText.Contains("(") && rangeText.Contains("]"))
                                                                {
                                                                    if (val1 < paramVal && paramVal <= val2)
                                                                    {
                                                                        paramValidity[x].ConditionValid = true;
                                                                    }
                                                                }
                                                                else if (rangeText.Contains("[") && rangeText.Contains(")"))
                                                                {
                                                                    if (val1 <= paramVal && paramVal < val2)
                                                                    {
                                                                        paramValidity[x].ConditionValid = true;
                                                                    }
                                                                }
                                                                else if (rangeText.Contains("[") && rangeText.Contains("]"))
                                                                {
                                                                    if (val1 <= paramVal && paramVal <= val2)
                                                                    {
                                                                        paramValidity[x].ConditionValid = true;
                                                                    }
                                                                }
                                                            }
                                                            paramValidity[x].ParamHasBeenProcessed = true;
                                                        }
                                                    }
                                                    else if ((paramValidity[x].Operator == " < ") || (paramValidity[x].Operator == " > ") || (paramValidity[x].Operator == " >= ") || (paramValidity[x].Operator == " <= "))
                                                    {
                                                        // The type search also needs numeric storage for
                                                        // comparisons, unlike the older evaluator's type
                                                        // fallback.
                                                        if ((p.StorageType == StorageType.Double) || (p.StorageType == StorageType.Integer))
                                                        {
                                                            if (paramValidity[x].Operator == " < ")
                                                            {
                                                                if (Convert.ToDouble(ParameterCollector.GetParameterInformation(p, uiDoc.Document, elemType, new QuaveVex.Revit.XRAY.Business.Condition() { Value = ConditionString }).Item1) < Convert.ToDouble(paramValidity[x].ValidValue))
                                                                {
                                                                    paramValidity[x].ConditionValid = true;
                                                                }
                                                            }
                                                            else if (paramValidity[x].Operator == " > ")
                                                            {
                                                                if (Convert.ToDouble(ParameterCollector.GetParameterInformation(p, uiDoc.Document, elemType, new QuaveVex.Revit.XRAY.Business.Condition() { Value = ConditionString }).Item1) > Convert.ToDouble(paramValidity[x].ValidValue))
                                                                {
                                                                    paramValidity[x].ConditionValid = true;
                                                                }
                                                            }
                                                            else if (paramValidity[x].Operator == " <= ")
                                                            {
                                                                if (Convert.ToDouble(ParameterCollector.GetParameterInformation(p, uiDoc.Document, elemType, new QuaveVex.Revit.XRAY.Business.Condition() { Value = ConditionString }).Item1) <= Convert.ToDouble(paramValidity[x].ValidValue))
                                                                {
                                                                    paramValidity[x].ConditionValid = true;
                                                                }
                                                            }
                                                            else if (paramValidity[x].Operator == " >= ")
                                                            {
                                                                if (Convert.ToDouble(ParameterCollector.GetParameterInformation(p, uiDoc.Document, elemType, new QuaveVex.Revit.XRAY.Business.Condition() { Value = ConditionString }).Item1) >= Convert.ToDouble(paramValidity[x].ValidValue))
                                                                {
                                                                    paramValidity[x].ConditionValid = true;
                                                                }
                                                            }
                                                            // Settled whatever the outcome, so a later
                                                            // same-named type parameter does not change this
                                                            // term.
                                                            paramValidity[x].ParamHasBeenProcessed = true;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        // Stops scanning type parameters once an inequality has
                                        // matched.
                                        if (setExitOut == true)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }

                            // Loop through valid array to make sure all validations are true
                            for (int x = 0; x < paramValidity.Length; x++)
                            {
                                // A term that was never settled still holds its ConditionValid
                                // from construction here, apart from an unsettled inequality,
                                // which holds the true preset from the first stage.
                                if (paramValidity[x].ConditionValid == false)
                                {
                                    allTrue = false;
                                    break;  // No reason to keep looping, already determine that this ConditionString is not valid
                                }
                            }
                        }

                        // The first branch whose terms all hold ends the search with true. Later
                        // branches are not evaluated.
                        if (allTrue == true)
                        {
                            ConditionMet = true;
                            break;
                        }
                    }
                }
                // Returns false when no branch passed, including for a blank condition.
                return ConditionMet;
            }
            catch
            {
                // Any exception, such as an unparsable number or a null argument, returns false
                // for the whole condition.
                return false;
            }
        }

        #endregion
    }
}
