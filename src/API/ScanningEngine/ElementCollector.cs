/*
 * Scans Revit documents for quantities by driving an engine from the ScanningEngine namespace that
 * has the same class name. It delivers the result as pipeline XML, generic XML, as-built XML, an
 * as-built object or a product list. Each public method creates its own engine and builds a
 * document list: the host alone, or its loaded linked documents followed by the host. It then
 * records option support as "Revit" in the settings and passes each component of its list to
 * CollectTheConditionedData once per document. Finally it calls SumProducts with the host before
 * writing or returning. The as-built methods route this setup through CollectBeginning, which also
 * passes the summed products through the _quantitiesAvailable event.
 */
using System.Collections.Generic;
using System.Xml;
using System.Data;
using System.Text;
using System.IO;
using System.Linq;

using Autodesk.Revit.DB;

using QuaveVex.Revit.XRAY.Business;
using QuaveVex.Revit.XRAY.Properties;
using QuaveVex.Revit.XRAY.Helpers;
using QuaveVex.Revit.XRAY.DataAccess.Tools;
using QuaveVex.Revit.XRAY.DataAccess;
using System.Windows;

namespace QuaveVex.Revit.XRAY.API.ScanningEngine
{
    /// <summary>
    /// Holds no scan state apart from the event; every call works on a new inner engine, so no
    /// products carry over from one call to the next.
    /// </summary>
    public class ElementCollector
    {

        /// <summary>
        /// Receives the summed product list and returns the list to keep; with several handlers
        /// subscribed, invoking the event yields only the last handler's return value.
        /// </summary>
        public delegate List<Product> QuantitiesAvailable(List<Product> quantities);
        /// <summary>
        /// Invoked only in CollectBeginning, without a null check, so it depends on the
        /// constructor's subscription to stay non-null.
        /// </summary>
        public event QuantitiesAvailable _quantitiesAvailable;

        /// <summary>
        /// Selects how design options are handled; every switch in this class has a case only for
        /// revitDesignOptions, so any other cast value collects and writes nothing.
        /// </summary>
        public enum OptionSupport
        {
            revitDesignOptions = 0
        }

        public ElementCollector()
        {
            // Subscribing the pass-through handler keeps the event non-null, so CollectBeginning
            // can invoke it directly and, with no other handler, gets back the list it passed in.
            _quantitiesAvailable += MaterialCollection_ready;
        }

        #region Public Methods

        //----------------------------------------------------------------------
        public string[] STATIC_Categories()
        //----------------------------------------------------------------------
        {
            // Has to return "the actual revit category name" in the same order as in the 
            // components table.
            //
            List<string> categoryNames = new List<string>();

            // The array keeps the query's row order, one name per row; an empty table gives an
            // empty array.
            DataTable components = EasyData.FillTable("SELECT Components_Type FROM Components");

            foreach (DataRow component in components.Rows)
                categoryNames.Add(component["Components_Type"].ToString());
            
            return categoryNames.ToArray();
        }

        //----------------------------------------------------------------------
        public void Collect_AsBIMPipelineXML(
            Autodesk.Revit.DB.Document doc,
            Stream stream_out,
            OptionSupport support,
            bool lotSpecific,
            bool sumQuantities = false)
        //----------------------------------------------------------------------
        {
            // Only the host document is scanned here; the overload that takes includeLinks can add
            // linked documents.
            List<Autodesk.Revit.DB.Document> documents = new List<Autodesk.Revit.DB.Document>();

            documents.Add(doc);

            foreach (Autodesk.Revit.DB.Document project in documents)
            {
                // UpdateHanding runs on every listed document before any collection begins.
                XRAY.Helpers.Utils.UpdateHanding(project);
            }
            // A fresh engine per call, so no products remain from an earlier export.
            XRAY.ScanningEngine.ElementCollector scanningEngineMain = new XRAY.ScanningEngine.ElementCollector();
            System.Collections.Generic.List<Business.Component> categories = new System.Collections.Generic.List<Component>();

            // Each row of the Components table becomes one Component, so every configured category
            // is scanned.
            foreach (DataRow row in XRAY.DataAccess.Tools.EasyData.FillTable("SELECT * FROM Components").Rows)
                categories.Add(new Component(row));

            //-----------------------
            switch (support)
            //-----------------------
            {
                case OptionSupport.revitDesignOptions:
                    {
                        foreach (Document project in documents)
                        {
                            // The setting is written and saved once per document, before that
                            // document's categories are scanned.
                            Properties.Settings.Default.OptionsSupport = "Revit";
                            Properties.Settings.Default.Save();

                            foreach (Component category in categories)
                            {
                                scanningEngineMain.CollectConditionedData = true;
                                // Job carries lotSpecific into the engine; the same flag later
                                // picks the writer.
                                scanningEngineMain.Job = lotSpecific;

                                // Products from every category and document accumulate in the one
                                // engine; nothing is written until all of them are collected.
                                scanningEngineMain.CollectTheConditionedData(category, project, null);
                            }
                        }
                        // Summing happens once, after all documents, and is handed the host
                        // document.
                        scanningEngineMain.SumProducts(ref doc);

                        // lotSpecific picks the job writer; otherwise the main-model writer is
                        // given Settings.Default.MainModelKeyword.
                        if (lotSpecific)
                        {
                            scanningEngineMain._sendProductsToJobXMLTextWriter(stream_out, ref doc);
                        }
                        else
                        {
                            scanningEngineMain._sendProductsToXMLTextWriter(Settings.Default.MainModelKeyword, stream_out, ref doc);
                        }
                        break;
                    }
            }
        }

