/*
 * Exports the products gathered in _products as XML, either to a timestamped file in a chosen
 * folder or to a stream the caller passes in. The ToXML-style entry points reject an empty folder
 * and hand off to private writers. Each writer needs _collectConditionedData, names the file after
 * the project's house name, records the path in _lastFileGenerated, writes a header from the
 * project and Settings, then emits products grouped by option name. The BASE writers put every
 * product into one BASE group using clones, and the LS writer wraps them in a configuration
 * instead. Failures are shown in a Revit TaskDialog rather than thrown, and _products must be
 * filled before any export.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using System;
using System.Text;
using System.Windows;
using QuaveVex.Revit.XRAY.API;
using System.Xml;
using System.Collections.Generic;
using QuaveVex.Revit.XRAY.Business;
using QuaveVex.Revit.XRAY.Properties;
using QuaveVex.Revit.XRAY.Helpers;
using Utils = QuaveVex.Revit.XRAY.API.Utils;

namespace QuaveVex.Revit.XRAY.ScanningEngine
{
    public partial class ElementCollector
    {
        #region "Methods"
        
        /// <summary>
        /// Walks the linked list that starts at elemsAndConditions, following link until null, and
        /// appends one Product per node to _products. The material-found and material-null branches
        /// build the same Product, so every node is added whatever its material. The only field set
        /// is UniqueId, which receives the element's ElementId as text rather than Revit's UniqueId
        /// string. A null head adds nothing.
        /// </summary>
        private void GetElementsOnPassedConditionals(string categoryName, ref Document _doc, LL_ElementMaterialCondition elemsAndConditions)
        {
            LL_ElementMaterialCondition runner = elemsAndConditions;

            for (; runner != null; runner = runner.link)
            {
                string category = runner.Element.Category.Name;
                //Determined if the Material conditions were met.
                if (runner.material == null)
                {
                    Product item = new Product();
                    // ElementId.ToString() gives the numeric id, so an element with id 12345 is
                    // stored as "12345".
                    item.UniqueId = runner.Element.Id.ToString();
                    _products.Add(item);
                }
                else
                {
                    Product item = new Product();
                    item.UniqueId = runner.Element.Id.ToString();
                    _products.Add(item);
                }
            }
        }

        /// <summary>
        /// Returns false with an empty fileName when saveLocation is null or empty, and shows no
        /// dialog. Otherwise the result and fileName come from _sendProductsToXML, which writes the
        /// option-grouped file including product_sourceid elements.
        /// </summary>
        internal bool ToXML(String saveLocation, String mainModelKeyword, out String fileName, ref Document _doc)
        {
            if (String.IsNullOrEmpty(saveLocation))
            {
                fileName = "";
                return false;
            }
            return _sendProductsToXML(saveLocation, mainModelKeyword, out fileName, ref _doc);
        }

        /// <summary>
        /// Unlike the other entry points, fileName is cleared before the folder check. It is
        /// therefore empty on the early false return, and otherwise holds whatever
        /// _sendProductsToJobXML assigns.
        /// </summary>
        internal bool JobToXML(String saveLocation, out String fileName, ref Document _doc)
        {
            fileName = "";
            if (String.IsNullOrEmpty(saveLocation))
            {
                return false;
            }
            return _sendProductsToJobXML(saveLocation, out fileName, ref _doc);
        }

        /// <summary>
        /// Uses the same folder guard as ToXML, and the writer it calls puts every product into a
        /// single BASE option.
        /// </summary>
        internal bool BaseToXML(String saveLocation, String mainModelKeyword, out String fileName, ref Document _doc)
        {
            if (String.IsNullOrEmpty(saveLocation))
            {
                fileName = "";
                return false;
            }
            return _sendProductsToBaseXML(saveLocation, mainModelKeyword, out fileName, ref _doc);
        }

        /// <summary>
        /// Uses the same folder guard, and the writer it calls produces the as-builthouse layout
        /// with one BASE configuration instead of plusminus option groups.
        /// </summary>
        internal bool LSBaseToXML(String saveLocation, String mainModelKeyword, out String fileName, ref Document _doc)
        {
            if (String.IsNullOrEmpty(saveLocation))
            {
                fileName = "";
                return false;
            }
            return _sendProductsToLSBaseXML(saveLocation, mainModelKeyword, out fileName, ref _doc);
        }

        /// <summary>
        /// Uses the same folder guard, and the writer it calls produces the BASE layout with an
        /// element_IDs element added to each product.
        /// </summary>
        internal bool BaseToXMLWithIDs(String saveLocation, String mainModelKeyword, out String fileName, ref Document _doc)
        {
            if (String.IsNullOrEmpty(saveLocation))
            {
                fileName = "";
                return false;
            }
            return _sendProductsToBaseXMLWithIDs(saveLocation, mainModelKeyword, out fileName, ref _doc);
        }

        /// <summary>
        /// Writes _products to a new file and returns true once the document is closed. It returns
        /// false, with a dialog, when _collectConditionedData is off or when any step throws.
        /// Products are copied and sorted by OptionName, so each run of equal names becomes one
        /// option element holding a products list. An empty _products gives a document with only
        /// the header elements.
        /// </summary>
        private bool _sendProductsToXML(String saveLocation, String mainModelKeyword, out String fileName, ref Document _doc)
        {
            fileName = "";
            if (_collectConditionedData)
            {
                XmlTextWriter writer = null;
                try
                {
                    // An empty keyword would leave the main model option with an empty group and
                    // code, so "default" is used instead.
                    if (String.IsNullOrEmpty(mainModelKeyword))
                    {
                        mainModelKeyword = "default";
                    }

                    DateTime dateTime = DateTime.Now;

                    // The quoted hyphens are literal, so the stamp takes the form
                    // yyyy-MM-dd--HH-mm-ss and contains no characters that are illegal in file
                    // names. Its resolution is one second, so two exports of the same house within
                    // one second target the same path.
                    string currentDateTime = dateTime.ToString("yyyy'-'MM'-'dd");

                    currentDateTime = currentDateTime + "--" + dateTime.ToString("HH'-'mm'-'ss");

                    String fileName_ = "";
                    String houseName = "";
                    String houseCode = "";

                    houseName = Utils.getHouseNameFromProject(_doc);
                    houseCode = Utils.getHouseCodeFromProject(_doc);
                    // Double quotes are stripped after RemoveIllegalCharacters runs, so the name
                    // part never contains one. Then "_", the stamp and ".xml" are appended.
                    fileName_ = Helpers.Utils.Formatting.RemoveIllegalCharacters(houseName).Replace("\"", "") + "_" + currentDateTime + ".xml";

                    // fileName and _lastFileGenerated are set before the writer opens. If a later
                    // step fails and false is returned, they already hold the new name.
                    saveLocation = saveLocation + "\\" + fileName_;
                    fileName = fileName_;
                    _lastFileGenerated = saveLocation;
                    // Opening the writer on a path creates the file, so from here on the catch
                    // block has to close it.
                    writer = new XmlTextWriter(saveLocation, System.Text.Encoding.UTF8);
                    writer.WriteStartDocument();
                    writer.WriteStartElement("plusminus");
                    // The namespace, version and source attributes must follow WriteStartElement
                    // directly, before any child element is written.
                    writer.WriteAttributeString("xmlns", "urn:Pipeline-PlusMinus.xsd");

                    string versionValue = "1.0.2";
                    writer.WriteAttributeString("version", versionValue);

                    // The source attribute comes from the application's QtySrc setting, so it
                    // follows user settings rather than the project.
                    string qtySrc = Settings.Default.QtySrc;
                    writer.WriteAttributeString("source", qtySrc);
                    // housecode and housename are read from the project through Utils and appear
                    // once per document, and series is always written empty.
                    writer.WriteElementString("housecode", houseCode);
                    writer.WriteElementString("housename", houseName);
                    string series = "";
                    writer.WriteElementString("series", series);
                    if (_products.Count > 0)
                    {
                        // Sorting a separate list keeps _products in its own order for later
                        // exports.
                        List<Product> set = new List<Product>();
                        foreach (Product item in _products)
                        {
                            set.Add(item);
                        }
                        //sort
                        set.Sort((Product c1, Product c2) => { return c1.OptionName.CompareTo(c2.OptionName); });

                        // previousOption and index drive the grouping. Trace names A, A, B: the
                        // first A opens option A and its products, and the second A only adds a
                        // product. B closes products and option A, then opens B. Being last, B
                        // then closes its own products and option.
                        string previousOption = null;
                        int index = 0;

                        foreach (Product item in set)
                        {
                            string category = item.Category;

                            // Closes the products and option elements of the previous group when a
                            // new option name starts. index != 0 skips this on the first product,
                            // because no group is open yet.
                            if ((item.OptionName != previousOption) & (index != 0))
                            {
                                // The first end closes products and the second closes option,
                                // which reverses the order they were opened below.
                                writer.WriteEndElement();
                                writer.WriteEndElement();
                            }

                            string condition_ = "";
                            string group_ = "";
                            string description_ = "";
                            string code_ = "";

                            // previousOption starts as null, so the first product always opens an option,
                            // even one whose OptionName is empty.
                            if (item.OptionName != previousOption)
                            {
                                // Each option's condition, group, description and code attributes
                                // must be written before its products child opens.
                                writer.WriteStartElement("option");
                                // The comparison lower-cases the name first, so "Main Model" and
                                // "MAIN MODEL" both take this branch.
                                if (item.OptionName.ToLower() == "main model")
                                {
                                    // The main model gets an empty condition and takes both group
                                    // and code from mainModelKeyword, which is "default" when none
                                    // was passed.
                                    writer.WriteAttributeString("condition", "");
                                    condition_ = "";
                                    writer.WriteAttributeString("group", mainModelKeyword);
                                    group_ = mainModelKeyword;
                                    // description_ is still the empty string from above when this
                                    // attribute is written, so the option's description is always
                                    // empty.
                                    writer.WriteAttributeString("description", description_);
                                    description_ = "";
                                    writer.WriteAttributeString("code", mainModelKeyword);
                                    code_ = mainModelKeyword;
                                }
                                else
                                {
                                    // Other options take their condition and code from ProductXML,
                                    // computed from the option name, and their group from
                                    // OptionGroup. Because the option is opened by its first
                                    // product in sorted order, that product's OptionGroup is the
                                    // one written.
                                    writer.WriteAttributeString("condition", ProductXML.getOptionCondition(item.OptionName, true));
                                    condition_ = ProductXML.getOptionCondition(item.OptionName, true);
                                    writer.WriteAttributeString("group", item.OptionGroup);
                                    group_ = item.OptionGroup;
                                    writer.WriteAttributeString("description", description_);
                                    description_ = "";
                                    writer.WriteAttributeString("code", ProductXML.getOptionCode(item.OptionName, true));
                                    code_ = ProductXML.getOptionCode(item.OptionName, true);
                                }
                                // products stays open across every product of this option. It is
                                // closed when the name changes or after the last product.
                                writer.WriteStartElement("products");
                            }

                            // This is updated only after the open and close decisions, so the next
                            // product is compared against this one.
                            previousOption = item.OptionName;

                            writer.WriteStartElement("product");
                            // Only the name and the parameter texts pass through CleanTextForXML.
                            // The other product fields are written as they are, and the writer
                            // escapes reserved characters in them.
                            string name_ = Helpers.Utils.Formatting.CleanTextForXML(item.Name);
                            writer.WriteAttributeString("name", name_);
                            string category_ = category;
                            string code = "";
                            // product_code is always written empty.
                            writer.WriteElementString("product_code", code);

                            string sourceid_ = item.UniqueId;
                            // Of the writers below, only this one emits product_sourceid. For
                            // products added by GetElementsOnPassedConditionals it holds the
                            // element id text.
                            writer.WriteElementString("product_sourceid", sourceid_);
                            string description = item.Desc;
                            writer.WriteElementString("product_description", description);
                            string qty = item.Quantity;
                            // Quantity and Unit are strings written unchanged, so any number
                            // formatting is whatever the Product already holds.
                            writer.WriteElementString("product_qnt", qty);
                            string unit_ = item.Unit;
                            writer.WriteElementString("product_unit", unit_);
                            string phase_ = item.Phase;
                            writer.WriteElementString("phase_code", phase_);
                            String param_value = "";
                            String param_def = "";
                            // A parameters block with one parameter is written only when
                            // ParameterName is non-empty. Its value attribute holds ParameterValue
                            // and its id attribute holds ParameterName.
                            if (!String.IsNullOrEmpty(item.ParameterName))
                            {
                                writer.WriteStartElement("parameters");
                                writer.WriteStartElement("parameter");
                                param_value = Helpers.Utils.Formatting.CleanTextForXML(item.ParameterValue);
                                param_def = Helpers.Utils.Formatting.CleanTextForXML(item.ParameterName);
                                writer.WriteAttributeString("value", param_value);
                                writer.WriteAttributeString("id", param_def);
                                writer.WriteEndElement(); //parameter
                                writer.WriteEndElement(); //parameters
                            }
                            writer.WriteEndElement(); //product
                            // The last product also closes its products and option, since no later
                            // name change will do it. With a single product, index 0 both opens
                            // and closes the group.
                            if (index == (set.Count - 1))
                            {
                                writer.WriteEndElement(); //products
                                writer.WriteEndElement(); //option
                            }
                            index++;
                        }
                    }
                    // Ending plusminus and then the document completes the XML.
                    writer.WriteEndElement(); //plusminus
                    writer.WriteEndDocument();
                    // Close flushes the writer and releases the file before true is returned.
                    writer.Close();
                    return true;
                }
                catch (Exception ex)
                {
                    // Closing releases the file, which stays as far as it was written.
                    if (writer != null) writer.Close();
                    // The exception is not rethrown: the user sees its message and the caller only
                    // gets false.
                    Autodesk.Revit.UI.TaskDialog.Show("Error", ex.Message.ToString());
                    return false;
                }
            }
            else
            {
                // With _collectConditionedData off nothing is written, fileName stays empty and
                // _lastFileGenerated keeps its old value.
                Autodesk.Revit.UI.TaskDialog.Show("Error", "Materials are not set to be collected");
                return false;
            }
        }

        /// <summary>
        /// Writes the same plusminus layout as _sendProductsToXML into stream_out instead of a
        /// file, and returns nothing. Failures and a false _collectConditionedData are reported
        /// only by dialog, so the caller cannot tell success from failure. This method does not set
        /// _lastFileGenerated, and its products have no product_sourceid element.
        /// </summary>
        internal void _sendProductsToXMLTextWriter(String mainModelKeyword, System.IO.Stream stream_out, ref Document _doc)
        {
            if (_collectConditionedData)
            {
                try
                {
                    // The same "default" fallback applies for the main model's group and code.
                    if (String.IsNullOrEmpty(mainModelKeyword))
                    {
                        mainModelKeyword = "default";
                    }

                    DateTime dateTime = DateTime.Now;

                    string currentDateTime = dateTime.ToString("yyyy'-'MM'-'dd");

                    currentDateTime = currentDateTime + "--" + dateTime.ToString("HH'-'mm'-'ss");

                    String fileName_ = "";
                    String houseName = "";
                    String houseCode = "";

                    // House name and code come from the project as in the file export, and they
                    // fill the housecode and housename elements.
                    houseName = Utils.getHouseNameFromProject(_doc);
                    houseCode = Utils.getHouseCodeFromProject(_doc);
                    fileName_ = Helpers.Utils.Formatting.RemoveIllegalCharacters(houseName).Replace("\"", "") + "_" + currentDateTime + ".xml";

                    // The caller owns stream_out. writer is declared inside the try block, so the
                    // catch block has no writer to close.
                    XmlTextWriter writer = new XmlTextWriter(stream_out, System.Text.Encoding.UTF8);
                    writer.WriteStartDocument();
                    // The root, namespace, version and source match the file export, so both
                    // outputs share one schema.
                    writer.WriteStartElement("plusminus");
                    writer.WriteAttributeString("xmlns", "urn:Pipeline-PlusMinus.xsd");
                    string versionValue = "1.0.2";
                    writer.WriteAttributeString("version", versionValue);

                    string qtySrc = Settings.Default.QtySrc;
                    writer.WriteAttributeString("source", qtySrc);
                    writer.WriteElementString("housecode", houseCode);
                    writer.WriteElementString("housename", houseName);
                    string series = "";
                    writer.WriteElementString("series", series);
                    if (_products.Count > 0)
                    {
                        List<Product> set = new List<Product>();
                        foreach (Product item in _products)
                        {
                            set.Add(item);
                        }
                        //sort
                        set.Sort((Product c1, Product c2) => { return c1.OptionName.CompareTo(c2.OptionName); });

                        string previousOption = null;
                        int index = 0;

                        foreach (Product item in set)
                        {
                            string category = item.Category;

                            if ((item.OptionName != previousOption) & (index != 0))
                            {
                                // When the option name changes after the first product, these two
                                // ends close the previous products list and then its option.
                                writer.WriteEndElement();
                                writer.WriteEndElement();
                            }

                            string condition_ = "";
                            string group_ = "";
                            string description_ = "";
                            string code_ = "";

                            if (item.OptionName != previousOption)
                            {
                                // The option attributes follow the same rules as the file export:
                                // a main model gets the keyword for group and code, and other
                                // options get ProductXML's condition and code.
                                writer.WriteStartElement("option");
                                if (item.OptionName.ToLower() == "main model")
                                {
                                    writer.WriteAttributeString("condition", "");
                                    condition_ = "";
                                    writer.WriteAttributeString("group", mainModelKeyword);
                                    group_ = mainModelKeyword;
                                    writer.WriteAttributeString("description", description_);
                                    description_ = "";
                                    writer.WriteAttributeString("code", mainModelKeyword);
                                    code_ = mainModelKeyword;
                                }
                                else
                                {
                                    writer.WriteAttributeString("condition", ProductXML.getOptionCondition(item.OptionName, true));
                                    condition_ = ProductXML.getOptionCondition(item.OptionName, true);
                                    writer.WriteAttributeString("group", item.OptionGroup);
                                    group_ = item.OptionGroup;
                                    writer.WriteAttributeString("description", description_);
                                    description_ = "";
                                    writer.WriteAttributeString("code", ProductXML.getOptionCode(item.OptionName, true));
                                    code_ = ProductXML.getOptionCode(item.OptionName, true);
                                }
                                // This products list holds every following product until the name
                                // changes or the last product is reached.
                                writer.WriteStartElement("products");
                            }

                            previousOption = item.OptionName;

                            // Each product is written with its name attribute followed by the
                            // code, description, quantity, unit and phase elements in fixed order.
                            writer.WriteStartElement("product");
                            string name_ = Helpers.Utils.Formatting.CleanTextForXML(item.Name);
                            writer.WriteAttributeString("name", name_);
                            string category_ = category;
                            string code = "";
                            writer.WriteElementString("product_code", code);

                            string sourceid_ = item.UniqueId;
                            string description = item.Desc;
                            writer.WriteElementString("product_description", description);
                            string qty = item.Quantity;
                            writer.WriteElementString("product_qnt", qty);
                            string unit_ = item.Unit;
                            writer.WriteElementString("product_unit", unit_);
                            string phase_ = item.Phase;
                            writer.WriteElementString("phase_code", phase_);
                            String param_value = "";
                            String param_def = "";
                            // The parameter block appears only for products with a ParameterName,
                            // as in the file export.
                            if (!String.IsNullOrEmpty(item.ParameterName))
                            {
                                writer.WriteStartElement("parameters");
                                writer.WriteStartElement("parameter");
                                param_value = Helpers.Utils.Formatting.CleanTextForXML(item.ParameterValue);
                                param_def = Helpers.Utils.Formatting.CleanTextForXML(item.ParameterName);
                                writer.WriteAttributeString("value", param_value);
                                writer.WriteAttributeString("id", param_def);
                                writer.WriteEndElement(); //parameter
                                writer.WriteEndElement(); //parameters
                            }
                            writer.WriteEndElement(); //product
                            // The last product closes its products and option so that only
                            // plusminus is still open after the loop.
                            if (index == (set.Count - 1))
                            {
                                writer.WriteEndElement(); //products
                                writer.WriteEndElement(); //option
                            }
                            index++;
                        }
                    }
                    // The root is closed here, and an empty _products leaves only the header
                    // elements inside it.
                    writer.WriteEndElement(); //plusminus
                    writer.WriteEndDocument();
                    writer.Close();
                }
                catch (Exception ex)
                {
                    // Only the message is shown. stream_out may already hold part of a document
                    // when an error occurs.
                    Autodesk.Revit.UI.TaskDialog.Show("Error", ex.Message.ToString());
                }
            }
            else
            {
                // Nothing is written to stream_out when conditioned data is not being collected.
                Autodesk.Revit.UI.TaskDialog.Show("Error", "Materials are not set to be collected");
            }
        }
        #endregion

        /// <summary>
        /// Writes a plusminus file like _sendProductsToXML, but with every product's option group
        /// and name set to BASE on clones, so the file has a single option element holding all
        /// products. Products carry no product_sourceid. Returns true on success and false, with a
        /// dialog, on failure or when collection is off.
        /// </summary>
        private bool _sendProductsToBaseXML(String saveLocation, String mainModelKeyword, out String fileName, ref Document _doc)
        {
            fileName = "";
            if (_collectConditionedData)
            {
                XmlTextWriter writer = null;
                try
                {
                    if (String.IsNullOrEmpty(mainModelKeyword))
                    {
                        // With every option named BASE, the main model branch does not apply, but
                        // the fallback keeps the same default as the other writers.
                        mainModelKeyword = "default";
                    }

                    DateTime dateTime = DateTime.Now;

                    string currentDateTime = dateTime.ToString("yyyy'-'MM'-'dd");

                    currentDateTime = currentDateTime + "--" + dateTime.ToString("HH'-'mm'-'ss");

                    String fileName_ = "";
                    String houseName = "";
                    String houseCode = "";
                    
                    houseName = Utils.getHouseNameFromProject(_doc);
                    houseCode = Utils.getHouseCodeFromProject(_doc);
                    // The name is built the same way as in the plusminus file export, so both
                    // kinds of export for one house at one second share a path.
                    fileName_ = Helpers.Utils.Formatting.RemoveIllegalCharacters(houseName).Replace("\"", "") + "_" + currentDateTime + ".xml";

                    saveLocation = saveLocation + "\\" + fileName_;
                    fileName = fileName_;
                    // These are set before the file opens and keep the new path even if the write
                    // then fails.
                    _lastFileGenerated = saveLocation;

                    // From here the file exists on disk, and the catch block closes the writer to
                    // release it.
                    writer = new XmlTextWriter(saveLocation,  System.Text.Encoding.UTF8);
                    writer.WriteStartDocument();
                    writer.WriteStartElement("plusminus");
                    writer.WriteAttributeString("xmlns", "urn:Pipeline-PlusMinus.xsd");
                    string versionValue = "1.0.2";
                    writer.WriteAttributeString("version", versionValue);

                    string qtySrc = Settings.Default.QtySrc;
                    writer.WriteAttributeString("source", qtySrc);
                    // The header elements are identical to the plusminus export. Only the option
                    // grouping below differs.
                    writer.WriteElementString("housecode", houseCode);
                    writer.WriteElementString("housename", houseName);
                    string series = "";
                    writer.WriteElementString("series", series);
                    if (_products.Count > 0)
                    {
                        List<Product> set = new List<Product>();
                        foreach (Product product in _products)
                        {
                            // A copy takes the BASE option, so the products in _products keep
                            // theirs for any later export on the same collector.
                            Product item = product.Clone();
                            // With every clone named BASE, the sort below produces one group and
                            // cannot reorder groups. As an unstable sort it may still reorder the
                            // products within it.
                            item.OptionGroup = "BASE";
                            item.OptionName = "BASE";
                            set.Add(item);
                        }
                        //sort
                        set.Sort((Product c1, Product c2) => { return c1.OptionName.CompareTo(c2.OptionName); });

                        // previousOption starts as "", which differs from BASE, so the first
                        // product opens the option. The index check keeps that first product from
                        // closing anything.
                        string previousOption = "";
                        int index = 0;

                        foreach (Product item in set)
                        {
                            string category = item.Category;

                            if ((item.OptionName != previousOption) & (index != 0))
                            {
                                writer.WriteEndElement();
                                writer.WriteEndElement();
                            }

                            string condition_ = "";
                            string group_ = "";
                            string description_ = "";
                            string code_ = "";

                            if (item.OptionName != previousOption)
                            {
                                writer.WriteStartElement("option");
                                if (item.OptionName.ToLower() == "main model")
                                {
                                    writer.WriteAttributeString("condition", "");
                                    condition_ = "";
                                    writer.WriteAttributeString("group", mainModelKeyword);
                                    group_ = mainModelKeyword;
                                    writer.WriteAttributeString("description", description_);
                                    description_ = "";
                                    writer.WriteAttributeString("code", mainModelKeyword);
                                    code_ = mainModelKeyword;
                                }
                                else 
                                {
                                    // As every name is BASE, this branch writes the only option:
                                    // its condition and code are ProductXML's values for BASE, and
                                    // its group is BASE.
                                    writer.WriteAttributeString("condition", ProductXML.getOptionCondition(item.OptionName, true));
                                    condition_ = ProductXML.getOptionCondition(item.OptionName, true);
                                    writer.WriteAttributeString("group", item.OptionGroup);
                                    group_ = item.OptionGroup;
                                    writer.WriteAttributeString("description", description_);
                                    description_ = "";
                                    writer.WriteAttributeString("code", ProductXML.getOptionCode(item.OptionName, true));
                                    code_ = ProductXML.getOptionCode(item.OptionName, true);
                                }
                                // The single products list opened here receives all clones.
                                writer.WriteStartElement("products");
                            }

                            previousOption = item.OptionName;

                            writer.WriteStartElement("product");
                            string name_ = Helpers.Utils.Formatting.CleanTextForXML(item.Name);
                            writer.WriteAttributeString("name", name_);
                            string category_ = category;
                            string code = "";
                            // product_code stays empty here too.
                            writer.WriteElementString("product_code", code);
                            
                            string sourceid_ = item.UniqueId;
                            string description = item.Desc;
                            writer.WriteElementString("product_description", description);
                            string qty = item.Quantity;
                            writer.WriteElementString("product_qnt", qty);
                            string unit_ = item.Unit;
                            writer.WriteElementString("product_unit", unit_);
                            string phase_ = item.Phase;
                            writer.WriteElementString("phase_code", phase_);
                            String param_value = "";
                            String param_def = "";
                            // Parameters are written only for products that have a ParameterName,
                            // using the cleaned name as id and the cleaned value as value.
                            if (!String.IsNullOrEmpty(item.ParameterName))
                            {
                                writer.WriteStartElement("parameters");
                                writer.WriteStartElement("parameter");
                                param_value = Helpers.Utils.Formatting.CleanTextForXML(item.ParameterValue);
                                param_def = Helpers.Utils.Formatting.CleanTextForXML(item.ParameterName);
                                writer.WriteAttributeString("value", param_value);
                                writer.WriteAttributeString("id", param_def);
                                writer.WriteEndElement(); //parameter
                                writer.WriteEndElement(); //parameters
                            }
                            writer.WriteEndElement(); //product
                            // The last product closes products and the single BASE option. With
                            // three products this happens at index 2.
                            if (index == (set.Count - 1))
                            {
                                writer.WriteEndElement(); //products
                                writer.WriteEndElement(); //option
                            }
                            index++;
                        }
                    }
                    // Closing the root after the loop also covers an empty _products, where no
                    // option was opened.
                    writer.WriteEndElement(); //plusminus
                    writer.WriteEndDocument();
                    writer.Close();
                    return true;
                }
                catch (Exception ex)
                {
                    // Closing the writer releases the file handle, and the partly written file
                    // stays on disk.
                    if (writer != null) writer.Close();
                    Autodesk.Revit.UI.TaskDialog.Show("Error", ex.Message.ToString());
                    return false;
                }
            }
            else
            {
                // fileName stays empty when conditioned data is not being collected.
                Autodesk.Revit.UI.TaskDialog.Show("Error", "Materials are not set to be collected");
                return false;
            }
        }

        /// <summary>
        /// Writes the as-builthouse layout: the header, then one configuration named BASE that
        /// holds a fixed options block and a single products list with every product. Products are
        /// BASE clones, as in _sendProductsToBaseXML. If _products is empty, the configuration
        /// element has no children. Returns true on success and false, with a dialog, otherwise.
        /// </summary>
        private bool _sendProductsToLSBaseXML(String saveLocation, String mainModelKeyword, out String fileName, ref Document _doc)
        {
            fileName = "";
            if (_collectConditionedData)
            {
                XmlTextWriter writer = null;
                try
                {          
                    if (String.IsNullOrEmpty(mainModelKeyword))
                    {
                        mainModelKeyword = "default";
                    }

                    DateTime dateTime = DateTime.Now;

                    string currentDateTime = dateTime.ToString("yyyy'-'MM'-'dd");

                    currentDateTime = currentDateTime + "--" + dateTime.ToString("HH'-'mm'-'ss");

                    String fileName_ = "";
                    String houseName = "";
                    String houseCode = "";

                    houseName = Utils.getHouseNameFromProject(_doc);
                    houseCode = Utils.getHouseCodeFromProject(_doc);
                    // The file name follows the same house-name-plus-stamp rule as the other
                    // writers.
                    fileName_ = Helpers.Utils.Formatting.RemoveIllegalCharacters(houseName).Replace("\"", "") + "_" + currentDateTime + ".xml";

                    saveLocation = saveLocation + "\\" + fileName_;
                    fileName = fileName_;
                    _lastFileGenerated = saveLocation;

                    writer = new XmlTextWriter(saveLocation, System.Text.Encoding.UTF8);
                    writer.WriteStartDocument();
                    // The root element and namespace differ from the plusminus writers, but the
                    // header elements that follow are the same.
                    writer.WriteStartElement("as-builthouse");
                    
                    writer.WriteAttributeString("xmlns", "urn:Pipeline-AsBuiltHouse.xsd");
                    string versionValue = "1.0.2";
                    writer.WriteAttributeString("version", versionValue);

                    string qtySrc = Settings.Default.QtySrc;
                    writer.WriteAttributeString("source", qtySrc);
                    writer.WriteElementString("housecode", houseCode);
                    writer.WriteElementString("housename", houseName);
                    string series = "";
                    writer.WriteElementString("series", series);

                    // configuration opens before the product check, so it is present and closed
                    // even when there are no products.
                    writer.WriteStartElement("configuration");
                    writer.WriteAttributeString("name", "BASE");

                    if (_products.Count > 0)
                    {
                        List<Product> set = new List<Product>();
                        foreach (Product product in _products)
                        {
                            // Cloning keeps the BASE override off the products held in _products.
                            Product item = product.Clone();
                            item.OptionGroup = "BASE";
                            item.OptionName = "BASE";
                            set.Add(item);
                        }
                        //sort
                        set.Sort((Product c1, Product c2) => { return c1.OptionName.CompareTo(c2.OptionName); });

                        string previousOption = "";
                        // The options block is written and closed before any product. It holds one
                        // option with an empty description and mainModelKeyword as its code, and
                        // only those two attributes are written for it.
                        writer.WriteStartElement("options");
                        string condition_ = "";
                        string group_ = "";
                        string description_ = "";
                        string code_ = "";
                        writer.WriteStartElement("option");
                        condition_ = "";
                        group_ = mainModelKeyword;
                        writer.WriteAttributeString("description", description_);
                        description_ = "";
                        writer.WriteAttributeString("code", mainModelKeyword);
                        code_ = mainModelKeyword;
                        writer.WriteEndElement(); //option
                        writer.WriteEndElement(); //options
                        
                        // products opens once here, outside the loop, and the last product closes
                        // it.
                        writer.WriteStartElement("products");
                        int index = 0;

                        foreach (Product item in set)
                        {
                            string category = item.Category;

                            // With every name BASE, this condition is false for every product: the
                            // first has index 0 and each later one matches previousOption. As a
                            // result products stays open until the last product.
                            if ((item.OptionName != previousOption) & (index != 0))
                            {
                                writer.WriteEndElement();
                                writer.WriteEndElement();
                            }

                            previousOption = item.OptionName;

                            // Product elements carry the same fields as in the plusminus exports,
                            // without product_sourceid.
                            writer.WriteStartElement("product");
                            string name_ = Helpers.Utils.Formatting.CleanTextForXML(item.Name);
                            writer.WriteAttributeString("name", name_);
                            string category_ = category;
                            string code = "";
                            writer.WriteElementString("product_code", code);

                            string sourceid_ = item.UniqueId;
                            string description = item.Desc;
                            writer.WriteElementString("product_description", description);
                            string qty = item.Quantity;
                            writer.WriteElementString("product_qnt", qty);
                            string unit_ = item.Unit;
                            writer.WriteElementString("product_unit", unit_);
                            string phase_ = item.Phase;
                            writer.WriteElementString("phase_code", phase_);
                            String param_value = "";
                            String param_def = "";
                            // A parameter block is added only when a ParameterName is set.
                            if (!String.IsNullOrEmpty(item.ParameterName))
                            {
                                writer.WriteStartElement("parameters");
                                writer.WriteStartElement("parameter");
                                param_value = Helpers.Utils.Formatting.CleanTextForXML(item.ParameterValue);
                                param_def = Helpers.Utils.Formatting.CleanTextForXML(item.ParameterName);
                                writer.WriteAttributeString("value", param_value);
                                writer.WriteAttributeString("id", param_def);
                                writer.WriteEndElement(); //parameter
                                writer.WriteEndElement(); //parameters
                            }
                            writer.WriteEndElement(); //product
                            // Only products is closed here. configuration and the root are closed
                            // after the loop.
                            if (index == (set.Count - 1))
                            {
                                writer.WriteEndElement(); //products
                                
                            }
                            index++;
                        }
                    }
                    // configuration closes here whether or not any products were written.
                    writer.WriteEndElement(); //configuration
                    writer.WriteEndElement(); //as-builthouse
                    writer.WriteEndDocument();
                    writer.Close();
                    return true;
                }
                catch (Exception ex)
                {
                    // The writer is closed to release the file before the error is shown, and
                    // false is returned.
                    if (writer != null) writer.Close();
                    Autodesk.Revit.UI.TaskDialog.Show("Error", ex.Message.ToString());
                    return false;
                }
            }
            else
            {
                // fileName stays empty when conditioned data is not being collected.
                Autodesk.Revit.UI.TaskDialog.Show("Error", "Materials are not set to be collected");
                return false;
            }
        }

        /// <summary>
        /// Writes the same BASE layout as _sendProductsToBaseXML, plus an element_IDs element in
        /// each product holding its UniqueId. Returns true on success and false, with a dialog, on
        /// failure or when collection is off.
        /// </summary>
        private bool _sendProductsToBaseXMLWithIDs(String saveLocation, String mainModelKeyword, out String fileName, ref Document _doc)
        {
            fileName = "";
            if (_collectConditionedData)
            {
                XmlTextWriter writer = null;
                try
                {
                    if (String.IsNullOrEmpty(mainModelKeyword))
                    {
                        mainModelKeyword = "default";
                    }

                    DateTime dateTime = DateTime.Now;

                    string currentDateTime = dateTime.ToString("yyyy'-'MM'-'dd");

                    currentDateTime = currentDateTime + "--" + dateTime.ToString("HH'-'mm'-'ss");

                    String fileName_ = "";
                    String houseName = "";
                    String houseCode = "";

                    houseName = Utils.getHouseNameFromProject(_doc);
                    houseCode = Utils.getHouseCodeFromProject(_doc);
                    // The file name uses the same house-name-plus-stamp rule, so it can coincide
                    // with the other exports made in the same second.
                    fileName_ = Helpers.Utils.Formatting.RemoveIllegalCharacters(houseName).Replace("\"", "") + "_" + currentDateTime + ".xml";

                    saveLocation = saveLocation + "\\" + fileName_;
                    fileName = fileName_;
                    _lastFileGenerated = saveLocation;

                    // Creating the writer creates the file, which the catch block closes on
                    // failure.
                    writer = new XmlTextWriter(saveLocation,  System.Text.Encoding.UTF8);
                    writer.WriteStartDocument();
                    writer.WriteStartElement("plusminus");
                    writer.WriteAttributeString("xmlns", "urn:Pipeline-PlusMinus.xsd");
                    string versionValue = "1.0.2";
                    writer.WriteAttributeString("version", versionValue);

                    string qtySrc = Settings.Default.QtySrc;
                    writer.WriteAttributeString("source", qtySrc);
                    writer.WriteElementString("housecode", houseCode);
                    writer.WriteElementString("housename", houseName);
                    string series = "";
                    writer.WriteElementString("series", series);
                    // An empty _products leaves the file with only the header inside plusminus.
                    if(_products.Count > 0)
                    {
                        List<Product> set = new List<Product>();
                        foreach (Product product in _products)
                        {
                            // BASE is applied to clones, so _products keeps its original option
                            // names.
                            Product item = product.Clone();
                            item.OptionGroup = "BASE";
                            item.OptionName = "BASE";
                            set.Add(item);
                        }
                        //sort
                        set.Sort((Product c1, Product c2) => { return c1.OptionName.CompareTo(c2.OptionName); });

                        string previousOption = "";
                        int index = 0;

                        foreach (Product item in set)
                        {
                            string category = item.Category;

                            if ((item.OptionName != previousOption) & (index != 0))
                            {
                                writer.WriteEndElement();
                                writer.WriteEndElement();
                            }

                            string condition_ = "";
                            string group_ = "";
                            string description_ = "";
                            string code_ = "";

                            // Only the first product opens an option, because every later product
                            // shares the name BASE.
                            if (item.OptionName != previousOption)
                            {
                                writer.WriteStartElement("option");
                                if (item.OptionName.ToLower() == "main model")
                                {
                                    writer.WriteAttributeString("condition", "");
                                    condition_ = "";
                                    writer.WriteAttributeString("group", mainModelKeyword);
                                    group_ = mainModelKeyword;
                                    writer.WriteAttributeString("description", description_);
                                    description_ = "";
                                    writer.WriteAttributeString("code", mainModelKeyword);
                                    code_ = mainModelKeyword;
                                }
                                else
                                {
                                    // The single option takes ProductXML's condition and code for
                                    // BASE, with BASE as its group.
                                    writer.WriteAttributeString("condition", ProductXML.getOptionCondition(item.OptionName, true));
                                    condition_ = ProductXML.getOptionCondition(item.OptionName, true);
                                    writer.WriteAttributeString("group", item.OptionGroup);
                                    group_ = item.OptionGroup;
                                    writer.WriteAttributeString("description", description_);
                                    description_ = "";
                                    writer.WriteAttributeString("code", ProductXML.getOptionCode(item.OptionName, true));
                                    code_ = ProductXML.getOptionCode(item.OptionName, true);
                                }
                                writer.WriteStartElement("products");
                            }

                            previousOption = item.OptionName;

                            writer.WriteStartElement("product");
                            string name_ = Helpers.Utils.Formatting.CleanTextForXML(item.Name);
                            writer.WriteAttributeString("name", name_);
                            string category_ = category;
                            string code = "";
                            writer.WriteElementString("product_code", code);
                            
                            string sourceid_ = item.UniqueId;
                            string description = item.Desc;
                            writer.WriteElementString("product_description", description);
                            string qty = item.Quantity;
                            writer.WriteElementString("product_qnt", qty);
                            string unit_ = item.Unit;
                            writer.WriteElementString("product_unit", unit_);
                            string phase_ = item.Phase;
                            writer.WriteElementString("phase_code", phase_);
                            String param_value = "";
                            String param_def = "";
                            // Parameters are written only for products that have a ParameterName.
                            if (!String.IsNullOrEmpty(item.ParameterName))
                            {
                                writer.WriteStartElement("parameters");
                                writer.WriteStartElement("parameter");
                                param_value = Helpers.Utils.Formatting.CleanTextForXML(item.ParameterValue);
                                param_def = Helpers.Utils.Formatting.CleanTextForXML(item.ParameterName);
                                writer.WriteAttributeString("value", param_value);
                                writer.WriteAttributeString("id", param_def);
                                writer.WriteEndElement(); //parameter
                                writer.WriteEndElement(); //parameters
                            }
                            // element_IDs comes after any parameters block, just before the
                            // product closes, so it is always the last child of each product. For
                            // products added by GetElementsOnPassedConditionals it holds the
                            // element id text.
                            string uniqueId_ = item.UniqueId;
                            writer.WriteElementString("element_IDs", uniqueId_);
                            writer.WriteEndElement(); //product
                            // The last product closes products and the BASE option, leaving only
                            // plusminus open.
                            if (index == (set.Count - 1))
                            {
                                writer.WriteEndElement(); //products
                                writer.WriteEndElement(); //option
                            }
                            index++;
                        }
                    }
                    writer.WriteEndElement(); //plusminus
                    writer.WriteEndDocument();
                    writer.Close();
                    return true;
                }
                catch (Exception ex)
                {
                    // Closing the writer releases the file, and the partial file remains.
                    if (writer != null) writer.Close();
                    Autodesk.Revit.UI.TaskDialog.Show("Error", ex.Message.ToString());
                    return false;
                }
            }
            else
            {
                Autodesk.Revit.UI.TaskDialog.Show("Error", "Materials are not set to be collected");
                return false;
            }
        }
    }
}
