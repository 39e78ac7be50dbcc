// Replacement for the framework's base of every background entry that the service loads.
namespace IXVEVO.Omen.Core.Background.Basic
{
    public abstract class BaseEntry
    {
        public virtual bool Initial()
        {
            return true;
        }
    }
}
