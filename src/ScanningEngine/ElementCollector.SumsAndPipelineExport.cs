/*
 * Collapses scanned product rows into quantity totals, tags products with the MEP space that
 * contains their element, and hands the result to the pipeline export. SumProducts groups products
 * on an eight-field key. It sums and rounds them within each condition, then merges the rounded
 * rows across conditions, and it replaces Products with the merged rows. GetOptionInformation
 * writes space names into OptionGroup and OptionName, which are part of that grouping key, so
 * setting them before summing keeps rows from different spaces apart. PipelineExport reads asset
 * fields stored on the project information element, uploads or saves the scan, and appends any
 * failure to a text log.
 */
using ClosedXML.Excel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using System.Text;
using QuaveVex.Revit.XRAY.Business;
using System.ComponentModel;
using System.Windows.Forms;
using Formatting = QuaveVex.Revit.XRAY.Helpers.Utils.Formatting;
using Autodesk.Revit.DB;
using QuaveVex.Revit.XRAY.API.Models;


namespace QuaveVex.Revit.XRAY.ScanningEngine
{
    public partial class ElementCollector
    {
        /// <summary>
        /// Builds one total per grouping key in two passes, reusing and mutating existing Product
        /// objects as the summed rows instead of creating new ones.
        /// </summary>
        public void SumProducts(ref Document _doc)
        {
            // Distinct conditions by Id, in order of first appearance. When several products carry
            // different Condition objects with the same Id, the first one seen supplies the
            // rounding value.
            List<Condition> lstCnd = new List<Condition>();

            foreach (Product prd in Products)
            {
                IEnumerable<Condition> x = from cnd in lstCnd
                                           where prd.ProductCondition.Id == cnd.Id
                                           select cnd;
                if (x.Count() < 1)
                {
                    lstCnd.Add(prd.ProductCondition);
                }
            }

            // Unlike condition and component rounding, this value is used directly as a decimal
            // count, and 0 means round up to a whole number.
            int globalRounding = Properties.Settings.Default.GlobalRoundingValue;
            List<Product> summedPerCondition = new List<Product>();
            foreach (Condition cnd in lstCnd)
            {
                int conditionRounding = cnd.Round;
                int componentRounding = 0;
                var _componentId = 0;
                // Ids are compared as text, and the first matching active-condition row supplies
                // the component id.
                foreach (System.Data.DataRow row in App.thisApp.dtActiveConditions.Rows)
                {
                    if (row["Conditions_Id"].ToString() == cnd.Id.ToString())
                    {
                        _componentId = Convert.ToInt32(row["Components_Id"]);
                        break;
                    }
                }
                // If no component row matches, componentRounding stays 0 and the global setting applies.
                foreach (System.Data.DataRow row in App.thisApp.dtComponents.Rows)
                {
                    if (row["Components_Id"].ToString() == _componentId.ToString())
                    {
                        componentRounding = Convert.ToInt32(row["Components_Round"]);
                        break;
                    }
                }
                 
                // Products sharing the key but differing in any other field are merged, and the
                // other fields come from the group's first product.
                var u = from prd in Products.ToList()
                        where prd.ProductCondition.Id == cnd.Id
                        group prd by new
                        {
                            prd.Category,
                            prd.Name,
                            prd.Desc,
                            prd.Unit,
                            prd.ParameterName,
                            prd.ParameterValue,
                            prd.OptionGroup,
                            prd.OptionName
                        };
                foreach (var result in u)
                {

                    // Quantity is text parsed with the current culture. A null quantity counts as
                    // 0, and non-numeric text throws.
                    double sum = result.Select<Product, double>(prdTmp => Convert.ToDouble(prdTmp.Quantity)).Sum();
                    // The group's first product becomes the summed row, so its Quantity, UniqueIds
                    // and UniqueId are overwritten in place.
                    Product item = result.ToList()[0];
                    item.Quantity = Convert.ToString(sum);
                    // Precedence is condition rounding, then component rounding, then the global
                    // setting. For condition or component values, 1 means ceiling to a whole
                    // number and n above 1 means n-1 decimals. For example, Round 3 turns 2.456
                    // into 2.46, and Round 1 turns it into 3. Math.Round sends midpoints to the
                    // even digit by default.
                    if (conditionRounding != 0)
                    {
                        if (conditionRounding == 1)
                        {
                            item.Quantity = Formatting.myCStr(Math.Ceiling(Convert.ToDouble(item.Quantity)));
                        }
                        else
                        {
                            item.Quantity = Formatting.myCStr(Math.Round(Convert.ToDouble(item.Quantity), (conditionRounding - 1)));
                        }
                    }
                    else if (componentRounding != 0)
                    {
                        if (componentRounding == 1)
                        {
                            item.Quantity = Formatting.myCStr(Math.Ceiling(Formatting.myCDec(Convert.ToDouble(item.Quantity))));
                        }
                        else
                        {
                            item.Quantity = Formatting.myCStr(Math.Round(Formatting.myCDec(Convert.ToDouble(item.Quantity)), (componentRounding - 1)));
                        }
                    }
                    else
                    {
                        // Example: with no condition or component rounding, global 0 turns 4.01
                        // into 5, and global 2 turns 4.016 into 4.02.
                        if (globalRounding == 0)
                        {
                            item.Quantity = Formatting.myCStr(Math.Ceiling(Formatting.myCDec(Convert.ToDouble(item.Quantity))));
                        }
                        else
                        {
                            item.Quantity = Formatting.myCStr(Math.Round(Formatting.myCDec(Convert.ToDouble(item.Quantity)), globalRounding));
                        }
                    }
                    // The reused item is itself a group member, so its own id is added to its list
                    // along with every other member's.
                    foreach (Product uTmp in result)
                    {
                        item.UniqueIds.Add(uTmp.UniqueId);
                    }
                    // Joins member ids with ';' and trims the trailing separator. A group is never
                    // empty, so the string is never empty. Ids 101 and 205 give "101;205".
                    List<string> uLst = result.Select(prdTmp => prdTmp.UniqueId).ToList();
                    string uStr = "";
                    foreach (string uTmp in uLst) { uStr += uTmp; uStr += ";"; };
                    uStr = uStr.Substring(0, uStr.Length - 1);
                    item.UniqueId = uStr;
                    summedPerCondition.Add(item);
                }
            }
            
           
            List<Product> summedAcrossConditions = new List<Product>();

            // A second merge across conditions: rows from different conditions with the same key
            // are summed without further rounding, so the total can carry more decimals than any
            // single rounded row. The merged row takes the element ids of every row.
            var v = from prd in summedPerCondition.ToList()
                    group prd by new
                    {
                        prd.Category,
                        prd.Name,
                        prd.Desc,
                        prd.Unit,
                        prd.ParameterName,
                        prd.ParameterValue,
                        prd.OptionGroup,
                        prd.OptionName
                    };
            foreach (var result in v)
            {
                double sum = result.Select<Product, double>(prdTmp => Convert.ToDouble(prdTmp.Quantity)).Sum();
                // The first row already holds its own ids, which is why only the remaining rows
                // are appended below. Starting from the first row would duplicate its ids.
                Product item = result.ToList()[0];
                item.Quantity = Convert.ToString(sum);
                foreach (Product uTmp in result.Skip(1))
                {
                    item.UniqueIds.AddRange(uTmp.UniqueIds);
                    // Rows with UniqueId "101;205" and "330" merge into "101;205;330".
                    item.UniqueId += ";" + uTmp.UniqueId;
                }
                summedAcrossConditions.Add(item);
            }

            // Products is replaced by the merged rows, while FullProducts is not cleared, so each
            // call adds its rows after whatever it already held.
            Products = new Products();
            foreach (Product prd in summedAcrossConditions)
            {
                Products.Add(prd);
                FullProducts.Add(prd);
            }
        }
            
