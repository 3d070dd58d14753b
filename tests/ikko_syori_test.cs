/*
 * Runs Form1.ikko_syori straight on the test thread, with no worker run, once for each kind of
 * input. The inputs are an image folder, a folder holding a saved file_info.xml, a folder with no
 * images, non-video files, videos under each seek setting, a repeated run, a start past the end,
 * and a cancel raised before the call. ReportProgress still reaches the list outside a run, so the
 * assertions read the row texts and the files written beside the input.
 */
using System.Linq;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;
using Xunit;

namespace movie2thumbpic_ver4.tests
{
    /// <summary>
    /// Each kind of input through the window's per-row method.
    /// </summary>
    public class ikko_syori_test : IClassFixture<sozai>
    {
        private readonly sozai sozai;

        public ikko_syori_test(sozai s)
        {
            sozai = s;
        }

        [Fact]
        public void folder_of_images_becomes_sheet_with_caption_and_its_temp_folder_goes()
        {
            // The folder is named so the check can show that the sheet is named after it, as
            // trip.jpg in the parent folder.
            string folder = Path.Combine(sozai.folder(), "trip");
            Directory.CreateDirectory(folder);
            sozai.images(folder, 5);
            Form1 form = sozai.window(folder);

            // True means the row finished and was not cancelled.
            Assert.True(form.ikko_syori(0, folder));

            Assert.Equal(Path.Combine(Path.GetDirectoryName(folder), "trip.jpg"), Path.GetFullPath(sozai.result(form)));
            using (Bitmap sheet = new Bitmap(sozai.result(form)))
            {
                // 2×2 cells of 100×75, padding 10, margin 5, top caption 40
                Assert.Equal(new Size(225, 215), sheet.Size);
                // Scans the 40-pixel band under the top border for a dark pixel. Finding one shows
                // that the top caption was drawn.
                bool moji = false;
                for (int x = 10; x < 215; x++) for (int y = 10; y < 50; y++) moji |= sheet.GetPixel(x, y).R < 100;
                Assert.True(moji);
            }
            // Nothing may be left inside the image folder after the run.
            Assert.Empty(Directory.GetDirectories(folder));
        }

        /// <summary>
        /// Each case gives the saved name, the file that should be written, and its image format. A
        /// name without an extension gets ".jpg" and JPEG.
        /// </summary>
        [Theory]
        [InlineData("saved.png", "saved.png", "Png")]
        [InlineData("saved.bmp", "saved.bmp", "Bmp")]
        [InlineData("saved.gif", "saved.gif", "Gif")]
        [InlineData("saved.jpeg", "saved.jpeg", "Jpeg")]
        [InlineData("saved", "saved.jpg", "Jpeg")]
        public void folder_with_file_info_gets_its_saved_name_back_in_the_format_of_its_extension(string saved, string written, string format)
        {
            string folder = sozai.folder();
            sozai.images(folder, 3);
            caption_text info = new caption_text();
            info.absolute_filename = Path.Combine(folder, saved);
            info.top_caption_text = "kept";
            info.top_caption_height = 20;
            // file_info.xml beside the images sets the sheet's name and its top caption.
            using (FileStream fs = new FileStream(Path.Combine(folder, "file_info.xml"), FileMode.Create))
            {
                new XmlSerializer(typeof(caption_text)).Serialize(fs, info);
            }
            Form1 form = sozai.window(folder);

            form.ikko_syori(0, folder);

            Assert.Equal(Path.Combine(folder, written), sozai.result(form));
            using (Image sheet = Image.FromFile(sozai.result(form)))
            {
                // The height comes from 20 + 20 + 150 + 5 = 195, which shows that the caption
                // height of 20 from the file was used.
                Assert.Equal(new Size(225, 195), sheet.Size);
                Assert.Equal(format, new ImageFormatConverter().ConvertToString(sheet.RawFormat));
            }
        }

        [Fact]
        public void folder_without_images_says_so()
        {
            string folder = sozai.folder();
            // A text file alone is not a usable image, so piece_select finds nothing.
            File.WriteAllText(Path.Combine(folder, "t.txt"), "text");
            Form1 form = sozai.window(folder);

            form.ikko_syori(0, folder);

            Assert.Equal("no images", sozai.result(form));
        }

        [Fact]
        public void still_image_and_text_file_are_not_videos()
        {
            string folder = sozai.folder();
            sozai.images(folder, 1);
            File.WriteAllText(Path.Combine(folder, "t.txt"), "text");

            // Both files exist, but neither is a video, so each takes the last branch of
            // ikko_syori.
            foreach (string name in new string[] { "p0.png", "t.txt" })
            {
                Form1 form = sozai.window(Path.Combine(folder, name));
                form.ikko_syori(0, Path.Combine(folder, name));
                Assert.Equal("not a video", sozai.result(form));
            }
        }

        /// <summary>
        /// The expected texts are the duration and codec as the converter reports them. The mp4
        /// case leaves the bitrate ratio unchecked.
        /// </summary>
        [Theory]
        [InlineData("a.avi", "00:00:20.01", "mpeg4 (Simple Profile) (FMP4 / 0x34504D46)", "1.0233")]
        [InlineData("h.mp4", "00:00:20.00", "h264 (High) (avc1 / 0x31637661)", null)]
        public void video_details_are_read_from_the_converter(string name, string duration, string type, string ratio)
        {
            string video = Path.Combine(sozai.folder(name), name);
            Form1 form = sozai.window(video);
            // A 1×2 grid keeps the run short.
            form.setting.row = 1;
            form.setting.col = 2;

            form.ikko_syori(0, video);

            // Checks columns 1 to 4: duration, type, a 320×240 frame size and a DAR of 1.3333.
            row_texts(form, duration, type, "320x240", "1.3333");
            if (ratio != null) Assert.Equal(ratio, form.listView1.Items[0].SubItems[5].Text);
            Assert.True(File.Exists(sozai.result(form)));
        }

