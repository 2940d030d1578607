// Stand-in for Tao.DevIl, the DevIL image library binding, which is not served for Mono.
// src/model.cs only names it in a using directive, so the namespace alone is enough.
namespace Tao.DevIl
{
}
