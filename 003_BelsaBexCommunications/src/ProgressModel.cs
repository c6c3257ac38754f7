using System;

namespace BelsaBex.Communications
{
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(ProgressModel progressReport)
        {
            ProgressReport = progressReport;
        }

        /// <summary>
        /// Settable so a handler can receive an updated report on the same event args.
        /// </summary>
        public ProgressModel ProgressReport { get; set; }
    }
    public class ProgressModel
    {
        /// <summary>
        /// Stages are counted from 1; both default to a single stage.
        /// </summary>
        public int NumberOfStages { get; set; } = 1;

        public int CurrentStage { get; set; } = 1;

        /// <summary>
        /// The minimum step is rarely used. It allows for a progress model, that might contain less than absolutely all the task
        /// steps (used to calculate percentage) to not use 100% of maximum, so that it can start in a lower percentage number
        /// and then give percentage progress using the default 0 to x progress step.
        /// Example: I only want to use a maximum of 1000 steps, but I have 1500 steps to complete the entire progress.
        /// I can set maximum = 1000, create two models and set one a the lower progress, and one as the upper steps to 500 to 1500
        /// </summary>
        public int Minimum { get; set; }

        public int Current { get; set; }

        public int Maximum { get; set; }

        public int Percentage
        {
            get
            {
                // Integer division truncates, e.g. 2 of 3 gives 66; Minimum is not subtracted, and
                // a zero Maximum yields 0 instead of dividing by zero.
                return this.Maximum == 0 ? 0 : this.Current * 100 / this.Maximum;
            }
        }

        public bool IsFinished { get; set; }

        public bool IsIndeterminate { get; set; }
    }
}
