using System;
using System.Windows;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;

namespace AlvoVo
{
    /// <summary>
    /// Interaction logic for AlvoVoWindow.xaml
    /// </summary>
    public partial class AlvoVoWindow : Window
    {
        
        /// <summary>
        /// If the service check fails, no flash starts and the window stays open until the user
        /// closes it.
        /// </summary>
        public AlvoVoWindow()
        {
            InitializeComponent();
            // The model is created before the Closing handler so the handler can capture it, and
            // it is assigned as DataContext only after the handler is attached.
            AlvoVoModel model = new AlvoVoModel();

            // Handle the window closing event
            this.Closing += (s, e) =>
            {
                // When the model has already exited on error, closing proceeds without prompting
                // and without restarting the service.
                if (AlvoVoModel.ExitedOnError == false)
                {
                    if (model.FlashInProgress)
                    {
                        var result = MessageBox.Show(
                            "Flashing is in progress. Interrupting it may cause the direction finder to become unresponsive or malfunction.\n" +
                            "Please wait until flashing completes before closing the application.\n\n" +
                            "Do you want to force close?",
                            "Flash In Progress",
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Warning,
                            MessageBoxResult.No);

                        // No is the default button, so pressing Enter or Escape keeps the window
                        // open rather than interrupting the flash.
                        if (result == MessageBoxResult.No)
                        {
                            e.Cancel = true; // Cancel the close operation
                        }
                    }
                    else
                    {
                        // Restart the service if needed
                        model.RestartServiceIfNeeded();
                    }
                }
            };
            this.DataContext = model;

            // Verify the DDF service is running and disconnect it. If it's not running, keep the window open for the user to manually exit or unplug USB.
            if (model.CheckForRunningService())
            {
                
                // Start the flash operation
                var flashTask = model.Flash();
                // The continuation runs on a thread-pool thread, not the UI thread, so the message
                // boxes here have no owner window and Close must be marshalled through the
                // Dispatcher.
                flashTask.ContinueWith(t =>
                {
                    if (flashTask.IsFaulted)
                    {
                        MessageBox.Show($"An error occurred: {flashTask.Exception?.GetBaseException().Message}",
                                            "Error",
                                            MessageBoxButton.OK,
                                            MessageBoxImage.Error);
                    }
                    else if (flashTask.IsCompletedSuccessfully && flashTask.Result == false)
                    {
                        // A false result means flashing finished without an exception but did not
                        // succeed; the window still closes afterwards.
                        MessageBox.Show($"Flashing failed. Program will exit.\r" + "Cycle power to the unit.",
                                            "Failure",
                                            MessageBoxButton.OK,
                                            MessageBoxImage.Warning);
                    }
                    else if (flashTask.IsCompletedSuccessfully)
                    {
                        // No sensitive data is being processed here, only a generic success message is shown
                        MessageBox.Show($"Flashing successful! Program will exit.",
                                        "Success",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Information);
                    }

                    //Close the window
                    Dispatcher.Invoke(() =>
                    {
                        // Closing here raises the Closing handler; FlashInProgress is expected to
                        // be false by now, so it takes the restart branch unless ExitedOnError is
                        // set.
                        this.Close();
                    });
                });

            }
        }

        /// <summary>
        /// Handles the click event of the Close button.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
