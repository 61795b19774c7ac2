/*
 * Product record with identifiers, codes, record type and parent name.
 */
using Newtonsoft.Json;

namespace AntiRupture
{
    public class Product
    {
        public string Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Record_Type_Name { get; set; }
        public string External_Id_1 { get; set; }
        public string Parent_Product_Name { get; set; }

		/// <summary>
		/// Selection flag kept alongside the product's data fields.
		/// </summary>
		public bool Selected { get; set; }
    }
}
