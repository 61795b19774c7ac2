/*
 * Binds a list of ActivityCall records to rows of an Android ListView, each showing the account
 * name and the start date. The adapter reads straight from the list it was given, so a caller that
 * changes that list and then calls NotifyDataSetChanged gets refreshed rows.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using Android.Content;

namespace AntiRupture.Droid
{
	public class RuptureAdapter : BaseAdapter<ActivityCall>
	{
		private List<ActivityCall> _activityCalls;
		private Activity _context;

		public RuptureAdapter(Activity context, List<ActivityCall> activityCalls)
		{
			_context = context;
			// Stores the caller's list reference rather than a copy, so Count and the indexer
			// follow later changes to it.
			_activityCalls = activityCalls;
		}

		public TextView TextLabel { get; set; }
		public TextView DetailLabel { get; set; }
		public TextView DetailText { get; set; }

		public override ActivityCall this[int position]
		{
			get
			{
				return _activityCalls[position];
			}
		}
		public override int Count
		{
			get
			{
				return _activityCalls.Count;
			}
		}
		public override long GetItemId(int position)
		{
			// The row id is simply the position.
			return position;
		}
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			ActivityCall call = _activityCalls[position];
			View view = convertView;
			// A recycled row offered by the ListView is reused, and a new row is inflated only
			// when none is offered.
			if(view == null)
			{
				view = _context.LayoutInflater.Inflate(Resource.Layout.ActivityCallCell, null);
			}


			// These properties are overwritten on every call, so they hold the views of whichever
			// row was bound most recently.
			TextLabel = view.FindViewById<TextView>(Resource.Id.activity_call_cell_label);
			DetailLabel = view.FindViewById<TextView>(Resource.Id.activity_call_cell_details_label);
			DetailText = view.FindViewById<TextView>(Resource.Id.activity_call_cell_details);

			TextLabel.Text = call.Account_Name;
			TextLabel.Typeface = FontHelper.HelveticaNeueBoldFont(_context);

			DetailLabel.Text = LocalizableHelper.GetInstance().Get("generic.date", view.Resources.Configuration.Locale.Language);
			DetailLabel.Typeface = FontHelper.HelveticaNeueBoldFont(_context);
			// Formats the start date as day/month/year with 24-hour time and seconds.
			DetailText.Text = String.Format("{0:dd/MM/yyyy HH:mm:ss}", (call.Start_Date));
			DetailText.Typeface = FontHelper.HelveticaNeueFont(_context);

			return view;
		}
	}
}
