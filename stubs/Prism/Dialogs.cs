// Stand-in for Prism's dialog service (Prism is not served): the members the client calls. The
// dialog is a WPF message box showing the "message" parameter; it needs the WPF assemblies and so
// does not run under Mono.
using System;
using System.Windows;

namespace Prism.Services.Dialogs
{
    public class DialogParameters : ParametersBase
    {
    }

    public enum ButtonResult
    {
        OK,
        Cancel
    }

    public interface IDialogResult
    {
        ButtonResult Result { get; }
    }

    public class DialogResult : IDialogResult
    {
        public DialogResult(ButtonResult result)
        {
            Result = result;
        }

        public ButtonResult Result { get; }
    }

    public interface IDialogService
    {
        void ShowDialog(string name, DialogParameters parameters, Action<IDialogResult> callback);
    }

    public class DialogService : IDialogService
    {
        public void ShowDialog(string name, DialogParameters parameters, Action<IDialogResult> callback)
        {
            var answer = MessageBox.Show(parameters.GetValue<string>("message"), name, MessageBoxButton.OKCancel);
            callback(new DialogResult(answer == MessageBoxResult.OK ? ButtonResult.OK : ButtonResult.Cancel));
        }
    }
}
