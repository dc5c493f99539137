// Stand-in for the Id3Lib ID3v2 tag writer: the tag is rendered by TagLibSharp.
using System.Collections.Generic;
using System.IO;

namespace Id3Lib
{
    public abstract class FrameBase
    {
        public string FrameId;
    }

    public class FrameText : FrameBase
    {
        public string Text;

        public FrameText(string pFrameId)
        {
            FrameId = pFrameId;
        }
    }

    public class FrameModel
    {
        public List<FrameBase> Frames = new List<FrameBase>();
    }

    public class FrameManager
    {
        /// <summary>
        /// Writes the model as an ID3v2 tag at the stream's position.
        /// </summary>
        public static void Serialize(FrameModel pModel, Stream pStream)
        {
            TagLib.Id3v2.Tag l_Tag = new TagLib.Id3v2.Tag();
            foreach (FrameText l_Frame in pModel.Frames)
            {
                l_Tag.SetTextFrame(l_Frame.FrameId, l_Frame.Text);
            }
            byte[] l_Data = l_Tag.Render().Data;
            pStream.Write(l_Data, 0, l_Data.Length);
        }
    }
}
