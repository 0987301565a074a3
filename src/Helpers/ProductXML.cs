/*
 * Builds fragments of an XML product list from Revit elements by string concatenation, and parses
 * option names into code and condition parts. Option names lose "(primary)", and the variants that
 * test for a colon keep only the text after " : ". The split at the first "(" gives the code, and
 * the rest gives the condition. Each product builder emits indented product blocks with a name, a
 * quantity, a unit and the element type's Uniformat code from GetPhaseCode, leaving most other
 * tags empty. Names go through Formatting.CleanTextForXML, while quantities, units and phase codes
 * are inserted as given.
 */
using Autodesk.Revit.DB;
using QuaveVex.Revit.XRAY.ScanningEngine;
using Formatting = QuaveVex.Revit.XRAY.Helpers.Utils.Formatting;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace QuaveVex.Revit.XRAY.Helpers
{
    internal class ProductXML
    {
        /// <summary>
        /// Builds one opening option tag and leaves it open for the caller to close. With
        /// splitCondition set, "Slab (2 car)" gives code "Slab" and condition "2 car"; without it,
        /// the whole name fills both attributes.
        /// </summary>
        internal static string getOptionCodeString(string optName, bool splitCondition)

        {
            // "(primary)" is removed anywhere in the name before trimming, so "Slab (primary)"
            // becomes "Slab" and never reaches the "(" split as a condition.
            optName = optName.Replace("(primary)", "");
            optName = optName.Trim();
            string opt = "";
            string code = "";
            string condition = "";

            if (splitCondition)
            {
                if (optName.Contains("("))
                {
                    // Only the text before the first "(" and the piece after it are read.
                    string[] parts = optName.Split('(');
                    code = parts[0].Trim();
                    condition = parts[1].Trim();
                    // TrimEnd removes every trailing ')', so "2 car))" also becomes "2 car".
                    condition = condition.TrimEnd(')');
                }
                else
                {
                    code = optName;
                }
                // When the name has no "(", the condition attribute is written empty, giving
                // code="Slab" condition="".
                opt = "\t<option code=\"" + Formatting.CleanTextForXML(code) + "\" description=\"\" condition=\"" + Formatting.CleanTextForXML(condition) + "\">\n";
            }
            else
            {
                opt = "\t<option code=\"" + Formatting.CleanTextForXML(optName) + "\" description=\"\" condition=\"" + Formatting.CleanTextForXML(optName) + "\">\n";
            }
            return opt;
        }

        /// <summary>
        /// With splitCondition set, returns the text before the first "(", so "Slab (2 car)" gives
        /// "Slab".
        /// </summary>
        internal static string getOptionCodeBasic(string optName, bool splitCondition)

        {
            optName = optName.Replace("(primary)", "");
            optName = optName.Trim();

            string code = "";
            string condition = "";

            if (splitCondition)
            {
                if (optName.Contains("("))
                {
                    string[] parts = optName.Split('(');
                    code = parts[0].Trim();
                    condition = parts[1].Trim();
                    condition = condition.TrimEnd(')');
                }
                else
                {
                    code = optName;
                }
                return code;
            }
            else
            {
                // Without splitting, the cleaned name is returned, so "Slab (2 car) (primary)"
                // gives "Slab (2 car)".
                return optName;
            }

        }

        /// <summary>
        /// For a name with " : ", only the text after it is used, so "Floors : Slab (2 car)
        /// (primary)" gives "Slab (2 car)", and then "Slab" when splitCondition is set.
        /// </summary>
        internal static string getOptionCode(string optName, bool splitCondition)

        {
            // The test looks for any ":", but the split needs " : " with spaces. A name like "A:B"
            // yields a single part, so indexing [1] throws IndexOutOfRangeException. With several
            // separators only the second segment is kept, so "A : B : C" gives "B".
            if (optName.Contains(":"))
            {
                optName = (Regex.Split(optName, " : "))[1];
                // "(primary)" is removed only in this colon branch. So "Slab (primary)" without a
                // colon still gives "Slab" when split, but is returned unchanged when
                // splitCondition is false.
                optName = optName.Replace("(primary)", "");
                optName = optName.Trim();
            }

            string code = "";

            if (splitCondition)
            {
                if (optName.Contains("("))
                {
                    string[] parts = optName.Split('(');
                    code = parts[0].Trim();
                }
                else
                {
                    code = optName;
                }
                return code;
            }
            else
            {
                return optName;
            }

        }

        /// <summary>
        /// With splitCondition set, returns the text inside the first parentheses, so "Slab (2 car)"
        /// gives "2 car", or an empty string if there is no "(". Without it, the name is returned
        /// whole.
        /// </summary>
        internal static string getOptionCondition(string optName, bool splitCondition)

        {
            if (optName.Contains(":"))
            {
                optName = (Regex.Split(optName, " : "))[1];
                optName = optName.Replace("(primary)", "");
                optName = optName.Trim();
            }
            string condition = "";

            if (splitCondition)
            {
                if (optName.Contains("("))
                {
                    string[] parts = optName.Split('(');
                    // For "Floors : Slab (2 car)", the colon branch leaves "Slab (2 car)", and the
                    // condition read here is "2 car".
                    condition = parts[1].Trim();
                    condition = condition.TrimEnd(')');
                }
                return condition;
            }
            else
            {
                // Unlike getOptionCodeString, a name without a colon is returned untrimmed and
                // still holding any "(primary)".
                return optName;
            }


        }

        /// <summary>
        /// Reads the Uniformat code parameter from the element's type. Any exception, for example
        /// from an element without a type or a type lacking that parameter, is caught, and the
        /// fixed text "Phase Code not found" is returned instead and written into phase_code.
        /// </summary>
        internal static string GetPhaseCode(Element e, Document doc)
        {
            try
            {
                ElementId typeId = e.GetTypeId();
                ElementType eType = doc.GetElement(typeId) as ElementType;
                return eType.get_Parameter(BuiltInParameter.UNIFORMAT_CODE).AsString();
            }
            catch
            {
                return "Phase Code not found";
            }

        }

        /// <summary>
        /// Emits one product for the wall itself, with its length in LF. It then adds one product
        /// for each material whose name does not contain "stud" (in any case) and whose quantity is
        /// positive. av picks the material measure: "a" gives area in SF, "v" gives volume in CY,
        /// and any other value repeats the wall length in LF.
        /// </summary>
        internal static string GetWallXML(Element e, Document doc, string av)

        {
            string prod = "";
            ElementId eId = e.Id;
            // Passing false leaves paint materials out of the list.
            ICollection<ElementId> matids = e.GetMaterialIds(false);
            string phasecode = GetPhaseCode(e, doc);
            prod = "\t\t\t<product name=\"" + Formatting.CleanTextForXML(e.Name) + "\">\n";
            prod = prod + "\t\t\t\t<product_code></product_code>\n";
            prod = prod + "\t\t\t\t<product_description></product_description>\n";
            // Formatting with "0.##" keeps at most two decimals and drops trailing zeros: 12.345
            // gives "12.35", 12.5 gives "12.5" and 12 gives "12".
            prod = prod + "\t\t\t\t<product_qnt>" + ParameterCollector.GetWallLength(e).ToString("0.##") + "</product_qnt>\n";
            prod = prod + "\t\t\t\t<product_unit>LF</product_unit>\n";
            prod = prod + "\t\t\t\t<product_waste></product_waste>\n";
            prod = prod + "\t\t\t\t<phase_code>" + phasecode + "</phase_code>\n";
            prod = prod + "\t\t\t\t<group_code></group_code>\n";
            prod = prod + "\t\t\t</product>\n";
            foreach (ElementId id in matids)
            {
                Material m = doc.GetElement(id) as Material;
                if (m.Name.ToLower().Contains("stud") == false)
                {
                    double qty = 0;
                    string unit = "";
                    if (av == "a")
                    {
                        unit = "SF";
                        qty = e.GetMaterialArea(id, false);
                    }
                    else if (av == "v")
                    {
                        unit = "CY";
                        // Revit reports volume in cubic feet, and 27 cubic feet make one cubic
                        // yard, so 54 ft³ is written as 2 CY.
                        qty = e.GetMaterialVolume(m.Id) / 27;
                    }
                    else
                    {
                        unit = "LF";
                        qty = ParameterCollector.GetWallLength(e);
                    }
                    // A material with zero area, volume or length is skipped, so no product with a
                    // zero quantity is written.
                    if (qty > 0)
                    {
                        prod = prod + "\t\t\t<product name=\"" + Formatting.CleanTextForXML(m.Name) + "\">\n";
                        prod = prod + "\t\t\t\t<product_code></product_code>\n";
                        prod = prod + "\t\t\t\t<product_description></product_description>\n";
                        prod = prod + "\t\t\t\t<product_qnt>" + ParameterCollector.RealString(qty) + "</product_qnt>\n";
                        prod = prod + "\t\t\t\t<product_unit>" + unit + "</product_unit>\n";
                        prod = prod + "\t\t\t\t<product_waste></product_waste>\n";
                        prod = prod + "\t\t\t\t<phase_code>" + phasecode + "</phase_code>\n";
                        prod = prod + "\t\t\t\t<group_code></group_code>\n";
                        prod = prod + "\t\t\t</product>\n";
                    }
                }
            }
            return prod;
        }

        /// <summary>
        /// Writes one product per beam, using ParameterCollector's rounded length in FT, with no
        /// material breakdown.
        /// </summary>
        internal static string GetBeamXML(Element e, Document doc)

        {
            string prod = "\t\t\t<product name=\"" + Formatting.CleanTextForXML(e.Name) + "\">\n";
            prod = prod + "\t\t\t\t<product_code></product_code>\n";
            prod = prod + "\t\t\t\t<product_description></product_description>\n";
            prod = prod + "\t\t\t\t<product_qnt>" + ParameterCollector.GetRoundedLength(e) + "</product_qnt>\n";
            prod = prod + "\t\t\t\t<product_unit>FT</product_unit>\n";
            prod = prod + "\t\t\t\t<product_waste></product_waste>\n";
            prod = prod + "\t\t\t\t<phase_code>" + GetPhaseCode(e, doc) + "</phase_code>\n";
            prod = prod + "\t\t\t\t<group_code></group_code>\n";
            prod = prod + "\t\t\t</product>\n";
            return prod;
        }

        /// <summary>
        /// Writes only per-material products, measured in SF; the floor itself gets no product
        /// block, and these blocks carry no product_waste tag.
        /// </summary>
        internal static string GetFloorXML(Element e, Document doc)

        {
            string prod = "";
            ElementId eId = e.Id;
            ICollection<ElementId> matids = e.GetMaterialIds(false);
            string phasecode = GetPhaseCode(e, doc);
            foreach (ElementId id in matids)
            {
                Material m = doc.GetElement(id) as Material;
                double qty = e.GetMaterialArea(id, false);
                if (qty > 0)
                {
                    prod = prod + "\t\t\t<product name=\"" + Formatting.CleanTextForXML(m.Name) + "\">\n";
                    prod = prod + "\t\t\t\t<product_code></product_code>\n";
                    prod = prod + "\t\t\t\t<product_description></product_description>\n";
                    prod = prod + "\t\t\t\t<product_qnt>" + ParameterCollector.RealString(qty) + "</product_qnt>\n";
                    prod = prod + "\t\t\t\t<product_unit>SF</product_unit>\n";
                    prod = prod + "\t\t\t\t<phase_code>" + phasecode + "</phase_code>\n";
                    prod = prod + "\t\t\t\t<group_code></group_code>\n";
                    prod = prod + "\t\t\t</product>\n";
                }
            }
            return prod;
        }

        /// <summary>
        /// Generic product block for any element; the caller supplies qty and unit already
        /// formatted, and they are inserted without escaping.
        /// </summary>
        internal static string GetProductXML(Element e, Document doc, string qty, string unit)

        {
            string prod = "\t\t\t<product name=\"" + Formatting.CleanTextForXML(e.Name) + "\">\n";
            prod = prod + "\t\t\t\t<product_code></product_code>\n";
            prod = prod + "\t\t\t\t<product_description></product_description>\n";
            prod = prod + "\t\t\t\t<product_qnt>" + qty + "</product_qnt>\n";
            prod = prod + "\t\t\t\t<product_unit>" + unit + "</product_unit>\n";
            prod = prod + "\t\t\t\t<product_waste></product_waste>\n";
            prod = prod + "\t\t\t\t<phase_code>" + GetPhaseCode(e, doc) + "</phase_code>\n";
            prod = prod + "\t\t\t\t<group_code></group_code>\n";
            prod = prod + "\t\t\t</product>\n";
            return prod;
        }
    }
}
