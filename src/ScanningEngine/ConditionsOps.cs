/*
 * Filters model elements, and each of their materials, against text rules. Every distinct
 * parameter, operator and value atom gets its own prime, and each OR clause is stored as the
 * product of its atoms' primes. MakeGodelConditionalsPile parses the rules into that pile of
 * composites and into a per-parameter list of atoms, and WhittleFromCondition copies the pile for
 * each element that _isElementInModel accepts. The scan methods evaluate atoms against instance
 * parameters, type parameters, aliases and room support results, and Whittle pushes each atom's
 * prime onto a keep or a discard list. KeepPrimes removes every pile entry that a discarded prime
 * divides, so a clause survives only while none of its atoms has failed; surviving clauses become
 * element entries with a null material, and a second round per material yields element-material
 * entries.
 */
using Autodesk.Revit.DB;
using QuaveVex.Revit.XRAY.Business;
using QuaveVex.Revit.XRAY.DataAccess;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;


namespace QuaveVex.Revit.XRAY.ScanningEngine
{
    /// <summary>
    /// Every member is static and the class holds no fields. The pile, the parameter list and the
    /// keep and discard lists pass between methods by ref, while component rows, alias tables and
    /// room keys are read from shared application helpers.
    /// </summary>
    internal class ConditionsOps
    {
        #region isElementInComponent

        /// <summary>
        /// Decides whether an element takes part in the rule scan, using only the component rows
        /// whose Components_Type equals Category exactly. Rooms and Areas need a category,
        /// parameters and a positive Area; Doors and Windows need a family-and-type value string;
        /// Walls and Structural Fnd need a Location; Detail Items, Electrical Fixtures and Parts
        /// always pass; any other listed category needs a category, parameters, a created phase and
        /// a Location. The ref on eCore is only read.
        /// </summary>
        static bool _isElementInModel(ref Element eCore, string Category)
        {
            // Starts true, so a category with no matching component row passes every element
            // unchecked.
            bool inModel = true;

            // The loop does not stop at a match, but several rows with the same Components_Type
            // run the same branch on the same element, so they give the same result as one row.
            foreach (DataRow dr in App.thisApp.dtComponents.Rows)
            {
                string sourceComponent = dr["Components_Type"].ToString();

                if (sourceComponent == Category)
                {

                    #region "Categories require special handling"
                    //special handling for Areas because they throw errors otherwise
                    if (Category == "Rooms" || Category == "Areas")
                    {
                        // An element passes only with a non-null category, at least one parameter
                        // and an Area value above zero, so rooms and areas with zero area are left
                        // out.
                        if (eCore.Category != null && eCore.Parameters.Size > 0 && eCore.LookupParameter("Area").AsDouble() > 0)
                        {
                            inModel = true;
                        }
                        else
                        {
                            inModel = false;
                        }
                    }
                    else if (Category == "Doors" || Category == "Windows")
                    {
                        try
                        {
                            // Any exception while reading the family-and-type parameter or its
                            // value string is caught below and treated as not in the model.
                            Autodesk.Revit.DB.Parameter typeNameOrSize = eCore.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.ALL_MODEL_FAMILY_AND_TYPE);
                            // The element passes only when the family-and-type parameter has a
                            // non-empty value string.
                            if (typeNameOrSize.AsValueString() != "")
                            {
                                inModel = true;
                            }
                            else
                            {
                                inModel = false;
                            }
                        }
                        catch
                        {
                            inModel = false;
                        }


                    }
                    else if (Category == "Walls" || Category == "Structural Fnd")
                    {
                        try
                        {
                            // A null Location makes this call throw, and the catch turns that into
                            // false; a non-null Location compared with null keeps the element in
                            // the model.
                            if (eCore.Location.Equals(null)) inModel = false;
                        }
                        catch
                        {
                            inModel = false;
                        }
                    }



                    else if (Category == "Detail Items" || Category == "Electrical Fixtures" || Category == "Parts")
                    {
                        // These categories skip every check and always pass.
                        inModel = true;
                    }
                    else
                    {

                        // Fails when the category is null, the element has no parameters,
                        // CreatedPhaseId is -1, or Location is null; the Location test runs only
                        // when the first three checks hold.
                        if (!(eCore.Category != null && eCore.Parameters.Size != 0 && eCore.CreatedPhaseId.IntegerValue != -1) || eCore.Location == null)
                        {
                            inModel = false;

                        }

                    }


                    #endregion

                }
            }

            return inModel;
        }
        #endregion

        #region Godel code
        /// <param name="conditions">A linked list of strings that contain search conditions aka "Winnte Rules"</param>
        /// <returns>object[] containing [1]the LL_CompositeCondition and [2]LL_Parameters</returns>
        internal static object[] MakeGodelConditionalsPile(ref LL_Conditions conditions)
        {
            // Pile of clause entries, each holding the product of its atoms' primes and the rule
            // it came from; it is built by prepending, so the last clause parsed sits at the head.
            LL_CompositeCondition ConditionsWithCompositeIndex = null;
            // GetNextPrime(2) yields 3, so the first atom gets 3 and 2 is never handed out; from
            // here on LastPrime always holds the next unused prime.
            int LastPrime = GetNextPrime(2);
            // One node per distinct parameter name, each with its own list of operator-value atoms
            // and their primes; this is the list the scans walk for every element.
            LL_Parameters ValidParameters = null;

            LL_Parameters ParametersCursor = null;