        //----------------------------------------------------------------------
        public void Collect_AsBIMPipelineXML(
            Autodesk.Revit.DB.Document doc,
            Stream stream_out,
            OptionSupport support,
            bool lotSpecific,
            bool includeLinks,
            bool sumQuantities = false)
        //----------------------------------------------------------------------
        {
            // A call with five positional arguments binds to the previous overload, because C#
            // prefers the candidate that needs no default argument, and its fifth bool then means
            // sumQuantities; pass includeLinks with a sixth argument or by name to reach this one.
            List<Autodesk.Revit.DB.Document> documents = new List<Autodesk.Revit.DB.Document>();

            if (includeLinks)
            {
                // The list is replaced by the loaded linked documents, so with includeLinks the
                // host is appended last and scanned after its links; without it the host is the
                // only entry.
                documents = GetLinkedDocuments(doc);
            }
            documents.Add(doc);

            foreach (Autodesk.Revit.DB.Document project in documents)
            {
                // UpdateHanding is applied to linked documents too, not only to the host.
                XRAY.Helpers.Utils.UpdateHanding(project);
            }
            XRAY.ScanningEngine.ElementCollector scanningEngineMain = new XRAY.ScanningEngine.ElementCollector();
            System.Collections.Generic.List<Business.Component> categories = new System.Collections.Generic.List<Component>();

            foreach (DataRow row in XRAY.DataAccess.Tools.EasyData.FillTable("SELECT * FROM Components").Rows)
                categories.Add(new Component(row));

            //-----------------------
            switch (support)
            //-----------------------
            {
                case OptionSupport.revitDesignOptions:
                    {
                        foreach (Document project in documents)
                        {
                            Properties.Settings.Default.OptionsSupport = "Revit";
                            Properties.Settings.Default.Save();

                            foreach (Component category in categories)
                            {
                                scanningEngineMain.CollectConditionedData = true;
                                scanningEngineMain.Job = lotSpecific;

                                scanningEngineMain.CollectTheConditionedData(category, project, null);
                            }
                        }
                        // Products from linked documents are summed together with the host's, and
                        // the host document is what SumProducts receives.
                        scanningEngineMain.SumProducts(ref doc);

                        if (lotSpecific)
                        {
                            scanningEngineMain._sendProductsToJobXMLTextWriter(stream_out, ref doc);
                        }
                        else
                        {
                            scanningEngineMain._sendProductsToXMLTextWriter(Settings.Default.MainModelKeyword, stream_out, ref doc);
                        }
                        break;
                    }
            }
        }

