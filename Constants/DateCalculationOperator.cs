/*
 * Date calculation operators; Result has no explicit value, so it takes 2, following Subtract.
 */
namespace MitaNex.Mobile.Constants;

public enum DateCalculationOperator
{
    NotSet = 0,
    Subtract = 1,
    Result
}