            for (LL_Conditions ConditionsCursor = conditions; ConditionsCursor != null; ConditionsCursor = ConditionsCursor.link)
            {
                string currentCondition = ConditionsCursor.condition.Value;
                // Lowercasing here is why the scans compare rule parameter names against
                // Definition.Name.ToLower(), and why values reach the evaluators in lowercase.
                currentCondition = currentCondition.ToLower().Trim();

                #region "ConditionsWithCompositeIndex"
                // An empty or blank rule adds no atoms and no pile entry.
                if (!string.IsNullOrEmpty(currentCondition))
                {
                    // Both || and the word or separate clauses, and each clause later becomes its
                    // own pile entry, so every clause of a rule is judged on its own.
                    currentCondition = currentCondition.Replace(" || ", " or ");
                    string[] execOR = System.Text.RegularExpressions.Regex.Split(currentCondition, " or ");
                    foreach (string execORValue in execOR)
                    {
                        // Only && joins atoms within a clause; a conjunct with none of the
                        // operators below contributes 1 and so places no constraint.
                        string[] execAND = System.Text.RegularExpressions.Regex.Split(execORValue.Trim(), " && ");
                        #region "operatorsAndValues"
                        // Starts at 1 so that the product of the conjunct primes is the clause
                        // composite; for example, atoms with primes 3 and 5 give 15.
                        long ConditionComposite_Value = 1;
                        if (execAND.Length > 0)
                        {
                            foreach (string execANDValue in execAND)
                            {
                                int thisPrime = 1;  //in the case of no operator, default to 1
                                // The first listed operator the conjunct contains wins. Because of
                                // the spaces, >= and <= do not contain > or <, and != does not
                                // contain =, so this order does not misread them.
                                string[] operators = new string[] { " != ", " = ", " > ", " < ", " >= ", " <= ", " in " };
                                for (int i = 0; i < operators.Length; i++)
                                {
                                    if (execANDValue.Contains(operators[i]))
                                    {
                                        // The operator is used as a regex pattern; sides[0] is the
                                        // parameter and sides[1] the value, and any further pieces
                                        // are dropped.
                                        string[] sides = System.Text.RegularExpressions.Regex.Split(execANDValue, operators[i]);
                                        string parameter = sides[0];
                                        string cursorOperator = operators[i];
                                        string value = sides[1];

                                        #region "ValidValues"


                                        // An atom is identified by parameter, operator and value
                                        // together. The same triple anywhere in any rule reuses
                                        // its prime, so one evaluation per element settles it for
                                        // every clause that contains it.
                                        if (ValidParameters != null)
                                        {
                                            bool found = false;
                                            ParametersCursor = ValidParameters;
                                            for (; ParametersCursor != null; ParametersCursor = ParametersCursor.link)
                                            {
                                                if (ParametersCursor.ParameterName == parameter)
                                                {
                                                    if (ParametersCursor.ValidValueHead != null)
                                                    {
                                                        bool operatorFound = false;
                                                        for (LL_PrimeOperatorValues ValidValueCursor = ParametersCursor.ValidValueHead; ValidValueCursor != null; ValidValueCursor = ValidValueCursor.link)
                                                        {
                                                            // A match reuses the stored prime; the loop keeps
                                                            // going, but a triple is never stored twice under
                                                            // one parameter, so at most one node matches.
                                                            if (ValidValueCursor.Operator == cursorOperator && ValidValueCursor.Value == value)
                                                            {
                                                                thisPrime = ValidValueCursor.Prime;
                                                                operatorFound = true;
                                                            }
                                                        }
                                                        // A new operator-value pair for a known parameter is
                                                        // pushed to the front of that parameter's list with
                                                        // the next prime.
                                                        if (!operatorFound)
                                                        {
                                                            LL_PrimeOperatorValues ValidValues = new LL_PrimeOperatorValues(LastPrime, cursorOperator, value);
                                                            ValidValues.link = ParametersCursor.ValidValueHead;
                                                            ParametersCursor.ValidValueHead = ValidValues;
                                                            thisPrime = LastPrime;
                                                            LastPrime = GetNextPrime(LastPrime);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        ParametersCursor.ValidValueHead = new LL_PrimeOperatorValues(LastPrime, cursorOperator, value);
                                                        ParametersCursor.ValidValueHead.link = null;
                                                        thisPrime = LastPrime;
                                                        LastPrime = GetNextPrime(LastPrime);
                                                    }
                                                    found = true;
                                                }

                                            }
                                            // A parameter seen for the first time gets its own
                                            // node, prepended to the list, holding just this atom.
                                            if (!found)
                                            {
                                                LL_PrimeOperatorValues ValidValues = new LL_PrimeOperatorValues(LastPrime, cursorOperator, value);
                                                thisPrime = LastPrime;
                                                LastPrime = GetNextPrime(LastPrime);
                                                LL_Parameters Parameters = new LL_Parameters(parameter, ValidValues);
                                                Parameters.link = ValidParameters;
                                                ValidParameters = Parameters;

                                            }

                                        }
                                        else
                                        {
                                            // The very first atom of the whole call starts the
                                            // parameter list.
                                            LL_PrimeOperatorValues ValidValues = new LL_PrimeOperatorValues(LastPrime, cursorOperator, value);
                                            thisPrime = LastPrime;
                                            LastPrime = GetNextPrime(LastPrime);
                                            ValidParameters = new LL_Parameters(parameter, ValidValues); //last so, .link = null
                                        }
                                        #endregion
                                        // The first operator of the list that the conjunct contains decides.
                                        break;

                                    }
                                }
                                // Example: for a = 1 && b > 2 or a = 1, the first clause gets 3 ×
                                // 5 = 15 and the second reuses 3, giving 3; the parameter list is
                                // then b followed by a.
                                ConditionComposite_Value = ConditionComposite_Value * thisPrime;


                            }
                        }
                        #endregion

                        // A composite of 1 means no conjunct held an operator, so such a clause
                        // adds no entry.
                        if (ConditionComposite_Value > 1)
                        {
                            if (ConditionsWithCompositeIndex != null)
                            {
                                // Each entry keeps the whole rule object, so every OR clause of
                                // one rule points at the same condition with a different
                                // composite.
                                LL_CompositeCondition newCompositeIndex = new(ConditionComposite_Value, ConditionsCursor.condition);
                                newCompositeIndex.link = ConditionsWithCompositeIndex;
                                ConditionsWithCompositeIndex = newCompositeIndex;
                            }
                            else
                            {
                                ConditionsWithCompositeIndex = new LL_CompositeCondition(ConditionComposite_Value, ConditionsCursor.condition);
                                ConditionsWithCompositeIndex.link = null;

                            }
                        }


                    }
                }
                #endregion

            }

            // WhittleFromCondition needs the pile and the parameter list from the same call,
            // because the composites only make sense with the primes stored in that list.
            return new object[] { ConditionsWithCompositeIndex, ValidParameters }; // the pointers are (1)Winnow Value and (2)Valid Values for those results
        }


        /// <summary>
        /// Returns the smallest prime above LastPrime by trial division. Example: from 3 it tries
        /// 4, which 2 divides, then 5; round(√5) is 2, so only 2 is tested and 5 is returned.
        /// </summary>
        private static int GetNextPrime(int LastPrime)
        {
            int TryPrime = LastPrime;
            int TryForPrime = 1;
            while (TryForPrime != 0)
            {
                TryPrime++;
                // Convert.ToInt32 rounds to the nearest integer, and the +1 keeps the loop bound
                // above the floor of the square root, so every divisor up to √TryPrime is tried;
                // the loop does not stop at the first divisor.
                int Iterations = System.Convert.ToInt32(Math.Sqrt(TryPrime)) + 1;
                bool isPrime = true;
                for (int i = 2; i < Iterations; i++)
                {
                    if (TryPrime % i == 0)
                    {
                        isPrime = false;
                    }
                }
                if (isPrime)
                {
                    TryForPrime = 0;
                }
            }
            return TryPrime;
        }

        /// <summary>
        /// Builds a fresh list of new nodes that share composite values and condition objects with
        /// the source, and prepending reverses the order. Each element and each material whittles
        /// its own copy, so the pile passed in is left as it was.
        /// </summary>
        private static LL_CompositeCondition CopyGodelConditionalPile(ref LL_CompositeCondition ConditionsWithCompositeIndex)
        {
            LL_CompositeCondition CopyConditionsWithCompositeIndex = null;
            for (LL_CompositeCondition ConditionCursor = ConditionsWithCompositeIndex; ConditionCursor != null; ConditionCursor = ConditionCursor.link)
            {
                if (CopyConditionsWithCompositeIndex != null)
                {
                    LL_CompositeCondition newCompositeIndex = new(ConditionCursor.composite_value, ConditionCursor.condition);
                    newCompositeIndex.link = CopyConditionsWithCompositeIndex;
                    CopyConditionsWithCompositeIndex = newCompositeIndex;
                }
                else
                {
                    CopyConditionsWithCompositeIndex = new LL_CompositeCondition(ConditionCursor.composite_value, ConditionCursor.condition);
                    CopyConditionsWithCompositeIndex.link = null;
                }
            }
            return CopyConditionsWithCompositeIndex;
        }

        /// <summary>
        /// Keeps only entries whose composite no discard prime divides, so a clause drops out once
        /// any of its atoms has failed. Example: with entries 15 and 3 and discard 5, 15 goes and 3
        /// stays; discarding 3 instead would remove both and leave null.
        /// </summary>
        private static LL_CompositeCondition WhittleGodelConditionalPile(ref LL_CompositeCondition ConditionsWithCompositeIndex, ref LL_PrimeDiscard ToDiscard)
        {
            LL_CompositeCondition CopyConditionsWithCompositeIndex = null;
            for (LL_CompositeCondition ConditionCursor = ConditionsWithCompositeIndex; ConditionCursor != null; ConditionCursor = ConditionCursor.link)
            {
                {
                    bool keep = true;
                    for (LL_PrimeDiscard DiscardCursor = ToDiscard; DiscardCursor != null; DiscardCursor = DiscardCursor.link)
                    {
                        // Divisibility works because an atom's prime appears in a composite only
                        // when that clause contains the atom.
                        if (ConditionCursor.composite_value % DiscardCursor.prime == 0)
                        {
                            keep = false;
                        }
                    }
                    if (keep)
                    {
                        if (CopyConditionsWithCompositeIndex != null)
                        {
                            LL_CompositeCondition newCompositeIndex = new(ConditionCursor.composite_value, ConditionCursor.condition);
                            newCompositeIndex.link = CopyConditionsWithCompositeIndex;
                            CopyConditionsWithCompositeIndex = newCompositeIndex;
                        }
                        else
                        {
                            CopyConditionsWithCompositeIndex = new LL_CompositeCondition(ConditionCursor.composite_value, ConditionCursor.condition);
                        }
                    }
                }
            }
            // The ref argument is replaced as well as returned, and the kept entries come out in
            // reverse order.
            ConditionsWithCompositeIndex = CopyConditionsWithCompositeIndex;
            return CopyConditionsWithCompositeIndex;
        }