        // Collect Specfic
        //----------------------------------------------------------------------
        public void Collect_AsBIMPipelineXML_Specifically(
            Autodesk.Revit.DB.Document doc,
            List<Business.Component> categories,
            Stream stream_out,
            OptionSupport support,
            bool lotSpecific,
            bool includeLinks = false,
            bool sumQuantities = false)
        //----------------------------------------------------------------------
        {
            // Collection and writing both happen inside a transaction on the host that is always
            // rolled back, so any change made to the host model meanwhile is discarded; if
            // something throws, disposing the still-started transaction rolls it back as well.
            using (Transaction trans = new Transaction(doc, "UngroupOptions1"))
            {
                // Start fails if the host already has an open transaction or cannot be modified,
                // so this method must be called where a new transaction is allowed.
                trans.Start();

                // Unlike the overloads above, no UpdateHanding runs here, and the categories come
                // from the caller rather than from the Components table.
                XRAY.ScanningEngine.ElementCollector scanningEngineMain = new XRAY.ScanningEngine.ElementCollector();

                List<Autodesk.Revit.DB.Document> documents = new List<Autodesk.Revit.DB.Document>();

                if (includeLinks)
                {
                    documents = GetLinkedDocuments(doc);
                }
                documents.Add(doc);

                //-----------------------
                switch (support)
                //-----------------------
                {
                    case OptionSupport.revitDesignOptions:
                        {
                            // Written and saved once per call, before the loops, rather than once
                            // per document.
                            Properties.Settings.Default.OptionsSupport = "Revit";
                            Properties.Settings.Default.Save();

                            foreach (Document project in documents)
                            {
                                foreach (Component category in categories)
                                {
                                    scanningEngineMain.CollectConditionedData = true;
                                    scanningEngineMain.Job = lotSpecific;

                                    scanningEngineMain.CollectTheConditionedData(category, project, null);
                                }
                            }
                            scanningEngineMain.SumProducts(ref doc);

                            if (lotSpecific)
                                scanningEngineMain._sendProductsToJobXMLTextWriter(stream_out, ref doc);
                            else
                                scanningEngineMain._sendProductsToXMLTextWriter(Settings.Default.MainModelKeyword, stream_out, ref doc);
                            break;
                        }
                }
                // The rollback comes after the stream has been written, so the output reflects the
                // model as it stood inside the transaction.
                trans.RollBack();
            }
        }

        //----------------------------------------------------------------------
        public List<Product> Collect_AsProducts_Specifically(
            Autodesk.Revit.DB.Document doc,
            List<Business.Component> categories,
            OptionSupport support,
            bool lotSpeciic,
            bool includeLinks = false,
            bool sumQuantities = false)
        //----------------------------------------------------------------------
        {
            // Returns the summed products instead of writing XML.
            XRAY.ScanningEngine.ElementCollector scanningEngineMain = new XRAY.ScanningEngine.ElementCollector();

            List<Autodesk.Revit.DB.Document> documents = new List<Autodesk.Revit.DB.Document>();

            if (includeLinks)
            {
                documents = GetLinkedDocuments(doc);
            }
            documents.Add(doc);

            // Documents are gathered before the transaction starts; only collection runs inside
            // it.
            using (Transaction trans = new Transaction(doc, "UngroupOptions1"))
            {
                trans.Start();

                //-----------------------
                switch (support)
                //-----------------------
                {
                    case OptionSupport.revitDesignOptions:
                        {
                            Properties.Settings.Default.OptionsSupport = "Revit";
                            Properties.Settings.Default.Save();

                            foreach (Document project in documents)
                            {
                                foreach (Component category in categories)
                                {
                                    scanningEngineMain.CollectConditionedData = true;
                                    scanningEngineMain.Job = lotSpeciic;

                                    scanningEngineMain.CollectTheConditionedData(category, project, null);
                                }
                            }
                            break;
                        }
                }
                trans.RollBack();
            }
            // Summing runs after the rollback, outside any transaction.
            scanningEngineMain.SumProducts(ref doc);
            List<Product> ret = new List<Product>();

            // Products are copied one by one into a new list, so adding to or removing from the
            // returned list leaves the engine's collection unchanged.
            foreach (Product p in scanningEngineMain.Products)
            {
                ret.Add(p);
            }
            return ret;
        }

