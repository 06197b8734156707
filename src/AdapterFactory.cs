/*
 * Maps a value and an optional declared type to a matching ValueBase wrapper. When no type is
 * given it is taken from the value, then reduced by TypeResolver.ToUnderlyingType. The type is
 * tested against a fixed order of categories, where isOfType also accepts derived types, and the
 * first match picks the wrapper class. Enum and struct wrappers take the value in their
 * constructor and return at once; all other wrappers receive it afterwards through SetValue.
 */
using System;
using System.Runtime.Serialization;

internal static class AdapterFactory
{
	private static bool isOfType<T>(Type type)
	{
		Type target = typeof(T);
		// IsSubclassOf is false for the type itself, hence the equality test too; together they
		// let any enum type pass isOfType<Enum> and any array type pass isOfType<Array>.
		return type == target || type.IsSubclassOf(target);
	}
	public static ValueBase ResolveAdapter(object value, Type type)
	{
		// An existing ValueBase is returned as is and the type argument is ignored.
		var result = value as ValueBase;
		if (result != null)
		{
			return result;
		}

		if (type == null)
		{
			if (value != null)
			{
				type = value.GetType();
			}
			else
			{
				// With neither a value nor a type there is nothing to inspect, so an empty
				// ReferenceValue is returned.
				return new ReferenceValue();
			}
		}

		type = TypeResolver.ToUnderlyingType(type);

		if (type == TypeRegistry.EnumerableType)
		{
			result = new ReferenceValue();
			if (value != null)
			{
				if (value.GetType() != TypeRegistry.EnumerableType)
				{
					result.SetElementType(value.GetType());
				}
			}
		}
		else if (isOfType<Array>(type))
		{
			result = new ArrayValue();
		}
		else if (isOfType<String>(type))
		{
			result = new StringValue();
		}
		else if (isOfType<IntPtr>(type))
		{
			result = new NativeIntValue();
		}
		else if (isOfType<UIntPtr>(type))
		{
			result = new UIntPtrValue();
		}
		else if (isOfType<UInt64>(type))
		{
			result = new UnsignedLongValue();
		}
		else if (isOfType<UInt32>(type))
		{
			result = new UInt32Value();
		}
		else if (isOfType<UInt16>(type))
		{
			result = new UInt16Value();
		}
		else if (isOfType<Int64>(type))
		{
			result = new LongValue();
		}
		else if (isOfType<Int32>(type))
		{
			result = new IntValue();
		}
		else if (isOfType<Int16>(type))
		{
			result = new Int16Value();
		}
		else if (isOfType<Byte>(type))
		{
			result = new ByteValue();
		}
		else if (isOfType<SByte>(type))
		{
			result = new SByteValue();
		}
		else if (isOfType<Double>(type))
		{
			result = new DoubleValue();
		}
		else if (isOfType<Single>(type))
		{
			result = new SingleValue();
		}
		else if (isOfType<Boolean>(type))
		{
			result = new BoolValue();
		}
		else if (isOfType<char>(type))
		{
			result = new CharValue();
		}
		else if (TypeRegistry.IsGenericOf(type))
		{
			var inst = new ReferenceValue();
			inst.SetElementType(type);
			result = inst;
		}
		else if (isOfType<Enum>(type))
		{
			Enum converted;
			// Enum types derive from ValueType, so this branch must stay ahead of the ValueType
			// branch. A null value gives the enum's default (zero), and other values go through
			// Enum.ToObject.
			if (value == null)
			{
				converted = (Enum)Activator.CreateInstance(type);
			}
			else if (type == TypeRegistry.ArrayType && value is Enum)
			{
				converted = (Enum)value;
			}
			else
			{
				converted = (Enum)Enum.ToObject(type, value);
			}

			result = new EnumValueBox(converted);
			return result;
		}
		else if (isOfType<ValueType>(type))
		{
			if (value == null)
			{
				object createStruct;
				if (type == TypeRegistry.DictionaryType)
				{
					// GetSafeUninitializedObject creates the instance without running any
					// constructor.
					createStruct = FormatterServices.GetSafeUninitializedObject(TypeRegistry.DictionaryType);
				}
				else
				{
					createStruct = Activator.CreateInstance(type);
				}
				result = new ObjectValue(createStruct);
			}
			else
			{
				// A value of another type goes through Convert.ChangeType; if that throws, the
				// original value is wrapped unchanged.
				if (value.GetType() != type)
				{
					try
					{
						value = Convert.ChangeType(value, type);
					}
					catch
					{
					}
				}
				result = new ObjectValue(value);
			}
			return result;
		}
		else
		{
			result = new ReferenceValue();
		}
		// Only non-null values are stored; a null leaves the new wrapper unset.
		if (value != null)
		{
			result.SetValue(value);
		}

		return result;
	}
}