        /// <summary>
        /// Records one evaluated atom by prepending its prime to ToKeep when IsValid is true and to
        /// ToDiscard otherwise. The callers in WhittleFromCondition create both lists afresh for
        /// each rule parameter.
        /// </summary>
        private static void Whittle(ref LL_PrimeKeep ToKeep, ref LL_PrimeDiscard ToDiscard, ref LL_PrimeOperatorValues ValidValues, ref bool IsValid)
        {
            if (IsValid)
            {
                if (ToKeep != null)
                {
                    LL_PrimeKeep newToKeep = new(ValidValues.Prime);
                    newToKeep.link = ToKeep;
                    ToKeep = newToKeep;
                }
                else
                {
                    ToKeep = new LL_PrimeKeep(ValidValues.Prime);
                }
            }
            else
            {
                if (ToDiscard != null)
                {
                    LL_PrimeDiscard newToDiscard = new(ValidValues.Prime);
                    newToDiscard.link = ToDiscard;
                    ToDiscard = newToDiscard;
                }
                else
                {
                    ToDiscard = new LL_PrimeDiscard(ValidValues.Prime);
                }
            }
        }

        /// <summary>
        /// Adds one entry per pile entry, with the element, a null material and that entry's
        /// condition, prepending each. A null pile leaves the output list as it was, and two
        /// surviving clauses of one rule yield two entries with the same condition.
        /// </summary>
        static LL_ElementMaterialCondition lineupCollections(ref LL_ElementMaterialCondition ElementsWithMaterialsAndConditions, ref LL_Elements Elements, ref LL_CompositeCondition ConditionsWithCompositeIndex)
        {
            if (ConditionsWithCompositeIndex != null)
            {
                for (LL_CompositeCondition CopyIndexCursor = ConditionsWithCompositeIndex; CopyIndexCursor != null; CopyIndexCursor = CopyIndexCursor.link)
                {

                    if (ElementsWithMaterialsAndConditions != null)
                    {
                        LL_ElementMaterialCondition newElement = new(Elements.Element, null, CopyIndexCursor.condition);
                        newElement.link = ElementsWithMaterialsAndConditions;

                        ElementsWithMaterialsAndConditions = newElement;
                    }
                    else
                    {
                        ElementsWithMaterialsAndConditions = new(Elements.Element, null, CopyIndexCursor.condition);
                    }
                }
            }

            return ElementsWithMaterialsAndConditions;
        }

        /// <summary>
        /// Fails every atom of one rule parameter at once by pushing all of its primes onto
        /// ToDiscard, so every clause that uses that parameter in any form drops out at the next
        /// KeepPrimes.
        /// </summary>
        private static LL_PrimeDiscard DiscardAllValues(ref LL_Parameters Parameters, ref LL_PrimeDiscard ToDiscard)
        {
            for (LL_PrimeOperatorValues PrimeCursor = Parameters.ValidValueHead; PrimeCursor != null; PrimeCursor = PrimeCursor.link)
            {
                if (ToDiscard != null)
                {
                    LL_PrimeDiscard newMember = new(PrimeCursor.Prime);
                    newMember.link = ToDiscard;
                    ToDiscard = newMember;
                }
                else
                {
                    ToDiscard = new LL_PrimeDiscard(PrimeCursor.Prime);
                }
            }
            return ToDiscard;
        }
        /// <summary>
        /// Applies the collected discards to the pile and stops further parameter steps once the
        /// pile is empty. ToKeep never removes anything; it only lets the rebuild run, which then
        /// copies the pile in reverse order.
        /// </summary>
        private static void KeepPrimes(ref LL_CompositeCondition ConditionsWithCompositeIndex, ref bool ShouldContinue, ref LL_PrimeKeep ToKeep, ref LL_PrimeDiscard ToDiscard)
        {
            #region "discard values we aren't valid"

            if (ToKeep != null || ToDiscard != null)
            {
                ConditionsWithCompositeIndex = WhittleGodelConditionalPile(ref ConditionsWithCompositeIndex, ref ToDiscard);
                if (ConditionsWithCompositeIndex == null)
                {
                    // Callers check ShouldContinue before each further parameter, so an empty pile
                    // ends that pass for the element or material.
                    ShouldContinue = false;
                }
            }
            #endregion
        }
        #endregion

