using System.Windows.Controls;

namespace BelveNex.SMC.GUI
{
    /// <summary>Base of the property panels the console docks when the manager asks it to.</summary>
    public class PropertyUCBase : UserControl
    {
    }
}
