/*
 * Binds Product entries to rows inflated from brand_cell, each showing the product's Name in the
 * regular font. Rows are recycled when the list supplies a view, and the row id is the position.
 */
using System.Collections.Generic;

using Android.App;
using Android.Views;
using Android.Widget;

namespace AntiRupture.Droid
{
    public class BrandAdapter : BaseAdapter<Product>
    {
        /// <summary>
        /// Held by reference; changes to the caller's list appear after NotifyDataSetChanged.
        /// </summary>
        List<Product> _brands;
        Activity _context;

        public BrandAdapter(Activity context, List<Product> brands)
        {
            _context = context;
            _brands = brands;
        }

        public override Product this[int position]
        {
            get
            {
                return _brands[position];
            }
        }

        public override int Count
        {
            get
            {
                return _brands.Count;
            }
        }

        public override long GetItemId(int position)
        {
            // The position is the id, so ids are not stable when entries are inserted or removed.
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            Product brand = _brands[position];
            View view = convertView; // re-use an existing view, if one is available

            if (view == null) // otherwise create a new one
            {
                view = _context.LayoutInflater.Inflate(Resource.Layout.brand_cell, null);
            }

            TextView brandNameLabel = view.FindViewById<TextView>(Resource.Id.brand_cell_name);
            brandNameLabel.Text = brand.Name;
            brandNameLabel.Typeface = FontHelper.HelveticaNeueFont(_context);

            return view;
        }
    }
}
