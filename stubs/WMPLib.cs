// Stand-in for Windows Media Player's ActiveX control (AxWMPLib) and its type library (WMPLib),
// which no machine here has. It holds only what the program calls and reads the media's details
// with TagLibSharp.
using System.Windows.Forms;

namespace WMPLib
{
    public interface IWMPMedia
    {
        double duration { get; }
        int imageSourceWidth { get; }
        int imageSourceHeight { get; }
    }
}

namespace AxWMPLib
{
    public class AxWindowsMediaPlayer : Control
    {
        public WMPLib.IWMPMedia newMedia(string url)
        {
            return new media(url);
        }

        private class media : WMPLib.IWMPMedia
        {
            private readonly TagLib.Properties properties;

            public media(string url)
            {
                using (TagLib.File file = TagLib.File.Create(url))
                {
                    properties = file.Properties;
                }
            }

            public double duration { get { return properties.Duration.TotalSeconds; } }
            public int imageSourceWidth { get { return properties.VideoWidth; } }
            public int imageSourceHeight { get { return properties.VideoHeight; } }
        }
    }
}
