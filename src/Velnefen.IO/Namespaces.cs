// Namespaces that the controls name in using lines; their types are not part of this library.
namespace Velnefen.IO.Notification { }
namespace Velnefen.Logon { }
namespace Velnefen.Scrape { }