        #region WhittleFromCondition
        /// <summary>
        /// Returns one entry per element and surviving clause, with a null material. It also
        /// returns one entry per element, material and surviving clause that the element itself did
        /// not pass. Entries are prepended, so the output order is reversed.
        /// </summary>
        static internal LL_ElementMaterialCondition WhittleFromCondition(ref LL_Elements Elements, ref LL_CompositeCondition ConditionsWithCompositeIndex, ref LL_Parameters Parameters, string Category, Document _doc)
        {
            LL_ElementMaterialCondition ElementsWithMaterialsAndConditions = null;
            LL_Parameters ParametersCursor;
            // Each element is handled on its own, and its entries are prepended to the one output
            // list.
            for (LL_Elements ElementsCursor = Elements; ElementsCursor != null; ElementsCursor = ElementsCursor.link)
            {
                // Elements rejected by _isElementInModel add nothing, neither element entries nor
                // material entries.
                if (_isElementInModel(ref ElementsCursor.Element, Category))
                {
                    // A fresh copy for each element, since the passes below whittle it in place
                    // through ref.
                    LL_CompositeCondition CopyConditionsWithCompositeIndex = CopyGodelConditionalPile(ref ConditionsWithCompositeIndex);
                    ParametersCursor = Parameters;
                    bool ShouldContinue = true;

                    // First pass: only type, name and material parameters act here, and other
                    // names fall through both scans untouched.
                    for (; ParametersCursor != null; ParametersCursor = ParametersCursor.link)
                    {
                        // Once a KeepPrimes call empties the copy, the remaining parameters of
                        // this pass are skipped.
                        if (ShouldContinue)
                        {
                            LL_PrimeKeep ToKeep = null;
                            LL_PrimeDiscard ToDiscard = null;
                            #region "Scan_TypeOrNameNotRoomRooms"
                            // For a given parameter at most one of these two scans acts, since one
                            // checks for type or name and the other for material.
                            Scan_TypeOrNameNotRoomRooms(Category, _doc, ref ParametersCursor, ref ElementsCursor, ref CopyConditionsWithCompositeIndex, ref ShouldContinue, ref ToKeep, ref ToDiscard);
                            #endregion

                            #region "Scan_Material"
                            // At element level every material atom fails, so clauses that test
                            // material can only survive in the per-material round below.
                            Scan_Material(ref ParametersCursor, ref CopyConditionsWithCompositeIndex, ref ShouldContinue, ref ToKeep, ref ToDiscard);
                            #endregion

                        }
                    }
                    // Second pass: every other parameter is looked up on the element, its type and
                    // the category's aliases.
                    if (CopyConditionsWithCompositeIndex != null)
                    {
                        ParametersCursor = Parameters;
                        ShouldContinue = true;
                        for (; ParametersCursor != null; ParametersCursor = ParametersCursor.link)
                        {
                            if (ShouldContinue)
                            {
                                LL_PrimeKeep ToKeep = null;
                                LL_PrimeDiscard ToDiscard = null;
                                #region "Scan_NotTypeOrNameOrMaterial"
                                Scan_NotTypeOrNameOrMaterial(Category, _doc, ref ParametersCursor, ref ElementsCursor, ref CopyConditionsWithCompositeIndex, ref ShouldContinue, ref ToKeep, ref ToDiscard);
                                #endregion 
                            }
                        }
                    }
                    #region "Rooms"
                    // Pass three hands every parameter to the room extensions, which decide the room keys.
                    if (CopyConditionsWithCompositeIndex != null)
                    {
                        ParametersCursor = Parameters;
                        ShouldContinue = true;
                        for (; ParametersCursor != null; ParametersCursor = ParametersCursor.link)
                        {
                            if (ShouldContinue)
                            {
                                LL_PrimeKeep ToKeep = null;
                                LL_PrimeDiscard ToDiscard = null;
                                #region "Scan_Rooms"

                                // Every parameter name reaches the extensions, but only names that
                                // match a room key change the pile.
                                Scan_Rooms(Category, _doc, ref ParametersCursor, ref ElementsCursor, ref CopyConditionsWithCompositeIndex, ref ShouldContinue, ref ToKeep, ref ToDiscard);
                                #endregion
                            }
                        }
                    }
                    #endregion

                    #region "Elements With Materials And Conditions CONSTRUCTOR"
                    // Clauses still in the copy count as met by the element itself and become
                    // entries with a null material.
                    ElementsWithMaterialsAndConditions = lineupCollections(ref ElementsWithMaterialsAndConditions, ref ElementsCursor, ref CopyConditionsWithCompositeIndex);

                    #endregion

                    #region ElementToMaterial
                    // GetMaterialIds(false) lists the element's non-paint materials, and each one
                    // is judged against the full rule set again.
                    ICollection<ElementId> MaterialIds = ElementsCursor.Element.GetMaterialIds(false);
                    // Keeps the element's surviving clauses so that the material round can skip
                    // clauses the element already met.
                    LL_CompositeCondition ElementPile = CopyConditionsWithCompositeIndex;
                    foreach (ElementId eId in MaterialIds)
                    {
                        // The name checks below read Material.Name, so each id must resolve to a
                        // Material.
                        Material Material = _doc.GetElement(eId) as Autodesk.Revit.DB.Material;
                        // Each material restarts from the full pile, not from the element's
                        // survivors.
                        CopyConditionsWithCompositeIndex = CopyGodelConditionalPile(ref ConditionsWithCompositeIndex);
                        ParametersCursor = Parameters;
                        ShouldContinue = true;
                        for (; ParametersCursor != null; ParametersCursor = ParametersCursor.link)
                        {
                            if (ShouldContinue)
                            {
                                LL_PrimeKeep ToKeep = null;
                                LL_PrimeDiscard ToDiscard = null;

                                if (ParametersCursor.ParameterName == "type")
                                {

                                    // Type atoms fail for materials, so clauses that test type
                                    // never produce material entries.
                                    ToDiscard = DiscardAllValues(ref ParametersCursor, ref ToDiscard);
                                    KeepPrimes(ref CopyConditionsWithCompositeIndex, ref ShouldContinue, ref ToKeep, ref ToDiscard);

                                }

                                // Both name and material atoms are matched against the material's
                                // name; only = and != can pass here, because other operators leave
                                // IsValid false.
                                if (ParametersCursor.ParameterName == "name" || ParametersCursor.ParameterName == "material")
                                {
                                    for (LL_PrimeOperatorValues ValidValueCursor = ParametersCursor.ValidValueHead; ValidValueCursor != null; ValidValueCursor = ValidValueCursor.link)
                                    {
                                        bool IsValid = false;

                                        IsValid = EvalOperators_EqualNotEqualRaw(ref ValidValueCursor, Material.Name, IsValid);

                                        Whittle(ref ToKeep, ref ToDiscard, ref ValidValueCursor, ref IsValid);

                                    }

                                    KeepPrimes(ref CopyConditionsWithCompositeIndex, ref ShouldContinue, ref ToKeep, ref ToDiscard);
                                }
                            }
                        }

                        #region "Not Type Name or Material Scans"
                        // These checks read the parameters of the element and its type, not of the
                        // material, so they fail the same clauses for every material of the
                        // element.
                        if (CopyConditionsWithCompositeIndex != null)  //check to make sure we have something left to work with
                        {
                            ParametersCursor = Parameters;
                            ShouldContinue = true;
                            for (; ParametersCursor != null; ParametersCursor = ParametersCursor.link)
                            {
                                if (ShouldContinue)
                                {
                                    LL_PrimeKeep ToKeep = null;
                                    LL_PrimeDiscard ToDiscard = null;
                                    #region "!type, !name, !material"
                                    // Unlike the element pass, there is no alias lookup and no
                                    // room-key exemption here, so any rule parameter that the
                                    // element and its type lack fails all its atoms, room keys
                                    // included.
                                    if (ParametersCursor.ParameterName != "type" && ParametersCursor.ParameterName != "name" && ParametersCursor.ParameterName != "material")
                                    {
                                        bool foundParameter = false;
                                        // Same instance-then-type lookup and operator dispatch as
                                        // Scan_NotTypeOrNameOrMaterial, with this material's pile
                                        // passed to the evaluators.
                                        foreach (Autodesk.Revit.DB.Parameter param in ElementsCursor.Element.Parameters)
                                        {
                                            if (param.Definition.Name.ToLower() == ParametersCursor.ParameterName)
                                            {
                                                for (LL_PrimeOperatorValues ValidValueCursor = ParametersCursor.ValidValueHead; ValidValueCursor != null; ValidValueCursor = ValidValueCursor.link)
                                                {
                                                    bool IsValid = false;
                                                    if (ValidValueCursor.Operator == " = " || ValidValueCursor.Operator == " != ")
                                                    {
                                                        EvalOperators_EqualNotEqual(Category, _doc, ref CopyConditionsWithCompositeIndex, param, ref ValidValueCursor, ref IsValid);
                                                    }
                                                    else if (ValidValueCursor.Operator == " in ")
                                                    {
                                                        EvalOperators_IN(Category, _doc, ref CopyConditionsWithCompositeIndex, param, ref ValidValueCursor, ref IsValid);
                                                    }
                                                    else if (ValidValueCursor.Operator == " < " || ValidValueCursor.Operator == " > " || ValidValueCursor.Operator == " >= " || ValidValueCursor.Operator == " <= ")
                                                    {
                                                        EvalOperators_GreaterThanLessThan(Category, _doc, ref CopyConditionsWithCompositeIndex, param, ref ValidValueCursor, ref IsValid);
                                                    }
                                                    Whittle(ref ToKeep, ref ToDiscard, ref ValidValueCursor, ref IsValid);
                                                }
                                                foundParameter = true;
                                                break;
                                            }

                                        }

                                        if (!foundParameter) //parameter not in instance parameters
                                        {
                                            //do the scan, see if the parameter is in the element type parameters set
                                            ElementId ElementTypeId = ElementsCursor.Element.GetTypeId();
                                            // Elements without a type skip the type search.
                                            Autodesk.Revit.DB.ElementType elementType = _doc.GetElement(ElementTypeId) as Autodesk.Revit.DB.ElementType;
                                            // A null type skips the search and leaves
                                            // foundParameter false.
                                            if (elementType != null) foreach (Autodesk.Revit.DB.Parameter param in elementType.Parameters)
                                            {
                                                if (param.Definition.Name.ToLower() == ParametersCursor.ParameterName)
                                                {
                                                    for (LL_PrimeOperatorValues ValidValueCursor = ParametersCursor.ValidValueHead; ValidValueCursor != null; ValidValueCursor = ValidValueCursor.link)
                                                    {
                                                        bool IsValid = false;
                                                        if (ValidValueCursor.Operator == " = " || ValidValueCursor.Operator == " != ")
                                                        {
                                                            EvalOperators_EqualNotEqual(Category, _doc, ref CopyConditionsWithCompositeIndex, param, ref ValidValueCursor, ref IsValid);
                                                        }
                                                        else if (ValidValueCursor.Operator == " in ")
                                                        {
                                                            EvalOperators_IN(Category, _doc, ref CopyConditionsWithCompositeIndex, param, ref ValidValueCursor, ref IsValid);
                                                        }
                                                        else if (ValidValueCursor.Operator == " < " || ValidValueCursor.Operator == " > " || ValidValueCursor.Operator == " >= " || ValidValueCursor.Operator == " <= ")
                                                        {
                                                            EvalOperators_GreaterThanLessThan(Category, _doc, ref CopyConditionsWithCompositeIndex, param, ref ValidValueCursor, ref IsValid);
                                                        }
                                                        Whittle(ref ToKeep, ref ToDiscard, ref ValidValueCursor, ref IsValid);
                                                    }
                                                    foundParameter = true;
                                                    break;
                                                }
                                            }
                                        }

                                        if (!foundParameter)
                                        {
                                            ToDiscard = DiscardAllValues(ref ParametersCursor, ref ToDiscard);

                                        }
                                        KeepPrimes(ref CopyConditionsWithCompositeIndex, ref ShouldContinue, ref ToKeep, ref ToDiscard);
                                    }
                                    #endregion
                                }
                            }
                        }
                        #endregion

                        #region "CONSTRUCT OBJECTS O:"
                        // Adds one element-material entry for each clause that survived this
                        // material's passes and is not already counted on the element.
                        if (CopyConditionsWithCompositeIndex != null)
                        {
                            // Example: if the element itself met a rule's clause with composite
                            // 15, that clause is skipped here, while a clause with composite 7
                            // that is met only with this material becomes an element-material
                            // entry.
                            for (LL_CompositeCondition CopyIndexCursor = CopyConditionsWithCompositeIndex; CopyIndexCursor != null; CopyIndexCursor = CopyIndexCursor.link)
                            {
                                bool onElement = false;
                                // A clause counts as already on the element only when both its
                                // composite and its condition equal those of an entry in
                                // ElementPile.
                                for (LL_CompositeCondition ElementCursor = ElementPile; ElementCursor != null; ElementCursor = ElementCursor.link)
                                    if (ElementCursor.composite_value == CopyIndexCursor.composite_value && ElementCursor.condition == CopyIndexCursor.condition) onElement = true;
                                if (onElement) continue;
                                if (ElementsWithMaterialsAndConditions != null)
                                {

                                    LL_ElementMaterialCondition newElement = new LL_ElementMaterialCondition(ElementsCursor.Element, Material, CopyIndexCursor.condition);
                                    newElement.link = ElementsWithMaterialsAndConditions;

                                    ElementsWithMaterialsAndConditions = newElement;
                                }
                                else
                                {
                                    ElementsWithMaterialsAndConditions = new(ElementsCursor.Element, Material, CopyIndexCursor.condition);
                                }
                            }

                        }
                        #endregion


                    }
                    #endregion

                }
            }

            return ElementsWithMaterialsAndConditions;
        }


