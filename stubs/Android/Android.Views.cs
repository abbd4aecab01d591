// Stand-in for Mono.Android: Android.Views (View, ViewGroup, Window, MotionEvent), its
// InputMethods (no soft keyboard is ever shown) and Accessibility (no accessibility service is on).
// A view keeps the state set on it and draws nothing.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }

        public Context Context { get; }

        public Android.Content.Res.Resources Resources => Context?.Resources ?? Android.App.Application.Context.Resources;

        public Android.Graphics.Drawables.Drawable Background { get; private set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public bool Enabled { get; set; } = true;

        public bool NestedScrollingEnabled { get; set; }

        /// <summary>Nothing is laid out, so every view measures 0 x 0.</summary>
        public int MeasuredWidth => 0;

        public Android.OS.IBinder WindowToken => null;

        /// <summary>
        /// The new Drawable keeps no colour, while Android sets a ColorDrawable of the given colour
        /// as the background.
        /// </summary>
        public virtual void SetBackgroundColor(Color color) => Background = new Android.Graphics.Drawables.Drawable();

        public void SetPadding(int left, int top, int right, int bottom) { }

        public void SetWillNotDraw(bool willNotDraw) { }

        public void Invalidate() { }

        public void ForceLayout() { }

        public void ClearFocus() { }

        /// <summary>
        /// Always an empty rectangle at 0, 0 here, while Android gives the view's scrolled visible
        /// area.
        /// </summary>
        public void GetDrawingRect(Rect outRect)
        {
            outRect.Left = outRect.Top = outRect.Right = outRect.Bottom = 0;
        }

        public void GetLocationInWindow(int[] outLocation)
        {
            outLocation[0] = 0;
            outLocation[1] = 0;
        }

        public virtual void Draw(Canvas canvas) { }

        public virtual bool OnTouchEvent(MotionEvent e) => false;

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        /// <summary>
        /// Adds the same child again without complaint, while Android throws IllegalStateException
        /// for a child that already has a parent.
        /// </summary>
        public void AddView(View child) => children.Add(child);

        public void RemoveAllViews() => children.Clear();

        public virtual void ChildDrawableStateChanged(View child) { }

        public class LayoutParams : Java.Lang.Object
        {
            public LayoutParams(int width, int height) { }
        }
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        MotionEvent() { }

        public float RawX { get; }
    }

    [Flags]
    public enum GravityFlags
    {
        CenterVertical = 0x10,
    }

    [Flags]
    public enum SoftInput
    {
        StateAlwaysHidden = 0x3,
    }

    public sealed class Window : Java.Lang.Object
    {
        internal Window() { }

        public View DecorView { get; } = new View(null);

        public void SetSoftInputMode(SoftInput mode) { }
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
    }

    public sealed class InputMethodManager : Java.Lang.Object
    {
        internal InputMethodManager() { }

        public bool IsAcceptingText => false;

        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) => false;
    }
}

namespace Android.Views.Accessibility
{
    public sealed class AccessibilityManager : Java.Lang.Object
    {
        internal AccessibilityManager() { }

        public bool IsEnabled => false;

        public bool IsTouchExplorationEnabled => false;
    }
}
