/*
 * A tab of the host's document dock made by a plug-in (the plug-in's presenters derive from it).
 * The dock records which component it shows and the URN of the factory that made it; Save writes
 * the tab's changes (IsModified, from the dock model, tells whether there are any).
 */
using Dock.Model.Avalonia.Controls;
using UniformResourceName;

namespace EditorModule.MessageSystem;

public class TabDocument : Document
{
    public Guid ComponentUId { get; set; }

    public Urn DocumentUrn { get; set; }

    /// <summary>
    /// Writes the tab's changes; a tab with nothing of its own to write keeps this default.
    /// </summary>
    public virtual Task Save() => Task.CompletedTask;
}
