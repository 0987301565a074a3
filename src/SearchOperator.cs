/// <summary>
/// Four search comparison operators, numbered 1 to 4, so zero matches none.
/// </summary>
public enum SearchOperator
{
    Contains = 1,
    DoesNotContain = 2,
    EqualTo = 3,
    NotEqualTo = 4,
}
