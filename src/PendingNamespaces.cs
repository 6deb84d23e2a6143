// Namespaces owned by other areas, imported by ContactPersonSupervisorSelectorService; removed at merge.
namespace Sage.PL.Common.Tools { }
