using System.IO;
using Meldator.NeoRetroBox.Instructions;

namespace Meldator.NeoRetroBox
{
    /// <summary>
    /// Sends frames over a stream (a file or a socket): each is a two-byte length and the serialized
    /// frame. A locally reading controller renders the frames that another side wrote.
    /// </summary>
    public class NetworkCommunicationController
    {
        private readonly Stream stream;
        private readonly byte[] buffer = new byte[ushort.MaxValue];

        public NetworkCommunicationController(Stream stream, bool isLocalReading)
        {
            this.stream = stream;
            IsLocalReading = isLocalReading;
        }

        public bool IsLocalReading { get; }

        public void WriteFrame(FrameBuffer frameBuffer)
        {
            int length = frameBuffer.Serialize(buffer);
            var header = new byte[2];
            int writeIndex = 0;
            InstructionUtil.PackUShortInArray((ushort)length, header, ref writeIndex);
            stream.Write(header, 0, header.Length);
            stream.Write(buffer, 0, length);
            stream.Flush();
        }

        public void ReadFrame(FrameBuffer frameBuffer)
        {
            stream.ReadExactly(buffer, 0, 2);
            int readIndex = 0;
            int length = InstructionUtil.UnpackUShortFromArray(buffer, ref readIndex);
            stream.ReadExactly(buffer, 0, length);
            frameBuffer.Deserialize(buffer, length);
        }
    }
}
