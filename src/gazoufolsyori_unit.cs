/*
 * Lays out a folder's images as one grid sheet with GDI+ and saves it. unit picks image files by
 * extension and sorts them by name. It takes the cell shape from the display aspect ratio or the
 * first image, sizes the cells in one of four modes, and then computes the sheet size from the
 * cells, a border of waku on every side, and gaps of aidayoko and aidatate. It paints the
 * background, draws the pieces row by row with optional time text, and draws the captions; the
 * time text comes from jikan_text and both kinds of text go through draw_moji. It saves in the
 * format chosen by the target file's extension.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Drawing.Imaging;

namespace movie2thumbpic_ver4
{
    public partial class gazoufolsyori
    {
        /// <summary>
        /// Composes the folder's images, sorted and at most row*col of them, into one sheet: left
        /// to right and top to bottom, each stretched into its cell, with the captions above and
        /// below the grid, and saves it to save_absolute_filename.
        /// </summary>
        private void unit(string folder)
        {
            string[] fils;
            double katati;// 一コマの 横/縦
            int cell_w;
            int cell_h;
            int sheet_w;
            int sheet_h;
            string hozon;
            ImageFormat format;

            // The pattern is anchored at the end and ignores case, so "A.JPG" matches but
            // "a.jpg.txt" does not, and file_info.xml is skipped.
            fils = Array.FindAll(Directory.GetFiles(folder), f => Regex.IsMatch(f, "\\.gif$|\\.jpeg$|\\.jpg$|\\.bmp$|\\.png$", RegexOptions.IgnoreCase));
            // No images means no sheet and no saved path.
            if (fils.Length < 1) return;
            // The default string order. The zero-padded frame names of custum_process2 therefore
            // come out in time order.
            Array.Sort(fils);

            // Only the first image is measured. Every later image is stretched into a cell of the
            // same shape.
            using (Image first = Image.FromFile(fils[0]))
            {
                // For example, a 160×120 first image with no usable ratio gives katati = 1.3333.
                if (aspectratio_combo_index == 0 && display_aspect_ratio_d > 0) katati = display_aspect_ratio_d;
                else katati = (double)first.Width / first.Height;
            }

            if (!IScanvasNOTthumbnail)
            {
                if (ISuse_thumbnail_width)
                {
                    cell_w = thumbnail_size_w;
                    cell_h = (int)Math.Round(cell_w / katati);
                }
                else
                {
                    cell_h = thumbnail_size_h;
                    cell_w = (int)Math.Round(cell_h * katati);
                }
            }
            else if (ISuse_canvas_width)
            {
                // For example, a 425 canvas with waku 10, two columns and a gap of 5 gives (425 −
                // 20 − 5) / 2 = 200, so cell_h = 150. Integer division drops any remainder.
                cell_w = (canvas_size_w - 2 * waku - (col - 1) * aidayoko) / col;
                cell_h = (int)Math.Round(cell_w / katati);
            }
            else
            {
                // For example, 400 high with waku 10, captions 40 and 30, two rows and a gap of 5
                // gives 305 / 2 = 152, so cell_w = round(152 × 1.3333) = 203.
                cell_h = (canvas_size_h - 2 * waku - top_caption_height - bottom_caption_height - (row - 1) * aidatate) / row;
                cell_w = (int)Math.Round(cell_h * katati);
            }

            // The sheet is rebuilt from the cells, so in canvas mode it can come out a few pixels
            // smaller or larger than the canvas setting. In the example above the sheet is
            // 431×399.
            sheet_w = 2 * waku + col * cell_w + (col - 1) * aidayoko;
            sheet_h = 2 * waku + top_caption_height + row * cell_h + (row - 1) * aidatate + bottom_caption_height;

            using (Bitmap sheet = new Bitmap(sheet_w, sheet_h))
            using (Graphics g = Graphics.FromImage(sheet))
            using (StringFormat jikan_format = new StringFormat())
            using (StringFormat caption_format = new StringFormat())
            {
                // A missing or unset background path leaves a white sheet. With a background, the
                // fit flag chooses between stretching and tiling.
                if (File.Exists(background_path))
                {
                    using (Image haikei = Image.FromFile(background_path))
                    {
                        if (Isbackgraoundfit)
                        {
                            g.DrawImage(haikei, 0, 0, sheet_w, sheet_h);
                        }
                        else
                        {
                            using (TextureBrush tile = new TextureBrush(haikei)) g.FillRectangle(tile, 0, 0, sheet_w, sheet_h);
                        }
                    }
                }
                else
                {
                    g.Clear(Color.White);
                }

                // align 0/1/2 左/中央/右、place 0/1 上/下
                jikan_format.Alignment = (StringAlignment)timesubtitles_align_combo_index;
                // The cast relies on StringAlignment's values Near = 0, Center = 1 and Far = 2.
                jikan_format.LineAlignment = timesubtitles_place_combo_index == 1 ? StringAlignment.Far : StringAlignment.Near;

                // Images beyond row×col are ignored. With fewer images, the trailing cells show
                // only the background.
                for (int i = 0; i < fils.Length && i < row * col; i++)
                {
                    // For example, with i = 3, col = 2 and 100×75 cells, the cell lands in column
                    // 1 and row 1, at x = 10 + 105 = 115 and y = 10 + 40 + 80 = 130.
                    Rectangle cell = new Rectangle(waku + (i % col) * (cell_w + aidayoko), waku + top_caption_height + (i / col) * (cell_h + aidatate), cell_w, cell_h);

                    using (Image piece = Image.FromFile(fils[i])) g.DrawImage(piece, cell);

                    if (Istimesubtitlesdraw)
                    {
                        // jikan_text gives null for names that are not frame names, and draw_moji
                        // then draws nothing. Plain image folders therefore get no time text.
                        draw_moji(g, jikan_text(Path.GetFileName(fils[i])), cell, jikan_format, timesubtitles_font_te, timesubtitles_font_size, timesubtitles_font_color, timesubtitles_font_style, Istimesubtitles_add_edge);
                    }
                }

                // Horizontal alignment keeps the default Near. A caption with a zero height is
                // skipped inside draw_moji.
                caption_format.LineAlignment = StringAlignment.Center;
                draw_moji(g, top_caption_text, new Rectangle(waku, waku, sheet_w - 2 * waku, top_caption_height), caption_format, top_font_te, top_font_size, top_font_color, top_font_style, false);
                draw_moji(g, bottom_caption_text, new Rectangle(waku, sheet_h - waku - bottom_caption_height, sheet_w - 2 * waku, bottom_caption_height), caption_format, bottom_font_te, bottom_font_size, bottom_font_color, bottom_font_style, false);

                // png、bmp、gifはその形式、それ以外はJPEG（拡張子が無ければ.jpgを付ける）
                hozon = save_absolute_filename;
                // Lowercased so that ".PNG" also matches. Any other extension, such as ".tif",
                // falls to the default and gets ".jpg" appended.
                switch (Path.GetExtension(hozon).ToLower())
                {
                    case ".png":
                        format = ImageFormat.Png;
                        break;
                    case ".bmp":
                        format = ImageFormat.Bmp;
                        break;
                    case ".gif":
                        format = ImageFormat.Gif;
                        break;
                    case ".jpg":
                    case ".jpeg":
                        format = ImageFormat.Jpeg;
                        break;
                    default:
                        format = ImageFormat.Jpeg;
                        hozon = hozon + ".jpg";
                        break;
                }

                // Creates the target folder if it does not exist yet.
                Directory.CreateDirectory(Path.GetDirectoryName(hozon));
                sheet.Save(hozon, format);
                // Set only after a successful save.
                thumb_path_str = hozon;
            }
        }

        /// <summary>
        /// The time of a frame that custum_process2 named (pie, 3-digit item, 6-digit n, 3-digit
        /// rate×10, time as 000000.00, .jpeg) as "hh:mm:ss": the time itself when the rate part is
        /// 000, else time + (n−1)·10/rate. Other names give null.
        /// </summary>
        public static string jikan_text(string filename)
        {
            // Group 1 is the frame number n, group 2 the rate×10 part, and group 3 the start time
            // in seconds.
            Match m = Regex.Match(filename, @"^pie\d{3}(\d{6})(\d{3})(\d{6}.\d{2})\.jpeg$");
            double jikan;

            if (!m.Success) return null;

            jikan = double.Parse(m.Groups[3].Value);
            // A rate part of 000 means the name already holds the frame's own time. The check also
            // avoids dividing by zero.
            if (int.Parse(m.Groups[2].Value) != 0)
            {
                // For example, "pie000000003005000010.00.jpeg" has n = 3 and rate 5, giving 10 + 2
                // × 10 / 5 = 14, shown as "00:00:14".
                jikan = jikan + (int.Parse(m.Groups[1].Value) - 1) * 10.0 / int.Parse(m.Groups[2].Value);
            }

            // Fractions are floored to whole seconds. The hh field is the hours part of TimeSpan,
            // so days are not shown.
            return TimeSpan.FromSeconds(Math.Floor(jikan)).ToString(@"hh\:mm\:ss");
        }

        /// <summary>
        /// Draws text in rect; an empty or unknown font name takes the default font, an empty
        /// colour is black, and edge gives the text a dark outline.
        /// </summary>
        private void draw_moji(Graphics g, string text, Rectangle rect, StringFormat format, string font_te, float font_size, string font_color, uint font_style, bool edge)
        {
            FontFamily family;

            // Empty text or a zero-height band draws nothing, which is how turned-off captions end
            // up blank.
            if (string.IsNullOrEmpty(text) || rect.Height <= 0) return;

            try
            {
                // The FontFamily constructor throws ArgumentException for a name it cannot find,
                // and that is caught here.
                family = new FontFamily(font_te);
            }
            catch (ArgumentException)
            {
                family = SystemFonts.DefaultFont.FontFamily;
            }

            using (Font font = new Font(family, font_size, intTofontstyle((int)font_style)))
            using (SolidBrush brush = new SolidBrush(string.IsNullOrEmpty(font_color) ? Color.Black : ColorTranslator.FromHtml(font_color)))
            {
                if (edge)
                {
                    // The black text is drawn at all nine offsets from −1 to 1, the centre
                    // included. The coloured text drawn last sits on a one-pixel dark rim.
                    for (int dx = -1; dx <= 1; dx++)
                    {
                        for (int dy = -1; dy <= 1; dy++)
                        {
                            g.DrawString(text, font, Brushes.Black, new RectangleF(rect.X + dx, rect.Y + dy, rect.Width, rect.Height), format);
                        }
                    }
                }

                g.DrawString(text, font, brush, rect, format);
            }
        }
    }
}
