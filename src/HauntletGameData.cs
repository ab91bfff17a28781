/*
 * Connects the Hauntlet game code to the console's instruction pipeline and inspector.
 * CreateInstance builds the game with a high-score source over the scene's high-score component.
 * Initialize then pairs each Hauntlet custom instruction type with a frame-buffer registration and
 * a render-controller handler. When the renderer reaches one of these instructions, its handler
 * calls back into the game code, capturing any instructions that call appends and replaying them
 * at once through the shared customInstructionList. UpdateGame pushes the inspector debug flags
 * into the game before each update, and the button methods edit game state directly in play mode.
 */
using InspectorToolkit;
using Meldator.NeoRetroBox.Instructions;
using Meldator.NeoRetroBox.UI.InGame;
using UnityEngine;
using System.Collections.Generic;
using InstructionType = Meldator.NeoRetroBox.Instructions.InstructionType;

namespace Meldator.NeoRetroBox.Hauntlet
{
    public class HauntletGameData : GameData<HauntletGameCode>
    {

        [Header("Hauntlet")]
        public HauntletHighScoreData highScoreData;

        /// <summary>
        /// Scratch buffer shared by the HUD, menu-particle and high-score handlers; each clears it
        /// before capturing new instructions into it.
        /// </summary>
        private List<Instruction> customInstructionList;
        /// <summary>
        /// Replaced with a new wrapper around highScoreData on every CreateInstance call, and that
        /// wrapper is the one handed to the game code.
        /// </summary>
        public IHauntletHighScoreDataSource highScoreManager;
        [Foldout("Debug", false)]
        public bool debugDrawEnemyDirections = false;

        [Foldout("Debug", false)]
        public bool debugDrawOwnedCells = false;

        protected override HauntletGameCode CreateInstance(GameParameters gameParameters)
        {
            // Starting capacity of 16 only presizes the list; it still grows if a draw call emits
            // more instructions.
            customInstructionList = new List<Instruction>(16);
            highScoreManager = new PlaceholderHauntletHighScoreManager(highScoreData);
            return new HauntletGameCode(gameParameters, content, frameBuffer, highScoreManager);
        }

        public override void Initialize(GameParameters gameParameters)
        {
            base.Initialize(gameParameters);
            // Each pair of calls uses the same CustomInstructionType value cast to
            // InstructionType, so the frame buffer and render controller agree on which handler
            // serves which instruction class.
            frameBuffer.RegisterCustomInstruction<HauntletDrawMapInstruction>((InstructionType)CustomInstructionType.DrawMap);
            renderController.RegisterCustomExecute((InstructionType)CustomInstructionType.DrawMap, ExecuteDrawMap);

            frameBuffer.RegisterCustomInstruction<HauntletDrawHudInstruction>((InstructionType)CustomInstructionType.DrawHud);
            renderController.RegisterCustomExecute((InstructionType)CustomInstructionType.DrawHud, ExecuteDrawHud);

            frameBuffer.RegisterCustomInstruction<HauntletDrawMenuParticlesInstruction>((InstructionType)CustomInstructionType.DrawMenuParticles);
            renderController.RegisterCustomExecute((InstructionType)CustomInstructionType.DrawMenuParticles, ExecuteDrawMenuParticles);

            frameBuffer.RegisterCustomInstruction<HauntletCreateGameParticlesInstruction>((InstructionType)CustomInstructionType.CreateGameParticles);
            renderController.RegisterCustomExecute((InstructionType)CustomInstructionType.CreateGameParticles, ExecuteCreateGameParticles);

            frameBuffer.RegisterCustomInstruction<HauntletDrawHighScoresInstruction>((InstructionType)CustomInstructionType.DrawHighScores);
            renderController.RegisterCustomExecute((InstructionType)CustomInstructionType.DrawHighScores, ExecuteDrawHighScores);
        }

        public override void UpdateGame()
        {
            // Copied every update, so toggling these flags in the inspector takes effect on the
            // next frame.
            gameCode.debugDrawEnemyDirections = debugDrawEnemyDirections;
            gameCode.debugDrawOwnedCells = debugDrawOwnedCells;
            base.UpdateGame();
        }

        private void ExecuteDrawMap(Instruction instruction)
        {
            var drawMapInstruction = instruction as HauntletDrawMapInstruction;

            // Uses the level and camera position carried by the instruction, not the game's
            // current values.
            gameCode.LoadAndDrawMap(drawMapInstruction.level, drawMapInstruction.cameraX, drawMapInstruction.cameraY);

            // A null network controller counts as not reading, so remote game state is refreshed
            // only when a controller exists and reports local reading.
            if (networkCommunicationController?.IsLocalReading ?? false)
            {
                gameCode.Update_Remote_Game();
            }

            // Unlike the other handlers, this one has no hasExecuted guard and goes straight on to
            // pop and execute the next queued instruction itself.
            Instruction next = frameBuffer.PopInstruction();
            renderController.ExecuteInstruction(next);
        }

