using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Domain
{
    /// <summary>
    /// The outcome of a payment review: the verdict, its text and the notes.
    /// </summary>
    public class PaymentReview
    {
        #region Properties

        /// <summary>
        /// The assessed verdict.
        /// </summary>
        public PaymentVerdict Verdict { get; set; }

        /// <summary>
        /// The text set with the verdict.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// The review notes.
        /// </summary>
        public List<string> Notes { get; } = new();

        #endregion
    }
}
