/*
 * Builds the feedback dialog for the main window. The designer lays out the controls, and the
 * constructor then ties the dialog to its owner and replaces each designer caption with a
 * translation looked up by key. The chosen answer stays in the internal radio buttons and comment
 * box, where callers can read it.
 */
using System.Windows.Forms;
using SolutionsFrameworkService.ELRITRA.Utils;

namespace SolutionsFrameworkService.ELRITRA.Views
{
    /// <summary>
    /// Asks whether the assistant helped (Yes / No / Not sure) with an optional comment; Submit answers OK.
    /// </summary>
    internal partial class frmFeedback : Form
    {
        internal frmFeedback(frmMain owner, bool isModal)
        {
            InitializeComponent();
            Owner = owner;
            // The dialog gets a taskbar button only when it is shown modally.
            ShowInTaskbar = isModal;
            lblQuestion.Text = Localization.Instance.GetTranslationFromKey("Feedback_Question");
            optYes.Text = Localization.Instance.GetTranslationFromKey("Feedback_Yes");
            optNo.Text = Localization.Instance.GetTranslationFromKey("Feedback_No");
            optUnsure.Text = Localization.Instance.GetTranslationFromKey("Feedback_Unsure");
            lblComments.Text = Localization.Instance.GetTranslationFromKey("Feedback_Comments");
            btnSubmit.Text = Localization.Instance.GetTranslationFromKey("Button_Submit");
        }
    }
}
