/*
 * Binds a list of ActivityProduct entries to rows inflated from rupture_product_cell. Each row
 * shows the product name in bold and the parent product name in the regular font. The row id is
 * the position.
 */
using System.Collections.Generic;

using Android.App;
using Android.Views;
using Android.Widget;

namespace AntiRupture.Droid
{
    /// <summary>
    /// Products of a rupture report.
    /// </summary>
    public class ActivityProductAdapter : BaseAdapter<ActivityProduct>
    {
        /// <summary>
        /// Held by reference, so the caller's changes to the list show only after
        /// NotifyDataSetChanged.
        /// </summary>
        List<ActivityProduct> _activityProducts;
        Activity _context;

        public ActivityProductAdapter(Activity context, List<ActivityProduct> activityProducts)
        {
            _context = context;
            _activityProducts = activityProducts;
        }

        public override ActivityProduct this[int position]
        {
            get
            {
                return _activityProducts[position];
            }
        }

        public override int Count
        {
            get
            {
                return _activityProducts.Count;
            }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ActivityProduct activityProduct = _activityProducts[position];
            View view = convertView; // re-use an existing view, if one is available

            if (view == null) // otherwise create a new one
            {
                // A view is inflated only when the list has none to recycle; the labels are
                // rebound on every call, so recycled rows never keep the old text.
                view = _context.LayoutInflater.Inflate(Resource.Layout.rupture_product_cell, null);
            }

            TextView productNameLabel = view.FindViewById<TextView>(Resource.Id.rupture_product_cell_name);
            TextView parentProductNameLabel = view.FindViewById<TextView>(Resource.Id.rupture_product_cell_parent_name);

            productNameLabel.Text = activityProduct.Product_Name;
            // Fonts are set on every bind, fresh or recycled, because the typeface is requested by
            // family name each time.
            productNameLabel.Typeface = FontHelper.HelveticaNeueBoldFont(_context);
            parentProductNameLabel.Text = activityProduct.Parent_Product_Name;
            parentProductNameLabel.Typeface = FontHelper.HelveticaNeueFont(_context);

            return view;
        }
    }
}
