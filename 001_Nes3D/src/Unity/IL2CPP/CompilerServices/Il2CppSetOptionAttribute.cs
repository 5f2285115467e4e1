/*
 * An attribute holding an Option and a value. It may be applied several times to a class, method
 * or property, and subclasses do not inherit it.
 */
namespace Unity.IL2CPP.CompilerServices
{
	[System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Method | System.AttributeTargets.Property, AllowMultiple = true, Inherited = false)]
	public class Il2CppSetOptionAttribute : System.Attribute
	{
		public Option Option { get; private set; }

		public object Value { get; private set; }

		public Il2CppSetOptionAttribute(Option option, object value)
		{
			Option = option;
			Value = value;
		}
	}
}
