// Stand-in for Microsoft Sync Framework, which no package registry here serves: EndPointHelper.cs
// imports these namespaces and uses nothing from them, so they are only declared.
namespace Microsoft.Synchronization.Data.SqlServer { }
