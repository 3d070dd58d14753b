namespace movie2thumbpic_ver4
{
    /// <summary>
    /// The three status lines that custum_process2 hands to the window through ReportProgress.
    /// </summary>
    public class Status_value
    {
        public string status_text;
        public string status_text2;
        public string status_text3;
    }
}
