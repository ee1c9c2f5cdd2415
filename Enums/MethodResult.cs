/*
 * A three-valued result; True is 0, False is 1 and Error is 2.
 */
namespace MitaNex.Mobile.Enums;

public enum MethodResult { 
    True,
    False,
    Error
}
