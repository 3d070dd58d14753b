/*
 * Holds the changing state of one job on top of the fixed options in jj_op_co: the input path,
 * video details supplied by other code, and cached file facts. Its to_syosikied_* methods expand
 * $-tokens in the filename pattern and captions, then build the absolute save path from
 * savefolder_path. The tokens are $S size, $HMD5, $HSHA1, $D time length, $WH frame pixels, $E
 * extension, $P parent folder and $N name. Each getter for formatted text throws until the
 * matching build step has set its flag, so callers run Setvideo_info, then a to_syosikied_*
 * method, before reading results. make_file reserves an unused output file, and
 * to_xml_syosikied_captionAndfilename stores the results in file_info.xml for a later folder run.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Xml.Serialization;

using System.Drawing.Drawing2D;
using WMPLib;

namespace movie2thumbpic_ver4
{
    public class jikkou_option_realtime
    {
        // 固定オプション
        public jikkou_option_const jj_op_co;

        // リアルタイムに変化するオプション
        public int listview_item_number;// 0~(ListItem_count-1)、リストビューの番号、またリストビュー無視の時は-1

        public string fileORfolder_path;// 入力となるディレクトリのパス（listview番号から自動的に決まる）
        public bool IsfileNOTfolder;//入力となる最初のパスはファイル？ディレクトリ？

        public bool Isremake;// サムネール作り直しかどうか（ディレクトリ入力時（fileORfolder_Pathにあてはまる））

        public int piece_length;//切り出し作業時(piece_video_music_subtitles_bigvideo)
        public bool IsautoNext;//サムネール作成後
        public bool Isinfo_mode;//サムネール作成後

        /// <summary>
        /// The capture's result code: custum_process2 sets it to 0 when a capture starts, and its
        /// return_value stores the code from 2 to 7.
        /// </summary>
        public uint process_result;

        public string thumbpath;

        public string tempfolder_path_own;

        /// <summary>
        /// Written only through Setvideo_info. Getvideo_time_length, Getvideo_movie_type and
        /// Getvideo_frame_pixels throw until that call passes true.
        /// </summary>
        private bool be_able_use_video_info;// field of video_info
        private string video_time_length;// field of video_info
        private string video_movie_type;// field of video_info
        /// <summary>
        /// Getvideo_frame_pixels falls back to the DirectX value when this is empty.
        /// </summary>
        private string video_frame_pixels;// field of video_info
        /// <summary>
        /// When video info is not usable, Getvideo_dar and Getvideo_t_l_rate overwrite these two
        /// fields with "0.0" and "_" instead of throwing.
        /// </summary>
        private string video_dar;// field of video_info
        private string video_t_l_rate;// field of video_info

        /// <summary>
        /// Set only through Setvideo_info_from_directx; both DirectX getters return "" until that
        /// call passes true.
        /// </summary>
        private bool be_able_use_video_info_from_directx;// field of video_info_from_directx
        private string video_time_length_from_directx;// field of video_info_from_directx
        private string video_frame_pixels_from_directx;// field of video_info_from_directx

        /// <summary>
        /// Each hash and size flag marks a value that is computed once. After that, the cached text
        /// is returned even if fileORfolder_path changes, because nothing in this class clears
        /// these flags.
        /// </summary>
        private bool be_able_use_hash_sha1;
        private string file_hash_sha1;

        private bool be_able_use_hash_md5;
        private string file_hash_md5;

        private bool be_able_use_file_info;
        private string file_size;

        private bool be_able_use_file_parent_folname;
        private string file_parent_folname;

        // struct syosiki_filename
        private bool be_able_use_syosiki_filename;
        private string save_absolute_filename;// 保存先のファイル名（絶対パス）
        /// <summary>
        /// Set only by to_syosikied_captionAndfilename, so the folder and filename-only builds
        /// leave the caption getters throwing.
        /// </summary>
        private bool be_able_use_syosiki_caption;
        private string syosiked_filename;//前は保存先のsyosikied
        private string syosiked_top_caption_text;
        private string syosiked_bottom_caption_text;

        // constructor
        public jikkou_option_realtime(jikkou_option_const j)
        {
            jj_op_co = j;

            // All flags start false, so the formatted-text and video getters throw until their
            // build steps run; thumbpath and tempfolder_path_own start as empty strings rather
            // than null.
            be_able_use_syosiki_caption = false;
            be_able_use_syosiki_filename = false;
            be_able_use_hash_sha1 = false;
            be_able_use_hash_md5 = false;
            be_able_use_file_info = false;

            be_able_use_video_info = false;
            be_able_use_file_parent_folname = false;

            thumbpath = "";
            tempfolder_path_own = "";
        }

        public jikkou_option_realtime()
        {
            // Throws at once, so every instance must be made with a jikkou_option_const.
            throw new Exception("none instance :jikkou_option_const");
        }

        //時間
        public string intervaltime_from_fps()
        {
            string time;

            // Maps the frame-rate choice to an interval in seconds, as text. Index 0 (a single
            // picture) gives "10", and any unknown index falls back to "0.5", the same as the 2
            // fps choice.
            switch (jj_op_co.select_index)
            {
                case 0:// 一枚
                    time = "10";
                    break;
                case 1:// 0.5fps (2.0秒おき)
                    time = "2.0";
                    break;
                case 2:// 1fps (1.0秒おき)
                    time = "1.0";
                    break;
                case 3:// 2fps (0.5秒おき)
                    time = "0.5";
                    break;
                case 4:// 5fps (0.2秒おき)
                    time = "0.2";
                    break;
                case 5:// 10fps (0.1秒おき)
                    time = "0.1";
                    break;
                default:
                    time = "0.5";
                    break;
            }

            return time;
        }

        public void to_syosikied_captionAndfilename_for_folder()
        {
            string tmpname = null;

            // For a folder input, the folder's own name becomes the file name, e.g. C:\videos\clip
            // gives clip. No tokens are expanded and the caption flag stays false.
            tmpname = Path.GetFileName(fileORfolder_path);

            syosiked_filename = tmpname;
            make_save_absolute_filename(tmpname);

            be_able_use_syosiki_filename = true;
        }

        //置換文字列の置き換え関連：(非)統合済
        public void to_syosikied_filename()
        {
            string text = null;
            string namewithoutext;
            string ext;

            Match mc1, mc2, mc3;

            mc1 = null;
            mc2 = null;
            mc3 = null;

            text = jj_op_co.syosiki;
            namewithoutext = Path.GetFileNameWithoutExtension(fileORfolder_path);
            ext = Path.GetExtension(fileORfolder_path);
            // もし最初に 「.」 があったら、削りたい
            if (ext.StartsWith("."))
                ext = ext.TrimStart('.');

            // $S, $HMD5 and $HSHA1 are expanded only when present, because computing them opens
            // the input file and, for the hashes, reads all of it.
            mc1 = Regex.Match(jj_op_co.syosiki, "\\$S");
            if (mc1.Success)
                text = Regex.Replace(text, "\\$S", Getfile_size());

            mc2 = Regex.Match(jj_op_co.syosiki, "\\$HMD5");
            if (mc2.Success)
                text = Regex.Replace(text, "\\$HMD5", Getfile_hash_md5());

            mc3 = Regex.Match(jj_op_co.syosiki, "\\$HSHA1");
            if (mc3.Success)
                text = Regex.Replace(text, "\\$HSHA1", Getfile_hash_sha1());

            // $D and $WH are always replaced, so Setvideo_info must have passed true before this
            // call or these getters throw.
            text = Regex.Replace(text, "\\$D", Getvideo_time_length(), RegexOptions.Multiline);
            text = Regex.Replace(text, "\\$WH", Getvideo_frame_pixels(), RegexOptions.Multiline);
            text = Regex.Replace(text, "\\$E", ext);

            text = Regex.Replace(text, "\\$P", Getfile_parent_folname(), RegexOptions.Multiline);

            // Replacements run in this fixed order, so text inserted by an earlier step could be
            // matched again by a later pattern, while text inserted for $N, the last one, is never
            // expanded further.
            text = Regex.Replace(text, "\\$N", namewithoutext);

            syosiked_filename = text;
            // The expanded pattern is joined to the save folder; an empty result falls back to the
            // input's own file name there.
            make_save_absolute_filename(text);

            be_able_use_syosiki_filename = true;
        }

        //置換文字列の置き換え関連：統合済
        public void to_syosikied_captionAndfilename()
        {
            rep rp = null;
            string nameWithoutExt;
            string ext;
            string bottom_cap;
            string top_cap;

            nameWithoutExt = null;
            ext = null;

            nameWithoutExt = Path.GetFileNameWithoutExtension(fileORfolder_path);
            ext = Path.GetExtension(fileORfolder_path);

            // もし最初に 「.」 があったら、削りたい
            if (ext.StartsWith("."))
                ext = ext.TrimStart('.');

            // A disabled caption is expanded as an empty string, so its formatted text is empty
            // rather than the configured pattern.
            if (jj_op_co.ISbottom_caption)
                bottom_cap = jj_op_co.bottom_caption_text;
            else
                bottom_cap = "";
            if (jj_op_co.IStop_caption)
                top_cap = jj_op_co.top_caption_text;
            else
                top_cap = "";

            // rep applies each token to the filename pattern and both captions at once; an
            // optional token is computed when any of the three strings contains it.
            rp = new rep(jj_op_co.syosiki, top_cap, bottom_cap);
            if (rp.ismatch_fntb("\\$S"))
                rp.replace_fntb("\\$S", Getfile_size());

            if (rp.ismatch_fntb("\\$HMD5"))
                rp.replace_fntb("\\$HMD5", Getfile_hash_md5());

            if (rp.ismatch_fntb("\\$HSHA1"))
                rp.replace_fntb("\\$HSHA1", Getfile_hash_sha1());

            // As in to_syosikied_filename, $D and $WH need usable video info or this call throws.
            rp.replace_fntb("\\$D", Getvideo_time_length());
            rp.replace_fntb("\\$WH", Getvideo_frame_pixels());

            rp.replace_fntb("\\$E", ext);
            rp.replace_fntb("\\$P", Getfile_parent_folname());
            rp.replace_fntb("\\$N", nameWithoutExt);

            syosiked_filename = rp.return_name();
            syosiked_top_caption_text = rp.return_top_cap();
            syosiked_bottom_caption_text = rp.return_bot_cap();

            make_save_absolute_filename(rp.return_name());


            be_able_use_syosiki_filename = true;
            be_able_use_syosiki_caption = true;
        }

        //置換文字列の置き換え関連：統合済
        public void to_xml_syosikied_captionAndfilename(string temp_path_a)
        {
            caption_text m_caption_text = null;
            FileStream fs;
            XmlSerializer serializer;
            string contrent;
            uint v_captext;
            string h_captext;

            serializer = null;
            fs = null;

            // Rebuilds the formatted name and captions first, which sets the flags that the
            // caption getters below check.
            to_syosikied_captionAndfilename();

            m_caption_text = new caption_text();
            // Stored as "0.0" when no video info was set, which gazoufolsyori parses back to 0.
            m_caption_text.absolute_filename = save_absolute_filename;
            m_caption_text.display_aspect_ratio = Getvideo_dar();

            m_caption_text.IStop_caption = jj_op_co.IStop_caption;
            if (jj_op_co.IStop_caption) contrent = Getsyosiked_top_caption_text();
            else contrent = "";
            m_caption_text.top_caption_text = contrent;

            // Disabled captions are stored with height 0, matching the zero height gazoufolsyori's
            // constructor uses for a caption that is off.
            if (jj_op_co.IStop_caption) v_captext = jj_op_co.top_caption_height;
            else v_captext = 0;

            m_caption_text.top_caption_height = v_captext;
            m_caption_text.top_font_te = jj_op_co.top_font_te;
            m_caption_text.top_font_size = jj_op_co.top_font_size;
            m_caption_text.top_font_color = jj_op_co.top_font_color;
            m_caption_text.top_font_style = jj_op_co.top_font_style;

            m_caption_text.ISbottom_caption = jj_op_co.ISbottom_caption;
            if (jj_op_co.ISbottom_caption) h_captext = Getsyosiked_bottom_caption_text();
            else h_captext = "";
            m_caption_text.bottom_caption_text = h_captext;

            if (jj_op_co.ISbottom_caption) v_captext = jj_op_co.bottom_caption_height;
            else v_captext = 0;

            m_caption_text.bottom_caption_height = v_captext;

            m_caption_text.bottom_font_te = jj_op_co.bottom_font_te;
            m_caption_text.bottom_font_size = jj_op_co.bottom_font_size;
            m_caption_text.bottom_font_color = jj_op_co.bottom_font_color;
            m_caption_text.bottom_font_style = jj_op_co.bottom_font_style;


            Type type = typeof(caption_text);
            serializer = new XmlSerializer(type);

            // FileMode.Create replaces an older file_info.xml in the folder.
            // gazoufolsyori.piece_select looks for the same name in the folder it is given, so the
            // two xmlfilename fields must stay equal.
            fs = new FileStream(temp_path_a + Path.DirectorySeparatorChar + xmlfilename, FileMode.Create);
            serializer.Serialize(fs, m_caption_text);

            fs.Close();
        }

        // return文字列系
        public string Getsave_absolute_filename()
        {
            if (!be_able_use_syosiki_filename)
                throw new Exception("none syosikiname");

            return save_absolute_filename;
        }

        public string Getsyosiked_filename()
        {
            if (!be_able_use_syosiki_filename)
                throw new Exception("none syosiked_filename");

            return syosiked_filename;
        }

        public string Getsyosiked_top_caption_text()
        {
            if (!be_able_use_syosiki_caption)
                throw new Exception("none syosiked_top_caption_text");

            return syosiked_top_caption_text;
        }

        public string Getsyosiked_bottom_caption_text()
        {
            if (!be_able_use_syosiki_caption)
                throw new Exception("none syosiked_bottom_caption_text");

            return syosiked_bottom_caption_text;
        }

        public string Getvideo_time_length()
        {
            if (!be_able_use_video_info)
                throw new Exception("none video_info");

            return video_time_length;
        }

        public string Getvideo_movie_type()
        {
            if (!be_able_use_video_info)
                throw new Exception("none video_info");

            return video_movie_type;
        }

        public string Getvideo_frame_pixels()
        {
            if (!be_able_use_video_info)
                throw new Exception("none video_info");

            // An empty primary value falls back to the DirectX one, which is itself empty unless
            // Setvideo_info_from_directx passed true.
            if (video_frame_pixels != "") return video_frame_pixels;
            else return Getvideo_frame_pixels_from_directx();
        }

        public string Getvideo_dar()
        {
            // Unlike the time, type and frame getters, this one does not throw; it stores and
            // returns the default "0.0", replacing whatever Setvideo_info stored with a false
            // flag.
            if (!be_able_use_video_info)
                video_dar = "0.0";

            return video_dar;
        }

        public string Getvideo_t_l_rate()
        {
            if (!be_able_use_video_info)
                video_t_l_rate = "_";

            return video_t_l_rate;
        }

        public string Getvideo_time_length_from_directx()
        {
            if (!be_able_use_video_info_from_directx)
                video_time_length_from_directx = "";

            return video_time_length_from_directx;
        }
        public string Getvideo_frame_pixels_from_directx()
        {
            if (!be_able_use_video_info_from_directx)
                video_frame_pixels_from_directx = "";

            return video_frame_pixels_from_directx;
        }

        // 各クラスの初期化２種
        // video_info関係
        public void Setvideo_info(bool b1, string s1, string s2, string s3, string s4, string s5)
        {
            // Passing false still stores the strings, but the time, type and frame getters keep
            // throwing, and dar and t_l_rate return their defaults.
            be_able_use_video_info = b1;
            video_time_length = s1;
            video_movie_type = s2;
            video_frame_pixels = s3;
            video_dar = s4;
            video_t_l_rate = s5;
        }

        public void Setvideo_info_from_directx(bool b1, string s1, string s2)
        {
            be_able_use_video_info_from_directx = b1;
            video_time_length_from_directx = s1;
            video_frame_pixels_from_directx = s2;
        }

        // file_info関係
        public string Getfile_hash_sha1()
        {
            int i;

            Byte[] hashValue = null;
            StringBuilder sb = null;
            FileStream fs = null;

            // Computed once per instance; a missing file, such as a folder input, yields an empty
            // string, and that empty string is cached too.
            if (be_able_use_hash_sha1)
                return file_hash_sha1;

            if (File.Exists(fileORfolder_path))
            {
                fs = new FileStream(fileORfolder_path, FileMode.Open, FileAccess.Read);
                SHA1 sha1 = SHA1.Create();

                try
                {
                    hashValue = sha1.ComputeHash(fs);
                }
                finally
                {
                    fs.Close();
                    sha1.Clear();
                }

                sb = new StringBuilder();
                for (i = 0; i < hashValue.Length; i++)
                {
                    // Each byte becomes two hex digits and the result is lower-cased, so byte 0xAB
                    // gives "ab" and a SHA-1 value is 40 characters.
                    sb.Append(hashValue[i].ToString("X2"));
                }

                file_hash_sha1 = sb.ToString().ToLower();
            }
            else
            {
                file_hash_sha1 = "";
            }

            be_able_use_hash_sha1 = true;
            return file_hash_sha1;
        }

        public string Getfile_hash_md5()
        {
            int i;

            Byte[] hashValue = null;
            StringBuilder sb = null;
            FileStream fs = null;

            if (be_able_use_hash_md5)
                return file_hash_md5;

            if (File.Exists(fileORfolder_path))
            {
                fs = new FileStream(fileORfolder_path, FileMode.Open, FileAccess.Read);
                MD5 md5 = MD5.Create();

                try
                {
                    hashValue = md5.ComputeHash(fs);
                }
                finally
                {
                    fs.Close();
                    md5.Clear();
                }

                sb = new StringBuilder();
                for (i = 0; i < hashValue.Length; i++)
                {
                    // Same encoding as the SHA-1 case, giving 32 lower-case hex characters for
                    // MD5.
                    sb.Append(hashValue[i].ToString("X2"));
                }

                file_hash_md5 = sb.ToString().ToLower();
            }
            else
            {
                file_hash_md5 = "";
            }
            be_able_use_hash_md5 = true;

            return file_hash_md5;
        }

        public string Getfile_size()
        {
            if (be_able_use_file_info)
                return file_size;

            FileInfo fi = null;

            if (File.Exists(fileORfolder_path))
            {
                fi = new FileInfo(fileORfolder_path);

                // Size in bytes as a plain decimal string with no grouping, e.g. 1048576.
                file_size = fi.Length.ToString();
            }
            else
            {
                file_size = "";
            }

            be_able_use_file_info = true;

            return file_size;
        }

        public string Getfile_parent_folname()
        {
            if (be_able_use_file_parent_folname)
                return file_parent_folname;

            string tmp = null;

            // Takes the name of the directory that holds the input, e.g. C:\a\b\movie.mp4 gives b;
            // a file at a drive root such as C:\movie.mp4 gives an empty name.
            tmp = Path.GetDirectoryName(fileORfolder_path);
            file_parent_folname = Path.GetFileName(tmp);

            return file_parent_folname;
        }

        //ファイル生成
        public void make_file()
        {
            string savepath;//保存先＋ファイル拡張子(savesuffix)
            string M;
            string E;
            int i;
            FileStream mizonokakuteifile = null;

            // Uses to_syosikied_filename, so only the file name is rebuilt; caption text and its
            // flag are left as they were.
            to_syosikied_filename();
            savepath = Getsave_absolute_filename();

            i = 1;
            M = Path.GetDirectoryName(savepath) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(savepath);
            E = Path.GetExtension(savepath);


            // Probes numbered names until one is free: with out.jpg and out(1).jpg present, it
            // picks out(2).jpg. E is rebuilt from the original extension each time, so suffixes do
            // not pile up.
            while (File.Exists(M + E))
            {
                E = "(" + i + ")" + Path.GetExtension(savepath);
                i++;
            }

            if (!Directory.Exists(Path.GetDirectoryName(M + E)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(M + E));
            }

            // Creates an empty file to claim the name, then records the final numbered path so
            // Getsave_absolute_filename returns it.
            mizonokakuteifile = File.Create(M + E);
            mizonokakuteifile.Close();

            save_absolute_filename = M + E;
        }

        private void make_save_absolute_filename(string input)
        {
            string tmp = null;

            // A path starting with a word character and a colon, as in a drive letter, is taken as
            // absolute. Anything else is relative to the input's parent directory: input
            // D:\v\a.mp4 with savefolder thumbs and name a.jpg gives D:\v\thumbs\a.jpg.
            if (Regex.IsMatch(jj_op_co.savefolder_path, "^\\w:"))
            {
                tmp = jj_op_co.savefolder_path + Path.DirectorySeparatorChar;
            }
            else
            {
                tmp = Path.GetDirectoryName(fileORfolder_path) + Path.DirectorySeparatorChar + jj_op_co.savefolder_path;
            }

            if (!tmp.EndsWith("\\"))
            {
                tmp = tmp + Path.DirectorySeparatorChar;
            }

            // An empty expansion falls back to the input's file name, extension included.
            if (input == "")
            {
                tmp = tmp + Path.GetFileName(fileORfolder_path);
            }
            else
            {
                tmp = tmp + input;
            }

            save_absolute_filename = tmp;
        }

        private static string xmlfilename = "file_info.xml";

        // 何かを置換する時に便利なクラス
        private class rep
        {
            private string filename;
            private string top_cap;
            private string bot_cap;

            public bool ismatch_fntb(string seed_text)
            {
                if (Regex.IsMatch(filename, seed_text)||Regex.IsMatch(top_cap, seed_text) || Regex.IsMatch(bot_cap, seed_text))
                    return true;
                else
                    return false;
            }

            /// <summary>
            /// Multiline only changes how ^ and $ anchors behave, so the escaped \$ tokens passed
            /// here are unaffected by it.
            /// </summary>
            public void replace_fntb(string seed_text, string new_text)
            {
                filename = Regex.Replace(filename, seed_text, new_text, RegexOptions.Multiline);
                top_cap = Regex.Replace(top_cap, seed_text, new_text, RegexOptions.Multiline);
                bot_cap = Regex.Replace(bot_cap, seed_text, new_text, RegexOptions.Multiline);
            }

            public string return_name()
            {
                return filename;
            }
            public string return_top_cap()
            {
                return top_cap;
            }
            public string return_bot_cap()
            {
                return bot_cap;
            }

            public rep(string input_filename,string input_top_cap,string input_bot_cap)
            {
                filename = input_filename;
                top_cap = input_top_cap;
                bot_cap = input_bot_cap;
            }
        }
    }
}
