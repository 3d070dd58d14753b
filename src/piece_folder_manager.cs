using System;
using System.IO;


namespace movie2thumbpic_ver4
{
    public partial class piece_folder_manager : IDisposable
    {
        /// <summary>
        /// fol_keepORnot sets whether the temp folder is kept; Dispose runs the cleanup through jw.
        /// </summary>
        public piece_folder_manager(string fol_path, bool fol_keepORnot)
        {
            temp_path_a = "";

            temp_path_base = fol_path;
            Istempfolderkeep = fol_keepORnot;
        }

        public piece_folder_manager(jikkou_option_realtime ji_op)
        {
            temp_path_a = "";

            temp_path_base = ji_op.jj_op_co.temp_path;
            Istempfolderkeep = ji_op.jj_op_co.Istempfolderkeep;
        }

        public string Get_folder()
        {
            string ret;
            ret = Get_folder("");

            return ret;
        }

        public string temp_path_a;
        private string temp_path_base;

        public bool Istempfolderkeep;

        //切片フォルダ内の最後の画像をフォルダの外に移し、名前を決める
        public void movepicture(string newname)
        {
            string[] fils = null;

            //何もすることが無い
            if (!Directory.Exists(temp_path_a)) return;

            fils = Directory.GetFiles(temp_path_a);
            if (fils.Length > 0)
            {
                Array.Sort(fils);

                File.Move(fils[fils.Length - 1], Path.GetDirectoryName(temp_path_a) + Path.DirectorySeparatorChar + newname);
            }

        }

        protected virtual void Dispose(bool e)
        {
            if (e)
            {
                jw();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            //GCに後始末しなくていいよって明示する
            GC.SuppressFinalize(this);
        }
    }
}
