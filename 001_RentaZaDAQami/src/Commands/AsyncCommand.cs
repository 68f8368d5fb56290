/*
 * Runs a command's work as a task: Execute raises the started event, awaits DoExecuteAsync, then
 * raises the completed event with its result.
 */
namespace RentaZa.DAQami.Commands
{
    using System.Threading.Tasks;

    public abstract class AsyncCommand : CommandBase
    {
        public AsyncCommand()
        {
        }

        public override async void Execute(object parameter)
        {
            this.FireCommandStartedEvent();
            var result = await this.DoExecuteAsync(parameter);
            this.FireCommandCompletedEvent(parameter, result);
        }

        protected abstract Task<object> DoExecuteAsync(object parameter);
    }
}
