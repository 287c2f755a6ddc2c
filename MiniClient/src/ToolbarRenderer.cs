using System.Windows.Forms;
using System.Drawing.Drawing2D;

public sealed class ToolbarRenderer : ToolStripSystemRenderer
{
    #region Construction And Destruction

    public ToolbarRenderer()
    {
    }

    #endregion

    #region Member Function

    protected override void OnRenderToolStripBorder( ToolStripRenderEventArgs e )
    {
    }
    #endregion
}
