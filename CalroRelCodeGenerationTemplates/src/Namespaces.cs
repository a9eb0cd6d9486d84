// Namespaces of the generator that the templates import without using anything from them.
namespace CalroRel.DataSynchronization.Providers { }
namespace CalroRel.CommandLine { }
namespace CalroRel.Reverse { }