        private void ExecuteDrawHud(Instruction instruction)
        {
            var drawHudInstruction = instruction as HauntletDrawHudInstruction;
            // Makes the handler run once per instruction object; executing the same instance again
            // draws nothing.
            if (drawHudInstruction.hasExecuted) return;
            drawHudInstruction.hasExecuted = true;

            gameCode.Draw_Game_Particles();

            // A queued batch pixel instruction is executed before the HUD is drawn, so the HUD's
            // own instructions land after it.
            if (frameBuffer.PeekInstruction() is BatchSetPixelAllColorsInstruction)
            {
                renderController.ExecuteInstruction(frameBuffer.PopInstruction());
            }

            customInstructionList.Clear();

            // Draw_Hud appends its instructions to the end of the frame buffer; the count before
            // and after marks that span, e.g. 40 before and 52 after gives length 12, covering
            // indices 40 to 51.
            int startIndex = frameBuffer.InstructionCount;
            gameCode.Draw_Hud(drawHudInstruction.score, drawHudInstruction.health, drawHudInstruction.keys,drawHudInstruction.potions);
            int length = frameBuffer.InstructionCount - startIndex;
            frameBuffer.ExtractInstructions(startIndex, length, customInstructionList);

            // Executes the captured HUD instructions in the order Draw_Hud produced them.
            foreach (Instruction customInstruction in customInstructionList)
            {
                renderController.ExecuteInstruction(customInstruction);
            }
        }

        private void ExecuteDrawMenuParticles(Instruction instruction)
        {
            var drawMenuParticlesInstruction = instruction as HauntletDrawMenuParticlesInstruction;
            if (drawMenuParticlesInstruction.hasExecuted) return;
            drawMenuParticlesInstruction.hasExecuted = true;

            customInstructionList.Clear();

            // Remote menu particle state is refreshed before drawing so the captured instructions
            // reflect it.
            if (networkCommunicationController?.IsLocalReading ?? false)
            {
                gameCode.Update_Remote_Menu_Particles();
            }

            // Same capture pattern as the HUD: only instructions added by Draw_Menu_Particles fall
            // between startIndex and the new count.
            int startIndex = frameBuffer.InstructionCount;
            gameCode.Draw_Menu_Particles();
            int length = frameBuffer.InstructionCount - startIndex;
            frameBuffer.ExtractInstructions(startIndex, length, customInstructionList);

            foreach (Instruction customInstruction in customInstructionList)
            {
                renderController.ExecuteInstruction(customInstruction);
            }
        }

        private void ExecuteDrawHighScores(Instruction instruction)
        {
            var drawHighScoresInstruction = instruction as HauntletDrawHighScoresInstruction;
            if (drawHighScoresInstruction.hasExecuted) return;
            drawHighScoresInstruction.hasExecuted = true;

            customInstructionList.Clear();

            // Captures whatever Draw_High_Scores appends and replays it immediately.
            int startIndex = frameBuffer.InstructionCount;
            gameCode.Draw_High_Scores();
            int length = frameBuffer.InstructionCount - startIndex;
            frameBuffer.ExtractInstructions(startIndex, length, customInstructionList);

            foreach (Instruction customInstruction in customInstructionList)
            {
                renderController.ExecuteInstruction(customInstruction);
            }
        }

        private void ExecuteCreateGameParticles(Instruction instruction)
        {
            var createGameParticlesInstruction = instruction as HauntletCreateGameParticlesInstruction;
            if (createGameParticlesInstruction.hasExecuted) return;
            createGameParticlesInstruction.hasExecuted = true;

            // Passes the instruction's position, lifetime range and particle count straight
            // through; no instructions are captured or replayed here.
            gameCode.Prt_Spawn_Execute(
                createGameParticlesInstruction.x,
                createGameParticlesInstruction.y,
                createGameParticlesInstruction.lifetimeMin,
                createGameParticlesInstruction.lifetimeMax,
                createGameParticlesInstruction.numberOfParticles
                );
        }

        [ButtonMethod(PlayModeVisibility.PlayModeOnly, ButtonMethodDrawOrder.BeforeInspector)]
        public void GoToNextLevel()
        {
            // Inspector buttons below appear only in play mode and act on the live gameCode.
            gameCode.GoToNextLevel();
        }

        [ButtonMethod(PlayModeVisibility.PlayModeOnly, ButtonMethodDrawOrder.BeforeInspector)]
        public void ToggleInvincibility()
        {
            gameCode.ToggleInvincibility();
        }

        [ButtonMethod(PlayModeVisibility.PlayModeOnly, ButtonMethodDrawOrder.BeforeInspector)]
        public void ToggleDebugInfo()
        {
            gameCode.ToggleDebugInfo();
        }

        [ButtonMethod(PlayModeVisibility.PlayModeOnly, ButtonMethodDrawOrder.BeforeInspector)]
        public void TriggerGameOver()
        {
            // Only zeroes player_health; any game-over handling is left to gameCode.
            gameCode.player_health = 0;
        }

        [ButtonMethod(PlayModeVisibility.PlayModeOnly, ButtonMethodDrawOrder.BeforeInspector)]
        void GiveKey()
        {
            gameCode.keys++;
        }

        [ButtonMethod(PlayModeVisibility.PlayModeOnly, ButtonMethodDrawOrder.BeforeInspector)]
        void GivePotion()
        {
            gameCode.potions++;
        }

        [ButtonMethod(PlayModeVisibility.PlayModeOnly, ButtonMethodDrawOrder.BeforeInspector)]
        void Gain5000Points()
        {
            // Adds 5000 to score directly.
            gameCode.score += 5000;
        }
    }
}
