namespace ObroTra.Cli
{
    public static class CommandFactory
    {
        /// <summary>
        /// The current licence state, as the program's licence manager decides it.
        /// </summary>
        public static LicenseState LoadProductInfo()
        {
            return LicenseManager.CreateDefault().GetLicense();
        }
    }
}
