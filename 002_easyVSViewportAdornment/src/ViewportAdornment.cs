using System;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using System.Collections.Generic;
using System.Windows.Controls;

namespace easyVSViewportAdornment
{
    public class ViewportAdornment
    {
        private IVsTextView textView;
        private IWpfTextView wpfTextView;
        private IAdornmentLayer adornmentLayer;

        public ViewportAdornment(IVsTextView view)
        {
            this.textView = view;
            this.wpfTextView = GetWpfTextView(view);
            if (this.wpfTextView == null)
                return;
            this.adornmentLayer = this.wpfTextView.GetAdornmentLayer("easyVSViewportAdornment");
        }

        public IWpfTextView GetWpfTextView(IVsTextView view)
        {
            //IVsUserData interface implemented by all editors providing textview   
            var userData = view as IVsUserData;
            if (userData == null)
                return null;
            object holder;
            Guid guidViewHost = DefGuidList.guidIWpfTextViewHost;
            // The view host is fetched by its well-known key; the cast assumes the editor stored
            // one there.
            userData.GetData(ref guidViewHost, out holder);
            var viewHost = (IWpfTextViewHost)holder;
            return viewHost.TextView;
        }

        public void AddAdornment(List<CommentDetail> details)
        {
            // Every call replaces the whole set of panels, so the caller must pass all blocks each
            // time.
            this.adornmentLayer.RemoveAllAdornments();

            foreach (var line in details)
            {
                var commentUI = new CommentUI();
                commentUI.Summary = line.Summary;
                // Height spans EndLine minus StartLine lines, e.g. lines 4 to 9 with a 15-unit
                // line height give 75; equal lines give zero height.
                commentUI.Height = (line.EndLine - line.StartLine) * this.wpfTextView.LineHeight;

                CommentUI adornment = commentUI;
                Canvas.SetLeft(adornment, this.wpfTextView.ViewportLeft);
                // Top is counted from the viewport top, so line 4 at a 15-unit line height sits 60
                // below it, whatever the scroll position.
                Canvas.SetTop(adornment, this.wpfTextView.ViewportTop + line.StartLine * this.wpfTextView.LineHeight);
                // With owner-controlled positioning the editor never moves or removes these panels
                // itself; only this class does.
                this.adornmentLayer.AddAdornment(
                    AdornmentPositioningBehavior.OwnerControlled,
                    null,
                    null, adornment: adornment, removedCallback:null);
            }
        }
    }
}
