using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Stand-in discs for the tests: one-letter drive folders under a root named by
/// CD2WEBAUDIO3_DISCS, each file a track.
/// </summary>
static class Disc
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "cd2webaudio3-tests");

    /// <summary>
    /// Starts from an empty root, so a run leaves only its own files behind.
    /// </summary>
    static Disc()
    {
        if (Directory.Exists(Root))
        {
            Directory.Delete(Root, true);
        }
        Environment.SetEnvironmentVariable("CD2WEBAUDIO3_DISCS", Root);
    }

    /// <summary>
    /// Empties drive pLetter and returns its folder.
    /// </summary>
    public static string Empty_Drive(string pLetter)
    {
        string l_Drive = Path.Combine(Root, pLetter);
        if (Directory.Exists(l_Drive))
        {
            Directory.Delete(l_Drive, true);
        }
        Directory.CreateDirectory(l_Drive);
        return l_Drive;
    }

    /// <summary>
    /// pSeconds of CD audio, every byte pFill.
    /// </summary>
    public static byte[] Pcm(int pSeconds, byte pFill)
    {
        return Enumerable.Repeat(pFill, pSeconds * 176400).ToArray();
    }

    public static string New_Folder()
    {
        return Directory.CreateDirectory(Path.Combine(Root, Guid.NewGuid().ToString("N"))).FullName;
    }
}
