/*
 * Pixel batches are written straight into the screen array, and any other instruction type goes to
 * a handler that has to be registered first. GameData.UpdateGame clears the screen and then
 * executes a frame's instructions in order, so later pixels overwrite earlier ones.
 */
using System;
using System.Collections.Generic;
using Meldator.NeoRetroBox.Instructions;

namespace Meldator.NeoRetroBox
{
    /// <summary>
    /// Executes instructions onto a 128x128 screen of palette indices.
    /// </summary>
    public class RenderController
    {
        public const int Width = 128;
        public const int Height = 128;

        /// <summary>Palette index of each pixel, as [x, y].</summary>
        public readonly byte[,] screen = new byte[Width, Height];

        /// <summary>16 colours as 0xRRGGBB.</summary>
        public readonly uint[] palette =
        {
            0x000000, 0x0000AA, 0x00AA00, 0x00AAAA, 0xAA0000, 0xAA00AA, 0xAA5500, 0xAAAAAA,
            0x555555, 0x5555FF, 0x55FF55, 0x55FFFF, 0xFF5555, 0xFF55FF, 0xFFFF55, 0xFFFFFF,
        };

        private readonly Dictionary<InstructionType, Action<Instruction>> customExecutes = new Dictionary<InstructionType, Action<Instruction>>();

        /// <summary>
        /// Registering a type again replaces its handler.
        /// </summary>
        public void RegisterCustomExecute(InstructionType type, Action<Instruction> execute)
        {
            customExecutes[type] = execute;
        }

        public void ExecuteInstruction(Instruction instruction)
        {
            if (instruction is BatchSetPixelAllColorsInstruction batch)
            {
                foreach (var pixel in batch.pixels)
                {
                    screen[pixel.x, pixel.y] = pixel.colour;
                }
                return;
            }
            // A type with no registered handler makes the dictionary indexer throw
            // KeyNotFoundException.
            customExecutes[instruction.Type](instruction);
        }

        public void Clear()
        {
            Array.Clear(screen);
        }
    }
}
