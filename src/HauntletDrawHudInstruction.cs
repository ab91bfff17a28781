/*
 * Carries HUD values and packs them into five or six bytes. Serialize picks the header's
 * compression flag from the size of the score, and Deserialize reads the score width back from
 * that flag. Both then treat health as a ushort and store potions and keys as two 4-bit halves of
 * one byte. Matches compares all four values.
 */
using System;
using Meldator.NeoRetroBox.Instructions;
using UnityDebug = UnityEngine.Debug;

namespace Meldator.NeoRetroBox.Hauntlet
{
	public class HauntletDrawHudInstruction : Instruction
	{

		public override InstructionType Type
		{
			get
			{
				return InstructionType.HauntletDrawHud;
			}
		}

		public ushort score;

		public ushort health;

		[MaxSerializedValue(15)]
		public byte potions;
        /// <summary>
        /// Four bits hold 0 to 15, the limit that the MaxSerializedValue attribute states.
        /// </summary>
        private const int BITS_POTIONS = 4;

		[MaxSerializedValue(15)]
		public byte keys;
        private const int BITS_KEYS = 4;

        [NonSerialized]
		public bool hasExecuted;

		public void SetValues( ushort score, ushort health, byte potions, byte keys ) {
            this.score = score;
            this.health = health;
            this.potions = potions;
            this.keys = keys;
		}

		public override string ToString() {
            return string.Format("[HauntletDrawHud score={0}, health={1}, potions={2}, keys={3}]", score, health, potions, keys);
		}

        public override int Serialize(byte[] bytes, ref int writeIndex) {
            // Scores below 255 fit in one byte and use the One flag. A score of 200 gives 1 header
            // + 1 score + 2 health + 1 packed = 5 bytes, while a score of 1000 takes the Raw path
            // for 6 bytes; a score of exactly 255 also takes the Raw path.
            bool oneByteScore = this.score < 255;
            int bytesWritten = 0;
            if (oneByteScore) {
				bytes[writeIndex++] = InstructionUtil.PackTypeAndCompression(Type, InstructionCompression.One);
				// serialize score as a byte
                bytes[writeIndex++] = (byte)this.score;
                bytesWritten = 1+1;
            } else {
				bytes[writeIndex++] = InstructionUtil.PackTypeAndCompression(Type, InstructionCompression.Raw);
				// serialize score as a ushort
                InstructionUtil.PackUShortInArray(this.score, bytes, ref writeIndex);
                bytesWritten = 1+2;
            }
            // Health is always two bytes, whichever flag was chosen for the score.
            InstructionUtil.PackUShortInArray(this.health, bytes, ref writeIndex);
            bytesWritten += 2;

            // potions and keys
            ulong packed = 0;
            // Potions are pushed before keys, and Deserialize pops them in the opposite order.
            BitpackUtil.Push(this.potions, ref packed, BITS_POTIONS);
            BitpackUtil.Push(this.keys, ref packed, BITS_KEYS);
            BitpackUtil.GetBytes(packed, out bytes[writeIndex++]);
            bytesWritten += 1;
            return bytesWritten;
        }

        public override void Deserialize(InstructionCompression compression, byte[] bytes, ref int readIndex) {
            // Any flag other than One is read as a two-byte score, matching the Raw branch of
            // Serialize.
            if (compression == InstructionCompression.One) {
                this.score = bytes[readIndex++];
            } else {
                this.score = InstructionUtil.UnpackUShortFromArray(bytes, ref readIndex);
            }
            this.health = InstructionUtil.UnpackUShortFromArray(bytes, ref readIndex);

            // potions and keys
            ulong packed = BitpackUtil.FromBytes(bytes[readIndex++]);
            // Keys come out first because they were pushed last.
            this.keys = BitpackUtil.PopByte(ref packed, BITS_KEYS);
            this.potions = BitpackUtil.PopByte(ref packed, BITS_POTIONS);
        }

        public override bool Matches<TInstruction>(TInstruction instruction) {
            if (instruction.Type != Type) return false;

            HauntletDrawHudInstruction compare = instruction as HauntletDrawHudInstruction;
            return
                        compare.score == this.score
	                && compare.health == this.health
                    && compare.potions == this.potions
                    && compare.keys == this.keys
            ;
        }

	}

}
