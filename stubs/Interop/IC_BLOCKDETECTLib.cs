// Stand-in for the iPEG encoder ActiveX (IC_BLOCKDETECTLib) the playback server encodes iPEG
// stream frames with. It is a plain stand-in: the frame's address arrives in a 32-bit int, so it
// cannot read the frame; it reports a JPEG packet with no data, which the server sends empty.
namespace IC_BLOCKDETECTLib
{
    public interface BlockDetect
    {
        int EncodingQuality { get; set; }
        int IFrameEncodingQuality { get; set; }
        int IFrameLevel { get; set; }
        int PacketType { get; }
        int TotalTransmitBlocks { get; }
        int IPEGHeaderLen { get; }
        int IPEGPacketSize { get; }
        void MakeBuffers(short Width, short Height);
        void ProcessData(int pBits);
        int get_MemPointer(int Index);
    }

    public class BlockDetectClass : BlockDetect
    {
        public int EncodingQuality { get; set; }
        public int IFrameEncodingQuality { get; set; }
        public int IFrameLevel { get; set; }

        /// <summary>
        /// 0: a JPEG packet; 1 would be an iPEG packet.
        /// </summary>
        public int PacketType { get { return 0; } }
        public int TotalTransmitBlocks { get { return 0; } }
        public int IPEGHeaderLen { get { return 0; } }
        public int IPEGPacketSize { get { return 0; } }

        public void MakeBuffers(short Width, short Height)
        {
        }

        public void ProcessData(int pBits)
        {
        }

        /// <summary>
        /// The addresses of the encoder's buffers; zero, as nothing is encoded.
        /// </summary>
        public int get_MemPointer(int Index)
        {
            return 0;
        }
    }
}
