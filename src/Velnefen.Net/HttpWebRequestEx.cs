/*
 * Declares an internal HttpWebRequest subclass whose only member hands serialization data to the
 * base constructor.
 */
using System.Net.NetworkInformation;
using System.Runtime.Serialization;

namespace Velnefen.Net
{
    internal class HttpWebRequestEx:System.Net.HttpWebRequest
    {
        /// <summary>
        /// Protected, so only derived classes can call it directly.
        /// </summary>
        protected HttpWebRequestEx(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext)
        {

        }
    }
}
