namespace MitaNex.Mobile.Enums;

/// <summary>
/// Implicit values: Full is zero and the default, P2M is 2, M2M is 3.
/// </summary>
public enum UploadStatus
{
    Full,
    Partial,
    P2M, //P2M => Person To Manager, Refer as foll. (M)anager = P2M[1] and (P)erson = P2M[0]
    M2M //M2M => Manager To Manager, Refer as foll. (M)anager = M2M[1] and (M)anager = M2M[0]
}
