/*
 * Draws a WPF control over each XML documentation comment in an editor view. The constructor finds
 * the WPF view behind the given view, takes the named adornment layer and hooks LayoutChanged. On
 * every layout change, GetCommentDetails rescans the whole text, and AddAdornment replaces the
 * layer's controls with one per parsed run, placed in line units from the viewport top.
 */
using System;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Linq;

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
            // A view that yields no WPF view gets no layer and no handler, so nothing is drawn for
            // it.
            if (this.wpfTextView == null)
                return;
            this.adornmentLayer = this.wpfTextView.GetAdornmentLayer("easyVSViewportAdornment");
            this.wpfTextView.LayoutChanged += (sender, e) => this.AddAdornment(this.GetCommentDetails());
        }

        /// <summary>
        /// One CommentDetail for each well-formed run of `///` lines in the view's current text,
        /// its lines counted from the first visible line.
        /// </summary>
        public List<CommentDetail> GetCommentDetails()
        {
            var details = new List<CommentDetail>();
            var snapshot = this.wpfTextView.TextSnapshot;
            // Result line numbers are offset by this index so they map to rows of the viewport.
            int firstVisible = snapshot.GetLineNumberFromPosition(this.wpfTextView.TextViewLines.FirstVisibleLine.Start);
            int start = -1;
            var xml = new StringBuilder();
            // The loop runs one step past the last line and feeds an empty text, so a run that
            // reaches the end of the buffer is still closed and parsed.
            for (int i = 0; i <= snapshot.LineCount; i++)
            {
                string text = i < snapshot.LineCount ? snapshot.GetLineFromLineNumber(i).GetText().TrimStart() : "";
                if (text.StartsWith("///"))
                {
                    start = start < 0 ? i : start;
                    // TrimStart lets indented comments match; the three slashes are dropped and
                    // the rest is kept as XML text.
                    xml.AppendLine(text.Substring(3));
                    continue;
                }
                if (start >= 0)
                {
                    try
                    {
                        var root = XElement.Parse("<doc>" + xml + "</doc>");
                        details.Add(new CommentDetail
                        {
                            Summary = ((string)root.Element("summary"))?.Trim(),
                            Parameters = root.Elements("param").Select(p => new KeyValuePair<String, String>((string)p.Attribute("name"), p.Value.Trim())).ToList(),
                            Remark = ((string)root.Element("remarks"))?.Trim(),
                            StartLine = start - firstVisible,
                            EndLine = i - firstVisible
                        });
                    }
                    catch (XmlException)
                    {
                    }
                }
                // A run that is not well-formed XML adds nothing; either way the buffer resets for
                // the next run.
                start = -1;
                xml.Clear();
            }
            return details;
        }

        public IWpfTextView GetWpfTextView(IVsTextView view)
        {
            //IVsUserData interface implemented by all editors providing textview   
            var userData = view as IVsUserData;
            if (userData == null)
                return null;
            object holder;
            Guid guidViewHost = DefGuidList.guidIWpfTextViewHost;
            userData.GetData(ref guidViewHost, out holder);
            var viewHost = (IWpfTextViewHost)holder;
            return viewHost.TextView;
        }

        public void AddAdornment(List<CommentDetail> details)
        {
            // Clearing first keeps each layout pass from stacking copies of earlier controls.
            this.adornmentLayer.RemoveAllAdornments();

            foreach (var detail in details)
            {
                var commentUI = new CommentUI();
                commentUI.Summary = detail.Summary;
                // The height spans exactly the run's lines: StartLine 2 and EndLine 5 give three
                // line heights.
                commentUI.Height = (detail.EndLine - detail.StartLine) * this.wpfTextView.LineHeight;

                Canvas.SetLeft(commentUI, this.wpfTextView.ViewportLeft);
                Canvas.SetTop(commentUI, this.wpfTextView.ViewportTop + detail.StartLine * this.wpfTextView.LineHeight);
                this.adornmentLayer.AddAdornment(
                    AdornmentPositioningBehavior.OwnerControlled,
                    null,
                    null, commentUI, null);
            }
        }
    }
}