        //----------------------------------------------------------------------
        public List<Product> Collect_AsProducts(
            Autodesk.Revit.DB.Document doc,
            OptionSupport support,
            bool lotSpecific,
            bool includeLinks = false,
            bool sumQuantities = false)
        //----------------------------------------------------------------------
        {
            // Same steps as Collect_AsProducts_Specifically, except that the categories are every
            // row of the Components table.
            XRAY.ScanningEngine.ElementCollector scanningEngineMain = new XRAY.ScanningEngine.ElementCollector();

            List<Autodesk.Revit.DB.Document> documents = new List<Autodesk.Revit.DB.Document>();

            if (includeLinks)
            {
                documents = GetLinkedDocuments(doc);
            }
            documents.Add(doc);

            using (Transaction trans = new Transaction(doc, "UngroupOptions1"))
            {
                trans.Start();

                // The Components table is read while the transaction is open.
                System.Collections.Generic.List<Business.Component> categories = new System.Collections.Generic.List<Component>();

                foreach (DataRow row in XRAY.DataAccess.Tools.EasyData.FillTable("SELECT * FROM Components").Rows)
                    categories.Add(new Component(row));

                //-----------------------
                switch (support)
                //-----------------------
                {
                    case OptionSupport.revitDesignOptions:
                        {
                            Properties.Settings.Default.OptionsSupport = "Revit";
                            Properties.Settings.Default.Save();

                            foreach (Document project in documents)
                            {
                                foreach (Component category in categories)
                                {
                                    scanningEngineMain.CollectConditionedData = true;
                                    scanningEngineMain.Job = lotSpecific;

                                    scanningEngineMain.CollectTheConditionedData(category, project, null);
                                }
                            }
                            break;
                        }
                }
                trans.RollBack();
            }
            scanningEngineMain.SumProducts(ref doc);
            List<Product> ret = new List<Product>();

            foreach (Product p in scanningEngineMain.Products)
            {
                ret.Add(p);
            }
            return ret;
        }

        //----------------------------------------------------------------------
        public void Collect_AsXML(
            Autodesk.Revit.DB.Document doc,
            Stream stream_out,
            OptionSupport support,
            bool lotSpecific,
            bool sumQuantities = false)
        //----------------------------------------------------------------------
        {
            // Only the host is scanned, since includeLinks stays at its default of false.
            List<Product> products = Collect_AsProducts(doc, support, lotSpecific, sumQuantities: sumQuantities);

            // Writing the generic XML also closes stream_out.
            WriteGenericXML(products, stream_out);
        }

        //----------------------------------------------------------------------
        public void Collect_AsXML_Specifically(
            Autodesk.Revit.DB.Document doc,
            List<Business.Component> categories,
            Stream stream_out,
            OptionSupport support,
            bool lotSpecific, 
            bool sumQuantities = false)
        //----------------------------------------------------------------------
        {
            // Same as Collect_AsXML but limited to the given categories; linked documents are
            // again left out.
            List<Product> products = Collect_AsProducts_Specifically(doc, categories, support, lotSpecific, sumQuantities: sumQuantities);

            WriteGenericXML(products, stream_out);
        }

        //----------------------------------------------------------------------
        public void Collect_AsBuilt_AsXML(
            Autodesk.Revit.DB.Document doc,
            Stream stream_out,
            OptionSupport optionScanner,
            string configurationName)
        //----------------------------------------------------------------------
        {
            // UpdateHanding runs on the host only, before the engine is filled.
            XRAY.Helpers.Utils.UpdateHanding(doc);

            XRAY.ScanningEngine.ElementCollector scanningEngineMain = new XRAY.ScanningEngine.ElementCollector();
            // CollectBeginning fills the engine with summed products, always in job mode, before
            // anything is saved.
            CollectBeginning(doc, scanningEngineMain, optionScanner);

            scanningEngineMain.SaveSolve_AsBuiltXML(stream_out, ref doc, configurationName);

        }

        //----------------------------------------------------------------------
        public void Collect_AsBuilt_AsXML(
            Autodesk.Revit.DB.Document doc,
            Stream stream_out,
            OptionSupport optionScanner,
            API.Models.Configuration configuration)
        //----------------------------------------------------------------------
        {
            XRAY.Helpers.Utils.UpdateHanding(doc);

            XRAY.ScanningEngine.ElementCollector scanningEngineMain = new XRAY.ScanningEngine.ElementCollector();
            CollectBeginning(doc, scanningEngineMain, optionScanner);

            scanningEngineMain.SaveSolve_AsBuiltXML(stream_out, ref doc, configuration);

        }

