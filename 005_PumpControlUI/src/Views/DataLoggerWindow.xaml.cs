/*
 * Logging window: MultiPumpControl is the DataContext, so the markup binds to its state, and the
 * handlers call its file DataLogger and its DBLoggerAndCloud. The suffix text box feeds both the
 * database job name and the file logger's restart. Starting or stopping the database job restarts
 * an active file recording so that its files follow the job.
 */
using PumpControl;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace PumpControl_UI.Views
{
    /// <summary>
    /// Interaction logic for DataLoggerWindow.xaml
    /// </summary>
    public partial class DataLoggerWindow : Window
    {
        private readonly MultiPumpControl mpc = null;
        public DataLoggerWindow(MultiPumpControl mpc)
        {
            this.mpc = mpc;
            InitializeComponent();

            this.DataContext = mpc;

        }

        private void TbFilenameSuffix_KeyUp(object sender, KeyEventArgs e)
        {
            // Runs on every key release, so text over 30 characters, typed or pasted, is cut on
            // the next key up. For example, 34 characters gives Remove(30, 4), which keeps the
            // first 30 and moves the caret to the end.
            const int maxStrSize = 30;
            if (TbFilenameSuffix.Text.Length > maxStrSize)
            {
                TbFilenameSuffix.Text = TbFilenameSuffix.Text.Remove(maxStrSize, TbFilenameSuffix.Text.Length - maxStrSize);
                TbFilenameSuffix.CaretIndex = TbFilenameSuffix.Text.Length;
            }
        }

        private void BtnRename_Click(object sender, RoutedEventArgs e)
        {
            // The job name changes first, and then the file logger restarts with the same suffix.
            // The error check reads the logger's state after that restart.
            mpc.DBLoggerAndCloud.ChangeJobName(TbFilenameSuffix.Text);
            mpc.DataLogger.Restart(TbFilenameSuffix.Text);
            if (mpc.DataLogger.Data.Error) MessageBox.Show(mpc.DataLogger.Data.ErrorMessage, Helper.TryFindTranslation("Error").ToString());
        }

        private void BtnFileStart_Click(object sender, RoutedEventArgs e)
        {
            mpc.DataLogger.Restart(TbFilenameSuffix.Text, true);
        }

        private void BtnOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            OpenFolder();
        }

        private void OpenFolder()
        {
            try
            {
                string folderName = mpc.DataLogger.Data.Folder;
                // A failure to start Explorer is shown in a message box instead of leaving the
                // handler.
                System.Diagnostics.Process.Start("explorer.exe", folderName);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }


        private void BtnDBStart_Click(object sender, RoutedEventArgs e)
        {
            mpc.DBLoggerAndCloud.StartMainJob(TbFilenameSuffix.Text);
            // Only an active file recording is restarted, so starting the database job never
            // starts a stopped file logger.
            if (mpc.DataLogger.Data.Recording) mpc.DataLogger.Restart(TbFilenameSuffix.Text);//restart with new name
        }
        private void BtnDBStop_Click(object sender, RoutedEventArgs e)
        {
            mpc.DBLoggerAndCloud.StopMainJob();
            if (mpc.DataLogger.Data.Recording) mpc.DataLogger.Restart(TbFilenameSuffix.Text, true);//restart to dir.
        }


        private void BtnResetTime_Click(object sender, RoutedEventArgs e)
        {
            // Sets the countdown back to the configured autostart time.
            mpc.DBLoggerAndCloud.Data.StartCountdownCounter = mpc.DBLoggerAndCloud.Settings.DBAutostartCountdownTime;
        }


        private void BtnCloudStart_Click(object sender, RoutedEventArgs e)
        {
            mpc.DBLoggerAndCloud.StartExportingToCloud();
        }

        private void BtnCloudStop_Click(object sender, RoutedEventArgs e)
        {
            mpc.DBLoggerAndCloud.StopExportingToCloud(true);
        }


        private void BtnCopyOJP_Click(object sender, RoutedEventArgs e)
        {
            // When the value is null, empty or whitespace, nothing is copied or shown; the link
            // handler below follows the same rule.
            if (!string.IsNullOrWhiteSpace(mpc.DBLoggerAndCloud.Data.CloudOJP))
            {
                Clipboard.SetText(mpc.DBLoggerAndCloud.Data.CloudOJP);
                System.Windows.MessageBox.Show(mpc.DBLoggerAndCloud.Data.CloudOJP, Helper.TryFindTranslation("CopyToClipboard"));
            }
        }

        private void BtnGenerateLink_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(mpc.DBLoggerAndCloud.Data.CloudOJPLink))
            {
                Clipboard.SetText(mpc.DBLoggerAndCloud.Data.CloudOJPLink);
                System.Windows.MessageBox.Show(mpc.DBLoggerAndCloud.Data.CloudOJPLink, Helper.TryFindTranslation("CopyToClipboard"));
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
