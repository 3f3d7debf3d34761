/*
 * Shows Text in an inner TextBlock, and each case-sensitive or case-insensitive occurrence of a
 * search string gets a Moccasin background. The search string and the case flag are inherited
 * attached properties, so a value set once on an ancestor reaches every block beneath it. A change
 * to either of them or to Text rebuilds the inner TextBlock through Update. The Highlighting
 * property works as a flag that keeps Update from running inside itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Text.RegularExpressions;
using System.Windows.Documents;

namespace LogGrok.Controls
{
	public class HighlightedTextBlock : ContentControl
	{
		static HighlightedTextBlock()
		{
			// Both attached properties are registered on any element so ancestors can carry them,
			// but OnTextChanged only acts when the element is a HighlightedTextBlock.
			HighlightedTextProperty = DependencyProperty.RegisterAttached("HighlightedText", typeof(string), typeof(HighlightedTextBlock),
				new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.Inherits, OnTextChanged));
			IsCaseSensitiveProperty = DependencyProperty.RegisterAttached("IsCaseSensitive", typeof(bool), typeof(HighlightedTextBlock),
				new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits, OnTextChanged));
			// Used by Update as its re-entrancy flag, not for display.
			HighlightingProperty = DependencyProperty.Register("Highlighting", typeof(bool), typeof(HighlightedTextBlock));
			TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(HighlightedTextBlock),
				new FrameworkPropertyMetadata(string.Empty, new PropertyChangedCallback(OnTextChanged)));
		}

		public HighlightedTextBlock()
		{
			_textBlock = new TextBlock();
			Content = _textBlock;
		}

		public static string GetHighlightedText(DependencyObject d)
		{
			if (d == null)
			{
				throw new ArgumentNullException("d");
			}
			return (string)d.GetValue(HighlightedTextProperty);
		}

		public static bool GetIsCaseSensitive(DependencyObject d)
		{
			if (d == null)
			{
				throw new ArgumentNullException("d");
			}
			return (bool)d.GetValue(IsCaseSensitiveProperty);
		}

		public bool Highlighting
		{
			get
			{
				return (bool)GetValue(HighlightingProperty);
			}
			set
			{
				SetValue(HighlightingProperty, value);
			}
		}

		public string Text
		{
			get
			{
				return (string)GetValue(TextProperty);
			}
			set
			{
				SetValue(TextProperty, value);
			}
		}

		private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs _)
		{
			// Inherited values reach non-block elements too, so this type test filters them out.
			if (d is HighlightedTextBlock block)
			{
				block.Update();
			}
		}

		private void Update()
		{
			// Prevents re-entry while a rebuild is in progress. The finally block clears the flag
			// even if building or running the regex throws.
			if (!Highlighting)
			{
				Highlighting = true;
				try
				{
					string highlightedText = GetHighlightedText(this);

					switch (Tuple.Create(Text, highlightedText))
					{
						// An empty search or empty text needs no splitting, so the text is shown
						// as one plain run.
						case var _ when string.IsNullOrEmpty(highlightedText):
						case var _ when string.IsNullOrEmpty(Text):
							{
								_textBlock.Text = Text;
							}
							break;
						default:
							{
								// Escaping makes the search literal, and the capture group makes
								// Regex.Split keep the matched pieces in its output.
								string s = @"(" + Regex.Escape(highlightedText) + @")";
								RegexOptions regexOptions = GetIsCaseSensitive(this) ? RegexOptions.None : RegexOptions.IgnoreCase;
								var regex = new Regex(s, regexOptions);

								// For example, Text "a-B-b" with search "b", ignoring case, splits
								// into "a-", "B", "-", "b", "".
								var words = regex.Split(Text);
								// Clears the old runs first, because this path appends to Inlines
								// instead of replacing Text.
								_textBlock.Inlines.Clear();
								foreach (var word in words)
								{
									// Split places matches only in captured pieces, so testing
									// each piece again picks out exactly those to highlight, here
									// "B" and "b".
									if (regex.Match(word).Success)
									{
										_textBlock.Inlines.Add(new Run(word) { Background = Brushes.Moccasin });
									}
									else
									{
										_textBlock.Inlines.Add(word);
									}
								}
							}
							break;
					}
				}
				finally
				{
					Highlighting = false;
				}
			}
		}

		public static void SetHighlightedText(DependencyObject d, string value)
		{
			if (d == null)
			{
				throw new ArgumentNullException("d");
			}
			d.SetValue(HighlightedTextProperty, value);
		}

		public static void SetIsCaseSensitive(DependencyObject d, bool value)
		{
			if (d == null)
			{
				throw new ArgumentNullException("d");
			}
			d.SetValue(IsCaseSensitiveProperty, value);
		}

		private readonly TextBlock _textBlock;

		public static readonly DependencyProperty HighlightedTextProperty;
		public static readonly DependencyProperty IsCaseSensitiveProperty;
		public static readonly DependencyProperty HighlightingProperty;
		public static readonly DependencyProperty TextProperty;
	}
}
