namespace movie2thumbpic_ver4
{
    /// <summary>
    /// The name and captions of one sheet, saved as file_info.xml in its frame folder so that the
    /// folder can be made into the same sheet again.
    /// </summary>
    public class caption_text
    {
        public string absolute_filename;
        public string display_aspect_ratio;

        public bool IStop_caption;
        public string top_caption_text;
        public uint top_caption_height;
        public string top_font_te;
        public float top_font_size;
        public string top_font_color;
        public uint top_font_style;

        public bool ISbottom_caption;
        public string bottom_caption_text;
        public uint bottom_caption_height;
        public string bottom_font_te;
        public float bottom_font_size;
        public string bottom_font_color;
        public uint bottom_font_style;
    }
}
