// Stand-in for the iPEG receiver ActiveX (IPEG_RECEIVERLib), which decodes iPEG/JPEG frames for
// Remote playback and renders them into a window. It is a plain stand-in: it counts the frames it
// is handed but decodes nothing (the addresses it gets arrive in 32-bit ints), so it has no image.
namespace IPEG_RECEIVERLib
{
    public interface CIPEGReceiver
    {
        int Width { get; }
        int Height { get; }
        int MemPointer { get; }
        void ReceiveUpdate(int IsIPeg, int pBase, int pData, int Count, int Length);
        void Render(int hWnd);
    }

    public class CIPEGReceiverClass : CIPEGReceiver
    {
        private int frames;

        public int Width { get { return 0; } }
        public int Height { get { return 0; } }

        /// <summary>
        /// The decoded image's address; zero, as nothing is decoded.
        /// </summary>
        public int MemPointer { get { return 0; } }

        public void ReceiveUpdate(int IsIPeg, int pBase, int pData, int Count, int Length)
        {
            frames++;
        }

        public void Render(int hWnd)
        {
        }
    }
}