        /// <summary>
        /// For each MEP space, finds the elements whose bounding boxes intersect the space's box,
        /// and tags the products pointing at those elements with the space name.
        /// </summary>
        public void GetOptionInformation(ref Document _doc)
        {
            FilteredElementCollector col = new FilteredElementCollector(_doc);
            IList<Element> rooms = col.OfCategory(BuiltInCategory.OST_MEPSpaces).ToElements();

            foreach (Element room in rooms)
            {
                // A null view gives the box in model coordinates.
                BoundingBoxXYZ bb = room.get_BoundingBox(null);
                // An unplaced or unbounded space has no bounding box and holds no element.
                if (bb == null) continue;
                Outline outLin = new Outline(bb.Min, bb.Max);
                // This tests box overlap, not true containment. An element near or across a
                // boundary can match several spaces, and the last space in collection order
                // overwrites the earlier names. The space itself also passes its own filter.
                BoundingBoxIntersectsFilter insidefilter = new BoundingBoxIntersectsFilter(outLin);

                FilteredElementCollector boxCollector = new FilteredElementCollector(_doc);
                IList<Element> elementsInBox = boxCollector.WherePasses(insidefilter).ToElements();

                // Every product is checked against every element in the box, so cost grows with
                // products times elements for each space.
                foreach (QuaveVex.Revit.XRAY.Business.Product prd in Products)
                {
                   foreach (var element in elementsInBox)
                   {
                      // The product's UniqueId holds the element id as text. After SumProducts that
                      // field may hold several ids joined by ';', which would then match no element.
                      if (prd.UniqueId == element.Id.ToString())
                      {
                        prd.OptionGroup = room.Name;
                        prd.OptionName = room.Name;
                      }
                   }
                }
            };
        }
        /// <summary>
        /// Exports one configuration's scan through the pipeline API, and writes a dated line to
        /// ErrorLog.txt when the upload reports failure or anything in the try block throws.
        /// </summary>
        public static void PipelineExport(ref Document doc, QuaveVex.Revit.XRAY.API.Models.Configuration configuration, ElementCollector scanningEngineMain, Stream streamOut, string _exportType) 
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            collector.OfCategory(BuiltInCategory.OST_ProjectInformation);
            // The first project information element carries the extensible storage entity that
            // holds the asset fields.
            Element projectInformation = collector.ToList()[0];

