/*
 * List-cell renderer for CustomViewCell that gives each native cell a white background and, when
 * the cell's IsSelected property changes, paints SelectedBackgroundColor on it. The native view
 * from the most recent GetCellCore call is kept in a field, and the property handler colors that
 * view.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using JalriZa.PCL;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(JalriZa.PCL.CustomViewCell), typeof(JalriZa.Droid.CustomRenderer.CustomViewCellRender))]
namespace JalriZa.Droid.CustomRenderer
{
    class CustomViewCellRender : ViewCellRenderer
    {
        Android.Views.View _cell;
        Drawable _normalBackground;
        bool _isSelected;

        /// <summary>
        /// Keeps the native view and its original background, sets the view to white and resets the
        /// selection flag, then returns the view to the list.
        /// </summary>
        protected override Android.Views.View GetCellCore(Cell item, Android.Views.View convertView, ViewGroup parent, Context context)
        {
            _cell = base.GetCellCore(item, convertView, parent, context);
            _normalBackground = _cell.Background;

            _cell.SetBackgroundColor(Xamarin.Forms.Color.White.ToAndroid());
            _isSelected = false;

            return _cell;
        }

        protected override void OnCellPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnCellPropertyChanged(sender, e);

            // Every IsSelected change flips the stored flag and sets SelectedBackgroundColor on
            // the stored view, whichever way the selection went.
            if (e.PropertyName == "IsSelected")
            {
                _isSelected = !_isSelected;
                var viewCell = sender as JalriZa.PCL.CustomViewCell;
                _cell.SetBackgroundColor(viewCell.SelectedBackgroundColor.ToAndroid());
            }
        }
    }
}
