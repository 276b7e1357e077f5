using System.Windows.Threading;


namespace BelveNex.SMC.Managers
{
    /// <summary>
    /// A helper class, that helps to crate DoEvents for WPF to setup progress indicators
    /// </summary>
    public class DispatcherHelper
    {
        /// <summary>
        ///  A WPF specific code to execute doEvents() to push the current progress to UI
        /// </summary>
        public static void DoEvents()
        {
            // Pushing a nested frame lets the dispatcher run every queued item above Background
            // priority, such as layout and render, before returning.
            var frame = new DispatcherFrame();
            // The queued callback ends the nested frame once higher-priority work has drained.
            var exitOperation = Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                                                    exitFrameCallback, frame);
            Dispatcher.PushFrame(frame);
            // If the frame exited some other way, abort the pending callback so it cannot stop a
            // later frame.
            if (exitOperation.Status != DispatcherOperationStatus.Completed)
            {
                exitOperation.Abort();
            }
        }
        #region private methods

        private static DispatcherOperationCallback exitFrameCallback = new DispatcherOperationCallback(ExitFrame);


        private static object ExitFrame(object state)
        {
            var frame = state as DispatcherFrame;
            frame.Continue = false;
            return null;
        }
        #endregion
    }
}
