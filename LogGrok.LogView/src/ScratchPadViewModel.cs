/*
 * Holds scratch-pad text that only grows by appended lines. Each append raises `PropertyChanged`
 * for `Text` and then `TextAdded`.
 */
using System;
using System.ComponentModel;

namespace LogGrok.LogView
{
  class ScratchPadViewModel : IScratchPad, INotifyPropertyChanged
  {
    public ScratchPadViewModel()
    {
      Text = string.Empty;
    }

    public virtual void AddText(string text)
    {
      // Each call adds a trailing newline: `AddText("a")` followed by `AddText("b")` gives
      // `"a\nb\n"`.
      Text += text + "\n";
      // This runs after the setter, so `PropertyChanged` has already fired when `TextAdded` is
      // raised.
      TextAdded(this, EventArgs.Empty);
    }

    public event EventHandler TextAdded;

    public string Text
    {
      get { return _text; }
      private set
      {
        _text = value; 
        OnPropertyChanged("Text");
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(string propertyName)
    {
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
    }

    string _text;
  }
}
