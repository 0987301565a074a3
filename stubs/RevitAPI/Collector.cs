// Stand-in for the Revit API (Autodesk.Revit.DB FilteredElementCollector and element filters): Revit is the host program and is not on these machines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class FilteredElementCollector : IEnumerable<Element>
    {
        readonly Document doc;
        readonly List<Func<Element, bool>> tests = new List<Func<Element, bool>>();

        public FilteredElementCollector(Document document) { doc = document; }
        /// <summary>
        /// A viewId that names no view here gives every graphical element with a category, unlike
        /// Revit, which throws.
        /// </summary>
        public FilteredElementCollector(Document document, ElementId viewId)
        {
            doc = document;
            var view = document.GetElement(viewId) as View;
            tests.Add(e => e.Graphical && e.Category != null && (view == null || view.Shows(e)));
        }

        FilteredElementCollector Add(Func<Element, bool> test) { tests.Add(test); return this; }
        public FilteredElementCollector OfCategory(BuiltInCategory category) => Add(e => e.Category != null && e.Category.Id.IntegerValue == (int)category);
        public FilteredElementCollector OfCategoryId(ElementId categoryId) => Add(e => e.Category != null && e.Category.Id == categoryId);
        /// <summary>
        /// Any type is accepted here, unlike Revit, which throws for classes it cannot filter
        /// natively, such as Room.
        /// </summary>
        public FilteredElementCollector OfClass(Type type) => Add(e => type.IsInstanceOfType(e));
        public FilteredElementCollector WhereElementIsNotElementType() => Add(e => !(e is ElementType));
        public FilteredElementCollector WherePasses(ElementFilter filter) => Add(filter.Passes);
        public FilteredElementCollector ContainedInDesignOption(ElementId designOptionId) =>
            Add(e => (e.DesignOption?.Id ?? ElementId.InvalidElementId) == designOptionId);

        public IList<Element> ToElements() => this.ToList();
        public Element FirstElement() => this.FirstOrDefault();
        /// <summary>
        /// A collector with no filter method called enumerates every element here (or every shown
        /// element when built for a view), unlike Revit, which throws when such a collector is
        /// iterated.
        /// </summary>
        public IEnumerator<Element> GetEnumerator() => doc.Elements.Where(e => tests.All(t => t(e))).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class ElementFilter
    {
        internal abstract bool Passes(Element e);
    }

    public class ElementCategoryFilter : ElementFilter
    {
        readonly int category;
        public ElementCategoryFilter(BuiltInCategory category) { this.category = (int)category; }
        internal override bool Passes(Element e) => e.Category != null && e.Category.Id.IntegerValue == category;
    }
    public class ElementClassFilter : ElementFilter
    {
        readonly Type type;
        public ElementClassFilter(Type type) { this.type = type; }
        internal override bool Passes(Element e) => type.IsInstanceOfType(e);
    }
    public class FamilySymbolFilter : ElementFilter
    {
        readonly ElementId familyId;
        public FamilySymbolFilter(ElementId familyId) { this.familyId = familyId; }
        internal override bool Passes(Element e) => e is FamilySymbol s && s.familyId == familyId;
    }
    public class LogicalAndFilter : ElementFilter
    {
        readonly List<ElementFilter> filters;
        public LogicalAndFilter(ElementFilter filter1, ElementFilter filter2) { filters = new List<ElementFilter> { filter1, filter2 }; }
        internal override bool Passes(Element e) => filters.All(f => f.Passes(e));
    }
    public class BoundingBoxIntersectsFilter : ElementFilter
    {
        readonly Outline outline;
        public BoundingBoxIntersectsFilter(Outline outline) { this.outline = outline; }
        internal override bool Passes(Element e)
        {
            var b = e.get_BoundingBox(null);
            return b != null && b.Min.X <= outline.MaximumPoint.X && b.Max.X >= outline.MinimumPoint.X
                && b.Min.Y <= outline.MaximumPoint.Y && b.Max.Y >= outline.MinimumPoint.Y
                && b.Min.Z <= outline.MaximumPoint.Z && b.Max.Z >= outline.MinimumPoint.Z;
        }
    }

    // Parameter filters.
    public class ElementParameterFilter : ElementFilter
    {
        readonly List<FilterRule> rules;
        public ElementParameterFilter(FilterRule rule) { rules = new List<FilterRule> { rule }; }
        internal override bool Passes(Element e) => rules.All(r => r.ElementPasses(e));
    }
    public abstract class FilterRule
    {
        internal abstract bool ElementPasses(Element e);
    }
    public abstract class FilterableValueProvider
    {
        internal abstract Parameter Find(Element e);
    }
    public class ParameterValueProvider : FilterableValueProvider
    {
        readonly ElementId Parameter;
        /// <summary>
        /// An id of a project or shared parameter never matches here, because Find compares only
        /// built-in ids, unlike Revit, which reads those parameters too.
        /// </summary>
        public ParameterValueProvider(ElementId parameter) { Parameter = parameter; }
        // The provider names a built-in parameter by its id.
        internal override Parameter Find(Element e) => e.AllParameters().FirstOrDefault(p => p.BuiltIn != BuiltInParameter.INVALID && (int)p.BuiltIn == Parameter.IntegerValue);
    }
    public abstract class FilterStringRuleEvaluator
    {
        internal abstract bool Evaluate(string value, string ruleString);
    }
    public class FilterStringEquals : FilterStringRuleEvaluator
    {
        internal override bool Evaluate(string v, string r) => string.Equals(v, r, StringComparison.OrdinalIgnoreCase);
    }
    public class FilterStringRule : FilterRule
    {
        readonly FilterableValueProvider provider; readonly FilterStringRuleEvaluator evaluator; readonly string ruleString;
        public FilterStringRule(FilterableValueProvider valueProvider, FilterStringRuleEvaluator evaluator, string ruleString)
        { provider = valueProvider; this.evaluator = evaluator; this.ruleString = ruleString; }
        // The string value of a parameter is its text, or for an element id its element's name (as Revit's filters read it).
        internal override bool ElementPasses(Element e)
        {
            var p = provider.Find(e);
            if (p == null) return false;
            var v = p.StorageType == StorageType.String ? p.AsString() : p.AsValueString();
            return v != null && evaluator.Evaluate(v, ruleString);
        }
    }
}
