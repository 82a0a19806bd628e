// Namespaces that DatabaseService, MainWindow, Validation and FileSystemController import and that hold no type of their own.
namespace ArcAir.Common.Util
{
}

namespace ArcAir.Logging.Extensions
{
}

namespace ArcAir.BusinessLogic.Interfaces
{
}

namespace Arc.Common.Enums
{
}

namespace Arc.Communication.Common.StateMachines
{
}

namespace Arc.Communication.Common.EventArgs
{
}

namespace Arc.ArcServerLink.Connection
{
}

namespace Arc.Serialization
{
}

namespace ArcAir.BusinessLogic.Reports.Models.Parameters
{
}

namespace ArcAir.Extensions
{
}

namespace Arc.Communication.Common.Util
{
}
