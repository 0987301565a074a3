/*
 * Node types for hand-built singly linked lists of scan data. Each class holds one payload and a
 * link to the next node of its own class, and a null link ends the list. Constructors fill only
 * the payload, so a new node's link stays null until the caller sets it. Walking a list means
 * following link until it is null. LL_Parameters nests one list inside another: each parameter
 * node carries the head of its own list of prime, operator and value entries.
 */
using Autodesk.Revit.DB;

namespace QuaveVex.Revit.XRAY.Business
{
    /// <summary>
    /// Singly linked list nodes used by the scanning engine. Lists are built by putting a new node
    /// in front of the head, so they come out in reverse order. Element is a field because callers
    /// pass it by ref.
    /// </summary>
    public class LL_Conditions
    {
        public Condition condition;
        /// <summary>
        /// Next node, or null at the tail; the constructor never sets it.
        /// </summary>
        public LL_Conditions link;

        public LL_Conditions(Condition condition) { this.condition = condition; }
    }

    public class LL_CompositeCondition
    {
        public long composite_value;
        public Condition condition;
        public LL_CompositeCondition link;

        public LL_CompositeCondition(long composite_value, Condition condition)
        {
            this.composite_value = composite_value;
            this.condition = condition;
        }
    }

    public class LL_Parameters
    {
        public string ParameterName;
        /// <summary>
        /// Head of this parameter's own entry list; null means the parameter has no entries.
        /// </summary>
        public LL_PrimeOperatorValues ValidValueHead;
        public LL_Parameters link;

        public LL_Parameters(string ParameterName, LL_PrimeOperatorValues ValidValueHead)
        {
            this.ParameterName = ParameterName;
            this.ValidValueHead = ValidValueHead;
        }
    }

    public class LL_PrimeOperatorValues
    {
        public int Prime;
        public string Operator;
        public string Value;
        public LL_PrimeOperatorValues link;

        public LL_PrimeOperatorValues(int Prime, string Operator, string Value)
        {
            this.Prime = Prime;
            this.Operator = Operator;
            this.Value = Value;
        }
    }

    /// <summary>
    /// LL_PrimeKeep has the same shape as LL_PrimeDiscard, but its link is typed to its own class,
    /// so the compiler keeps a keep node out of a discard list and the reverse.
    /// </summary>
    public class LL_PrimeKeep
    {
        public int prime;
        public LL_PrimeKeep link;

        public LL_PrimeKeep(int prime) { this.prime = prime; }
    }

    public class LL_PrimeDiscard
    {
        public int prime;
        public LL_PrimeDiscard link;

        public LL_PrimeDiscard(int prime) { this.prime = prime; }
    }

    public class LL_Elements
    {
        public Element Element;
        public LL_Elements link;

        public LL_Elements(Element Element) { this.Element = Element; }
    }

    public class LL_ElementMaterialCondition
    {
        public Element Element;
        public Material material;
        public Condition condition;
        public LL_ElementMaterialCondition link;

        public LL_ElementMaterialCondition(Element Element, Material material, Condition condition)
        {
            this.Element = Element;
            this.material = material;
            this.condition = condition;
        }
    }
}
