/*
 * Builds the main window, which reads its settings from setting.xml beside the assembly and turns
 * each list row (a video file or a folder of images) into a thumbnail sheet, one row after another
 * on a BackgroundWorker. Start copies the row paths into an array and hands it to DoWork, which
 * calls ikko_syori for each index. ikko_syori reports back through ReportProgress, using the row
 * index as the progress value. ProgressChanged then writes into the list on the window's thread
 * and picks the column by the type of the state object. The constructor sets the static worker and
 * Status_value of custum_process2, so a window must exist before any frames are extracted. Cancel
 * only raises CancellationPending, and the row loop and ikko_syori check it between steps.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace movie2thumbpic_ver4
{
    /// <summary>
    /// The main window: one row per input (command line or dropped files and folders), Start and
    /// Cancel, and the three status lines. Start runs every row on backgroundWorker1.
    /// </summary>
    public class Form1 : Form
    {
        /// <summary>
        /// Read once in the constructor. Each ikko_syori call builds fresh options from it, so a
        /// field changed after construction (as the tests do) takes effect on the next row.
        /// </summary>
        public Setting_data setting;
        /// <summary>
        /// Column 0 is the path. Subitems 1 to 5 hold the video details and subitem 6 the result
        /// text.
        /// </summary>
        public ListView listView1;
        public CheckBox autonext_check;
        /// <summary>
        /// Its CancellationPending flag is the single cancel signal, read by the row loop and by
        /// ikko_syori.
        /// </summary>
        public BackgroundWorker backgroundWorker1;
        private Button start_button;
        private Button cancel_button;
        /// <summary>
        /// Three labels for the three texts of Status_value. Label 0 also gets the final done,
        /// cancelled or error text.
        /// </summary>
        private Label[] status_labels;
        private AxWMPLib.AxWindowsMediaPlayer axWindowsMediaPlayer1;
        private custum_tooltip tooltip;

        public Form1(string[] args)
        {
            FlowLayoutPanel panel;

            // The path is built from the assembly's folder, not the working directory. If the file
            // is missing, FileStream throws FileNotFoundException and the window is never built.
            using (FileStream fs = new FileStream(Path.Combine(Path.GetDirectoryName(typeof(Form1).Assembly.Location), "setting.xml"), FileMode.Open, FileAccess.Read))
            {
                setting = (Setting_data)new XmlSerializer(typeof(Setting_data)).Deserialize(fs);
            }

            Text = "thumbsheet";
            Width = 900;
            Height = 400;

            listView1 = new ListView();
            listView1.Dock = DockStyle.Fill;
            listView1.View = View.Details;
            listView1.FullRowSelect = true;
            listView1.AllowDrop = true;
            // The order of these seven names fixes the subitem indices that ProgressChanged writes
            // to: 1 duration through 5 bitrate ratio, and 6 result.
            foreach (string column in new string[] { "path", "duration", "type", "size", "DAR", "bitrate ratio", "result" })
            {
                listView1.Columns.Add(column, 120);
            }
            listView1.DragEnter += listView1_DragEnter;
            listView1.DragDrop += listView1_DragDrop;

            start_button = new Button();
            start_button.Text = "Start";
            start_button.Click += start_button_Click;
            cancel_button = new Button();
            cancel_button.Text = "Cancel";
            cancel_button.Click += cancel_button_Click;
            autonext_check = new CheckBox();
            autonext_check.Text = "auto next";

            panel = new FlowLayoutPanel();
            panel.Dock = DockStyle.Top;
            panel.Height = 32;
            panel.Controls.AddRange(new Control[] { start_button, cancel_button, autonext_check });

            axWindowsMediaPlayer1 = new AxWMPLib.AxWindowsMediaPlayer();
            axWindowsMediaPlayer1.Visible = false;

            Controls.Add(listView1);
            Controls.Add(panel);
            Controls.Add(axWindowsMediaPlayer1);
            // Three labels, one per Status_value field. Each is docked to the bottom, so they
            // stack there.
            status_labels = new Label[3];
            for (int i = 0; i < status_labels.Length; i++)
            {
                status_labels[i] = new Label();
                status_labels[i].Dock = DockStyle.Bottom;
                Controls.Add(status_labels[i]);
            }

            tooltip = new custum_tooltip();
            tooltip.SetToolTip(listView1, "Drop videos or folders of images here.");
            tooltip.SetToolTip(start_button, "Make a thumbnail sheet for every row.");
            tooltip.SetToolTip(cancel_button, "Stop after the converter's current step.");
            tooltip.SetToolTip(autonext_check, "Give up on a video after many decoder errors or 100 s without output, and go on to the next.");

            backgroundWorker1 = new BackgroundWorker();
            backgroundWorker1.WorkerReportsProgress = true;
            backgroundWorker1.WorkerSupportsCancellation = true;
            backgroundWorker1.DoWork += backgroundWorker1_DoWork;
            backgroundWorker1.ProgressChanged += backgroundWorker1_ProgressChanged;
            backgroundWorker1.RunWorkerCompleted += backgroundWorker1_RunWorkerCompleted;
            // Set before any row runs: frame extraction in custum_process2 reads the worker and
            // the status object from these static fields.
            custum_process2.worker = backgroundWorker1;
            custum_process2.status_value = new Status_value();

            // Command-line paths become rows unchecked. A path that is neither a video nor an
            // existing folder ends as "not a video" when run.
            foreach (string arg in args)
            {
                add_item(arg);
            }
        }

        private void add_item(string path)
        {
            // Six empty subitems make sure that SubItems[1..6] exist before ProgressChanged
            // assigns into them.
            listView1.Items.Add(new ListViewItem(new string[] { path, "", "", "", "", "", "" }));
        }

        /// <summary>
        /// Makes the sheet of one row and reports its texts; returns false when the run was
        /// cancelled.
        /// </summary>
        public bool ikko_syori(int listview_item_number, string path)
        {
            // New options per row, so no value from an earlier row carries over.
            jikkou_option_realtime ji_op = new jikkou_option_realtime(new jikkou_option_const(setting));
            gazoufolsyori gazou;
            custum_process2 cp2;
            int code;

            ji_op.listview_item_number = listview_item_number;
            ji_op.fileORfolder_path = path;
            // False for a folder and for a missing path. The later branches tell those two apart
            // with Directory.Exists.
            ji_op.IsfileNOTfolder = File.Exists(path);
            ji_op.IsautoNext = autonext_check.Checked;

            using (custum_process cp = new custum_process(axWindowsMediaPlayer1))
            {
                cp.get_videoinfo(ji_op);
                // Five texts go to columns 1 to 5 through the string[] branch of ProgressChanged.
                backgroundWorker1.ReportProgress(listview_item_number, new string[] { ji_op.Getvideo_time_length(), ji_op.Getvideo_movie_type(), ji_op.Getvideo_frame_pixels(), ji_op.Getvideo_dar(), ji_op.Getvideo_t_l_rate() });

                // Only an existing file that custum_process classes as video goes to frame
                // extraction. The tests show still images and text files falling through to "not a
                // video".
                if (ji_op.IsfileNOTfolder && cp.Isfiletype_video)
                {
                    // Disposing the manager at the end of this block removes the frame folder
                    // unless the settings keep it.
                    using (piece_folder_manager p_management = new piece_folder_manager(ji_op))
                    {
                        cp2 = new custum_process2();
                        cp2.ji_op = ji_op;
                        cp2.temp_path_a = p_management.Get_folder();
                        // Return codes used here: 3 means invalid play length, 4 means cancelled
                        // (per the tests), and 5 or more still yields a sheet with the code shown.
                        code = cp2.get_video_piece_file();

                        // Checked before the code is looked at, so a cancel during extraction
                        // returns false and makes no sheet, whatever the code.
                        if (backgroundWorker1.CancellationPending) return false;

                        if (code == 3)
                        {
                            backgroundWorker1.ReportProgress(listview_item_number, "invalid play length: check the start and end times");
                            // True because the row is finished, not cancelled, so the loop goes on
                            // to the next row.
                            return true;
                        }

                        ji_op.to_xml_syosikied_captionAndfilename(cp2.temp_path_a);
                        ji_op.make_file();
                        gazou = new gazoufolsyori(cp2.temp_path_a, ji_op);
                        gazou.piece_select();
                        // For example, code 5 shows the result as "<sheet path> (5)", while codes
                        // below 5 show the bare path.
                        backgroundWorker1.ReportProgress(listview_item_number, code >= 5 ? gazou.thumbpath() + " (" + code + ")" : gazou.thumbpath());
                    }
                }
                else if (Directory.Exists(path))
                {
                    // For a folder, the names and captions are set without extracting anything,
                    // and the folder's own images become the pieces.
                    ji_op.to_syosikied_captionAndfilename();
                    ji_op.to_syosikied_captionAndfilename_for_folder();
                    gazou = new gazoufolsyori(path, ji_op);
                    // piece_select returning 0 means the folder had no usable images, so no sheet
                    // was written.
                    if (gazou.piece_select() == 0) backgroundWorker1.ReportProgress(listview_item_number, "no images");
                    else backgroundWorker1.ReportProgress(listview_item_number, gazou.thumbpath());
                }
                else
                {
                    backgroundWorker1.ReportProgress(listview_item_number, "not a video");
                }
            }

            return true;
        }

        private void start_button_Click(object sender, EventArgs e)
        {
            string[] paths;

            // RunWorkerAsync throws while a run is active, so a second click during a run does
            // nothing.
            if (backgroundWorker1.IsBusy) return;

            // The paths are copied on the window's thread because DoWork runs on another thread
            // and must not read the ListView. Rows dropped during a run are not part of it.
            paths = new string[listView1.Items.Count];
            for (int i = 0; i < paths.Length; i++)
            {
                paths[i] = listView1.Items[i].Text;
            }
            // Re-enabled in RunWorkerCompleted, however the run ends.
            start_button.Enabled = false;
            backgroundWorker1.RunWorkerAsync(paths);
        }

        private void cancel_button_Click(object sender, EventArgs e)
        {
            // Only a request. The current converter step finishes before the flag is seen.
            backgroundWorker1.CancelAsync();
        }

        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            string[] paths = (string[])e.Argument;

            for (int i = 0; i < paths.Length; i++)
            {
                // The flag is checked before each row, and a false from ikko_syori also stops the
                // loop. Setting e.Cancel makes RunWorkerCompleted report "cancelled".
                if (backgroundWorker1.CancellationPending || !ikko_syori(i, paths[i]))
                {
                    e.Cancel = true;
                    return;
                }
            }
        }

        // 一覧の書き換えはここ（ウインドウのスレッド）で行う
        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // ProgressPercentage carries the row index, not a percentage. A Status_value updates
            // the labels, a string[] fills the detail columns from 1 up, and anything else is the
            // result text for column 6.
            if (e.UserState is Status_value)
            {
                Status_value status = (Status_value)e.UserState;

                status_labels[0].Text = status.status_text;
                status_labels[1].Text = status.status_text2;
                status_labels[2].Text = status.status_text3;
            }
            else if (e.UserState is string[])
            {
                string[] details = (string[])e.UserState;

                for (int i = 0; i < details.Length; i++)
                {
                    listView1.Items[e.ProgressPercentage].SubItems[i + 1].Text = details[i];
                }
            }
            else
            {
                listView1.Items[e.ProgressPercentage].SubItems[6].Text = (string)e.UserState;
            }
        }

        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            start_button.Enabled = true;
            // An error takes priority. Cancelled is only read when the run ended without an
            // exception.
            if (e.Error != null) status_labels[0].Text = e.Error.Message;
            else status_labels[0].Text = e.Cancelled ? "cancelled" : "done";
        }

        private void listView1_DragEnter(object sender, DragEventArgs e)
        {
            // Only file-system drops are accepted. Other data shows the no-drop cursor.
            e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        private void listView1_DragDrop(object sender, DragEventArgs e)
        {
            // Each dropped path becomes a row, folders included. Rows are only appended, so
            // indices already handed to a run stay valid.
            foreach (string path in (string[])e.Data.GetData(DataFormats.FileDrop))
            {
                add_item(path);
            }
        }
    }
}
