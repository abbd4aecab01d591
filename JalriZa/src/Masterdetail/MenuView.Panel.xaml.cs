/*
 * Slides a side menu panel in or out by toggling its shown state and moving it to X = 0 or X =
 * -width, then optionally runs one follow-up menu action. While the panel is open, a background
 * layer shows and the body stack is taken out of accessibility; both are reversed after it closes.
 * The move is animated with LayoutTo unless animations are disabled, and otherwise, or if the
 * animation throws, the final bounds are set directly as a RelativeLayout constraint.
 */
using System;
using Xamarin.Forms;
using JalriZa.PCL;

namespace JalriZa.Masterdetail
{
    public partial class MenuView : ContentView
    {
        // Side panel state: _panelShowing is the state the panel is in or moving to, _panelMoving
        // is true while it slides. _panelWidth matches the 280 WidthConstraint of sideMenu in the
        // xaml.
        private bool _panelShowing, _panelMoving;
        private double _panelWidth = 280;

        /// <summary>
        /// The optional string picks a follow-up action: each of three recognised values calls one
        /// tap handler with null sender and args, while null or any other value adds nothing.
        /// </summary>
        public async void AnimatePanel(string apriForzatamente = null)
        {
            this._panelMoving = true;
            this._panelShowing = !this._panelShowing;     //toggle slide state indicator
            if (this._panelShowing)
            {
                this.menuAreaBackground.IsVisible = true;

                var rect = new Rectangle(0, this.sideMenu.Y,
                    this._panelWidth, this.sideMenu.Height); //X = 0 for showing panel

                // The body is hidden from accessibility before the panel slides in, and is only
                // restored after the hide move finishes.
                MyAccessibilityManager.SetAccessibility(this.BodyStack, false);

                this.checkSystemAnimationsDuration();
                if (!this.AreAnimationsDisabled())
                {
                    try
                    {
                        await this.sideMenu.LayoutTo(rect, 250, Easing.CubicIn);
                    }
                    catch (Exception)
                    {
                        // The fallback pins the target rectangle as the panel's bounds so it still
                        // ends in place without animation, and ForceLayout applies it at once.
                        RelativeLayout.SetBoundsConstraint(this.sideMenu, BoundsConstraint.FromExpression(() => rect, new View[0]));
                        this.ForceLayout();
                    }
                }
                else
                {
                    RelativeLayout.SetBoundsConstraint(this.sideMenu, BoundsConstraint.FromExpression(() => rect, new View[0]));
                    this.ForceLayout();
                }
            }
            else
            {
                // With width 280 this gives X = -280, so the panel sits fully off the left edge.
                var rect = new Rectangle(-(this._panelWidth), this.sideMenu.Y,
                    this._panelWidth, this.sideMenu.Height);    //X = -width for hiding panel

                this.checkSystemAnimationsDuration();
                if (!this.AreAnimationsDisabled())
                {
                    try
                    {
                        await this.sideMenu.LayoutTo(rect, 250, Easing.CubicOut);
                    }
                    catch (Exception)
                    {
                        RelativeLayout.SetBoundsConstraint(this.sideMenu, BoundsConstraint.FromExpression(() => rect, new View[0]));
                        this.ForceLayout();
                    }
                }
                else
                {
                    RelativeLayout.SetBoundsConstraint(this.sideMenu, BoundsConstraint.FromExpression(() => rect, new View[0]));
                    this.ForceLayout();
                }

                MyAccessibilityManager.SetAccessibility(this.BodyStack, true);
                this.menuAreaBackground.IsVisible = false;
            }

            // Cleared after the await, so the flag covers the whole slide, whichever path moved
            // the panel.
            this._panelMoving = false;

            if ("secondo".Equals(apriForzatamente))
            {
                this.profiloTap(null, null);
            }
            else if ("ricette".Equals(apriForzatamente))
            {
                this.ricetteTap(null, null);
            }

            // This check is separate from the chain above, but the three values differ, so at most
            // one action runs.
            if ("profili".Equals(apriForzatamente))
            {
                this.stkProfili.IsVisible = false;
                this.profiliCollegatiTap(null, null);
            }
        }
    }
}
