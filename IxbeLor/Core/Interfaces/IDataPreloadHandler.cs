/*
 * Same shape as a load handler, but fills PreloadedDataObject through PreloadDataObject.
 */
using System.Threading.Tasks;

namespace IxbeLor.Core.Interfaces
{
    public interface IDataPreloadHandler<T> where T : class
    {
        T PreloadedDataObject { get; set; }
        
        Task PreloadDataObject();
    }
}
