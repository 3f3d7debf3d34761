using System;
using LogGrok.Infrastructure.Controls;

namespace LogGrok.LogView
{
    /// <summary>
    /// Text noted from the logs; TextAdded tells that it grew.
    /// </summary>
    public interface IScratchPad
    {
        void AddText(string text);

        event EventHandler TextAdded;
    }

    /// <summary>
    /// Moves a document's main view to a line; the view answers the request.
    /// </summary>
    public interface ILogNavigation
    {
        void NavigateTo(int index);

        NavigateToLineRequest NavigateToLineRequest { get; }
    }

    /// <summary>
    /// The text, and its case, that a document's main view highlights.
    /// </summary>
    public interface ILogHighlight
    {
        string HighlightedText { get; set; }

        bool IsCaseSensitive { get; set; }
    }
}
