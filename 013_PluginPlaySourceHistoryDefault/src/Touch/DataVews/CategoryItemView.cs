namespace Plugin.PlaySource.History.Default.Touch.DataVews
{
    /// <summary>
    /// CategoryItemView class
    /// </summary>
    internal class CategoryItemView
    {
        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        public string Text { get; set; }
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public string Value { get; set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="CategoryItemView"/> class.
        /// </summary>
        public CategoryItemView()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CategoryItemView"/> class.
        /// </summary>
        /// <param name="text">The text.</param>
        public CategoryItemView(string text)
        {
            // A single-argument item uses the group name both as the displayed text and as the
            // filter value.
            Text = text;
            Value = text;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CategoryItemView"/> class.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="value">The value.</param>
        public CategoryItemView(string text, string value)
        {
            // Separate text and value let the "all" entry show a label while carrying a null
            // filter.
            Text = text;
            Value = value;
        }
    }
}
