/*
 * Holds the saved settings as public fields, which XmlSerializer fills by name from setting.xml.
 * The window reads it once, and every row builds its run options from the current field values.
 */
namespace movie2thumbpic_ver4
{
    /// <summary>
    /// The saved settings, read with XmlSerializer from setting.xml beside the program.
    /// jikkou_option_const copies each field for a run.
    /// </summary>
    public class Setting_data
    {
        public string ffmpeg_path;
        public string background_path;
        public bool Isbackgraoundfit;
        public string temp_path;
        public bool Istempfolderkeep;
        public string savefolder_path;
        /// <summary>
        /// Grid size of the sheet. The tests use 1×2 and 1×1 to get sheets with two cells and one
        /// cell.
        /// </summary>
        public uint col;
        public uint row;
        /// <summary>
        /// True sizes the cells from the canvas, false from the thumbnail size. ISuse_canvas_width
        /// and ISuse_thumbnail_width then choose whether the width or the height is fixed.
        /// </summary>
        public bool IScanvasNOTthumbnail;
        public bool ISuse_canvas_width;
        public uint canvas_size_w;
        public uint canvas_size_h;
        public bool ISuse_thumbnail_width;
        public uint thumbnail_size_w;
        public uint thumbnail_size_h;
        public uint padding_size;
        public uint margin_size;
        /// <summary>
        /// Times written like "00:00:30.00". A start past the video's end makes extraction return
        /// code 3, and no sheet is made.
        /// </summary>
        public string start_time;
        public string last_time;
        /// <summary>
        /// The tests run types 0, 1 and 2. Type 1 with interval index 1 yields 9 to 12 frames for
        /// four cells, and the others yield 4.
        /// </summary>
        public int seek_type;
        public int interval_time_combo_index;
        public bool Isdelay;
        public bool Isautofrequency;
        public bool Istimesubtitlesdraw;
        public bool Istimesubtitles_add_edge;
        public int timesubtitles_align_combo_index;
        public int timesubtitles_place_combo_index;
        public string timesubtitles_font_te;
        public float timesubtitles_font_size;
        public string timesubtitles_font_color;
        public uint timesubtitles_font_style;
        public bool IStop_caption;
        public string top_caption_text;
        public uint top_caption_height;
        public bool ISbottom_caption;
        public string bottom_caption_text;
        public uint bottom_caption_height;
        public string top_font_te;
        public float top_font_size;
        public string top_font_color;
        public uint top_font_style;
        public string bottom_font_te;
        public float bottom_font_size;
        public string bottom_font_color;
        public uint bottom_font_style;
        public string syosiki;
        public uint aspectratio_combo_index;
        public float bairitu;
        public float sikiiti;
    }
}
