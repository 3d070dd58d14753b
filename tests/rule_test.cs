/*
 * Checks the arithmetic of the sheet size in each sizing mode and the time text taken from frame
 * names. Also checks that a cancel during a stalled conversion returns code 4, and that
 * piece_folder_manager keeps or deletes its folder according to its flag. The cancel test runs
 * mkfifo, so it needs a system where that command exists.
 */
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace movie2thumbpic_ver4.tests
{
    /// <summary>
    /// The rules that the sheet rests on.
    /// </summary>
    public class rule_test : IClassFixture<sozai>
    {
        private readonly sozai sozai;

        public rule_test(sozai s)
        {
            sozai = s;
        }

        // 160×120 images in 2×2 cells, padding 10, margin 5, top caption 40, bottom caption 30 when on
        [Theory]
        [InlineData(false, true, false, 225, 215)]// 100 wide → 100×75
        [InlineData(false, false, false, 185, 185)]// 60 high → 80×60
        [InlineData(true, true, false, 425, 365)]// canvas 425 wide → (425 − 20 − 5) / 2 = 200×150
        [InlineData(true, false, true, 431, 399)]// canvas 400 high → (400 − 20 − 40 − 30 − 5) / 2 = 152, 203×152
        public void sheet_size_follows_the_mode(bool canvas, bool use_width, bool bottom_caption, int width, int height)
        {
            string folder = sozai.folder();
            sozai.images(folder, 3);
            Form1 form = sozai.window(folder);
            form.setting.IScanvasNOTthumbnail = canvas;
            form.setting.ISuse_canvas_width = use_width;
            form.setting.ISuse_thumbnail_width = use_width;
            form.setting.thumbnail_size_h = 60;
            form.setting.canvas_size_w = 425;
            form.setting.canvas_size_h = 400;
            form.setting.ISbottom_caption = bottom_caption;
            form.setting.bottom_caption_text = "$N";

            form.ikko_syori(0, folder);

            using (Image sheet = Image.FromFile(sozai.result(form)))
            {
                Assert.Equal(new Size(width, height), sheet.Size);
            }
        }

        [Theory]
        [InlineData("pie000000001000000012.34.jpeg", "00:00:12")]// key frame or even spacing: the time itself
        [InlineData("pie000000003005000010.00.jpeg", "00:00:14")]// 0.5 fps from 10 s, third frame
        [InlineData("pie001000002100003600.00.jpeg", "01:00:00")]// 10 fps from 1 h, second frame
        [InlineData("p0.png", null)]
        public void time_text_comes_from_the_frame_name(string name, string text)
        {
            Assert.Equal(text, gazoufolsyori.jikan_text(name));
        }

        // A FIFO that nothing writes keeps the converter waiting until the cancel kills it.
        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void cancel_while_the_converter_runs_returns_the_cancel_code(int seek_type)
        {
            string folder = sozai.folder();
            string stalled = Path.Combine(folder, "stalled.avi");
            // Nothing writes to the FIFO, so the converter blocks reading it.
            Process.Start("mkfifo", "\"" + stalled + "\"").WaitForExit();
            Form1 form = sozai.window(stalled);
            form.setting.seek_type = seek_type;
            // Builds the options as ikko_syori does but sets the video info directly, without
            // reading the file. The test folder itself is the frame folder.
            jikkou_option_realtime ji_op = new jikkou_option_realtime(new jikkou_option_const(form.setting));
            ji_op.fileORfolder_path = stalled;
            ji_op.Setvideo_info(true, "00:00:20.00", "mpeg4", "320x240", "1.3333", "");
            custum_process2 cp2 = new custum_process2();
            cp2.ji_op = ji_op;
            cp2.temp_path_a = folder;
            // The cancel is raised from another thread after one second. Building the window has
            // already handed this worker to custum_process2.
            Task.Delay(1000).ContinueWith(t => form.backgroundWorker1.CancelAsync());

            Assert.Equal(4, cp2.get_video_piece_file());
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void temp_folder_is_kept_or_removed(bool keep)
        {
            string folder;
            using (piece_folder_manager p_management = new piece_folder_manager(sozai.folder(), keep))
            {
                // Get_folder with a prefix creates the folder. The parameterless call then returns
                // the same path.
                folder = p_management.Get_folder("sub");
                Assert.Equal(folder, p_management.Get_folder());
                Assert.StartsWith("sub", Path.GetFileName(folder));
                File.WriteAllText(Path.Combine(folder, "x.jpeg"), "x");
                // Disposed here and again by the using block, so a second Dispose must not throw.
                p_management.Dispose();
            }

            // The folder outlives disposal only when the keep flag is true.
            Assert.Equal(keep, Directory.Exists(folder));
        }
    }
}
