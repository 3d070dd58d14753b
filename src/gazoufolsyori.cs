/*
 * Builds one thumbnail sheet from a folder of still images already on disk. The constructor copies
 * layout, caption and save settings out of a jikkou_option_realtime. piece_select then lists the
 * folder's images and, for folder input, restores caption settings from a file_info.xml left
 * there. It hands unit either the whole folder or a temporary folder holding an evenly spaced
 * row*col subset. The constructor needs ji_op to have its formatted filename and captions built
 * already, because the getters it calls throw otherwise.
 */
using System;
using System.IO;
using System.Collections;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace movie2thumbpic_ver4
{
    public partial class gazoufolsyori
    {
        /// <summary>
        /// Input folder scanned by piece_select, and the base in which it may create a temporary
        /// subfolder.
        /// </summary>
        private string foldername;
        /// <summary>
        /// Grid size; row*col is how many images piece_select samples when the folder holds more
        /// than that.
        /// </summary>
        private int row;
        private int col;

        /// <summary>
        /// False means the input was a folder, which is the only case where piece_select reads a
        /// saved file_info.xml.
        /// </summary>
        private bool IsfileNOTfolder;

        private bool Istempfolderkeep;
        private bool IScanvasNOTthumbnail;

        private bool ISuse_canvas_width;
        private int canvas_size_w;
        private int canvas_size_h;

        private bool ISuse_thumbnail_width;
        private int thumbnail_size_w;
        private int thumbnail_size_h;

        private int waku;
        private int aidatate;
        private int aidayoko;

        private string background_path;
        private bool Isbackgraoundfit;

        private string save_absolute_filename;// 保存先のファイル名（絶対パス）

        private bool Istimesubtitlesdraw;
        private bool Istimesubtitles_add_edge;
        private int timesubtitles_align_combo_index;
        private int timesubtitles_place_combo_index;
        private string timesubtitles_font_te;
        private float timesubtitles_font_size;
        private string timesubtitles_font_color;
        private uint timesubtitles_font_style;

        //スペース大きさs
        private bool IStop_caption;
        /// <summary>
        /// The constructor sets this to 0 whenever the top caption is off; a restored file_info.xml
        /// may replace it.
        /// </summary>
        private int top_caption_height;

        private string top_caption_text;
        private string top_font_te;
        private float top_font_size;
        private string top_font_color;
        private uint top_font_style;

        //スペース大きさs
        private bool ISbottom_caption;
        private int bottom_caption_height;

        private string bottom_caption_text;
        private string bottom_font_te;
        private float bottom_font_size;
        private string bottom_font_color;
        private uint bottom_font_style;

        private int aspectratio_combo_index;

        /// <summary>
        /// Parsed from ji_op's aspect-ratio text and set to 0 when that text cannot be parsed;
        /// ji_op reports "0.0" when it has no video info, which also gives 0.
        /// </summary>
        private double display_aspect_ratio_d;

        /// <summary>
        /// Returned as is by thumbpath(); it stays null until some code assigns it.
        /// </summary>
        private string thumb_path_str;


        //static
        private static string xmlfilename = "file_info.xml";

        // コンストラクタ
        public gazoufolsyori(string input, jikkou_option_realtime ji_op)// ディレクトリ情報が最低限必要
        {

                foldername = input;
                row = (int)ji_op.jj_op_co.row;
                col = (int)ji_op.jj_op_co.col;
                IsfileNOTfolder = ji_op.IsfileNOTfolder;

                Istempfolderkeep = ji_op.jj_op_co.Istempfolderkeep;
                IScanvasNOTthumbnail = ji_op.jj_op_co.IScanvasNOTthumbnail;

                //canvasで合わせるサイズを決めるかどうか
                ISuse_canvas_width = ji_op.jj_op_co.ISuse_canvas_width;
                canvas_size_w = (int)ji_op.jj_op_co.canvas_size_w;
                canvas_size_h = (int)ji_op.jj_op_co.canvas_size_h;

                //thumbnailで適用するサイズを決めるかどうか
                ISuse_thumbnail_width = ji_op.jj_op_co.ISuse_thumbnail_width;
                thumbnail_size_w = (int)ji_op.jj_op_co.thumbnail_size_w;
                thumbnail_size_h = (int)ji_op.jj_op_co.thumbnail_size_h;

                waku = (int)ji_op.jj_op_co.padding_size;
                // The vertical and horizontal gaps both come from the single margin_size option,
                // so they start out equal.
                aidatate = (int)ji_op.jj_op_co.margin_size;
                aidayoko = (int)ji_op.jj_op_co.margin_size;

                background_path = ji_op.jj_op_co.background_path;
                Isbackgraoundfit = ji_op.jj_op_co.Isbackgraoundfit;

                //保存先ファイル名
                save_absolute_filename = ji_op.Getsave_absolute_filename();

                //map
                Istimesubtitlesdraw = ji_op.jj_op_co.Istimesubtitlesdraw;
                Istimesubtitles_add_edge = ji_op.jj_op_co.Istimesubtitles_add_edge;
                timesubtitles_align_combo_index = ji_op.jj_op_co.timesubtitles_align_combo_index;
                timesubtitles_place_combo_index = ji_op.jj_op_co.timesubtitles_place_combo_index;
                timesubtitles_font_te = ji_op.jj_op_co.timesubtitles_font_te;
                timesubtitles_font_size = ji_op.jj_op_co.timesubtitles_font_size;
                timesubtitles_font_color = ji_op.jj_op_co.timesubtitles_font_color;
                timesubtitles_font_style = ji_op.jj_op_co.timesubtitles_font_style;

                //map
                IStop_caption = ji_op.jj_op_co.IStop_caption;
                // Throws unless ji_op.to_syosikied_captionAndfilename ran first, directly or
                // through to_xml_syosikied_captionAndfilename; to_syosikied_filename alone does
                // not enable the caption getters.
                top_caption_text = ji_op.Getsyosiked_top_caption_text();
                // A disabled caption gets height 0, so a configured height is ignored while that
                // caption is off.
                if (ji_op.jj_op_co.IStop_caption) top_caption_height = (int)ji_op.jj_op_co.top_caption_height;
                else top_caption_height = 0;

                //map
                ISbottom_caption = ji_op.jj_op_co.ISbottom_caption;
                bottom_caption_text = ji_op.Getsyosiked_bottom_caption_text();
                if (ji_op.jj_op_co.ISbottom_caption) bottom_caption_height = (int)ji_op.jj_op_co.bottom_caption_height;
                else bottom_caption_height = 0;

                //map
                top_font_te = ji_op.jj_op_co.top_font_te;
                top_font_size = ji_op.jj_op_co.top_font_size;
                top_font_color = ji_op.jj_op_co.top_font_color;
                top_font_style = ji_op.jj_op_co.top_font_style;

                bottom_font_te = ji_op.jj_op_co.bottom_font_te;
                bottom_font_size = ji_op.jj_op_co.bottom_font_size;
                bottom_font_color = ji_op.jj_op_co.bottom_font_color;
                bottom_font_style = ji_op.jj_op_co.bottom_font_style;

                if (!double.TryParse(ji_op.Getvideo_dar(), out display_aspect_ratio_d)) { display_aspect_ratio_d = 0; }

                aspectratio_combo_index = (int)ji_op.jj_op_co.aspectratio_combo_index;



        }//コンストラクタ終了

        /// <summary>
        /// Returns the number of image files found, or 0 when the folder does not exist or is
        /// empty. In every other case unit is called once, even when no file passes the image
        /// filter.
        /// </summary>
        public int piece_select()// 元gazousaidanaosi、内部変数に情報を戻し、返却値にサムネールができたかを渡す
        {
            ArrayList garray = null;
            int i;
            piece_folder_manager make_tmp_picture_folder_instance = null;
            int N_files_in_folder;
            int piecenuber;


            string[] fils = null;

            //選択されたフォルダがあるかどうか。
            if (Directory.Exists(foldername))
            {

                piecenuber = 0;
                fils = Directory.GetFiles(foldername);

                // An empty folder returns here, before the XML restore and before unit runs.
                if (fils.Length < 1) return 0;

                //前のサムネール作成情報を復元、
                if ((IsfileNOTfolder == false) && (File.Exists(foldername + Path.DirectorySeparatorChar + xmlfilename)))
                {
                    Getdata_from_xml(foldername + Path.DirectorySeparatorChar + xmlfilename);
                }

                //フォルダ名が取得でき、
                garray = new ArrayList();
                for (i = 0; i < fils.Length; i++)
                {
                    //配列へ格納
                    if (Regex.IsMatch(fils[i], "\\.gif$|\\.jpeg$|\\.jpg$|\\.bmp$|\\.png$", RegexOptions.IgnoreCase))
                    {
                        garray.Add(fils[i]);
                    }
                }
                // ArrayList.Sort uses the default string comparer on full paths; since all paths
                // share one folder, this orders the images by file name.
                garray.Sort();
                piecenuber = garray.Count;

                //選ばれた画像数の数が足りていれば
                if (col * row < piecenuber)
                { //時分割、最低限、行x列分、画像を切り出せれば、統合に移行する
                    N_files_in_folder = col * row;
                    // The temporary folder is created inside the input folder itself. Leaving the
                    // using block disposes the manager, which deletes the folder and its copies
                    // unless Istempfolderkeep is set. unit is called inside the block, so it runs
                    // before that deletion.
                    using (make_tmp_picture_folder_instance =
                            new piece_folder_manager(foldername, Istempfolderkeep))
                    {
                        for (i = 0; i < N_files_in_folder; i++)

                        {
                            // Picks evenly spaced images by integer division. With 10 images and a
                            // 2x2 grid (4 cells), the indices are 0, 2, 5 and 7. i*count/cells
                            // stays below count because i < cells.
                            int fileIndex = (piecenuber * i) / (N_files_in_folder);
                            // Copies keep their original names and overwrite any same-named file,
                            // so the sampled files keep their relative name order.
                            File.Copy(
                                garray[fileIndex].ToString(),
                                make_tmp_picture_folder_instance
                                    .Get_folder("sub") +
                                    Path.DirectorySeparatorChar +
                                    Path.GetFileName(garray[fileIndex]
                                                    .ToString()),
                                true
                            );
                        }
                        // Get_folder() without a prefix returns the folder already made by
                        // Get_folder("sub"), not a new one.
                        unit(make_tmp_picture_folder_instance.Get_folder());
                    }
                }
                else
                {
                    unit(foldername);
                }

                return piecenuber;// 画像の枚数を返す
            }
            return 0;
        }//piece_select close

        public string thumbpath()// functoriとのやり取りに使っている
        {
            return thumb_path_str;
        }

        /// <summary>
        /// Plain cast of the stored integer to the FontStyle flags enum; bits outside the defined
        /// flags are not removed.
        /// </summary>
        private FontStyle intTofontstyle(int inputint)
        {
            return (FontStyle)inputint;
        }

        /// <summary>
        /// The file is opened before the try, so a failed open throws before any field is changed;
        /// once opened, the stream is closed even when deserializing fails.
        /// </summary>
        private void Getdata_from_xml(string xmlfilepath)
        {
            caption_text m_caption_text = null;
            FileStream fs;
            XmlSerializer serializer;


            serializer = null;
            fs = null;

            m_caption_text = new caption_text();

            Type type = typeof(caption_text);

            serializer = new XmlSerializer(type);
            fs = new FileStream(xmlfilepath, FileMode.Open);
            try
            {
                m_caption_text = (caption_text)serializer.Deserialize(fs);
            }
            finally
            {
                fs.Close();
            }

            // Replaces the save path built from the current options with the one stored when the
            // XML was written.
            save_absolute_filename = m_caption_text.absolute_filename;

            if (!double.TryParse(m_caption_text.display_aspect_ratio, out display_aspect_ratio_d)) { display_aspect_ratio_d = 0; }

            IStop_caption = m_caption_text.IStop_caption;
            top_caption_text = m_caption_text.top_caption_text;
            top_caption_height = (int)m_caption_text.top_caption_height;

            ISbottom_caption = m_caption_text.ISbottom_caption;
            bottom_caption_text = m_caption_text.bottom_caption_text;
            bottom_caption_height = (int)m_caption_text.bottom_caption_height;

            // Font name and size are taken only when present (non-null, non-zero), so a file
            // without them keeps the constructor's values; colour and style are always
            // overwritten.
            if (m_caption_text.top_font_te != null) top_font_te = m_caption_text.top_font_te;

            if (m_caption_text.top_font_size != 0) top_font_size = m_caption_text.top_font_size;

            top_font_color = m_caption_text.top_font_color;
            top_font_style = m_caption_text.top_font_style;


            if (m_caption_text.bottom_font_te != null) bottom_font_te = m_caption_text.bottom_font_te;

            if (m_caption_text.bottom_font_size != 0) bottom_font_size = m_caption_text.bottom_font_size;

            bottom_font_color = m_caption_text.bottom_font_color;
            bottom_font_style = m_caption_text.bottom_font_style;
        }
    }
}
