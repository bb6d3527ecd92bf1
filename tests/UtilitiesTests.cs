/*
 * Checks AsyncRelayCommand and its generic form through ICommand. While the action runs,
 * CanExecute is false. An exception from the action reaches the IErrorHandler, and afterwards the
 * command can run again. Also checks that BCDToBinary reads the least significant byte first.
 */
using System.Windows.Input;
using Utilities;

namespace Tests
{
    public class UtilitiesTests
    {
        class Handler : IErrorHandler
        {
            /// <summary>
            /// HandleError completes this source, so the test can await the exception the command
            /// passed on.
            /// </summary>
            public readonly TaskCompletionSource<Exception> Error = new();
            public void HandleError(Exception ex) => Error.SetResult(ex);
        }

        [Fact]
        public async Task AsyncRelayCommandHandsFailureToHandlerAndCannotRunTwice()
        {
            var handler = new Handler();
            var release = new TaskCompletionSource();
            // The action waits on release, so the command is still running when CanExecute is
            // asked.
            ICommand command = new AsyncRelayCommand(async () => { await release.Task; throw new InvalidOperationException("fired"); }, null, handler);

            command.Execute(null);
            Assert.False(command.CanExecute(null));
            release.SetResult();

            var error = await handler.Error.Task.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal("fired", error.Message);
            Assert.True(command.CanExecute(null));
        }

        [Fact]
        public async Task GenericAsyncRelayCommandPassesParameterAndHandsFailureToHandler()
        {
            var handler = new Handler();
            var release = new TaskCompletionSource();
            ICommand command = new AsyncRelayCommand<string>(async s => { await release.Task; throw new InvalidOperationException(s); }, s => s != "no", handler);

            // The predicate refuses "no" and allows "param", yet CanExecute("param") is false
            // while the first run is in progress.
            Assert.False(command.CanExecute("no"));
            command.Execute("param");
            Assert.False(command.CanExecute("param"));
            release.SetResult();

            var error = await handler.Error.Task.WaitAsync(TimeSpan.FromSeconds(5));
            // The message is the parameter itself, which shows that Execute handed "param" to the
            // action.
            Assert.Equal("param", error.Message);
        }

        [Fact]
        public void BCDToBinaryReadsIcomFrequencyLeastSignificantByteFirst()
        {
            // Each byte holds two decimal digits; taken from the last byte they read 01 45 50 00
            // 00, which gives 145500000.
            Assert.Equal(145500000L, BCDTransforms.BCDToBinary(new byte[] { 0x00, 0x00, 0x50, 0x45, 0x01 }));
        }
    }
}
