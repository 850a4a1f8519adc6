// Stand-in for the H.264 viewer ActiveX (H264ViewerLib), which decodes H.264 frames for Remote
// playback and renders them into a window. It is a plain stand-in: it takes the frames it is handed
// but decodes and shows nothing.
namespace H264ViewerLib
{
    public class H264ViewClass
    {
        public int ForceNoDXVA { get; set; }
        public int TargetWindow { get; set; }
        public int XRes { get { return 0; } }
        public int YRes { get { return 0; } }

        /// <summary>
        /// The last rendered frame as a packed DIB; nothing is rendered, so it is null.
        /// </summary>
        public object RenderedFrame { get { return null; } }

        public void Initialise()
        {
        }

        public void ShowWindow(int Show)
        {
        }

        public void PutFrame(int pFrame, int Length, int Render, int Flags)
        {
        }
    }
}