        //----------------------------------------------------------------------
        public void Collect_AsBuilt_AsXML(
            Autodesk.Revit.DB.Document doc,
            Stream stream_out,
            OptionSupport optionScanner,
            API.Models.Configuration configuration, 
            bool includeLinks)
        //----------------------------------------------------------------------
        {
            // Even when includeLinks reaches CollectBeginning and linked documents are scanned,
            // UpdateHanding here runs on the host alone.
            XRAY.Helpers.Utils.UpdateHanding(doc);

            XRAY.ScanningEngine.ElementCollector scanningEngineMain = new XRAY.ScanningEngine.ElementCollector();
            CollectBeginning(doc, scanningEngineMain, optionScanner, includeLinks);

            scanningEngineMain.SaveSolve_AsBuiltXML(stream_out, ref doc, configuration);

        }

        //----------------------------------------------------------------------
        public void Collect_AsBuilt_AsXML(
            Autodesk.Revit.DB.Document doc,
            Stream stream_out,
            OptionSupport optionScanner,
            API.Models.Configuration configuration, 
            string houseName, 
            string houseCode
        )
        //----------------------------------------------------------------------
        {
            XRAY.Helpers.Utils.UpdateHanding(doc);

            XRAY.ScanningEngine.ElementCollector scanningEngineMain = new XRAY.ScanningEngine.ElementCollector();
            CollectBeginning(doc, scanningEngineMain, optionScanner);

            // houseName and houseCode only reach the saver; collection is the same as in the other
            // overloads.
            scanningEngineMain.SaveSolve_AsBuiltXML(stream_out, ref doc, configuration, houseName, houseCode);
        }
        //----------------------------------------------------------------------
        public void Collect_AsBuilt_AsXML(
            Autodesk.Revit.DB.Document doc,
            Stream stream_out,
            OptionSupport optionScanner,
            API.Models.Configuration configuration,
            string houseName,
            string houseCode,
            string seriesName,
            string source
        )
        //----------------------------------------------------------------------
        {
            XRAY.Helpers.Utils.UpdateHanding(doc);

            XRAY.ScanningEngine.ElementCollector scanningEngineMain = new XRAY.ScanningEngine.ElementCollector();
            CollectBeginning(doc, scanningEngineMain, optionScanner);

            scanningEngineMain.SaveSolve_AsBuiltXML(stream_out, ref doc, configuration, houseName, houseCode, seriesName, source);
        }

        //----------------------------------------------------------------------
        public void Collect_AsBuilt_AsXML(
            Autodesk.Revit.DB.Document doc,
            Stream stream_out,
            OptionSupport optionScanner,
            API.Models.Configuration configuration,
            string houseName,
            string houseCode,
            string seriesName,
            string source,
            string version
        )
        //----------------------------------------------------------------------
        {
            XRAY.Helpers.Utils.UpdateHanding(doc);

            XRAY.ScanningEngine.ElementCollector scanningEngineMain = new XRAY.ScanningEngine.ElementCollector();
            CollectBeginning(doc, scanningEngineMain, optionScanner);

            // Each extra argument is handed unchanged to SaveSolve_AsBuiltXML; collection does not
            // depend on them.
            scanningEngineMain.SaveSolve_AsBuiltXML(stream_out, ref doc, configuration, houseName, houseCode, seriesName, source, version);
        }

        //----------------------------------------------------------------------
        public API.Models.asbuilthouse Collect_AsBuilt_Virtual(
            Autodesk.Revit.DB.Document doc,
            OptionSupport optionScanner,
            string configurationName
        )
        //----------------------------------------------------------------------
        {
            // Unlike the XML overloads, the virtual ones call no UpdateHanding and return the
            // as-built object instead of writing a stream.
            XRAY.ScanningEngine.ElementCollector scanningEngineMain = new XRAY.ScanningEngine.ElementCollector();
            CollectBeginning(doc, scanningEngineMain, optionScanner);

            return scanningEngineMain.SaveSolve_AsBuiltVirtual(ref doc, configurationName);
        }
        //----------------------------------------------------------------------
        public API.Models.asbuilthouse Collect_AsBuilt_Virtual(
            Autodesk.Revit.DB.Document doc,
            OptionSupport optionScanner,
            API.Models.Configuration configuration
        )
        //----------------------------------------------------------------------
        {
            XRAY.ScanningEngine.ElementCollector scanningEngineMain = new XRAY.ScanningEngine.ElementCollector();
            CollectBeginning(doc, scanningEngineMain, optionScanner);

            return scanningEngineMain.SaveSolve_AsBuiltVirtual(ref doc, configuration);
        }
        //----------------------------------------------------------------------
        public API.Models.asbuilthouse Collect_AsBuilt_Virtual(
            Autodesk.Revit.DB.Document doc,
            OptionSupport optionScanner,
            API.Models.Configuration configuration,
            string houseName,
            string houseCode
        )
        //----------------------------------------------------------------------
        {
            XRAY.ScanningEngine.ElementCollector scanningEngineMain = new XRAY.ScanningEngine.ElementCollector();
            CollectBeginning(doc, scanningEngineMain, optionScanner);

            return scanningEngineMain.SaveSolve_AsBuiltVirtual(ref doc, configuration, houseName, houseCode);
        }
        //----------------------------------------------------------------------
        public API.Models.asbuilthouse Collect_AsBuilt_Virtual(
            Autodesk.Revit.DB.Document doc,
            OptionSupport optionScanner,
            API.Models.Configuration configuration,
            string houseName,
            string houseCode,
            string seriesName,
            string source
        )
        //----------------------------------------------------------------------
        {
            XRAY.ScanningEngine.ElementCollector scanningEngineMain = new XRAY.ScanningEngine.ElementCollector();
            CollectBeginning(doc, scanningEngineMain, optionScanner);

            return scanningEngineMain.SaveSolve_AsBuiltVirtual(ref doc, configuration, houseName, houseCode, seriesName, source);
        }

