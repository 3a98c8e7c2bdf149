/*
 * Shell container that App creates and navigates to its first page.
 */
namespace EvleLia;

public partial class AppShell : Shell
{
    #region Constructor

    public AppShell()
    {
        InitializeComponent();
    }
    #endregion
}
