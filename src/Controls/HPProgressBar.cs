/*
 * Paints a custom progress bar: a grey track across the middle third of the control, filled from
 * the left in proportion to Value between Minimum and Maximum, with Text centred over the whole
 * control. Each setter calls Invalidate, so the next paint shows the new state.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SolutionsFrameworkService.ELRITRA.Controls
{
    /// <summary>
    /// A flat progress bar that draws its Text over the bar.
    /// </summary>
    public class HPProgressBar : UserControl
    {
        #region Declarations
        static readonly Color BarColor = ColorTranslator.FromHtml("#007DBA");
        int minimum;
        int maximum = 100;
        int value;
        #endregion

        public HPProgressBar()
        {
            // UserPaint with double buffering sends all drawing through OnPaint and avoids flicker
            // when Value changes often. ResizeRedraw repaints the whole bar on resize so the
            // proportional fill stays correct.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
        }

        public int Minimum
        {
            get { return minimum; }
            set { minimum = value; Invalidate(); }
        }

        public int Maximum
        {
            get { return maximum; }
            set { maximum = value; Invalidate(); }
        }

        public int Value
        {
            get { return value; }
            set { this.value = value; Invalidate(); }
        }

        [Browsable(true), EditorBrowsable(EditorBrowsableState.Always), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override string Text
        {
            get { return base.Text; }
            set { base.Text = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The track is one third of the height tall and starts one third down. For example, a
            // control 30 pixels tall draws the track in rows 10 to 19.
            Rectangle bounds = new Rectangle(0, Height / 3, Width - 1, Height / 3);
            e.Graphics.FillRectangle(Brushes.Gainsboro, bounds);
            // When Maximum is not above Minimum, the fill is skipped, which avoids division by
            // zero; only the empty track and the text are drawn.
            if (maximum > minimum)
            {
                // Widening to long keeps Width × (value − minimum) from overflowing int on large
                // ranges. For example, width 299, range 0 to 100 and value 50 gives 299 × 50 /
                // 100, which fills 149 pixels.
                int filled = (int)((long)bounds.Width * (value - minimum) / (maximum - minimum));
                using (SolidBrush brush = new SolidBrush(BarColor))
                {
                    e.Graphics.FillRectangle(brush, bounds.X, bounds.Y, filled, bounds.Height);
                }
            }
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }
}
