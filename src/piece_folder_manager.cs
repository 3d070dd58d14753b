/*
 * Owns one temporary working folder for a job. The folder is made lazily under a base path and
 * removed on Dispose unless the keep flag is set, so callers wrap the manager in a using block.
 * Get_folder creates the folder on first use; movepicture can move the folder's last file, under a
 * new name, up into the folder that contains it.
 */
using System;
using System.IO;


namespace movie2thumbpic_ver4
{
    public partial class piece_folder_manager : IDisposable
    {
        /// <summary>
        /// fol_keepORnot sets whether the temp folder is kept; Dispose runs the cleanup through
        /// delete_folder.
        /// </summary>
        public piece_folder_manager(string fol_path, bool fol_keepORnot)
        {
            // An empty temp_path_a means no folder has been created yet; Get_folder and
            // delete_folder both rely on this.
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
            return Get_folder("");
        }

        /// <summary>
        /// The first call makes a new folder, the prefix plus a unique part, inside temp_path_base;
        /// later calls return the same folder.
        /// </summary>
        public string Get_folder(string prefix)
        {
            if (temp_path_a == "")
            {
                // The "N" format gives 32 hex digits with no hyphens, so each new folder gets a
                // unique name.
                temp_path_a = Path.Combine(temp_path_base, prefix + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(temp_path_a);
            }

            return temp_path_a;
        }

        //一時フォルダを中身ごと消す、既に無ければ何もしない
        public void delete_folder()
        {
            // Before Get_folder runs, temp_path_a is empty, Directory.Exists returns false for it,
            // and nothing is deleted.
            if (!Istempfolderkeep && Directory.Exists(temp_path_a))
            {
                Directory.Delete(temp_path_a, true);
            }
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
                // Default string sort, so the file moved is the one with the greatest name, not
                // the newest.
                Array.Sort(fils);

                // The destination is the folder containing the temp folder, normally
                // temp_path_base; File.Move throws if a file named newname already exists there.
                File.Move(fils[fils.Length - 1], Path.GetDirectoryName(temp_path_a) + Path.DirectorySeparatorChar + newname);
            }

        }

        protected virtual void Dispose(bool e)
        {
            // Only the disposing path, reached through Dispose(), deletes the folder.
            if (e)
            {
                delete_folder();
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
