/*
 * Shared helpers for reading an audio CD and for managing file paths. One lazily created instance
 * owns a static CD drive handle; Load_Tracks and the static Get_CDDrive, which wave_class also
 * calls, keep it open on the last requested drive letter. Load_Tracks turns the disc's tracks into
 * list rows and remembers whether the disc has already been listed. Temporary files are named in
 * an application subfolder of the temp path and registered in TempFiles. Dispose deletes the
 * registered files that were not marked to be kept.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Windows.Forms;

namespace CD2WebAudio3Lib
{
    public class main_functions : IDisposable
    {
        static Ripper.CDDrive m_CDDrive;
        static string m_DriveLetter = string.Empty;
        bool m_CDLoaded;
        TempFileCollection m_TempFiles;
        static main_functions m_Instance = null;

        /// <summary>
        /// The constructor is private and is the only place m_CDDrive is created, so Get_Instance
        /// must run before the static Get_CDDrive is used.
        /// </summary>
        private main_functions()
        {
            m_CDDrive = new Ripper.CDDrive();
        }

        /// <summary>
        /// The first call creates the instance, and every later call returns that same object.
        /// </summary>
        public static main_functions Get_Instance()
        {
            if (m_Instance == null)
            {
                m_Instance = new main_functions();
            }
            return m_Instance;
        }

        public string[] Load_Drives()
        {
            char[] l_Drives = Ripper.CDDrive.GetCDDriveLetters();

            string[] l_ReturnValue = new string[l_Drives.Length];

            for (int i = 0; i < l_Drives.Length; i++)
            {
                l_ReturnValue[i] = l_Drives[i].ToString();
            }

            return l_ReturnValue;
        }

        /// <summary>
        /// Cuts the executable path after its last backslash, so the result is the program folder
        /// with a trailing backslash.
        /// </summary>
        public string AppPath
        {
            get
            {
                string l_AppPath = Application.ExecutablePath;
                l_AppPath =
                    l_AppPath.Substring(
                        0,
                        l_AppPath.LastIndexOf("\\") + 1);

                return l_AppPath;
            }
        }

        /// <summary>
        /// Use this for settings files, etc.
        /// </summary>
        public string CommonAppData
        {
            get
            {
                // This is something like "C:\Documents and Settings\All Users\Application Data"
                string l_AppPath =
                    Environment.GetFolderPath(
                        Environment.SpecialFolder.CommonApplicationData);
                // Drops the last folder name, so the example path becomes "C:\Documents and
                // Settings\All Users\" before the application folder is added.
                l_AppPath =
                    l_AppPath.Substring(
                        0,
                        l_AppPath.LastIndexOf("\\") + 1);
                l_AppPath += "CD2WebAudio3\\";

                return l_AppPath;
            }
        }

        /// <summary>
        /// PDriveLetter will be like "D"
        /// </summary>
        public track_list Load_Tracks(string pDriveLetter)
        {
            track_list l_ReturnValue = new track_list();

            // I found that the following line helps "lock" the drive letter
            // after a user has changed the combo box.
            // The I can get in and out of here with the same cd drive (disk in drive doesn't change)
            // That is, every time I call Load_Tracks, a new handle to the
            // CD Drive is not opened (I check the current letter to the 
            // new letter)
            // A disc in a newly chosen drive has not been listed yet.
            if (pDriveLetter != m_DriveLetter)
            {
                m_CDLoaded = false;
            }
            Get_CDDrive(pDriveLetter);

            // When the disc was already listed on the same drive, no branch below fills the
            // result, so Items stays null and ClearList stays false. The caller should then keep
            // its current list.
            if (m_CDDrive.IsOpened)
            {
                if (m_CDDrive.IsCDReady())
                {
                    if (!m_CDLoaded)
                    {
                        if (m_CDDrive.Refresh())
                        {
                            // Tracks are numbered from 1, and row i is stored at index i - 1. The
                            // columns are the track number, the formatted length, "audio" or
                            // "data", and the length in whole seconds.
                            int l_Tracks = m_CDDrive.GetNumTracks();
                            ListViewItem[] l_Add = new ListViewItem[l_Tracks];

                            for (int i = 1; i <= l_Tracks; i++)
                            {
                                int l_Time =
                                    this.bytes_To_Seconds(
                                    m_CDDrive.TrackSize(i));

                                ListViewItem l_Item =
                                    new ListViewItem(
                                    new string[]{
                                    i.ToString(),
                                        Seconds_To_Time(l_Time),
                                         m_CDDrive.IsAudioTrack(i)?"audio":"data",
                                    l_Time.ToString()});

                                // Audio tracks start out checked and data tracks start out
                                // unchecked.
                                if (m_CDDrive.IsAudioTrack(i))
                                {
                                    l_Item.Checked = true;
                                }

                                l_Add[i - 1] = l_Item;
                            }

                            m_CDLoaded = true;
                            l_ReturnValue.Items = l_Add;
                            l_ReturnValue.ClearList = true;
                        }
                        else
                        {
                            // A failed refresh leaves the result empty, with ClearList still
                            // false.
                            m_CDLoaded = false;
                        }
                    }
                }
                else
                {
                    // no cd in drive
                    l_ReturnValue.ClearList = true;
                    m_CDDrive.Close();
                    m_CDLoaded = false;
                }
            }
            else
            {
                // drive letter not opened
                l_ReturnValue.ClearList = true;
                m_CDLoaded = false;
            }

            return l_ReturnValue;
        }

        /// <summary>
        /// Adds the seconds to a midnight DateTime and formats the clock part, adding an hour field
        /// only when needed. For example, 125 gives "2:05" and 3725 gives "1:02:05".
        /// </summary>
        public string Seconds_To_Time(int pSeconds)
        {
            string l_ReturnValue = string.Empty;
            DateTime d = new DateTime(2000, 1, 1, 0, 0, 0);
            d = d.AddSeconds(pSeconds);

            if (d.Hour > 0)
            {
                l_ReturnValue = d.ToString("h:mm:ss");
            }
            else
            {
                l_ReturnValue = d.ToString("m:ss");
            }

            return l_ReturnValue;
        }

        /// <summary>
        /// CD audio is 44100 samples per second, 2 bytes per sample, on 2 channels, which is 176400
        /// bytes per second. For example, 1764000 bytes gives 10. Convert.ToInt32 rounds the
        /// decimal result to the nearest whole number.
        /// </summary>
        private int bytes_To_Seconds(uint pBytes)
        {
            return (Convert.ToInt32(Convert.ToDecimal(pBytes) / 176400M));
        }

        /// <summary>
        /// Only the first character of the letter is passed to Open, so the string must not be
        /// empty. The handle is reopened only when it is closed or when the letter changes.
        /// </summary>
        public static Ripper.CDDrive Get_CDDrive(string pDriveLetter)
        {
            if (!m_CDDrive.IsOpened)
            {
                m_CDDrive.Open(pDriveLetter[0]);
            }
            else
            {
                if (pDriveLetter != m_DriveLetter)
                {
                    m_CDDrive.Close();
                    m_CDDrive.Open(pDriveLetter[0]);
                }
            }

            // Load_Tracks compares against this stored letter to tell whether the drive has
            // changed.
            m_DriveLetter = pDriveLetter;

            return m_CDDrive;
        }

        /// <param name="pExtension">With or without the leading period</param>
        /// <param name="pKeep"></param>
        public string Get_Temp_FileName(string pExtension, bool pKeep)
        {
            string l_ReturnValue = System.IO.Path.GetTempPath();

            if (!l_ReturnValue.EndsWith("\\"))
            {
                l_ReturnValue = l_ReturnValue + "\\";
            }

            // Add our application folder
            l_ReturnValue = l_ReturnValue + "CD2WebAudio3\\";

            if (!System.IO.Directory.Exists(l_ReturnValue))
            {
                System.IO.Directory.CreateDirectory(l_ReturnValue);
            }

            string l_Extension = pExtension;

            // An empty extension becomes ".tmp", and "mp3" becomes ".mp3".
            if (l_Extension.Length == 0)
            {
                l_Extension = ".tmp";
            }

            if (!l_Extension.StartsWith("."))
            {
                l_Extension = "." + l_Extension;
            }

            // Names run ~cd2web0000, ~cd2web0001 and so on. The first one that doesn't exist is
            // taken and created at once, so no later call picks it again.
            int i = 0;

            // PadLeft only pads, so from 10000 onward the number simply grows to five or more
            // digits.
            string l_CandidateFileName =
                l_ReturnValue + "~cd2web" + i.ToString().PadLeft(4, '0') + l_Extension;

            while (File.Exists(l_CandidateFileName))
            {
                i++;
                l_CandidateFileName =
                    l_ReturnValue + "~cd2web" + i.ToString().PadLeft(4, '0') + l_Extension;
            }
            // Creating the empty file right away reserves the name. Dispose is called at once, so
            // no handle stays open.
            File.Create(l_CandidateFileName).Dispose();

            // The keep flag decides whether TempFiles.Delete, which Dispose calls, leaves this
            // file in place.
            this.TempFiles.AddFile(l_CandidateFileName, pKeep);

            return l_CandidateFileName;
        }

        public TempFileCollection TempFiles
        {
            get
            {
                if (m_TempFiles == null)
                {
                    m_TempFiles = new TempFileCollection();
                }
                return m_TempFiles;
            }
            set
            {
                m_TempFiles = value;
            }
        }

        public string Get_Target_File_Name(
            string pDestination,
            DateTime pSelectedDate,
            string pSuffix, // 19700101_Sermon
            string pExtension, // .mp3
            bool pRenameIfExists)
        {
            // A destination shorter than three characters, such as an empty string or a bare "C:",
            // is replaced by the Output folder under the program folder.
            if (pDestination.Length < 3)
            {
                pDestination = this.AppPath + "Output\\";
            }

            DirectoryInfo l_Destination = new DirectoryInfo(pDestination);
            if (!l_Destination.Exists)
            {
                // will not create any parent folders
                l_Destination.Create();
            }

            if (!pDestination.EndsWith("\\"))
            {
                pDestination += "\\";
            }

            if (!pExtension.StartsWith("."))
            {
                pExtension = "." + pExtension;
            }

            // For example, "D:\Audio", the suffix " _Sermon " and the extension "mp3" give
            // "D:\Audio\" followed by the eight-digit date and "_Sermon.mp3".
            pDestination = pDestination + pSelectedDate.ToString("yyyyMMdd") + pSuffix.Trim() + pExtension;

            // Check if target file exists
            FileInfo l_Target = new FileInfo(pDestination);
            // The path is returned whether or not the file exists. With pRenameIfExists the old
            // file is renamed by appending a dot and the current timestamp, down to the second.
            if (l_Target.Exists)
            {
                if (pRenameIfExists)
                {
                    // Move the existing file aside so the new one can be saved
                    l_Target.MoveTo(pDestination + "." + DateTime.Now.ToString("yyyyMMddHHmmss"));
                }
            }

            return pDestination;
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (m_TempFiles != null)
            {
                m_TempFiles.Delete();
            }
        }

        #endregion
    }

    /// <summary>
    /// Items holds new rows only after a fresh listing, and ClearList tells the caller to empty its
    /// list first.
    /// </summary>
    public class track_list
    {
        public ListViewItem[] Items;
        public bool ClearList = false;
    }
}
