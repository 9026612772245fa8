/*
 * Implements IBuildEngine so a task's logging can be checked after Execute. Errors, warnings and
 * messages each go into their own list in the order they arrive, and custom events are dropped.
 * Building other projects is refused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Build.Framework;

namespace Tests
{
    /// <summary>
    /// Stands in for MSBuild's engine: records what a task logs.
    /// </summary>
    public class FakeBuildEngine : IBuildEngine
    {
        /// <summary>
        /// Only the message text is kept; tests read entries by index, so order matters.
        /// </summary>
        public List<string> Errors = new List<string>();

        public List<string> Warnings = new List<string>();

        public List<string> Messages = new List<string>();

        public bool ContinueOnError
        {
            // Always false, so from the engine's side a task is never told to continue on error.
            get { return false; }
        }

        public int LineNumberOfTaskNode
        {
            get { return 0; }
        }

        public int ColumnNumberOfTaskNode
        {
            get { return 0; }
        }

        public string ProjectFileOfTaskNode
        {
            get { return "test.proj"; }
        }

        public bool BuildProjectFile(string projectFileName, string[] targetNames, IDictionary globalProperties, IDictionary targetOutputs)
        {
            // A task that tries to build another project makes the test fail at once instead of
            // going on.
            throw new NotSupportedException();
        }

        public void LogCustomEvent(CustomBuildEventArgs e)
        {
        }

        public void LogErrorEvent(BuildErrorEventArgs e)
        {
            Errors.Add(e.Message);
        }

        public void LogWarningEvent(BuildWarningEventArgs e)
        {
            Warnings.Add(e.Message);
        }

        public void LogMessageEvent(BuildMessageEventArgs e)
        {
            Messages.Add(e.Message);
        }
    }
}
