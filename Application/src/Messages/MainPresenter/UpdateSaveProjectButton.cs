/*
 * Sets whether the save project button is enabled.
 */
namespace Application.Messages.MainPresenter
{
    public class UpdateSaveProjectButton
    {
        public UpdateSaveProjectButton(bool enabled) => Enabled = enabled;

        public bool Enabled { get; }
    }
}
