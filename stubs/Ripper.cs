// Stand-in for the Ripper CD drive library, the device: a plain stand-in whose discs are folders.
// The folder named by the CD2WEBAUDIO3_DISCS environment variable holds one one-letter folder a
// drive; a drive holds a disc while its folder holds files, each file a track in name order. A
// file ending .pcm is an audio track of raw 44.1 kHz 16-bit stereo PCM, any other a data track.
using System;
using System.Collections;
using System.IO;
using System.Linq;

namespace Ripper
{
    public delegate void CdDataReadEventHandler(object sender, DataReadEventArgs ea);

    public delegate void CdReadProgressEventHandler(object sender, ReadProgressEventArgs ea);

    public class DataReadEventArgs : EventArgs
    {
        public byte[] Data;
        public uint DataSize;
    }

    public class ReadProgressEventArgs : EventArgs
    {
        public long BytesRead;
        public long Bytes2Read;
        public bool CancelRead;
    }

    public class CDDrive
    {
        string m_Folder;
        string[] m_Tracks = new string[0];

        static string discs_Folder()
        {
            return Environment.GetEnvironmentVariable("CD2WEBAUDIO3_DISCS") ?? string.Empty;
        }

        public static char[] GetCDDriveLetters()
        {
            if (!Directory.Exists(discs_Folder()))
            {
                return new char[0];
            }
            return Directory.GetDirectories(discs_Folder())
                .Select(Path.GetFileName)
                .Where(l_Name => l_Name.Length == 1)
                .Select(l_Name => l_Name[0])
                .OrderBy(l_Letter => l_Letter)
                .ToArray();
        }

        public bool IsOpened
        {
            get { return m_Folder != null; }
        }

        public bool Open(char pDriveLetter)
        {
            string l_Folder = Path.Combine(discs_Folder(), pDriveLetter.ToString());
            m_Folder = Directory.Exists(l_Folder) ? l_Folder : null;
            return IsOpened;
        }

        public void Close()
        {
            m_Folder = null;
        }

        public bool IsCDReady()
        {
            return Directory.Exists(m_Folder) && Directory.GetFiles(m_Folder).Length > 0;
        }

        public bool Refresh()
        {
            if (!IsCDReady())
            {
                return false;
            }
            m_Tracks = Directory.GetFiles(m_Folder).OrderBy(l_Path => l_Path, StringComparer.Ordinal).ToArray();
            return true;
        }

        public int GetNumTracks()
        {
            return m_Tracks.Length;
        }

        public uint TrackSize(int pTrack)
        {
            return (uint)new FileInfo(m_Tracks[pTrack - 1]).Length;
        }

        public bool IsAudioTrack(int pTrack)
        {
            return m_Tracks[pTrack - 1].EndsWith(".pcm", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A folder has no tray to lock.
        /// </summary>
        public void LockCD()
        {
        }

        public void UnLockCD()
        {
        }

        public long TotalBytes(ArrayList pTracks)
        {
            return pTracks.Cast<int>().Sum(l_Track => (long)TrackSize(l_Track));
        }

        /// <summary>
        /// Hands the listed tracks' bytes to pDataHandler in order, reporting progress after each
        /// chunk. Returns the bytes read, or 0 when a progress handler cancels the read.
        /// </summary>
        public long ReadCD(ArrayList pTracks, CdDataReadEventHandler pDataHandler, int pStartSector, int pSectors, CdReadProgressEventHandler pProgressHandler)
        {
            ReadProgressEventArgs l_Progress = new ReadProgressEventArgs { Bytes2Read = TotalBytes(pTracks) };
            byte[] l_Buffer = new byte[2352 * 26];

            foreach (int l_Track in pTracks)
            {
                using (FileStream l_Stream = File.OpenRead(m_Tracks[l_Track - 1]))
                {
                    int l_Read;
                    while ((l_Read = l_Stream.Read(l_Buffer, 0, l_Buffer.Length)) > 0)
                    {
                        pDataHandler(this, new DataReadEventArgs { Data = l_Buffer, DataSize = (uint)l_Read });
                        l_Progress.BytesRead += l_Read;
                        pProgressHandler(this, l_Progress);
                        if (l_Progress.CancelRead)
                        {
                            return 0;
                        }
                    }
                }
            }

            return l_Progress.BytesRead;
        }
    }
}
