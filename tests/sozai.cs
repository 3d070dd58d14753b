/*
 * Builds the shared test material. The constructor makes a unique temp folder and runs ffmpeg
 * there three times to create short test videos. folder then copies chosen inputs into a fresh
 * subfolder for each test, and images writes PNG frames into a folder. window builds a Form1 with
 * a small 2×2 layout, result reads that window's first list row, and Dispose removes everything.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace movie2thumbpic_ver4.tests
{
    /// <summary>
    /// Short inputs made once with ffmpeg (testsrc), each test's own folder, and the window.
    /// </summary>
    public class sozai : IDisposable
    {
        public string dir = Path.Combine(Path.GetTempPath(), "thumbsheet_sozai_" + Guid.NewGuid().ToString("N"));

        public sozai()
        {
            Directory.CreateDirectory(dir);
            ffmpeg("-f lavfi -i testsrc=duration=20:size=320x240:rate=25 -f lavfi -i sine=duration=20 -c:a mp2 a.avi");
            ffmpeg("-f lavfi -i testsrc=duration=20:size=320x240:rate=25 -c:v libx264 -pix_fmt yuv420p -colorspace bt709 -color_primaries bt709 -color_trc bt709 h.mp4");
            ffmpeg("-f lavfi -i testsrc=duration=10:size=352x240:rate=25 -c:v mpeg1video m.mpg");
        }

        private void ffmpeg(string args)
        {
            // -y lets ffmpeg overwrite an existing output, and the working directory makes the
            // bare output names land in dir; WaitForExit blocks until the file is written.
            using (Process p = Process.Start(new ProcessStartInfo("/usr/bin/ffmpeg", "-loglevel error -y " + args) { WorkingDirectory = dir, UseShellExecute = false }))
            {
                p.WaitForExit();
            }
        }

        /// <summary>
        /// A new folder for one test, with a copy of the named inputs.
        /// </summary>
        public string folder(params string[] names)
        {
            string f = Path.Combine(dir, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(f);
            // Each name must already exist in dir, since File.Copy throws otherwise.
            foreach (string name in names) File.Copy(Path.Combine(dir, name), Path.Combine(f, name));
            return f;
        }

        public static void images(string folder, int count)
        {
            for (int i = 0; i < count; i++)
            {
                using (Bitmap b = new Bitmap(160, 120))
                {
                    // The red channel grows by 40 per image: i=0 gives 0 and i=6 gives 240, while
                    // i=7 would give 280, which FromArgb rejects, so count stays at most 7.
                    using (Graphics g = Graphics.FromImage(b)) g.Clear(Color.FromArgb(40 * i, 90, 200));
                    b.Save(Path.Combine(folder, "p" + i + ".png"), ImageFormat.Png);
                }
            }
        }

        /// <summary>
        /// The window with one row for path, thumbnail mode 100 wide, 2×2, frames kept out of the
        /// program folder.
        /// </summary>
        public static Form1 window(string path)
        {
            Form1 form = new Form1(new string[] { path });
            form.setting.col = 2;
            form.setting.row = 2;
            form.setting.thumbnail_size_w = 100;
            // Frames are written beside the input copy, inside that test's own folder.
            form.setting.temp_path = Path.GetDirectoryName(path);
            return form;
        }

        public static string result(Form1 form)
        {
            // Column 6 of the first row holds the outcome the tests check.
            return form.listView1.Items[0].SubItems[6].Text;
        }

        public void Dispose()
        {
            // The recursive delete also removes every per-test folder under dir.
            Directory.Delete(dir, true);
        }
    }
}
