/*
 * Resolves serialized type names during deserialization. Any assembly name that begins with
 * "WindowsBase.Data.Hash." is redirected to the executing assembly.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using log4net;

internal sealed class TypeNameBinder : SerializationBinder
{
    private Dictionary<string, string> typeNames = new Dictionary<string, string>();
    public static readonly ILog log = LogManager.GetLogger("WindowsBase.dll");

    public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
    {
        base.BindToName(serializedType, out assemblyName, out typeName);
    }

    public override Type BindToType(string assemblyName, string typeName)
    {
        string fullName = Assembly.GetExecutingAssembly().FullName;
        if (assemblyName.StartsWith("WindowsBase.Data.Hash."))
            assemblyName = fullName;
        // Type.GetType returns null rather than throwing when the combined name resolves to
        // nothing.
        return Type.GetType(string.Format(StringResources.Lookup(2038771164), new object[]
        {
            typeName,
            assemblyName
        }));
    }
}
