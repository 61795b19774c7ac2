/*
 * Data record for a product linked to an activity.
 */
namespace AntiRupture
{
    public class ActivityProduct
    {
        public string Id { get; set; }
        public string Product_Name { get; set; }
        public string Parent_Product_Name { get; set; }
    }
}
