// Stand-in for VagabondK's InstantCommand<T> (the VagabondK package is not served): an ICommand made from an Action<T>.
using System.Windows.Input;

namespace VagabondK;

public class InstantCommand<T>(Action<T> execute) : ICommand
{
    public event EventHandler? CanExecuteChanged { add { } remove { } }

    public bool CanExecute(object? parameter) => true;

    public void Execute(object? parameter) => execute((T)parameter!);
}
