using norsatra.testmaker.question.import.config;

namespace norsatra.testmaker.question.import.utils
{
    /// <summary>
    /// Process-wide singleton created on first use of the class; vstoConfig stays null until
    /// assigned, and UploadFile reads it on every request.
    /// </summary>
    class Global
    {
        private static Global _instance = new Global();
        private Global()
        {
            eoBrowserCaller = new EoBrowserCaller();
        }
        public static Global Instance
        {
            get
            {
                return _instance;
            }
        }


        /// <summary>
        /// Gets or sets the vsto config.
        /// </summary>
        /// <value>The vsto config.</value>
        public VSTOConfig vstoConfig { get; set; }

        /// <summary>
        /// Gets or sets the eo browser caller.
        /// </summary>
        /// <value>The eo browser caller.</value>
        public EoBrowserCaller eoBrowserCaller { get; set; }
    }
}
