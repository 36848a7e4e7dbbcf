using System.Windows.Controls;

namespace DorvaRen
{
    internal static class DataGridExtensions
    {
        internal static void Refresh(this DataGrid grid)
        {
            grid.Items.Refresh();
        }
    }
}
