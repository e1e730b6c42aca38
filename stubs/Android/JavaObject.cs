// Stand-in for Xamarin.Android's Java.Lang.Object: the base class of objects handed to Java APIs
// (AdManager derives from it to be an IronSource listener). Nothing Java lies behind it here.
namespace Java.Lang
{
	public class Object
	{
	}
}
