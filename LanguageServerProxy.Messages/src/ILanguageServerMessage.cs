/*
 * Marks every message the language-server proxy agent takes.
 */
namespace LanguageServerProxy.Messages;

public interface ILanguageServerMessage;
