/*
 * Binds users to the rows of a ranking list. Each row shows the user's rank (index plus one),
 * name, activity count and last activity date, and only the row at UserPosition is set in the bold
 * font.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace AntiRupture.Droid
{
    public class RankingAdapter : BaseAdapter<User>
    {
        /// <summary>
        /// Held by reference, not copied, so every Count, indexer and GetView call reads the list
        /// as it is at that moment.
        /// </summary>
        List<User> _users;
        Activity _context;

        public RankingAdapter(Activity context, List<User> users, int userPosition)
        {
            _context = context;
            _users = users;
            UserPosition = userPosition;
        }

        /// <summary>
        /// Position (row index) of the logged user in the list, -1 when the user is not in it.
        /// </summary>
        public int UserPosition { get; set; }

        public override User this[int position]
        {
            get
            {
                return _users[position];
            }
        }

        public override int Count
        {
            get
            {
                return _users.Count;
            }
        }

        /// <summary>
        /// The row index is the id, so an id names a place in the list, not a user.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            User user = _users[position];
            View view = convertView; // re-use an existing view, if one is available

            if (view == null) // otherwise create a new one
            {
                // Only reached when no recycled view is given; the labels below are filled on
                // every call either way.
                view = _context.LayoutInflater.Inflate(Resource.Layout.ranking_cell, null);
            }

            TextView positionLabel = view.FindViewById<TextView>(Resource.Id.ranking_cell_position);
            TextView nameLabel = view.FindViewById<TextView>(Resource.Id.ranking_cell_name);
            TextView pointsLabel = view.FindViewById<TextView>(Resource.Id.ranking_cell_points);
            TextView lastSendLabel = view.FindViewById<TextView>(Resource.Id.ranking_cell_last_send);

            positionLabel.Text = (position + 1).ToString();
            nameLabel.Text = user.Name;
            pointsLabel.Text = user.Number_of_Activities__c.ToString();
            // The '/' in the pattern is the current culture's date separator, so some cultures
            // print another character.
            lastSendLabel.Text = String.Format("{0:dd/MM/yyyy}", user.Last_Activity_Start_Date__c);

            // A linha do usuário logado fica em negrito.
            Typeface typeface = position == UserPosition ? FontHelper.HelveticaNeueBoldFont(_context) : FontHelper.HelveticaNeueFont(_context);
            // Each label gets a font on every call, so a recycled row that was bold goes back to
            // regular.
            positionLabel.Typeface = typeface;
            nameLabel.Typeface = typeface;
            pointsLabel.Typeface = typeface;
            lastSendLabel.Typeface = typeface;

            return view;
        }
    }
}
