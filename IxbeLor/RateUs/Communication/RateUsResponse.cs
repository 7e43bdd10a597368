using IxbeLor.Core.Communication;
using System.Runtime.Serialization;

namespace IxbeLor.RateUs.Communication
{
    /// <summary>
    /// Implements a response for the rate us functionality.
    /// </summary>
    [DataContract]
    public class RateUsResponse : BaseResponse
    {
        /// <summary>
        /// The input data for the response.
        /// </summary>
        [DataMember(Name = "data")]
        public CommonData Data
        {
            // Read from the "data" key of the payload; if that key is absent, deserialization
            // leaves this property null.
            get;
            set;
        }

        /// <summary>
        /// Implements a class for data input parameters.
        /// </summary>
        [DataContract]
        public class CommonData
        {
            /// <summary>
            /// The rate us Id.
            /// </summary>
            [DataMember(Name = "id")]
            public string Id
            {
                get;
                set;
            }

            /// <summary>
            /// The rating value.
            /// </summary>
            [DataMember(Name = "rate")]
            public int Rate
            {
                get;
                set;
            }

            /// <summary>
            /// The suggestion value.
            /// </summary>
            [DataMember(Name = "text")]
            public string Suggestion
            {
                // Read from the key "text", not "suggestion", so the property can be renamed
                // freely, but changing Name breaks the mapping.
                get;
                set;
            }
        }
    }
}
