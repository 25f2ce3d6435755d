using System.Windows.Forms;
using SolutionsFrameworkService.ELRITRA.Utils;

namespace SolutionsFrameworkService.ELRITRA.Views
{
    /// <summary>
    /// Asked on closing while downloads run: Yes exits and cancels them, No keeps going in the tray, Cancel goes back.
    /// </summary>
    internal partial class ExitPrompt : Form
    {
        internal ExitPrompt()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates these controls; the localized texts
            // overwrite the designer's English ones, while the Yes/No/Cancel button results stay
            // as set there.
            lblQuestion.Text = Localization.Instance.GetTranslationFromKey("ExitPrompt_Question");
            btnExit.Text = Localization.Instance.GetTranslationFromKey("ExitPrompt_Exit");
            btnBackground.Text = Localization.Instance.GetTranslationFromKey("ExitPrompt_Background");
            btnCancel.Text = Localization.Instance.GetTranslationFromKey("Button_Cancel");
        }
    }
}
