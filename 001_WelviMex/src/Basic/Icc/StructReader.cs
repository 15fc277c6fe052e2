using System;
using System.Buffers.Binary;
using System.IO;
using System.Linq;
using System.Reflection;

namespace WelviMex.Basic.Icc
{
	/// <summary>
	/// Reads the IccFormat classes from big-endian ICC data: the public fields of a class in
	/// declaration order (nested classes recursively), or a pre-sized primitive array as a whole.
	/// Array fields take their length from [ArraySize], else from the last [RememberSize] field;
	/// an array field with neither is left as it is. [IgnoreWhenReading] fields are skipped.
	/// </summary>
	public class StructReader : BinaryReader
	{
		public StructReader(Stream input) : base(input)
		{
		}

		public void ReadObject(ref object obj)
		{
			if (obj is Array array)
				ReadArray(array);
			else
				obj=ReadValue(obj.GetType(), obj);
		}

		private object ReadValue(Type type, object current)
		{
			if (type.IsEnum)
				return Enum.ToObject(type, ReadPrimitive(Type.GetTypeCode(Enum.GetUnderlyingType(type))));
			if (type.IsPrimitive)
				return ReadPrimitive(Type.GetTypeCode(type));
			object obj=current ?? Activator.CreateInstance(type);
			long rememberedSize=-1;
			foreach (FieldInfo field in Fields(type))
			{
				if (field.IsDefined(typeof(IgnoreWhenReadingAttribute)))
					continue;
				object value;
				if (field.FieldType.IsArray)
				{
					long size=ArrayLength(field, rememberedSize);
					if (size<0)
						continue;
					if (size>BaseStream.Length-BaseStream.Position)
						throw new EndOfStreamException("Array "+field.Name+" exceeds the data");
					Array array=Array.CreateInstance(field.FieldType.GetElementType(), size);
					ReadArray(array);
					value=array;
				}
				else
				{
					value=ReadValue(field.FieldType, field.GetValue(obj));
				}
				field.SetValue(obj, value);
				if (field.IsDefined(typeof(RememberSizeAttribute)))
					rememberedSize=Convert.ToInt64(value);
			}
			return obj;
		}

		private void ReadArray(Array array)
		{
			Type elementType=array.GetType().GetElementType();
			for (int i=0; i<array.Length; i++)
			{
				array.SetValue(ReadValue(elementType, elementType.IsPrimitive || elementType.IsEnum ? null : array.GetValue(i)), i);
			}
		}

		private object ReadPrimitive(TypeCode typeCode)
		{
			byte[] b=ReadBytes(SizeOf(typeCode));
			if (b.Length<SizeOf(typeCode))
				throw new EndOfStreamException();
			switch (typeCode)
			{
				case TypeCode.Byte:   return b[0];
				case TypeCode.SByte:  return (sbyte)b[0];
				case TypeCode.Int16:  return BinaryPrimitives.ReadInt16BigEndian(b);
				case TypeCode.UInt16: return BinaryPrimitives.ReadUInt16BigEndian(b);
				case TypeCode.Int32:  return BinaryPrimitives.ReadInt32BigEndian(b);
				case TypeCode.UInt32: return BinaryPrimitives.ReadUInt32BigEndian(b);
				case TypeCode.Int64:  return BinaryPrimitives.ReadInt64BigEndian(b);
				default:              return BinaryPrimitives.ReadUInt64BigEndian(b);
			}
		}

		#region shared with StructWriter

		/// <summary>
		/// Public instance fields in declaration order.
		/// </summary>
		internal static FieldInfo[] Fields(Type type)
		{
			return type.GetFields(BindingFlags.Public|BindingFlags.Instance).OrderBy(f => f.MetadataToken).ToArray();
		}

		/// <summary>
		/// [ArraySize] if present, else the remembered size, else -1 (unknown).
		/// </summary>
		internal static long ArrayLength(FieldInfo field, long rememberedSize)
		{
			ArraySizeAttribute arraySize=field.GetCustomAttribute<ArraySizeAttribute>();
			return arraySize!=null ? arraySize.Size : rememberedSize;
		}

		internal static int SizeOf(TypeCode typeCode)
		{
			switch (typeCode)
			{
				case TypeCode.Byte:
				case TypeCode.SByte:  return 1;
				case TypeCode.Int16:
				case TypeCode.UInt16: return 2;
				case TypeCode.Int32:
				case TypeCode.UInt32: return 4;
				case TypeCode.Int64:
				case TypeCode.UInt64: return 8;
				default: throw new NotSupportedException("ICC field type "+typeCode);
			}
		}
		#endregion
	}
}
