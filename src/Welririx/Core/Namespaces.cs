// Namespaces that the report viewer imports but that hold none of the types it uses.
namespace Welririx.AppConfig { }
namespace Welririx.Core.Configuration { }
namespace Welririx.Core.ConfigurationNew { }
namespace Welririx.Core.UISupport.Style { }
namespace Welririx.UI.Web.Events { }
