/*
 * Builds a run-time option set from a Setting_data object. The constructor copies each setting
 * into a public field of the same or a similar name, and it passes the ffmpeg, background and temp
 * paths through currentpath, so relative or empty entries become paths under the executable's
 * folder. The save folder and all other values are copied unchanged, and file_type starts empty.
 */
namespace movie2thumbpic_ver4
{
	public class jikkou_option_const
	{
		public string ffmpeg_path = "";
		public string background_path = "";
		public bool Isbackgraoundfit;
		public string temp_path;
		public bool Istempfolderkeep;
		public string savefolder_path;
		public uint col;
		public uint row;
		public bool IScanvasNOTthumbnail;
		public bool ISuse_canvas_width;
		public uint canvas_size_w;
		public uint canvas_size_h;
		public bool ISuse_thumbnail_width;
		public uint thumbnail_size_w;
		public uint thumbnail_size_h;
		public uint padding_size = 0;
		public uint margin_size = 0;
		public string start_time;
		public string last_time;
		public int seek_type = 0;
		public int select_index;
		public int interval_time_sec;
		public bool Isdelay;
		public bool Isautofrequency;
		public string file_type;
		public bool Istimesubtitlesdraw;
		public bool Istimesubtitles_add_edge;
		public int timesubtitles_align_combo_index;
		public int timesubtitles_place_combo_index;
		public string timesubtitles_font_te = "";
		public float timesubtitles_font_size = 10;
		public string timesubtitles_font_color = "";
		public uint timesubtitles_font_style;
		public bool IStop_caption;
		public string top_caption_text;
		public uint top_caption_height;
		public bool ISbottom_caption;
		public string bottom_caption_text;
		public uint bottom_caption_height;
		public string top_font_te = "";
		public float top_font_size = 1;
		public string top_font_color = "";
		public uint top_font_style = 0;
		public string bottom_font_te = "";
		public float bottom_font_size = 1;
		public string bottom_font_color = "";
		public uint bottom_font_style = 0;
		public string syosiki;
		public uint aspectratio_combo_index;
		public float bairitu;
		public float sikiiti = 1;
		/// <summary>
		/// Returns an absolute path for stra, or for strb when stra is null or empty. Both relative
		/// cases are anchored to the folder that holds the running assembly, not to the process's
		/// current directory.
		/// </summary>
		public string currentpath(string stra, string strb) {
			// 変数は遠慮無くstringを使う
			string rets = "";
			// ない場合と
			if (string.IsNullOrEmpty(stra)) {
				// With the assembly in C:\app and strb "ffmpeg.exe", the result is
				// C:\app\ffmpeg.exe; an empty strb yields the assembly folder itself.
				rets = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), strb);
			// ある場合で更に絶対パスと
			} else if (System.IO.Path.IsPathRooted(stra)) {
				// A rooted path such as D:\tools\ffmpeg.exe is returned as given.
				rets = stra;
			// 相対パス
			} else {
				// A relative stra such as bin\ffmpeg.exe becomes C:\app\bin\ffmpeg.exe.
				rets = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), stra);
			}
			// 返す
			return rets;
		}

		/// <summary>
		/// Each value is read from siri once, at construction, so later changes to siri's fields
		/// are not seen here.
		/// </summary>
		public jikkou_option_const(Setting_data siri) {
			// An empty ffmpeg setting defaults to ffmpeg.exe beside the executable.
			ffmpeg_path = currentpath(siri.ffmpeg_path, "ffmpeg.exe");

			// Passing "" as the fallback means an empty setting resolves to the executable's
			// folder rather than staying empty.
			background_path = currentpath(siri.background_path, "");
			Isbackgraoundfit = siri.Isbackgraoundfit;

			temp_path = currentpath(siri.temp_path, "");
			Istempfolderkeep = siri.Istempfolderkeep;
			// Unlike the three paths above, the save folder is copied without resolution, so a
			// relative value stays relative.
			savefolder_path = siri.savefolder_path;

			row = siri.row;
			col = siri.col;

			IScanvasNOTthumbnail = siri.IScanvasNOTthumbnail;
			ISuse_canvas_width = siri.ISuse_canvas_width;
			canvas_size_w = siri.canvas_size_w;
			canvas_size_h = siri.canvas_size_h;

			ISuse_thumbnail_width = siri.ISuse_thumbnail_width;
			thumbnail_size_w = siri.thumbnail_size_w;
			thumbnail_size_h = siri.thumbnail_size_h;

			padding_size = siri.padding_size;
			margin_size = siri.margin_size;

			start_time = siri.start_time;
			last_time = siri.last_time;
			seek_type = siri.seek_type;

			Isdelay = siri.Isdelay;
			// The interval combo's selected index is stored under select_index.
			select_index = siri.interval_time_combo_index;
			Isautofrequency = siri.Isautofrequency;
			file_type = "";

			Istimesubtitlesdraw = siri.Istimesubtitlesdraw;
			Istimesubtitles_add_edge = siri.Istimesubtitles_add_edge;
			timesubtitles_align_combo_index = siri.timesubtitles_align_combo_index;
			timesubtitles_place_combo_index = siri.timesubtitles_place_combo_index;
			timesubtitles_font_te = siri.timesubtitles_font_te;
			timesubtitles_font_size = siri.timesubtitles_font_size;
			timesubtitles_font_color = siri.timesubtitles_font_color;
			timesubtitles_font_style = siri.timesubtitles_font_style;

			IStop_caption = siri.IStop_caption;
			top_caption_text = siri.top_caption_text;
			top_caption_height = siri.top_caption_height;

			ISbottom_caption = siri.ISbottom_caption;
			bottom_caption_text = siri.bottom_caption_text;
			bottom_caption_height = siri.bottom_caption_height;

			top_font_te = siri.top_font_te;
			top_font_size = siri.top_font_size;
			top_font_color = siri.top_font_color;
			top_font_style = siri.top_font_style;

			bottom_font_te = siri.bottom_font_te;
			bottom_font_size = siri.bottom_font_size;
			bottom_font_color = siri.bottom_font_color;
			bottom_font_style = siri.bottom_font_style;

			syosiki = siri.syosiki;
			aspectratio_combo_index = siri.aspectratio_combo_index;

			bairitu = siri.bairitu;
			// This overwrites the field default of 1 with whatever siri holds.
			sikiiti = siri.sikiiti;
		}

	}
}
