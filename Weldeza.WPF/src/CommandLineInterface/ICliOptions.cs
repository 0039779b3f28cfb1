namespace CommandLineInterface
{
    /// <summary>
    /// A command-line verb (start, stop, continue) that can be written back as text.
    /// </summary>
    public interface ICliOptions
    {
    }
}
