/*
 * Declares the callbacks through which FTP, MP3 and WAV work report their percentage done to
 * listeners.
 */
namespace CD2WebAudio3Lib
{
    public delegate void FTPProgressHandler(
        object pSender,
        decimal pPercentDone,
        string pMessage);

    public delegate void MP3ProgressHandler(
        object pSender,
        decimal pPercentDone);

    public delegate void WaveProgressHandler(
        object pSender,
        decimal pPercentDone);
}
