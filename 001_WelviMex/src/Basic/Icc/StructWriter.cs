/*
 * Writes an object graph as big-endian bytes by reflection. WriteObject passes the root to
 * WriteValue, which walks each class field by field and recurses into nested classes. WriteArray
 * pads or cuts each array to its chosen length, and WritePrimitive writes each number. It reuses
 * StructReader's Fields, ArrayLength and SizeOf, so field order, array lengths and sizes match the
 * reader.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Reflection;

namespace WelviMex.Basic.Icc
{
	/// <summary>
	/// Writes the IccFormat classes as big-endian ICC data, the counterpart of StructReader. All
	/// fields are written, [IgnoreWhenReading] ones too. An array field is written with the
	/// length of [ArraySize], else of the last [RememberSize] field, else its own length; missing
	/// elements (or a null array or class) are written as zeros.
	/// </summary>
	public class StructWriter : BinaryWriter
	{
		public StructWriter(Stream output) : base(output)
		{
		}

		public void WriteObject(ref object obj)
		{
			// An array root is written with its own length and no count before it, which suits
			// ReadObject filling a pre-sized array.
			WriteValue(obj.GetType(), obj);
		}

		private void WriteValue(Type type, object value)
		{
			if (type.IsArray)
			{
				Array array=(Array)value;
				WriteArray(type.GetElementType(), array, array.Length);
			}
			else if (type.IsEnum)
			{
				Type underlying=Enum.GetUnderlyingType(type);
				// A null enum is written as 0 of the underlying width; ChangeType gives
				// WritePrimitive a value of the exact underlying type.
				WritePrimitive(Type.GetTypeCode(underlying), value==null ? 0L : Convert.ChangeType(value, underlying));
			}
			else if (type.IsPrimitive)
			{
				// Null comes from padding past an array's end; Convert turns 0L into zero of every
				// width.
				WritePrimitive(Type.GetTypeCode(type), value ?? 0L);
			}
			else
			{
				// A null nested class is written as a default instance, so the byte layout stays
				// the same size; the type needs a public parameterless constructor.
				object obj=value ?? Activator.CreateInstance(type);
				// This is reset for each class, so a count in one nested class never sizes arrays
				// in another.
				long rememberedSize=-1;
				foreach (FieldInfo field in StructReader.Fields(type))
				{
					object fieldValue=field.GetValue(obj);
					if (field.FieldType.IsArray)
					{
						Array array=fieldValue as Array;
						long size=StructReader.ArrayLength(field, rememberedSize);
						if (size<0)
							size=array==null ? 0 : array.Length;
						WriteArray(field.FieldType.GetElementType(), array, size);
					}
					else
					{
						WriteValue(field.FieldType, fieldValue);
					}
					if (field.IsDefined(typeof(RememberSizeAttribute)))
						rememberedSize=Convert.ToInt64(fieldValue);
				}
			}
		}

		private void WriteArray(Type elementType, Array array, long size)
		{
			for (long i=0; i<size; i++)
			{
				// A null array, or an index past its end, passes null, which becomes zeros or a
				// zero-filled default instance.
				WriteValue(elementType, array!=null && i<array.Length ? array.GetValue(i) : null);
			}
		}

		private void WritePrimitive(TypeCode typeCode, object value)
		{
			// Eight bytes hold the widest type. For an unlisted type code the switch does nothing
			// and SizeOf then throws NotSupportedException, so nothing is written; Convert throws
			// OverflowException for a value outside the width, e.g. 300 as Byte.
			Span<byte> b=stackalloc byte[8];
			switch (typeCode)
			{
				case TypeCode.Byte:   b[0]=Convert.ToByte(value); break;
				case TypeCode.SByte:  b[0]=(byte)Convert.ToSByte(value); break;
				case TypeCode.Int16:  BinaryPrimitives.WriteInt16BigEndian(b, Convert.ToInt16(value)); break;
				case TypeCode.UInt16: BinaryPrimitives.WriteUInt16BigEndian(b, Convert.ToUInt16(value)); break;
				case TypeCode.Int32:  BinaryPrimitives.WriteInt32BigEndian(b, Convert.ToInt32(value)); break;
				case TypeCode.UInt32: BinaryPrimitives.WriteUInt32BigEndian(b, Convert.ToUInt32(value)); break;
				case TypeCode.Int64:  BinaryPrimitives.WriteInt64BigEndian(b, Convert.ToInt64(value)); break;
				case TypeCode.UInt64: BinaryPrimitives.WriteUInt64BigEndian(b, Convert.ToUInt64(value)); break;
			}
			// The big-endian bytes start at index 0, so the slice keeps exactly the encoding, e.g.
			// UInt16 0x1234 gives 12 34.
			Write(b.Slice(0, StructReader.SizeOf(typeCode)));
		}
	}
}