        /// <summary>
        /// Evaluates one rule parameter other than type, name and material for one element, looking
        /// it up first among instance parameters, then type parameters, then the category's
        /// parameter aliases. Each atom goes by operator to the matching evaluator and is recorded
        /// with Whittle, and KeepPrimes then applies the collected discards to the pile.
        /// </summary>
        private static void Scan_NotTypeOrNameOrMaterial(string category, Document _doc, ref LL_Parameters parameters, ref LL_Elements Elements, ref LL_CompositeCondition ConditionsWithCompositeIndex, ref bool shouldContinue, ref LL_PrimeKeep ToKeep, ref LL_PrimeDiscard ToDiscard)
        {
            if (parameters.ParameterName != "type" && parameters.ParameterName != "name" && parameters.ParameterName != "material")
            {
                bool foundParameter = false;
                foreach (Autodesk.Revit.DB.Parameter param in Elements.Element.Parameters)
                {
                    // Definition names are lowercased to match the lowercase rule names; the first
                    // parameter with that name decides, and the loop breaks.
                    if (param.Definition.Name.ToLower() == parameters.ParameterName)
                    {
                        for (LL_PrimeOperatorValues ValidValueCursor = parameters.ValidValueHead; ValidValueCursor != null; ValidValueCursor = ValidValueCursor.link)
                        {
                            bool IsValid = false;
                            if (ValidValueCursor.Operator == " = " || ValidValueCursor.Operator == " != ")
                            {
                                EvalOperators_EqualNotEqual(category, _doc, ref ConditionsWithCompositeIndex, param, ref ValidValueCursor, ref IsValid);
                            }
                            else if (ValidValueCursor.Operator == " in ")
                            {
                                EvalOperators_IN(category, _doc, ref ConditionsWithCompositeIndex, param, ref ValidValueCursor, ref IsValid);
                            }
                            else if (ValidValueCursor.Operator == " < " || ValidValueCursor.Operator == " > " || ValidValueCursor.Operator == " >= " || ValidValueCursor.Operator == " <= ")
                            {
                                EvalOperators_GreaterThanLessThan(category, _doc, ref ConditionsWithCompositeIndex, param, ref ValidValueCursor, ref IsValid);
                            }
                            Whittle(ref ToKeep, ref ToDiscard, ref ValidValueCursor, ref IsValid);
                        }
                        foundParameter = true;
                        break;
                    }

                }

                if (!foundParameter) //parameter not in instance parameters
                {
                    //do the scan, see if the parameter is in the element type parameters set
                    ElementId ElementTypeId = Elements.Element.GetTypeId();
                    // A null result from the as cast skips the type search.
                    Autodesk.Revit.DB.ElementType elementType = _doc.GetElement(ElementTypeId) as Autodesk.Revit.DB.ElementType;
                    if (elementType != null)
                    {

                        foreach (Autodesk.Revit.DB.Parameter param in elementType.Parameters)
                        {

                            if (param.Definition.Name.ToLower() == parameters.ParameterName)
                            {
                                for (LL_PrimeOperatorValues ValidValueCursor = parameters.ValidValueHead; ValidValueCursor != null; ValidValueCursor = ValidValueCursor.link)
                                {
                                    bool IsValid = false;
                                    if (ValidValueCursor.Operator == " = " || ValidValueCursor.Operator == " != ")
                                    {
                                        EvalOperators_EqualNotEqual(category, _doc, ref ConditionsWithCompositeIndex, param, ref ValidValueCursor, ref IsValid);
                                    }
                                    else if (ValidValueCursor.Operator == " in ")
                                    {
                                        EvalOperators_IN(category, _doc, ref ConditionsWithCompositeIndex, param, ref ValidValueCursor, ref IsValid);
                                    }
                                    else if (ValidValueCursor.Operator == " < " || ValidValueCursor.Operator == " > " || ValidValueCursor.Operator == " >= " || ValidValueCursor.Operator == " <= ")
                                    {
                                        EvalOperators_GreaterThanLessThan(category, _doc, ref ConditionsWithCompositeIndex, param, ref ValidValueCursor, ref IsValid);
                                    }
                                    Whittle(ref ToKeep, ref ToDiscard, ref ValidValueCursor, ref IsValid);
                                }
                                foundParameter = true;
                                break;
                            }
                        }
                    }
                    #region "Not Found In Type OR INSTANCE Parameters"

                    if (!foundParameter)
                    {

                        //finally this is the last chance. Check if its an alias...
                        DataRowCollection aliases = ParameterAliasManager.GetParameterAliasesByComponentName(category).Rows;


                        // Every alias row of the category is tried and the loop does not break, so
                        // several matching rows each evaluate the atoms; since only discards
                        // filter the pile, an atom fails if any resolving row fails it.
                        foreach (DataRow rParameterAlias in aliases)
                        {

                            /* a custom parameter defined in the application may either be a specific source parameters 
                                 * valid for that specific category and type , or it may be a generic parameter valid for the entire category, or
                                 * it may be a joining of more than 1 parameter with a minus or a plus. So we figure it out here which category its part of.
                                 * 
                                 * For PARAMETER NAMES AND VALUES the convention is to use lowercase
                                 */
                            string thisAlias = Convert.ToString(rParameterAlias["ParameterAlias_Alias"]).ToLower();

                            #region "<WildcardProcessing>"
                            // Turns the alias into an anchored, case-insensitive wildcard pattern
                            // in which * matches any run of characters and ? one character, with
                            // everything else literal after Regex.Escape. Example: wall* matches
                            // the rule parameter wall height.
                            Regex aliasPattern =
                                new Regex("^" + Regex.Escape(thisAlias).Replace(@"\*", ".*").Replace(@"\?", ".") + "$",
                                RegexOptions.IgnoreCase);
                            #endregion

                            //if the rule calls upon a parameter alias found in that element
                            if (aliasPattern.IsMatch(parameters.ParameterName))
                            {

                                //figure out what it is...
                                string parameterNamesString = Convert.ToString(rParameterAlias["ParameterAlias_Parameter"]);

                                // Anything thrown in this block, from the ParametersMap lookup or
                                // from an evaluator, sends the search to the type's ParametersMap
                                // instead.
                                try
                                {
                                    //go find it in the element!
                                    Autodesk.Revit.DB.Parameter param = Elements.Element.ParametersMap[Microsoft.VisualBasic.Strings.Trim(parameterNamesString)];

                                    for (LL_PrimeOperatorValues ValidValueCursor = parameters.ValidValueHead; ValidValueCursor != null; ValidValueCursor = ValidValueCursor.link)
                                    {
                                        bool IsValid = false;
                                        if (ValidValueCursor.Operator == " = " || ValidValueCursor.Operator == " != ")
                                        {
                                            EvalOperators_EqualNotEqual(category, _doc, ref ConditionsWithCompositeIndex, param, ref ValidValueCursor, ref IsValid);
                                        }
                                        else if (ValidValueCursor.Operator == " in ")
                                        {
                                            EvalOperators_IN(category, _doc, ref ConditionsWithCompositeIndex, param, ref ValidValueCursor, ref IsValid);
                                        }
                                        else if (ValidValueCursor.Operator == " < " || ValidValueCursor.Operator == " > " || ValidValueCursor.Operator == " >= " || ValidValueCursor.Operator == " <= ")
                                        {
                                            EvalOperators_GreaterThanLessThan(category, _doc, ref ConditionsWithCompositeIndex, param, ref ValidValueCursor, ref IsValid);
                                        }
                                        Whittle(ref ToKeep, ref ToDiscard, ref ValidValueCursor, ref IsValid);
                                    }
                                    foundParameter = true;
                                }
                                catch
                                {
                                    //do the scan, see if the parameter is in the element type parameters set
                                    ElementTypeId = Elements.Element.GetTypeId();
                                    // A missing type leaves elementType null, so the lookup below
                                    // throws into the empty catch and this row resolves nothing.
                                    elementType = _doc.GetElement(ElementTypeId) as Autodesk.Revit.DB.ElementType;

                                    try
                                    {
                                        //go find it in the element!
                                        Autodesk.Revit.DB.Parameter param = elementType.ParametersMap[Microsoft.VisualBasic.Strings.Trim(parameterNamesString)];

                                        for (LL_PrimeOperatorValues ValidValueCursor = parameters.ValidValueHead; ValidValueCursor != null; ValidValueCursor = ValidValueCursor.link)
                                        {
                                            bool IsValid = false;
                                            if (ValidValueCursor.Operator == " = " || ValidValueCursor.Operator == " != ")
                                            {
                                                EvalOperators_EqualNotEqual(category, _doc, ref ConditionsWithCompositeIndex, param, ref ValidValueCursor, ref IsValid);
                                            }
                                            else if (ValidValueCursor.Operator == " in ")
                                            {
                                                EvalOperators_IN(category, _doc, ref ConditionsWithCompositeIndex, param, ref ValidValueCursor, ref IsValid);
                                            }
                                            else if (ValidValueCursor.Operator == " < " || ValidValueCursor.Operator == " > " || ValidValueCursor.Operator == " >= " || ValidValueCursor.Operator == " <= ")
                                            {
                                                EvalOperators_GreaterThanLessThan(category, _doc, ref ConditionsWithCompositeIndex, param, ref ValidValueCursor, ref IsValid);
                                            }
                                            Whittle(ref ToKeep, ref ToDiscard, ref ValidValueCursor, ref IsValid);
                                        }
                                        foundParameter = true;
                                    }
                                    catch
                                    {
                                        // This row resolves nothing; an earlier row that did stays found.
                                    }
                                }
                            }

                        }

                        //SCAN COMPLETE

                    }
                    #endregion
                }
                // Any parameter that is not resolved by instance, type or alias fails all of its
                // atoms, unless it is a room key, which the room pass decides.
                if (!foundParameter && !XRAY.Helpers.Utils.RoomSupport.roomAvailableKeys.Select(x => x.Key.ToLower()).Contains(parameters.ParameterName))
                {
                    ToDiscard = DiscardAllValues(ref parameters, ref ToDiscard);

                }
                // Runs even when nothing was pushed; with both lists null it leaves the pile as it
                // is.
                KeepPrimes(ref ConditionsWithCompositeIndex, ref shouldContinue, ref ToKeep, ref ToDiscard);
            }
        }

