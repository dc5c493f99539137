/*
 * Exposes the main form's saved options as typed properties over string settings held by the
 * my_settings base class, all under one section name. Flags are stored as "yes" or "no" text and
 * read back by finding the lowercased stored text in a list of true words. The window position is
 * stored as "x,y", and the bit rate goes through the base class's numeric calls. Every other value
 * is plain text with an empty default. Each getter reads the store anew and each setter writes
 * straight through, so this class keeps no copy of any value.
 */
using System;
using System.Drawing;

namespace CD2WebAudio3Lib
{
    public class main_settings : my_settings
    {
        /// <summary>
        /// Every key of this class lives under this one section.
        /// </summary>
        String m_SectionName = "frmMain";
        /// <summary>
        /// Lookup list for flag values: the stored text, lowercased, counts as true when it is
        /// found in this string, so "Yes", "TRUE" and "1" all read as true and "no" does not.
        /// </summary>
        String m_BoolTruePattern = ";yes;true;1;";

        /// <summary>
        /// Opens the store with the Machine settings type and the given vendor and application
        /// names.
        /// </summary>
        public main_settings()
            : base(my_settings.SettingsType.Machine, @"Jalratix Services", "CD2WebAudio3")
        {
        }

        public bool CreateMP3
        {
            get
            {
                // A missing key falls back to "no", which reads as false.
                return m_BoolTruePattern.Contains(Get_String_Setting(m_SectionName, "createMP3", "no").ToLower());
            }
            set
            {
                // Writes "yes" or "no", both of which the getter's lookup understands.
                Set_String_Setting(m_SectionName, "createMP3", value ? "yes" : "no");
            }
        }

        public bool PublishFiles
        {
            get
            {
                return m_BoolTruePattern.Contains(Get_String_Setting(m_SectionName, "publishFiles", "no").ToLower());
            }
            set
            {
                Set_String_Setting(m_SectionName, "publishFiles", value ? "yes" : "no");
            }
        }

        public bool PublishSermon
        {
            get
            {
                return m_BoolTruePattern.Contains(Get_String_Setting(m_SectionName, "publishSermon", "no").ToLower());
            }
            set
            {
                Set_String_Setting(m_SectionName, "publishSermon", value ? "yes" : "no");
            }
        }

        public bool CloseWhenFinished
        {
            get
            {
                // Same lookup as the other flags; a word that is not in the list, such as "off",
                // reads as false.
                return m_BoolTruePattern.Contains(Get_String_Setting(m_SectionName, "closeWhenFinished", "no").ToLower());
            }
            set
            {
                Set_String_Setting(m_SectionName, "closeWhenFinished", value ? "yes" : "no");
            }
        }

        public bool ShutDownWhenFinished
        {
            get
            {
                return m_BoolTruePattern.Contains(Get_String_Setting(m_SectionName, "shutDownWhenFinished", "no").ToLower());
            }
            set
            {
                Set_String_Setting(m_SectionName, "shutDownWhenFinished", value ? "yes" : "no");
            }
        }

        public Point MainLocation
        {
            get
            {
                // Stored as "x,y"; a missing key gives "0,0".
                String stringVal = Get_String_Setting(m_SectionName, "mainLocation", "0,0");
                String[] strArray = stringVal.Split(new char[] { ',' });
                // Anything other than exactly two parts, such as "5" or "1,2,3", yields (0,0). Two
                // parts are trimmed and parsed, so "120, 45" gives (120,45), while a part that is
                // not an integer makes int.Parse throw.
                if (strArray.Length == 2)
                {
                    return new Point(int.Parse(strArray[0].Trim()), int.Parse(strArray[1].Trim()));
                }
                else
                    return new Point(0, 0);
            }
            set
            {
                // Written without spaces, in the same "x,y" form that the getter splits.
                Set_String_Setting(m_SectionName, "mainLocation", value.X.ToString() + "," + value.Y.ToString());
            }
        }

