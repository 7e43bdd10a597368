/*
 * Loads data asynchronously into a settable DataObject of reference type T.
 */
using System.Threading.Tasks;

namespace IxbeLor.Core.Interfaces
{
    public interface IDataLoadHandler<T> where T : class
    {
        T DataObject { get; set; }
        
        Task LoadData();
    }
}
