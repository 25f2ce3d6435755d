/*
 * Styles a Windows Forms button in one of three looks chosen by two flags. Setting either
 * IsLinkButton or IsRedButton reapplies the whole look through SetLook, and the link look wins
 * when both flags are true.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SolutionsFrameworkService.ELRITRA.Controls
{
    /// <summary>
    /// The app's button: a filled red button, a flat link-coloured one (Retry, Cancel download, Open), or a plain one.
    /// </summary>
    public class HPButton : Button
    {
        #region Declarations
        static readonly Color RedColor = Color.FromArgb(215, 65, 11);
        static readonly Color LinkColor = ColorTranslator.FromHtml("#007DBA");
        bool isRedButton;
        bool isLinkButton;
        #endregion

        [DefaultValue(false)]
        public bool IsRedButton
        {
            get { return isRedButton; }
            set
            {
                isRedButton = value;
                SetLook();
            }
        }

        [DefaultValue(false)]
        public bool IsLinkButton
        {
            get { return isLinkButton; }
            set
            {
                isLinkButton = value;
                SetLook();
            }
        }

        /// <summary>
        /// Every branch sets the flat style and both colours, so a later flag change fully replaces
        /// the earlier look. The last branch hands the background back to the visual style so the
        /// button looks stock again.
        /// </summary>
        private void SetLook()
        {
            if (isLinkButton)
            {
                FlatStyle = FlatStyle.Flat;
                FlatAppearance.BorderSize = 0;
                // Without this, the visual style would paint its own background and BackColor
                // would not show.
                UseVisualStyleBackColor = false;
                BackColor = Color.White;
                ForeColor = LinkColor;
            }
            else if (isRedButton)
            {
                FlatStyle = FlatStyle.Flat;
                FlatAppearance.BorderSize = 0;
                UseVisualStyleBackColor = false;
                BackColor = RedColor;
                ForeColor = Color.White;
            }
            else
            {
                FlatStyle = FlatStyle.Standard;
                BackColor = SystemColors.Control;
                ForeColor = SystemColors.ControlText;
                UseVisualStyleBackColor = true;
            }
        }
    }
}
