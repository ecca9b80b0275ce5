using System.Windows.Forms;

/// <summary>
/// DataGridView with DoubleBuffered = true
/// </summary>
internal class DoubleBufferedDataGridView : DataGridView
{
    /// <summary>
    /// Constructor for DataGridView with DoubleBuffered = true
    /// </summary>
    public DoubleBufferedDataGridView()
    {
        // DoubleBuffered is protected on Control, so setting it needs this subclass.
        this.DoubleBuffered = true;
    }
}
