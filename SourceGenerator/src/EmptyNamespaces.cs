/*
 * Namespaces that files of this project import but from which they use nothing. They are
 * declared here, empty, so that those using directives resolve.
 */
namespace SourceGenerator.AdditionsToOtherCLibraries { }
namespace SourceGenerator.Domain.Constructs { }
namespace SourceGenerator.Domain.Entities { }
namespace SourceGenerator.Domain.FileSystem { }
namespace SourceGenerator.Domain.IntegroXML { }
namespace SourceGenerator.Domain.Parsing.AbstractSyntaxTree { }
namespace SourceGenerator.Domain.ProjectExtentions { }
namespace SourceGenerator.Domain.Target { }
namespace SourceGenerator.Domain.Templates { }
namespace SourceGenerator.Domain.Templates.Renos { }
namespace SourceGenerator.Domain.Utils { }
namespace SourceGenerator.Infrastructure.Output { }
