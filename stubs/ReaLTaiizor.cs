// Stand-in for the ReaLTaiizor Windows Forms theme library, which no package registry here serves.
// src/CyneTor/CyneTor.cs imports these four namespaces and uses nothing in them.
namespace ReaLTaiizor.Forms { }
namespace ReaLTaiizor.Manager { }
namespace ReaLTaiizor.Design.Metro { }
namespace ReaLTaiizor.Controls { }
