/*
 * Plain data record for one parsed run of /// comment lines: its summary text, parameter name and
 * text pairs, and remarks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Formatting;
using Microsoft.VisualStudio.Utilities;

namespace easyVSViewportAdornment
{
    public class CommentDetail
    {
        public String Summary { get; set; }
        public List<KeyValuePair<String,String>> Parameters { get; set; }
        public String Remark { get; set; }
        /// <summary>
        /// StartLine is the run's first line and EndLine the line after it, both counted from the
        /// first visible line, so either can be negative.
        /// </summary>
        public int StartLine { get; set; }
        public int EndLine { get; set; }

        public CommentDetail()
        {
        }
    }
}
