/*
 * Carries a request to spawn game particles at a 16-bit position, with a lifetime range and a
 * count, and converts it to and from a fixed 8-byte form. SetValues fills the fields. Serialize
 * writes a header byte and then the fields in declaration order, and Deserialize reads them back
 * in that same order, so the two methods must change together. Matches checks the instruction type
 * first and then compares every serialized field.
 */
using System;
using Meldator.NeoRetroBox.Instructions;

namespace Meldator.NeoRetroBox.Hauntlet {
    public class HauntletCreateGameParticlesInstruction : Instruction {

        override public InstructionType Type { get { return InstructionType.HauntletCreateParticles; } }

        public ushort x;
        public ushort y;
        public byte lifetimeMin;
        public byte lifetimeMax;
        public byte numberOfParticles;

        /// <summary>
        /// This is a runtime flag only: Serialize does not write it and Matches does not compare
        /// it.
        /// </summary>
        [NonSerialized]
        public bool hasExecuted;

        public void SetValues(ushort x, ushort y, byte lifetimeMin, byte lifetimeMax, byte numberOfParticles) {
            this.x = x;
            this.y = y;
            this.lifetimeMin = lifetimeMin;
            this.lifetimeMax = lifetimeMax;
            this.numberOfParticles = numberOfParticles;
        }

        public override string ToString() {
            return string.Format("[HauntletCreateParticles ({0},{1}) lifetime=({2} -> {3}) number={4}]", this.x, this.y, this.lifetimeMin, this.lifetimeMax, this.numberOfParticles);
        }

        public override int Serialize(byte[] bytes, ref int writeIndex) {

            // The header always uses Raw here, so Deserialize ignores the compression value it
            // receives.
            bytes[writeIndex++] = InstructionUtil.PackTypeAndCompression(Type, InstructionCompression.Raw);
            InstructionUtil.PackUShortInArray(x, bytes, ref writeIndex);
            InstructionUtil.PackUShortInArray(y, bytes, ref writeIndex);
            bytes[writeIndex++] = lifetimeMin;
            bytes[writeIndex++] = lifetimeMax;
            bytes[writeIndex++] = numberOfParticles;

            // This total must equal the bytes written above, 8 in all, so adding a field means
            // updating it.
            return 1+2+2+1+1+1; // command , x, y, lifemin, lifemax, number

        }
        
        /// <summary>
        /// This does not read the header byte that Serialize writes first, so readIndex must
        /// already point past it to the first byte of x.
        /// </summary>
        public override void Deserialize(InstructionCompression compression, byte[] bytes, ref int readIndex) {
            this.x = InstructionUtil.UnpackUShortFromArray(bytes, ref readIndex);
            this.y = InstructionUtil.UnpackUShortFromArray(bytes, ref readIndex);
            this.lifetimeMin = bytes[readIndex++];
            this.lifetimeMax = bytes[readIndex++];
            this.numberOfParticles = bytes[readIndex++];
        }


        public override bool Matches<TInstruction>(TInstruction instruction) {
            // The type check runs first, so the cast below only sees instructions with this type
            // id.
            if (instruction.Type != Type) return false;

            HauntletCreateGameParticlesInstruction compare = instruction as HauntletCreateGameParticlesInstruction;
            return
                        compare.x == this.x
                    && compare.y == this.y
                    && compare.lifetimeMin == this.lifetimeMin
                    && compare.lifetimeMax == this.lifetimeMax
                    && compare.numberOfParticles == this.numberOfParticles
                ;

        }

    }

}