            // Any exception from reading the stored fields or from either export call lands in the
            // catch, where it is logged as a connection error.
            try
            {
                Autodesk.Revit.DB.ExtensibleStorage.Entity _assetData = projectInformation.GetEntity(MySchemas.PipelineAssetSchema());
                
                string _pipelineAssetType = _assetData.Get<string>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetType"));
                int _pipelineAssetId = _assetData.Get<int>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetID"));
                string _pipelineAssetCode = _assetData.Get<string>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetCode"));
                string _pipelineAssetName = _assetData.Get<string>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetName"));
                bool _uploadStatus = false;
                // The saved AutoUploadPipeline setting decides between sending to the remote
                // pipeline and writing locally. Both calls receive the same asset fields and
                // export type.
                if (Properties.Settings.Default.AutoUploadPipeline) {
                    _uploadStatus = QuaveVex.Revit.XRAY.PipelineAPI.Pipeline.CreateBIMImportToPipeline(scanningEngineMain, _pipelineAssetType, _pipelineAssetName, _pipelineAssetCode, _pipelineAssetId, configuration, _exportType);
                }
                else
                {
                    _uploadStatus = QuaveVex.Revit.XRAY.PipelineAPI.Pipeline.CreateBIMImportToLocal(scanningEngineMain, _pipelineAssetType, _pipelineAssetName, _pipelineAssetCode, _pipelineAssetId, configuration, _exportType);
                }

                // A false result means the export ran but reported failure, which is logged with
                // the "submitting materials" message.
                if (!_uploadStatus)
                {
                    // The log sits beside the output file, so streamOut must be a FileStream.
                    // Otherwise the cast yields null and reading Name throws.
                    FileStream fsOut = streamOut as FileStream;
                    string logName = "ErrorLog";
                    FileInfo fi = new FileInfo(fsOut.Name.ToString());
                    DirectoryInfo di = new DirectoryInfo(fi.DirectoryName);
                    string strFilePath = di.FullName + @"\" + logName + ".txt";

                    // An existing log is appended through WriteLine. A new one gets its first line
                    // with an explicit newline, so both branches end lines the same way.
                    // Timestamps use a 12-hour clock with AM/PM.
                    if (File.Exists(strFilePath))
                    {
                        using (StreamWriter stream = new StreamWriter(strFilePath, true))
                        {
                            stream.WriteLine("Date : " + DateTime.Now.ToString("MM/dd/yyyy hh:mm tt") + " - Error submitting materials for option set : " + configuration.name);
                            stream.Close();
                        }
                    }
                    else
                    {
                        using (FileStream stream = new FileStream(strFilePath, FileMode.Create))
                        {
                            Byte[] text = new UTF8Encoding(true).GetBytes("Date : " + DateTime.Now.ToString("MM/dd/yyyy hh:mm tt") + " - Error submitting materials for option set : " + configuration.name + Environment.NewLine);
                            stream.Write(text, 0, text.Length);
                            stream.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The path is built as in the failure branch. If streamOut is not a FileStream,
                // the exception thrown here leaves the method.
                FileStream fsOut = streamOut as FileStream;
                string logName = "ErrorLog";
                FileInfo fi = new FileInfo(fsOut.Name.ToString());
                DirectoryInfo di = new DirectoryInfo(fi.DirectoryName);
                string strFilePath = di.FullName + @"\" + logName + ".txt";

                // The same append-or-create logic applies, with the connection error message
                // naming the configuration.
                if (File.Exists(strFilePath))
                {
                    using (StreamWriter stream = new StreamWriter(strFilePath, true))
                    {
                        stream.WriteLine("Date : " + DateTime.Now.ToString("MM/dd/yyyy hh:mm tt") + " - Error connectiong to Pipeline for option set : " + configuration.name);
                        stream.Close();
                    }
                }
                else
                {
                    using (FileStream stream = new FileStream(strFilePath, FileMode.Create))
                    {
                        Byte[] text = new UTF8Encoding(true).GetBytes("Date : " + DateTime.Now.ToString("MM/dd/yyyy hh:mm tt") + " - Error connectiong to Pipeline for option set : " + configuration.name + Environment.NewLine);
                        stream.Write(text, 0, text.Length);
                        stream.Close();
                    }
                }
            }
            
        }

    }
}
