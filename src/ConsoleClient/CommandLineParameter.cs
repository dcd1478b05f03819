/*
 * Holds one command-line parameter: a name, a switch flag and a value.
 */
namespace VelneLio.ConsoleClient
{
    internal sealed class CommandLineParameter
    {
        public string Name
        { get; set; }
        public bool IsSwitch
        { get; set; }
        public string Value
        { get; set; }
    }
}
