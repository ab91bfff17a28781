using Meldator.NeoRetroBox.Instructions;
using UnityEngine;

namespace Meldator.NeoRetroBox.UI.InGame
{
    /// <summary>
    /// A game's code: each Update is one tick that records the frame's instructions.
    /// </summary>
    public abstract class GameCode
    {
        public abstract void Update();
    }

    /// <summary>
    /// Handed on to the game code when it is created.
    /// </summary>
    public class GameParameters
    {
    }

    /// <summary>
    /// Scene component that runs a game: it records or reads each frame and renders it.
    /// </summary>
    public abstract class GameData<TGameCode> : MonoBehaviour where TGameCode : GameCode
    {
        public TextAsset content;
        public NetworkCommunicationController networkCommunicationController;
        public FrameBuffer frameBuffer;
        public RenderController renderController;
        public TGameCode gameCode;

        protected abstract TGameCode CreateInstance(GameParameters gameParameters);

        public virtual void Initialize(GameParameters gameParameters)
        {
            frameBuffer = new FrameBuffer();
            renderController = new RenderController();
            gameCode = CreateInstance(gameParameters);
        }

        /// <summary>
        /// A reading controller's frame replaces the game's tick; a written frame is sent before it
        /// is executed.
        /// </summary>
        public virtual void UpdateGame()
        {
            if (networkCommunicationController?.IsLocalReading ?? false)
            {
                networkCommunicationController.ReadFrame(frameBuffer);
            }
            else
            {
                gameCode.Update();
                networkCommunicationController?.WriteFrame(frameBuffer);
            }

            renderController.Clear();
            Instruction instruction;
            while ((instruction = frameBuffer.PopInstruction()) != null)
            {
                renderController.ExecuteInstruction(instruction);
            }
            frameBuffer.Clear();
        }
    }
}
