/*
 * Rips the chosen CD tracks into a 44.1 kHz, 16-bit stereo WAV temp file. It takes the drive
 * shared through main_functions, locks the disc, and passes each block the ripper delivers to a
 * WaveWriter. Read progress is raised through WaveProgress as a percentage. Setting Cancel, for
 * example from a handler that runs during DoEvents, stops the read.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;

using Yeti.MMedia;

namespace CD2WebAudio3Lib
{
    public class wave_class
    {
        Yeti.MMedia.WaveWriter m_Writer;
        public event WaveProgressHandler WaveProgress;
        public bool Cancel = false;

        /// <summary>
        /// Returns true when there are no tracks, in which case no file is written, and also when
        /// the read finishes. Returns false only when Cancel was set.
        /// </summary>
        public bool Rip_To_TempFile(
            string pTempFileName,
            ArrayList pTracks,
            string pDriveLetter)
        {
            if (pTracks.Count > 0)
            {
                Ripper.CDDrive cddrive = main_functions.Get_CDDrive(pDriveLetter);
                cddrive.LockCD();

                // The nested finally blocks release the disc lock, close the writer and close the
                // stream on every exit, including the early return on cancel.
                try
                {
                    // Generate the PCM output format
                    WaveLib.WaveFormat format = new WaveLib.WaveFormat(44100, 16, 2);

                    Stream streamOut =
                        new FileStream(
                        pTempFileName,
                        System.IO.FileMode.Create,
                        System.IO.FileAccess.Write);

                    try
                    {
                        // Create the output WAV file
                        m_Writer = new WaveWriter(streamOut, format);

                        try
                        {
                            DateTime startTime = DateTime.Now;

                            if (cddrive.ReadCD(
                                pTracks,
                                new Ripper.CdDataReadEventHandler(
                                writeWaveData),
                                0,
                                0,
                                new Ripper.CdReadProgressEventHandler(CdReadProgress))
                                > 0)
                            {
                                TimeSpan duration = DateTime.Now - startTime;
                                double speed =
                                    cddrive.TotalBytes(
                                    pTracks) /
                                    duration.TotalSeconds / format.nAvgBytesPerSec;
                            }
                            else
                            {
                                m_Writer.Close();

                                streamOut.Close();
                            }

                            if (Cancel)
                            {
                                return false;
                            }
                        }
                        finally
                        {
                            m_Writer.Close();
                            // Setting the writer to null makes writeWaveData ignore any block that
                            // arrives after this point.
                            m_Writer = null;
                        }
                    }
                    finally
                    {
                        streamOut.Close();
                    }
                }
                finally
                {
                    cddrive.UnLockCD();
                }
            }

            return true;
        }

        private void writeWaveData(object sender, Ripper.DataReadEventArgs ea)
        {
            if (m_Writer != null)
            {
                m_Writer.Write(
                    ea.Data,
                    0,
                    (int)ea.DataSize);
            }
        }

        private void CdReadProgress(object sender, Ripper.ReadProgressEventArgs ea)
        {
            // A zero total would divide by zero, so no progress is reported in that case.
            if (ea.Bytes2Read == 0)
            {
                return;
            }

            // For example, 5000000 bytes read out of 20000000 gives 25.
            decimal l_ProgressPercentage = ((decimal)ea.BytesRead * 100) / ea.Bytes2Read;
            WaveProgressHandler l_Handler = WaveProgress;
            if (l_Handler != null)
            {
                l_Handler(this, l_ProgressPercentage);
            }
            // DoEvents lets the UI process messages, including any action that sets Cancel, before
            // the flag is checked.
            Application.DoEvents();
            // The OR keeps a cancel that is already requested on the arguments from being cleared.
            ea.CancelRead = ea.CancelRead || Cancel;
        }
    }
}
