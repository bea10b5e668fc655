// Stand-in for Microsoft.WindowsAPICodePack.Taskbar: the Windows taskbar's progress bar.
// No registry serves the package and there is no taskbar here; the manager keeps the
// state and value it is handed so that the library's calls run.
namespace Microsoft.WindowsAPICodePack.Taskbar
{
    public enum TaskbarProgressBarState
    {
        NoProgress,
        Indeterminate,
        Normal,
        Error,
        Paused
    }

    public class TaskbarManager
    {
        private static readonly TaskbarManager _instance = new TaskbarManager();

        public static TaskbarManager Instance
        {
            get { return _instance; }
        }

        public TaskbarProgressBarState State { get; private set; }
        public int Value { get; private set; }
        public int Maximum { get; private set; }

        public void SetProgressState(TaskbarProgressBarState state)
        {
            this.State = state;
        }

        public void SetProgressValue(int currentValue, int maximumValue)
        {
            this.Value = currentValue;
            this.Maximum = maximumValue;
        }
    }
}
