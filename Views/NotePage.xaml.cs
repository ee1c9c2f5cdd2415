/*
 * Shows a note in an editor and hands the result back to the caller through a task rather than an
 * event. The caller builds the page with the starting text, labels and read-only flag, then calls
 * GetFieldValue to get a task. Done completes that task with the edited text and true. Cancel or
 * the hardware back button completes it with the starting text and false.
 */
using MitaNex.Mobile.Resources.Translations;

namespace MitaNex.Mobile.Views
{
    public partial class NotePage : ContentPage
    {
        #region Properties

        /// <summary>
        /// Holds the value passed to the constructor and is never updated from edits, so Cancel can
        /// return the unchanged note.
        /// </summary>
        private string Text { get; set; }
        /// <summary>
        /// Null until GetFieldValue runs and again once a button completes it, so taps made before
        /// the call, or repeated taps, do nothing.
        /// </summary>
        private TaskCompletionSource<Tuple<string, bool>> _taskCompletionSource;

        #endregion

        #region Lifecycle
        public NotePage()
        {
            InitializeComponent();

        }

        public void SetNoteFocus()
        {
            // Checks the starting value, not the editor's current content.
            if (string.IsNullOrEmpty(Text))
            {
                NoteEditor.Focus();
            }
        }

        public NotePage(string fieldValue, bool readOnly, string title, string toolTipText)
        {
            InitializeComponent();
            Text = fieldValue;
            fieldNameLabel.Text = title;
            toolTipTextLabel.Text = toolTipText;
            NoteEditor.Text = fieldValue;
            if (!readOnly)
            {
                NoteEditor.TextChanged += (sender, e) =>
                {
                    // Setting the text to empty raises TextChanged again with an empty value,
                    // which this check ignores, so there is no loop.
                    if (e.NewTextValue == " ") // If the only character entered is a space
                    {
                        NoteEditor.Text = string.Empty; // Clear the entry
                    }
                };
            }
            else
            {
                DoneButton.IsVisible = false;
                CancelButton.Text = AppResources.Back;
            }
            NoteEditor.IsReadOnly = readOnly;
        }

        public Task<Tuple<string, bool>> GetFieldValue()
        {
            _taskCompletionSource = new TaskCompletionSource<Tuple<string, bool>>();
            return _taskCompletionSource.Task;
        }


        private void ToolbarItem_DoneClicked(object sender, System.EventArgs e)
        {
            NoteEditor.HideSoftInputAsync(CancellationToken.None);
            if (_taskCompletionSource != null)
            {
                _taskCompletionSource.SetResult(Tuple.Create(NoteEditor.Text, true)); // Set the result
                _taskCompletionSource = null; // Clear the task completion source
            }

        }


        private void ToolbarItem_CancelClicked(object sender, System.EventArgs e)
        {
            NoteEditor.HideSoftInputAsync(CancellationToken.None);
            if (_taskCompletionSource != null)
            {
                _taskCompletionSource.SetResult(Tuple.Create(Text, false)); // Set the result
                _taskCompletionSource = null; // Clear the task completion source
            }


        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the platform's default back navigation
            // does not run.
            ToolbarItem_CancelClicked(this, EventArgs.Empty);
            return true;
        }
        #endregion
    }
}
