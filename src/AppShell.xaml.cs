/*
 * Shell subclass whose constructor only loads its XAML layout.
 */
namespace T_Judge
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();
        }
    }
}
