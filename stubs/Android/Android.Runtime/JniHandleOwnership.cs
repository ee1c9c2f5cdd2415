// Stand-in for Android.Runtime.JniHandleOwnership: how a managed peer takes over a Java handle.
namespace Android.Runtime;

public enum JniHandleOwnership
{
    DoNotTransfer = 0,
    TransferLocalRef = 1,
    TransferGlobalRef = 2
}
