using System.Windows.Forms;

namespace SolutionsFrameworkService.ELRITRA.Resources.Controls
{
    /// <summary>
    /// The download list: a flow layout panel that scrolls a newly added row into view.
    /// </summary>
    public class AutoScrollFlowlayoutControl : FlowLayoutPanel
    {
        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            ScrollControlIntoView(e.Control);
        }
    }
}
