/*
 * Turns Revit parameters into quantity text for products. GetElementValue and GetMaterialValue
 * split a lookup formula into quoted tokens and resolve each token to a parameter on the element,
 * on its type, or through a wildcard alias row from ParameterAliasManager. They replace each token
 * with its value and evaluate the result with NCalc. GetParameterInformation reads one parameter
 * by storage type, or as a raw string, and then converts numeric text from internal units to
 * project units. Double parameters pass through Core, where the condition's Value suffixes and
 * UseGrossArea choose between the parameter itself, a per-material quantity or a gross area. The
 * other static helpers format geometry, read wall, door and dimension data, and build oriented
 * boxes from a scope box's twelve edge lines.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using QuaveVex.Revit.XRAY.Helpers;
using QuaveVex.Revit.XRAY.DataAccess;
using NCalc;
using Microsoft.VisualBasic;
using TaskDialog = Autodesk.Revit.UI.TaskDialog;

#pragma warning disable CS0219,CS0168

namespace QuaveVex.Revit.XRAY.ScanningEngine
{
  /// <summary>
  /// Every member is static, including those of the nested ScopeBox class, so nothing is kept
  /// between calls.
  /// </summary>
  public class ParameterCollector
  {
    // 12/23/20 - Created to know and be able to operate if needed in a new fashion
    private static class Core
    {
      /// <summary>
      /// Without gross area, the parameter's double is returned as text in internal units and
      /// tagged direct; ConvertToMetric converts it later. cond must be non-null here because
      /// UseGrossArea is read without a check.
      /// </summary>
      public static (string, Business.ProductToScanResult.ScanResult) ScanGeometry(Parameter para, ref Document document, Business.Condition cond)
      {
        if (cond.UseGrossArea == false)
          return (para.AsDouble().ToString(), Business.ProductToScanResult.ScanResult.direct);
        else
          return Utils.GrossAreaSupport.CalculateGrossArea(document, para, null, para.Element.Id, cond);
      }

      /// <summary>
      /// The result stays at the default value with an unspecified source when cond is null, has no
      /// Value, or ends with "--omit materials". Past that check, matIds is enumerated, so it must
      /// not be null.
      /// </summary>
      public static (string, Business.ProductToScanResult.ScanResult) ScanMaterial(Parameter para, ref Document document, 
        Business.Condition cond, string defValue = "", ICollection<ElementId> matIds = null)
      {
        (string, Business.ProductToScanResult.ScanResult) result = (defValue, Business.ProductToScanResult.ScanResult.unspecified);


        if (cond != null && cond.Value != null && cond.Value.EndsWith("--omit materials") == false)
        {
          // Keeps the last material whose name equals cond.Value or appears inside it. For
          // example, Value "Brick --force materials" matches a material named "Brick". Because of
          // the Contains test, a shorter name that is part of the text can also match. When
          // nothing matches, LastOrDefault yields null.
          var matId = matIds.Where(x => para.Element.Document.GetElement(x).Name == cond.Value || cond.Value.Contains(para.Element.Document.GetElement(x).Name)).LastOrDefault();
          if (matId != null)
          {
            // The parameter's spec decides which material quantity stands in for its value. A spec
            // other than area, volume, length or number leaves the default value and the
            // unspecified source.
            if (para.Definition.GetDataType() == SpecTypeId.Area)
            {
              // GetMaterialArea is called with false, so it measures the material itself and not a
              // paint material.
              if (cond.UseGrossArea == false)
                result = (para.Element.GetMaterialArea(matId, false).ToString(), Business.ProductToScanResult.ScanResult.material);
              else
                result = Utils.GrossAreaSupport.CalculateGrossArea(document, para, matId, para.Element.Id, cond);
            }
            else if (para.Definition.GetDataType() == SpecTypeId.Volume)
            {
              result = (para.Element.GetMaterialVolume(matId).ToString(), Business.ProductToScanResult.ScanResult.material);
            }
            else if (para.Definition.GetDataType() == SpecTypeId.Length)
            {
              // Length is derived as the material's volume divided by its area, which gives a
              // thickness. For example, 20 cubic feet over 100 square feet yields "0.2". A zero
              // area gives Infinity or NaN text through double division instead of throwing.
              result = (((para.Element.GetMaterialVolume(matId)) / (para.Element.GetMaterialArea(matId, false))).ToString(), Business.ProductToScanResult.ScanResult.material);
            }
            else if (para.Definition.GetDataType() == SpecTypeId.Number)
            {
              // Number parameters ignore the material, so their own value is returned and tagged
              // direct.
              result = (para.AsDouble().ToString(), Business.ProductToScanResult.ScanResult.direct);
            }
          }
          else  
          {
            // When no material name matches, the parameter is scanned as whole-element geometry.
            result = Core.ScanGeometry(para, ref document, cond);
          }
        }

        // The values here are still in internal units; GetParameterInformation converts them
        // afterwards.
        return result;
      }
    }

    private static class Utility
    {
      /// <summary>
      /// Only text that parses as a double is converted, using the parameter's spec to pick the
      /// unit. Names, enum text and "True"/"False" pass through unchanged. Any exception during
      /// conversion also returns the scanned pair as it was, so the source tag is always kept.
      /// </summary>
      public static (string, Business.ProductToScanResult.ScanResult) ConvertToMetric(Parameter para, ref Document document, (string, Business.ProductToScanResult.ScanResult) scanned)
      {
        // Check if we need to convertr to the current units after scanning the data
        try
        {
          double number;
          if (double.TryParse(scanned.Item1, out number))
          {
            double result = Utils.Conversion.AutoConvertValueUnitFromInternalToProjectSetting(
              number, para.Definition.GetDataType(), document);
            return (result.ToString(), scanned.Item2);
          }
        }
        catch
        {
        }
        return scanned;
      }
    }

    public static class Deliverable
    {
      /// <summary>
      /// Reads a parameter according to its storage type and returns its text with a source tag.
      /// Only Double values go through Core and can be tagged material or get a gross-area result;
      /// every other storage type is tagged direct.
      /// </summary>
      public static (string, Business.ProductToScanResult.ScanResult) UseStorageValue(Parameter para, ref Document document, string category, Business.Condition cond, string defValue)
      {
        (string, Business.ProductToScanResult.ScanResult) result = (defValue, Business.ProductToScanResult.ScanResult.unspecified);
        switch (para.StorageType)
        {
          case StorageType.Double:
            // Passing false leaves paint materials out of the ids considered for material
            // scanning.
            ICollection<ElementId> matIds = para.Element.GetMaterialIds(false);
            if (shouldHandleAsMaterial(cond, matIds))
            {
              result = Core.ScanMaterial(para, ref document, cond, defValue, matIds);
            }
            else
            {
              result = Core.ScanGeometry(para, ref document, cond);
            }

            break;
          case StorageType.ElementId:
            ElementId valueId = para.AsElementId();
            // Non-negative ids are resolved to the referenced element's name. Negative ids, such
            // as an invalid id of -1, are written as their number, for example "-1".
            if (valueId.IntegerValue >= 0)
              defValue = document.GetElement(valueId).Name;
            else
              defValue = valueId.IntegerValue.ToString();

            result = (defValue, Business.ProductToScanResult.ScanResult.direct);
            break;
          case StorageType.Integer:
            // Yes/No parameters become "False" for 0 and "True" for any other integer.
            if (SpecTypeId.Boolean.YesNo == para.Definition.GetDataType())
              if (para.AsInteger() == 0) defValue = "False";
              else defValue = "True";
            else
            {
              // Other integers first try a category-specific enum name; an empty result falls back
              // to the plain integer text.
              string eVal = GetEnumVal(para, category);
              if (eVal != string.Empty)
                defValue = eVal;
              else
                defValue = para.AsInteger().ToString();
            }

            result = (defValue, Business.ProductToScanResult.ScanResult.direct);
            break;
          case StorageType.String:
            // A string parameter with no value keeps the default passed in, which is "" when the
            // call comes from GetParameterInformation.
            if (para.HasValue)
            {
              defValue = para.AsString();
            }

            result = (defValue, Business.ProductToScanResult.ScanResult.direct);
            break;
          // The one storage type left over, None, is reported with the fixed marker text.
          default:
            defValue = "UnexposedParameter";
            result = (defValue, Business.ProductToScanResult.ScanResult.direct);
            break;
        }

        return result;
      }
      /// <summary>
      /// This path handles parameters that fail isAWellFormedParameter, including null. Calling
      /// AsString on a null parameter throws a NullReferenceException, which the catch absorbs, so
      /// the default is returned tagged direct.
      /// </summary>
      public static (string, Business.ProductToScanResult.ScanResult) UseRawParamValue(Parameter para, string defValue)
      {
        // 8/9/21 - We now no longer throw the exception if the parameter raw value is not a numeric value
        try
        {
          if (para.AsString() != null)
          {
            defValue = para.AsString();
          }
        }
        catch
        {

        }
        return (defValue, Business.ProductToScanResult.ScanResult.direct);
      }

      /// <summary>
      /// Each token from regexTheString is resolved to a parameter, and every quoted copy of it in
      /// LookUpVal is replaced with the converted value; NCalc then evaluates the text and the
      /// result is rounded to three decimals. For example, "'Length' * 2" with Length 10.5 becomes
      /// "10.5 * 2" and evaluates to 21. A failure anywhere in lookup or evaluation sets Quantity
      /// to "1".
      /// </summary>
      public static Business.Product GetElementValue(Business.Product p, string LookUpVal, string LookUpUnit, ref Document m_doc, Element e, string category)
      {
        p.Source = Business.ProductToScanResult.ScanResult.unspecified;
        // The formula is copied before the substitutions rewrite LookUpVal, so the unit choice
        // below still sees the original text.
        string LookUpFormula = LookUpVal;
        try
        {
          foreach (string token in Utils.Formatting.regexTheString(LookUpVal))
          {
            Parameter temp;
            try
            {
              // The lookup order is instance parameter, then type parameter, then alias rows. The
              // ParametersMap indexer throws when the name is missing, and that exception is what
              // moves the search to the next step.
              temp = e.ParametersMap[token]; 
            }
            catch (Exception)
            {
              // For an element with no type, elementType is null and the indexer below throws,
              // which the catch handles by moving on to the alias search.
              ElementId elementId = e.GetTypeId();
              ElementType elementType = m_doc.GetElement(elementId) as ElementType;
              try { temp = elementType.ParametersMap[token]; }
              catch
              {
                Parameter param = null;

                // Alias rows are selected by the element's category name; an element without a
                // category throws here, and the outer catch then sets Quantity to "1".
                var aliases = ParameterAliasManager.GetParameterAliasesByComponentName(e.Category.Name);
                foreach (DataRow row in aliases.Rows)
                {
                  // This is to allow for wildcard charaters
                  string aliasIn = Convert.ToString(row["ParameterAlias_Alias"]).ToLower();
                  // Escaping the pattern and then restoring * and ? makes them wildcards. For
                  // example, alias "area*" becomes ^area.*$, which matches the token "Area (Net)"
                  // because the match ignores case. Only the first matching row is used, because
                  // the loop breaks after it.
                  Regex rg = new Regex("^" + Regex.Escape(aliasIn).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);

                  if (rg.IsMatch(token))
                  {
                    string paramBase = Convert.ToString(row["ParameterAlias_Parameter"]);
                    // The matched row names a real parameter, looked up on the instance and then
                    // on the type; if neither has it, param stays null.
                    try { param = e.ParametersMap[Strings.Trim(paramBase)]; }
                    catch
                    {
                      try { param = elementType.ParametersMap[Strings.Trim(paramBase)]; }
                      catch
                      {
                        param = null;
                      }
                    }

                    break;
                  }
                }

                // A null temp reaches GetParameterInformation, which returns an empty string for
                // it, so the quoted token is replaced by nothing.
                temp = param;
              }
            }

            (string, Business.ProductToScanResult.ScanResult) paramInfo = GetParameterInformation(temp, m_doc, category, p.ProductCondition);
            // Source is overwritten on each pass, so the last token decides the product's source.
            p.Source = paramInfo.Item2;
            // Every quoted copy of the token is replaced at once, so if the token list repeats a
            // name, the later pass finds nothing left to replace.
            LookUpVal = LookUpVal.Replace("'" + token + "'", paramInfo.Item1);
          }
          Expression theResult = new Expression(LookUpVal);
          p.Quantity = Utils.Formatting.myCStr(Math.Round(Utils.Formatting.myCDec(theResult.Evaluate()), 3));
        }
        catch { p.Quantity = "1"; }
        // An explicit unit always wins. Otherwise the formula as written, without its quotes,
        // picks LF, SF or CF, and anything else falls back to EA.
        if (LookUpUnit != "") { p.Unit = LookUpUnit; }
        else { switch (LookUpFormula.Trim('\'')) { case "Length": p.Unit = "LF"; break; case "Area": p.Unit = "SF"; break; case "Volume": p.Unit = "CF"; break; default: p.Unit = "EA"; break; } }
        // The same product instance passed in is changed and returned.
        return p;
      }

      /// <summary>
      /// Like GetElementValue, but material area and volume come from material m. An expression
      /// error leaves Quantity "1", as there.
      /// </summary>
      public static Business.Product GetMaterialValue(Business.Product p, string LookUpVal, string LookUpUnit, ref Document m_doc, Element e, Material m, string category)
      {
        // Compared with GetElementValue, the bare tokens Area and Volume come from material m. A
        // failed lookup of any other token sets the whole formula to "1", and the result is
        // rounded to two decimals instead of three.
        p.Source = Business.ProductToScanResult.ScanResult.unspecified;
        string LookUpFormula = LookUpVal;
        ElementId id = m.Id;
        var spl = Utils.Formatting.regexTheString(LookUpVal);
        foreach (string token in spl)
        {
          // Area and Volume bypass GetParameterInformation, so they are converted to project units
          // here. For example, "'Area' * 1.1" with 50 units of the material's area becomes "50 *
          // 1.1" and evaluates to 55.
          switch (token)
          {
            case "Area":
              double dArea = e.GetMaterialArea(id, false);
              LookUpVal = LookUpVal.Replace("'" + token + "'", Utils.Conversion.AutoConvertValueUnitFromInternalToProjectSetting(dArea, SpecTypeId.Area, m_doc).ToString());
              p.Source = Business.ProductToScanResult.ScanResult.material;
              break;
            case "Volume":
              LookUpVal = LookUpVal.Replace("'" + token + "'", Utils.Conversion.AutoConvertValueUnitFromInternalToProjectSetting(e.GetMaterialVolume(id), SpecTypeId.Volume, m_doc).ToString());
              p.Source = Business.ProductToScanResult.ScanResult.material;
              break;
            default:
              // A throw while resolving a non-material token, such as from an element without a
              // category in the alias search, is handled by the catch below.
              try
              {
                Parameter temp;
                try
                {
                  temp = e.ParametersMap[token];
                }
                catch
                {
                  ElementId elementId = e.GetTypeId();
                  ElementType elementType = m_doc.GetElement(elementId) as ElementType;
                  try { temp = elementType.ParametersMap[token]; }
                  catch
                  {
                    Parameter param = null;

                    var aliases = ParameterAliasManager.GetParameterAliasesByComponentName(e.Category.Name);
                    foreach (DataRow row in aliases.Rows)
                    {
                      // This is to allow for wildcard charaters
                      string aliasIn = Convert.ToString(row["ParameterAlias_Alias"]).ToLower();
                      Regex rg = new Regex("^" + Regex.Escape(aliasIn).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);

                      if (rg.IsMatch(token))
                      {
                        string paramBase = Convert.ToString(row["ParameterAlias_Parameter"]);
                        try { param = e.ParametersMap[Strings.Trim(paramBase)]; }
                        catch
                        {
                          try { param = elementType.ParametersMap[Strings.Trim(paramBase)]; }
                          catch
                          {
                            param = null;
                          }
                        }

                        break;
                      }
                    }

                    temp = param;
                  }
                }

                (string, Business.ProductToScanResult.ScanResult) paramInfo = GetParameterInformation(temp, m_doc, category, p.ProductCondition);
                LookUpVal = LookUpVal.Replace("'" + token + "'", paramInfo.Item1);

                p.Source = paramInfo.Item2;
              }
              catch { LookUpVal = "1"; p.Source = Business.ProductToScanResult.ScanResult.error; }
              break;
          }
        }

        // Evaluation has its own try because failures in token lookup are already handled inside
        // the loop.
        try
        {
          Expression theResult = new Expression(LookUpVal);
          p.Quantity = Utils.Formatting.myCStr(Math.Round(Utils.Formatting.myCDec(theResult.Evaluate()), 2));
        }
        catch { p.Quantity = "1"; }
        if (LookUpUnit != "") { p.Unit = LookUpUnit; }
        else { switch (LookUpFormula.Trim('\'')) { case "Length": p.Unit = "LF"; break; case "Area": p.Unit = "SF"; break; case "Volume": p.Unit = "CF"; break; default: p.Unit = "EA"; break; } }
        return p;
      }
    }
    
    /// <summary>
    /// Starts from an empty value with an unspecified source, reads the parameter by storage type
    /// or as a raw string, and then tries unit conversion. cond is only read on the Double path,
    /// where ScanGeometry needs it to be non-null.
    /// </summary>
    internal static (string, Business.ProductToScanResult.ScanResult) GetParameterInformation(Parameter para, Document document, string category, Business.Condition cond)
    {
      (string, Business.ProductToScanResult.ScanResult) result = ("", Business.ProductToScanResult.ScanResult.unspecified);
      if (isAWellFormedParameter(para))
      {
        // Appropriate Storage Type being Used
        result = Deliverable.UseStorageValue(para, ref document, category, cond, result.Item1);
      }
      else
      {
        // Not a Storage Type (Which should means it is a raw parameter value)
        result = Deliverable.UseRawParamValue(para, result.Item1);
      }

      // Conversion is attempted on every branch, so raw string text that parses as a number is
      // also converted using the parameter's spec when the parameter has a definition.
      return Utility.ConvertToMetric(para, ref document, result);
    }

    

    /// <summary>
    /// A parameter qualifies only if it exists, has a definition, and that definition has a
    /// non-empty name.
    /// </summary>
    static bool isAWellFormedParameter(Parameter para)
    {
      return para != null && para.Definition != null && string.IsNullOrEmpty(para.Definition.Name) == false;
    }

    /// <summary>
    /// Material handling applies when the element has materials and Value contains "Material", or
    /// when Value ends with "--force materials"; a trailing "--omit materials" overrides both. For
    /// example, "Brick --force materials" on an element with no materials returns true, and
    /// ScanMaterial then finds no match and falls back to geometry. The Contains test is
    /// case-sensitive.
    /// </summary>
    static bool shouldHandleAsMaterial(Business.Condition cond, ICollection<ElementId> matIds)
    {
      bool hasMatSel = matIds.Count > 0;
      bool isMatCond = cond != null && cond.Value != null && cond.Value.Contains("Material");
      bool forceMaterials = cond != null && cond.Value != null && cond.Value.EndsWith("--force materials");
      bool omitMaterials = cond != null && cond.Value != null && cond.Value.EndsWith("--omit materials");

      return ((hasMatSel && isMatCond) || forceMaterials) && !omitMaterials;
    }

    /// <summary>
    /// For example, U = 1.5 and V = 2 give "(1.5,2)".
    /// </summary>
    static string PointString(UV p)
    {
      return string.Format("({0},{1})",
        RealString(p.U),
        RealString(p.V));
    }

    static string PointString(XYZ p)
    {
      return string.Format("({0},{1},{2})",
        RealString(p.X),
        RealString(p.Y),
        RealString(p.Z));
    }

    /// <summary>
    /// Keeps at most two decimals and drops trailing zeros, so 3.14159 gives "3.14" and 2.0 gives
    /// "2". The decimal separator follows the current culture.
    /// </summary>
    public static string RealString(double a)
    {
      return a.ToString("0.##");
    }

    /// <summary>
    /// Only exactly 1 gets no suffix, so 0 items still read as plural.
    /// </summary>
    static string PluralSuffix(int n)
    {
      return 1 == n ? "" : "s";
    }

    /// <summary>
    /// Pairs with a stem such as "entit", giving "entity" for 1 and "entities" otherwise.
    /// </summary>
    static string PluralSuffixY(int n)
    {
      return 1 == n ? "y" : "ies";
    }

    /// <summary>
    /// For example, Min (0,0) and Max (1,2) give "((0,0),(1,2))".
    /// </summary>
    static string BoundingBoxString(BoundingBoxUV bb)
    {
      return string.Format("({0},{1})",
        PointString(bb.Min),
        PointString(bb.Max));
    }

    static string BoundingBoxString(BoundingBoxXYZ bb)
    {
      return string.Format("({0},{1})",
        PointString(bb.Min),
        PointString(bb.Max));
    }

    /// <summary>
    /// A null box prints as "&lt;null&gt;" instead of throwing.
    /// </summary>
    static string BoundingBoxString2(BoundingBoxXYZ bb)
    {
      return null == bb
        ? "<null>"
        : BoundingBoxString(bb);
    }

    /// <summary>
    /// AngleTo returns a value from 0 to π, and the test is strict. For example, direction (1,-1,0)
    /// sits exactly 45 degrees from -Y and does not count as south-facing.
    /// </summary>
    static bool IsSouthFacing(XYZ direction)
    {
      double angle = direction.AngleTo(-XYZ.BasisY);
      return Math.Abs(angle) < Math.PI / 4.0;
    }

    /// <summary>
    /// Walls without a curve location fall through and return straight up (BasisZ).
    /// </summary>
    static XYZ GetExteriorWallDirection(Wall wall)
    {
      // Use the location curve to work out the relative exterior direction,
      // and invert it when the wall is flipped

      XYZ wallDirection = XYZ.BasisZ;

      LocationCurve curve = wall.Location as LocationCurve;
      if (curve != null)
      {
        var wallCurve = curve.Curve;
        XYZ curveDirection = XYZ.BasisX;

        if (wallCurve is Autodesk.Revit.DB.Line)
        {
          // Looks like the Curve.Direction property exists, but it's
          // marked as obsolete in favour of
          // Line.Direction, which doesn't exist in the 2013 API...
          curveDirection = wallCurve.ComputeDerivatives(0, true).BasisX.Normalize();
        }
        else
        {
          // For other curve types use the normalized vector
          // from the start point to the end point.

          curveDirection =  (wallCurve.GetEndPoint(1) - wallCurve.GetEndPoint(0)).Normalize();
        }

        // Crossing Z with the curve direction turns it 90 degrees counterclockwise in plan. For
        // example, a curve along +X gives +Y, and a flipped wall gets -Y.
        wallDirection = XYZ.BasisZ.CrossProduct(curveDirection);

        if (wall.Flipped)
        {
          wallDirection = -wallDirection;
        }
      }
      return wallDirection;

    }

    /// <summary>
    /// The loop replaces result on each interior side face, so the returned Max comes from the UV
    /// box of the last face read. If there are no faces, or the first face throws, the Max of a
    /// newly constructed box is returned.
    /// </summary>
    static UV GetCombinedSideFaceLengths(HostObject obj)
    {
      BoundingBoxUV result = new BoundingBoxUV();
      try
      {
        IList<Reference> sides = HostObjectUtils.GetSideFaces(obj, ShellLayerType.Interior);
        foreach (Reference r in sides)
        {
          Face face = obj.GetGeometryObjectFromReference(r) as Face;
          result = face.GetBoundingBox();
          double maxU = result.Max.U;
          double minU = result.Min.U;
          double maxV = result.Max.V;
          double minV = result.Min.V;
        }
      }
      catch
      {
        //no need to do anything here, just absorb the error
      }

      return result.Max;
    }

    /// <summary>
    /// Works like GetCombinedSideFaceLengths: the returned Max comes from the last top face's UV
    /// box.
    /// </summary>
    static UV GetCombinedTopFaceLengths(HostObject obj)
    {
      BoundingBoxUV result = new BoundingBoxUV();
      try
      {
        IList<Reference> top = HostObjectUtils.GetTopFaces(obj);
        foreach (Reference r in top)
        {
          Face face = obj.GetGeometryObjectFromReference(r) as Face;
          result = face.GetBoundingBox();
          double maxU = result.Max.U;
          double minU = result.Min.U;
          double maxV = result.Max.V;
          double minV = result.Min.V;
        }
      }
      catch
      {
        //no need to do anything here, just absorb the error
      }

      return result.Max;
    }


    /// <summary>
    /// Returns the chord from the curve's start point to its end point; for example, (0,0,0) to
    /// (3,4,0) gives (3,4,0).
    /// </summary>
    static XYZ DifferenceBetweenVectors(Autodesk.Revit.DB.Curve curve)
    {
      XYZ endpt0 = curve.GetEndPoint(0);
      XYZ endpt1 = curve.GetEndPoint(1);
      double angleUsingDotProduct = endpt0.AngleTo(endpt1);
      XYZ vectorOfTheCurve = endpt1 - endpt0;
      XYZ referenceAxis1 = XYZ.BasisX;
      angleUsingDotProduct = referenceAxis1.AngleTo(vectorOfTheCurve);
      XYZ referencePlaneNormal = XYZ.BasisZ;
      angleUsingDotProduct = referenceAxis1.AngleOnPlaneTo(vectorOfTheCurve, referencePlaneNormal);
      return vectorOfTheCurve;
    }

    /// <summary>
    /// Lists locked dimensions in a TaskDialog. A dimension with zero segments is listed when the
    /// whole dimension is locked, and a multi-segment dimension is listed once per locked segment.
    /// Each entry repeats the dimension id and all its reference names, and i numbers the entries
    /// across the whole document.
    /// </summary>
    static void getConstraints(Document doc)
    {
      string constraints = "";
      int i = 1;
      foreach (Dimension dimension in new FilteredElementCollector(doc).OfClass(typeof(Dimension)).Cast<Dimension>())
      {
        if (dimension.NumberOfSegments == 0 && dimension.IsLocked)
        {
          constraints = constraints + i + ": id = " + dimension.Id.IntegerValue.ToString() + " " + getReferenceNames(doc, dimension.References) + Environment.NewLine;
          i++;
        }
        else if (dimension.NumberOfSegments > 1)
        {
          foreach (DimensionSegment segment in dimension.Segments)
          {
            if (segment.IsLocked)
            {
              constraints = (constraints + i + ": id = " + dimension.Id.IntegerValue.ToString() + " " + getReferenceNames(doc, dimension.References) + " - segment" + Environment.NewLine);
              i++;
            }
          }
        }
      }
      // With no entries, a fixed message replaces the empty text so the dialog still says
      // something.
      if (constraints == "") constraints = "No locked dimensions";
      var dialog = new TaskDialog("Locked Dimensions");
      dialog.MainContent = constraints;
      dialog.Show();
    }

    /// <summary>
    /// Keeps the first three parts of the four-part assembly version, so a.b.c.d becomes "a.b.c".
    /// </summary>
    static string GetAssemblyVersionShort()
    {
      string assemblyVersionFull = Assembly.GetExecutingAssembly().GetName().Version.ToString();
      string[] parts = Regex.Split(assemblyVersionFull, "\\.");
      return parts[0] + "." + parts[1] + "." + parts[2];
    }

    /// <summary>
    /// Each referenced element adds "(Category) Name &amp; ", or just "Name &amp; " when it has no
    /// category, and the trailing " &amp; " is then cut off. For example, the result can read
    /// "(Walls) Basic Wall &amp; (Grids) 1". An empty array leaves "", and Remove(-3) then throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    static string getReferenceNames(Document doc, ReferenceArray ra)
    {
      string returnValue = "";
      foreach (Reference r in ra)
      {
        Element e = doc.GetElement(r);
        if (e.Category != null) returnValue = returnValue + "(" + e.Category.Name + ") ";
        returnValue = returnValue + e.Name + " & ";
      }
      returnValue = returnValue.Remove(returnValue.Length - 3);
      return returnValue;
    }

    /// <summary>
    /// Returns the fixed text "#0.00" for any element passed in.
    /// </summary>
    static string GetFloorArea(Element fl)
    {
      return "#0.00";
    }

    internal static double GetWallLength(Element wa)
    {
      // Locate the straight end point of the wall for a flush wall
      // Get the particular value through math for the straightened coordinates to get the length, as revit takes more into account than just
      // the straight coordinate values.

      LocationCurve locWallCurve = wa.Location as LocationCurve;
      XYZ CurveStartPoint = locWallCurve.Curve.GetEndPoint(0);
      XYZ CurveEndPoint = locWallCurve.Curve.GetEndPoint(1);

      // This is the straight-line distance in internal units, so end points (0,0,0) and (3,4,0)
      // give 5, and an arc wall gives its chord. An element without a LocationCurve makes the cast
      // null and the call above throws.
      double wallLength = CurveEndPoint.DistanceTo(CurveStartPoint);

      return wallLength;


    }


    /// <summary>
    /// Gets the length of a wall from the end points of its location curve, rounded up
    /// </summary>
    internal static string GetRoundedLength(Element e)
    {
      LocationCurve locWallCurve = e.Location as LocationCurve;
      XYZ CurveStartPoint = locWallCurve.Curve.GetEndPoint(0);
      XYZ CurveEndPoint = locWallCurve.Curve.GetEndPoint(1);

      double wallLength = CurveEndPoint.DistanceTo(CurveStartPoint);

      // Rounds up to a whole unit before formatting, so 12.01 becomes "13.00" and exactly 12 stays
      // "12.00".
      return Math.Ceiling(wallLength).ToString("0.00");

    }


    static string GetSwing(Element e)
    {
      // LookupParameter returns null when no parameter is named "Swing", and AsString then throws.
      string s = e.LookupParameter("Swing").AsString();
      return s;
    }

    /// <summary>
    /// The function is read from the wall's type rather than the instance, and the integer is cast
    /// to a WallFunction name such as Interior or Exterior.
    /// </summary>
    static string GetWallFunction(Element e, Document doc)
    {
      var wallTypeId = e.GetTypeId();
      var wallType = doc.GetElement(wallTypeId) as ElementType;
      Parameter pFunction = wallType.get_Parameter(BuiltInParameter.FUNCTION_PARAM);

      return ((WallFunction)pFunction.AsInteger()).ToString();
    }

    /// <summary>
    /// Returns the instance's function as integer text; a missing parameter is caught and gives an
    /// empty string.
    /// </summary>
    static string GetDoorFunction(Element e)
    {
      var doorFunction = string.Empty;

      try
      {
        Parameter pFunction = e.get_Parameter(BuiltInParameter.FUNCTION_PARAM);
        doorFunction = pFunction.AsInteger().ToString();
      }
      catch
      {

      }

      return doorFunction;
    }

    /// <summary>
    /// Returns the family's name rather than the type's name; an element that is not a
    /// FamilyInstance makes the cast null and the property access throws.
    /// </summary>
    static string GetFamilyType(Element e)
    {
      var famInst = e as FamilyInstance;

      string famType = famInst.Symbol.Family.Name;
      return famType;
    }

    /// <summary>
    /// Any integer is cast to WallFunction, and a value outside the enum prints as its digits.
    /// </summary>
    static string GetFunction(Parameter p)
    {
      return ((WallFunction)p.AsInteger()).ToString();
    }

    /// <summary>
    /// Maps selected integer parameters to readable names; category is compared ignoring case, but
    /// parameter names must match exactly. For walls, "Location Line" uses WallLocationLine, so 0
    /// gives "WallCenterline". Any other wall parameter leaves the switch for the Function and
    /// Structural Usage checks below. For doors, Function 0 gives "Interior" and 1 gives
    /// "Exterior". Every other case returns empty, which makes UseStorageValue fall back to the
    /// plain integer.
    /// </summary>
    static string GetEnumVal(Parameter p, string category)
    {
      switch (category.ToLower())
      {
        case "walls":
          if (p.Definition.Name == "Location Line")
          {
            WallLocationLine tVal = (WallLocationLine)p.AsInteger();
            return tVal.ToString();
          }
          else
            break;
        case "doors":
          if (p.Definition.Name == "Function")
          {
            try
            {
              if (p.AsInteger().ToString() == "0")
                return "Interior";
              else if (p.AsInteger().ToString() == "1")
                return "Exterior";
            }
            catch
            {
              return string.Empty;
            }
          }
          return string.Empty;
        default:
          return string.Empty;
      }
      if (p.Definition.Name == "Function")
      {
        WallFunction tVal = (WallFunction)p.AsInteger();
        return tVal.ToString();
      }

      if (p.Definition.Name == "Structural Usage")
      {
        StructuralWallUsage tVal = (StructuralWallUsage)p.AsInteger();
        return tVal.ToString();
      }

      return string.Empty;
    }



    /// <summary>
    /// Returns only the integer text, with no enum name.
    /// </summary>
    static string GetStrUsage(Parameter p)
    {
      // Structural Usage
      return p.AsInteger().ToString();
    }

    /// <summary>
    /// Creates ScopeBox utility class used in QuaveVex.Revit.XRAY
    /// https://thebuildingcoder.typepad.com/blog/2013/10/trimming-a-section-box-to-a-scope-box.html#4
    /// </summary>
    class ScopeBox
    {
      /// <summary>
      /// Tolerance for IsAlmostZero and IsPerpendicular; it is compared with raw coordinates and
      /// unnormalized dot products.
      /// </summary>
      const double _eps = 1.0e-9;

      static bool IsAlmostZero(double a)
      {
        return _eps > Math.Abs(a);
      }
      static bool IsVertical(XYZ v)
      {
        return IsAlmostZero(v.X) && IsAlmostZero(v.Y);
      }
      /// <summary>
      /// The dot product is not normalized, so for two 10-foot vectors it must be below 1e-9 to
      /// count as perpendicular, which is far stricter than for unit vectors.
      /// </summary>
      static bool IsPerpendicular(XYZ v, XYZ w)
      {
        double vlen = v.GetLength();
        double wlen = w.GetLength();
        double dot = Math.Abs(v.DotProduct(w));
        return _eps < vlen && _eps < wlen && _eps > dot;
      }
      static double SignedParallelipedVolume(
        XYZ a,
        XYZ b,
        XYZ c)
      {
        // This is the scalar triple product (a × b) · c; for example, X, Y and Z give 1, so
        // IsRightHanded is true.
        return a.CrossProduct(b).DotProduct(c);
      }
      static bool IsRightHanded(
        XYZ a,
        XYZ b,
        XYZ c)
      {
        return 0 < SignedParallelipedVolume(a, b, c);
      }

      /// <summary>
      /// The first edge's start point becomes the origin and the edge itself becomes v1. The next
      /// two edges touching that origin become v2 and v3, and the three are put in right-handed
      /// order. The transform uses the normalized vectors as its bases, Min is zero, and Max is set
      /// to the sum of the three edge vectors.
      /// </summary>
      static BoundingBoxXYZ GetScopeBoxBoundingBox(
        Element scopeBox)
      {
        Document doc = scopeBox.Document;
        Autodesk.Revit.ApplicationServices.
          Application app = doc.Application;

        Options opt = app.Create.NewGeometryOptions();
        GeometryElement geo = scopeBox.get_Geometry(opt);

        int nLines = geo.Count();

        // Anything other than twelve geometry objects is rejected before any edges are read.
        if (12 != nLines)
        {
          throw new ArgumentException("Expected exactly 12 lines in scope box geometry");
        }

        // Determine origin and S, T and U vectors 
        // of transformation basis.

        XYZ o = null;
        XYZ v1 = null;
        XYZ v2 = null;
        XYZ v3 = null;

        foreach (GeometryObject obj in geo)
        {
          // Debug.Assert only runs in debug builds; in release, a non-line object makes line null
          // and GetEndPoint throws.
          Debug.Assert(obj is Line,
            "expected only lines in scope box geometry");

          Line line = obj as Line;
          XYZ s = line.GetEndPoint(0);
          XYZ e = line.GetEndPoint(1);
          XYZ v = e - s;

          // If this is the first line, store it and go on:

          if (null == o)
          {
            // The first edge sets the origin, and every later edge is tested against this point.
            o = s;
            v1 = v;
            continue;
          }

          // Check for the next two lines sharing 
          // a common endpoint with the previous ones

          if (s.IsAlmostEqualTo(o)
            || e.IsAlmostEqualTo(o))
          {
            // Make sure that looks like we expect:

            // The third vector should be the 
            // negated start point.

            if (e.IsAlmostEqualTo(o))
            {
              // An edge that ends at the origin is reversed so that every basis vector points away
              // from the origin.
              v = v.Negate();
            }

            // Make sure things are orthogonal:

            if (null == v2)
            {
              // This is the second line 
              // orthogonal to the first.

              Debug.Assert(IsPerpendicular(v1, v),
                "expected orthogonal lines in scope box geometry");

              v2 = v;
              continue;
            }

            Debug.Assert(null == v3,
              "expected exactly three orthogonal lines to originate in one point");

            // This is the third orthogonal line.
            // Make sure things are orthogonal:

            Debug.Assert(IsPerpendicular(v1, v),
              "expected orthogonal lines in scope box geometry");

            Debug.Assert(IsPerpendicular(v2, v),
              "expected orthogonal lines in scope box geometry");

            v3 = v;

            // Check for right-handedness and flip
            // axes if necessary:

            if (!IsRightHanded(v1, v2, v3))
            {
              // Swapping v2 and v3 turns a left-handed set into a right-handed one, so the
              // transform's Z basis follows the right-hand rule.
              XYZ tmp = v3;
              v3 = v2;
              v2 = tmp;
            }

            break;
          }
        }

        Transform t = Transform.Identity;
        t.Origin = o;
        t.BasisX = v1.Normalize();
        t.BasisY = v2.Normalize();
        t.BasisZ = v3.Normalize();
        Debug.Assert(t.IsConformal,
          "expected resulting transform to be conformal");

        // Create bounding box:

        BoundingBoxXYZ bb = new BoundingBoxXYZ();
        bb.Transform = t;
        bb.Min = XYZ.Zero;
        bb.Max = v1 + v2 + v3;
        return bb;
      }
      /// <summary>
      /// The origin is the lower end of the vertical edge nearest a target point placed far along
      /// viewdirTowardViewer; s is that edge pointing up, and w and t are the two horizontal edges
      /// at that corner. Ordering them right-handed as (w, t, s) makes the box's Z axis vertical.
      /// </summary>
      static BoundingBoxXYZ GetSectionBoundingBoxFromScopeBox(
        Element scopeBox,
        XYZ viewdirTowardViewer)
      {
        Document doc = scopeBox.Document;
        Autodesk.Revit.ApplicationServices.Application app = doc.Application;

        // Passing null asks for the scope box's model extents, which only serve here to size the
        // distance to the target.
        BoundingBoxXYZ bb = scopeBox.get_BoundingBox(null);


        XYZ scopeBoxLengthVector = bb.Max - bb.Min;
        double scopeBoxLength = scopeBoxLengthVector.GetLength();

        // Extend distance for target point taken from our first
        // prototype based on experimental observation:

        XYZ target = bb.Min
          + 10 * scopeBoxLength * viewdirTowardViewer;

        Options opt = app.Create.NewGeometryOptions();
        GeometryElement geo = scopeBox.get_Geometry(opt);

        int nLines = geo.Count();

        if (12 != nLines)
        {
          throw new ArgumentException("Expected exactly 12 lines in scope box geometry");
        }

        // Determine lower point nearest to target
        // and vertical S vector.

        double smindist = double.MaxValue;

        XYZ o = null;
        XYZ s = null;

        XYZ w = null;
        XYZ t = null;

        foreach (GeometryObject obj in geo)
        {
          Debug.Assert(obj is Line,
            "expected only lines in scope box geometry");

          Line line = obj as Line;
          XYZ p = line.GetEndPoint(0);
          XYZ q = line.GetEndPoint(1);
          XYZ pq = q - p;

          if (IsVertical(pq))
          {
            // Vertical edges are turned to point upward, so p is always the lower end point.
            if (q.Z < p.Z)
            {
              p = q;
              pq = pq.Negate();
            }

            // Keeps the lowest corner closest to the target, with its upward edge as s.
            if (p.DistanceTo(target) < smindist)
            {
              o = p;
              smindist = o.DistanceTo(target);
              s = pq;
            }
          }
        }

        // Determine the two horizontal vectors,

        foreach (GeometryObject obj in geo)
        {
          Line line = obj as Line;
          XYZ p = line.GetEndPoint(0);
          XYZ q = line.GetEndPoint(1);
          XYZ pq = q - p;

          if (IsVertical(pq))
          {
            // ignore vertical line
          }
          else if (p.IsAlmostEqualTo(o)
            || q.IsAlmostEqualTo(o))
          {
            // Make sure that looks like we expect:

            // The third vector should be the 
            // negated start point.

            if (q.IsAlmostEqualTo(o))
            {
              // Reversed so that the horizontal vector points away from the chosen corner.
              pq = pq.Negate();
            }

            // Make sure things are orthogonal:

            if (null == w)
            {
              // This is the second line 
              // orthogonal to the vertical one.

              Debug.Assert(IsPerpendicular(s, pq),
                "expected orthogonal lines in scope box geometry");

              w = pq;
              continue;
            }

            Debug.Assert(null == t,
              "expected exactly three orthogonal lines to originate in one point");

            // This is the third orthogonal line.
            // Make sure things are orthogonal:

            Debug.Assert(IsPerpendicular(s, pq),
              "expected orthogonal lines in scope box geometry");

            Debug.Assert(IsPerpendicular(w, pq),
              "expected orthogonal lines in scope box geometry");

            t = pq;

            // Check for right-handedness and swap
            // axes if necessary:

            if (!IsRightHanded(w, t, s))
            {
              // Swapping w and t gives right-handed order with s as the third axis, so the box's
              // vertical direction stays Z.
              XYZ tmp = w;
              w = t;
              t = tmp;
            }

            break;
          }
        }

        Transform transformation = Transform.Identity;
        transformation.Origin = o;
        transformation.BasisX = w.Normalize();
        transformation.BasisY = t.Normalize();
        transformation.BasisZ = s.Normalize();
        Debug.Assert(transformation.IsConformal,
          "expected resulting transform to be conformal");

        // Create bounding box:

        bb = new BoundingBoxXYZ();
        bb.Transform = transformation;
        bb.Min = XYZ.Zero;
        bb.Max = w + t + s;
        return bb;
      }
    }
  }
}
