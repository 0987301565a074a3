/*
 * Wraps the Revit selection API, which works with element ids, in helpers that read and write
 * selections as Element objects. Reading resolves each selected id to its element through the
 * document. Writing replaces the whole selection with a new id list, so ElemToSelection reads the
 * current ids and adds one, while ElemsToSelection discards them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace QuaveVex.Revit.XRAY.Helpers
{

    #region Common helpers for the Revit 2016
    /// <summary>
    /// Common helpers for the Revit 2016+. Majority of function that were removed in 2016
    /// exist in versions prior 2016 and can be used directly for earlier version
    /// </summary>
    internal class Revit2016_CompatibilityPatches
    {

        #region Selection of Elements

        internal static ICollection<Element> SelectionToElems(UIDocument uiDoc)
        {
            ICollection<Element> selectedElems = new List<Element>();

            var uiDocElementIds = uiDoc.Selection.GetElementIds();

            foreach (ElementId elementID in uiDocElementIds)
            {
                selectedElems.Add(uiDoc.Document.GetElement(elementID));
            }

            return selectedElems;
        }

        internal static ElementSet SelectionToElementSet(UIDocument uiDoc)
        {
            ElementSet selectedElems = new ElementSet();

            ICollection<ElementId> uiDocElementIds = uiDoc.Selection.GetElementIds();

            foreach (ElementId elementID in uiDocElementIds)
            {
                selectedElems.Insert(uiDoc.Document.GetElement(elementID));
            }

            return selectedElems;
        }

        internal static void Clear_SelectedElems(UIDocument uiDoc)
        {
            uiDoc.Selection.SetElementIds(new List<ElementId>());
        }

        internal static void ElemToSelection(UIDocument uiDoc, Element elem)
        {
            var uiDocElementIds = uiDoc.Selection.GetElementIds();

            // The updated id list is applied by passing it back through SetElementIds below.
            uiDocElementIds.Add(elem.Id);

            uiDoc.Selection.SetElementIds(uiDocElementIds);
        }

        internal static void ElemsToSelection(UIDocument uiDoc, ICollection<Element> elemCollection)
        {

            // Select is lazy, so enumerableToCollection turns the ids into a concrete list before
            // they are handed to SetElementIds.
            var selection = elemCollection.Select(item => item.Id);

            uiDoc.Selection.SetElementIds(enumerableToCollection(selection));
        }

        #endregion

        #region Handling of collections

        //c# Convert IEnumerable to ICollection
        internal static ICollection<T> enumerableToCollection<T>(IEnumerable<T> enumerableCollection)
        {
            // Copies the items in enumeration order into a new List, so the result can be changed
            // without touching the source; an empty source gives an empty list.
            ICollection<T> icollection = new List<T>();

            foreach (var item in enumerableCollection)
            {
                icollection.Add(item);
            }

            return icollection;
        }

        #endregion
    }

    #endregion
}
