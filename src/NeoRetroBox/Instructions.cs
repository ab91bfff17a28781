using System;
using System.Collections.Generic;

namespace Meldator.NeoRetroBox.Instructions
{
    /// <summary>
    /// Instruction types; each fits the six low bits of the type byte.
    /// </summary>
    public enum InstructionType : byte
    {
        BatchSetPixelAllColors = 1,
        HauntletDrawMap = 32,
        HauntletDrawHud = 33,
        HauntletDrawMenuParticles = 34,
        HauntletCreateParticles = 35,
        HauntletDrawHighScores = 36,
    }

    /// <summary>
    /// How an instruction packed its data; kept in the two high bits of the type byte.
    /// </summary>
    public enum InstructionCompression : byte
    {
        Raw = 0,
        One = 1,
    }

    /// <summary>
    /// One draw instruction of a frame, written to and read from the wire.
    /// </summary>
    public abstract class Instruction
    {
        public abstract InstructionType Type { get; }

        /// <summary>Writes the type byte and the data; returns the number of bytes written.</summary>
        public abstract int Serialize(byte[] bytes, ref int writeIndex);

        /// <summary>Reads the data after the type byte; an instruction with no data reads nothing.</summary>
        public virtual void Deserialize(InstructionCompression compression, byte[] bytes, ref int readIndex)
        {
        }

        public virtual bool Matches<TInstruction>(TInstruction instruction) where TInstruction : Instruction
        {
            return instruction.Type == Type;
        }
    }

    public static class InstructionUtil
    {
        public static byte PackTypeAndCompression(InstructionType type, InstructionCompression compression)
        {
            return (byte)(((byte)type & 0x3F) | ((byte)compression << 6));
        }

        public static void UnpackTypeAndCompression(byte packed, out InstructionType type, out InstructionCompression compression)
        {
            type = (InstructionType)(packed & 0x3F);
            compression = (InstructionCompression)(packed >> 6);
        }

        public static void PackUShortInArray(ushort value, byte[] bytes, ref int writeIndex)
        {
            bytes[writeIndex++] = (byte)(value >> 8);
            bytes[writeIndex++] = (byte)value;
        }

        public static ushort UnpackUShortFromArray(byte[] bytes, ref int readIndex)
        {
            return (ushort)((bytes[readIndex++] << 8) | bytes[readIndex++]);
        }
    }

    /// <summary>
    /// Packs small values into one number: the last value pushed is the first popped.
    /// </summary>
    public static class BitpackUtil
    {
        /// <summary>Shifts packed left by bits and puts in the value, cut to its low bits.</summary>
        public static void Push(ulong value, ref ulong packed, int bits)
        {
            packed = (packed << bits) | (value & ((1ul << bits) - 1));
        }

        public static byte PopByte(ref ulong packed, int bits)
        {
            return (byte)Pop(ref packed, bits);
        }

        public static ushort PopUInt16(ref ulong packed, int bits)
        {
            return (ushort)Pop(ref packed, bits);
        }

        private static ulong Pop(ref ulong packed, int bits)
        {
            ulong value = packed & ((1ul << bits) - 1);
            packed >>= bits;
            return value;
        }

        public static void GetBytes(ulong packed, out byte b)
        {
            b = (byte)packed;
        }

        /// <summary>The low three bytes, high byte first.</summary>
        public static void GetBytes(ulong packed, out byte b0, out byte b1, out byte b2)
        {
            b0 = (byte)(packed >> 16);
            b1 = (byte)(packed >> 8);
            b2 = (byte)packed;
        }

        public static ulong FromBytes(byte b)
        {
            return b;
        }

        public static ulong FromBytes(byte b0, byte b1, byte b2)
        {
            return ((ulong)b0 << 16) | ((ulong)b1 << 8) | b2;
        }
    }

    /// <summary>
    /// The largest value that a field keeps on the wire.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class MaxSerializedValueAttribute : Attribute
    {
        public readonly int maxValue;

        public MaxSerializedValueAttribute(int maxValue)
        {
            this.maxValue = maxValue;
        }
    }

    /// <summary>
    /// Sets pixels, each with its own colour: type byte, pixel count, then x, y and colour a byte each.
    /// </summary>
    public class BatchSetPixelAllColorsInstruction : Instruction
    {
        public override InstructionType Type { get { return InstructionType.BatchSetPixelAllColors; } }

        public readonly List<(byte x, byte y, byte colour)> pixels = new List<(byte x, byte y, byte colour)>();

        public override int Serialize(byte[] bytes, ref int writeIndex)
        {
            int start = writeIndex;
            bytes[writeIndex++] = InstructionUtil.PackTypeAndCompression(Type, InstructionCompression.Raw);
            InstructionUtil.PackUShortInArray((ushort)pixels.Count, bytes, ref writeIndex);
            foreach (var pixel in pixels)
            {
                bytes[writeIndex++] = pixel.x;
                bytes[writeIndex++] = pixel.y;
                bytes[writeIndex++] = pixel.colour;
            }
            return writeIndex - start;
        }

        public override void Deserialize(InstructionCompression compression, byte[] bytes, ref int readIndex)
        {
            int count = InstructionUtil.UnpackUShortFromArray(bytes, ref readIndex);
            pixels.Clear();
            for (int i = 0; i < count; i++)
            {
                pixels.Add((bytes[readIndex++], bytes[readIndex++], bytes[readIndex++]));
            }
        }
    }
}
