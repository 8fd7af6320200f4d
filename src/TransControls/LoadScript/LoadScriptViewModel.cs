/*
 * Starts the script load on a thread-pool task while a timer advances a progress value on the UI
 * thread, then closes the owning window. The progress runs on a fixed schedule, independent of
 * when the load task finishes.
 */
using CommunityToolkit.Mvvm.Input;
using System.Threading.Tasks;
using RalmeRo.Models;
using Avalonia.Threading;
using RalmeRo.ViewModels;


namespace RalmeRo.TransControls.LoadScript;
internal partial class LoadScriptViewModel : ViewModelBase
{
    private LoadScriptWindow _currWindow;


    private bool _isIndeterminate;
    public bool IsIndeterminate
    {
        get => _isIndeterminate;
        set => SetAndRaise(ref _isIndeterminate, value);
    }

    private int _indeterminateVal;
    public int IndeterminateVal
    {
        get => _indeterminateVal;
        set => SetAndRaise(ref _indeterminateVal, value);
    }


    public LoadScriptViewModel(LoadScriptWindow currWin)
    {
        _currWindow = currWin;
    }

    [RelayCommand]
    private void ExecuteOk()
    {
        IsIndeterminate = true;

        Task.Run(() =>
        {
            ScriptHelper.loadScript();
        });

        IndeterminateVal = 1;
        // Elapsed runs on a thread-pool thread, so each tick is sent to the UI thread because it
        // changes bound properties and closes the window. Starting at 1 and adding 2 per 100 ms
        // tick, the value reaches 101 on the 50th tick, about five seconds in, and the timer is
        // then disposed.
        var timer = new System.Timers.Timer(100);
        timer.Elapsed += (_, _) =>
        {
            Dispatcher.UIThread.Invoke(() =>
            {
                IndeterminateVal += 2;

                if(IndeterminateVal >= 100)
                {
                    timer.Dispose();
                    _currWindow.Close();
                }
            });
        };

        timer.Start();
    }

    [RelayCommand]
    private void ExecuteCancel()
    {
        _currWindow.Close();
    }
}
