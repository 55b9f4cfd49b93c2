// Stand-in for namespaces of the utility library that the game names but takes nothing from.
namespace com.tinylabproductions.TLPLib.Components.DOTween { }
namespace com.tinylabproductions.TLPLib.Android { }
namespace com.tinylabproductions.TLPLib.IOC { }
namespace com.tinylabproductions.TLPLib.Collection { }
namespace com.tinylabproductions.TLPLib.Unity { }
namespace TLPLib.TLPUtils { }
