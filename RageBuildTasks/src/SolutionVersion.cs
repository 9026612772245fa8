namespace RageBuildTasks
{
    /// <summary>
    /// The solution file format versions that a solution's "Format Version" header names.
    /// </summary>
    public enum SolutionVersion
    {
        Unknown,
        Format700,
        Format800,
        Format900,
        Format1000,
        Format1100,
        Format1200
    }
}
