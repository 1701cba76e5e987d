// Stand-in for the rest of the Windows API Code Pack: the program only imports these namespaces
// and uses nothing from them.
namespace Microsoft.WindowsAPICodePack.Shell.PropertySystem
{
}

namespace Microsoft.WindowsAPICodePack.Dialogs
{
}

namespace Microsoft.WindowsAPICodePack.Taskbar
{
}
