/*
 * Runs a command asynchronously through one shared instance, raising a start event with the
 * command's CommandType before awaiting it and a finish event after it completes.
 */
using System;
using System.Threading.Tasks;
using IxbeLor.Core.Common;

namespace IxbeLor.Core.Commands
{
    public class CommandManager : LazySingleton<CommandManager>
    {
        public event Action<CommandType> OnStartExecuteCommand = _ => { };
        public event Action<CommandType> OnFinishExecuteCommand = _ => { };

        public async Task ExecuteAsync(ICommand command)
        {
            OnStartExecuteCommand.Invoke(command.CommandType);
            // If the command throws, the exception leaves here and the finish event is not raised.
            await command.ExecuteAsync();
            OnFinishExecuteCommand.Invoke(command.CommandType);
        }
    }
}
