/*
 * Balloon tooltip that appears after 1 s, stays 10 s, reappears after 0.5 s, even on inactive
 * forms.
 */
using System.Windows.Forms;

namespace movie2thumbpic_ver4
{
    public class custum_tooltip:ToolTip
    {
        public custum_tooltip():base()
        {
            this.AutoPopDelay = 10000;
            this.InitialDelay = 1000;
            this.ReshowDelay = 500;
            this.ShowAlways = true;
            this.IsBalloon = true;
        }
    }
}
