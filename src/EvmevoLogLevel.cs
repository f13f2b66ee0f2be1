namespace evmevo
{
    /// <summary>
    /// List of possible log levels
    /// </summary>
    public enum EvmevoLogLevel
    {
        /// <summary>
        ///<![CDATA[
        /// Prints all possible log output.
        /// This includes all warnings, errors and basic debug messages.
        /// ]]>
        /// </summary>
        Debug = 0,
        
        /// <summary>
        ///<![CDATA[
        /// Prints all possible log output.
        /// This includes all warnings, errors and some basic debug messages.
        /// ]]>
        /// </summary>
        Verbose = 1,
        
        /// <summary>
        ///<![CDATA[
        /// Prints warning and error messages.
        /// ]]>
        /// </summary>
        Warning = 2,
        
        /// <summary>
        ///<![CDATA[
        /// Prints error messages.
        /// ]]>
        /// </summary>
        Error = 3,
        
        /// <summary>
        ///<![CDATA[
        /// Do not print any messages.
        /// ]]>
        /// </summary>
        None = 4
    }
}
