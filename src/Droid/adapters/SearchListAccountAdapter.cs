/*
 * Binds a list of Account items to rows of the search_list_account layout. GetView reuses the
 * recycled row when given one and inflates a new one otherwise, then fills in the account's name,
 * full address, a fixed icon and a distance label. The distance comes from a string in metres and
 * is shown in metres or kilometres. The view properties only hold references to the row bound
 * last.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace AntiRupture.Droid
{
    public class SearchListAccountAdapter : BaseAdapter<Account>
    {
        List<Account> _accounts;
        Activity _context;

        public SearchListAccountAdapter(Activity context, List<Account> accounts)
        {
            _context = context;
            _accounts = accounts;
        }

        /// <summary>
        /// Each GetView call overwrites these, so outside GetView they point at whichever row was
        /// drawn last, not at any given position.
        /// </summary>
        public TextView AccoutNameLabel { get; set; }
        public TextView AddressLabel { get; set; }
        public ImageView LeftAcessoryIcon { get; set; }
        public TextView DistanceLabel { get; set; }

        public override Account this[int position]
        {
            get
            {
                return _accounts[position];
            }
        }

        public override int Count
        {
            get
            {
                return _accounts.Count;
            }
        }

        /// <summary>
        /// Ids are just positions, so an id stays tied to a slot, not to an account, when the list
        /// changes.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            Account account = _accounts[position];
            View view = convertView; // re-use an existing view, if one is available

            if (view == null) // otherwise create a new one
            {
                view = _context.LayoutInflater.Inflate(Resource.Layout.search_list_account, null);
            }

            AccoutNameLabel = (TextView)view.FindViewById(Resource.Id.accountNameLabel);
            AddressLabel = (TextView)view.FindViewById(Resource.Id.adressLabel);
            LeftAcessoryIcon = (ImageView)view.FindViewById(Resource.Id.leftAccessoryIcon);
            DistanceLabel = (TextView)view.FindViewById(Resource.Id.distanceLabel);
            LeftAcessoryIcon.SetImageResource(Resource.Drawable.mid_label);

            // A null distance blanks the label, which also clears any text left on a reused row.
            if (account.Selling_Geo_Distance == null)
            {
                DistanceLabel.Text = string.Empty;
            }
            else
            {
                // The raw value is parsed with the invariant culture, so a dot is the decimal
                // separator, then turned into kilometres and rounded to two decimals: "1234" gives
                // 1.23 and shows "1.23 Km".
                var distance = Math.Round(Double.Parse(account.Selling_Geo_Distance, System.Globalization.CultureInfo.InvariantCulture) / 1000, 2);

                // Under one kilometre the rounded value goes back to metres, so "500" gives 0.5
                // and shows "500m", and metres come out in steps of ten; the number itself is
                // formatted with the current culture.
                DistanceLabel.Text = distance < 1 ? distance * 1000 + "m" : distance + " Km";
            }

            AccoutNameLabel.Text = account.Name;
            AddressLabel.Text = account.FullAddress();

            return view;
        }
    }
}
