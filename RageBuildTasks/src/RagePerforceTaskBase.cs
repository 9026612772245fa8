namespace RageBuildTasks
{
    /// <summary>
    /// The base of the tasks that work on Perforce through RSG.Base.SCM.ragePerforce.
    /// </summary>
    public abstract class RagePerforceTaskBase : RageTaskBase
    {
    }
}
