namespace MitaNex.Mobile.Enums;

/// <summary>
/// Values start at 1, so a zero value matches no named operator.
/// </summary>
public enum RuleOperator
{
    EqualsTo = 1,
    IsPopulated = 2,
    IsRange = 3, //Greater Than X, Less Than Y
    IsGreaterThan = 4,
    IsLessThan = 5,
    IsCurrentDate = 6,
    IsPastDate = 7,
    IsFutureDate = 8,
    EqualsToZero = 9,
    Contains = 10,
    DoesNotContain = 11,
}
