/*
 * Builds and toggles a full-screen loading overlay: a dimmed layout that holds a spinning icon.
 * SetupLoadingView centers the icon, sets its drawable and makes the rotation run for good.
 * ShowLoadingView detaches the overlay from any earlier parent, adds it over the activity content,
 * blocks touches on the window and starts the spin. RemoveLoadingView stops the spin and, one
 * second later, detaches the overlay and restores touches, unless the overlay was shown again in
 * that second.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
namespace AntiRupture.Droid
{
    public static class ActivityHelper
    {
        public static void SetupLoadingView(View loadIconView, RotateAnimation loadAnimation, RelativeLayout loadingView)
        {
            // Crear el layout del círculo y añadir las coordenadas para colocarlo en el centro
            RelativeLayout.LayoutParams centerParam = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
            // CenterInParent only takes effect once the icon sits inside a RelativeLayout.
            centerParam.AddRule(LayoutRules.CenterInParent);
            loadIconView.LayoutParameters = centerParam;

            loadIconView.SetBackgroundResource(Resource.Drawable.loading);

            // One full turn takes 2000 ms, and with an infinite repeat count the icon spins until
            // ClearAnimation is called in RemoveLoadingView. The linear interpolator keeps the
            // speed constant across repeats.
            loadAnimation.Duration = 2000;
            loadAnimation.FillAfter = true;
            loadAnimation.RepeatCount = Android.Views.Animations.Animation.Infinite;
            loadAnimation.Interpolator = new Android.Views.Animations.LinearInterpolator();

            // These WrapContent params are replaced by the MatchParent params that ShowLoadingView
            // passes to AddContentView.
            loadingView.LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
            loadingView.SetBackgroundResource(Resource.Color.background_dimmer);


        }

        public static void ShowLoadingView(Activity activity, ImageView loadIconView, RotateAnimation loadAnimation, RelativeLayout loadingView, int backgroundColor = Resource.Color.background_dimmer)
        {
            try
            {
                // Detaching first lets this be called again with the same overlay, since adding a
                // view that already has a parent throws in Android.
                if (loadingView.Parent != null)
                {
                    ((ViewGroup)loadingView.Parent).RemoveView(loadingView);
                }
            }
            catch (Exception e)
            {

            }

            try
            {
                loadingView.SetBackgroundResource(backgroundColor);
                activity.AddContentView(loadingView, new Android.Views.ViewGroup.LayoutParams(
                        Android.Views.ViewGroup.LayoutParams.MatchParent,
                        Android.Views.ViewGroup.LayoutParams.MatchParent)
                    );
                // NotTouchable keeps taps from reaching the screen under the overlay; only
                // RemoveLoadingView's delayed action clears it.
                activity.Window.SetFlags(Android.Views.WindowManagerFlags.NotTouchable, Android.Views.WindowManagerFlags.NotTouchable);

                loadingView.BringToFront();
                loadIconView.StartAnimation(loadAnimation);
            }
            catch (Exception e)
            {

            }
        }

        public static void RemoveLoadingView(ImageView loadIconView, RelativeLayout loadingView, Activity context)
        {
            try
            {
                // Clearing sets the icon's Animation to null, and the delayed action checks for
                // that null to detect a show that happened in the meantime.
                loadIconView.ClearAnimation();
                if (loadingView.Parent != null)
                {
                    Action delayedAction = () =>
                    {
                        // Shown again (animation restarted) or already removed by an earlier call: nothing to do.
                        if (loadingView.Parent == null || loadIconView.Animation != null)
                        {
                            return;
                        }

                        ((ViewGroup)loadingView.Parent).RemoveView(loadingView);
                        context.Window.ClearFlags(Android.Views.WindowManagerFlags.NotTouchable);
                    };

                    // A Handler built without a looper uses the calling thread's looper, so the
                    // delayed removal runs on the thread that called this, normally the UI thread.
                    new Handler().PostDelayed(delayedAction, 1000);

                }
            }
            catch (Exception e)
            {

            }
        }
    }
}
