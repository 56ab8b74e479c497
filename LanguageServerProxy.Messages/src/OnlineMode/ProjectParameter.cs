/*
 * The project a variable identifier may name; the language server has sent none so far.
 */
namespace LanguageServerProxy.Messages.OnlineMode;

public sealed class ProjectParameter;
