using System.Windows;

namespace BrimeNex;

public partial class MainWindow : Window
{
    /// <summary>
    /// Members take implicit values 0, 1 and 2 in declaration order, so reordering changes their
    /// numbers.
    /// </summary>
    private enum DecisionAtmosphere
    {
        Motion,
        Tempo,
        Density
    }
}
