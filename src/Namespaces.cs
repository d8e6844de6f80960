// Namespaces that files of the program import; they hold no types of their own yet.
namespace BrowserPro.Extensions { }
namespace BrowserPro.Utils { }
namespace BrowserPro.Controls { }
