using System;
using System.Collections.Generic;
using Meldator.NeoRetroBox.Instructions;

namespace Meldator.NeoRetroBox
{
    /// <summary>
    /// One frame's instructions in the order they were recorded, and how far execution has popped them.
    /// </summary>
    public class FrameBuffer
    {
        private readonly List<Instruction> instructions = new List<Instruction>();
        private readonly Dictionary<InstructionType, Func<Instruction>> factories = new Dictionary<InstructionType, Func<Instruction>>();
        private int readIndex;

        public FrameBuffer()
        {
            RegisterCustomInstruction<BatchSetPixelAllColorsInstruction>(InstructionType.BatchSetPixelAllColors);
        }

        /// <summary>Counts the whole frame, popped instructions too.</summary>
        public int InstructionCount { get { return instructions.Count; } }

        /// <summary>Lets Deserialize create instructions of this type.</summary>
        public void RegisterCustomInstruction<T>(InstructionType type) where T : Instruction, new()
        {
            factories[type] = () => new T();
        }

        public void AddInstruction(Instruction instruction)
        {
            instructions.Add(instruction);
        }

        /// <summary>
        /// Off-screen pixels are dropped; the pixel joins the last instruction while that is a batch
        /// that has not been popped, else a new batch is appended.
        /// </summary>
        public void SetPixel(int x, int y, byte colour)
        {
            if (x < 0 || y < 0 || x >= RenderController.Width || y >= RenderController.Height) return;
            var batch = instructions.Count > readIndex ? instructions[instructions.Count - 1] as BatchSetPixelAllColorsInstruction : null;
            if (batch == null)
            {
                batch = new BatchSetPixelAllColorsInstruction();
                instructions.Add(batch);
            }
            batch.pixels.Add(((byte)x, (byte)y, colour));
        }

        public Instruction PeekInstruction()
        {
            return readIndex < instructions.Count ? instructions[readIndex] : null;
        }

        public Instruction PopInstruction()
        {
            return readIndex < instructions.Count ? instructions[readIndex++] : null;
        }

        /// <summary>Moves length instructions from start out of the frame into list.</summary>
        public void ExtractInstructions(int start, int length, List<Instruction> list)
        {
            list.AddRange(instructions.GetRange(start, length));
            instructions.RemoveRange(start, length);
        }

        /// <summary>Writes every instruction of the frame; returns the number of bytes written.</summary>
        public int Serialize(byte[] bytes)
        {
            int writeIndex = 0;
            foreach (Instruction instruction in instructions)
            {
                instruction.Serialize(bytes, ref writeIndex);
            }
            return writeIndex;
        }

        /// <summary>Replaces the frame with the instructions read from the first length bytes.</summary>
        public void Deserialize(byte[] bytes, int length)
        {
            Clear();
            int byteIndex = 0;
            while (byteIndex < length)
            {
                InstructionUtil.UnpackTypeAndCompression(bytes[byteIndex++], out InstructionType type, out InstructionCompression compression);
                Instruction instruction = factories[type]();
                instruction.Deserialize(compression, bytes, ref byteIndex);
                instructions.Add(instruction);
            }
        }

        public void Clear()
        {
            instructions.Clear();
            readIndex = 0;
        }
    }
}
