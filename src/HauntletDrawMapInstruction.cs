/*
 * Carries a map draw request with a level number and a camera position, bit-packed into three
 * bytes after the header for four bytes in total. Serialize pushes level, cameraX and cameraY into
 * one ulong, and Deserialize pops them in reverse order. The field widths and their order must
 * therefore stay in step between the two methods.
 */
using System;
using Meldator.NeoRetroBox.Instructions;
using UnityDebug = UnityEngine.Debug;

namespace Meldator.NeoRetroBox.Hauntlet
{
	public class HauntletDrawMapInstruction : Instruction
	{

		public override InstructionType Type
		{
			get
			{
				return InstructionType.HauntletDrawMap;
			}
		}

		public byte level;

		/// <summary>
		/// Six bits give levels 0 to 63, and cameraX and cameraY get nine bits each, which covers 0
		/// to 511.
		/// </summary>
		private const byte BITS_LEVEL = 6;

		public ushort cameraX;

		private const byte BITS_CAMERA_X = 9;

		public ushort cameraY;

		private const byte BITS_CAMERA_Y = 9;

		public void SetValues( byte level, ushort cameraX, ushort cameraY ) {
            this.level = level;
            this.cameraX = cameraX;
            this.cameraY = cameraY;
		}

		public override string ToString() {
            return string.Format("[HauntletDrawMap level={0} camera=({1},{2})]", level, cameraX, cameraY);
		}

        public override int Serialize(byte[] bytes, ref int writeIndex) {

            bytes[writeIndex++] = InstructionUtil.PackTypeAndCompression(Type, InstructionCompression.Raw);

            // 6 + 9 + 9 bits = 24 bits... 3 bytes, 4 total
            ulong packed = 0ul;
            BitpackUtil.Push(this.level, ref packed, BITS_LEVEL);
            BitpackUtil.Push(this.cameraX, ref packed, BITS_CAMERA_X);
            BitpackUtil.Push(this.cameraY, ref packed, BITS_CAMERA_Y);

            // Three bytes plus the header byte give the 4 returned below, so if the fields grew
            // past 24 bits in total, both this line and Deserialize would need another byte.
            BitpackUtil.GetBytes(packed, out bytes[writeIndex++], out bytes[writeIndex++], out bytes[writeIndex++]);

            return 4;
        }

        public override void Deserialize(InstructionCompression compression, byte[] bytes, ref int readIndex) {

            // Like the other instructions, this starts after the header byte, which it never
            // reads.
            ulong packed = BitpackUtil.FromBytes(bytes[readIndex++], bytes[readIndex++], bytes[readIndex++]);
            // Pops run last-pushed first: cameraY, then cameraX, then level.
            this.cameraY = BitpackUtil.PopUInt16(ref packed, BITS_CAMERA_Y);
            this.cameraX = BitpackUtil.PopUInt16(ref packed, BITS_CAMERA_X);
            this.level = BitpackUtil.PopByte(ref packed, BITS_LEVEL);

        }

        public override bool Matches<TInstruction>(TInstruction instruction) {
            if (instruction.Type != Type) return false;
            HauntletDrawMapInstruction compare = instruction as HauntletDrawMapInstruction;
            return
                        compare.level == this.level
	                && compare.cameraX == this.cameraX
                    && compare.cameraY == this.cameraY
            ;
        }

	}

}
