/*
 * Carries a request with no parameters to draw local high scores. Its whole serialized form is the
 * single Raw header byte, which is why Serialize returns 1.
 */
using System;
using Meldator.NeoRetroBox.Instructions;

namespace Meldator.NeoRetroBox.Hauntlet {
    public class HauntletDrawHighScoresInstruction : Instruction {

        override public InstructionType Type { get { return InstructionType.HauntletDrawHighScores; } }

        [NonSerialized]
         public bool hasExecuted;

        public override int Serialize(byte[] bytes, ref int writeIndex) {
            bytes[writeIndex++] = InstructionUtil.PackTypeAndCompression(Type, InstructionCompression.Raw);
            return 1;
        }

        public override string ToString() {
            return "[HauntletDrawHighScoresInstruction (draws local high scores)]";
        }


    }

}
