/// <summary>
/// Forwards calls through a proxy obtained from ResourceLoader, passing a resource stream, a name
/// string and an argument array, and casts the result to string. InvokeWithArgs packs its six
/// strings into the array in order, while InvokeDefault passes a fixed name and null arguments.
/// </summary>
public sealed class NativeInvoker {
	public NativeInvoker() {
	}

	private static readonly object syncRoot = new object();

	private static string cachedValue = string.Empty;

	public static string InvokeWithArgs(string first, string second, string third, string fourth, string fifth, string sixth) {
		object[] arguments = new object[6];
		arguments[0] = first;
		arguments[1] = second;
		arguments[2] = third;
		arguments[3] = fourth;
		arguments[4] = fifth;
		arguments[5] = sixth;
		return (string)ResourceLoader.CreateProxy().Invoke(ResourceLoader.GetResourceStream(), "", arguments);
	}

	public static string InvokeDefault() {
		return (string)ResourceLoader.CreateProxy().Invoke(ResourceLoader.GetResourceStream(), "LMR5&%M&sW", null);
	}
}