        private static void row_texts(Form1 form, params string[] texts)
        {
            for (int i = 0; i < texts.Length; i++) Assert.Equal(texts[i], form.listView1.Items[0].SubItems[i + 1].Text);
        }

        /// <summary>
        /// Each case gives the seek type, the delay flag, the interval index, and the allowed range
        /// of extracted frames.
        /// </summary>
        [Theory]
        [InlineData(0, false, 0, 4, 4)]
        [InlineData(0, true, 0, 4, 4)]
        [InlineData(1, false, 1, 9, 12)]
        [InlineData(2, false, 0, 4, 4)]
        public void video_becomes_sheet_in_each_seek_type(int seek_type, bool delay, int interval_index, int min_frames, int max_frames)
        {
            string folder = sozai.folder("a.avi");
            Form1 form = sozai.window(Path.Combine(folder, "a.avi"));
            form.setting.seek_type = seek_type;
            form.setting.Isdelay = delay;
            form.setting.interval_time_combo_index = interval_index;
            // The frame folder is kept so its frames can be counted. It is the only subfolder next
            // to the video.
            form.setting.Istempfolderkeep = true;

            Assert.True(form.ikko_syori(0, Path.Combine(folder, "a.avi")));

            Assert.Equal(Path.Combine(folder, "a.jpg"), sozai.result(form));
            using (Image sheet = Image.FromFile(sozai.result(form)))
            {
                // The sheet size is the same for every seek type, four 100×75 cells, even when
                // more frames were extracted.
                Assert.Equal(new Size(225, 215), sheet.Size);
            }
            int frames = Directory.GetFiles(Directory.GetDirectories(folder)[0], "pie*.jpeg").Length;
            Assert.InRange(frames, min_frames, max_frames);
        }

        [Fact]
        public void one_cell_sheet_takes_its_frame_at_the_start()
        {
            string folder = sozai.folder("a.avi");
            Form1 form = sozai.window(Path.Combine(folder, "a.avi"));
            form.setting.row = 1;
            form.setting.col = 1;
            form.setting.Istempfolderkeep = true;

            form.ikko_syori(0, Path.Combine(folder, "a.avi"));

            using (Image sheet = Image.FromFile(sozai.result(form)))
            {
                // The size follows from 2 × 10 + 100 = 120 wide and 20 + 40 + 75 = 135 high.
                Assert.Equal(new Size(120, 135), sheet.Size);
            }
            // The one frame has number 000001, rate part 000 and time 000000.00, so it was taken
            // at time zero.
            Assert.Equal(new string[] { "pie000000001000000000.00.jpeg" }, Directory.GetFiles(Directory.GetDirectories(folder)[0], "pie*.jpeg").Select(Path.GetFileName).ToArray());
        }

        [Fact]
        public void mpeg1_video_takes_its_length_from_the_player_stand_in()
        {
            string video = Path.Combine(sozai.folder("m.mpg"), "m.mpg");
            Form1 form = sozai.window(video);

            form.ikko_syori(0, video);

            Assert.Equal("mpeg1", form.listView1.Items[0].SubItems[2].Text);
            Assert.True(new FileInfo(sozai.result(form)).Length > 0);
        }

        [Fact]
        public void second_run_on_same_video_writes_a_numbered_sheet_beside_the_first()
        {
            string folder = sozai.folder("a.avi");
            Form1 form = sozai.window(Path.Combine(folder, "a.avi"));

            form.ikko_syori(0, Path.Combine(folder, "a.avi"));
            // Both runs use row 0, so the result column holds the second run's path.
            form.ikko_syori(0, Path.Combine(folder, "a.avi"));

            Assert.Equal(Path.Combine(folder, "a(1).jpg"), sozai.result(form));
            Assert.True(new FileInfo(Path.Combine(folder, "a.jpg")).Length > 0);
            Assert.True(new FileInfo(Path.Combine(folder, "a(1).jpg")).Length > 0);
            // Only the video and the two sheets remain, with no frame folder or other file.
            Assert.Equal(new string[] { "a(1).jpg", "a.avi", "a.jpg" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n).ToArray());
        }

        [Fact]
        public void start_past_the_end_gives_the_play_length_message_and_no_sheet()
        {
            string folder = sozai.folder("a.avi");
            Form1 form = sozai.window(Path.Combine(folder, "a.avi"));
            // Thirty seconds is past the end of the test video, so extraction returns code 3.
            form.setting.start_time = "00:00:30.00";

            Assert.True(form.ikko_syori(0, Path.Combine(folder, "a.avi")));

            Assert.StartsWith("invalid play length", sozai.result(form));
            // No sheet is written and no file is added beside the video.
            Assert.Equal(new string[] { Path.Combine(folder, "a.avi") }, Directory.GetFiles(folder));
        }

        [Fact]
        public void cancel_ends_the_run_without_a_sheet()
        {
            string folder = sozai.folder("a.avi");
            Form1 form = sozai.window(Path.Combine(folder, "a.avi"));
            // CancelAsync outside a run still raises CancellationPending, so ikko_syori returns
            // false at its first check after extraction.
            form.backgroundWorker1.CancelAsync();

            Assert.False(form.ikko_syori(0, Path.Combine(folder, "a.avi")));

            Assert.Equal(new string[] { Path.Combine(folder, "a.avi") }, Directory.GetFiles(folder));
            // The frame folder is removed when the using block is left through the early return.
            Assert.Empty(Directory.GetDirectories(folder));
        }
    }
}
