namespace VelneLio.ConsoleClient
{
    /// <summary>
    /// One parsed command-line item; a switch may carry no value.
    /// </summary>
    internal sealed class CommandLineParameter
    {
        #region Properties

        public string Name { get; set; }
        public bool IsSwitch { get; set; }
        public string Value { get; set; }

        #endregion
    }
}
