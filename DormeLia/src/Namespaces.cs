// Namespaces the app imports without using a type from them.
namespace DormeLia.Services
{
}

namespace DormeLia.Helpers
{
}

namespace DormeLia.Controllers
{
}

namespace DormeLia.BLL
{
}

namespace FontAwesome
{
}