        //----------------------------------------------------------------------
        public API.Models.asbuilthouse Collect_AsBuilt_Virtual(
            Autodesk.Revit.DB.Document doc,
            OptionSupport optionScanner,
            API.Models.Configuration configuration,
            string houseName,
            string houseCode,
            string seriesName,
            string source,
            string version
        )
        //----------------------------------------------------------------------
        {
            XRAY.ScanningEngine.ElementCollector scanningEngineMain = new XRAY.ScanningEngine.ElementCollector();
            CollectBeginning(doc, scanningEngineMain, optionScanner);

            return scanningEngineMain.SaveSolve_AsBuiltVirtual(ref doc, configuration, houseName, houseCode, seriesName, source, version);
        }

        //----------------------------------------------------------------------
        internal void CollectBeginning(
            Autodesk.Revit.DB.Document doc,
            XRAY.ScanningEngine.ElementCollector scanningEngineMain,
            OptionSupport optionScanner,
            bool includeLinks = false
        )
        //----------------------------------------------------------------------
        {
            //-----------------------
            switch (optionScanner)
            //-----------------------
            {
                // Fills the caller's engine in place, and the caller reads its products
                // afterwards, so nothing is returned.
                case OptionSupport.revitDesignOptions:
                    {
                        // The option setting goes through OverwriteOptionSupportSetting here,
                        // whereas the other methods set and save Properties.Settings directly.
                        XRAY.Helpers.Utils.Settings.OverwriteOptionSupportSetting("Revit");

                        List<Autodesk.Revit.DB.Document> documents = new List<Autodesk.Revit.DB.Document>();

                        // As elsewhere, linked documents come first and the host is appended last.
                        if (includeLinks)
                        {
                            documents = GetLinkedDocuments(doc);
                        }
                        documents.Add(doc);

                        scanningEngineMain.CollectConditionedData = true;
                        // Job is always true on this path; there is no lot-specific switch here.
                        scanningEngineMain.Job = true;

                        foreach (Document project in documents)
                        {
                            // ComponentsManager.GetAll is called once per document, so the
                            // component rows are read again for each one.
                            foreach (DataRow component in XRAY.DataAccess.ComponentsManager.GetAll().Rows)
                            {
                                scanningEngineMain.CollectTheConditionedData(new Component(component), project, null);
                            }
                        }
                        // Summing runs before the event, so handlers receive the totals.
                        scanningEngineMain.SumProducts(ref doc);
                        // The engine's Products is replaced by whatever the event returns,
                        // converted with ToProducts; with only the constructor's handler
                        // subscribed, that is the summed list itself.
                        scanningEngineMain.Products = _quantitiesAvailable(scanningEngineMain.Products.ToList()).ToProducts();
                        break;
                    }
            }
        }
        #endregion

        #region Private Methods

        //----------------------------------------------------------------------
        private List<Product> MaterialCollection_ready(List<Product> quantities)
        //----------------------------------------------------------------------
        {
            // Returns the very list it receives, so the event changes nothing unless another
            // handler is added.
            return quantities;
        }