        /// <summary>
        /// Fails every material atom during the element pass; material atoms are judged only
        /// against each material's name in WhittleFromCondition.
        /// </summary>
        private static void Scan_Material(ref LL_Parameters ParametersCursor, ref LL_CompositeCondition ConditionsWithCompositeIndex, ref bool ShouldContinue, ref LL_PrimeKeep ToKeep, ref LL_PrimeDiscard ToDiscard)
        {
            if (ParametersCursor.ParameterName == "material")
            {
                ToDiscard = DiscardAllValues(ref ParametersCursor, ref ToDiscard);

                KeepPrimes(ref ConditionsWithCompositeIndex, ref ShouldContinue, ref ToKeep, ref ToDiscard);
            }
        }

        /// <summary>
        /// Evaluates type and name atoms for one element. Type, and name outside room categories,
        /// are matched against Element.Name and then against type aliases; name in a room or rooms
        /// category is read from a parameter called name on the instance, then on its type.
        /// </summary>
        static private void Scan_TypeOrNameNotRoomRooms(string Category, Document _doc, ref LL_Parameters Parameters, ref LL_Elements Elements, ref LL_CompositeCondition ConditionsWithCompositeIndex, ref bool ShouldContinue, ref LL_PrimeKeep ToKeep, ref LL_PrimeDiscard ToDiscard)
        {
            if (Parameters.ParameterName == "type" || Parameters.ParameterName == "name")
            {
                // The room test lowercases Category, so Room and ROOMS are treated alike.
                if (Parameters.ParameterName == "type" || (Parameters.ParameterName == "name" && Category.ToLower() != "room" && Category.ToLower() != "rooms"))
                {
                    for (LL_PrimeOperatorValues ValidValueCursor = Parameters.ValidValueHead; ValidValueCursor != null; ValidValueCursor = ValidValueCursor.link)
                    {
                        bool IsValid = false;
                        // Both = and != are decided here; any other operator leaves IsValid false
                        // and the atom fails.
                        IsValid = EvalOperators_EqualNotEqualRaw(ref ValidValueCursor, Elements.Element.Name, IsValid);
                        #region "Test Alias"
                        // If the Name or Type is not the formal CAD name, check to see if it's an alias.
                        // A name that matches a != value already fails, whatever its aliases say.
                        if (!IsValid && ValidValueCursor.Operator == " = ")
                        {
                            // The alias rows for this category are fetched again for each atom
                            // that reaches this point.
                            DataRowCollection aliases = TypeAliasManager.GetTypeAliasesByComponentName(Category).Rows;

                            foreach (DataRow rTypeAlias in aliases)
                            {
                                string sourceType = Convert.ToString(rTypeAlias["TypeAlias_SourceType"]);

                                #region "<WildcardProcessing>"
                                // Source types may hold * and ? wildcards, and the pattern must
                                // match the whole element name, ignoring case.
                                Regex sourceTypePattern =
                                    new Regex("^" + Regex.Escape(sourceType).Replace(@"\*", ".*").Replace(@"\?", ".") + "$",
                                    RegexOptions.IgnoreCase);
                                #endregion

                                bool foundKey = sourceTypePattern.IsMatch(Elements.Element.Name);


                                if (foundKey)
                                {
                                    // The alias is lowercased, though the comparison ignores case
                                    // anyway. Example: an element named Door-A, with a row mapping
                                    // door-* to single, passes an atom type = single.
                                    string typeAlias = Convert.ToString(rTypeAlias["TypeAlias_Alias"]).ToLower();

                                    // Matching rows are tried until one alias matches the value, so a
                                    // later row cannot undo that match.
                                    if (!IsValid) IsValid = EvalOperators_EqualNotEqualRaw(ref ValidValueCursor, typeAlias, IsValid);
                                }



                            }
                        }
                        #endregion
                        Whittle(ref ToKeep, ref ToDiscard, ref ValidValueCursor, ref IsValid);
                    }
                }
                else //its name in a rooms query
                {
                    // Room names come from parameters, not Element.Name; only = and != are
                    // evaluated, so other operators fail.
                    bool foundParameter = false;

                    #region "search instance paramers first"
                    foreach (Autodesk.Revit.DB.Parameter param in Elements.Element.Parameters)
                    {
                        if (param.Definition.Name.ToLower() == Parameters.ParameterName)
                        {
                            for (LL_PrimeOperatorValues ValidValueCursor = Parameters.ValidValueHead; ValidValueCursor != null; ValidValueCursor = ValidValueCursor.link)
                            {
                                bool IsValid = false;
                                if (ValidValueCursor.Operator == " = " || ValidValueCursor.Operator == " != ")
                                {

                                    EvalOperators_EqualNotEqual(Category, _doc, ref ConditionsWithCompositeIndex, param, ref ValidValueCursor, ref IsValid);
                                }
                                Whittle(ref ToKeep, ref ToDiscard, ref ValidValueCursor, ref IsValid);
                            }
                            foundParameter = true;
                            break;
                        }

                    }
                    #endregion
                    #region "search type parameters"
                    // If neither the room nor its type has a parameter called name, nothing is
                    // pushed, so the name atoms neither fail nor pass and their clauses survive
                    // this step.
                    if (!foundParameter) //parameter not in instance parameters
                    {
                        //do the scan, see if the parameter is in the element type parameters set
                        ElementId ElementTypeId = Elements.Element.GetTypeId();
                        Autodesk.Revit.DB.ElementType elementType = _doc.GetElement(ElementTypeId) as Autodesk.Revit.DB.ElementType;

                        if (elementType != null)
                        {

                            foreach (Autodesk.Revit.DB.Parameter param in elementType.Parameters)
                            {

                                if (param.Definition.Name.ToLower() == Parameters.ParameterName)
                                {
                                    for (LL_PrimeOperatorValues ValidValueCursor = Parameters.ValidValueHead; ValidValueCursor != null; ValidValueCursor = ValidValueCursor.link)
                                    {
                                        bool IsValid = false;
                                        if (ValidValueCursor.Operator == " = " || ValidValueCursor.Operator == " != ")
                                        {
                                            EvalOperators_EqualNotEqual(Category, _doc, ref ConditionsWithCompositeIndex, param, ref ValidValueCursor, ref IsValid);
                                        }
                                        Whittle(ref ToKeep, ref ToDiscard, ref ValidValueCursor, ref IsValid);
                                    }
                                    foundParameter = true;
                                    break;
                                }
                            }
                        }
                    }
                    #endregion
                }
                // Applies this step's discards; for parameters other than type and name the method
                // does nothing and this call is not reached.
                KeepPrimes(ref ConditionsWithCompositeIndex, ref ShouldContinue, ref ToKeep, ref ToDiscard);

            }

        }

