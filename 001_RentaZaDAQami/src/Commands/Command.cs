/*
 * Synchronous counterpart of AsyncCommand: Execute raises the started event, calls DoExecute, then
 * raises the completed event carrying the parameter and result, which CommandCompletedEventArgs
 * packages for listeners.
 */
using System.Windows.Input;

namespace RentaZa.DAQami.Commands
{
    public abstract class Command : CommandBase
    {
        public Command()
        {
        }
        public override void Execute(object parameter)
        {
            FireCommandStartedEvent();
            var result = DoExecute(parameter);
            FireCommandCompletedEvent(parameter, result);
        }

        protected abstract object DoExecute(object parameter);
    }

    /// <summary>
    /// Read-only bundle of the command, its parameter and the value its work returned.
    /// </summary>
    public class CommandCompletedEventArgs : System.EventArgs
    {
        public CommandCompletedEventArgs(ICommand command, object parameter, object result)
        {
            Command = command;
            Parameter = parameter;
            Result = result;
        }

        public ICommand Command { get; private set; }
        public object Parameter { get; private set; }
        public object Result { get; private set; }
    }

}
