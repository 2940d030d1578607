// Stand-in for AxWMPLib, the Windows Media Player ActiveX wrapper, which is not served for Mono.
// src/model.cs only names it in a using directive, so the namespace alone is enough.
namespace AxWMPLib
{
}
