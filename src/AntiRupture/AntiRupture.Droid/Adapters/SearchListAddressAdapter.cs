/*
 * Binds a list of place-search results to the rows of a list view. The caller keeps the list and
 * passes it in, and the indexer and Count read it live, so the caller changes the list in place
 * and then calls NotifyDataSetChanged. Each row shows only an address line and a fixed map marker.
 */
using System.Collections.Generic;
using Android.Widget;
using Android.Views;
using Android.App;
using AntiRupture.Droid;

namespace AntiRupture.Droid
{
    public class SearchListAddressAdapter : BaseAdapter<MapResultItem>
    {
        private List<MapResultItem> _mapResultItems;
        private Activity _context;
        /// <summary>
        /// GetView overwrites these view properties on every call, so they hold the views of
        /// whichever row was bound last, not those of any particular row.
        /// </summary>
        public TextView AccoutNameLabel { get; set; }
        public TextView AddressLabel { get; set; }
        public ImageView LeftAcessoryIcon { get; set; }
        public TextView DistanceLabel { get; set; }

        public SearchListAddressAdapter(Activity context, List<MapResultItem> mapResultItems)
        {
            this._context = context;
            this._mapResultItems = mapResultItems;
        }

        public override MapResultItem this[int position]
        {
            get { return _mapResultItems[position]; }
        }

        public override int Count
        {
            get { return _mapResultItems.Count; }
        }

        public override long GetItemId(int position)
        {
            // The row position doubles as the id, so ids change whenever the list is refilled or
            // reordered.
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            MapResultItem item = _mapResultItems[position];

            View view = convertView;
            if (view == null)
            {
                view = _context.LayoutInflater.Inflate(Resource.Layout.SearchResultItemView, null);
            }

            AccoutNameLabel = view.FindViewById<TextView>(Resource.Id.accountNameLabel);
            AccoutNameLabel.Visibility = ViewStates.Gone;

            AddressLabel = view.FindViewById<TextView>(Resource.Id.addressLabel);
            LeftAcessoryIcon = view.FindViewById<ImageView>(Resource.Id.leftAcessoryIcon);
            DistanceLabel = view.FindViewById<TextView>(Resource.Id.distanceLabel);
            DistanceLabel.Visibility = ViewStates.Gone;

            LeftAcessoryIcon.SetImageResource(Resource.Drawable.map_marker);

            AddressLabel.Text = item.Primary_Text + ", " + item.Secondary_Text;

            return view;
        }

    }


}
