using System;
using Microsoft.Practices.Prism.PubSubEvents;

namespace LogGrok.Infrastructure.Controls
{
  public class NavigateToLineRequest
  {
    public event EventHandler<DataEventArgs<int>> Navigate;

    /// <summary>
    /// The line number is passed to handlers as the DataEventArgs payload.
    /// </summary>
    public void Raise(int line)
    {
      Navigate(this, new DataEventArgs<int>(line)); 
    }
  }
}