        /// <summary>
        /// foundParameter is local and its result is discarded. The keeps and discards of the
        /// extensions are applied to the pile here.
        /// </summary>
        static void Scan_Rooms(string Category, Document _doc, ref LL_Parameters Parameters, ref LL_Elements Elements, ref LL_CompositeCondition ConditionsWithCompositeIndex, ref bool ShouldContinue, ref LL_PrimeKeep ToKeep, ref LL_PrimeDiscard ToDiscard)
        {
            bool foundParameter = false;

            //PROCESS BOLT ON EXTENSIONS
            {
                // For a name that is not a room key the extension returns at once and pushes
                // nothing, so with the fresh null lists KeepPrimes changes nothing.
                Process_BoltOnExtensions(ref Parameters, ref ToKeep, ref ToDiscard, _doc, ref ConditionsWithCompositeIndex, ref Elements, ref foundParameter);
                KeepPrimes(ref ConditionsWithCompositeIndex, ref ShouldContinue, ref ToKeep, ref ToDiscard);
            }

        }

        /// <summary>
        /// Sends the recognised room keys to their support scan, which may itself add keeps and
        /// discards. Every atom of a room key is then compared with StringResult. Other names are
        /// left alone.
        /// </summary>
        static private void Process_BoltOnExtensions(ref LL_Parameters Parameters, ref LL_PrimeKeep ToKeep, ref LL_PrimeDiscard ToDiscard, Document _doc, ref LL_CompositeCondition ConditionsWithCompositeIndex, ref LL_Elements Elements, ref bool ParameterFoundInInstanceParameters)
        {
            // Holds the support scan's text result, which every atom of the matched room key is
            // compared with.
            string StringResult = "";

            #region "RoomsStringScans"
            // Each key is found by ScanType in roomAvailableKeys with First, which throws when no
            // key has that ScanType, and is compared with the rule parameter ignoring case; the
            // tests run in order until one matches.
            if (Parameters.ParameterName.ToLower() == XRAY.Helpers.Utils.RoomSupport.roomAvailableKeys.First(x => x.Value == XRAY.Helpers.Utils.RoomSupport.ScanType.roomAbbreviation).Key.ToLower())
            {
                SupportRoomAbbreviation support = new SupportRoomAbbreviation();
                // Each support class gets the same ref lists and pile, may push keeps and discards
                // of its own, and returns the text the atoms are matched against.
                StringResult = support.Execute(ref Parameters, ref ToKeep, ref ToDiscard, _doc, ref ConditionsWithCompositeIndex, ref Elements, ref ParameterFoundInInstanceParameters);
            }
            else if (Parameters.ParameterName.ToLower() == XRAY.Helpers.Utils.RoomSupport.roomAvailableKeys.First(x => x.Value == XRAY.Helpers.Utils.RoomSupport.ScanType.anyRoomName).Key.ToLower() ||
                        Parameters.ParameterName.ToLower() == XRAY.Helpers.Utils.RoomSupport.roomAvailableKeys.First(x => x.Value == XRAY.Helpers.Utils.RoomSupport.ScanType.toRoomName).Key.ToLower() ||
                        Parameters.ParameterName.ToLower() == XRAY.Helpers.Utils.RoomSupport.roomAvailableKeys.First(x => x.Value == XRAY.Helpers.Utils.RoomSupport.ScanType.fromRoomName).Key.ToLower() ||
                        Parameters.ParameterName.ToLower() == XRAY.Helpers.Utils.RoomSupport.roomAvailableKeys.First(x => x.Value == XRAY.Helpers.Utils.RoomSupport.ScanType.explicitRoomName).Key.ToLower())
            {
                // anyRoomName, toRoomName, fromRoomName and explicitRoomName all share this
                // support class.
                SupportRoomName support = new SupportRoomName();
                StringResult = support.Execute(ref Parameters, ref ToKeep, ref ToDiscard, _doc, ref ConditionsWithCompositeIndex, ref Elements, ref ParameterFoundInInstanceParameters);
            }
            else if (Parameters.ParameterName.ToLower() == XRAY.Helpers.Utils.RoomSupport.roomAvailableKeys.First(x => x.Value == XRAY.Helpers.Utils.RoomSupport.ScanType.roomArea).Key.ToLower())
            {
                SupportRoomArea support = new SupportRoomArea();
                StringResult = support.Execute(ref Parameters, ref ToKeep, ref ToDiscard, _doc, ref ConditionsWithCompositeIndex, ref Elements, ref ParameterFoundInInstanceParameters);
            }
            else if (Parameters.ParameterName.ToLower() == XRAY.Helpers.Utils.RoomSupport.roomAvailableKeys.First(x => x.Value == XRAY.Helpers.Utils.RoomSupport.ScanType.roomNumber).Key.ToLower())
            {
                SupportRoomNumber support = new SupportRoomNumber();
                StringResult = support.Execute(ref Parameters, ref ToKeep, ref ToDiscard, _doc, ref ConditionsWithCompositeIndex, ref Elements, ref ParameterFoundInInstanceParameters);
            }
            else if (Parameters.ParameterName.ToLower() == XRAY.Helpers.Utils.RoomSupport.roomAvailableKeys.First(x => x.Value == XRAY.Helpers.Utils.RoomSupport.ScanType.roomPerimeter).Key.ToLower())
            {
                SupportRoomPerimeter support = new SupportRoomPerimeter();
                StringResult = support.Execute(ref Parameters, ref ToKeep, ref ToDiscard, _doc, ref ConditionsWithCompositeIndex, ref Elements, ref ParameterFoundInInstanceParameters);
            }
            else if (Parameters.ParameterName.ToLower() == XRAY.Helpers.Utils.RoomSupport.roomAvailableKeys.First(x => x.Value == XRAY.Helpers.Utils.RoomSupport.ScanType.roomUniqueId).Key.ToLower())
            {
                SupportRoomUniqueId support = new SupportRoomUniqueId();
                StringResult = support.Execute(ref Parameters, ref ToKeep, ref ToDiscard, _doc, ref ConditionsWithCompositeIndex, ref Elements, ref ParameterFoundInInstanceParameters);
            }
            else if (Parameters.ParameterName.ToLower() == XRAY.Helpers.Utils.RoomSupport.roomAvailableKeys.First(x => x.Value == XRAY.Helpers.Utils.RoomSupport.ScanType.roomVolume).Key.ToLower())
            {
                SupportRoomVolume support = new SupportRoomVolume();
                StringResult = support.Execute(ref Parameters, ref ToKeep, ref ToDiscard, _doc, ref ConditionsWithCompositeIndex, ref Elements, ref ParameterFoundInInstanceParameters);

            }
            else return;
            #endregion

            // This loop runs only for a recognised room key.
            for (LL_PrimeOperatorValues ValidValueCursor = Parameters.ValidValueHead; ValidValueCursor != null; ValidValueCursor = ValidValueCursor.link)
            {
                bool IsValid = false;

                #region "Process Rooms Results "
                // Only = and != are evaluated; an atom with any other operator, such as > on an
                // area key, keeps IsValid false and is discarded, whatever the support scan
                // pushed.
                if (ValidValueCursor.Operator == " = " || ValidValueCursor.Operator == " != ")
                {
                    IsValid = EvalOperators_EqualNotEqualRaw(ref ValidValueCursor, StringResult, IsValid);
                }
                #endregion

                Whittle(ref ToKeep, ref ToDiscard, ref ValidValueCursor, ref IsValid);

            }
            // This marks the parameter as found.
            ParameterFoundInInstanceParameters = true;
        }

