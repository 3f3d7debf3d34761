using System;
using System.Linq;
using System.Windows;
using Unity.Lifetime;

namespace LogGrok.Settings
{
  public class WindowControlledLifetimeManager : LifetimeManager, ITypeLifetimeManager
  {
    /// <summary>
    /// Weak reference so the manager never keeps a closed dialog alive.
    /// </summary>
    private WeakReference<Window> _weak;

    public WindowControlledLifetimeManager() { _weak = null; }

    public override object GetValue(ILifetimeContainer container = null)
    {
      if (_weak == null)
        return NoValue;

      Window win;
      var refResult = _weak.TryGetTarget(out win) ? win : null;
      // A window still referenced but already closed drops out of the application's window list,
      // so a closed dialog yields NoValue and Unity builds a new one.
      return refResult != null && Application.Current.Windows.Cast<Window>().Contains(refResult) ? refResult : NoValue;
    }

    public override void SetValue(object newValue, ILifetimeContainer container = null)
    {
      _weak = newValue == null ? null : new WeakReference<Window>((Window)newValue);
    }

    public override void RemoveValue(ILifetimeContainer container = null)
    {
      _weak = null;
    }

    protected override LifetimeManager OnCreateLifetimeManager()
    {
      return new WindowControlledLifetimeManager();
    }
  }
}
