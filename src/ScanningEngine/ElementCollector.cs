/*
 * Gathers the Revit elements of one component category, runs them through a set of conditions and
 * hands the surviving results on to FormulateProductsOnPassedConditionals or
 * GetElementsOnPassedConditionals. The constructor reloads shared lookup tables on App.thisApp and
 * fills the category, parameter-alias and room-abbreviation dictionaries, so it must run before
 * any collection. Elements are gathered in two passes. The first takes elements whose design
 * option parameter reads "Main Model", and the second takes elements inside design options. Both
 * passes prepend onto one LL_Elements linked list. ConditionsOps then filters that list against
 * the chosen conditions and returns an LL_ElementMaterialCondition for the final step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using Autodesk.Revit.DB;
using QuaveVex.Revit.XRAY.Business;
using QuaveVex.Revit.XRAY.DataAccess;

namespace QuaveVex.Revit.XRAY.ScanningEngine
{
    public partial class ElementCollector
    {
        static string _lastFileGenerated;

        #region Properties

        internal bool CollectConditionedData
        {
            get { return _collectConditionedData; }
            set { _collectConditionedData = value; }
        }

        /// <summary>
        /// Used as the single condition when CollectPreview gets no condition list, or when
        /// _collectTheConditionedData is told not to run all active conditions.
        /// </summary>
        internal Condition Condition
        {
            get { return _condition; }
            set { _condition = value; }
        }

        public Products Products
        {
            get { return _products; }
            set { _products = value; }
        }

        /// <summary>
        /// When true, the design-option pass scans only primary design options and skips the
        /// others.
        /// </summary>
        internal bool Job
        {
            get { return _job; }
            set { _job = value; }
        }

        public List<Product> FullProducts
        {
            get { return _fullProducts; }
            set { _fullProducts = value; }
        }

        #endregion Properties

        #region Fields (private/internal)

        private Products _products = new Products();
        List<Element> uniqueElems = new List<Element>();
        private bool _collectConditionedData = false;
        private Condition _condition = null;
        private bool _job = false;
        /// <summary>
        /// Holds the list head as built by the last
        /// collectQualifyingElementsAndFilterThroughConditions run, captured before the conditions
        /// run, since that list is later passed by ref and the local may be reassigned.
        /// </summary>
        private LL_Elements collectedElements = null;
        /// <summary>
        /// Set only by CollectTheConditionedData(Component, ...), and kept on the instance
        /// afterwards, so later runs that load active conditions from the table still narrow them
        /// by these groups until it is set again.
        /// </summary>
        private List<ConditionGroup> ActiveConditionGroups = null;
        /// <summary>
        /// Maps each BuiltInCategory name to its value; the filter setups index it with a
        /// component's category text, which throws KeyNotFoundException if that text is not such a
        /// name.
        /// </summary>
        Dictionary<string, BuiltInCategory> RevitCategories = new Dictionary<string, BuiltInCategory>();
        /// <summary>
        /// Keyed by (component category, alias) and giving the real parameter name for that alias.
        /// </summary>
        Dictionary<Tuple<string, string>, string> ParameterAliases = new Dictionary<Tuple<string, string>, string>();
        Dictionary<string, string> RoomAbbreviations = new Dictionary<string, string>();
        List<Product> _fullProducts = new List<Product>();

        #endregion Fields (private/internal)



        #region Constructors (internal)

        internal ElementCollector()
        {
            // Each new collector overwrites these shared tables on App.thisApp; later steps read
            // dtComponents in _collectTheConditionedData and dtActiveConditions when conditions
            // are loaded.
            App.thisApp.dtComponents = ComponentsManager.GetComponents();
            App.thisApp.dtActiveConditions = ConditionsManager.GetActiveConditions();
            App.thisApp.dtScanningOptions = ScanningOptionsManager.GetAllScanningOptions();

            App.thisApp.dtLevelAlias = LevelAliasManager.GetAll();

            foreach (BuiltInCategory value in Enum.GetValues(typeof(BuiltInCategory)))
            {
                // BuiltInCategory has several names that share one numeric value, but each
                // ToString call yields one name, so such values are stored once under that name.
                RevitCategories[value.ToString()] = value;
            }

            foreach (DataRow row in ParameterAliasManager.GetAll().Rows)
            {
                // Dictionary.Add throws ArgumentException when two rows give the same category and
                // alias, so a duplicate alias row stops construction.
                ParameterAliases.Add(new Tuple<string, string>(ComponentsManager.GetCategory(Convert.ToInt32(row["Components_Id"])), Convert.ToString(row["ParameterAlias_Alias"])), Convert.ToString(row["ParameterAlias_Parameter"]));
            }

            foreach (DataRow row in RoomAbbreviationsManager.GetAll().Rows)
            {
                // As above, a repeated room name throws here instead of overwriting the earlier
                // abbreviation.
                RoomAbbreviations.Add(Convert.ToString(row["RoomAbbreviations_Name"]), Convert.ToString(row["RoomAbbreviations_Abbreviation"]));
            }
        }
        #endregion Constructors (all internal)

        #region Methods (all internal and private)



        /// <summary>
        /// With no list, DoAllActiveConditions is false and the Condition property is used; e.g. if
        /// Condition is also null, the single-condition path is skipped and all active conditions
        /// for the category are loaded from the table.
        /// </summary>
        internal void CollectPreview(Component cmp, Document _doc, LL_Conditions conditionsToProcess = null)
        {
            if (conditionsToProcess == null)
            {
                collectQualifyingElementsAndFilterThroughConditions(cmp, ref _doc, false);
            }
            else
            {
                collectQualifyingElementsAndFilterThroughConditions(cmp, ref _doc, true, conditionsToProcess);
            }
        }

        /// <summary>
        /// Unlike CollectPreview, the given conditions are used as they are, with no fallback, and
        /// the results go to GetElementsOnPassedConditionals.
        /// </summary>
        internal void CollectSelectPreview(Component cmp, Document _doc, LL_Conditions conditionsToProcess)
        {
            collectSelectQualifyingElementsAndFilterThroughConditions(cmp, ref _doc, conditionsToProcess);
        }

        /// <summary>
        /// Stores the groups first because populateDataGridWithValidElements reads them when it
        /// loads the active conditions.
        /// </summary>
        internal void CollectTheConditionedData(Component cmp, Document _doc, List<ConditionGroup> _conditiongroups = null)
        {
            ActiveConditionGroups = _conditiongroups;
            collectQualifyingElementsAndFilterThroughConditions(cmp, ref _doc);
        }


        /// <summary>
        /// Each element is run on its own as a one-node list, so conditions are evaluated and
        /// results formulated once per element; elements whose category has no component row are
        /// skipped.
        /// </summary>
        internal void CollectTheConditionedData(IEnumerable<Element> elements, Document _doc)
        {
            foreach(Element elem in elements)
            {
                _collectTheConditionedData(elem, ref _doc);
            }
        }

        private void collectQualifyingElementsAndFilterThroughConditions(Component cmp, ref Document _doc, bool DoAllActiveConditions = true, LL_Conditions conditionsToProcess = null)
        {
            LL_Elements QualifyingElements = null;

            #region Setup the element filter

            // The main-model pass runs first and fills the list; the design-option pass then
            // prepends onto that same list, so the final head holds elements from both passes.
            SetupFilterAndRetrieveQualifyingElements_MainModel(cmp.Name, ref _doc, ref QualifyingElements, cmp.BuiltInCategory);
            QualifyingElements = SetupFilterAndRetrieveQualifyingElements_Options(cmp.Name, ref _doc, QualifyingElements, cmp.BuiltInCategory);

            collectedElements = QualifyingElements;

            // True means loading the active conditions, or using conditionsToProcess when given;
            // false means the single Condition property, which falls back to the active conditions
            // when it is null.
            if (DoAllActiveConditions)
            {
                populateDataGridWithValidElements(ref QualifyingElements, cmp.Name, ref _doc, null, conditionsToProcess);
            }
            else
            {
                populateDataGridWithValidElements(ref QualifyingElements, cmp.Name, ref _doc, _condition);
            }
            #endregion

        }

        private void collectSelectQualifyingElementsAndFilterThroughConditions(Component cmp, ref Document _doc, LL_Conditions conditionsToProcess)
        {
            LL_Elements QualifyingElements = null;

            #region Setup the element filter

            SetupFilterAndRetrieveQualifyingElements_MainModel(cmp.Name, ref _doc, ref QualifyingElements, cmp.BuiltInCategory);
            QualifyingElements = SetupFilterAndRetrieveQualifyingElements_Options(cmp.Name, ref _doc, QualifyingElements, cmp.BuiltInCategory);

            populateSelectWithValidElements(ref QualifyingElements, cmp.Name, ref _doc, conditionsToProcess);

            #endregion
        }

        private void _collectTheConditionedData(Element elem, ref Document _doc, bool DoAllActiveConditions = true)
        {
            LL_Elements QualifyingElements = null;
            #region Setup the element filter
            QualifyingElements = new LL_Elements(elem);


            // Requires the element to have a category; the category id's integer value is cast
            // straight to BuiltInCategory.
            BuiltInCategory bic = (BuiltInCategory)elem.Category.Id.IntegerValue;
            string component = "";
            // Finds the component whose Components_OST matches the enum name, e.g. a wall gives
            // "OST_Walls"; the first matching row wins.
            foreach (DataRow row in App.thisApp.dtComponents.Rows)
            {
                if (Convert.ToString(row["Components_OST"]) == bic.ToString())
                {
                    component = Convert.ToString(row["Components_Type"]);
                    break;
                }
            }

            // With no matching component row, the element is dropped without running any
            // condition.
            if (!string.IsNullOrEmpty(component))
                if (DoAllActiveConditions)
                    populateDataGridWithValidElements(ref QualifyingElements, component, ref _doc);
                else
                    populateDataGridWithValidElements(ref QualifyingElements, component, ref _doc, _condition);

            #endregion
        }

        private void SetupFilterAndRetrieveQualifyingElements_MainModel(string category, ref Document _doc, ref LL_Elements QualifyingElements, string builtInCategoryText)
        {
            // The rule compares the design option parameter's string value with "Main Model"
            // exactly, keeping elements that sit in no design option.
            BuiltInParameter bip = BuiltInParameter.DESIGN_OPTION_PARAM;
            ParameterValueProvider pvp = new ParameterValueProvider(new ElementId(bip));

            FilterStringRuleEvaluator fsre = new FilterStringEquals();

            FilterRule filterRule = new FilterStringRule(pvp, fsre, "Main Model");

            ElementParameterFilter _elementparameterfilter = new ElementParameterFilter(filterRule);

            IList<Element> filteredElements;
            FilteredElementCollector collector;

            if (category == "Groups")
            {
                collector = new FilteredElementCollector(_doc).OfClass(typeof(GroupType));
            }
            if (category == "Walls")
            {
                collector = new FilteredElementCollector(_doc).OfClass(typeof(Wall)).WherePasses(_elementparameterfilter);
            }
            else if (category == "Roof")
            {
                collector = new FilteredElementCollector(_doc).OfClass(typeof(RoofBase)).WherePasses(_elementparameterfilter);
            }
            else if (category == "Wall Sweeps")
            {
                collector = new FilteredElementCollector(_doc).OfClass(typeof(WallSweep)).WhereElementIsNotElementType().WherePasses(_elementparameterfilter);
            }
            else if (category == "Parts")
            {
                collector = new FilteredElementCollector(_doc).OfClass(typeof(Part)).WherePasses(_elementparameterfilter);
            }
            else
            {
                // Categories without their own branch are collected by BuiltInCategory, instances
                // only, through the dictionary built in the constructor.
                collector = new FilteredElementCollector(_doc).OfCategory(RevitCategories[builtInCategoryText]).WhereElementIsNotElementType().WherePasses(_elementparameterfilter);
            }
            filteredElements = collector.ToElements();

            IList<Element> newFilteredElements = new List<Element>();
            // Model Lines keeps only these five curve kinds, matched on the exact runtime type
            // name, so a subclass under another name is dropped.
            if (category == "Model Lines")
            {
                foreach (Element element in filteredElements)
                {
                    string name = element.GetType().Name;

                    switch (name)
                    {
                        case "ModelLine":
                            newFilteredElements.Add(element);
                            break;

                        case "ModelArc":
                            newFilteredElements.Add(element);
                            break;

                        case "ModelEllipse":
                            newFilteredElements.Add(element);
                            break;

                        case "ModelHermiteSpline":
                            newFilteredElements.Add(element);
                            break;

                        case "ModelNurbSpline":
                            newFilteredElements.Add(element);
                            break;
                    }
                }

                filteredElements = null;
                filteredElements = newFilteredElements;
            }

            if (filteredElements.Count > 0)
            {
                foreach (Element elem in filteredElements)
                {
                    if (QualifyingElements != null)
                    {
                        // Each element becomes the new head pointing at the old one, so elements
                        // A, B, C give the list C -> B -> A, in reverse collection order.
                        QualifyingElements = new LL_Elements(elem) { link = QualifyingElements };
                    }
                    else
                    {
                        QualifyingElements = new LL_Elements(elem);
                    }
                }
            }

        }

        /// <summary>
        /// Same as the main-model setup, but elements already represented in _countedProducts are
        /// left out before the Model Lines filter and list build.
        /// </summary>
        private void SetupFilterAndRetrieveUniqueQualifyingElements_MainModel(string category, ref Document _doc, ref LL_Elements QualifyingElements, string builtInCategoryText, ObservableCollection<Product> _countedProducts)
        {
            BuiltInParameter bip = BuiltInParameter.DESIGN_OPTION_PARAM;
            ParameterValueProvider pvp = new ParameterValueProvider(new ElementId(bip));

            FilterStringRuleEvaluator fsre = new FilterStringEquals();

            FilterRule filterRule = new FilterStringRule(pvp, fsre, "Main Model");

            ElementParameterFilter _elementparameterfilter = new ElementParameterFilter(filterRule);

            IList<Element> filteredElements;
            FilteredElementCollector collector;

            if (category == "Groups")
            {
                collector = new FilteredElementCollector(_doc).OfClass(typeof(GroupType));
            }
            if (category == "Walls")
            {
                collector = new FilteredElementCollector(_doc).OfClass(typeof(Wall)).WherePasses(_elementparameterfilter);
            }
            else if (category == "Roof")
            {
                collector = new FilteredElementCollector(_doc).OfClass(typeof(RoofBase)).WherePasses(_elementparameterfilter);
            }
            else if (category == "Wall Sweeps")
            {
                collector = new FilteredElementCollector(_doc).OfClass(typeof(WallSweep)).WhereElementIsNotElementType().WherePasses(_elementparameterfilter);
            }
            else if (category == "Parts")
            {
                collector = new FilteredElementCollector(_doc).OfClass(typeof(Part)).WherePasses(_elementparameterfilter);

                var parts = collector.ToElements();

                foreach (Element elem in parts)
                {
                    BoundingBoxXYZ bbox = elem.get_BoundingBox(_doc.ActiveView);
                }
            }
            else
            {
                collector = new FilteredElementCollector(_doc).OfCategory(RevitCategories[builtInCategoryText]).WhereElementIsNotElementType().WherePasses(_elementparameterfilter);
            }
            filteredElements = collector.ToElements();


            #region Unique Elements Filtering

            var uncountedElements = new List<Element>();
            foreach (var element in filteredElements)
            {
                #region Unique Product Filter
                bool elementIdMatch = false;
                foreach (var uniqueProduct in _countedProducts)
                {
                    // An element counts as already counted when its Id string equals a product's
                    // UniqueId; e.g. an element with Id 1234 is skipped if a product has UniqueId
                    // "1234".
                    if (element.Id.ToString() == uniqueProduct.UniqueId)
                    {
                        elementIdMatch = true;
                        break;
                    }
                }

                if (elementIdMatch == false)
                {
                    uncountedElements.Add(element);
                }
                #endregion
            }

            var modelCurves = new List<Element>();
            // The curve-type filter runs on what is left after removing counted elements, so both
            // rules apply.
            if (category == "Model Lines")
            {
                foreach (Element element in uncountedElements)
                {
                    string name = element.GetType().Name;

                    switch (name)
                    {
                        case "ModelLine":
                            modelCurves.Add(element);
                            break;

                        case "ModelArc":
                            modelCurves.Add(element);
                            break;

                        case "ModelEllipse":
                            modelCurves.Add(element);
                            break;

                        case "ModelHermiteSpline":
                            modelCurves.Add(element);
                            break;

                        case "ModelNurbSpline":
                            modelCurves.Add(element);
                            break;
                    }
                }

                uncountedElements = null;
                uncountedElements = modelCurves;
            }

            #endregion


            // Prepends onto the list passed in, the same way as the main-model setup.
            if (uncountedElements.Count > 0)
            {
                foreach (Element elem in uncountedElements)
                {
                    if (QualifyingElements != null)
                    {
                        QualifyingElements = new LL_Elements(elem) { link = QualifyingElements };
                    }
                    else
                    {
                        QualifyingElements = new LL_Elements(elem);
                    }
                }
            }

        }

        private LL_Elements SetupFilterAndRetrieveQualifyingElements_Options(string type, ref Document _doc, LL_Elements LL_Elements, string builtInCategoryText)
        {

            // Design options are read by category, instances only, and are cast to DesignOption by
            // the loop.
            ElementFilter ef = new ElementCategoryFilter(BuiltInCategory.OST_DesignOptions);
            FilteredElementCollector designOptionCollector = new FilteredElementCollector(_doc);
            IList<Element> designOptions = designOptionCollector.WherePasses(ef).WhereElementIsNotElementType().ToElements();

            // DesignOption elements are fetched by category and cast in the loop below. With no
            // design options, one null entry is added; the loop skips it, because the main model
            // pass has already collected the whole category.
            if (designOptions.Count == 0) // if there are no design options add a design option null
            {
                DesignOption designOptionNull = null;
                designOptions.Add(designOptionNull);
            }

            foreach (DesignOption designOption in designOptions) //For every design option do a category filter 
            {
                bool ok = designOption != null;
                // For a job only primary options are scanned. Null stands for "no options in the
                // model" and is skipped.
                if (Job)
                {
                    if (designOption != null && !designOption.IsPrimary)
                    {
                        ok = false;
                    }
                }
                if (ok)
                {
                    IList<Element> filteredElements;

                    // The lookup happens for every type, including Wall Sweeps, which does not use
                    // this filter, so builtInCategoryText must still be a valid enum name.
                    ElementCategoryFilter categoryFilter = new ElementCategoryFilter(RevitCategories[builtInCategoryText]);

                    FilteredElementCollector collector = new FilteredElementCollector(_doc);

                    // Windows and Doors are also limited to FamilyInstance, so other elements of
                    // those categories are dropped.
                    if (type == "Windows" || type == "Doors")  //the only time we want to filter with a classified type 
                    {
                        ElementClassFilter instanceFilter = new ElementClassFilter(typeof(FamilyInstance));
                        LogicalAndFilter andfilter = new LogicalAndFilter(instanceFilter, categoryFilter);

                        if (designOption != null)
                        {
                            filteredElements = collector.WherePasses(andfilter).ContainedInDesignOption(designOption.Id).ToElements();
                        }
                        else
                        {
                            // Not reached: the null entry is skipped above.
                            filteredElements = collector.WherePasses(andfilter).ToElements();
                        }
                    }
                    else if (type == "Wall Sweeps")
                    {
                        collector = null;
                        // Wall sweeps are found by class rather than category, like in the
                        // main-model pass.
                        collector = new FilteredElementCollector(_doc).OfClass(typeof(WallSweep)).WhereElementIsNotElementType();
                        if (designOption != null)
                        {
                            filteredElements = collector.ContainedInDesignOption(designOption.Id).ToElements();
                        }
                        else
                        {
                            filteredElements = collector.ToElements();
                        }
                    }
                    else
                    {
                        if (designOption != null)
                        {
                            filteredElements = collector.WherePasses(categoryFilter).WhereElementIsNotElementType().ContainedInDesignOption(designOption.Id).ToElements();
                        }
                        else
                        {
                            filteredElements = collector.WherePasses(categoryFilter).WhereElementIsNotElementType().ToElements();
                        }
                    }

                    // The same five curve kinds as in the main-model pass are kept for each design
                    // option.
                    if (type == "Model Lines")
                    {
                        IList<Element> newFilteredElements = new List<Element>();
                        foreach (Element element in filteredElements)
                        {
                            string name = element.GetType().Name;

                            switch (name)
                            {
                                case "ModelLine":
                                    newFilteredElements.Add(element);
                                    break;

                                case "ModelArc":
                                    newFilteredElements.Add(element);
                                    break;

                                case "ModelEllipse":
                                    newFilteredElements.Add(element);
                                    break;

                                case "ModelHermiteSpline":
                                    newFilteredElements.Add(element);
                                    break;

                                case "ModelNurbSpline":
                                    newFilteredElements.Add(element);
                                    break;
                            }
                        }

                        filteredElements = null;
                        filteredElements = newFilteredElements;
                    }

                    if (filteredElements.Count > 0)
                    {
                        foreach (Element elem in filteredElements)
                        {
                            if (LL_Elements != null)
                            {
                                // Prepends onto the list from the main-model pass, or from an
                                // earlier design option, so one list builds up over every scanned
                                // option.
                                LL_Elements = new LL_Elements(elem) { link = LL_Elements };
                            }
                            else
                            {
                                LL_Elements = new LL_Elements(elem);
                            }

                        }
                    }


                }
            }

            return LL_Elements;
        }

        /// <summary>
        /// The conditions come from the first that applies: SingleCondition as a one-node list,
        /// then conditionsToProcess, then the active conditions for this category from
        /// dtActiveConditions, narrowed by ActiveConditionGroups.
        /// </summary>
        private void populateDataGridWithValidElements(ref LL_Elements QualifyingElements, string type, ref Document _doc, Condition SingleCondition = null, LL_Conditions conditionsToProcess = null)
        {
            LL_Conditions AllPossibleConditionsForCurrentOST;  // when   param;param;param  the word param would correspond to one linked node-list in the LL

            //Flow Control for collecting and processing Conditions
            #region if needed, collect Conditions
            if (SingleCondition == null)
            {
                if (conditionsToProcess == null)
                {
                    AllPossibleConditionsForCurrentOST = ConditionsManager.GetActiveConditions_LL(type, App.thisApp.dtActiveConditions, ActiveConditionGroups);
                }
                else
                {
                    AllPossibleConditionsForCurrentOST = conditionsToProcess;
                }
            }
            else
            {
                AllPossibleConditionsForCurrentOST = new LL_Conditions(SingleCondition);  // consider it a singly litsed conditionset or a LL_Conditions with only one node
            }
            #endregion

            //Since we have QualifyingEements and AllConditions, we will now start filtering accordingly 
            object[] godelconditionalsPile = ConditionsOps.MakeGodelConditionalsPile(ref AllPossibleConditionsForCurrentOST);

            // The conditions are first folded by MakeGodelConditionalsPile, then the qualifying
            // elements are filtered against them, and the result is handed to
            // FormulateProductsOnPassedConditionals.
            LL_ElementMaterialCondition ReturnSetObject = GetGodelResultsIntoNewFormattedLL(ref QualifyingElements, type, ref _doc, godelconditionalsPile);

            FormulateProductsOnPassedConditionals(type, ref _doc, ReturnSetObject);
        }

        private void populateSelectWithValidElements(ref LL_Elements QualifyingElements, string type, ref Document _doc, LL_Conditions conditionsToProcess)
        {

            //Since we have QualifyingEements and AllConditions, we will now start filtering accordingly 
            LL_Conditions AllPossibleConditionsForCurrentOST = conditionsToProcess;

            // Runs the same fold and filter as populateDataGridWithValidElements, but only on the
            // caller's conditions.
            object[] godelconditionalsPile = ConditionsOps.MakeGodelConditionalsPile(ref AllPossibleConditionsForCurrentOST);

            LL_ElementMaterialCondition ReturnSetObject = GetGodelResultsIntoNewFormattedLL(ref QualifyingElements, type, ref _doc, godelconditionalsPile);

            GetElementsOnPassedConditionals(type, ref _doc, ReturnSetObject);
        }

        private static LL_ElementMaterialCondition GetGodelResultsIntoNewFormattedLL(ref LL_Elements QualifyingElements, string ostCategory, ref Document _doc, object[] compositedConditionals)
        {
            // The pile must hold an LL_CompositeCondition at index 0 and an LL_Parameters at index
            // 1; any other shape throws InvalidCastException here.
            LL_CompositeCondition passedCompositeCondition = (LL_CompositeCondition)compositedConditionals[0];
            LL_Parameters passedParameters = (LL_Parameters)compositedConditionals[1];
            LL_ElementMaterialCondition returnResults = ConditionsOps.WhittleFromCondition(ref QualifyingElements, ref passedCompositeCondition, ref passedParameters, ostCategory, _doc);

            return returnResults;
        }

        #endregion Methods (all internal and private)
    }
}
