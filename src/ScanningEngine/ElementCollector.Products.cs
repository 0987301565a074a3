/*
 * Builds Product records from a linked list of element-and-condition nodes and adds each one whose
 * quantity is not zero to _products. For each node, a condition tied to a range group first finds
 * the first range that holds the element's value. That range's display texts later replace {RG},
 * and a value that falls outside every range drops the node. A node with no material is valued
 * through ParameterCollector.Deliverable.GetElementValue, and one with a material through
 * GetMaterialValue. Names, descriptions and parameter values are then built from templates joined
 * by " & ", resolving each part through instance parameters, type parameters, the ParameterAliases
 * table, room helpers and alias tables. Shared state read or written includes _products,
 * ParameterAliases, RoomAbbreviations, the application settings and the alias managers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Color = System.Drawing.Color;
using Application = System.Windows.Application;
using Autodesk.Revit.DB;
using QuaveVex.Revit.XRAY;
using QuaveVex.Revit.XRAY.ScanningEngine;
using QuaveVex.Revit.XRAY.Views;
using RoomSupport = QuaveVex.Revit.XRAY.Helpers.Utils.RoomSupport;
using Element = Autodesk.Revit.DB.Element;
using Formatting = QuaveVex.Revit.XRAY.Helpers.Utils.Formatting;
using QuaveVex.Revit.XRAY.DataAccess;
using System.Windows.Forms;
using System.Xml.Linq;
using NCalc;
using Expression = NCalc.Expression;
using QuaveVex.Revit.XRAY.Business;
using Strings = Microsoft.VisualBasic.Strings;


namespace QuaveVex.Revit.XRAY.ScanningEngine
{
    public partial class ElementCollector
    {
        /// <summary>
        /// Walks the nodes from elemsAndConditions through each link; a null head adds nothing.
        /// categoryName is the caller's category text. It is the first half of every
        /// ParameterAliases key, selects pipeline alias rows, turns off the name keyword for room
        /// categories and is passed to GetParameterInformation, so it can differ from the element's
        /// own category name kept in catName. _doc is passed by reference into the Deliverable
        /// value calls. The only outputs are products appended to _products, plus any reassignment
        /// of node.Element made by room helpers that receive it by ref.
        /// </summary>
        private void FormulateProductsOnPassedConditionals(string categoryName, ref Document _doc, LL_ElementMaterialCondition elemsAndConditions)
        {
            // Each element needs to be scanned for each condition it has passed(once for each condition).

            for (var node = elemsAndConditions; node != null; node = node.link)
            {
                // Collect Original Data
                var catName = node.Element.Category.Name;
                // The condition's Name serves as the key-map template for the product name. When
                // it is null or empty, the name-building block is skipped and product.Name keeps
                // whatever GetElementValue or GetMaterialValue returned.
                var cndKeyMapName = node.condition.Name;
                // Desc is the key-map template used when DescSrc is KeyMap. In the material branch
                // it is also the raw text written as the description when the type parameter named
                // by DescSrc cannot be read.
                var cndDesc = node.condition.Desc;

                // Modification Block
                string cndKey = "";
                // Both texts start empty for every node and only a matching range fills them.
                // Later, cndKey replaces {RG} in the name and cndDescReplace replaces it in the
                // description. So a condition without a range group, or a matching range with
                // blank display values, makes {RG} disappear from the text.
                string cndDescReplace = "";

                // Stays true unless a range group is applied and none of its ranges contains the
                // element's value. Conditions without a range group, and elements that lack the
                // group's target parameter, still produce products. Only the false value stops
                // both the element branch and the material branch for this node.
                var procHasAssociatedRangeGroup = true;

                // Overridable Condition Key Block
                if (node.condition.UseRangeGroup)
                {
                    // The condition id maps to a single range group id. The group's row is wrapped
                    // in a RangeGroup, whose TargetParam names the element parameter to test. The
                    // same rangeID is used again below to fetch the group's ranges.
                    int rangeID = RangeGroupsManager.GetMappedRangeGroupByConditionId(node.condition.Id);
                    var rg = new RangeGroup(RangeGroupsManager.GetRangeGroupById(rangeID));
                    // GetParameters returns every parameter on the element with that name, and
                    // only the first one is read. An empty list skips the whole range test, which
                    // leaves the flag true and both replacement texts empty.
                    IList<Parameter> paramsList = node.Element.GetParameters(rg.TargetParam);
                    if (paramsList.Count > 0)
                    {
                        // AsDouble returns the value in Revit's internal units, so range bounds
                        // must be stored in those units; a 3 m length arrives as about 9.84
                        // because internal lengths are in feet. The value is turned into text and
                        // parsed back before it is compared.
                        string paramValueText = paramsList[0].AsDouble().ToString();
                        double value = Convert.ToDouble(paramValueText);
                        var found = false;
                        // Ranges are scanned in the row order the manager returns, and the break
                        // below stops at the first range that contains the value. Overlapping
                        // ranges therefore resolve to whichever row comes first. Each row is
                        // wrapped in a Range, and its start and end are converted to doubles here.
                        foreach (System.Data.DataRow dRow in RangesManager.GetRangesByRangeGroupId(rangeID).Rows)
                        {
                            var rangeObj = new Range(dRow);
                            // A bound of zero means that side is open. An end of 0 tests only the
                            // start bound; otherwise a start of 0 tests only the end bound. Zero
                            // cannot serve as a real bound, so a range written as 0 to 5 accepts
                            // -2 just as it accepts 3.
                            double endVal = Convert.ToDouble(rangeObj.EndValue);
                            double startVal = Convert.ToDouble(rangeObj.StartValue);
                            var inRange = false;
                            // Open upper end. With start 10 and StartInclude 1, the value 10
                            // matches and 9.99 does not; with StartInclude 0, 10 no longer matches
                            // either. When start and end are both 0 this branch is taken, so the
                            // range accepts any value above zero, or zero and above when
                            // StartInclude is 1.
                            if (endVal == 0)
                            {
                                if (rangeObj.StartInclude == 0 && value > startVal) inRange = true;
                                if (rangeObj.StartInclude == 1 && value >= startVal) inRange = true;
                            }
                            else if (startVal == 0)
                            {
                                // Open lower end, reached only when the end is not zero. With end
                                // 5 and EndInclude 1, the value 5 matches and 5.01 does not; with
                                // EndInclude 0 only values below 5 match. Negative values match in
                                // both cases.
                                if (rangeObj.EndInclude == 0 && value < endVal) inRange = true;
                                if (rangeObj.EndInclude == 1 && value <= endVal) inRange = true;
                            }
                            else
                            {
                                // Both bounds apply. At most one of the four include combinations
                                // below can be true. An include flag other than 0 or 1 matches
                                // none of them and leaves inRange false for that row.
                                if (rangeObj.StartInclude == 0 && rangeObj.EndInclude == 0)
                                {
                                    if (value > startVal && value < endVal) inRange = true;
                                }

                                if (rangeObj.StartInclude == 1 && rangeObj.EndInclude == 0)
                                {
                                    // Start inclusive, end exclusive: for a range of 10 to 20, the
                                    // values 10 and 19.99 match and 20 does not. If adjoining rows
                                    // 10 to 20 and 20 to 30 both use these flags, 20 belongs only
                                    // to the second row.
                                    if (value >= startVal && value < endVal) inRange = true;
                                }

                                if (rangeObj.StartInclude == 0 && rangeObj.EndInclude == 1)
                                {
                                    // Start exclusive, end inclusive: for a range of 10 to 20, the
                                    // value 10 fails and 20 matches.
                                    if (value > startVal && value <= endVal) inRange = true;
                                }

                                if (rangeObj.StartInclude == 1 && rangeObj.EndInclude == 1)
                                {
                                    // Both bounds inclusive: for a range of 10 to 20, both 10 and
                                    // 20 match. Two adjoining rows written this way both claim the
                                    // shared bound, and the row that comes first wins.
                                    if (value >= startVal && value <= endVal) inRange = true;
                                }
                            }

                            if (inRange)
                            {
                                // A blank display value leaves the matching text empty. A range
                                // can therefore supply a name replacement without a description
                                // replacement, or the other way round.
                                if (!string.IsNullOrWhiteSpace(rangeObj.KMDisplayValue))
                                    cndKey = rangeObj.KMDisplayValue;
                                if (!string.IsNullOrWhiteSpace(rangeObj.DescriptionDisplayValue))
                                    cndDescReplace = rangeObj.DescriptionDisplayValue;
                                found = true;
                                // The first matching row is final; later rows are never examined
                                // for this node.
                                break;
                            }
                        }

                        // Reached only when the element had the target parameter. A value outside
                        // every range clears the flag, so neither branch below runs and this node
                        // yields no product; the loop moves on to the next link.
                        if (!found) procHasAssociatedRangeGroup = false;
                    }
                }

                // Taken when the node has no material and the range test did not reject it. This
                // branch builds the name before the description, while the material branch below
                // builds the description first.
                if (node.material == null && procHasAssociatedRangeGroup) //this is an element process
                {
                    var product = new Product();
                    try
                    {
                        // OptionName is read only when the OptionsSupport setting is exactly
                        // "Revit"; with any other setting it keeps its default. An exception from
                        // the lookup, for example when the element has no Design Option entry,
                        // sets "Main Model" instead.
                        if (Properties.Settings.Default.OptionsSupport == "Revit")
                            product.OptionName = node.Element.ParametersMap["Design Option"].AsString();
                    }
                    catch { product.OptionName = "Main Model"; }
                    try
                    {
                        // OptionGroup is filled whatever OptionsSupport says. The Design Option
                        // text is split at colons and the first piece is trimmed, so "Roof Options
                        // : Flat" gives "Roof Options" and text without a colon is kept whole. A
                        // missing entry or a null string ends in the catch and leaves an empty
                        // group.
                        var designOptionStr = node.Element.ParametersMap["Design Option"].AsString();
                        var designOptionSplit = Regex.Split(designOptionStr, ":");
                        product.OptionGroup = designOptionSplit[0].Trim();
                    }
                    catch { product.OptionGroup = ""; }
                    // UniqueId receives the text of the element's ElementId, such as "123456" for
                    // id 123456, and not the element's UniqueId property.
                    product.UniqueId = node.Element.Id.ToString();
                    // The condition is attached before any value lookup because every
                    // GetParameterInformation call in this branch passes product.ProductCondition.
                    product.ProductCondition = node.condition;
                    // The returned product replaces the local one. The option, id and condition
                    // set above remain only if GetElementValue carries them on the object it
                    // returns. The quantity that later decides whether the product is kept is read
                    // from this result.
                    product = ParameterCollector.Deliverable.GetElementValue(product, node.condition.Quantity,
                        node.condition.Unit, ref _doc, node.Element, categoryName);

                    if (!string.IsNullOrEmpty(cndKeyMapName))
                    {
                        // Clears the returned name so that the template defines it completely;
                        // each part below appends to it in template order.
                        product.Name = "";

                        // Parts are separated by " & " with a space on each side, so Mark&Level
                        // stays one part. A template such as "D-" & Mark & (Width*2) gives three
                        // parts. Each part is tested against the branches below in their written
                        // order, and the first test that fits decides how the part is rendered.
                        var cKM = Regex.Split(cndKeyMapName, " & ");
                        for (var i = 0; i < cKM.Length; i++)
                        {
                            // The name keyword, in any letter case, appends the element's Name.
                            // For the room and rooms categories it is skipped here, so the part
                            // falls through every prefix test to the final branch, where it is
                            // treated as a room key or parameter name.
                            if (cKM[i].ToLower() == "name" && categoryName.ToLower() != "room" && categoryName.ToLower() != "rooms")
                            {
                                product.Name += node.Element.Name;
                            }
                            else if (cKM[i].StartsWith("\""))
                            {
                                // A part starting with a double quote is a literal: its first and
                                // last characters are dropped, so "D-" appends D-. The last
                                // character is removed whatever it is. A part that is a lone quote
                                // character makes Substring throw.
                                product.Name += cKM[i].Substring(1, cKM[i].Length - 2);
                            }
                            else if (cKM[i].StartsWith("{"))
                            {
                                // A part starting with a brace is appended as typed. {RG} is
                                // replaced after the whole template is built; any other braced
                                // text stays in the name.
                                product.Name += cKM[i];
                            }
                            else if (cKM[i].StartsWith("("))
                            {
                                // A part starting with an opening parenthesis is arithmetic: its
                                // operand names are replaced by parameter values and the resulting
                                // text is evaluated by NCalc.
                                string tStr = cKM[i].ToString();

                                // Splitting on the four operators and both parentheses leaves the
                                // operands. For (Width*2+Height) the pieces are empty, Width, 2,
                                // Height and empty. Blank pieces are dropped and the rest are
                                // sorted and de-duplicated, giving 2, Height, Width. Numbers go
                                // through the same lookups and simply find no parameter.
                                string[] pList = tStr.Split(new char[] { '+', '-', '*', '/', '(', ')' });
                                IEnumerable<string> pListUnique = pList.Where(param => Strings.Trim(param) != "").OrderBy(param => param).Distinct();
                                foreach (string pName in pListUnique)
                                {
                                    Parameter tP;        

                                    try
                                    {
                                        // Lookup order: the element's own parameters, then its
                                        // type's, then an alias for this category, tried on the
                                        // element and then on the type. Each fallback runs only
                                        // when the previous lookup throws. A lookup that returns
                                        // null without throwing leaves tP null and skips the
                                        // remaining fallbacks.
                                        tP = node.Element.ParametersMap[Strings.Trim(pName)];
                                    }
                                    catch
                                    {
                                        // Try for Element Type
                                        ElementId idType = node.Element.GetTypeId();
                                        // GetElement returns something that is not an ElementType,
                                        // or nothing, when the type cannot be resolved. In that
                                        // case eType is null, the type lookup below throws, and
                                        // control moves to the alias lookup.
                                        ElementType eType = _doc.GetElement(idType) as ElementType;

                                        try
                                        {
                                            tP = eType.ParametersMap[Strings.Trim(pName)];
                                        }
                                        catch
                                        {
                                            Parameter tmpParam = null;
                                            // The alias key pairs categoryName with the operand
                                            // exactly as it was split, including any surrounding
                                            // spaces. For ( Width *2) the key holds " Width ",
                                            // while the direct lookups above use the trimmed
                                            // Width.
                                            Tuple<string, string> t = new Tuple<string, string>(categoryName, pName);
                                            if (ParameterAliases.ContainsKey(t))
                                            {
                                                string alias = ParameterAliases[t];
                                                try
                                                {
                                                    // The alias names another parameter to read in place
                                                    // of the operand. It is trimmed and tried on the
                                                    // element first, then on the type; if both fail,
                                                    // tmpParam stays null.
                                                    tmpParam = node.Element.ParametersMap[Strings.Trim(alias)];      
                                                }
                                                catch
                                                {
                                                    try
                                                    {
                                                        tmpParam = eType.ParametersMap[Strings.Trim(alias)];
                                                    }
                                                    catch
                                                    {
                                                        tmpParam = null;
                                                    }
                                                }
                                            }

                                            // A null here means the operand could not be resolved;
                                            // its name then stays in the expression text.
                                            tP = tmpParam;
                                        }
                                    }
                                    // An unresolved name such as Width stays in tStr. NCalc has no
                                    // value for it, evaluation fails, and the catch below appends
                                    // the text instead.
                                    if (tP != null)
                                    {
                                        // Item1 of GetParameterInformation is the parameter's
                                        // value as text; that text is what gets substituted into
                                        // the expression.
                                        string paramVal = ParameterCollector.GetParameterInformation(tP, _doc, categoryName, product.ProductCondition).Item1;
                                        // Every occurrence of the trimmed name is replaced in the
                                        // whole expression; with Width reading 1.5, (Width*2)
                                        // becomes (1.5*2). Operands are handled in sorted order,
                                        // so each replacement works on the text left by the
                                        // previous one.
                                        tStr = tStr.Replace(Strings.Trim(pName), paramVal);
                                    }
                                }

                                try
                                {
                                    // NCalc parses and evaluates the substituted text. The result
                                    // is converted to double, then to decimal through
                                    // Formatting.myCDec, rounded to three places and turned back
                                    // into text by myCStr. (1.5*2) appends 3, and a result of
                                    // 1.23456 appends 1.235 in whatever text form myCStr produces.
                                    Expression e = new Expression(tStr);                                                                            
                                    string textToRender = Formatting.myCStr(Math.Round(Formatting.myCDec(Convert.ToDouble(e.Evaluate())), 3));
                                    product.Name += textToRender;
                                }
                                catch
                                {
                                    // Any failure in parsing, evaluation or conversion appends the
                                    // substituted text, parentheses included. A template error
                                    // therefore shows up in the product name instead of stopping
                                    // the scan.
                                    product.Name += tStr;
                                }
                            }
                            else if (cKM[i].StartsWith("roundup("))
                            {
                                // roundup( is eight characters long. Removing them and the final
                                // character leaves the inner expression, so roundup(Area/4)
                                // becomes Area/4. The last character is dropped whether or not it
                                // is a closing parenthesis.
                                string tStr = cKM[i].ToString();
                                tStr = tStr.Remove(0,8);
                                tStr = tStr.Remove(tStr.Length - 1, 1);
                                // Operand extraction and the lookup chain below are the same as in
                                // the plain arithmetic branch; only the wrapper removal and the
                                // rounding at the end differ.
                                string[] pList = tStr.Split(new char[] { '+', '-', '*', '/', '(', ')' });
                                IEnumerable<string> pListUnique = pList.Where(param => Strings.Trim(param) != "").OrderBy(param => param).Distinct();

                                foreach (string pName in pListUnique)
                                {
                                    Parameter tP;

                                    try
                                    {
                                        tP = node.Element.ParametersMap[Strings.Trim(pName)];
                                    }
                                    catch
                                    {
                                        // Try for Element Type
                                        ElementId idType = node.Element.GetTypeId();
                                        ElementType eType = _doc.GetElement(idType) as ElementType;

                                        try
                                        {
                                            tP = eType.ParametersMap[Strings.Trim(pName)];
                                        }
                                        catch
                                        {
                                            Parameter tmpParam = null;
                                            // As in the arithmetic branch, the alias key uses the
                                            // operand as split, spaces included.
                                            Tuple<string, string> t = new Tuple<string, string>(categoryName, pName);
                                            if (ParameterAliases.ContainsKey(t))
                                            {
                                                string alias = ParameterAliases[t];
                                                try
                                                {
                                                    tmpParam = node.Element.ParametersMap[Strings.Trim(alias)];
                                                }
                                                catch
                                                {
                                                    try
                                                    {
                                                        tmpParam = eType.ParametersMap[Strings.Trim(alias)];
                                                    }
                                                    catch
                                                    {
                                                        tmpParam = null;
                                                    }
                                                }
                                            }

                                            tP = tmpParam;
                                        }
                                    }
                                    if (tP != null)
                                    {
                                        string paramVal = ParameterCollector.GetParameterInformation(tP, _doc, categoryName, product.ProductCondition).Item1;
                                        // Substitution is cumulative: with Area reading 10.5,
                                        // Area/4 becomes 10.5/4 before evaluation.
                                        tStr = tStr.Replace(Strings.Trim(pName), paramVal);
                                    }
                                }

                                try
                                {
                                    Expression e = new Expression(tStr);
                                    var evaluated = e.Evaluate();
                                    // The NCalc result is turned into text, parsed as a decimal
                                    // and rounded up with Math.Ceiling. So 2.625 becomes 3, 4
                                    // stays 4, and -3.2 becomes -3 because ceiling moves toward
                                    // positive infinity. A result that does not parse as a
                                    // decimal, such as a boolean, goes to the catch.
                                    product.Name += Math.Ceiling(Decimal.Parse(evaluated.ToString())).ToString();
                                }
                                catch
                                {
                                    // On failure the inner expression is appended without the
                                    // roundup wrapper, so an unresolved roundup(Area/4) shows up
                                    // as Area/4.
                                    product.Name += tStr;
                                }
                            }
                            else if (cKM[i].StartsWith("if("))
                            {
                                // Conditional parts have the form if(parameter=condition;value).
                                // The three-character prefix and the last character are removed,
                                // the text is split at '=', and the right side is split at ';'. So
                                // if(Fire Rating=60;Mark) gives the parameter Fire Rating, the
                                // condition 60 and the value Mark, each trimmed.
                                string tStr = cKM[i].ToString();
                                tStr = tStr.Remove(0, 3);
                                tStr = tStr.Remove(tStr.Length - 1, 1);
                                // Anything after a second '=' or a second ';' is ignored. The text
                                // must contain an '=' followed by a ';', because aspl[1] and
                                // condVal[1] are indexed without a length check and the indexing
                                // throws otherwise.
                                string[] aspl = tStr.Split(new char[] { '=' });
                                string parameter = Strings.Trim(aspl[0]);
                                string[] condVal = aspl[1].Split(new char[] { ';' });
                                string condition = Strings.Trim(condVal[0]);
                                string value = Strings.Trim(condVal[1]);

                                // The tested parameter goes through the same element, type and
                                // alias chain as arithmetic operands. Here, though, the alias key
                                // uses the trimmed name.
                                Parameter tP;

                                try
                                {
                                    tP = node.Element.ParametersMap[Strings.Trim(parameter)];
                                }
                                catch
                                {
                                    // Try for Element Type
                                    ElementId idType = node.Element.GetTypeId();
                                    ElementType eType = _doc.GetElement(idType) as ElementType;

                                    try
                                    {
                                        tP = eType.ParametersMap[Strings.Trim(parameter)];
                                    }
                                    catch
                                    {
                                        Parameter tmpParam = null;
                                        Tuple<string, string> t = new Tuple<string, string>(categoryName, parameter);
                                        if (ParameterAliases.ContainsKey(t))
                                        {
                                            string alias = ParameterAliases[t];
                                            try
                                            {
                                                tmpParam = node.Element.ParametersMap[Strings.Trim(alias)];
                                            }
                                            catch
                                            {
                                                try
                                                {
                                                    tmpParam = eType.ParametersMap[Strings.Trim(alias)];
                                                }
                                                catch
                                                {
                                                    tmpParam = null;
                                                }
                                            }
                                        }

                                        tP = tmpParam;
                                    }
                                }
                                // Nothing is appended when the tested parameter cannot be found,
                                // or when its text differs from the condition.
                                if (tP != null)
                                {
                                    string paramVal = ParameterCollector.GetParameterInformation(tP, _doc, categoryName, product.ProductCondition).Item1;
                                    // The whole value text is compared, ignoring letter case. A
                                    // condition of yes matches a parameter reading Yes, but 60
                                    // does not match 60 min.
                                    if (condition.ToLower() == paramVal.ToString().ToLower())
                                    {
                                        Parameter _valueParam;

                                        try
                                        {
                                            // The value part is first tried as a parameter name on
                                            // the element and then on its type; no alias lookup is
                                            // made for it.
                                            _valueParam = node.Element.ParametersMap[Strings.Trim(value)];
                                        }
                                        catch
                                        {
                                            // Try for Element Type
                                            ElementId idType = node.Element.GetTypeId();
                                            ElementType eType = _doc.GetElement(idType) as ElementType;

                                            try
                                            {
                                                _valueParam = eType.ParametersMap[Strings.Trim(value)];
                                            }
                                            catch
                                            {
                                                // When the value names no parameter, two words get
                                                // special handling. Any other text is kept and
                                                // appended as typed, so if(Fire Rating=60;FR)
                                                // appends FR when no parameter named FR exists.
                                                _valueParam = null;
                                                // For pipeline, in any letter case, the alias rows
                                                // for this category are scanned for the first whose
                                                // PipelineAlias_Type equals the element type's Name
                                                // exactly, and that row's PipelineAlias_Alias is
                                                // taken. The description templates read
                                                // PipelineAlias_DescriptionAlias instead.
                                                if (value.ToLower() == "pipeline")
                                                {
                                                    foreach (System.Data.DataRow dRow in PipelineAliasManager.GetPipelineAliasesByComponentName(categoryName).Rows)
                                                    {
                                                        var pipelineEType = Convert.ToString(dRow["PipelineAlias_Type"]);
                                                        if (pipelineEType == eType.Name)
                                                        {
                                                            value = Convert.ToString(dRow["PipelineAlias_Alias"]);
                                                            break;
                                                        }
                                                    }
                                                    // Only a matched row with a blank alias reaches the
                                                    // marker. With no matching row, value still holds
                                                    // the word as it was typed, and that word is
                                                    // appended.
                                                    if (string.IsNullOrWhiteSpace(value))
                                                    {
                                                        value = "Pipeline_Not_Defined";
                                                    }
                                                }
                                                else if (value.ToLower() == "room abbreviation")
                                                {
                                                    // The unified-room route runs only when the
                                                    // registered key for the roomAbbreviation scan type
                                                    // equals the lowercase words room abbreviation. If a
                                                    // named room is found, value becomes its
                                                    // abbreviation; otherwise value keeps the typed
                                                    // words.
                                                    if (value.ToLower() == RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.roomAbbreviation).Key)
                                                    {
                                                        Autodesk.Revit.DB.Element elem = node.Element;
                                                        var tmpRoom = RoomSupport.GetUnifiedRoomForElement(ref elem, _doc);
                                                        if (tmpRoom != null && !string.IsNullOrEmpty(tmpRoom.Name))
                                                            value = RoomSupport.GetRoomAbbreviation(tmpRoom);
                                                    }
                                                    // The table lookup runs only when
                                                    // GetRoomAbbreviation gave a blank text. If no room
                                                    // was found above, value is still the typed words,
                                                    // which are not blank, so those words are appended.
                                                    if (string.IsNullOrWhiteSpace(value))
                                                    {
                                                        // The room is the element itself when it is a Room,
                                                        // otherwise the associated room, then the unified
                                                        // room. node.Element is passed by ref, so if a
                                                        // helper reassigns it, later parts and later uses of
                                                        // this node see the new element.
                                                        Autodesk.Revit.DB.Architecture.Room matchedR = node.Element as Autodesk.Revit.DB.Architecture.Room;
                                                        if (matchedR == null)
                                                        {
                                                            matchedR = RoomSupport.GetAssociatedRoomForElement(ref node.Element, _doc);
                                                            if (matchedR == null)
                                                            {
                                                                matchedR = RoomSupport.GetUnifiedRoomForElement(ref node.Element, _doc);
                                                            }
                                                        }
                                                        // The room name without its number is compared,
                                                        // ignoring case, with RoomAbbreviations_Name in each
                                                        // abbreviation row; the first match supplies the
                                                        // abbreviation.
                                                        var roomName = RoomSupport.stripNumberFromName(matchedR);
                                                        foreach (System.Data.DataRow dRow in RoomAbbreviationsManager.GetAll().Rows)
                                                        {
                                                            var abrName = Convert.ToString(dRow["RoomAbbreviations_Name"]);
                                                            if (abrName.ToLower() == roomName.ToLower())
                                                            {
                                                                value = Convert.ToString(dRow["RoomAbbreviations_Abbreviation"]);
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    // A blank abbreviation from a matched row ends as
                                                    // this marker text.
                                                    if (string.IsNullOrWhiteSpace(value))
                                                    {
                                                        value = "Room_Abbreviation_Not_Defined";
                                                    }
                                                }
                                            }
                                        }
                                        if (_valueParam != null)
                                        {
                                            // When the value names a parameter, its text is
                                            // appended. The two special words are checked again
                                            // only to fill in a parameter that exists but is
                                            // blank.
                                            string finalValue = ParameterCollector.GetParameterInformation(_valueParam, _doc, categoryName, product.ProductCondition).Item1;
                                            // A pipeline parameter that exists but is blank is
                                            // filled from the alias table by type name. Because
                                            // finalValue starts blank, a missing row leads to the
                                            // marker.
                                            if (value.ToLower() == "pipeline" && string.IsNullOrWhiteSpace(finalValue))
                                            {
                                                ElementId idType = node.Element.GetTypeId();
                                                ElementType eType = _doc.GetElement(idType) as ElementType;

                                                foreach (System.Data.DataRow dRow in PipelineAliasManager.GetPipelineAliasesByComponentName(categoryName).Rows)
                                                {
                                                    var pipelineEType = Convert.ToString(dRow["PipelineAlias_Type"]);
                                                    if (pipelineEType == eType.Name)
                                                    {
                                                        finalValue = Convert.ToString(dRow["PipelineAlias_Alias"]);
                                                        break;
                                                    }
                                                }
                                                if (string.IsNullOrWhiteSpace(finalValue))
                                                {
                                                    finalValue = "Pipeline_Not_Defined";
                                                }
                                            }
                                            else if (value.ToLower() == "room abbreviation" && string.IsNullOrWhiteSpace(finalValue))
                                            {
                                                // For a room abbreviation parameter that is blank,
                                                // the element's own Name parameter text is looked up
                                                // in the RoomAbbreviations dictionary rather than in
                                                // the table. The marker is used when the name is
                                                // missing there or maps to a blank value.
                                                string roomName = ParameterCollector.GetParameterInformation(node.Element.ParametersMap["Name"], _doc, categoryName, product.ProductCondition).Item1;
                                                if (RoomAbbreviations.ContainsKey(roomName))
                                                {
                                                    finalValue = RoomAbbreviations[roomName];
                                                }
                                                if (string.IsNullOrWhiteSpace(finalValue))
                                                {
                                                    finalValue = "Room_Abbreviation_Not_Defined";
                                                }
                                            }
                                            product.Name += finalValue;
                                        }
                                        else
                                        {
                                            // value is one of four things here: the alias, the
                                            // abbreviation, the marker, or the typed text when it
                                            // named no parameter and was neither special word.
                                            product.Name += value;
                                        }
                                    }
                                }
                            }
                            else
                            { // Not a key map command (i.e no parentheses, or special values) so it must be a parameter. But let's try to catch any others we've missed
                                // All the work for a plain part sits in one try with an empty
                                // catch. Any failure, such as a ScanType with no registered key or
                                // an out-of-range rounding setting, drops this part from the name
                                // and the template continues.
                                try
                                {
                                    string part = cKM[i].ToString();
                                    var roomValue = "";
                                    // Room keys are tested first. A part equal to one of
                                    // RoomSupport.roomAvailableKeys takes its value from a room
                                    // linked to the element; every other part goes straight to the
                                    // parameter lookup.
                                    if (!string.IsNullOrEmpty(part) && (RoomSupport.roomAvailableKeys.Any(x => x.Key == part)))
                                    {
                                        // Each test looks up the key registered for one ScanType
                                        // and compares it with the part exactly, letter case
                                        // included. The first equal key decides the branch.
                                        if (part == RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.roomNumber).Key)
                                        {
                                            Autodesk.Revit.DB.Element elem = node.Element;
                                            // elem is a local copy of the reference, so a helper
                                            // that reassigns its ref argument leaves node.Element
                                            // unchanged. This differs from the room-abbreviation
                                            // fallbacks, which pass node.Element itself.
                                            var tmpRoom = RoomSupport.GetUnifiedRoomForElement(ref elem, _doc);
                                            // The number is used only when a room is found and its
                                            // Number is not empty. This test checks Number, while
                                            // the other room tests check Name.
                                            if (tmpRoom != null && !string.IsNullOrEmpty(tmpRoom.Number))
                                                roomValue = tmpRoom.Number;
                                        }
                                        else if (part == RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.explicitRoomName).Key)
                                        {
                                            Autodesk.Revit.DB.Element elem = node.Element;
                                            var tmpRoom = RoomSupport.GetUnifiedRoomForElement(ref elem, _doc);
                                            // The room's name has its number removed by
                                            // stripNumberFromName and then goes through
                                            // revealNewlinesFriendly before being appended.
                                            if (tmpRoom != null && !string.IsNullOrEmpty(tmpRoom.Name))
                                                roomValue = RoomSupport.revealNewlinesFriendly(RoomSupport.stripNumberFromName(tmpRoom));
                                        }
                                        else if (part == RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.toRoomName).Key)
                                        {
                                            Autodesk.Revit.DB.Element elem = node.Element;
                                            // The to-side room comes from
                                            // GetAssociatedToRoomForElement instead of the unified
                                            // room.
                                            var tmpRoom = RoomSupport.GetAssociatedToRoomForElement(ref elem, _doc);
                                            if (tmpRoom != null && !string.IsNullOrEmpty(tmpRoom.Name))
                                                roomValue = RoomSupport.revealNewlinesFriendly(RoomSupport.stripNumberFromName(tmpRoom));
                                        }
                                        else if (part == RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.fromRoomName).Key)
                                        {
                                            Autodesk.Revit.DB.Element elem = node.Element;
                                            // The from-side room comes from
                                            // GetAssociatedFromRoomForElement.
                                            var tmpRoom = RoomSupport.GetAssociatedFromRoomForElement(ref elem, _doc);
                                            if (tmpRoom != null && !string.IsNullOrEmpty(tmpRoom.Name))
                                                roomValue = RoomSupport.revealNewlinesFriendly(RoomSupport.stripNumberFromName(tmpRoom));
                                        }
                                        else if (part == RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.anyRoomName).Key)
                                        {
                                            Autodesk.Revit.DB.Element elem = node.Element;
                                            // anyRoomName uses the unified room and the same
                                            // number-stripped name as explicitRoomName.
                                            var tmpRoom = RoomSupport.GetUnifiedRoomForElement(ref elem, _doc);
                                            if (tmpRoom != null && !string.IsNullOrEmpty(tmpRoom.Name))
                                                roomValue = RoomSupport.revealNewlinesFriendly(RoomSupport.stripNumberFromName(tmpRoom));
                                        }
                                        else if (part == RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.roomVolume).Key)
                                        {
                                            Autodesk.Revit.DB.Element elem = node.Element;
                                            var tmpRoom = RoomSupport.GetUnifiedRoomForElement(ref elem, _doc);
                                            // Volume, perimeter and area are in Revit's internal
                                            // units and are rounded to GlobalRoundingValue decimal
                                            // places; with a setting of 2, an area of 23.4567
                                            // appends 23.46. A setting outside 0 to 15 makes
                                            // Math.Round throw, which the catch turns into a
                                            // missing part.
                                            if (tmpRoom != null && !string.IsNullOrEmpty(tmpRoom.Name))
                                                roomValue = Math.Round(tmpRoom.Volume, Properties.Settings.Default.GlobalRoundingValue).ToString();
                                        }
                                        else if (part == RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.roomPerimeter).Key)
                                        {
                                            Autodesk.Revit.DB.Element elem = node.Element;
                                            var tmpRoom = RoomSupport.GetUnifiedRoomForElement(ref elem, _doc);
                                            if (tmpRoom != null && !string.IsNullOrEmpty(tmpRoom.Name))
                                                roomValue = Math.Round(tmpRoom.Perimeter, Properties.Settings.Default.GlobalRoundingValue).ToString();
                                        }
                                        else if (part == RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.roomArea).Key)
                                        {
                                            Autodesk.Revit.DB.Element elem = node.Element;
                                            var tmpRoom = RoomSupport.GetUnifiedRoomForElement(ref elem, _doc);
                                            if (tmpRoom != null && !string.IsNullOrEmpty(tmpRoom.Name))
                                                roomValue = Math.Round(tmpRoom.Area, Properties.Settings.Default.GlobalRoundingValue).ToString();
                                        }
                                        else if (part == RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.roomUniqueId).Key)
                                        {
                                            Autodesk.Revit.DB.Element elem = node.Element;
                                            var tmpRoom = RoomSupport.GetUnifiedRoomForElement(ref elem, _doc);
                                            // roomUniqueId appends the room's UniqueId string,
                                            // while this product's own UniqueId field holds
                                            // ElementId text.
                                            if (tmpRoom != null && !string.IsNullOrEmpty(tmpRoom.Name))
                                                roomValue = tmpRoom.UniqueId;
                                        }
                                        else if (part == RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.roomAbbreviation).Key)
                                        {
                                            Autodesk.Revit.DB.Element elem = node.Element;
                                            var tmpRoom = RoomSupport.GetUnifiedRoomForElement(ref elem, _doc);
                                            // The abbreviation comes from
                                            // RoomSupport.GetRoomAbbreviation for the unified
                                            // room.
                                            if (tmpRoom != null && !string.IsNullOrEmpty(tmpRoom.Name))
                                                roomValue = RoomSupport.GetRoomAbbreviation(tmpRoom);
                                        }
                                        // The room result is appended even when it is empty. An
                                        // empty result then lets the parameter lookup below try
                                        // the same text as a parameter name.
                                        product.Name += roomValue;
                                    }

                                    // Also reached for room keys whose room lookup gave nothing,
                                    // so a room-number key on an element outside any room is next
                                    // tried as a parameter of that name. roomAbbreviation holds
                                    // the text appended when no parameter is found: a pipeline
                                    // alias, a room abbreviation, a marker, or empty for an
                                    // ordinary missing name.
                                    if (string.IsNullOrWhiteSpace(roomValue))
                                    {
                                        // try to find the element's parameter by keymap name
                                        string roomAbbreviation = "";
                                        Parameter tP;        

                                        try
                                        {
                                            // Plain parts are looked up untrimmed, so stray spaces
                                            // around a part stop it from matching a parameter.
                                            tP = node.Element.ParametersMap[part];
                                        }
                                        catch
                                        {
                                            // Try for Element Type
                                            ElementId idType = node.Element.GetTypeId();
                                            ElementType eType = _doc.GetElement(idType) as ElementType;

                                            try
                                            {
                                                tP = eType.ParametersMap[cKM[i].ToString()];
                                            }
                                            catch
                                            {
                                                Parameter tmpParam = null;
                                                // The alias key uses the untrimmed part, like the
                                                // direct lookups above.
                                                Tuple<string, string> t = new Tuple<string, string>(categoryName, part);
                                                if (ParameterAliases.ContainsKey(t))
                                                {
                                                    string alias = ParameterAliases[t];
                                                    try
                                                    {
                                                        tmpParam = node.Element.ParametersMap[Strings.Trim(alias)];      
                                                    }
                                                    catch
                                                    {
                                                        try
                                                        {
                                                            tmpParam = eType.ParametersMap[Strings.Trim(alias)];
                                                        }
                                                        catch
                                                        {
                                                            tmpParam = null;
                                                        }
                                                    }
                                                }

                                                tP = tmpParam;

                                                // These fallbacks run once the type lookup has
                                                // thrown, even when an alias parameter was then
                                                // found. In that case tP is set, the alias
                                                // parameter's value is used below, and the text
                                                // computed here is not appended.
                                                if (part.ToLower() == "pipeline")
                                                {
                                                    // Name templates take PipelineAlias_Alias from the
                                                    // first row whose type text equals the element
                                                    // type's Name. If eType is null, eType.Name throws
                                                    // here and the catch around the whole part drops it.
                                                    foreach (System.Data.DataRow dRow in PipelineAliasManager.GetPipelineAliasesByComponentName(categoryName).Rows)
                                                    {
                                                        var pipelineEType = Convert.ToString(dRow["PipelineAlias_Type"]);
                                                        if (pipelineEType == eType.Name)
                                                        {
                                                            roomAbbreviation = Convert.ToString(dRow["PipelineAlias_Alias"]);
                                                            break;
                                                        }
                                                    }
                                                    // roomAbbreviation starts empty, so no matching row
                                                    // and a blank alias both produce the marker.
                                                    if (string.IsNullOrWhiteSpace(roomAbbreviation))
                                                    {
                                                        roomAbbreviation = "Pipeline_Not_Defined";
                                                    }
                                                }
                                                else if (part.ToLower() == "room abbreviation")
                                                {
                                                    if (string.IsNullOrWhiteSpace(roomAbbreviation))
                                                    {
                                                        try
                                                        {
                                                            // Unlike the material branch, this path goes
                                                            // straight to the abbreviation table. The room is
                                                            // the element itself when it is a Room, then the
                                                            // associated room, then the unified room, with
                                                            // node.Element passed by ref.
                                                            Autodesk.Revit.DB.Architecture.Room matchedR = node.Element as Autodesk.Revit.DB.Architecture.Room;
                                                            if (matchedR == null)
                                                            {
                                                                matchedR = RoomSupport.GetAssociatedRoomForElement(ref node.Element, _doc);
                                                                if (matchedR == null)
                                                                {
                                                                    matchedR = RoomSupport.GetUnifiedRoomForElement(ref node.Element, _doc);
                                                                }
                                                            }
                                                            // The number-stripped room name is compared,
                                                            // ignoring case, with each row's
                                                            // RoomAbbreviations_Name, and the first match
                                                            // supplies the text.
                                                            var roomName = RoomSupport.stripNumberFromName(matchedR);
                                                            foreach (System.Data.DataRow dRow in RoomAbbreviationsManager.GetAll().Rows)
                                                            {
                                                                var abrName = Convert.ToString(dRow["RoomAbbreviations_Name"]);
                                                                if (abrName.ToLower() == roomName.ToLower())
                                                                {
                                                                    roomAbbreviation = Convert.ToString(dRow["RoomAbbreviations_Abbreviation"]);
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // Any failure while finding the room or reading the
                                                            // table clears the text, which then becomes the
                                                            // marker below.
                                                            roomAbbreviation = "";
                                                        }
                                                    }
                                                    if (string.IsNullOrWhiteSpace(roomAbbreviation))
                                                    {
                                                        roomAbbreviation = "Room_Abbreviation_Not_Defined";
                                                    }
                                                }
                                            }
                                        }
                                        // A found parameter wins over the fallback text. Its value
                                        // is appended, and the two special names are filled in
                                        // only when that value is blank.
                                        if (tP != null)
                                        {
                                            var valInfo = ParameterCollector.GetParameterInformation(tP, _doc, categoryName, product.ProductCondition).Item1;
                                            // A blank pipeline parameter is filled by type name
                                            // from PipelineAlias_Alias, with the marker when no
                                            // row supplies a value.
                                            if (part.ToLower() == "pipeline" && string.IsNullOrWhiteSpace(valInfo))
                                            {
                                                ElementId idType = node.Element.GetTypeId();
                                                ElementType eType = _doc.GetElement(idType) as ElementType;
                                                foreach (System.Data.DataRow dRow in PipelineAliasManager.GetPipelineAliasesByComponentName(categoryName).Rows)
                                                {
                                                    var pipelineEType = Convert.ToString(dRow["PipelineAlias_Type"]);
                                                    if (pipelineEType == eType.Name)
                                                    {
                                                        valInfo = Convert.ToString(dRow["PipelineAlias_Alias"]);
                                                        break;
                                                    }
                                                }
                                                if (string.IsNullOrWhiteSpace(valInfo))
                                                {
                                                    valInfo = "Pipeline_Not_Defined";
                                                }
                                            }
                                            else if (part.ToLower() == "room abbreviation" && string.IsNullOrWhiteSpace(valInfo))
                                            {
                                                // A blank room abbreviation parameter is filled by
                                                // using the element's Name parameter text as the key
                                                // into the RoomAbbreviations dictionary; neither the
                                                // table nor the room helpers are used on this path.
                                                string roomName = ParameterCollector.GetParameterInformation(node.Element.ParametersMap["Name"], _doc, categoryName, product.ProductCondition).Item1;
                                                if (RoomAbbreviations.ContainsKey(roomName))
                                                {
                                                    valInfo = RoomAbbreviations[roomName];
                                                }
                                                if (string.IsNullOrWhiteSpace(valInfo))
                                                {
                                                    valInfo = "Room_Abbreviation_Not_Defined";
                                                }
                                            }
                                            product.Name += valInfo;
                                        }
                                        else
                                        {
                                            // No parameter was found: the pipeline alias, room
                                            // abbreviation or marker computed above is appended,
                                            // or nothing for an ordinary name.
                                            product.Name += roomAbbreviation;
                                        }
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                    // {RG} is replaced throughout the name by the range key text, or removed when
                    // no range supplied one. This runs even when no template was applied, so a
                    // {RG} in a name returned by GetElementValue is also replaced.
                    if (product.Name.Contains("{RG}"))
                    {
                        product.Name = product.Name.Replace("{RG}", cndKey);
                    }

                    // KeyMap descriptions use the same template language as names, with two
                    // differences: pipeline values come from PipelineAlias_DescriptionAlias, and
                    // plain parts sit inside an extra inner try. Any other DescSrc takes the
                    // description from a parameter in the else block below.
                    if (node.condition.DescSrc == (int)ConditionalDescriptionParameters.KeyMap)
                    {
                        product.Desc = "";

                        // The description template is the condition's Desc, split at " & " like
                        // the name template.
                        string[] cDesc = Regex.Split(cndDesc, " & ");
                        for (var i = 0; i < cDesc.Length; i++)
                        {
                            // As for names, the name keyword is skipped for the room and rooms
                            // categories, which leaves it to the final branch.
                            if (cDesc[i].ToLower() == "name" && categoryName.ToLower() != "room" && categoryName.ToLower() != "rooms")
                            {
                                product.Desc += node.Element.Name;
                            }
                            else if (cDesc[i].StartsWith("\""))
                            {
                                // A literal part loses its first and last characters, so "Type "
                                // appends Type followed by a space.
                                product.Desc += cDesc[i].Substring(1, cDesc[i].Length - 2);
                            }
                            else if (cDesc[i].StartsWith("{"))
                            {
                                // Braced parts are copied as typed. {RG} in the description is
                                // replaced later with the range's description text, not with the
                                // name key.
                                product.Desc += cDesc[i];
                            }
                            else if (cDesc[i].StartsWith("("))
                            {
                                // Arithmetic parts are substituted and evaluated the same way as
                                // in the name template, with three-place rounding.
                                string tStr = cDesc[i].ToString();

                                string[] pList = tStr.Split(new char[] { '+', '-', '*', '/', '(', ')' });
                                IEnumerable<string> pListUnique = pList.Where(param => Strings.Trim(param) != "").OrderBy(param => param).Distinct();

                                foreach (string pName in pListUnique)
                                {
                                    Parameter tP;

                                    try
                                    {
                                        tP = node.Element.ParametersMap[Strings.Trim(pName)];
                                    }
                                    catch
                                    {
                                        // Try for Element Type
                                        ElementId idType = node.Element.GetTypeId();
                                        ElementType eType = _doc.GetElement(idType) as ElementType;

                                        try
                                        {
                                            tP = eType.ParametersMap[Strings.Trim(pName)];
                                        }
                                        catch
                                        {
                                            Parameter tmpParam = null;
                                            // The alias key uses the operand untrimmed, as in the
                                            // name template.
                                            Tuple<string, string> t = new Tuple<string, string>(categoryName, pName);
                                            if (ParameterAliases.ContainsKey(t))
                                            {
                                                string alias = ParameterAliases[t];
                                                try
                                                {
                                                    tmpParam = node.Element.ParametersMap[Strings.Trim(alias)];      
                                                }
                                                catch
                                                {
                                                    try
                                                    {
                                                        tmpParam = eType.ParametersMap[Strings.Trim(alias)];
                                                    }
                                                    catch
                                                    {
                                                        tmpParam = null;
                                                    }
                                                }
                                            }

                                            tP = tmpParam;
                                        }
                                    }
                                    if (tP != null)
                                    {
                                        string paramVal = ParameterCollector.GetParameterInformation(tP, _doc, categoryName, product.ProductCondition).Item1;
                                        // Substitution is cumulative and follows sorted operand
                                        // order. With Height 2 and Width 3, (Width*Height) becomes
                                        // (Width*2) and then (3*2).
                                        tStr = tStr.Replace(Strings.Trim(pName), paramVal);
                                    }
                                }

                                try
                                {
                                    // NCalc evaluates (3*2) to 6, which is rounded to three places
                                    // and appended as 6.
                                    Expression e = new Expression(tStr);                                                                            
                                    string textToRender = Formatting.myCStr(Math.Round(Formatting.myCDec(Convert.ToDouble(e.Evaluate())), 3));
                                    product.Desc += textToRender;
                                }
                                catch
                                {
                                    // If evaluation fails, the substituted text is appended, so an
                                    // unresolved operand shows up in the description.
                                    product.Desc += tStr;
                                }
                            }
                            else if (cDesc[i].StartsWith("roundup("))
                            {
                                // The wrapper is removed by position: the first eight characters
                                // and the last one are cut, so roundup(Length*2) becomes Length*2.
                                string tStr = cDesc[i].ToString();
                                tStr = tStr.Remove(0,8);
                                tStr = tStr.Remove(tStr.Length - 1, 1);
                                string[] pList = tStr.Split(new char[] { '+', '-', '*', '/', '(', ')' });
                                IEnumerable<string> pListUnique = pList.Where(param => Strings.Trim(param) != "").OrderBy(param => param).Distinct();

                                foreach (string pName in pListUnique)
                                {
                                    Parameter tP;

                                    try
                                    {
                                        tP = node.Element.ParametersMap[Strings.Trim(pName)];
                                    }
                                    catch
                                    {
                                        // Try for Element Type
                                        ElementId idType = node.Element.GetTypeId();
                                        ElementType eType = _doc.GetElement(idType) as ElementType;

                                        try
                                        {
                                            tP = eType.ParametersMap[Strings.Trim(pName)];
                                        }
                                        catch
                                        {
                                            Parameter tmpParam = null;
                                            Tuple<string, string> t = new Tuple<string, string>(categoryName, pName);
                                            if (ParameterAliases.ContainsKey(t))
                                            {
                                                string alias = ParameterAliases[t];
                                                try
                                                {
                                                    tmpParam = node.Element.ParametersMap[Strings.Trim(alias)];
                                                }
                                                catch
                                                {
                                                    try
                                                    {
                                                        tmpParam = eType.ParametersMap[Strings.Trim(alias)];
                                                    }
                                                    catch
                                                    {
                                                        tmpParam = null;
                                                    }
                                                }
                                            }

                                            tP = tmpParam;
                                        }
                                    }
                                    if (tP != null)
                                    {
                                        string paramVal = ParameterCollector.GetParameterInformation(tP, _doc, categoryName, product.ProductCondition).Item1;
                                        tStr = tStr.Replace(Strings.Trim(pName), paramVal);
                                    }
                                }

                                try
                                {
                                    Expression e = new Expression(tStr);
                                    var evaluated = e.Evaluate();
                                    // The result is rounded up after being parsed as a decimal;
                                    // 7.01 appends 8.
                                    product.Desc += Math.Ceiling(Decimal.Parse(evaluated.ToString())).ToString();
                                }
                                catch
                                {
                                    // On failure the inner text is appended without the wrapper.
                                    product.Desc += tStr;
                                }
                            }
                            else if (cDesc[i].StartsWith("if("))
                            {
                                // Conditional description parts use if(parameter=condition;value),
                                // split and trimmed as in the name template, and they also need an
                                // '=' and a ';' to be present.
                                string tStr = cDesc[i].ToString();
                                tStr = tStr.Remove(0, 3);
                                tStr = tStr.Remove(tStr.Length - 1, 1);
                                string[] aspl = tStr.Split(new char[] { '=' });
                                string parameter = Strings.Trim(aspl[0]);
                                string[] condVal = aspl[1].Split(new char[] { ';' });
                                string condition = Strings.Trim(condVal[0]);
                                string value = Strings.Trim(condVal[1]);

                                Parameter tP;

                                try
                                {
                                    tP = node.Element.ParametersMap[Strings.Trim(parameter)];
                                }
                                catch
                                {
                                    // Try for Element Type
                                    ElementId idType = node.Element.GetTypeId();
                                    ElementType eType = _doc.GetElement(idType) as ElementType;

                                    try
                                    {
                                        tP = eType.ParametersMap[Strings.Trim(parameter)];
                                    }
                                    catch
                                    {
                                        Parameter tmpParam = null;
                                        // The tested parameter's alias key uses the trimmed name.
                                        Tuple<string, string> t = new Tuple<string, string>(categoryName, parameter);
                                        if (ParameterAliases.ContainsKey(t))
                                        {
                                            string alias = ParameterAliases[t];
                                            try
                                            {
                                                tmpParam = node.Element.ParametersMap[Strings.Trim(alias)];
                                            }
                                            catch
                                            {
                                                try
                                                {
                                                    tmpParam = eType.ParametersMap[Strings.Trim(alias)];
                                                }
                                                catch
                                                {
                                                    tmpParam = null;
                                                }
                                            }
                                        }

                                        tP = tmpParam;
                                    }
                                }
                                if (tP != null)
                                {
                                    string paramVal = ParameterCollector.GetParameterInformation(tP, _doc, categoryName, product.ProductCondition).Item1;
                                    // The whole value text is compared, ignoring case. A mismatch,
                                    // or a tested parameter that cannot be found, adds nothing to
                                    // the description.
                                    if (condition.ToLower() == paramVal.ToString().ToLower())
                                    {
                                        Parameter _valueParam;

                                        try
                                        {
                                            _valueParam = node.Element.ParametersMap[Strings.Trim(value)];
                                        }
                                        catch
                                        {
                                            // Try for Element Type
                                            ElementId idType = node.Element.GetTypeId();
                                            ElementType eType = _doc.GetElement(idType) as ElementType;

                                            try
                                            {
                                                _valueParam = eType.ParametersMap[Strings.Trim(value)];
                                            }
                                            catch
                                            {
                                                _valueParam = null;
                                                if (value.ToLower() == "pipeline")
                                                {
                                                    foreach (System.Data.DataRow dRow in PipelineAliasManager.GetPipelineAliasesByComponentName(categoryName).Rows)
                                                    {
                                                        var pipelineEType = Convert.ToString(dRow["PipelineAlias_Type"]);
                                                        if (pipelineEType == eType.Name)
                                                        {
                                                            // Descriptions take PipelineAlias_DescriptionAlias.
                                                            // A type with no matching row leaves value as the
                                                            // typed word; only a matched row with a blank
                                                            // description alias gives the marker.
                                                            value = Convert.ToString(dRow["PipelineAlias_DescriptionAlias"]);
                                                            break;
                                                        }
                                                    }
                                                    if (string.IsNullOrWhiteSpace(value))
                                                    {
                                                        value = "Pipeline_Not_Defined";
                                                    }
                                                }
                                                else if (value.ToLower() == "room abbreviation")
                                                {
                                                    // The unified-room abbreviation is tried only when
                                                    // the roomAbbreviation scan type's key is the
                                                    // lowercase words room abbreviation. If no named
                                                    // room is found, value keeps the typed words.
                                                    if (value.ToLower() == RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.roomAbbreviation).Key)
                                                    {
                                                        Autodesk.Revit.DB.Element elem = node.Element;
                                                        var tmpRoom = RoomSupport.GetUnifiedRoomForElement(ref elem, _doc);
                                                        if (tmpRoom != null && !string.IsNullOrEmpty(tmpRoom.Name))
                                                            value = RoomSupport.GetRoomAbbreviation(tmpRoom);
                                                    }
                                                    if (string.IsNullOrWhiteSpace(value))
                                                    {
                                                        Autodesk.Revit.DB.Architecture.Room matchedR = node.Element as Autodesk.Revit.DB.Architecture.Room;
                                                        if (matchedR == null)
                                                        {
                                                            // Reached only when the unified route produced a
                                                            // blank abbreviation. The element itself, its
                                                            // associated room and the unified room are tried in
                                                            // turn, with node.Element passed by ref.
                                                            matchedR = RoomSupport.GetAssociatedRoomForElement(ref node.Element, _doc);
                                                            if (matchedR == null)
                                                            {
                                                                matchedR = RoomSupport.GetUnifiedRoomForElement(ref node.Element, _doc);
                                                            }
                                                        }
                                                        var roomName = RoomSupport.stripNumberFromName(matchedR);
                                                        foreach (System.Data.DataRow dRow in RoomAbbreviationsManager.GetAll().Rows)
                                                        {
                                                            var abrName = Convert.ToString(dRow["RoomAbbreviations_Name"]);
                                                            if (abrName.ToLower() == roomName.ToLower())
                                                            {
                                                                value = Convert.ToString(dRow["RoomAbbreviations_Abbreviation"]);
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    // A blank abbreviation from the table route becomes
                                                    // the marker text.
                                                    if (string.IsNullOrWhiteSpace(value))
                                                    {
                                                        value = "Room_Abbreviation_Not_Defined";
                                                    }
                                                }
                                            }
                                        }
                                        if (_valueParam != null)
                                        {
                                            string finalValue = ParameterCollector.GetParameterInformation(_valueParam, _doc, categoryName, product.ProductCondition).Item1;
                                            // A value parameter that exists but is blank is filled
                                            // in. Pipeline uses the description alias column by
                                            // type name, and room abbreviation uses the
                                            // RoomAbbreviations dictionary keyed by the element's
                                            // Name parameter.
                                            if (value.ToLower() == "pipeline" && string.IsNullOrWhiteSpace(finalValue))
                                            {
                                                ElementId idType = node.Element.GetTypeId();
                                                ElementType eType = _doc.GetElement(idType) as ElementType;
                                                foreach (System.Data.DataRow dRow in PipelineAliasManager.GetPipelineAliasesByComponentName(categoryName).Rows)
                                                {
                                                    var pipelineEType = Convert.ToString(dRow["PipelineAlias_Type"]);
                                                    if (pipelineEType == eType.Name)
                                                    {
                                                        finalValue = Convert.ToString(dRow["PipelineAlias_DescriptionAlias"]);
                                                        break;
                                                    }
                                                }
                                                if (string.IsNullOrWhiteSpace(finalValue))
                                                {
                                                    finalValue = "Pipeline_Not_Defined";
                                                }
                                            }
                                            else if (value.ToLower() == "room abbreviation" && string.IsNullOrWhiteSpace(finalValue))
                                            {
                                                string roomName = ParameterCollector.GetParameterInformation(node.Element.ParametersMap["Name"], _doc, categoryName, product.ProductCondition).Item1;
                                                if (RoomAbbreviations.ContainsKey(roomName))
                                                {
                                                    finalValue = RoomAbbreviations[roomName];
                                                }
                                                if (string.IsNullOrWhiteSpace(finalValue))
                                                {
                                                    finalValue = "Room_Abbreviation_Not_Defined";
                                                }
                                            }
                                            product.Desc += finalValue;
                                        }
                                        else
                                        {
                                            // Otherwise the alias, abbreviation, marker or typed
                                            // value text is appended.
                                            product.Desc += value;
                                        }
                                    }
                                }
                            }
                            else
                            { // Not a key map command (i.e no parentheses, or special values) so it must be a parameter. But let's try to catch any others we've missed
                                // Two nested tries with empty catches surround each plain
                                // description part, so any failure drops only that part and the
                                // loop continues with the next one.
                                try
                                {
                                    Parameter _valueParam;

                                    try
                                    {
                                        string part = cDesc[i].ToString();
                                        var roomValue = "";
                                        // Room keys are handled as in the name template, comparing
                                        // the part exactly, letter case included, with each
                                        // registered key.
                                        if (!string.IsNullOrEmpty(part) && (RoomSupport.roomAvailableKeys.Any(x => x.Key == part)))
                                        {
                                            if (part == RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.roomNumber).Key)
                                            {
                                                Autodesk.Revit.DB.Element elem = node.Element;
                                                var tmpRoom = RoomSupport.GetUnifiedRoomForElement(ref elem, _doc);
                                                // The room number is used only when it is not empty;
                                                // otherwise the part is next tried as a parameter
                                                // name.
                                                if (tmpRoom != null && !string.IsNullOrEmpty(tmpRoom.Number))
                                                    roomValue = tmpRoom.Number;
                                            }
                                            else if (part == RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.explicitRoomName).Key)
                                            {
                                                Autodesk.Revit.DB.Element elem = node.Element;
                                                var tmpRoom = RoomSupport.GetUnifiedRoomForElement(ref elem, _doc);
                                                if (tmpRoom != null && !string.IsNullOrEmpty(tmpRoom.Name))
                                                    roomValue = RoomSupport.revealNewlinesFriendly(RoomSupport.stripNumberFromName(tmpRoom));
                                            }
                                            else if (part == RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.toRoomName).Key)
                                            {
                                                Autodesk.Revit.DB.Element elem = node.Element;
                                                // The to-side room for this key comes from
                                                // GetAssociatedToRoomForElement.
                                                var tmpRoom = RoomSupport.GetAssociatedToRoomForElement(ref elem, _doc);
                                                if (tmpRoom != null && !string.IsNullOrEmpty(tmpRoom.Name))
                                                    roomValue = RoomSupport.revealNewlinesFriendly(RoomSupport.stripNumberFromName(tmpRoom));
                                            }
                                            else if (part == RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.fromRoomName).Key)
                                            {
                                                Autodesk.Revit.DB.Element elem = node.Element;
                                                // The from-side room for this key comes from
                                                // GetAssociatedFromRoomForElement.
                                                var tmpRoom = RoomSupport.GetAssociatedFromRoomForElement(ref elem, _doc);
                                                if (tmpRoom != null && !string.IsNullOrEmpty(tmpRoom.Name))
                                                    roomValue = RoomSupport.revealNewlinesFriendly(RoomSupport.stripNumberFromName(tmpRoom));
                                            }
                                            else if (part == RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.anyRoomName).Key)
                                            {
                                                Autodesk.Revit.DB.Element elem = node.Element;
                                                var tmpRoom = RoomSupport.GetUnifiedRoomForElement(ref elem, _doc);
                                                if (tmpRoom != null && !string.IsNullOrEmpty(tmpRoom.Name))
                                                    roomValue = RoomSupport.revealNewlinesFriendly(RoomSupport.stripNumberFromName(tmpRoom));
                                            }
                                            else if (part == RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.roomVolume).Key)
                                            {
                                                Autodesk.Revit.DB.Element elem = node.Element;
                                                var tmpRoom = RoomSupport.GetUnifiedRoomForElement(ref elem, _doc);
                                                // Volume is in internal units and is rounded to
                                                // GlobalRoundingValue places; with a setting of 0, a
                                                // volume of 812.6 appends 813.
                                                if (tmpRoom != null && !string.IsNullOrEmpty(tmpRoom.Name))
                                                    roomValue = Math.Round(tmpRoom.Volume, Properties.Settings.Default.GlobalRoundingValue).ToString();
                                            }
                                            else if (part == RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.roomPerimeter).Key)
                                            {
                                                Autodesk.Revit.DB.Element elem = node.Element;
                                                var tmpRoom = RoomSupport.GetUnifiedRoomForElement(ref elem, _doc);
                                                // Perimeter is rounded the same way; with one place,
                                                // 45.26 appends 45.3.
                                                if (tmpRoom != null && !string.IsNullOrEmpty(tmpRoom.Name))
                                                    roomValue = Math.Round(tmpRoom.Perimeter, Properties.Settings.Default.GlobalRoundingValue).ToString();
                                            }
                                            else if (part == RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.roomArea).Key)
                                            {
                                                Autodesk.Revit.DB.Element elem = node.Element;
                                                var tmpRoom = RoomSupport.GetUnifiedRoomForElement(ref elem, _doc);
                                                if (tmpRoom != null && !string.IsNullOrEmpty(tmpRoom.Name))
                                                    roomValue = Math.Round(tmpRoom.Area, Properties.Settings.Default.GlobalRoundingValue).ToString();
                                            }
                                            else if (part == RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.roomUniqueId).Key)
                                            {
                                                Autodesk.Revit.DB.Element elem = node.Element;
                                                var tmpRoom = RoomSupport.GetUnifiedRoomForElement(ref elem, _doc);
                                                // The room's UniqueId string is appended.
                                                if (tmpRoom != null && !string.IsNullOrEmpty(tmpRoom.Name))
                                                    roomValue = tmpRoom.UniqueId;
                                            }
                                            else if (part == RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.roomAbbreviation).Key)
                                            {
                                                Autodesk.Revit.DB.Element elem = node.Element;
                                                var tmpRoom = RoomSupport.GetUnifiedRoomForElement(ref elem, _doc);
                                                if (tmpRoom != null && !string.IsNullOrEmpty(tmpRoom.Name))
                                                    roomValue = RoomSupport.GetRoomAbbreviation(tmpRoom);
                                            }
                                            // An empty room result appends nothing and is then
                                            // tried again as a parameter below.
                                            product.Desc += roomValue;
                                        }

                                        // roomAbbreviation again holds the fallback text for a
                                        // parameter that cannot be found. For descriptions, the
                                        // pipeline fallback reads PipelineAlias_DescriptionAlias.
                                        if (string.IsNullOrWhiteSpace(roomValue))
                                        {
                                            // try to find the element's parameter by keymap name
                                            string roomAbbreviation = "";

                                            try
                                            {
                                                // The instance lookup uses the untrimmed part; the
                                                // type lookup below uses the same text through
                                                // cDesc[i].
                                                _valueParam = node.Element.ParametersMap[part];
                                            }
                                            catch
                                            {
                                                // Try for Element Type
                                                ElementId idType = node.Element.GetTypeId();
                                                ElementType eType = _doc.GetElement(idType) as ElementType;

                                                try
                                                {
                                                    _valueParam = eType.ParametersMap[cDesc[i].ToString()];
                                                }
                                                catch
                                                {
                                                    Parameter tmpParam = null;
                                                    // The alias key uses the untrimmed part.
                                                    Tuple<string, string> t = new Tuple<string, string>(categoryName, part);
                                                    if (ParameterAliases.ContainsKey(t))
                                                    {
                                                        string alias = ParameterAliases[t];
                                                        try
                                                        {
                                                            tmpParam = node.Element.ParametersMap[Strings.Trim(alias)];      
                                                        }
                                                        catch
                                                        {
                                                            try
                                                            {
                                                                tmpParam = eType.ParametersMap[Strings.Trim(alias)];
                                                            }
                                                            catch
                                                            {
                                                                tmpParam = null;
                                                            }
                                                        }
                                                    }

                                                    _valueParam = tmpParam;

                                                    // As in the name template, these fallbacks run once
                                                    // the type lookup has thrown, even when an alias
                                                    // parameter is then found; in that case the alias
                                                    // parameter's value is used below.
                                                    if (part.ToLower() == "pipeline")
                                                    {
                                                        foreach (System.Data.DataRow dRow in PipelineAliasManager.GetPipelineAliasesByComponentName(categoryName).Rows)
                                                        {
                                                            var pipelineEType = Convert.ToString(dRow["PipelineAlias_Type"]);
                                                            if (pipelineEType == eType.Name)
                                                            {
                                                                // Takes the description alias from the first row
                                                                // whose type text equals the element type's Name.
                                                                roomAbbreviation = Convert.ToString(dRow["PipelineAlias_DescriptionAlias"]);
                                                                break;
                                                            }
                                                        }
                                                        if (string.IsNullOrWhiteSpace(roomAbbreviation))
                                                        {
                                                            roomAbbreviation = "Pipeline_Not_Defined";
                                                        }
                                                    }
                                                    else if (part.ToLower() == "room abbreviation")
                                                    {
                                                        if (string.IsNullOrWhiteSpace(roomAbbreviation))
                                                        {
                                                            try
                                                            {
                                                                Autodesk.Revit.DB.Architecture.Room matchedR = node.Element as Autodesk.Revit.DB.Architecture.Room;
                                                                if (matchedR == null)
                                                                {
                                                                    // Table route only: the element itself if it is a
                                                                    // Room, then its associated room, then its unified
                                                                    // room, with node.Element passed by ref.
                                                                    matchedR = RoomSupport.GetAssociatedRoomForElement(ref node.Element, _doc);
                                                                    if (matchedR == null)
                                                                    {
                                                                        matchedR = RoomSupport.GetUnifiedRoomForElement(ref node.Element, _doc);
                                                                    }
                                                                }
                                                                var roomName = RoomSupport.stripNumberFromName(matchedR);
                                                                foreach (System.Data.DataRow dRow in RoomAbbreviationsManager.GetAll().Rows)
                                                                {
                                                                    var abrName = Convert.ToString(dRow["RoomAbbreviations_Name"]);
                                                                    if (abrName.ToLower() == roomName.ToLower())
                                                                    {
                                                                        roomAbbreviation = Convert.ToString(dRow["RoomAbbreviations_Abbreviation"]);
                                                                        break;
                                                                    }
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // A failure anywhere in the room lookup clears the
                                                                // text, so the marker is used.
                                                                roomAbbreviation = "";
                                                            }
                                                        }
                                                        if (string.IsNullOrWhiteSpace(roomAbbreviation))
                                                        {
                                                            roomAbbreviation = "Room_Abbreviation_Not_Defined";
                                                        }
                                                    }
                                                }
                                            }
                                            if (_valueParam != null)
                                            {
                                                // A found parameter's value is appended. A blank
                                                // pipeline value is filled from the description
                                                // alias column, and a blank room abbreviation from
                                                // the RoomAbbreviations dictionary keyed by the
                                                // element's Name parameter.
                                                var valInfo = ParameterCollector.GetParameterInformation(_valueParam, _doc, categoryName, product.ProductCondition).Item1;
                                                if (part.ToLower() == "pipeline" && string.IsNullOrWhiteSpace(valInfo))
                                                {
                                                    ElementId idType = node.Element.GetTypeId();
                                                    ElementType eType = _doc.GetElement(idType) as ElementType;
                                                    foreach (System.Data.DataRow dRow in PipelineAliasManager.GetPipelineAliasesByComponentName(categoryName).Rows)
                                                    {
                                                        var pipelineEType = Convert.ToString(dRow["PipelineAlias_Type"]);
                                                        if (pipelineEType == eType.Name)
                                                        {
                                                            valInfo = Convert.ToString(dRow["PipelineAlias_DescriptionAlias"]);
                                                            break;
                                                        }
                                                    }
                                                    if (string.IsNullOrWhiteSpace(valInfo))
                                                    {
                                                        valInfo = "Pipeline_Not_Defined";
                                                    }
                                                }
                                                else if (part.ToLower() == "room abbreviation" && string.IsNullOrWhiteSpace(valInfo))
                                                {
                                                    string roomName = ParameterCollector.GetParameterInformation(node.Element.ParametersMap["Name"], _doc, categoryName, product.ProductCondition).Item1;
                                                    if (RoomAbbreviations.ContainsKey(roomName))
                                                    {
                                                        valInfo = RoomAbbreviations[roomName];
                                                    }
                                                    if (string.IsNullOrWhiteSpace(valInfo))
                                                    {
                                                        valInfo = "Room_Abbreviation_Not_Defined";
                                                    }
                                                }
                                                product.Desc += valInfo;
                                            }
                                            else
                                            {
                                                // No parameter was found: the fallback text is
                                                // appended, or nothing for an ordinary missing name.
                                                product.Desc += roomAbbreviation;
                                            }
                                        }
                                    }
                                    catch { }
                                }
                                catch { }
                            }
                        }
                    }
                    else
                    {
                        // Without a KeyMap template, DescSrc picks the source parameter:
                        // Description for TypeParameter and Type Comments for TypeComment. Any
                        // other value leaves product.Desc as GetElementValue returned it.
                        var elemTypeID = node.Element.GetTypeId();
                        var elemInteger = elemTypeID.IntegerValue;
                        // A positive type id means the element has a type, and that type's
                        // parameters are scanned by definition name. An id of exactly 0 matches
                        // neither branch and leaves the description unchanged.
                        if (elemInteger > 0)
                        {
                            var elemType = _doc.GetElement(elemTypeID) as ElementType;
                            // The loop stops at the first parameter whose name fits DescSrc.
                            // Because the DescSrc test is inside the loop, other DescSrc values
                            // make it run through every parameter without effect.
                            foreach (Parameter p in elemType.Parameters)
                            {
                                if (p.Definition.Name == "Description" &&
                                    node.condition.DescSrc == (int)ConditionalDescriptionParameters.TypeParameter)
                                {
                                    // An empty category text is passed here, while the KeyMap path
                                    // and the material branch pass categoryName. Item1 becomes the
                                    // description and Item2 the Source.
                                    var productDescName = ParameterCollector.GetParameterInformation(p, _doc, "", product.ProductCondition);
                                    product.Desc = productDescName.Item1;
                                    product.Source = productDescName.Item2;
                                    break;
                                }
                                if (p.Definition.Name == "Type Comments" &&
                                    node.condition.DescSrc == (int)ConditionalDescriptionParameters.TypeComment)
                                {
                                    // Type Comments is read the same way, with Item2 stored as the
                                    // Source.
                                    var productCommName = ParameterCollector.GetParameterInformation(p, _doc, "", product.ProductCondition);
                                    product.Desc = productCommName.Item1;
                                    product.Source = productCommName.Item2;
                                    break;
                                }
                            }
                        }
                        else if (elemTypeID != null && elemInteger < 0) //No type
                        {
                            // A negative id, as InvalidElementId has, means the element has no
                            // type. Then the element's own Name parameter stands in for the type
                            // Description, and only for TypeParameter; TypeComment leaves such
                            // elements' descriptions unchanged.
                            if (!(node == null) && !(node.Element == null))
                            {
                                foreach (Parameter p in node.Element.Parameters)
                                {
                                    // The first parameter named Name on the element supplies both
                                    // the description text and the Source.
                                    if (p.Definition.Name == "Name" && node.condition.DescSrc == (int)ConditionalDescriptionParameters.TypeParameter)
                                    {
                                        var productDescName = ParameterCollector.GetParameterInformation(p, _doc, "", product.ProductCondition);
                                        product.Desc = productDescName.Item1;
                                        product.Source = productDescName.Item2;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // {RG} in the description becomes the range's description text, or is removed
                    // when none was set. This runs for every DescSrc, including descriptions read
                    // from type parameters.
                    if (product.Desc.Contains("{RG}"))
                    {
                        product.Desc = product.Desc.Replace("{RG}", cndDescReplace);
                    }
                    // Category is the element's own category name, read at the start of the loop,
                    // not categoryName.
                    product.Category = catName;

                    // Only products whose quantity myCDec does not turn into zero are kept. The
                    // test comes before ParameterName, ParameterValue and Phase are assigned
                    // below, so those never affect which products are kept.
                    if (Formatting.myCDec(product.Quantity) != 0)
                    {
                        _products.Add(product);
                    }

                    // A condition with a ParameterName also gets a ParameterValue, built from its
                    // ParameterValue template. The template is split at " & " like the others but
                    // recognises only three kinds of part.
                    if (!string.IsNullOrEmpty(node.condition.ParameterName))
                    {
                        product.ParameterName = node.condition.ParameterName;
                        product.ParameterValue = "";

                        string[] cParamVal = Regex.Split(node.condition.ParameterValue, " & ");
                        for (var i = 0; i < cParamVal.Length; i++)
                        {
                            // The name keyword appends the element's Name for every category here,
                            // rooms included.
                            if (cParamVal[i].ToLower() == "name")
                            {
                                product.ParameterValue += node.Element.Name;
                            }
                            else if (cParamVal[i].StartsWith("\""))
                            {
                                // A quoted literal loses its first and last characters.
                                product.ParameterValue += cParamVal[i].Substring(1, cParamVal[i].Length - 2);
                            }
                            else
                            {
                                // Any other part is a parameter name, looked up on the element and
                                // then on its type, with no alias step. If both fail, this try
                                // drops the part.
                                try
                                {
                                    Parameter tP;

                                    try
                                    {
                                        tP = node.Element.ParametersMap[cParamVal[i].ToString()];
                                    }
                                    catch
                                    {
                                        // Try for Element Type
                                        ElementId idType = node.Element.GetTypeId();
                                        ElementType eType = _doc.GetElement(idType) as ElementType;
                                        // A failed type lookup is not caught here; it falls to the
                                        // outer catch, which skips the part.
                                        tP = eType.ParametersMap[cParamVal[i].ToString()];
                                    }
                                    // The parameter's value text is appended to whatever the
                                    // earlier parts produced.
                                    product.ParameterValue += ParameterCollector.GetParameterInformation(tP, _doc, categoryName, product.ProductCondition).Item1;
                                    // After each parameter part, the whole accumulated text is
                                    // compared with the Name column of App.thisApp.dtLevelAlias
                                    // and replaced by the first matching Alias. With Level reading
                                    // Level 1 and a row mapping Level 1 to L1, the template Level
                                    // gives L1. "Floor " & Level gives Floor Level 1, which only a
                                    // row with that full text would match.
                                    foreach (System.Data.DataRow dRow in App.thisApp.dtLevelAlias.Rows)
                                    {
                                        var paramValue = Convert.ToString(dRow["Name"]);
                                        if (paramValue == product.ParameterValue)
                                        {
                                            product.ParameterValue = Convert.ToString(dRow["Alias"]);
                                            break;
                                        }
                                    }
                                }
                                catch
                                { }
                            }
                        }
                    }

                    // With UseLevelAsPhase on, the phase copies ParameterValue. A condition
                    // without a ParameterName therefore passes on whatever ParameterValue already
                    // held.
                    if (Properties.Settings.Default.UseLevelAsPhase)
                    {
                        product.Phase = product.ParameterValue;
                    }
                }
                else if (procHasAssociatedRangeGroup)//this is a material process
                {
                    // Reached for a node that carries a material and passed the range test. The
                    // product is valued through GetMaterialValue, and its description is built
                    // before its name.
                    var product = new Product();
                    try
                    {
                        // Option name and group follow the same rules as in the element branch:
                        // with "Revit" support the Design Option is read, a failed read gives Main
                        // Model, and the group is the text before the first colon.
                        if (Properties.Settings.Default.OptionsSupport == "Revit")
                            product.OptionName = node.Element.ParametersMap["Design Option"].AsString();
                    }
                    catch { product.OptionName = "Main Model"; }
                    try
                    {
                        var designOptionStr = node.Element.ParametersMap["Design Option"].AsString();
                        var designOptionSplit = Regex.Split(designOptionStr, ":");
                        product.OptionGroup = designOptionSplit[0].Trim();
                    }
                    catch { product.OptionGroup = ""; }
                    // The id again holds the host element's ElementId text, so products for
                    // different materials of the same element share it.
                    product.UniqueId = node.Element.Id.ToString();
                    product.ProductCondition = node.condition;
                    // GetMaterialValue receives both the element and node.material. Its returned
                    // product replaces the local one, so later steps use whatever it returns.
                    product = ParameterCollector.Deliverable.GetMaterialValue(product, node.condition.Quantity,
                        node.condition.Unit, ref _doc, node.Element, node.material, categoryName);

                    // DescSrc selects one of three cases. A value that matches none of them leaves
                    // the description as GetMaterialValue returned it.
                    switch (node.condition.DescSrc)
                    {
                        case (int)ConditionalDescriptionParameters.KeyMap:
                            {
                                product.Desc = "";

                                string[] cDesc = Regex.Split(cndDesc, " & ");
                                for (var i = 0; i < cDesc.Length; i++)
                                {
                                    // The name keyword appends the host element's Name here for
                                    // every category, with no room exclusion. The name template
                                    // further down uses the material's Name instead.
                                    if (cDesc[i].ToLower() == "name")
                                    {
                                        product.Desc += node.Element.Name;
                                    }
                                    else if (cDesc[i].StartsWith("\""))
                                    {
                                        // A quoted literal loses its first and last characters.
                                        product.Desc += cDesc[i].Substring(1, cDesc[i].Length - 2);
                                    }
                                    else if (cDesc[i].StartsWith("{"))
                                    {
                                        product.Desc += cDesc[i];
                                    }
                                    else if (cDesc[i].StartsWith("("))
                                    {
                                        // Operands of arithmetic parts are resolved on the host
                                        // element and its type, not on the material. The
                                        // expression is evaluated and rounded to three places as
                                        // in the element branch.
                                        string tStr = cDesc[i].ToString();

                                        string[] pList = tStr.Split(new char[] { '+', '-', '*', '/', '(', ')' });
                                        IEnumerable<string> pListUnique = pList.Where(param => Strings.Trim(param) != "").OrderBy(param => param).Distinct();
                                        foreach (string pName in pListUnique)
                                        {
                                            Parameter tP;

                                            try
                                            {
                                                tP = node.Element.ParametersMap[Strings.Trim(pName)];
                                            }
                                            catch
                                            {
                                                // Try for Element Type
                                                ElementId idType = node.Element.GetTypeId();
                                                ElementType eType = _doc.GetElement(idType) as ElementType;

                                                try
                                                {
                                                    tP = eType.ParametersMap[Strings.Trim(pName)];
                                                }
                                                catch
                                                {
                                                    Parameter tmpParam = null;
                                                    // The alias key uses the untrimmed operand.
                                                    Tuple<string, string> t = new Tuple<string, string>(categoryName, pName);
                                                    if (ParameterAliases.ContainsKey(t))
                                                    {
                                                        string alias = ParameterAliases[t];
                                                        try
                                                        {
                                                            tmpParam = node.Element.ParametersMap[Strings.Trim(alias)];      
                                                        }
                                                        catch
                                                        {
                                                            try
                                                            {
                                                                tmpParam = eType.ParametersMap[Strings.Trim(alias)];
                                                            }
                                                            catch
                                                            {
                                                                tmpParam = null;
                                                            }
                                                        }
                                                    }

                                                    tP = tmpParam;
                                                }
                                            }
                                            if (tP != null)
                                            {
                                                string paramVal = ParameterCollector.GetParameterInformation(tP, _doc, categoryName, product.ProductCondition).Item1;
                                                tStr = tStr.Replace(Strings.Trim(pName), paramVal);
                                            }
                                        }

                                        try
                                        {
                                            // NCalc evaluation with three-place rounding; if it
                                            // fails, the substituted text is appended below.
                                            Expression e = new Expression(tStr);                                                                            
                                            string textToRender = Formatting.myCStr(Math.Round(Formatting.myCDec(Convert.ToDouble(e.Evaluate())), 3));
                                            product.Desc += textToRender;
                                        }
                                        catch
                                        {
                                            product.Desc += tStr;
                                        }
                                    }
                                    else if (cDesc[i].StartsWith("roundup("))
                                    {
                                        // roundup( is removed by position and the last character
                                        // is cut, as in the element branch.
                                        string tStr = cDesc[i].ToString();
                                        tStr = tStr.Remove(0,8);
                                        tStr = tStr.Remove(tStr.Length - 1, 1);
                                        string[] pList = tStr.Split(new char[] { '+', '-', '*', '/', '(', ')' });
                                        IEnumerable<string> pListUnique = pList.Where(param => Strings.Trim(param) != "").OrderBy(param => param).Distinct();

                                        foreach (string pName in pListUnique)
                                        {
                                            Parameter tP;

                                            try
                                            {
                                                tP = node.Element.ParametersMap[Strings.Trim(pName)];
                                            }
                                            catch
                                            {
                                                // Try for Element Type
                                                ElementId idType = node.Element.GetTypeId();
                                                ElementType eType = _doc.GetElement(idType) as ElementType;

                                                try
                                                {
                                                    tP = eType.ParametersMap[Strings.Trim(pName)];
                                                }
                                                catch
                                                {
                                                    Parameter tmpParam = null;
                                                    Tuple<string, string> t = new Tuple<string, string>(categoryName, pName);
                                                    if (ParameterAliases.ContainsKey(t))
                                                    {
                                                        string alias = ParameterAliases[t];
                                                        try
                                                        {
                                                            tmpParam = node.Element.ParametersMap[Strings.Trim(alias)];
                                                        }
                                                        catch
                                                        {
                                                            try
                                                            {
                                                                tmpParam = eType.ParametersMap[Strings.Trim(alias)];
                                                            }
                                                            catch
                                                            {
                                                                tmpParam = null;
                                                            }
                                                        }
                                                    }

                                                    tP = tmpParam;
                                                }
                                            }
                                            if (tP != null)
                                            {
                                                string paramVal = ParameterCollector.GetParameterInformation(tP, _doc, categoryName, product.ProductCondition).Item1;
                                                tStr = tStr.Replace(Strings.Trim(pName), paramVal);
                                            }
                                        }

                                        try
                                        {
                                            Expression e = new Expression(tStr);
                                            var evaluated = e.Evaluate();
                                            // The result is rounded up: 2.0001 appends 3, and 2
                                            // stays 2.
                                            product.Desc += Math.Ceiling(Decimal.Parse(evaluated.ToString())).ToString();
                                        }
                                        catch
                                        {
                                            product.Desc += tStr;
                                        }
                                    }
                                    else if (cDesc[i].StartsWith("if("))
                                    {
                                        // Conditional parts test a parameter of the host element,
                                        // not the material, using the
                                        // if(parameter=condition;value) layout.
                                        string tStr = cDesc[i].ToString();
                                        tStr = tStr.Remove(0, 3);
                                        tStr = tStr.Remove(tStr.Length - 1, 1);
                                        string[] aspl = tStr.Split(new char[] { '=' });
                                        string parameter = Strings.Trim(aspl[0]);
                                        string[] condVal = aspl[1].Split(new char[] { ';' });
                                        string condition = Strings.Trim(condVal[0]);
                                        string value = Strings.Trim(condVal[1]);

                                        Parameter tP;

                                        try
                                        {
                                            tP = node.Element.ParametersMap[Strings.Trim(parameter)];
                                        }
                                        catch
                                        {
                                            // Try for Element Type
                                            ElementId idType = node.Element.GetTypeId();
                                            ElementType eType = _doc.GetElement(idType) as ElementType;

                                            try
                                            {
                                                tP = eType.ParametersMap[Strings.Trim(parameter)];
                                            }
                                            catch
                                            {
                                                Parameter tmpParam = null;
                                                // The tested parameter's alias key uses the trimmed
                                                // name.
                                                Tuple<string, string> t = new Tuple<string, string>(categoryName, parameter);
                                                if (ParameterAliases.ContainsKey(t))
                                                {
                                                    string alias = ParameterAliases[t];
                                                    try
                                                    {
                                                        tmpParam = node.Element.ParametersMap[Strings.Trim(alias)];
                                                    }
                                                    catch
                                                    {
                                                        try
                                                        {
                                                            tmpParam = eType.ParametersMap[Strings.Trim(alias)];
                                                        }
                                                        catch
                                                        {
                                                            tmpParam = null;
                                                        }
                                                    }
                                                }

                                                tP = tmpParam;
                                            }
                                        }
                                        if (tP != null)
                                        {
                                            string paramVal = ParameterCollector.GetParameterInformation(tP, _doc, categoryName, product.ProductCondition).Item1;
                                            // The whole value text is compared, ignoring letter
                                            // case.
                                            if (condition.ToLower() == paramVal.ToString().ToLower())
                                            {
                                                Parameter _valueParam;

                                                try
                                                {
                                                    _valueParam = node.Element.ParametersMap[Strings.Trim(value)];
                                                }
                                                catch
                                                {
                                                    // Try for Element Type
                                                    ElementId idType = node.Element.GetTypeId();
                                                    ElementType eType = _doc.GetElement(idType) as ElementType;

                                                    try
                                                    {
                                                        _valueParam = eType.ParametersMap[Strings.Trim(value)];
                                                    }
                                                    catch
                                                    {
                                                        _valueParam = null;
                                                        if (value.ToLower() == "pipeline")
                                                        {
                                                            foreach (System.Data.DataRow dRow in PipelineAliasManager.GetPipelineAliasesByComponentName(categoryName).Rows)
                                                            {
                                                                var pipelineEType = Convert.ToString(dRow["PipelineAlias_Type"]);
                                                                if (pipelineEType == eType.Name)
                                                                {
                                                                    // Takes PipelineAlias_DescriptionAlias from the
                                                                    // first row whose type text equals the element
                                                                    // type's Name. With no matching row, value keeps the
                                                                    // typed word.
                                                                    value = Convert.ToString(dRow["PipelineAlias_DescriptionAlias"]);
                                                                    break;
                                                                }
                                                            }
                                                            if (string.IsNullOrWhiteSpace(value))
                                                            {
                                                                value = "Pipeline_Not_Defined";
                                                            }
                                                        }
                                                        else if (value.ToLower() == "room abbreviation")
                                                        {
                                                            // The unified-room abbreviation is tried only when
                                                            // the registered roomAbbreviation key is the
                                                            // lowercase text; the table route follows only if
                                                            // the result is blank.
                                                            if (value.ToLower() == RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.roomAbbreviation).Key)
                                                            {
                                                                Autodesk.Revit.DB.Element elem = node.Element;
                                                                var tmpRoom = RoomSupport.GetUnifiedRoomForElement(ref elem, _doc);
                                                                if (tmpRoom != null && !string.IsNullOrEmpty(tmpRoom.Name))
                                                                    value = RoomSupport.GetRoomAbbreviation(tmpRoom);
                                                            }
                                                            if (string.IsNullOrWhiteSpace(value))
                                                            {
                                                                Autodesk.Revit.DB.Architecture.Room matchedR = node.Element as Autodesk.Revit.DB.Architecture.Room;
                                                                if (matchedR == null)
                                                                {
                                                                    matchedR = RoomSupport.GetAssociatedRoomForElement(ref node.Element, _doc);
                                                                    if (matchedR == null)
                                                                    {
                                                                        matchedR = RoomSupport.GetUnifiedRoomForElement(ref node.Element, _doc);
                                                                    }
                                                                }
                                                                var roomName = RoomSupport.stripNumberFromName(matchedR);
                                                                foreach (System.Data.DataRow dRow in RoomAbbreviationsManager.GetAll().Rows)
                                                                {
                                                                    var abrName = Convert.ToString(dRow["RoomAbbreviations_Name"]);
                                                                    if (abrName.ToLower() == roomName.ToLower())
                                                                    {
                                                                        value = Convert.ToString(dRow["RoomAbbreviations_Abbreviation"]);
                                                                        break;
                                                                    }
                                                                }
                                                            }
                                                            if (string.IsNullOrWhiteSpace(value))
                                                            {
                                                                value = "Room_Abbreviation_Not_Defined";
                                                            }
                                                        }
                                                    }
                                                }
                                                // A found value parameter's text is appended, and a
                                                // blank pipeline or room abbreviation value is
                                                // filled in first.
                                                if (_valueParam != null)
                                                {
                                                    string finalValue = ParameterCollector.GetParameterInformation(_valueParam, _doc, categoryName, product.ProductCondition).Item1;
                                                    if (value.ToLower() == "pipeline" && string.IsNullOrWhiteSpace(finalValue))
                                                    {
                                                        ElementId idType = node.Element.GetTypeId();
                                                        ElementType eType = _doc.GetElement(idType) as ElementType;
                                                        foreach (System.Data.DataRow dRow in PipelineAliasManager.GetPipelineAliasesByComponentName(categoryName).Rows)
                                                        {
                                                            var pipelineEType = Convert.ToString(dRow["PipelineAlias_Type"]);
                                                            if (pipelineEType == eType.Name)
                                                            {
                                                                finalValue = Convert.ToString(dRow["PipelineAlias_DescriptionAlias"]);
                                                                break;
                                                            }
                                                        }
                                                        if (string.IsNullOrWhiteSpace(finalValue))
                                                        {
                                                            finalValue = "Pipeline_Not_Defined";
                                                        }
                                                    }
                                                    else if (value.ToLower() == "room abbreviation" && string.IsNullOrWhiteSpace(finalValue))
                                                    {
                                                        string roomName = ParameterCollector.GetParameterInformation(node.Element.ParametersMap["Name"], _doc, categoryName, product.ProductCondition).Item1;
                                                        if (RoomAbbreviations.ContainsKey(roomName))
                                                        {
                                                            finalValue = RoomAbbreviations[roomName];
                                                        }
                                                        if (string.IsNullOrWhiteSpace(finalValue))
                                                        {
                                                            finalValue = "Room_Abbreviation_Not_Defined";
                                                        }
                                                    }
                                                    product.Desc += finalValue;
                                                }
                                                else
                                                {
                                                    // Otherwise the alias, abbreviation, marker or typed
                                                    // text is appended.
                                                    product.Desc += value;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    { // Not a key map command (i.e no parentheses, or special values) so it must be a parameter. But let's try to catch any others we've missed
                                        // Plain description parts here skip the room-key test used
                                        // in the element branch and are looked up as parameters
                                        // straight away. roomAbbreviation holds the fallback text
                                        // for when no parameter is found.
                                        Parameter _valueParam;
                                        string roomAbbreviation = "";
                                        try
                                        {
                                            try
                                            {
                                                // Lookup uses the raw part text on the element, then
                                                // on the type, then an alias keyed by the untrimmed
                                                // part.
                                                _valueParam = node.Element.ParametersMap[cDesc[i].ToString()];
                                            }
                                            catch
                                            {
                                                // Try for Element Type
                                                ElementId idType = node.Element.GetTypeId();
                                                ElementType eType = _doc.GetElement(idType) as ElementType;

                                                try
                                                {
                                                    _valueParam = eType.ParametersMap[cDesc[i].ToString()];
                                                }
                                                catch
                                                {
                                                    Parameter tmpParam = null;
                                                    Tuple<string, string> t = new Tuple<string, string>(categoryName, cDesc[i].ToString());
                                                    if (ParameterAliases.ContainsKey(t))
                                                    {
                                                        string alias = ParameterAliases[t];
                                                        try
                                                        {
                                                            tmpParam = node.Element.ParametersMap[Strings.Trim(alias)];
                                                        }
                                                        catch
                                                        {
                                                            try
                                                            {
                                                                tmpParam = eType.ParametersMap[Strings.Trim(alias)];
                                                            }
                                                            catch
                                                            {
                                                                tmpParam = null;
                                                            }
                                                        }
                                                    }

                                                    _valueParam = tmpParam;

                                                    // The pipeline fallback reads the description alias
                                                    // column, and an empty result becomes the marker.
                                                    if (cDesc[i].ToString().ToLower() == "pipeline")
                                                    {
                                                        foreach (System.Data.DataRow dRow in PipelineAliasManager.GetPipelineAliasesByComponentName(categoryName).Rows)
                                                        {
                                                            var pipelineEType = Convert.ToString(dRow["PipelineAlias_Type"]);
                                                            if (pipelineEType == eType.Name)
                                                            {
                                                                roomAbbreviation = Convert.ToString(dRow["PipelineAlias_DescriptionAlias"]);
                                                                break;
                                                            }
                                                        }
                                                        if (string.IsNullOrWhiteSpace(roomAbbreviation))
                                                        {
                                                            roomAbbreviation = "Pipeline_Not_Defined";
                                                        }
                                                    }
                                                    else if (cDesc[i].ToString().ToLower() == "room abbreviation")
                                                    {
                                                        // Here the unified-room abbreviation is tried first,
                                                        // when the registered key equals the lowercase part.
                                                        // If that gives nothing, the Room cast, associated
                                                        // room and unified room are tried against the
                                                        // abbreviation table, and a failure there clears the
                                                        // text.
                                                        if (cDesc[i].ToString().ToLower() == RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.roomAbbreviation).Key)
                                                        {
                                                            Autodesk.Revit.DB.Element elem = node.Element;
                                                            var tmpRoom = RoomSupport.GetUnifiedRoomForElement(ref elem, _doc);
                                                            if (tmpRoom != null && !string.IsNullOrEmpty(tmpRoom.Name))
                                                                roomAbbreviation = RoomSupport.GetRoomAbbreviation(tmpRoom);
                                                        }
                                                        if (string.IsNullOrWhiteSpace(roomAbbreviation))
                                                        {
                                                            try
                                                            {
                                                                Autodesk.Revit.DB.Architecture.Room matchedR = node.Element as Autodesk.Revit.DB.Architecture.Room;
                                                                if (matchedR == null)
                                                                {
                                                                    matchedR = RoomSupport.GetAssociatedRoomForElement(ref node.Element, _doc);
                                                                    if (matchedR == null)
                                                                    {
                                                                        matchedR = RoomSupport.GetUnifiedRoomForElement(ref node.Element, _doc);
                                                                    }
                                                                }
                                                                var roomName = RoomSupport.stripNumberFromName(matchedR);
                                                                foreach (System.Data.DataRow dRow in RoomAbbreviationsManager.GetAll().Rows)
                                                                {
                                                                    var abrName = Convert.ToString(dRow["RoomAbbreviations_Name"]);
                                                                    if (abrName.ToLower() == roomName.ToLower())
                                                                    {
                                                                        roomAbbreviation = Convert.ToString(dRow["RoomAbbreviations_Abbreviation"]);
                                                                        break;
                                                                    }
                                                                }
                                                            }
                                                            catch (Exception)
                                                            {
                                                                roomAbbreviation = "";
                                                            }
                                                        }
                                                        if (string.IsNullOrWhiteSpace(roomAbbreviation))
                                                        {
                                                            // A blank result becomes the marker text.
                                                            roomAbbreviation = "Room_Abbreviation_Not_Defined";
                                                        }
                                                    }
                                                }
                                            }
                                            if (_valueParam != null)
                                            {
                                                // A found parameter is used first. A blank pipeline
                                                // value is filled by type name, and a blank room
                                                // abbreviation from the RoomAbbreviations dictionary
                                                // keyed by the element's Name parameter.
                                                var valInfo = ParameterCollector.GetParameterInformation(_valueParam, _doc, categoryName, product.ProductCondition).Item1;
                                                if (cDesc[i].ToString().ToLower() == "pipeline" && string.IsNullOrWhiteSpace(valInfo))
                                                {
                                                    ElementId idType = node.Element.GetTypeId();
                                                    ElementType eType = _doc.GetElement(idType) as ElementType;
                                                    foreach (System.Data.DataRow dRow in PipelineAliasManager.GetPipelineAliasesByComponentName(categoryName).Rows)
                                                    {
                                                        var pipelineEType = Convert.ToString(dRow["PipelineAlias_Type"]);
                                                        if (pipelineEType == eType.Name)
                                                        {
                                                            valInfo = Convert.ToString(dRow["PipelineAlias_DescriptionAlias"]);
                                                            break;
                                                        }
                                                    }
                                                    if (string.IsNullOrWhiteSpace(valInfo))
                                                    {
                                                        valInfo = "Pipeline_Not_Defined";
                                                    }
                                                }
                                                else if (cDesc[i].ToString().ToLower() == "room abbreviation" && string.IsNullOrWhiteSpace(valInfo))
                                                {
                                                    string roomName = ParameterCollector.GetParameterInformation(node.Element.ParametersMap["Name"], _doc, categoryName, product.ProductCondition).Item1;
                                                    if (RoomAbbreviations.ContainsKey(roomName))
                                                    {
                                                        valInfo = RoomAbbreviations[roomName];
                                                    }
                                                    if (string.IsNullOrWhiteSpace(valInfo))
                                                    {
                                                        valInfo = "Room_Abbreviation_Not_Defined";
                                                    }
                                                }
                                                product.Desc += valInfo;
                                            }
                                            else
                                            {
                                                // Otherwise the fallback text is appended, or
                                                // nothing for an ordinary name that no lookup found.
                                                product.Desc += roomAbbreviation;
                                            }
                                        }
                                        catch { }
                                    }
                                }
                                // Ends the KeyMap case; the {RG} replacement below runs after
                                // every case.
                                break;
                            }
                        // The type's Description is read through LookupParameter, with
                        // categoryName passed to GetParameterInformation, whereas the element
                        // branch passes an empty category.
                        case (int)ConditionalDescriptionParameters.TypeParameter: // Type parameter Description
                            try
                            {
                                // This reads the type parameter of the element's type. If it is
                                // missing or cannot be read, the catch uses the condition's raw
                                // description text.
                                var productDescName = ParameterCollector.GetParameterInformation(_doc.GetElement(node.Element.GetTypeId()).LookupParameter("Description"), _doc, categoryName, product.ProductCondition);
                                // Item1 becomes the description text and Item2 is stored as the
                                // Source.
                                product.Desc = productDescName.Item1;
                                product.Source = productDescName.Item2;
                            }
                            catch { product.Desc = cndDesc; }
                            break;
                        // TypeComment works the same way with Type Comments, again passing
                        // categoryName.
                        case (int)ConditionalDescriptionParameters.TypeComment:// Type Parameter Comments
                            try
                            {
                                // This looks up "Type Comments" on the element's type. If that
                                // fails, the raw condition description is used.
                                var productCommName = ParameterCollector.GetParameterInformation(_doc.GetElement(node.Element.GetTypeId()).LookupParameter("Type Comments"), _doc, categoryName, product.ProductCondition);
                                product.Desc = productCommName.Item1;
                                product.Source = productCommName.Item2;
                            }
                            catch { product.Desc = cndDesc; }
                            break;
                    }

                    // {RG} in the description becomes the range's description text for every
                    // DescSrc. Here it happens before the name is built.
                    if (product.Desc.Contains("{RG}"))
                    {
                        product.Desc = product.Desc.Replace("{RG}", cndDescReplace);
                    }

                    // Material names use the same template language, with two differences: the
                    // name keyword means the material's Name, and plain parts are looked up only
                    // as parameters, with no room-key handling.
                    if (!string.IsNullOrEmpty(cndKeyMapName))
                    {
                        product.Name = "";

                        string[] cKM = Regex.Split(cndKeyMapName, " & ");
                        for (var i = 0; i < cKM.Length; i++)
                        {
                            // For the name keyword the material's Name is used for every category;
                            // every other part is still looked up on the host element.
                            if (cKM[i].ToLower() == "name")
                            {
                                product.Name += node.material.Name;
                            }
                            else if (cKM[i].StartsWith("\""))
                            {
                                // A quoted literal loses its first and last characters.
                                product.Name += cKM[i].Substring(1, cKM[i].Length - 2);
                            }
                            else if (cKM[i].StartsWith("{"))
                            {
                                // Braced parts are kept as typed; {RG} is replaced at the end of
                                // this block.
                                product.Name += cKM[i];
                            }
                            else if (cKM[i].StartsWith("("))
                            {
                                // Arithmetic operands are resolved on the host element and its
                                // type.
                                string tStr = cKM[i].ToString();

                                string[] pList = tStr.Split(new char[] { '+', '-', '*', '/', '(', ')' });
                                IEnumerable<string> pListUnique = pList.Where(param => Strings.Trim(param) != "").OrderBy(param => param).Distinct();
                                foreach (string pName in pListUnique)
                                {
                                    Parameter tP;        

                                    try
                                    {
                                        tP = node.Element.ParametersMap[Strings.Trim(pName)];
                                    }
                                    catch
                                    {
                                        // Try for Element Type
                                        ElementId idType = node.Element.GetTypeId();
                                        ElementType eType = _doc.GetElement(idType) as ElementType;

                                        try
                                        {
                                            tP = eType.ParametersMap[Strings.Trim(pName)];
                                        }
                                        catch
                                        {
                                            Parameter tmpParam = null;
                                            // The alias key uses the untrimmed operand.
                                            Tuple<string, string> t = new Tuple<string, string>(categoryName, pName);
                                            if (ParameterAliases.ContainsKey(t))
                                            {
                                                string alias = ParameterAliases[t];
                                                try
                                                {
                                                    tmpParam = node.Element.ParametersMap[Strings.Trim(alias)];      
                                                }
                                                catch
                                                {
                                                    try
                                                    {
                                                        tmpParam = eType.ParametersMap[Strings.Trim(alias)];
                                                    }
                                                    catch
                                                    {
                                                        tmpParam = null;
                                                    }
                                                }
                                            }

                                            tP = tmpParam;
                                        }
                                    }
                                    if (tP != null)
                                    {
                                        string paramVal = ParameterCollector.GetParameterInformation(tP, _doc, categoryName, product.ProductCondition).Item1;
                                        tStr = tStr.Replace(Strings.Trim(pName), paramVal);
                                    }
                                }

                                try
                                {
                                    // NCalc evaluation, rounded to three places.
                                    Expression e = new Expression(tStr);                                                                            
                                    string textToRender = Formatting.myCStr(Math.Round(Formatting.myCDec(Convert.ToDouble(e.Evaluate())), 3));
                                    product.Name += textToRender;
                                }
                                catch
                                {
                                    // If evaluation fails, the substituted text is appended.
                                    product.Name += tStr;
                                }
                            }
                            else if (cKM[i].StartsWith("roundup("))
                            {
                                // The roundup wrapper is removed by position.
                                string tStr = cKM[i].ToString();
                                tStr = tStr.Remove(0,8);
                                tStr = tStr.Remove(tStr.Length - 1, 1);
                                string[] pList = tStr.Split(new char[] { '+', '-', '*', '/', '(', ')' });
                                IEnumerable<string> pListUnique = pList.Where(param => Strings.Trim(param) != "").OrderBy(param => param).Distinct();

                                foreach (string pName in pListUnique)
                                {
                                    Parameter tP;

                                    try
                                    {
                                        tP = node.Element.ParametersMap[Strings.Trim(pName)];
                                    }
                                    catch
                                    {
                                        // Try for Element Type
                                        ElementId idType = node.Element.GetTypeId();
                                        ElementType eType = _doc.GetElement(idType) as ElementType;

                                        try
                                        {
                                            tP = eType.ParametersMap[Strings.Trim(pName)];
                                        }
                                        catch
                                        {
                                            Parameter tmpParam = null;
                                            Tuple<string, string> t = new Tuple<string, string>(categoryName, pName);
                                            if (ParameterAliases.ContainsKey(t))
                                            {
                                                string alias = ParameterAliases[t];
                                                try
                                                {
                                                    tmpParam = node.Element.ParametersMap[Strings.Trim(alias)];
                                                }
                                                catch
                                                {
                                                    try
                                                    {
                                                        tmpParam = eType.ParametersMap[Strings.Trim(alias)];
                                                    }
                                                    catch
                                                    {
                                                        tmpParam = null;
                                                    }
                                                }
                                            }

                                            tP = tmpParam;
                                        }
                                    }
                                    if (tP != null)
                                    {
                                        string paramVal = ParameterCollector.GetParameterInformation(tP, _doc, categoryName, product.ProductCondition).Item1;
                                        tStr = tStr.Replace(Strings.Trim(pName), paramVal);
                                    }
                                }

                                try
                                {
                                    Expression e = new Expression(tStr);
                                    var evaluated = e.Evaluate();
                                    // The result is rounded up: 12.2 appends 13.
                                    product.Name += Math.Ceiling(Decimal.Parse(evaluated.ToString())).ToString();
                                }
                                catch
                                {
                                    product.Name += tStr;
                                }
                            }
                            else if (cKM[i].StartsWith("if("))
                            {
                                // Conditional parts follow the if(parameter=condition;value)
                                // layout and are tested on the host element.
                                string tStr = cKM[i].ToString();
                                tStr = tStr.Remove(0, 3);
                                tStr = tStr.Remove(tStr.Length - 1, 1);
                                string[] aspl = tStr.Split(new char[] { '=' });
                                string parameter = Strings.Trim(aspl[0]);
                                string[] condVal = aspl[1].Split(new char[] { ';' });
                                string condition = Strings.Trim(condVal[0]);
                                // The text after the first ';' is the value; a further ';' and
                                // everything after it are ignored.
                                string value = Strings.Trim(condVal[1]);

                                Parameter tP;

                                try
                                {
                                    tP = node.Element.ParametersMap[Strings.Trim(parameter)];
                                }
                                catch
                                {
                                    // Try for Element Type
                                    ElementId idType = node.Element.GetTypeId();
                                    ElementType eType = _doc.GetElement(idType) as ElementType;

                                    try
                                    {
                                        tP = eType.ParametersMap[Strings.Trim(parameter)];
                                    }
                                    catch
                                    {
                                        Parameter tmpParam = null;
                                        // The alias key uses the trimmed parameter name.
                                        Tuple<string, string> t = new Tuple<string, string>(categoryName, parameter);
                                        if (ParameterAliases.ContainsKey(t))
                                        {
                                            string alias = ParameterAliases[t];
                                            try
                                            {
                                                tmpParam = node.Element.ParametersMap[Strings.Trim(alias)];
                                            }
                                            catch
                                            {
                                                try
                                                {
                                                    tmpParam = eType.ParametersMap[Strings.Trim(alias)];
                                                }
                                                catch
                                                {
                                                    tmpParam = null;
                                                }
                                            }
                                        }

                                        tP = tmpParam;
                                    }
                                }
                                if (tP != null)
                                {
                                    string paramVal = ParameterCollector.GetParameterInformation(tP, _doc, categoryName, product.ProductCondition).Item1;
                                    // The whole value text is compared, ignoring letter case; a
                                    // mismatch appends nothing.
                                    if (condition.ToLower() == paramVal.ToString().ToLower())
                                    {
                                        Parameter _valueParam;

                                        try
                                        {
                                            _valueParam = node.Element.ParametersMap[Strings.Trim(value)];
                                        }
                                        catch
                                        {
                                            // Try for Element Type
                                            ElementId idType = node.Element.GetTypeId();
                                            ElementType eType = _doc.GetElement(idType) as ElementType;

                                            try
                                            {
                                                _valueParam = eType.ParametersMap[Strings.Trim(value)];
                                            }
                                            catch
                                            {
                                                _valueParam = null;
                                                if (value.ToLower() == "pipeline")
                                                {
                                                    foreach (System.Data.DataRow dRow in PipelineAliasManager.GetPipelineAliasesByComponentName(categoryName).Rows)
                                                    {
                                                        var pipelineEType = Convert.ToString(dRow["PipelineAlias_Type"]);
                                                        if (pipelineEType == eType.Name)
                                                        {
                                                            // Name templates read PipelineAlias_Alias here,
                                                            // unlike the material description template above,
                                                            // which reads PipelineAlias_DescriptionAlias.
                                                            value = Convert.ToString(dRow["PipelineAlias_Alias"]);
                                                            break;
                                                        }
                                                    }
                                                    if (string.IsNullOrWhiteSpace(value))
                                                    {
                                                        value = "Pipeline_Not_Defined";
                                                    }
                                                }
                                                else if (value.ToLower() == "room abbreviation")
                                                {
                                                    // The unified-room abbreviation is tried first, and
                                                    // only when the registered key is the lowercase
                                                    // text.
                                                    if (value.ToLower() == RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.roomAbbreviation).Key)
                                                    {
                                                        Autodesk.Revit.DB.Element elem = node.Element;
                                                        var tmpRoom = RoomSupport.GetUnifiedRoomForElement(ref elem, _doc);
                                                        if (tmpRoom != null && !string.IsNullOrEmpty(tmpRoom.Name))
                                                            value = RoomSupport.GetRoomAbbreviation(tmpRoom);
                                                    }
                                                    if (string.IsNullOrWhiteSpace(value))
                                                    {
                                                        Autodesk.Revit.DB.Architecture.Room matchedR = node.Element as Autodesk.Revit.DB.Architecture.Room;
                                                        if (matchedR == null)
                                                        {
                                                            matchedR = RoomSupport.GetAssociatedRoomForElement(ref node.Element, _doc);
                                                            if (matchedR == null)
                                                            {
                                                                matchedR = RoomSupport.GetUnifiedRoomForElement(ref node.Element, _doc);
                                                            }
                                                        }
                                                        var roomName = RoomSupport.stripNumberFromName(matchedR);
                                                        foreach (System.Data.DataRow dRow in RoomAbbreviationsManager.GetAll().Rows)
                                                        {
                                                            var abrName = Convert.ToString(dRow["RoomAbbreviations_Name"]);
                                                            if (abrName.ToLower() == roomName.ToLower())
                                                            {
                                                                value = Convert.ToString(dRow["RoomAbbreviations_Abbreviation"]);
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    if (string.IsNullOrWhiteSpace(value))
                                                    {
                                                        value = "Room_Abbreviation_Not_Defined";
                                                    }
                                                }
                                            }
                                        }
                                        // A found value parameter's text is appended, and a blank
                                        // pipeline or room abbreviation value is filled in first.
                                        if (_valueParam != null)
                                        {
                                            string finalValue = ParameterCollector.GetParameterInformation(_valueParam, _doc, categoryName, product.ProductCondition).Item1;
                                            if (value.ToLower() == "pipeline" && string.IsNullOrWhiteSpace(finalValue))
                                            {
                                                ElementId idType = node.Element.GetTypeId();
                                                ElementType eType = _doc.GetElement(idType) as ElementType;

                                                foreach (System.Data.DataRow dRow in PipelineAliasManager.GetPipelineAliasesByComponentName(categoryName).Rows)
                                                {
                                                    var pipelineEType = Convert.ToString(dRow["PipelineAlias_Type"]);
                                                    if (pipelineEType == eType.Name)
                                                    {
                                                        finalValue = Convert.ToString(dRow["PipelineAlias_Alias"]);
                                                        break;
                                                    }
                                                }
                                                if (string.IsNullOrWhiteSpace(finalValue))
                                                {
                                                    finalValue = "Pipeline_Not_Defined";
                                                }
                                            }
                                            else if (value.ToLower() == "room abbreviation" && string.IsNullOrWhiteSpace(finalValue))
                                            {
                                                string roomName = ParameterCollector.GetParameterInformation(node.Element.ParametersMap["Name"], _doc, categoryName, product.ProductCondition).Item1;
                                                if (RoomAbbreviations.ContainsKey(roomName))
                                                {
                                                    finalValue = RoomAbbreviations[roomName];
                                                }
                                                if (string.IsNullOrWhiteSpace(finalValue))
                                                {
                                                    finalValue = "Room_Abbreviation_Not_Defined";
                                                }
                                            }
                                            product.Name += finalValue;
                                        }
                                        else
                                        {
                                            // Otherwise the alias, abbreviation, marker or typed
                                            // text is appended.
                                            product.Name += value;
                                        }
                                    }
                                }
                            }
                            else
                            { // Not a key map command (i.e no parentheses, or special values) so it must be a parameter. But let's try to catch any others we've missed
                                // Plain name parts have no room-key dispatch in this branch. A
                                // room key, such as the room number key, is only looked up as a
                                // parameter name, apart from the room abbreviation case below.
                                Parameter _valueParam;
                                string roomAbbreviation = "";
                                try
                                {
                                    try
                                    {
                                        // Raw part text is looked up on the element, then the
                                        // type, then through an alias keyed by the untrimmed part.
                                        _valueParam = node.Element.ParametersMap[cKM[i].ToString()];
                                    }
                                    catch
                                    {
                                        // Try for Element Type
                                        ElementId idType = node.Element.GetTypeId();
                                        ElementType eType = _doc.GetElement(idType) as ElementType;

                                        try
                                        {
                                            _valueParam = eType.ParametersMap[cKM[i].ToString()];
                                        }
                                        catch
                                        {
                                            Parameter tmpParam = null;
                                            Tuple<string, string> t = new Tuple<string, string>(categoryName, cKM[i].ToString());
                                            if (ParameterAliases.ContainsKey(t))
                                            {
                                                string alias = ParameterAliases[t];
                                                try
                                                {
                                                    tmpParam = node.Element.ParametersMap[Strings.Trim(alias)];
                                                }
                                                catch
                                                {
                                                    try
                                                    {
                                                        tmpParam = eType.ParametersMap[Strings.Trim(alias)];
                                                    }
                                                    catch
                                                    {
                                                        tmpParam = null;
                                                    }
                                                }
                                            }

                                            _valueParam = tmpParam;

                                            // The pipeline fallback reads the name alias column,
                                            // PipelineAlias_Alias.
                                            if (cKM[i].ToString().ToLower() == "pipeline")
                                            {
                                                foreach (System.Data.DataRow dRow in PipelineAliasManager.GetPipelineAliasesByComponentName(categoryName).Rows)
                                                {
                                                    var pipelineEType = Convert.ToString(dRow["PipelineAlias_Type"]);
                                                    if (pipelineEType == eType.Name)
                                                    {
                                                        roomAbbreviation = Convert.ToString(dRow["PipelineAlias_Alias"]);
                                                        break;
                                                    }
                                                }
                                                if (string.IsNullOrWhiteSpace(roomAbbreviation))
                                                {
                                                    roomAbbreviation = "Pipeline_Not_Defined";
                                                }
                                            }
                                            else if (cKM[i].ToString().ToLower() == "room abbreviation")
                                            {
                                                // The unified-room abbreviation comes first. The
                                                // table route through the Room cast, associated room
                                                // and unified room follows when it is blank, and the
                                                // marker is used if both give nothing.
                                                if (cKM[i].ToString().ToLower() == RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.roomAbbreviation).Key)
                                                {
                                                    Autodesk.Revit.DB.Element elem = node.Element;
                                                    var tmpRoom = RoomSupport.GetUnifiedRoomForElement(ref elem, _doc);
                                                    if (tmpRoom != null && !string.IsNullOrEmpty(tmpRoom.Name))
                                                        roomAbbreviation = RoomSupport.GetRoomAbbreviation(tmpRoom);
                                                }
                                                if (string.IsNullOrWhiteSpace(roomAbbreviation))
                                                {
                                                    try
                                                    {
                                                        Autodesk.Revit.DB.Architecture.Room matchedR = node.Element as Autodesk.Revit.DB.Architecture.Room;
                                                        if (matchedR == null)
                                                        {
                                                            matchedR = RoomSupport.GetAssociatedRoomForElement(ref node.Element, _doc);
                                                            if (matchedR == null)
                                                            {
                                                                matchedR = RoomSupport.GetUnifiedRoomForElement(ref node.Element, _doc);
                                                            }
                                                        }
                                                        var roomName = RoomSupport.stripNumberFromName(matchedR);
                                                        foreach (System.Data.DataRow dRow in RoomAbbreviationsManager.GetAll().Rows)
                                                        {
                                                            var abrName = Convert.ToString(dRow["RoomAbbreviations_Name"]);
                                                            if (abrName.ToLower() == roomName.ToLower())
                                                            {
                                                                roomAbbreviation = Convert.ToString(dRow["RoomAbbreviations_Abbreviation"]);
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    catch (Exception)
                                                    {
                                                        roomAbbreviation = "";
                                                    }
                                                }
                                                if (string.IsNullOrWhiteSpace(roomAbbreviation))
                                                {
                                                    roomAbbreviation = "Room_Abbreviation_Not_Defined";
                                                }
                                            }
                                        }
                                    }
                                    // A found parameter's value is appended, with blank pipeline
                                    // or room abbreviation values filled in from the name alias
                                    // column or the RoomAbbreviations dictionary.
                                    if (_valueParam != null)
                                    {
                                        var valInfo = ParameterCollector.GetParameterInformation(_valueParam, _doc, categoryName, product.ProductCondition).Item1;
                                        if (cKM[i].ToString().ToLower() == "pipeline" && string.IsNullOrWhiteSpace(valInfo))
                                        {
                                            ElementId idType = node.Element.GetTypeId();
                                            ElementType eType = _doc.GetElement(idType) as ElementType;
                                            foreach (System.Data.DataRow dRow in PipelineAliasManager.GetPipelineAliasesByComponentName(categoryName).Rows)
                                            {
                                                var pipelineEType = Convert.ToString(dRow["PipelineAlias_Type"]);
                                                if (pipelineEType == eType.Name)
                                                {
                                                    valInfo = Convert.ToString(dRow["PipelineAlias_Alias"]);
                                                    break;
                                                }
                                            }
                                            if (string.IsNullOrWhiteSpace(valInfo))
                                            {
                                                valInfo = "Pipeline_Not_Defined";
                                            }
                                        }
                                        else if (cKM[i].ToString().ToLower() == "room abbreviation" && string.IsNullOrWhiteSpace(valInfo))
                                        {
                                            string roomName = ParameterCollector.GetParameterInformation(node.Element.ParametersMap["Name"], _doc, categoryName, product.ProductCondition).Item1;
                                            if (RoomAbbreviations.ContainsKey(roomName))
                                            {
                                                valInfo = RoomAbbreviations[roomName];
                                            }
                                            if (string.IsNullOrWhiteSpace(valInfo))
                                            {
                                                valInfo = "Room_Abbreviation_Not_Defined";
                                            }
                                        }
                                        product.Name += valInfo;
                                    }
                                    else
                                    {
                                        // No parameter was found: the fallback text is appended,
                                        // or nothing for an ordinary name.
                                        product.Name += roomAbbreviation;
                                    }
                                }
                                catch { }
                            }
                        }
                        // The {RG} replacement for material names sits inside the template block.
                        // A name returned by GetMaterialValue when no template is set keeps any
                        // {RG} it contains.
                        if (product.Name.Contains("{RG}"))
                        {
                            product.Name = product.Name.Replace("{RG}", cndKey);
                        }
                    }
                    // Category is the host element's category name, not categoryName.
                    product.Category = catName;

                    // Only products whose quantity is not zero are kept, and the test comes before
                    // ParameterValue and Phase are set.
                    if (Formatting.myCDec(product.Quantity) != 0)
                    {
                        _products.Add(product);
                    }

                    // ParameterValue follows the element branch's rules, except that the name
                    // keyword appends the material's Name.
                    if (!string.IsNullOrEmpty(node.condition.ParameterName))
                    {
                        product.ParameterName = node.condition.ParameterName;
                        product.ParameterValue = "";

                        string[] cParamVal = Regex.Split(node.condition.ParameterValue, " & ");
                        for (var i = 0; i < cParamVal.Length; i++)
                        {
                            if (cParamVal[i].ToLower() == "name")
                            {
                                // The name keyword appends the material's Name, not the element's.
                                product.ParameterValue += node.material.Name;
                            }
                            else if (cParamVal[i].StartsWith("\""))
                            {
                                product.ParameterValue += cParamVal[i].Substring(1, cParamVal[i].Length - 2);
                            }
                            else
                            {
                                try
                                {
                                    Parameter tP;

                                    try
                                    {
                                        tP = node.Element.ParametersMap[cParamVal[i].ToString()];
                                    }
                                    catch
                                    {
                                        // Try for Element Type
                                        ElementId idType = node.Element.GetTypeId();
                                        ElementType eType = _doc.GetElement(idType) as ElementType;
                                        // A failed type lookup falls to the outer empty catch and
                                        // drops the part.
                                        tP = eType.ParametersMap[cParamVal[i].ToString()];
                                    }
                                    product.ParameterValue += ParameterCollector.GetParameterInformation(tP, _doc, categoryName, product.ProductCondition).Item1;
                                    // Level aliases here come from LevelAliasManager.GetAll(),
                                    // queried again for each parameter part, instead of
                                    // App.thisApp.dtLevelAlias. The whole accumulated text is
                                    // compared with the Name column, and the first match's Alias
                                    // replaces it.
                                    foreach (System.Data.DataRow dRow in LevelAliasManager.GetAll().Rows)
                                    {
                                        var paramValue = Convert.ToString(dRow["Name"]);
                                        if (paramValue == product.ParameterValue)
                                        {
                                            product.ParameterValue = Convert.ToString(dRow["Alias"]);
                                            break;
                                        }
                                    }
                                }
                                catch
                                { }
                            }
                        }
                    }

                    // With UseLevelAsPhase on, the phase copies ParameterValue, even when no
                    // ParameterName was set for the condition.
                    if (Properties.Settings.Default.UseLevelAsPhase)
                    {
                        product.Phase = product.ParameterValue;
                    }
                }
            }
        }
    }
}
