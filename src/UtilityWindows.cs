using System.ComponentModel;

namespace MelvaZo
{
    /// <summary>
    /// The Utility members that need a window: the progress dialog, and the connection test, which
    /// reaches zDispenseAPI and so msgBox.
    /// </summary>
    public static partial class Utility
    {
        /// <summary>
        /// Runs work on the worker and shows the progress window with the text and percent it
        /// reports; returns once the work has ended, or once Cancel has stopped the worker.
        /// </summary>
        public static void progressBar(BackgroundWorker worker, frmProgress progress, DoWorkEventHandler work)
        {
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += work;
            worker.ProgressChanged += (sender, e) =>
            {
                progress.ProgressValue = e.ProgressPercentage;
                progress.ProgressText = e.UserState as string;
            };
            worker.RunWorkerCompleted += (sender, e) =>
            {
                if (progress.IsVisible)
                    progress.Close();
            };
            progress.Cancel += (sender, e) =>
            {
                worker.CancelAsync();
                progress.Close();
            };
            worker.RunWorkerAsync();
            progress.ShowDialog();
        }

        /// <summary>
        /// Tests the connection of the saved dispense system and sets dispenseConnected.
        /// </summary>
        public static bool checkCon()
        {
            switch (dispenseDetails.dispenseType)
            {
                case 1:
                case 5:
                    dispenseDetails.dispenseConnected = posworksAPI.testPosworks(false) || posworksAPI.testPosworks(true);
                    break;
                case 2:
                    dispenseDetails.dispenseConnected = minfosAPI.testMinfos();
                    break;
                case 3:
                    dispenseDetails.dispenseConnected = zDispenseAPI.testZDispense();
                    break;
                case 4:
                    dispenseDetails.dispenseConnected = corumAPI.testCorum();
                    break;
                default:
                    dispenseDetails.dispenseConnected = false;
                    break;
            }
            return dispenseDetails.dispenseConnected;
        }
    }
}
