/*
 * Marks the messages addressed to the editor's presenter manager.
 */
namespace ConfigurationEditor.Application.Messages;

public interface IPresenterManagerMessage;
