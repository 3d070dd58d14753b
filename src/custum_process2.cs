/*
 * Grabs thumbnail frames from one video with the converter, in one of two modes chosen by
 * seek_type: one converter run per cell, each seeking to an evenly spaced time, or a single run
 * that writes frames at a fixed rate. get_video_piece_file reads the grid size, start and end
 * offsets and the duration stored by the info pass, picks the mode, and returns a code built by
 * return_value. The converter's output lines reach static handlers that update the shared status
 * object, report through the BackgroundWorker and count warnings; the waiting loops watch those
 * counts, cancellation and silence to kill a run. worker, status_value, ji_op and temp_path_a must
 * be set before the call.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Windows.Forms;
using WMPLib;


namespace movie2thumbpic_ver4
{
    public partial class custum_process2
    {
        /// <summary>
        /// Static, so the static output handlers and every instance share one converter process.
        /// </summary>
        public static Process myProcess1;
        public jikkou_option_realtime ji_op;
        public string temp_path_a;
        /// <summary>
        /// Shared status object; handlers and loops fill its three text fields and pass it with
        /// each ReportProgress call.
        /// </summary>
        public static Status_value status_value;
        public static BackgroundWorker worker;
        /// <summary>
        /// Estimated frame count for interval mode, shown beside each progress line.
        /// </summary>
        static string maisuu;
        /// <summary>
        /// Warning code seen during a run, 5 for invalid packed frames and 6 for decode errors;
        /// return_value turns a normal end into it.
        /// </summary>
        static int redirect_value;
        /// <summary>
        /// Warning counters reset at the start of each mode; over 200 of either ends the run when
        /// IsautoNext is set.
        /// </summary>
        static int invalid_count;
        static int error_count;
        /// <summary>
        /// Counts 500 ms waits with no output line; every handler resets it to 0, so 201 waits is
        /// about 100 s of silence.
        /// </summary>
        static int loop_count;

        /// <summary>
        /// Number of cells, row × col, kept as a float for the divisions below.
        /// </summary>
        private float rowxcol;
        private float video_length_sec;
        private float start_time_sec;
        private float last_time_sec; 
        private float video_play_length_sec;
        /// <summary>
        /// Rate factor and threshold from the options; seek_type 2 compares the spacing per cell
        /// with their product.
        /// </summary>
        private float jyousuu;
        private float sikiiti;

        
        public int get_video_piece_file()
        {
        
            // 3 is the code returned when the run is refused before starting or seek_type matches
            // no case.
            int getpicture_code = 3;
            ji_op.process_result = 0;
            // Cleared so that interval mode, which does not set it, starts with no warning.
            redirect_value = 0;

         
           rowxcol = ji_op.jj_op_co.row * ji_op.jj_op_co.col;
           jyousuu = ji_op.jj_op_co.bairitu;
           sikiiti = ji_op.jj_op_co.sikiiti;

           // For MPEG-1 the duration from the player control is used, matching what get_videoinfo
           // stored.
           if (Regex.IsMatch(ji_op.Getvideo_movie_type(), "mpeg1") == true)
           {
               video_length_sec = timeTotime_sec(ji_op.Getvideo_time_length_from_directx());
           }
           else
           {
               video_length_sec = timeTotime_sec(ji_op.Getvideo_time_length());
           }
           start_time_sec = timeTotime_sec(ji_op.jj_op_co.start_time);
           last_time_sec = timeTotime_sec(ji_op.jj_op_co.last_time);
           // Time actually covered: the duration less the skipped start and end, for example 600 -
           // 30 - 20 = 550 s.
           video_play_length_sec = video_length_sec - start_time_sec - last_time_sec;

           // A non-positive span with non-negative offsets is reported; only seek_type 1 goes on,
           // using interval mode, whose estimate handles a negative span.
           if (video_play_length_sec <= 0 && last_time_sec >= 0 && start_time_sec >= 0)
           {
               status_value.status_text = "再生時間が異常な値です。開始･終了時間の設定が間違っているかもしれません。";
               worker.ReportProgress(0, status_value);
               if (ji_op.jj_op_co.seek_type != 1)
               {
                   return getpicture_code;
               }
           }

           myProcess1 = new Process();

           myProcess1.StartInfo.FileName = ji_op.jj_op_co.ffmpeg_path;
           myProcess1.StartInfo.UseShellExecute = false;
           myProcess1.StartInfo.RedirectStandardInput = false;
           // Both output streams are redirected and read asynchronously by the static handlers.
           myProcess1.StartInfo.RedirectStandardOutput = true;
           myProcess1.StartInfo.RedirectStandardError = true;
           myProcess1.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
           myProcess1.StartInfo.CreateNoWindow = true;



           // seek_type 0 seeks per cell, 1 writes at a fixed rate, 2 chooses between them.
           switch (ji_op.jj_op_co.seek_type)
           {
               case 0:
                   getpicture_code = sub_same_divide_type_with_delay();
                   break;

               case 1:
                   getpicture_code = sub_interval_time_type();
                   break;

               case 2:
                   // Chooses interval mode when the spacing per cell is below jyousuu × sikiiti:
                   // 60 s over 16 cells is 3.75 s, and 3.75 - 1 × 5 is negative, so one continuous
                   // run is used.
                   if ((double)video_play_length_sec / rowxcol - (double)jyousuu * sikiiti < 0)
                   {
                       getpicture_code = sub_interval_time_type();
                   }
                   else
                   {
                       getpicture_code = sub_same_divide_type_with_delay();
                   }
                   break;
           }

           // The process object is released after either mode.
           if (myProcess1 != null) myProcess1.Dispose();

           return getpicture_code;
        }
        
        /// <summary>
        /// "hh:mm:ss.ff", as the converter prints Duration, to seconds, for example "00:01:30.50"
        /// gives 90.5; "" and "N／A" give 0.
        /// </summary>
        private float timeTotime_sec(string time)
        {
            // Hours and minutes must be whole numbers and seconds may have a fraction; any other
            // shape, such as "1:30", fails and yields 0.
            Match m = Regex.Match(time, @"^(\d+):(\d+):(\d+(\.\d+)?)$");

            if (!m.Success) return 0;

            return float.Parse(m.Groups[1].Value) * 3600 + float.Parse(m.Groups[2].Value) * 60 + float.Parse(m.Groups[3].Value);
        }

        /// <summary>
        /// 2 means normal end and 4 means cancelled; either of them is replaced by a decoder
        /// warning code (5 or 6) seen during the run. Codes 5 to 7 are stored as given, and
        /// anything else becomes 3. A code that a break has already stored (4 to 7) is kept at the
        /// end of the run.
        /// </summary>
        private int return_value(int syuuryoubasyo)
        {
            if (syuuryoubasyo == 2 && ji_op.process_result != 0) return (int)ji_op.process_result;

            switch (syuuryoubasyo)
            {
                case 2:
                case 4:
                    // redirect_value is 0 or 3 when no warning was seen, so only 5 and 6 replace
                    // the code.
                    if (redirect_value >= 5)
                    {
                        ji_op.process_result = (uint)redirect_value;
                    }
                    else
                    {
                        ji_op.process_result = (uint)syuuryoubasyo;
                    }
                    break;

                case 5:
                case 6:
                case 7:
                    ji_op.process_result = (uint)syuuryoubasyo;
                    break;

                default:
                    ji_op.process_result = 3;
                    break;
            }

            return (int)ji_op.process_result;
            
        }

        /// <summary>
        /// One converter run per cell, each seeking to its own time; returns the code from
        /// return_value, or 4 when cancelled between cells.
        /// </summary>
        private int sub_same_divide_type_with_delay()
        {
    

            int result;


            string setting_time_a = null;
            piece_folder_manager p_management = null;
            float capture_time_sec;
            float capture_time_delay_sec;
            result = 0;

            float capture_interval_sec;


            // 3 means no warning yet; the error handler raises it to 5 or 6.
            redirect_value = 3;

             // Spacing places the first frame at the start and the last at the end, less a 0.07 s
             // margin; for example 60 s and 5 frames gives (60 - 0.07) / 4 = 14.98 s. With only
             // one cell the divisor is kept at 1, and that frame is taken at the start.
             capture_interval_sec = (float)((video_play_length_sec - 0.07) / (Math.Max(rowxcol, 2) - 1));
            

            // Handlers are attached once and stay on the process for every run of this loop.
            myProcess1.OutputDataReceived += new DataReceivedEventHandler(ProcessOutputDataHandler);
            myProcess1.ErrorDataReceived += new DataReceivedEventHandler(ProcessErrorDataHandler);

            invalid_count = 0;
            error_count = 0;
            // A break in the wait loop sets i past rowxcol, so the for loop ends after the current
            // cell's cleanup.
            for (int i = 0; i < rowxcol; i++)
            {

                // Cancellation seen between cells returns 4 directly, without storing it in
                // process_result.
                if (worker.CancellationPending)
                {
                    result = 4;
                    return result;
                }

                status_value.status_text = (i + 1).ToString() + " / " + rowxcol;
                worker.ReportProgress(0, status_value);

                // A new piece folder for each cell; it is disposed in the try and again in
                // finally.
                p_management = new piece_folder_manager(temp_path_a, false);

                try
                {

                    // Delay mode, which seek_type 2 always takes here: seeks 4 s before the target
                    // and writes 5 key frames at 1 frame per second into the piece folder.
                    if ((ji_op.jj_op_co.seek_type == 2) || (ji_op.jj_op_co.Isdelay == true))
                    {
                        capture_time_sec = start_time_sec - 4 + i * capture_interval_sec;

                        // Times at or before 0 are clamped, so early cells all start at "0.0".
                        if (capture_time_sec > 0)
                        {
                            setting_time_a = capture_time_sec.ToString("0.000");
                        }
                        else
                        {
                            setting_time_a = "0.0";
                        }

                       

                        // -skip_frame nokey decodes only key frames; outputs are named
                        // subpie001.jpeg onward, at the size from Getvideo_frame_pixels.
                        myProcess1.StartInfo.Arguments =
                         " -ss " + setting_time_a + " -skip_frame nokey -i \"" + ji_op.fileORfolder_path + "\""
                        +
                        " -y -r 1 -g 5 -vframes 5 -an " + " -s " + ji_op.Getvideo_frame_pixels() + " -f image2 -vcodec mjpeg -qscale 1 -qmin 1 -qmax 1 \""
                        + p_management.Get_folder() + Path.DirectorySeparatorChar + "subpie%03d.jpeg\"";

                       

                    }
                    else
                    {
                        // Plain mode: seek straight to the cell time and write one frame into
                        // temp_path_a.
                        capture_time_sec = start_time_sec + i * capture_interval_sec;

                        

                        setting_time_a = capture_time_sec.ToString("0.000");

                        // Parsed back from the three-decimal text so the file name carries the
                        // same time as the -ss value.
                        capture_time_sec = float.Parse(setting_time_a);

                        // Name example: item 2, first cell, 14.98 s gives
                        // pie002000001000000014.98.jpeg; the "000" slot matches the rate slot used
                        // by interval mode.
                        myProcess1.StartInfo.Arguments =
                        " -ss " + setting_time_a + " -i \"" + ji_op.fileORfolder_path + "\"" + "  -y -s " + ji_op.Getvideo_frame_pixels() + " -vframes 1 -f image2 -vcodec mjpeg -qscale 1 -qmin 1 -qmax 1 \""
                        + temp_path_a + Path.DirectorySeparatorChar + "pie" + ji_op.listview_item_number.ToString("D3") + (i + 1).ToString("D6") + "000" + capture_time_sec.ToString("000000.00") + ".jpeg\"";
                    }


                    myProcess1.Start();
                    // Reading starts after Start; the handlers then run as lines arrive, apart
                    // from this thread.
                    myProcess1.BeginOutputReadLine();
                    myProcess1.BeginErrorReadLine();

                    loop_count = 0;

                    // Polls every 500 ms so cancellation and the counters are checked while the
                    // converter works.
                    while (myProcess1.WaitForExit(500) == false)
                    {
                        if (worker.CancellationPending)
                        {
                            // Kill, store code 4 and leave the wait; the cell's folder is still
                            // handled below.
                            myProcess1.Kill(); 
                            i = (int)rowxcol + 10;
                            this.return_value(4);
                            break;
                        }


                        // The stall and warning limits apply only when IsautoNext is on; otherwise
                        // the loop waits until the process ends or is cancelled.
                        if (ji_op.IsautoNext)
                        {
                            if (invalid_count > 200)
                            {
                                myProcess1.Kill();

                                i = (int)rowxcol + 10;
                                this.return_value(5);
                                break;
                            }
                            else if (error_count > 200)
                            {
                                myProcess1.Kill();

                                i = (int)rowxcol + 10;
                                this.return_value(6);
                                break;
                            }
                            else if (loop_count > 200)
                            {
                                myProcess1.Kill();

                                i = (int)rowxcol + 10;
                                this.return_value(7);
                                break;
                            }


                            // Counts silent waits; the handlers reset it on each line.
                            loop_count++;
                        }
                    }

                    // Reads are cancelled before Close, as BeginOutputReadLine and
                    // BeginErrorReadLine are called again for the next cell.
                    myProcess1.CancelErrorRead();
                    myProcess1.CancelOutputRead(); 
                    myProcess1.Close();


                    if ((ji_op.jj_op_co.seek_type == 2) || (ji_op.jj_op_co.Isdelay == true))
                    {
                        capture_time_delay_sec = float.Parse(setting_time_a) + 5; //delayが5秒後のファイル名
                        // The name uses the seek time plus 5 s in the same pie pattern as plain
                        // mode; movepicture receives it.
                        p_management.movepicture(@"pie" + ji_op.listview_item_number.ToString("D3") + (i + 1).ToString("D6") + "000" + capture_time_delay_sec.ToString("000000.00") + ".jpeg");
                    }

                    p_management.Dispose();

                   
                }
                finally
                {
                    // Runs even when an exception leaves the try.
                    if (p_management != null)
                        ((IDisposable)p_management).Dispose();
                }

                
            }


            // Normal end: a stored break code, a warning code, or 2.
            result = return_value(2);

            return result;
        }
        /// <summary>
        /// Counts only two specific decoder messages; the silence counter is reset before the empty
        /// check, so even empty lines count as activity.
        /// </summary>
        private static void ProcessErrorDataHandler(object sender, DataReceivedEventArgs outLine)
        {


            
            loop_count = 0;

            if (!String.IsNullOrEmpty(outLine.Data))
            {


                // Matches are case-insensitive; the running count is shown with the line in
                // status_text2.
                if (Regex.IsMatch(outLine.Data, "Invalid and inefficient vfw-avi packed B frames detected", RegexOptions.IgnoreCase) == true)
                {
                    redirect_value = 5;
                    invalid_count++;
                    
                    status_value.status_text2 = outLine.Data + " ("+invalid_count+"回目)";
                    worker.ReportProgress(0, status_value);
                }
                else if (Regex.IsMatch(outLine.Data, "Error while decoding stream", RegexOptions.IgnoreCase) == true)
                {
                    redirect_value = 6;
                    error_count++;
                    status_value.status_text2 = outLine.Data + " (" + error_count + "回目)";

                    worker.ReportProgress(0, status_value);
                }

            }
        }
        /// <summary>
        /// Interval-mode handler: progress lines go to status_text with the estimated total, and
        /// any line containing "Invalid " or "Error" counts as a warning.
        /// </summary>
        private static void ProcessErrorDataHandler_interval(object sender, DataReceivedEventArgs outLine)
        {


            Match matchframe = null;
            loop_count = 0;

            if (!String.IsNullOrEmpty(outLine.Data))
            {
                // Matches the converter's progress line up to the fps figure, for example "frame=
                // 12 fps=3 ".
                matchframe = Regex.Match(outLine.Data, @"^frame=.+ fps= *\d+ ", RegexOptions.IgnoreCase);

                if (matchframe.Success == true)
                {
                    status_value.status_text = matchframe.Value + "(/≒" + maisuu + ")";
                        worker.ReportProgress(0, status_value);
                }
                else if (Regex.IsMatch(outLine.Data, @"Invalid ", RegexOptions.IgnoreCase) == true)
                {
                    redirect_value = 5;
                    invalid_count++;

                    status_value.status_text2 = outLine.Data + " (" + invalid_count + "回目)";
                    worker.ReportProgress(0, status_value);
                }
                else if (Regex.IsMatch(outLine.Data, "Error", RegexOptions.IgnoreCase) == true)
                {
                    redirect_value = 6;
                    error_count++;
                    status_value.status_text2 = outLine.Data + " (" + error_count + "回目)";

                    worker.ReportProgress(0, status_value);
                }
                
            }
        }


        /// <summary>
        /// Standard output lines are shown in status_text3 and also reset the silence counter.
        /// </summary>
        private static void ProcessOutputDataHandler(object sender, DataReceivedEventArgs outLine)
        {
           
            loop_count = 0;
            if (! String.IsNullOrEmpty(outLine.Data))
            {
                status_value.status_text3 = outLine.Data;
                worker.ReportProgress(0, status_value);
            }
        }

        /// <summary>
        /// One converter run that writes frames at rate framebairitu across the chosen span;
        /// returns the code from return_value.
        /// </summary>
        private int sub_interval_time_type()
        {
            
            int result;
            
            string framebairitu = null;
            float framebairitu_value;
            float capture_interval_sec;
            float a;
            string setting_time_b=null;
            string setting_time_a = null;

            setting_time_b = null;

            invalid_count = 0;
            error_count = 0;
            loop_count = 0;

            // Automatic rate: about one frame per cell spacing scaled by jyousuu, in tenths of a
            // frame per second between 0.1 and 10.
            if (ji_op.jj_op_co.seek_type == 2 || ji_op.jj_op_co.Isautofrequency == true)
            {
                // With one cell the divisor is 0: a positive span gives infinity and takes the 0.1
                // branch.
                capture_interval_sec = video_play_length_sec / (rowxcol - 1);
                if (capture_interval_sec >= 10 * jyousuu)
                {
                    framebairitu = "0.1";
                }
                else if (capture_interval_sec <= 0.1)
                {
                    framebairitu = "10.0";
                }
                else
                {
                    // Rounded up to a tenth: 4 s spacing with jyousuu 1 gives ceil(10 / 4) / 10 =
                    // 0.3 frames per second, stored as "0.30".
                    a = (float)(Math.Ceiling((float)(10.0 * jyousuu / capture_interval_sec)) / 10);
                    framebairitu = a.ToString("0.00");
                }
            }
            else
            {
                // intervaltime_from_fps gives the interval in seconds; -r takes its rate.
                framebairitu = (1 / float.Parse(ji_op.intervaltime_from_fps())).ToString("0.##");
            }

            if (video_play_length_sec < 0)
            {
                maisuu = "0 たぶん､開始･終了時間の設定が間違っています。";
            }
            else
            {
                // Estimate shown with progress: 40 s at 0.3 per second plus 2 gives 14.
                a = video_play_length_sec * float.Parse(framebairitu) + 2;
                maisuu = a.ToString("0");
            }

            setting_time_b = "";
            // -t limits the output to the span only when an end offset is set; with none, the run
            // goes to the end of the file.
            if (last_time_sec != 0)
            {
                setting_time_b = " -t " + video_play_length_sec.ToString("0.###");
            }
            setting_time_a = "";
            if (start_time_sec != 0)
            {
                // This -ss is placed after -i, so it applies on the output side.
                setting_time_a = " -ss " + start_time_sec.ToString("0.###");
            }


            // Rate times ten fills the three-digit slot of the name: 0.3 gives "003", 10.0 gives
            // "100".
            framebairitu_value = float.Parse(framebairitu) * 10;
            
            // The converter's %06d counter numbers the frames, so item 2 at 0.3 fps from 30 s
            // gives names like pie002000001003000030.00.jpeg.
            myProcess1.StartInfo.Arguments =
                        " -i \"" + ji_op.fileORfolder_path + "\""
                        +
                        " -y "
                        + setting_time_a + " -r " + framebairitu + setting_time_b
                         + " -s " + ji_op.Getvideo_frame_pixels() + " -f image2 -vcodec mjpeg -qscale 1 -qmin 1 -qmax 1 \"" + temp_path_a
                         + Path.DirectorySeparatorChar + "pie" + ji_op.listview_item_number.ToString("D3") + @"%06d"
                         + framebairitu_value.ToString("000")
                         + start_time_sec.ToString("000000.00")
                         + ".jpeg\"";
            



            // Standard error goes to the interval handler, which also reports frame progress.
            myProcess1.OutputDataReceived += new DataReceivedEventHandler(ProcessOutputDataHandler);
            myProcess1.ErrorDataReceived += new DataReceivedEventHandler(ProcessErrorDataHandler_interval);


            myProcess1.Start();
            myProcess1.BeginOutputReadLine();
            myProcess1.BeginErrorReadLine();

            // Same polling as per-cell mode, but a break here ends the single run.
            while (myProcess1.WaitForExit(500) == false)
            {
                if (worker.CancellationPending)
                {
                    myProcess1.Kill(); 
                    this.return_value(4);
                    break;
                }
 
                if (ji_op.IsautoNext)
                {
                    if (invalid_count > 200)
                    {
                        myProcess1.Kill();

                        this.return_value(5);
                        break;
                    }
                    else if (error_count > 200)
                    {
                        myProcess1.Kill();

                        this.return_value(6);
                        break;
                    }
                    else if (loop_count > 200)
                    {
                        myProcess1.Kill();

                        this.return_value(7);
                        break;
                    }

                    loop_count++;
                }
            }


            myProcess1.CancelErrorRead();
            myProcess1.CancelOutputRead(); 
            myProcess1.Close();


            // Stored break code, warning code, or 2 for a normal end.
            result = return_value(2);

            return result;
        }

    }
}
