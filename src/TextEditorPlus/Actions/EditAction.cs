/*
 * Base type for editor commands: subclasses implement Execute on an EditorContext and carry a
 * settable UserAction flag.
 */
namespace TextEditorPlus.Actions
{
    public abstract class EditAction
    {
        private bool _userAction;

        protected EditAction()
        {
        }

        public bool UserAction
        {
            get => _userAction;
            set => _userAction = value;
        }

        public abstract void Execute(EditorContext context);
    }
}
