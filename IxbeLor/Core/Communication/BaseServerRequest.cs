/*
 * Empty data-contract base class for server requests, adding no members.
 */
using System.Runtime.Serialization;

namespace IxbeLor.Core.Communication
{
    [DataContract]
    public class BaseServerRequest
    {
    }
}
