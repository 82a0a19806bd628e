// Namespaces that DatabaseService imports and that hold no type of their own.
namespace ArcAir.Common.Util
{
}

namespace ArcAir.Logging.Extensions
{
}
