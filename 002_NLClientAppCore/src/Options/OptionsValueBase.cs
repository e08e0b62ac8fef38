/*
 * Abstract base for one option value, holding its owning page so OnChanged can forward changes to
 * that page's ValueChanged event.
 */
namespace NLClientApp.Core.Options
{
    public abstract class OptionsValueBase
    {
        public OptionsPageVM Parent { get; protected set; }

        public abstract bool HasChange { get; }

        public OptionsValueBase(OptionsPageVM parent)
        {
            Parent = parent;
        }

        public abstract void Save();

        public virtual void OnChanged()
        {
            Parent.OnValueChanged();
        }
    }
}
