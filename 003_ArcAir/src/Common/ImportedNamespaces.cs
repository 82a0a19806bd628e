// Namespaces that DatabaseService and MainWindow import and that hold no type of their own.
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
