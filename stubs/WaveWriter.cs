// Stand-in for the Yeti.MMedia and WaveLib wave classes: writes a real PCM RIFF/WAVE file.
using System.IO;

namespace WaveLib
{
    public class WaveFormat
    {
        public short wFormatTag = 1;
        public short nChannels;
        public int nSamplesPerSec;
        public int nAvgBytesPerSec;
        public short nBlockAlign;
        public short wBitsPerSample;

        public WaveFormat(int pRate, int pBits, int pChannels)
        {
            nChannels = (short)pChannels;
            nSamplesPerSec = pRate;
            wBitsPerSample = (short)pBits;
            nBlockAlign = (short)(pChannels * pBits / 8);
            nAvgBytesPerSec = pRate * nBlockAlign;
        }
    }
}

namespace Yeti.MMedia
{
    /// <summary>
    /// Writes the 44-byte header first and fills in its sizes on the first Close; a second Close
    /// does nothing.
    /// </summary>
    public class WaveWriter : BinaryWriter
    {
        bool m_Closed;

        public WaveWriter(Stream pOutput, WaveLib.WaveFormat pFormat)
            : base(pOutput)
        {
            Write(System.Text.Encoding.ASCII.GetBytes("RIFF\0\0\0\0WAVEfmt "));
            Write(16);
            Write(pFormat.wFormatTag);
            Write(pFormat.nChannels);
            Write(pFormat.nSamplesPerSec);
            Write(pFormat.nAvgBytesPerSec);
            Write(pFormat.nBlockAlign);
            Write(pFormat.wBitsPerSample);
            Write(System.Text.Encoding.ASCII.GetBytes("data\0\0\0\0"));
        }

        protected override void Dispose(bool pDisposing)
        {
            if (!m_Closed && pDisposing)
            {
                m_Closed = true;
                int l_Length = (int)BaseStream.Length;
                Seek(4, SeekOrigin.Begin);
                Write(l_Length - 8);
                Seek(40, SeekOrigin.Begin);
                Write(l_Length - 44);
                Flush();
            }
            base.Dispose(pDisposing);
        }
    }
}