        public int MP3BitRate
        {
            get
            {
                // No default is passed here, so what a missing key returns is up to the base
                // class.
                return Get_Numeric_Setting(m_SectionName, "mp3BitRate");
            }
            set
            {
                Set_Numeric_Setting(m_SectionName, "mp3BitRate", value);
            }
        }

        public String OutputFolder
        {
            get
            {
                // Empty until a folder has been saved.
                return Get_String_Setting(m_SectionName, "outputFolder", String.Empty);
            }
            set
            {
                Set_String_Setting(m_SectionName, "outputFolder", value);
            }
        }

        public String CopyrightText
        {
            get
            {
                return Get_String_Setting(m_SectionName, "copyrightText", String.Empty);
            }
            set
            {
                Set_String_Setting(m_SectionName, "copyrightText", value);
            }
        }

        public String PresetAuthors
        {
            get
            {
                return Get_String_Setting(m_SectionName, "presetAuthors", String.Empty);
            }
            set
            {
                Set_String_Setting(m_SectionName, "presetAuthors", value);
            }
        }

        public String PresetSuffixes
        {
            get
            {
                return Get_String_Setting(m_SectionName, "presetSuffixes", String.Empty);
            }
            set
            {
                Set_String_Setting(m_SectionName, "presetSuffixes", value);
            }
        }

        public bool PublishMP3
        {
            get
            {
                return m_BoolTruePattern.Contains(Get_String_Setting(m_SectionName, "publishMP3", "no").ToLower());
            }
            set
            {
                Set_String_Setting(m_SectionName, "publishMP3", value ? "yes" : "no");
            }
        }

        public string MP3Url
        {
            get
            {
                return Get_String_Setting(m_SectionName, "mp3Url", String.Empty);
            }
            set
            {
                Set_String_Setting(m_SectionName, "mp3Url", value);
            }
        }

        /// <summary>
        /// The sermon web service's address. Empty keeps the proxy's own.
        /// </summary>
        public string SermonUrl
        {
            get
            {
                // An empty string is returned when the key is missing.
                return Get_String_Setting(m_SectionName, "sermonUrl", String.Empty);
            }
            set
            {
                Set_String_Setting(m_SectionName, "sermonUrl", value);
            }
        }

		public string MP3Port
		{
			get
			{
				// Empty by default; Resolve_FTP_Address treats an empty port as 21.
				return Get_String_Setting(m_SectionName, "mp3Port", String.Empty);
			}
			set
			{
				Set_String_Setting(m_SectionName, "mp3Port", value);
			}
		}
		
		public string LastAuthor
        {
            get
            {
                return Get_String_Setting(m_SectionName, "lastAuthor", String.Empty);
            }
            set
            {
                Set_String_Setting(m_SectionName, "lastAuthor", value);
            }
        }

        public string LastSuffix
        {
            get
            {
                return Get_String_Setting(m_SectionName, "lastSuffix", String.Empty);
            }
            set
            {
                Set_String_Setting(m_SectionName, "lastSuffix", value);
            }
        }

        public string MP3Username
        {
            get
            {
                return Get_String_Setting(m_SectionName, "mp3Username", String.Empty);
            }
            set
            {
                Set_String_Setting(m_SectionName, "mp3Username", value);
            }
        }

        public string MP3Password
        {
            get
            {
                // Read and written as the same kind of text setting as the others; this class does
                // not change the value.
                return Get_String_Setting(m_SectionName, "mp3Password", String.Empty);
            }
            set
            {
                Set_String_Setting(m_SectionName, "mp3Password", value);
            }
        }

		public bool UseAudioFile
		{
			get
			{
				return m_BoolTruePattern.Contains(Get_String_Setting(m_SectionName, "useAudioFile", "no").ToLower());
			}
			set
			{
				Set_String_Setting(m_SectionName, "useAudioFile", value ? "yes" : "no");
			}
		}
	}
}
