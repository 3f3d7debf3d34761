using System;
using System.Linq;
using System.Windows;
using Microsoft.Practices.Unity;

namespace LogGrok.Settings
{
  public class WindowControlledLifetimeManager : LifetimeManager
  {
    /// <summary>
    /// Weak reference so the manager never keeps a closed dialog alive.
    /// </summary>
    private WeakReference<Window> _weak;

    public WindowControlledLifetimeManager() { _weak = null; }

    public override object GetValue()
    {
      if (_weak == null)
        return null;

      Window win;
      var refResult = _weak.TryGetTarget(out win) ? win : null;
      // A window still referenced but already closed drops out of the application's window list,
      // so a closed dialog yields null and Unity builds a new one.
      return refResult != null && Application.Current.Windows.Cast<Window>().Contains(refResult) ? refResult : null;
    }

    public override void SetValue(object newValue)
    {
      _weak = newValue == null ? null : new WeakReference<Window>((Window)newValue);
    }

    public override void RemoveValue()
    {
      _weak = null;
    }
  }
}
