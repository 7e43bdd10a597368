/*
 * Anything that can run an asynchronous Preload step returning a Task.
 */
using System.Threading.Tasks;

namespace IxbeLor.Core.Interfaces
{
    public interface IPreloadable
    {
        Task Preload();
    }
}