        //----------------------------------------------------------------------
        private void WriteGenericXML(List<Product> result, Stream stream_out)
        //----------------------------------------------------------------------
        {
            // Disposing the XmlTextWriter also closes stream_out, so the caller cannot write more
            // to that stream afterwards.
            using (XmlTextWriter textWriter = new XmlTextWriter(stream_out, Encoding.UTF8))
            {
                textWriter.WriteStartDocument();
                // Each non-null product becomes one child of this root; null entries produce no
                // output.
                textWriter.WriteStartElement("productCollection");
                textWriter.WriteAttributeString("version", "1.0.0");

                foreach (Product product in result)
                {
                    if (product != null)
                    {
                        textWriter.WriteStartElement("product");
                        // Null strings are written as empty values, so every product element has
                        // the same children; for example, a product whose Name is null still gets
                        // name="".
                        textWriter.WriteAttributeString("name", product.Name ?? "");
                        textWriter.WriteElementString("product_description", product.Desc ?? "");
                        textWriter.WriteElementString("product_quantity", product.Quantity ?? "");
                        textWriter.WriteElementString("product_unit", product.Unit ?? "");
                        textWriter.WriteElementString("product_uniqueId", product.UniqueId ?? "");
                        textWriter.WriteElementString("product_optionName", product.OptionName ?? "");
                        textWriter.WriteElementString("product_optionGroup", product.OptionGroup ?? "");
                        textWriter.WriteElementString("product_parameterName", product.ParameterName ?? "");
                        textWriter.WriteElementString("product_parameterValue", product.ParameterValue ?? "");
                        textWriter.WriteElementString("product_category", product.Category ?? "");

                        // The condition element is always written and stays empty when
                        // ProductCondition is null.
                        textWriter.WriteStartElement("condition");

                        if (product.ProductCondition != null)
                        {
                            textWriter.WriteElementString("condition_name", product.ProductCondition.Name ?? "");
                            textWriter.WriteElementString("condition_description", product.ProductCondition.Desc ?? "");
                            textWriter.WriteElementString("condition_quantity", product.ProductCondition.Quantity ?? "");
                            textWriter.WriteElementString("condition_round", product.ProductCondition.Round.ToString());
                        }

                        textWriter.WriteEndElement();
                        // product_groups is always present; with VREZGroups of {"A", null} it
                        // holds two product_group_name elements, the second one empty.
                        textWriter.WriteStartElement("product_groups");

                        if (product.VREZGroups != null)
                        {
                            foreach (string vrezGroup in product.VREZGroups)
                            {
                                textWriter.WriteElementString("product_group_name", vrezGroup ?? "");
                            }
                        }
                        textWriter.WriteEndElement();

                        textWriter.WriteEndElement();
                    }
                }
                // Closes the root element before the writer is disposed.
                textWriter.WriteEndElement();
            }
        }

        //----------------------------------------------------------------------
        private static List<Autodesk.Revit.DB.Document> GetLinkedDocuments(Autodesk.Revit.DB.Document doc)
        //----------------------------------------------------------------------
        {
            // Returns loaded linked documents in the order the collector yields their instances;
            // the host itself is not in the list.
            List<Autodesk.Revit.DB.Document> collectDocs = new List<Autodesk.Revit.DB.Document>();
            FilteredElementCollector fec = new FilteredElementCollector(doc);
            // Only RevitLinkInstance elements in the links category are gathered; their types
            // supply the load status.
            IList<Element> linkedElements = fec
                .OfCategory(BuiltInCategory.OST_RvtLinks)
                .OfClass(typeof(RevitLinkInstance))
                .ToElements();

            foreach (Element linkedElement in linkedElements)
            {
                var revitLinkInstance = linkedElement as RevitLinkInstance;
                // Each instance's type is looked up in the host to read whether the link is
                // loaded, and unloaded links are skipped.
                var revitLinkType = doc.GetElement(revitLinkInstance.GetTypeId()) as RevitLinkType;

                // Several instances of one loaded link share one document, which is added once
                // so that it is scanned once.
                if (revitLinkType.GetLinkedFileStatus() == LinkedFileStatus.Loaded && !collectDocs.Contains(revitLinkInstance.GetLinkDocument()))
                {
                    collectDocs.Add(revitLinkInstance.GetLinkDocument());
                }
            }
            return collectDocs;
        }
        #endregion
    }
}
