// Stand-in for the Yeti.Lame encoder library's version call: the LAME version comes from Debian's
// libmp3lame; the DLL version is this stand-in assembly's own.
using System;
using System.Runtime.InteropServices;

namespace Yeti.Lame
{
    public class BE_VERSION
    {
        public byte byDLLMajorVersion;
        public byte byDLLMinorVersion;
        public byte byMajorVersion;
        public byte byMinorVersion;
    }

    public class Lame_encDll
    {
        [DllImport("libmp3lame.so.0")]
        static extern IntPtr get_lame_version();

        public static void beVersion(BE_VERSION pVersion)
        {
            // For example "3.100" gives 3 and 100.
            string[] l_Parts = Marshal.PtrToStringAnsi(get_lame_version()).Split('.');
            pVersion.byMajorVersion = byte.Parse(l_Parts[0]);
            pVersion.byMinorVersion = byte.Parse(l_Parts[1]);
            Version l_Own = typeof(Lame_encDll).Assembly.GetName().Version;
            pVersion.byDLLMajorVersion = (byte)l_Own.Major;
            pVersion.byDLLMinorVersion = (byte)l_Own.Minor;
        }
    }
}
