// Stand-in for Android.App.ApplicationAttribute: marks the class the Android manifest names as the application.
namespace Android.App;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public sealed class ApplicationAttribute : Attribute
{
}
