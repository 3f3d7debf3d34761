using System;
using Microsoft.Practices.Prism.PubSubEvents;

namespace LogGrok.Infrastructure.Controls
{
  public class NavigateToLineRequest
  {
    public event EventHandler<DataEventArgs<int>> Navigate;

    /// <summary>
    /// The line number is passed to handlers as the DataEventArgs payload; with no view listening
    /// yet, nothing happens.
    /// </summary>
    public void Raise(int line)
    {
      Navigate?.Invoke(this, new DataEventArgs<int>(line));
    }
  }
}
