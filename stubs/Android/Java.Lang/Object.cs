// Stand-in for Java.Lang.Object: the base of Java objects; FromArray wraps a managed array as one.
namespace Java.Lang;

public class Object
{
    private Object(System.Array array)
    {
        WrappedArray = array;
    }

    internal System.Array WrappedArray { get; }

    public static Object FromArray<T>(T[] value)
    {
        return value == null ? null : new Object(value);
    }
}
