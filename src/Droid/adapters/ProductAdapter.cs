using System.Collections.Generic;

using Android.App;
using Android.Views;
using Android.Widget;

namespace AntiRupture.Droid
{
    /// <summary>
    /// Products of the PDV screen, each with a check box showing whether it is selected.
    /// </summary>
    public class ProductAdapter : BaseAdapter<Product>
    {
        List<Product> _products;
        Activity _context;

        public ProductAdapter(Activity context, List<Product> products)
        {
            _context = context;
            _products = products;
        }

        public override Product this[int position]
        {
            get
            {
                return _products[position];
            }
        }

        public override int Count
        {
            get
            {
                return _products.Count;
            }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            Product product = _products[position];
            View view = convertView; // re-use an existing view, if one is available

            if (view == null) // otherwise create a new one
            {
                view = _context.LayoutInflater.Inflate(Resource.Layout.pdv_product_cell, null);
            }

            TextView productNameLabel = view.FindViewById<TextView>(Resource.Id.pdv_product_cell_name);
            TextView parentProductNameLabel = view.FindViewById<TextView>(Resource.Id.pdv_product_cell_parent_name);
            CheckBox selectedCheckBox = view.FindViewById<CheckBox>(Resource.Id.pdv_product_cell_checkbox);

            productNameLabel.Text = product.Name;
            productNameLabel.Typeface = FontHelper.HelveticaNeueBoldFont(_context);
            parentProductNameLabel.Text = product.Parent_Product_Name;
            parentProductNameLabel.Typeface = FontHelper.HelveticaNeueFont(_context);

            // O clique é tratado pela linha da lista (ItemClick), o check box apenas mostra a seleção.
            selectedCheckBox.Focusable = false;
            selectedCheckBox.Clickable = false;
            selectedCheckBox.Checked = product.Selected;

            return view;
        }
    }
}
