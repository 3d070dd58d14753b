/*
 * Runs the converter once with only an input path, reads the details it prints on standard error,
 * and pulls duration, codec, frame size, display aspect ratio and a bitrate ratio out of that text
 * with regular expressions. The results go to the caller's option object through Setvideo_info,
 * and Isfiletype_video and IsDuration_video tell whether a video stream and a duration were found.
 * For MPEG-1 codecs a second reading through the media player control supplies duration and size
 * via Setvideo_info_from_directx. The Process made in the constructor is reused by each call and
 * released by Dispose.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using System.Diagnostics;

namespace movie2thumbpic_ver4
{
    public partial class custum_process : IDisposable
    {
        /// <summary>
        /// Created once in the constructor and reused by each get_videoinfo call, which closes it
        /// after reading its output.
        /// </summary>
        private Process myProcess;
        private StreamReader myStreamReader;
        /// <summary>
        /// Whole standard-error text of the last run; every regex in get_videoinfo searches it.
        /// </summary>
        private string myString;
        /// <summary>
        /// Display aspect ratio as width over height; kept as a field between calls and set to 0
        /// when no ratio is found.
        /// </summary>
        private double dar_value;
        /// <summary>
        /// Player control given by the caller; only get_wmp_videoinfo uses it, to read MPEG-1
        /// details.
        /// </summary>
        private AxWMPLib.AxWindowsMediaPlayer axWindowsMediaPlayer2;

        /// <summary>
        /// True after get_videoinfo found a video stream in a file without an image extension.
        /// </summary>
        public bool Isfiletype_video;
        /// <summary>
        /// True only when a Duration line was also found; false for images and for files without
        /// one.
        /// </summary>
        public bool IsDuration_video;
        
        public void get_videoinfo(jikkou_option_realtime ji_op)
        {
            Match matchObject;
            Match matchwidth_par;
            Match matchwidth_dar;
            Match matchObject_Duration1 = null;


            matchObject   = null;
            matchwidth_par  = null;
            matchwidth_dar= null;

            int bitrate_kbps; 
            int video_bitrate_kbps;
            int audio_bitrate_kbps;
            Match matchAnalyze;
            Match matchbitrate1;
            Match matchbitrate2;
            Match matchbitrate3;
            string bitrate;


            matchAnalyze    = null;
            matchbitrate1   = null;
            matchbitrate2   = null;
            matchbitrate3   = null;
            bitrate         = null;



            string copy_temp;
            string video_type_name;

            // Set by the constructor; without it no run can start.
            if (myProcess == null)
            {
                throw new Exception("no process");
            }

            myProcess.StartInfo.FileName = ji_op.jj_op_co.ffmpeg_path;
            myProcess.StartInfo.UseShellExecute = false;
            myProcess.StartInfo.RedirectStandardInput = false;
            myProcess.StartInfo.RedirectStandardOutput = false;
            // Only standard error is redirected, because the converter writes the input's details
            // there.
            myProcess.StartInfo.RedirectStandardError = true;
            myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
            myProcess.StartInfo.CreateNoWindow = true;

            // An input with no output makes the converter only print the input details and exit;
            // the path is quoted so spaces survive.
            myProcess.StartInfo.Arguments = " -i \"" + ji_op.fileORfolder_path + "\"";
            myProcess.Start();
            myStreamReader = myProcess.StandardError;
            // Reading to the end before WaitForExit keeps the child from blocking on a full error
            // pipe.
            myString = myStreamReader.ReadToEnd();
            myProcess.WaitForExit();
            myProcess.Close();

         

            // Captures hh:mm:ss.ff after "Duration:", for example "00:01:30.50" from "Duration:
            // 00:01:30.50, start: ..."; the lookahead needs a comma later on that line.
            matchObject_Duration1  = Regex.Match(myString, @"(?<=Duration: *)\d\d:\d\d:\d\d.\d\d(?=[^,]*,)");
            // Group 1 is the codec text, groups 2 and 3 are width and height; the trailing
            // non-digit stops the height from running into a following number. The stream prefix
            // fits "#0.0" and "#0:0[0x1](und)", and the field before the size may hold commas
            // inside its parentheses, as in "yuv420p(tv, bt709, progressive)".
            matchObject   =  Regex.Match(myString, @"Stream #\d+[.:]\d+[^:]*: *Video: *([^,]+),[^,(]+(?:\([^)]*\))?, *(\d+)x(\d+)[^\d]");
            // The PAR and DAR patterns share the stream prefix of the size pattern and capture the
            // two ratio numbers from the field that holds the frame size.
            matchwidth_par = Regex.Match(myString, @"Stream #\d+[.:]\d+[^:]*: *Video: *[^,]+,[^,(]+(?:\([^)]*\))?,[^,]+PAR *(\d+):(\d+)[^,]*,");
            matchwidth_dar = Regex.Match(myString, @"Stream #\d+[.:]\d+[^:]*: *Video: *[^,]+,[^,(]+(?:\([^)]*\))?,[^,]+DAR *(\d+):(\d+)[^,]*,");
           

            matchAnalyze = Regex.Match(myString, @"max_analyze_duration reached");
            // Overall bitrate comes from the Duration line; the video and audio patterns take the
            // kb/s figure on their stream lines, and the greedy ".+" picks the last such figure on
            // each line.
            matchbitrate1 = Regex.Match(myString, @"Duration:.+, *bitrate: *(\d+) *kb/s");
            matchbitrate2 = Regex.Match(myString, @"Stream #\d+[.:]\d+[^:]*: *Video:.+, *(\d+) *kb/s");
            matchbitrate3 = Regex.Match(myString, @"Stream #\d+[.:]\d+[^:]*: *Audio:.+, *(\d+) *kb/s");

            // bitrate stays empty unless a stream bitrate was found.
            bitrate = "";
            if (matchbitrate1.Success == true)
            {
                bitrate_kbps = int.Parse(matchbitrate1.Groups[1].Value);
            }
            else
            {
                bitrate_kbps = 0;
            }

            if (matchbitrate2.Success == true)
            {
                video_bitrate_kbps = int.Parse(matchbitrate2.Groups[1].Value);
            }
            else
            {
                video_bitrate_kbps = 0;
            }

            if (matchbitrate3.Success == true)
            {
                audio_bitrate_kbps = int.Parse(matchbitrate3.Groups[1].Value);
            }
            else
            {
                audio_bitrate_kbps = 0;
            }

            // Only when a stream bitrate exists, the value is overall over the stream sum, for
            // example 1200 / (1000 + 128) = 1.0638; a missing overall figure gives 0.
            if (video_bitrate_kbps + audio_bitrate_kbps != 0)
            {
                double a = 1.0 * bitrate_kbps / (video_bitrate_kbps + audio_bitrate_kbps);
                bitrate += a.ToString("0.####");
            }

            // A Video stream alone is not enough: files ending in these image extensions take the
            // non-video branch.
            if (matchObject.Success == true && !Regex.IsMatch(ji_op.fileORfolder_path, @"\.gif$|\.jpeg$|\.jpg$|\.bmp$|\.png$", RegexOptions.IgnoreCase))
            {
                // DAR is preferred; for example "DAR 16:9" gives 1.7778.
                if (matchwidth_dar.Success == true)
                {
                    dar_value = double.Parse(matchwidth_dar.Groups[1].Value)/ double.Parse(matchwidth_dar.Groups[2].Value);
                }
                else if (matchwidth_par.Success == true)
                {
                    // Derived from frame size and pixel ratio: 720x480 with PAR 32:27 gives (720 ×
                    // 32) / (480 × 27) = 1.7778.
                    dar_value = (double.Parse(matchObject.Groups[2].Value) * double.Parse(matchwidth_par.Groups[1].Value)) / (double.Parse(matchObject.Groups[3].Value) * double.Parse(matchwidth_par.Groups[2].Value));
                }
                else
                {
                    // When neither ratio matches, dar_value is 0, as on a new instance, and not
                    // the previous file's value.
                    dar_value = 0;
                }

                copy_temp = matchObject.Groups[1].Value;
                // Every "video" substring is removed from the codec text before it is stored as
                // the type name.
                video_type_name = Regex.Replace(copy_temp, "video", "");


                if (matchObject_Duration1.Success == true)
                {
                    Isfiletype_video = true;
                    IsDuration_video = true;
                    // Duration, type name, "WxH" size, ratio to four decimals and the bitrate
                    // ratio are handed over together.
                    ji_op.Setvideo_info(true, matchObject_Duration1.Groups[0].Value, video_type_name, matchObject.Groups[2].Value + "x" + matchObject.Groups[3].Value, dar_value.ToString("0.####"), bitrate);
                }
                else
                {
                    Isfiletype_video = true;
                    IsDuration_video = false;
                    ji_op.Setvideo_info(true, "N／A", video_type_name, matchObject.Groups[2].Value + "x" + matchObject.Groups[3].Value, dar_value.ToString("0.####"), bitrate);
                }
                

                // For MPEG-1 the player control's reading replaces duration and size;
                // get_video_piece_file reads the duration back from that source for the same
                // codec.
                if (Regex.IsMatch(matchObject.Groups[1].Value, "mpeg1") == true)
                {
                    get_wmp_videoinfo(ji_op);
                }
                

            }
            else
            {
                Isfiletype_video = false;
                IsDuration_video = false;
                // Empty strings mark a file with no usable video.
                ji_op.Setvideo_info(true, "", "", "", "", "");
            }
        }

        /// <summary>
        /// MPEG-1 files: the player control gives the duration and frame size, stored as
        /// "hh:mm:ss.ff" and "WxH" beside the converter's details.
        /// </summary>
        public void get_wmp_videoinfo(jikkou_option_realtime ji_op)
        {
            WMPLib.IWMPMedia media = axWindowsMediaPlayer2.newMedia(ji_op.fileORfolder_path);

            ji_op.Setvideo_info_from_directx(true, TimeSpan.FromSeconds(media.duration).ToString(@"hh\:mm\:ss\.ff"), media.imageSourceWidth + "x" + media.imageSourceHeight);
        }

        /// <summary>
        /// Stores the player control and makes the Process that every later run reuses.
        /// </summary>
        public custum_process(AxWMPLib.AxWindowsMediaPlayer inputwmp)
        {
            myProcess = new Process();
            Isfiletype_video = false;
            IsDuration_video = false;
            dar_value = 0;
            axWindowsMediaPlayer2 = inputwmp;
        }

        private void Dispose2()
        {
            // Releases the reused Process.
            if (myProcess != null) myProcess.Dispose();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Dispose2();
            }
        }

        /// <summary>
        /// Dispose entry point: releases the Process and skips finalization.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