        static private void EvalOperators_GreaterThanLessThan(string Category, Document _doc, ref LL_CompositeCondition ConditionsWithCompositeIndex, Autodesk.Revit.DB.Parameter param, ref LL_PrimeOperatorValues ValidValues, ref bool IsValid)
        {
            if (param.StorageType == StorageType.Integer || param.StorageType == StorageType.Double)
            {
                if (ValidValues.Operator == " < ")
                {
                    // Example: a value of 12 against the atom < 20 sets IsValid, while 20 against
                    // < 20 does not.
                    if (Convert.ToDouble(ParameterCollector.GetParameterInformation(param, _doc, Category, ConditionsWithCompositeIndex.condition).Item1) < Convert.ToDouble(ValidValues.Value))
                    {
                        IsValid = true;
                    }
                }
                else if (ValidValues.Operator == " > ")
                {
                    if (Convert.ToDouble(ParameterCollector.GetParameterInformation(param, _doc, Category, ConditionsWithCompositeIndex.condition).Item1) > Convert.ToDouble(ValidValues.Value))
                    {
                        IsValid = true;
                    }
                }
                else if (ValidValues.Operator == " <= ")
                {
                    if (Convert.ToDouble(ParameterCollector.GetParameterInformation(param, _doc, Category, ConditionsWithCompositeIndex.condition).Item1) <= Convert.ToDouble(ValidValues.Value))
                    {
                        IsValid = true;
                    }
                }
                else if (ValidValues.Operator == " >= ")
                {

                    if (Convert.ToDouble(ParameterCollector.GetParameterInformation(param, _doc, Category, ConditionsWithCompositeIndex.condition).Item1) >= Convert.ToDouble(ValidValues.Value))
                    {
                        IsValid = true;
                    }

                }

            }
        }
        /// <summary>
        /// Evaluates in for numeric parameters, taking a range written as two comma-separated
        /// numbers inside brackets, where ( and ) exclude the bound next to them and [ and ]
        /// include it. A value with no comma, or a parameter that is not integer or double, leaves
        /// IsValid false.
        /// </summary>
        static private void EvalOperators_IN(string Category, Document _doc, ref LL_CompositeCondition ConditionsWithCompositeIndex, Autodesk.Revit.DB.Parameter param, ref LL_PrimeOperatorValues ValidValues, ref bool IsValid)
        {
            if (param.StorageType == StorageType.Integer || param.StorageType == StorageType.Double)
            {
                string parentheticalValue = ValidValues.Value;
                string crudeValidValues = ValidValues.Value;
                if (parentheticalValue.Contains(","))
                {
                    double actual = Convert.ToDouble(ParameterCollector.GetParameterInformation(param, _doc, Category, ConditionsWithCompositeIndex.condition).Item1);
                    // Strips every bracket and splits on commas; split[0] and split[1] are the
                    // bounds, and any later pieces are ignored.
                    crudeValidValues = crudeValidValues.Replace("(", "").Replace(")", "").Replace("[", "").Replace("]", "").Trim();
                    string[] split = crudeValidValues.Split(',');
                    double lower = Convert.ToDouble(split[0]); // The first number of the comma separated pair
                    double upper = Convert.ToDouble(split[1]); // The second number of the comma separated pair

                    // The unstripped text decides the bracket kinds. Example: [10,20) accepts 10
                    // and 19.5 but not 20.
                    if (parentheticalValue.Contains("(") && parentheticalValue.Contains(")"))
                    {
                        if (lower < actual && actual < upper)
                        {
                            IsValid = true;
                        }
                    }
                    else if (parentheticalValue.Contains("(") && parentheticalValue.Contains("]"))
                    {
                        if (lower < actual && actual <= upper)
                        {
                            IsValid = true;
                        }
                    }
                    else if (parentheticalValue.Contains("[") && parentheticalValue.Contains(")"))
                    {
                        if (lower <= actual && actual < upper)
                        {
                            IsValid = true;
                        }
                    }
                    else if (parentheticalValue.Contains("[") && parentheticalValue.Contains("]"))
                    {
                        if (lower <= actual && actual <= upper)
                        {
                            IsValid = true;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Matches one = or != atom against the parameter's lowercased text from
        /// ParameterCollector, using the atom's value as an anchored, case-insensitive wildcard
        /// pattern. = passes on a match and != passes on no match; any other operator leaves
        /// IsValid as the caller set it.
        /// </summary>
        static private void EvalOperators_EqualNotEqual(string Category, Document _doc, ref LL_CompositeCondition ConditionsWithCompositeIndex, Autodesk.Revit.DB.Parameter param, ref LL_PrimeOperatorValues ValidValues, ref bool IsValid)
        {
            // Regex.Escape turns * and ? into \* and \?, which the replacements then turn into .*
            // and ., so every other character stays literal. Example: door* matches door-36 but
            // not big door.
            Regex valuePattern =
                new Regex("^" + Regex.Escape(ValidValues.Value).Replace(@"\*", ".*").Replace(@"\?", ".") + "$",
                RegexOptions.IgnoreCase);
            // ParameterCollector receives the condition of the pile's head entry, not necessarily
            // the clause this atom belongs to.
            if (valuePattern.IsMatch(ParameterCollector.GetParameterInformation(param, _doc, Category, ConditionsWithCompositeIndex.condition).Item1.ToLower()))
            {
                if (ValidValues.Operator == " = ")
                {
                    IsValid = true;
                }
                else if (ValidValues.Operator == " != ")
                {
                    IsValid = false;
                }
            }
            else
            {
                if (ValidValues.Operator == " = ")
                {
                    IsValid = false;
                }
                else if (ValidValues.Operator == " != ")
                {
                    IsValid = true;
                }
            }
        }

        /// <summary>
        /// The same wildcard test as EvalOperators_EqualNotEqual, but applied to text the caller
        /// supplies, such as an element name, material name, type alias or room support result, and
        /// returning the outcome instead of setting a ref.
        /// </summary>
        static private bool EvalOperators_EqualNotEqualRaw(ref LL_PrimeOperatorValues ValidValues, string text, bool IsValid)
        {
            Regex valuePattern =
                new Regex("^" + Regex.Escape(ValidValues.Value).Replace(@"\*", ".*").Replace(@"\?", ".") + "$",
                RegexOptions.IgnoreCase);
            if (valuePattern.IsMatch(text))
            {
                if (ValidValues.Operator == " = ")
                {
                    IsValid = true;
                }
                else if (ValidValues.Operator == " != ")
                {
                    IsValid = false;
                }
            }
            else
            {
                if (ValidValues.Operator == " = ")
                {
                    IsValid = false;
                }
                else if (ValidValues.Operator == " != ")
                {
                    IsValid = true;
                }
            }
            // For operators other than = and != the incoming IsValid comes back unchanged; every
            // caller passes false, so such atoms fail.
            return IsValid;
        }
        #endregion

    }
}
