/*
 * Carries a new title and a flag saying whether the project is modified.
 */
namespace Application.Messages.MainPresenter
{
    public sealed class UpdateTitle
    {
        public UpdateTitle(string title, bool isModified)
        {
            Title = title;
            IsModified = isModified;
        }

        public string Title { get; }

        public bool IsModified { get; }
    }
}
