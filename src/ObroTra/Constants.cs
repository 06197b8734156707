namespace ObroTra
{
    public static class Constants
    {
        public static string AppName => "ObroTra Converter";

        public static string DateTimeFormate => "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Address prefix of a mail recipient handed to the mail program.
        /// </summary>
        public static string MailRecipent => "SMTP:";

        /// <summary>
        /// The after-converting names that NameLookup.FindName gives for "nothing" and "recycle".
        /// </summary>
        public static string NoAction => StringResources.Lookup(2038908438);

        public static string RecycleAction => StringResources.Lookup(2038906622);
    }
}
