using System;
using System.Windows.Forms;

namespace movie2thumbpic_ver4
{
    static class Program
    {
        /// <summary>
        /// The arguments are the first rows of the list: videos or folders of images.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1(args));
        }
    }
}
