namespace RageBuildTasks
{
    using RSG.Base.Command;
    using RSG.Base.SCM;

    public class RevertChangelist : RagePerforceTaskBase
    {
        /// <summary>
        /// When implemented in a derived class, executes a task.
        /// </summary>
        /// <returns>
        /// true if the task executed successfully; otherwise, false.
        /// </returns>
        public override bool Execute()
        {
            // Any status the call leaves unsuccessful makes the task report failure to MSBuild.
            RSG.Base.Command.rageStatus status = new rageStatus();
            RSG.Base.SCM.ragePerforce.RevertChangelist(out status);

            if (!status.Success())
            {
                return false;
            }
            return true;
        }
    }
}
