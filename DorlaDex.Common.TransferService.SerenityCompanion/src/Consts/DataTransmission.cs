namespace DorlaDex.Common.TransferService.SerenityCompanion.Consts
{
    /// <summary>
    /// Overview of the data transmission constants.
    /// </summary>
    public static class DataTransmission
    {
        #region ControllerPaths

        /// <summary>
        /// Base URI for the Serenity Companion.
        /// </summary>
        public static string SerenityCompanionBaseUri = "http://localhost:5000/";
        #endregion
        #region Data Timeouts

        /// <summary>
        /// Timeout value for the HTTP client in seconds.
        /// </summary>
        public static int HttpClientTimeoutSeconds = 60;
        #endregion

    }
}
