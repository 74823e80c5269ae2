using System;

namespace Plugin.PlaySource.History.Default.Touch.DataVews
{
    /// <summary>
    /// HistoryItemView class
    /// </summary>
    internal class HistoryItemView
    {
        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        /// <value>
        /// The date.
        /// </value>
        public DateTime Date { get; set; }
        /// <summary>
        /// Gets or sets the date string.
        /// </summary>
        /// <value>
        /// The date string.
        /// </value>
        public string DateString { get; set; }
        /// <summary>
        /// Gets or sets the time string.
        /// </summary>
        /// <value>
        /// The time string.
        /// </value>
        public string TimeString { get; set; }
        /// <summary>
        /// Gets or sets the category.
        /// </summary>
        /// <value>
        /// The category.
        /// </value>
        public string Category { get; set; }
        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title { get; set; }
        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        public string Text { get; set; }
        /// <summary>
        /// Gets or sets the repeat and interval string.
        /// </summary>
        /// <value>
        /// The repeat and interval string.
        /// </value>
        public string RepeatAndIntervalString { get; set; }
        /// <summary>
        /// Gets or sets the languages.
        /// </summary>
        /// <value>
        /// The languages.
        /// </value>
        public string Languages { get; set; }

        /// <summary>
        /// Gets the history.
        /// </summary>
        /// <value>
        /// The history.
        /// </value>
        public HistoryInfo History => this._history;
        /// <summary>
        /// The history that backs this row, raised unchanged when the row is selected so it can be
        /// replayed.
        /// </summary>
        private HistoryInfo _history;

        /// <summary>
        /// Initializes a new instance of the <see cref="HistoryItemView"/> class.
        /// </summary>
        public HistoryItemView()
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="HistoryItemView"/> class.
        /// </summary>
        /// <param name="history">The history.</param>
        public HistoryItemView(HistoryInfo history)
        {
            // Only the history is stored here; AddHistory fills the display fields separately, and
            // the parameterless constructor leaves History null.
            _history = history;
        }
    }
}
