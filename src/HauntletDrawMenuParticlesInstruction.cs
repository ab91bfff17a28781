/*
 * Carries a request with no parameters to draw menu particles. Serialize writes only the Raw
 * header byte and reports 1 byte written, and ToString returns a fixed label.
 */
using System;
using Meldator.NeoRetroBox.Instructions;

namespace Meldator.NeoRetroBox.Hauntlet {
    public class HauntletDrawMenuParticlesInstruction : Instruction {

        override public InstructionType Type { get { return InstructionType.HauntletDrawMenuParticles; } }

        [NonSerialized]
         public bool hasExecuted;

        public override int Serialize(byte[] bytes, ref int writeIndex) {
            bytes[writeIndex++] = InstructionUtil.PackTypeAndCompression(Type, InstructionCompression.Raw);
            return 1;
        }

        public override string ToString() {
            return "[HauntletDrawMenuParticlesInstruction]";
        }


    }

}
