using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows;

using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.LogLib;


namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// This provides abstract framework for all of the message showing text box
    /// It has following obstacules to overcome:
    /// * Maximum Text Limitation: 
    /// **** 64k for TextBox
    /// **** 768M for RichText which is still very limited considering there is
    /// **** overhead for font/background storage
    /// 
    /// * RichTextBox and TextBox scrollbar don't scroll to the end after some lines in worst case
    /// Microsoft has documented it several places and "fixed" this issue in .Net 4.0
    /// </summary>
    public class LogMsgInfoBox : RichTextBox
    {
        /// <summary>
        /// Offset in document symbols from ContentStart to the first message line, one past the end
        /// of the header; zero until a header has been added.
        /// </summary>
        private int m_FirstMsgOffset;                 // offset of first log message to the ContentStart.
 
        /// <summary>
        /// Text length of each shown message, oldest first, so old lines can be cut by summing
        /// lengths without searching the document.
        /// </summary>
        private Queue<int> m_MsgLengthQueue = new Queue<int>();

        protected TextRange HeaderTextRange { get; set; }
        protected string CurColumnHeader { get; set; }

        public int NumRollingDelay { get; set; }

        public LogMsgInfoBox()
        {
            // make it shown up in single line when new line added.
            this.Document.LineHeight = 10;

            // make the header of the text range start from the beginning.
            // make the header text range row with fixed pos, will not rolling out with the messages.
            HeaderTextRange = new TextRange(this.Document.ContentStart, this.Document.ContentStart);
            this.IsUndoEnabled = false;

            NumRollingDelay = 30;          // number of messages to trim when the messages reach the maximum number of lines
                                            // dependent on how many messages will be added when this number reached.
        }

        public void ResetColumnHeader(string header)
        {
            CurColumnHeader = header;
            // Clearing blocks drops all messages, so the header is added first and the first
            // message offset is recomputed from it.
            this.Document.Blocks.Clear();
            m_MsgLengthQueue.Clear();
            AddColumnHeader();
        }

        public void AddLogMsg(string msg, LogMsg.LogLevel level)
        {
            // How far the queue is over the policy limit; trimming waits until this exceeds
            // NumRollingDelay, then removes the whole excess in one pass rather than one line per
            // call.
            int nMsgsToBeRemoved = m_MsgLengthQueue.Count - (int)Logger.Instance.Policy.MaxViewLines;
            if (nMsgsToBeRemoved > NumRollingDelay)
            {
                RemoveOldMsgs(nMsgsToBeRemoved);                
            }

            TextRange tr = null;
            switch (level)
            {
                case LogMsg.LogLevel.Hidden:
                    // Hidden messages are never shown and never enqueued, so they do not count
                    // toward the line limit.
                    return;
                default:
                    tr = new TextRange(this.Document.ContentEnd, this.Document.ContentEnd);
                    tr.Text = msg + "\r";
                    // The stored length is read back from the range after assignment, so it counts
                    // the trailing "\r" as the document holds it.
                    m_MsgLengthQueue.Enqueue(tr.Text.Length);
                    break;
            }

            SolidColorBrush c = Brushes.Black;
            switch (level)
            {
                case LogMsg.LogLevel.Debug:
                    c = Brushes.Blue;
                    break;
                case LogMsg.LogLevel.Warning:
                    c = Brushes.DarkOrange;
                    break;
                case LogMsg.LogLevel.Info:
                    c = Brushes.Black;
                    break;
                default:
                    c = Brushes.Red;
                    break;
            }
            // tr is only null for Hidden, which has already returned, so colouring always runs
            // for shown messages.
            if (tr != null)
            {
                tr.ApplyPropertyValue(TextElement.ForegroundProperty, c);
                tr.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Normal);
            }
        }

        public void OnClearClick()
        {
            TextPointer start = Document.ContentStart;
            if (m_FirstMsgOffset > 0)
            {
                // Clearing starts one symbol before the first message offset so the header row is
                // kept and only message text is removed.
                start = Document.ContentStart.GetPositionAtOffset(m_FirstMsgOffset - 1);
            }
            TextRange tr = new TextRange(start, Document.ContentEnd);
            tr.Text = "";
            // The queue must be emptied with the text, or later trimming would subtract lengths of
            // lines that no longer exist.
            m_MsgLengthQueue.Clear();
            this.ScrollToEnd();
        }

        /// <summary>
        /// Add header and initialize the offset and text length of messages.
        /// Need special handling when add/insert at the end of the content
        /// TextRange.Text += does not work
        /// </summary>
        protected void AddColumnHeader()
        {            
            TextRange tr = new TextRange(this.Document.ContentEnd, this.Document.ContentEnd);
            tr.Text = this.CurColumnHeader + "\r";
            tr.ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.Black);
            tr.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Bold);

            // make the data area as first message line. offset + 1
            m_FirstMsgOffset = Document.ContentStart.GetOffsetToPosition(Document.ContentEnd.DocumentEnd);
            m_FirstMsgOffset++;
        }

        protected void RemoveOldMsgs(int nMsgsToRemove)
        {
            // Requests for zero, negative or more messages than are queued are ignored, leaving
            // text and queue untouched.
            if ((nMsgsToRemove > 0) && (nMsgsToRemove <= m_MsgLengthQueue.Count))
            {
                int tb_res = 0;
                for (int i = 0; i < nMsgsToRemove; i++)
                {
                    // Sum of the removed lengths; for example three messages of 12, 20 and 8
                    // characters give 40, so the cut runs from the first message offset minus one
                    // to that point plus 40.
                    tb_res += m_MsgLengthQueue.Dequeue();
                }

                TextPointer start = Document.ContentStart;
                if (m_FirstMsgOffset > 0)
                {
                    start = Document.ContentStart.GetPositionAtOffset(m_FirstMsgOffset - 1);
                }
                // The end position uses the same minus one shift as the start, so the removed span
                // is exactly tb_res symbols long.
                TextPointer end = Document.ContentStart.GetPositionAtOffset(m_FirstMsgOffset + tb_res - 1);
                TextRange range = new TextRange(start, end);
                range.Text = "";
            }
        }        
    }
}
