/*
 * Turns the product list already held in the shared _products field into house quantity output. It
 * writes two kinds of output: an "as built" house document, serialized with XmlSerializer or
 * returned in memory, and a hand-written "jobstart" XML document, each followed by an Excel report
 * rendered from the same products. The SaveSolve overloads fill in defaults and hand one
 * configuration, built by createConfiguration, to CreateAsBuiltXML or CreateAsBuiltVirtual. The
 * defaults are house name and code read from the project, an empty series, the source from
 * settings and version "1.0.2". Option codes come from the caller's Configuration or from the
 * model's primary design options, filtered and de-duplicated the same way in
 * GetLotSpecificDesignOptions and in both jobstart writers. Every output reflects whatever
 * _products holds at the moment of the call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using QuaveVex.Revit.XRAY.Business;

using Microsoft.Reporting.WinForms;

using QuaveVex.Revit.XRAY.Helpers;


namespace QuaveVex.Revit.XRAY.ScanningEngine
{
    public partial class ElementCollector
    {
        /// <summary>
        /// Variant that takes only a configuration name, so its option codes come from the model's
        /// primary design options. Each code is wrapped in an OptionInformation with just code set,
        /// and with no usable option the single code "BASE" is used.
        /// </summary>
        public void SaveSolve_AsBuiltXML(Stream stream_out, ref Autodesk.Revit.DB.Document doc, string configurationName)
        {
            // Passing "" as series means the serialized house carries an empty series. The version
            // is fixed at "1.0.2" here rather than taken from settings.
            CreateAsBuiltXML(ref doc, stream_out
                , QuaveVex.Revit.XRAY.API.Utils.getHouseNameFromProject(doc)
                , QuaveVex.Revit.XRAY.API.Utils.getHouseCodeFromProject(doc)
                , ""
                , QuaveVex.Revit.XRAY.Properties.Settings.Default.QtySrc
                , "1.0.2"
                , new List<QuaveVex.Revit.XRAY.API.Models.asbuilthouseConfiguration> {
                    createConfiguration(configurationName, GetLotSpecificDesignOptions(ref doc).Select(item => new QuaveVex.Revit.XRAY.API.Models.OptionInformation {code = item}).ToList())
                }
            );
        }



        /// <summary>
        /// Same as the name-only overload but uses the caller's option list. It can also hand the
        /// result to PipelineExport when the pipeline settings allow it.
        /// </summary>
        public void SaveSolve_AsBuiltXML(Stream stream_out, ref Autodesk.Revit.DB.Document doc, QuaveVex.Revit.XRAY.API.Models.Configuration configuration)
        {
            CreateAsBuiltXML(ref doc, stream_out
                , QuaveVex.Revit.XRAY.API.Utils.getHouseNameFromProject(doc)
                , QuaveVex.Revit.XRAY.API.Utils.getHouseCodeFromProject(doc)
                , ""
                , QuaveVex.Revit.XRAY.Properties.Settings.Default.QtySrc
                , "1.0.2"
                , new List<API.Models.asbuilthouseConfiguration> {
                    createConfiguration(configuration.name, configuration.options)
                }
            );

            // The XML and Excel report are already written before the settings are checked, so the
            // pipeline step only adds output and never blocks the file.
            string pipelineVersion = QuaveVex.Revit.XRAY.Properties.Settings.Default.CurrentPipelineVersion;
            // new Version throws on a blank or malformed setting, for example "2021" with no minor
            // part. Such an exception escapes after the file has been written.
            Version pipelineVersionCompare = new Version(pipelineVersion);
            Version minimumPipelineVersion = new Version("2020.3.0");
            // Both conditions are needed: a non-blank signature and a version at or above
            // 2020.3.0. For example, "2021.1" compares greater and exports, while "2020.2.9"
            // compares less and skips.
            if (!string.IsNullOrWhiteSpace(QuaveVex.Revit.XRAY.Properties.Settings.Default.PipelineSignature) && pipelineVersionCompare.CompareTo(minimumPipelineVersion) >= 0)
            {
                // Receives this collector, so the export can read the same collected products used
                // for the XML.
                PipelineExport(ref doc, configuration, this, stream_out, "As Built");
            }


        }


        /// <summary>
        /// Caller supplies house name and code instead of reading them from the project. Series
        /// stays empty and the source comes from settings.
        /// </summary>
        public void SaveSolve_AsBuiltXML(Stream stream_out, ref Autodesk.Revit.DB.Document doc, QuaveVex.Revit.XRAY.API.Models.Configuration configuration, string houseName, string houseCode)
        {
            CreateAsBuiltXML(ref doc, stream_out, houseName, houseCode, "", QuaveVex.Revit.XRAY.Properties.Settings.Default.QtySrc, "1.0.2", new List<API.Models.asbuilthouseConfiguration> { createConfiguration(configuration.name, configuration.options) });
        }

        /// <summary>
        /// Caller supplies series and source as well. Only the version is still fixed at "1.0.2".
        /// </summary>
        public void SaveSolve_AsBuiltXML(Stream stream_out, ref Autodesk.Revit.DB.Document doc, QuaveVex.Revit.XRAY.API.Models.Configuration configuration, string houseName, string houseCode, string series, string source)
        {
            CreateAsBuiltXML(ref doc, stream_out, houseName, houseCode, series, source, "1.0.2", new List<API.Models.asbuilthouseConfiguration> { createConfiguration(configuration.name, configuration.options) });
        }

        /// <summary>
        /// Fully explicit variant: every header value comes from the caller, and no project lookup
        /// is made.
        /// </summary>
        public void SaveSolve_AsBuiltXML(Stream stream_out, ref Autodesk.Revit.DB.Document doc, QuaveVex.Revit.XRAY.API.Models.Configuration configuration, string houseName, string houseCode, string series, string source, string version)
        {
            CreateAsBuiltXML(ref doc, stream_out, houseName, houseCode, series, source, version, new List<API.Models.asbuilthouseConfiguration> { createConfiguration(configuration.name, configuration.options) });
        }


        /// <summary>
        /// In-memory counterpart of the name-only XML overload. It builds the same house object but
        /// writes no file and no Excel report.
        /// </summary>
        public API.Models.asbuilthouse SaveSolve_AsBuiltVirtual(ref Autodesk.Revit.DB.Document doc, string configurationName)
        {
            return CreateAsBuiltVirtual(ref doc
                , QuaveVex.Revit.XRAY.API.Utils.getHouseNameFromProject(doc)
                , QuaveVex.Revit.XRAY.API.Utils.getHouseCodeFromProject(doc)
                , ""
                , QuaveVex.Revit.XRAY.Properties.Settings.Default.QtySrc
                , "1.0.2"
                , new List<QuaveVex.Revit.XRAY.API.Models.asbuilthouseConfiguration> {
                    createConfiguration(configurationName, GetLotSpecificDesignOptions(ref doc).Select(item => new QuaveVex.Revit.XRAY.API.Models.OptionInformation {code = item}).ToList())
                }
            );
        }

        /// <summary>
        /// In-memory variant using the caller's option list and the project's house name and code.
        /// </summary>
        public API.Models.asbuilthouse SaveSolve_AsBuiltVirtual(ref Autodesk.Revit.DB.Document doc, QuaveVex.Revit.XRAY.API.Models.Configuration configuration)
        {
            return CreateAsBuiltVirtual(ref doc
                , QuaveVex.Revit.XRAY.API.Utils.getHouseNameFromProject(doc)
                , QuaveVex.Revit.XRAY.API.Utils.getHouseCodeFromProject(doc)
                , ""
                , QuaveVex.Revit.XRAY.Properties.Settings.Default.QtySrc
                , "1.0.2"
                , new List<API.Models.asbuilthouseConfiguration> {
                    createConfiguration(configuration.name, configuration.options)
                }
            );
        }
        
        /// <summary>
        /// In-memory variant with the caller's house name and code. Series is empty and the source
        /// comes from settings.
        /// </summary>
        public API.Models.asbuilthouse SaveSolve_AsBuiltVirtual(ref Autodesk.Revit.DB.Document doc, QuaveVex.Revit.XRAY.API.Models.Configuration configuration, string houseName, string houseCode)
        {
            return CreateAsBuiltVirtual(ref doc, houseName, houseCode, "", QuaveVex.Revit.XRAY.Properties.Settings.Default.QtySrc, "1.0.2", new List<API.Models.asbuilthouseConfiguration> { createConfiguration(configuration.name, configuration.options) });
        }
        
        /// <summary>
        /// In-memory variant with caller-supplied series and source and version "1.0.2".
        /// </summary>
        public API.Models.asbuilthouse SaveSolve_AsBuiltVirtual(ref Autodesk.Revit.DB.Document doc, QuaveVex.Revit.XRAY.API.Models.Configuration configuration, string houseName, string houseCode, string series, string source)
        {
            return CreateAsBuiltVirtual(ref doc, houseName, houseCode, series, source, "1.0.2", new List<API.Models.asbuilthouseConfiguration> { createConfiguration(configuration.name, configuration.options) });
        }

        
        /// <summary>
        /// Fully explicit in-memory variant. Nothing is read from the project or settings for the
        /// header.
        /// </summary>
        public API.Models.asbuilthouse SaveSolve_AsBuiltVirtual(ref Autodesk.Revit.DB.Document doc, QuaveVex.Revit.XRAY.API.Models.Configuration configuration, string houseName, string houseCode, string series, string source, string version)
        {
            return CreateAsBuiltVirtual(ref doc, houseName, houseCode, series, source, version, new List<API.Models.asbuilthouseConfiguration> { createConfiguration(configuration.name, configuration.options) });
        }

        /// <summary>
        /// Pairs the configuration name and options with a snapshot of every product in _products.
        /// Each call converts the whole current list, so configurations built at different times
        /// can hold different product sets.
        /// </summary>
        internal API.Models.asbuilthouseConfiguration createConfiguration(string configurationName, List<QuaveVex.Revit.XRAY.API.Models.OptionInformation> options)
        {
            // ToArray fixes the converted products and options as arrays, because the serialized
            // model exposes them as arrays rather than lists.
            API.Models.asbuilthouseConfiguration _configuration = new API.Models.asbuilthouseConfiguration()
            {
                name = configurationName,
                products = API.Utils.Adaptors.convertProductTypes(_products).ToArray(),
                options = API.Utils.Adaptors.convertOptionNames(options).ToArray()
            };

            return _configuration;
        }

        /// <summary>
        /// Serializes the house header and configurations as XML into stream_out, then writes the
        /// Excel report next to the file behind that stream.
        /// </summary>
        private void CreateAsBuiltXML(ref Autodesk.Revit.DB.Document _doc, Stream stream_out, string houseName, string houseCode, string series, string source, string version, List<API.Models.asbuilthouseConfiguration> configurations)
        {
            // Header fields map one to one from the parameters. Each configuration list becomes
            // the configuration array in the order given.
            API.Models.asbuilthouse _houseData = new API.Models.asbuilthouse
            {
                housecode = houseCode,
                housename = houseName,
                series = series,
                source = source,
                version = version,
                configuration = configurations.ToArray()
            };
            // The using block disposes stream_out once serialization ends, so the caller cannot
            // keep writing to it after this returns.
            using (Stream fs = stream_out)
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(API.Models.asbuilthouse));
                xmlSerializer.Serialize(fs, _houseData);
            }

            // Runs after serialization, so the report depends on stream_out being a FileStream
            // whose Name gives the target folder.
            CreateAsBuiltXLS(ref _doc, stream_out);
        }

        /// <summary>
        /// Renders the embedded LotSpecific report over _products as Excel bytes and saves them
        /// beside the stream's file. The saved file has the same base name and a .xls extension.
        /// </summary>
        private void CreateAsBuiltXLS(ref Autodesk.Revit.DB.Document _doc, Stream stream_out)
        {
            ReportDataSource rptDS = new ReportDataSource();
            ReportViewer rptViewer = new ReportViewer();
            Warning[] warnings;
            string[] streamids;
            string mimeType = string.Empty;
            string encoding = string.Empty;
            string extension = string.Empty;

            // A local report renders without a viewer control, so lr alone produces the bytes.
            // rptViewer is created but not used for rendering.
            LocalReport lr = new LocalReport();

            // The data source name has to match the dataset name inside the embedded report
            // definition, or the report finds no data.
            rptDS.Name = "DataSet1";
            rptDS.Value = _products;

            lr.DataSources.Clear();
            lr.DataSources.Add(rptDS);
            // The report definition is read from the assembly's embedded resources by its full
            // resource name, not from disk.
            lr.ReportEmbeddedResource = "QuaveVex.Revit.XRAY.Reports.LotSpecific.rdlc";

            lr.Refresh();

            // The "EXCEL" format yields the whole workbook as one byte array. The out values for
            // mime type, encoding, extension, stream ids and warnings are collected but not used
            // further.
            byte[] bytes = lr.Render("EXCEL", null, out mimeType, out encoding, out extension, out streamids, out warnings);

            // The as cast gives null for any stream that is not a FileStream, for example a
            // MemoryStream. In that case the next line throws, because Name is read from it.
            FileStream fs_out = stream_out as FileStream;
            String sDestinationFileFullName = fs_out.Name.ToString();

            FileInfo oFileInfo = new FileInfo(sDestinationFileFullName);
            DirectoryInfo oDirectoryInfo = new DirectoryInfo(oFileInfo.DirectoryName);

            // The extension is swapped: a stream named "out\house.xml" gives "out\house.xls" in
            // the same directory.
            var outputPath = oDirectoryInfo.FullName + "\\" + Path.GetFileNameWithoutExtension(oFileInfo.FullName) + ".xls";

            // FileMode.Create replaces any earlier report of the same name rather than appending
            // to it.
            using (FileStream fs = new FileStream(outputPath, FileMode.Create))
            {
                fs.Write(bytes, 0, bytes.Length);
                fs.Close();
            }
        }

        /// <summary>
        /// Builds the same house object as CreateAsBuiltXML but only returns it. The document
        /// parameter is not read here.
        /// </summary>
        private API.Models.asbuilthouse CreateAsBuiltVirtual(ref Autodesk.Revit.DB.Document _doc, string houseName, string houseCode,
                                                             string series, string source, string version,
                                                             List<API.Models.asbuilthouseConfiguration> configurations)
        {
            API.Models.asbuilthouse _houseData = new API.Models.asbuilthouse
            {
                housecode = houseCode,
                housename = houseName,
                series = series,
                source = source,
                version = version,
                configuration = configurations.ToArray()
            };

            return _houseData;
        }

        /// <summary>
        /// Returns the distinct option codes of the model's primary design options, skipping any
        /// whose code is "default" in any letter case. With none left it returns the single code
        /// "BASE", so the list is never empty.
        /// </summary>
        public List<string> GetLotSpecificDesignOptions(ref Autodesk.Revit.DB.Document doc)
        {
            List<string> names = new List<string>();
            // Design options are collected by category and by instance, which excludes element
            // types.
            ElementCategoryFilter elementCategoryFilter = new ElementCategoryFilter(BuiltInCategory.OST_DesignOptions);
            FilteredElementCollector collector1 = new FilteredElementCollector(doc);
            IList<Element> elements = collector1.WherePasses(elementCategoryFilter).WhereElementIsNotElementType().ToElements();
            bool bAdded = false;
            List<string> codesAlreadyAdded = new List<string>();
            // The foreach casts each collected element to DesignOption, which relies on the
            // category filter returning only design options.
            foreach (DesignOption item in elements)
            {
                bool alreadyAdded = false;
                // Only the primary option of each option set counts; secondary alternatives are
                // ignored.
                if (item.IsPrimary)
                {
                    // The code is derived from the option's name by ProductXML.getOptionCodeBasic.
                    // That result is what gets filtered and de-duplicated, not the raw name.
                    string optionCode = ProductXML.getOptionCodeBasic(item.Name, true);
                    // The "default" test ignores case, but the duplicate test below uses ==, which
                    // is case-sensitive. For example, codes "A", "a", "A" and "Default" give ["A",
                    // "a"].
                    if (optionCode.ToLower() != "default")
                    {
                        if (codesAlreadyAdded.Count > 0)
                        {
                            for (int i = 0; i < codesAlreadyAdded.Count; i++)
                            {
                                if (codesAlreadyAdded[i] == optionCode)
                                {
                                    alreadyAdded = true;
                                }
                            }
                        }
                        // Only the first occurrence of a code is kept, so the output order follows
                        // the collector's element order.
                        if (!alreadyAdded)
                            {
                                names.Add(optionCode);
                                codesAlreadyAdded.Add(optionCode);
                                bAdded = true;

                            }
                    }
                }
            }
            // bAdded is set only when a code is kept, so the "BASE" fallback also covers a model
            // whose primary options all reduce to "default".
            if (!bAdded)
            {
                names.Add("BASE");
            }
            return names;
        }

        /// <summary>
        /// Writes a jobstart XML file into the saveLocation folder and returns true on success. It
        /// reports the generated file name through fileName and records the full path in
        /// _lastFileGenerated.
        /// </summary>
        private bool _sendProductsToJobXML(string saveLocation, out string fileName, ref Autodesk.Revit.DB.Document _doc)
        {
            // fileName is assigned first so it is empty on every early or failed return.
            fileName = "";

            // With conditioned-data collection turned off, nothing is written and the user sees a
            // dialog.
            if (_collectConditionedData)
            {
                // Declared outside the try so the catch block can close a half-written file.
                System.Xml.XmlTextWriter w = null;
                try
                {
                    //get date and time
                    DateTime dt = System.DateTime.Now;

                    //convert to string
                    string dateString = dt.ToString("yyyy'-'MM'-'dd");
                    // The timestamp uses hyphens instead of slashes and colons so it is valid
                    // inside a file name, in the form yyyy-MM-dd--HH-mm-ss.
                    dateString = dateString + "--" + dt.ToString("HH'-'mm'-'ss");

                    //define filename
                    string xmlPathOutput = "";

                    string houseName = "";
                    string houseCode = "";
                    // "----" stays as the job code when the project lookup throws. The lookups for
                    // job and community code each swallow their own failure, but a failure in the
                    // house-name lookup goes to the outer catch.
                    string jobCode = "----";
                    string communityCode = "";

                    houseName = QuaveVex.Revit.XRAY.API.Utils.getHouseNameFromProject(_doc);

                    try
                    {
                        jobCode = QuaveVex.Revit.XRAY.API.Utils.getJobCodeFromProject(_doc);
                    }
                    catch { }

                    try
                    {
                        communityCode = QuaveVex.Revit.XRAY.API.Utils.getCommunityCodeFromProject(_doc);
                    }
                    catch
                    {
                    }

                    // Example: job code "AB/12" becomes the cleaned code plus "_", the timestamp
                    // and ".xml". The cleaning by RemoveIllegalCharacters happens first, and
                    // double quotes are then removed as well.
                    xmlPathOutput = Helpers.Utils.Formatting.RemoveIllegalCharacters(jobCode).Replace("\"", "") + "_" + dateString + ".xml";

                    // saveLocation is treated as a folder and joined with a backslash, so a value
                    // ending in a backslash yields a doubled separator.
                    saveLocation = saveLocation + "\\" + xmlPathOutput;

                    // Set before the file is opened, so it holds this path even if the write then
                    // fails.
                    _lastFileGenerated = saveLocation;

                    fileName = xmlPathOutput;

                    // XmlTextWriter creates or overwrites the file at this path, encoded as UTF-8.
                    w = new System.Xml.XmlTextWriter(saveLocation, System.Text.Encoding.UTF8);

                    w.WriteStartDocument();

                    w.WriteStartElement("jobstart");
                    // Writing the xmlns attribute by hand declares the default namespace for
                    // jobstart and its children.
                    w.WriteAttributeString("xmlns", "urn:Pipeline-JobStart.xsd");

                    string version = "1.0.2";
                    w.WriteAttributeString("version", version);

                    string source = QuaveVex.Revit.XRAY.Properties.Settings.Default.QtySrc;
                    w.WriteAttributeString("source", source);

                    w.WriteElementString("jobcode", jobCode);
                    // houseCode is never reassigned from "", so the housecode element is written
                    // empty. communityname and lotcode below are empty in the same way.
                    w.WriteElementString("housecode", houseCode);
                    w.WriteElementString("housename", houseName);
                    w.WriteElementString("communitycode", communityCode);

                    string communityName = "";
                    w.WriteElementString("communityname", communityName);

                    string lotCode = "";
                    w.WriteElementString("lotcode", lotCode);

                    // estimatetype is always written as "1".
                    string estimatetype = "1";
                    w.WriteElementString("estimatetype", estimatetype);

                    #region OPTIONS

                    w.WriteStartElement("options");

                    // The option list repeats the filtering of GetLotSpecificDesignOptions, but it
                    // writes option elements directly instead of returning codes.
                    ElementCategoryFilter filter = new ElementCategoryFilter(BuiltInCategory.OST_DesignOptions);

                    FilteredElementCollector collector1 = new FilteredElementCollector(_doc);

                    IList<Element> designOptions = collector1.WherePasses(filter).WhereElementIsNotElementType().ToElements();
                    bool bAdded = false;
                    List<string> codesAlreadyAdded = new List<string>();

                    string optionString = "";
                    string optionDescString = "";

                    // Each kept code becomes one option element with that code and an empty
                    // description.
                    foreach (DesignOption opt in designOptions)
                    {
                        bool alreadyAdded = false;

                        if (opt.IsPrimary)
                        {
                            string optionCode = Helpers.ProductXML.getOptionCodeBasic(opt.Name, true);

                            if (optionCode.ToLower() != "default")
                            {
                                if (codesAlreadyAdded.Count > 0)
                                {
                                    for (int i = 0; i < codesAlreadyAdded.Count; i++)
                                    {
                                        if (codesAlreadyAdded[i] == optionCode)
                                        {
                                            alreadyAdded = true;
                                        }
                                    }
                                }


                                // The first occurrence wins, matching GetLotSpecificDesignOptions,
                                // so both paths give the same codes for the same model.
                                if (!alreadyAdded)
                                {
                                    w.WriteStartElement("option");
                                    w.WriteAttributeString("code", optionCode);
                                    optionString = optionCode;

                                    w.WriteAttributeString("description", optionDescString);
                                    w.WriteEndElement();

                                    codesAlreadyAdded.Add(optionCode);
                                    bAdded = true;
                                }
                            }
                        }
                    }

                    // Guarantees the options element always has at least one child, "BASE", even
                    // for a model without design options.
                    if (!bAdded)
                    {
                        w.WriteStartElement("option");
                        optionString = "BASE";

                        w.WriteAttributeString("code", optionString);
                        w.WriteAttributeString("description", optionDescString);
                        w.WriteEndElement();
                    }

                    w.WriteEndElement();
                    #endregion OPTIONS

                    #region Custom Items
                    w.WriteStartElement("customitems");

                    #region Products
                    w.WriteStartElement("products");

                    // With no products the products element is still written, just empty.
                    if (_products.Count > 0)
                    {
                        List<Product> sortedProducts = new List<Product>();

                        foreach (Product p in _products)
                        {
                            sortedProducts.Add(p);
                        }

                        // Sorting a separate list leaves the order of _products itself unchanged.
                        // string.CompareTo orders names by the current culture, not by ordinal
                        // value.
                        sortedProducts.Sort(delegate (Product c1, Product c2) { return c1.Name.CompareTo(c2.Name); });

                        foreach (Product p in sortedProducts)
                        {
                            string Category = p.Category;

                            w.WriteStartElement("product");

                            // Names are cleaned for XML before being written as the name
                            // attribute; description, quantity, unit and phase are written as they
                            // are.
                            string name = Helpers.Utils.Formatting.CleanTextForXML(p.Name);
                            w.WriteAttributeString("name", name);

                            string ProductCode = "";
                            w.WriteElementString("product_code", ProductCode);

                            string UniqueId = p.UniqueId;

                            string desc = p.Desc;
                            w.WriteElementString("product_description", desc);

                            string qty = p.Quantity;

                            w.WriteElementString("product_qnt", qty);

                            string unit = p.Unit;
                            w.WriteElementString("product_unit", unit);

                            string waste = "";
                            w.WriteElementString("product_waste", waste);


                            string phase = p.Phase;
                            w.WriteElementString("phase_code", phase);

                            string CodeGroup = "";
                            w.WriteElementString("group_code", CodeGroup);

                            #region PARAMETERS
                            string _paramValue = "";
                            string _paramId = "";

                            // Only products with a parameter name get a parameters block. Each
                            // such block holds exactly one parameter, with value and id
                            // attributes.
                            if (!string.IsNullOrEmpty(p.ParameterName))
                            {
                                w.WriteStartElement("parameters");

                                w.WriteStartElement("parameter");

                                _paramValue = Helpers.Utils.Formatting.CleanTextForXML(p.ParameterValue);

                                _paramId = Helpers.Utils.Formatting.CleanTextForXML(p.ParameterName);

                                w.WriteAttributeString("value", _paramValue);
                                w.WriteAttributeString("id", _paramId);

                                w.WriteEndElement();

                                w.WriteEndElement();
                            }
                            #endregion PARAMETERS

                            w.WriteEndElement();
                        }
                    }

                    w.WriteEndElement();

                    #endregion Products

                    w.WriteEndElement();

                    #endregion Custom Items

                    // Closes jobstart. The writer must close every element opened above in reverse
                    // order, or WriteEndDocument would close them implicitly.
                    w.WriteEndElement();

                    w.WriteEndDocument();

                    // Closing flushes the buffered XML to disk and releases the file before true
                    // is returned.
                    w.Close();

                    return true;
                }
                catch (Exception e)
                {
                    // Any failure in lookup, path building or writing ends up here as a dialog and
                    // a false result. Closing releases the file.
                    if (w != null) w.Close();
                    TaskDialog.Show("Error", e.Message.ToString());
                    return false;
                }
            }
            else
            {
                TaskDialog.Show("Error", "Materials are not set to be collected");
                return false;
            }



        }

        /// <summary>
        /// Writes the same job-start document as _sendProductsToJobXML, but to the caller's stream.
        /// Errors are shown in a dialog and not reported to the caller.
        /// </summary>
        internal void _sendProductsToJobXMLTextWriter(Stream stream_out, ref Autodesk.Revit.DB.Document _doc)
        {

            // The XML part runs only when collection is enabled. The Excel report below runs
            // either way, even after an XML failure.
            if (_collectConditionedData)
            {
                try
                {
                    //get date and time
                    DateTime dt = System.DateTime.Now;

                    //convert to string
                    string dateString = dt.ToString("yyyy'-'MM'-'dd");
                    dateString = dateString + "--" + dt.ToString("HH'-'mm'-'ss");

                    string houseName = "";
                    string houseCode = "";
                    string jobCode = "----";
                    string communityCode = "";

                    houseName = QuaveVex.Revit.XRAY.API.Utils.getHouseNameFromProject(_doc);

                    try
                    {
                        jobCode = QuaveVex.Revit.XRAY.API.Utils.getJobCodeFromProject(_doc);
                    }
                    catch { }

                    try
                    {
                        communityCode = QuaveVex.Revit.XRAY.API.Utils.getCommunityCodeFromProject(_doc);
                    }
                    catch
                    {
                    }

                    // This name is built the same way as in the file-writing variant, but here it
                    // is only computed: the output goes to stream_out, not to a file of that name.
                    string xmlPathOutput = Helpers.Utils.Formatting.RemoveIllegalCharacters(jobCode).Replace("\"", "")+"_"+dateString+".xml";

                    // The writer wraps the caller's stream, so the document starts at that
                    // stream's current position.
                    System.Xml.XmlTextWriter w = new System.Xml.XmlTextWriter(stream_out, System.Text.Encoding.UTF8);

                    w.WriteStartDocument();

                    w.WriteStartElement("jobstart");
                    w.WriteAttributeString("xmlns", "urn:Pipeline-JobStart.xsd");

                    string version = "1.0.2";
                    w.WriteAttributeString("version", version);

                    string source = QuaveVex.Revit.XRAY.Properties.Settings.Default.QtySrc;
                    w.WriteAttributeString("source", source);

                    w.WriteElementString("jobcode", jobCode);
                    w.WriteElementString("housecode", houseCode);
                    w.WriteElementString("housename", houseName);
                    w.WriteElementString("communitycode", communityCode);

                    string communityName = "";
                    w.WriteElementString("communityname", communityName);

                    string lotCode = "";
                    w.WriteElementString("lotcode", lotCode);

                    string estimatetype = "1";
                    w.WriteElementString("estimatetype", estimatetype);

                    #region OPTIONS

                    w.WriteStartElement("options");

                    ElementCategoryFilter filter = new ElementCategoryFilter(BuiltInCategory.OST_DesignOptions);

                    FilteredElementCollector collector1 = new FilteredElementCollector(_doc);

                    IList<Element> designOptions = collector1.WherePasses(filter).WhereElementIsNotElementType().ToElements();
                    bool bAdded = false;
                    List<string> codesAlreadyAdded = new List<string>();

                    string optionString = "";
                    string optionDescString = "";

                    foreach (DesignOption opt in designOptions)
                    {
                        bool alreadyAdded = false;

                        if (opt.IsPrimary)
                        {
                            string optionCode = Helpers.ProductXML.getOptionCodeBasic(opt.Name, true);

                            if (optionCode.ToLower() != "default")
                            {
                                if (codesAlreadyAdded.Count > 0)
                                {
                                    for (int i = 0; i < codesAlreadyAdded.Count; i++)
                                    {
                                        if (codesAlreadyAdded[i] == optionCode)
                                        {
                                            alreadyAdded = true;
                                        }
                                    }
                                }


                                if (!alreadyAdded)
                                {
                                    w.WriteStartElement("option");
                                    w.WriteAttributeString("code", optionCode);
                                    optionString = optionCode;

                                    w.WriteAttributeString("description", optionDescString);
                                    w.WriteEndElement();

                                    codesAlreadyAdded.Add(optionCode);
                                    bAdded = true;
                                }
                            }
                        }
                    }

                    if (!bAdded)
                    {
                        w.WriteStartElement("option");
                        optionString = "BASE";

                        w.WriteAttributeString("code", optionString);
                        w.WriteAttributeString("description", optionDescString);
                        w.WriteEndElement();
                    }

                    w.WriteEndElement();
                    #endregion OPTIONS

                    #region Custom Items
                    w.WriteStartElement("customitems");

                    #region Products
                    w.WriteStartElement("products");

                    // Same product sorting and element layout as the file-writing variant, so both
                    // produce identical product sections.
                    if (_products.Count > 0)
                    {
                        List<Product> sortedProducts = new List<Product>();

                        foreach (Product p in _products)
                        {
                            sortedProducts.Add(p);
                        }

                        sortedProducts.Sort(delegate (Product c1, Product c2) { return c1.Name.CompareTo(c2.Name); });

                        foreach (Product p in sortedProducts)
                        {
                            string Category = p.Category;

                            w.WriteStartElement("product");

                            string name = Helpers.Utils.Formatting.CleanTextForXML(p.Name);
                            w.WriteAttributeString("name", name);

                            string ProductCode = "";
                            w.WriteElementString("product_code", ProductCode);

                            string UniqueId = p.UniqueId;

                            string desc = p.Desc;
                            w.WriteElementString("product_description", desc);

                            string qty = p.Quantity;

                            w.WriteElementString("product_qnt", qty);

                            string unit = p.Unit;
                            w.WriteElementString("product_unit", unit);

                            string waste = "";
                            w.WriteElementString("product_waste", waste);


                            string phase = p.Phase;
                            w.WriteElementString("phase_code", phase);

                            string CodeGroup = "";
                            w.WriteElementString("group_code", CodeGroup);

                            #region PARAMETERS
                            string _paramValue = "";
                            string _paramId = "";

                            if (!string.IsNullOrEmpty(p.ParameterName))
                            {
                                w.WriteStartElement("parameters");

                                w.WriteStartElement("parameter");

                                _paramValue = Helpers.Utils.Formatting.CleanTextForXML(p.ParameterValue);

                                _paramId = Helpers.Utils.Formatting.CleanTextForXML(p.ParameterName);

                                w.WriteAttributeString("value", _paramValue);
                                w.WriteAttributeString("id", _paramId);

                                w.WriteEndElement();

                                w.WriteEndElement();
                            }
                            #endregion PARAMETERS

                            w.WriteEndElement();
                        }
                    }

                    w.WriteEndElement();

                    #endregion Products

                    w.WriteEndElement();

                    #endregion Custom Items

                    w.WriteEndElement();

                    w.WriteEndDocument();

                    // Closing an XmlTextWriter also closes the stream under it, so stream_out is
                    // closed after a successful write.
                    w.Close();

                }
                catch (Exception e)
                {
                    // On failure the writer is left unclosed, and whatever was already flushed
                    // stays in stream_out.
                    TaskDialog.Show("Error", e.Message.ToString());
                }
            }


            // Reached whether or not the XML succeeded, so a report is attempted on every call.
            _sendProductsToJobXLSTextWriter(ref _doc);    
        }


        /// <summary>
        /// Renders the same LotSpecific Excel report as CreateAsBuiltXLS, but chooses the file name
        /// from the model rather than from an output stream.
        /// </summary>
        private void _sendProductsToJobXLSTextWriter(ref Autodesk.Revit.DB.Document _doc)
        {
            ReportDataSource rptDS = new ReportDataSource();
            ReportViewer rptViewer = new ReportViewer();
            Warning[] warnings;
            string[] streamids;
            string mimeType = string.Empty;
            string encoding = string.Empty;
            string extension = string.Empty;

            LocalReport lr = new LocalReport();

            rptDS.Name = "DataSet1";
            rptDS.Value = _products;

            lr.DataSources.Clear();
            lr.DataSources.Add(rptDS);
            lr.ReportEmbeddedResource = "QuaveVex.Revit.XRAY.Reports.LotSpecific.rdlc";

            lr.Refresh();

            byte[] bytes = lr.Render("EXCEL", null, out mimeType, out encoding, out extension, out streamids, out warnings);

            // The folder comes from the model's saved path, not from stream_out, so the report can
            // land apart from the XML. A model that was never saved has no folder and gets no report.
            if (string.IsNullOrEmpty(_doc.PathName)) return;
            FileInfo oFileInfo = new FileInfo(_doc.PathName);
            DirectoryInfo oDirectoryInfo = new DirectoryInfo(oFileInfo.DirectoryName);

            // The report is named after the model's title. For a model "house.rvt" saved in
            // "proj", this gives "proj\" plus the title plus ".xls", and it overwrites any earlier
            // report of that name.
            var outputPath = oDirectoryInfo.FullName + "\\" + _doc.Title.ToString() + ".xls";

            using (FileStream fs = new FileStream(outputPath, FileMode.Create))
            {
                fs.Write(bytes, 0, bytes.Length);
                fs.Close();
            }
        }
    }
}
