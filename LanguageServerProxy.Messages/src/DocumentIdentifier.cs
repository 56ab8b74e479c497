/*
 * Names the document a proxy message is about; each kind maps to its own URI form.
 */
namespace LanguageServerProxy.Messages;

public abstract class DocumentIdentifier;
