/*
 * A button for commands that act while it is held: Pressed is raised when the mouse button or a touch
 * goes down on it, Released when it goes up or leaves the button while held. Click works as on any button.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace PumpControl_UI.UserControls
{
    public class PressReleaseButton : Button
    {
        bool isHeld = false;

        public event EventHandler Pressed;
        public event EventHandler Released;

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            Press();
            base.OnPreviewMouseLeftButtonDown(e);
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            Release();
            base.OnPreviewMouseLeftButtonUp(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            Release();
            base.OnMouseLeave(e);
        }

        protected override void OnPreviewTouchDown(TouchEventArgs e)
        {
            Press();
            base.OnPreviewTouchDown(e);
        }

        protected override void OnPreviewTouchUp(TouchEventArgs e)
        {
            Release();
            base.OnPreviewTouchUp(e);
        }

        void Press()
        {
            if (isHeld || !IsEnabled) return;
            isHeld = true;
            Pressed?.Invoke(this, EventArgs.Empty);
        }

        void Release()
        {
            if (!isHeld) return;
            isHeld = false;
            Released?.Invoke(this, EventArgs.Empty);
        }
    }
}
