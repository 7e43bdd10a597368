/*
 * An asynchronous unit of work that also reports its CommandType.
 */
using System.Threading.Tasks;

namespace IxbeLor.Core.Commands
{
    public interface ICommand
    {
        Task ExecuteAsync();
        
        CommandType CommandType { get; }
    }
}
