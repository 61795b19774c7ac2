/*
 * Generic envelope for a query reply. It carries error and warning flags and messages, response
 * timings, and a typed page of results.
 */
namespace AntiRupture
{
    public class RootObject<T>
    {
        public bool hasErrors { get; set; }
        public bool hasWarnings { get; set; }
        /// <summary>
        /// Paged result whose items are deserialized as T.
        /// </summary>
        public QueryResponse<T> queryResponse { get; set; }
        /// <summary>
        /// Untyped payload, kept as object.
        /// </summary>
        public object response { get; set; }
        public double queryDatabaseResponseTime { get; set; }
        public double queryEndToEndResponseTime { get; set; }
        public string errors { get; set; }
        public string warnings { get; set; }
    }
}
