using Meldator.NeoRetroBox.Instructions;

namespace Meldator.NeoRetroBox.Hauntlet
{
    /// <summary>
    /// Hauntlet's own instructions, each equal to its runtime instruction type.
    /// </summary>
    public enum CustomInstructionType : byte
    {
        DrawMap = (byte)InstructionType.HauntletDrawMap,
        DrawHud = (byte)InstructionType.HauntletDrawHud,
        DrawMenuParticles = (byte)InstructionType.HauntletDrawMenuParticles,
        CreateGameParticles = (byte)InstructionType.HauntletCreateParticles,
        DrawHighScores = (byte)InstructionType.HauntletDrawHighScores,
    }
}
